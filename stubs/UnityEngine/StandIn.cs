// A stand-in for the Unity engine, written for this project. This class is the stand-in's own and
// no Unity API: the host (stubs/Player, or a test) resets the engine, gives it input and runs
// frames the way the Unity player's loop would, then reads what was drawn and played.
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Runtime.ExceptionServices;

namespace UnityEngine
{
    public static class StandIn
    {
        /// <summary>A label drawn in the last repaint: its rectangle in screen pixels from the top left.</summary>
        public readonly struct Label
        {
            public readonly Rect Rect;
            public readonly string Text;
            public Label(Rect rect, string text) { Rect = rect; Text = text; }
        }

        internal static readonly List<Transform> roots = new List<Transform>();
        internal static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
        internal static readonly List<Label> labels = new List<Label>();
        internal static readonly List<string> sounds = new List<string>();
        internal static readonly List<(AudioSource source, AudioClip clip)> started = new List<(AudioSource, AudioClip)>();
        static readonly List<Object> doomed = new List<Object>();
        static readonly List<EventType> queued = new List<EventType>();
        static readonly Dictionary<(Type, string), MethodInfo> messages = new Dictionary<(Type, string), MethodInfo>();
        static Vector2 mouse;

        /// <summary>Where PlayerPrefs are kept; the PLAYERPREFS_FILE setting points it elsewhere.</summary>
        public static string PreferencesFile { get; private set; } = DefaultPreferences();

        public static IReadOnlyList<Transform> Roots => roots;
        /// <summary>The labels of the last repainted frame, in draw order.</summary>
        public static IReadOnlyList<Label> Labels => labels;
        /// <summary>The clips played since the reset, in order.</summary>
        public static IReadOnlyList<string> Sounds => sounds;

        static string DefaultPreferences() => Environment.GetEnvironmentVariable("PLAYERPREFS_FILE") is string file && file.Length > 0 ? file
            : Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "UnityStandIn", "PlayerPrefs.txt");

        /// <summary>
        /// Destroys every object and starts over: play mode or edit mode, a 1280×720 window on a
        /// 1920×1080 display, no keys held, the window focused.
        /// </summary>
        public static void Reset(bool playing = true, string preferencesFile = null)
        {
            foreach (var root in roots.ToArray()) Object.DestroyImmediate(root.gameObject);
            Application.isPlaying = playing;
            roots.Clear(); behaviours.Clear(); labels.Clear(); sounds.Clear(); started.Clear(); doomed.Clear(); queued.Clear();
            Input.held.Clear(); Input.pressed.Clear();
            Application.isEditor = !playing;
            Time.deltaTime = 0f; Time.unscaledTime = 0f;
            Screen.currentResolution = new Resolution { width = 1920, height = 1080 };
            Screen.SetResolution(1280, 720, FullScreenMode.Windowed);
            mouse = Vector2.zero;
            PreferencesFile = preferencesFile ?? DefaultPreferences();
            PlayerPrefs.Forget();
        }

        public static void Press(KeyCode key) { if (Input.held.Add(key)) Input.pressed.Add(key); }
        public static void Release(KeyCode key) => Input.held.Remove(key);
        /// <summary>Screen pixels from the top left.</summary>
        public static void MoveMouse(float x, float y) => mouse = new Vector2(x, y);
        public static void Click(float x, float y) { MoveMouse(x, y); queued.Add(EventType.MouseDown); }
        public static void Resize(int width, int height) => Screen.SetResolution(width, height, Screen.fullScreen ? FullScreenMode.FullScreenWindow : FullScreenMode.Windowed);

        public static void SetFocus(bool focused)
        {
            foreach (var behaviour in Running()) Send(behaviour, "OnApplicationFocus", focused);
        }

        /// <summary>
        /// One frame: Update on every running behaviour, OnGUI once per GUI event (Layout, each
        /// mouse event, Repaint), then the destroys that waited for the end of the frame, then the
        /// sounds started in it.
        /// </summary>
        public static void RunFrame(float seconds)
        {
            Time.deltaTime = seconds;
            Time.unscaledTime += seconds;
            foreach (var behaviour in Running()) Send(behaviour, "Update");
            queued.Insert(0, EventType.Layout);
            queued.Add(EventType.Repaint);
            foreach (var type in queued.ToArray())
            {
                if (type == EventType.Repaint) labels.Clear();
                Event.current = new Event { type = type, screenPosition = mouse };
                foreach (var behaviour in Running())
                {
                    GUI.matrix = Matrix4x4.identity; GUI.color = Color.white; GUI.contentColor = Color.white;
                    Send(behaviour, "OnGUI");
                }
            }
            queued.Clear();
            foreach (var obj in doomed.ToArray()) obj.DestroyNow();
            doomed.Clear();
            foreach (var (source, clip) in started) if (!source.mute) sounds.Add(clip.name);
            started.Clear();
            Input.pressed.Clear();
        }

        internal static void DestroyAtEndOfFrame(Object obj) => doomed.Add(obj);

        /// <summary>In edit mode only behaviours marked [ExecuteAlways] run.</summary>
        internal static bool Runs(MonoBehaviour behaviour) =>
            Application.isPlaying || behaviour.GetType().IsDefined(typeof(ExecuteAlways), true);

        static List<MonoBehaviour> Running() => behaviours.FindAll(b => !b.destroyed && b.awake && b.enabled && b.gameObject.activeInHierarchy && Runs(b));

        internal static void Send(MonoBehaviour behaviour, string message, params object[] arguments)
        {
            var key = (behaviour.GetType(), message);
            if (!messages.TryGetValue(key, out var method))
                messages[key] = method = behaviour.GetType().GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
            if (method == null || method.GetParameters().Length != arguments.Length) return;
            try { method.Invoke(behaviour, arguments); }
            catch (TargetInvocationException e) { ExceptionDispatchInfo.Capture(e.InnerException).Throw(); }
        }
    }
}
