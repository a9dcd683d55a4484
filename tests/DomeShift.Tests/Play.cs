/*
 * Drives DomeGame from tests. Open builds an inactive "Dome Shift" object, adds DomeGame, writes
 * each "name=value" setting into a non-public instance field of the DomeEnvironment on that
 * object, then activates it and runs one frame. Every later helper advances time only through
 * StandIn.RunFrame with the fixed Step, so presses, holds, clicks and walks are all counted in
 * whole frames. Labels read from StandIn.Labels serve both for assertions and as click targets.
 * Position turns the game's MapPosition into world units, and Walk and the route points below use
 * those units.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using DomeShift;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace DomeShift.Tests
{
    /// <summary>
    /// Plays the game as stubs/Player does: the scene's "Dome Shift" object with DomeGame, frames of
    /// 1/60 s, keys and clicks as a player gives them.
    /// </summary>
    internal static class Play
    {
        /// <summary>
        /// Every frame is this long, and Wait rounds seconds to a whole number of such frames, so
        /// Wait(.5f) runs 30 frames.
        /// </summary>
        public const float Step = 1f / 60f;
        public static readonly Vector2 Spawn = new Vector2(0f, -23f);

        /// <summary>
        /// A fresh file name in the temp folder on each call, built from a GUID without dashes, so
        /// each game gets its own preferences path.
        /// </summary>
        public static string NewPreferences() => Path.Combine(Path.GetTempPath(), "domeshift-" + Guid.NewGuid().ToString("N") + ".prefs");

        public static DomeGame Start(params string[] settings) => Open(true, NewPreferences(), settings);

        public static DomeGame Open(bool playing, string preferences, params string[] settings)
        {
            StandIn.Reset(playing, preferences);
            var scene = new GameObject("Dome Shift");
            // The object stays inactive while the component is added and the settings are written,
            // so it is activated only once the fields hold their values.
            scene.SetActive(false);
            var game = scene.AddComponent<DomeGame>();
            foreach (string setting in settings)
            {
                // The setting is split on '=', so "seed=31" gives the field name "seed" and the
                // text "31", and that text is converted to the field's own type with invariant
                // culture. A value that itself contains '=' keeps only the text up to the second
                // '='.
                string[] parts = setting.Split('=');
                var field = typeof(DomeEnvironment).GetField(parts[0], BindingFlags.Instance | BindingFlags.NonPublic);
                field.SetValue(scene.GetComponent<DomeEnvironment>(), Convert.ChangeType(parts[1], field.FieldType, CultureInfo.InvariantCulture));
            }
            scene.SetActive(true);
            // One frame runs after activation, so the game has updated once before the caller sees
            // it.
            Frames(1);
            return game;
        }

        public static void Frames(int count) { for (int i = 0; i < count; i++) StandIn.RunFrame(Step); }
        /// <summary>
        /// Rounds to the nearest frame count: 150.1 s is 9006 frames.
        /// </summary>
        public static void Wait(float seconds) => Frames(Mathf.RoundToInt(seconds / Step));

        public static void Press(params KeyCode[] keys)
        {
            foreach (var key in keys) StandIn.Press(key);
            // Keys are down for exactly this one frame and released after it, so the game sees
            // them only during that frame.
            Frames(1);
            foreach (var key in keys) StandIn.Release(key);
        }

        public static void Hold(float seconds, params KeyCode[] keys)
        {
            foreach (var key in keys) StandIn.Press(key);
            Wait(seconds);
            foreach (var key in keys) StandIn.Release(key);
        }

        public static bool Shows(string text) => StandIn.Labels.Any(label => label.Text == text);
        public static int Count(string text) => StandIn.Labels.Count(label => label.Text == text);
        /// <summary>
        /// Matches the whole label text exactly; First throws when no label has that text.
        /// </summary>
        public static StandIn.Label Label(string text) => StandIn.Labels.First(label => label.Text == text);

        public static void Click(string text)
        {
            // Clicks the middle of the first matching label, then runs a frame so the click is
            // handled.
            var center = Label(text).Rect.center;
            StandIn.Click(center.x, center.y);
            Frames(1);
        }

        /// <summary>
        /// Scales MapPosition by x*86-43 and y*64-32: (0.5, 0.5) gives (0, 0), and (1, 0) gives
        /// (43, -32).
        /// </summary>
        public static Vector2 Position(DomeGame game) => new Vector2(game.MapPosition.x * 86f - 43f, game.MapPosition.y * 64f - 32f);

        /// <summary>Walks leg by leg with the arrow keys, each leg until the point or a block.</summary>
        public static void Walk(DomeGame game, params Vector2[] points)
        {
            foreach (var point in points)
            {
                Vector2 last = Position(game);
                // A leg ends when the point is within .08 on both axes, after 3000 frames, or
                // after 8 frames in a row that each moved less than 1e-3 (1e-6 squared), which is
                // how a wall stops the walk.
                for (int frame = 0, still = 0; frame < 3000 && still < 8; frame++)
                {
                    Vector2 delta = point - Position(game);
                    // Each arrow is held only while that axis is more than .08 from the point, so
                    // the player moves diagonally until one axis settles.
                    Key(KeyCode.RightArrow, delta.x > .08f); Key(KeyCode.LeftArrow, delta.x < -.08f);
                    Key(KeyCode.UpArrow, delta.y > .08f); Key(KeyCode.DownArrow, delta.y < -.08f);
                    // The check comes before Frames, so keys set in this pass are released below
                    // without any frame seeing them.
                    if (Mathf.Abs(delta.x) <= .08f && Mathf.Abs(delta.y) <= .08f) break;
                    Frames(1);
                    still = (Position(game) - last).sqrMagnitude < 1e-6f ? still + 1 : 0;
                    last = Position(game);
                }
                // All four arrows are released between legs, so no key carries over into the next
                // leg.
                foreach (var key in new[] { KeyCode.RightArrow, KeyCode.LeftArrow, KeyCode.UpArrow, KeyCode.DownArrow }) StandIn.Release(key);
            }
        }

        static void Key(KeyCode key, bool down) { if (down) StandIn.Press(key); else StandIn.Release(key); }

        /// <summary>
        /// The first name is matched among StandIn.Roots by game object name, then Transform.Find
        /// walks one child per name. It returns null as soon as a step is missing, as with a part
        /// that was not built.
        /// </summary>
        public static Transform Find(string path)
        {
            string[] names = path.Split('/');
            var node = StandIn.Roots.FirstOrDefault(root => root.gameObject.name == names[0]);
            for (int i = 1; i < names.Length && node != null; i++) node = node.Find(names[i]);
            return node;
        }

        public static DomeEnvironment Environment => Find("Dome Shift").GetComponent<DomeEnvironment>();

        public static List<Vector3> Vertices(string path) => Find(path).GetComponent<MeshFilter>().sharedMesh.vertices.ToList();

        // Corridor routes from the spawn to each point of interest, and between them.
        public static readonly Vector2 Corridor = new Vector2(0f, -10.5f), EastCorridor = new Vector2(14f, -10.5f), NorthEast = new Vector2(14f, 10.5f);
        public static readonly Vector2 FuseStand = new Vector2(24f, -10.5f), Generator = new Vector2(23f, -14.5f);
        public static readonly Vector2 FilterStand = new Vector2(16.5f, 10.5f), Cooling = new Vector2(-3f, 10.5f);
        public static readonly Vector2 SeedStand = new Vector2(-6.2f, -3f), Hydroponics = new Vector2(-27f, -12.9f), Airlock = new Vector2(0f, -27.5f);
    }
}
