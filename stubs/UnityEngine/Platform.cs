// A stand-in for the Unity engine, written for this project: input, time, screen, application
// state and saved preferences, as the host (stubs/Player, or a test) sets them.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;

namespace UnityEngine
{
    public enum KeyCode
    {
        A, B, C, D, E, M, R, S, V, W, X,
        Alpha1, Alpha2, Keypad1, Keypad2, KeypadEnter, Return, Escape, Tab, F11,
        UpArrow, DownArrow, LeftArrow, RightArrow
    }

    public static class Input
    {
        internal static readonly HashSet<KeyCode> held = new HashSet<KeyCode>(), pressed = new HashSet<KeyCode>();
        public static bool GetKey(KeyCode key) => held.Contains(key);
        /// <summary>True only in the frame the key went down.</summary>
        public static bool GetKeyDown(KeyCode key) => pressed.Contains(key);
    }

    public static class Time
    {
        public static float deltaTime { get; internal set; }
        public static float unscaledTime { get; internal set; }
    }

    public struct Resolution
    {
        public int width, height;
    }

    public enum FullScreenMode { FullScreenWindow, Windowed }

    public static class Screen
    {
        public static int width { get; internal set; }
        public static int height { get; internal set; }
        public static bool fullScreen { get; internal set; }
        public static Resolution currentResolution { get; internal set; }

        /// <summary>
        /// Unity applies a new resolution only when the current frame ends; this stub changes
        /// width, height and fullScreen at once.
        /// </summary>
        public static void SetResolution(int width, int height, FullScreenMode mode)
        {
            Screen.width = width;
            Screen.height = height;
            fullScreen = mode != FullScreenMode.Windowed;
        }
    }

    public static class Application
    {
        public static bool isEditor { get; internal set; }
        internal static bool isPlaying;
        public static bool IsPlaying(Object context) => isPlaying;
    }

    /// <summary>Kept in a file, StandIn.PreferencesFile, so values outlive the program.</summary>
    public static class PlayerPrefs
    {
        static Dictionary<string, int> values;

        static Dictionary<string, int> Values
        {
            get
            {
                if (values != null) return values;
                values = new Dictionary<string, int>();
                if (File.Exists(StandIn.PreferencesFile))
                    foreach (string line in File.ReadAllLines(StandIn.PreferencesFile))
                    {
                        int split = line.LastIndexOf('=');
                        if (split > 0 && int.TryParse(line.Substring(split + 1), NumberStyles.Integer, CultureInfo.InvariantCulture, out int value))
                            values[line.Substring(0, split)] = value;
                    }
                return values;
            }
        }

        internal static void Forget() => values = null;
        public static int GetInt(string key, int defaultValue) => Values.TryGetValue(key, out int value) ? value : defaultValue;
        public static void SetInt(string key, int value) => Values[key] = value;

        /// <summary>
        /// Unity also writes preferences when the application quits; this stub writes them only
        /// when Save is called, as the whole dictionary in key=value lines.
        /// </summary>
        public static void Save()
        {
            Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(StandIn.PreferencesFile)));
            var lines = new List<string>();
            foreach (var pair in Values) lines.Add(pair.Key + "=" + pair.Value.ToString(CultureInfo.InvariantCulture));
            File.WriteAllLines(StandIn.PreferencesFile, lines);
        }
    }
}
