// Stands in for the Unity player, written for this project. It creates what the scene holds (one
// GameObject, "Dome Shift", with DomeGame), sets DomeEnvironment's serialized fields from
// name=value arguments as the Inspector would, then runs frames from commands read on standard
// input. --edit opens the scene in edit mode instead, as the Unity editor would.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using DomeShift;
using UnityEngine;

static class Program
{
    /// <summary>
    /// Every frame advances a fixed 1/60 second, unlike the Unity player, whose frame time follows
    /// the real clock. So "hold Space 0.5" runs Frames(0.5) = 30 frames, and "wait 0.001" still
    /// runs the minimum of one.
    /// </summary>
    const float Frame = 1f / 60f;
    static int heard;

    static int Main(string[] args)
    {
        bool edit = Array.IndexOf(args, "--edit") >= 0;
        StandIn.Reset(playing: !edit);
        var scene = new GameObject("Dome Shift");
        scene.SetActive(false);
        scene.AddComponent<DomeGame>();
        foreach (string argument in args)
        {
            if (argument == "--edit") continue;
            string error = Set(scene.GetComponent<DomeEnvironment>(), argument);
            if (error == null) continue;
            Console.Error.WriteLine(error);
            return 2;
        }
        scene.SetActive(true);
        Run(1);
        string line;
        while ((line = Console.ReadLine()) != null)
        {
            string[] words = line.Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
            if (words.Length > 0) Command(words);
        }
        return 0;
    }

    /// <summary>Sets a serialized field, clamped to its Range as the Inspector's slider does.</summary>
    static string Set(DomeEnvironment environment, string argument)
    {
        int split = argument.IndexOf('=');
        var field = split > 0 ? typeof(DomeEnvironment).GetField(argument.Substring(0, split), BindingFlags.Instance | BindingFlags.NonPublic) : null;
        if (field == null || !field.IsDefined(typeof(SerializeField))) return "unknown setting: " + argument;
        string text = argument.Substring(split + 1);
        var range = field.GetCustomAttribute<RangeAttribute>();
        if (field.FieldType == typeof(bool) && bool.TryParse(text, out bool flag)) field.SetValue(environment, flag);
        else if (field.FieldType == typeof(int) && int.TryParse(text, NumberStyles.Integer, CultureInfo.InvariantCulture, out int whole))
            field.SetValue(environment, range == null ? whole : Mathf.Clamp(whole, (int)range.min, (int)range.max));
        else if (field.FieldType == typeof(float) && float.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out float number))
            field.SetValue(environment, range == null ? number : Mathf.Clamp(number, range.min, range.max));
        else return "bad value for " + field.Name + ": " + text;
        return null;
    }

    static void Command(string[] words)
    {
        switch (words[0])
        {
            case "press":
                if (!Keys(words, 1, words.Length, out var pressed)) return;
                foreach (var key in pressed) StandIn.Press(key);
                Run(1);
                foreach (var key in pressed) StandIn.Release(key);
                return;
            case "hold":
                if (words.Length < 3) { Console.WriteLine("usage: hold KEY... SECONDS"); return; }
                if (!Seconds(words[words.Length - 1], out float holding) || !Keys(words, 1, words.Length - 1, out var held)) return;
                foreach (var key in held) StandIn.Press(key);
                Run(Frames(holding));
                foreach (var key in held) StandIn.Release(key);
                return;
            case "wait":
                if (words.Length == 2 && Seconds(words[1], out float waiting)) Run(Frames(waiting));
                else Console.WriteLine("usage: wait SECONDS");
                return;
            case "mouse":
            case "click":
                if (words.Length != 3 || !float.TryParse(words[1], NumberStyles.Float, CultureInfo.InvariantCulture, out float x)
                    || !float.TryParse(words[2], NumberStyles.Float, CultureInfo.InvariantCulture, out float y))
                {
                    Console.WriteLine("usage: " + words[0] + " X Y");
                    return;
                }
                if (words[0] == "click") StandIn.Click(x, y); else StandIn.MoveMouse(x, y);
                Run(1);
                return;
            case "focus":
                if (words.Length != 2 || words[1] != "on" && words[1] != "off") { Console.WriteLine("usage: focus on|off"); return; }
                StandIn.SetFocus(words[1] == "on");
                Run(1);
                return;
            case "screen":
                if (words.Length != 3 || !int.TryParse(words[1], out int width) || !int.TryParse(words[2], out int height)) { Console.WriteLine("usage: screen W H"); return; }
                StandIn.Resize(width, height);
                Run(1);
                return;
            case "show":
                foreach (var label in StandIn.Labels)
                    Console.WriteLine(FormattableString.Invariant($"{label.Rect.x:0} {label.Rect.y:0} {label.Rect.width:0} {label.Rect.height:0}  {label.Text}"));
                return;
            case "tree":
                int depth = int.MaxValue;
                if (words.Length > 1 && !int.TryParse(words[1], out depth)) { Console.WriteLine("usage: tree [DEPTH]"); return; }
                foreach (var root in StandIn.Roots) Tree(root, 0, depth);
                return;
            default:
                Console.WriteLine("unknown command: " + words[0]);
                return;
        }
    }

    static bool Keys(string[] words, int from, int to, out List<KeyCode> keys)
    {
        keys = new List<KeyCode>();
        for (int i = from; i < to; i++)
        {
            if (!Enum.TryParse(words[i], false, out KeyCode key) || int.TryParse(words[i], out _))
            {
                Console.WriteLine("unknown key: " + words[i]);
                return false;
            }
            keys.Add(key);
        }
        if (keys.Count == 0) Console.WriteLine("usage: " + words[0] + " KEY...");
        return keys.Count > 0;
    }

    static bool Seconds(string text, out float seconds)
    {
        if (float.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out seconds) && seconds >= 0f) return true;
        Console.WriteLine("not a number of seconds: " + text);
        return false;
    }

    static int Frames(float seconds) => Math.Max(1, (int)Math.Round(seconds / Frame));

    /// <summary>Runs frames, printing each sound as it plays.</summary>
    static void Run(int frames)
    {
        for (int i = 0; i < frames; i++)
        {
            StandIn.RunFrame(Frame);
            Heard();
        }
    }

    static void Heard()
    {
        for (; heard < StandIn.Sounds.Count; heard++) Console.WriteLine("sound: " + StandIn.Sounds[heard]);
    }

    static void Tree(Transform node, int level, int depth)
    {
        if (level >= depth) return;
        var mesh = node.GetComponent<MeshFilter>()?.sharedMesh;
        string line = new string(' ', level * 2) + node.gameObject.name + " " + node.position
            + (node.gameObject.activeInHierarchy ? "" : " (inactive)")
            + (mesh != null && mesh.vertexCount > 0 ? $" [{mesh.vertexCount} vertices, {mesh.triangles.Length / 3} triangles]" : "");
        Console.WriteLine(line);
        for (int i = 0; i < node.childCount; i++) Tree(node.GetChild(i), level + 1, depth);
    }
}
