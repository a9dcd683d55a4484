/*
 * Runs the dome repair game from keyboard input. Each frame it handles the mute and fullscreen
 * keys, steps the current phase (Title, Playing, Paused, Won, Lost), then re-aims the camera. The
 * player moves on the environment's x/z plane with per-axis collision, carries at most one part at
 * a time, and fills a three-bit repair mask. The round ends when the shift timer runs out or the
 * airlock is cycled with every bit set. After each change to position, carried part or mask, the
 * new state is pushed to the world with `Tick`. `OnGUI` draws world-anchored labels and then the
 * HUD.
 */
using UnityEngine;

namespace DomeShift
{
    [DisallowMultipleComponent]
    [RequireComponent(typeof(DomeEnvironment))]
    public sealed class DomeGame : MonoBehaviour
    {
        /// <summary>
        /// Site indices run 0–2 for stations, 3–5 for part stands (stand 3+i holds part i) and 6
        /// for the airlock; `PointRanges` and `MarkerHeights` have one entry per index.
        /// </summary>
        const int Airlock = 6;
        /// <summary>
        /// Bits 0, 1 and 2 set (1 | 2 | 4), meaning every station is repaired.
        /// </summary>
        const int AllRepaired = 7;
        /// <summary>
        /// Units per second, applied in `PlayFrame` after the frame delta is capped.
        /// </summary>
        const float WalkSpeed = 8.2f;

        /// <summary>
        /// `StationNames`, `PartNames`, `Repairs` and `PartColors` share one index, so station i is
        /// fixed by part i and is labelled in part i's color.
        /// </summary>
        static readonly string[] StationNames = { "Generator", "Cooling", "Hydroponics" };
        static readonly string[] PartNames = { "Fuse", "Mesh filter", "Seed pack" };
        static readonly string[] Repairs =
        {
            "Power's back. Good news for everything that was blinking.",
            "Cooling's back. The tomatoes can stop sweating.",
            "Hydroponics is online. The basil has withdrawn its complaint."
        };

        static readonly Color[] PartColors =
        {
            new Color32(255, 186, 92, 255),
            new Color32(106, 215, 247, 255),
            new Color32(164, 228, 128, 255)
        };

        /// <summary>
        /// Interaction radius for each site index; its length of 7 sets the loop bounds in
        /// `ClosestPoint` and `DrawMarkers`.
        /// </summary>
        static readonly float[] PointRanges = { 2.6f, 2.6f, 2.6f, 1.9f, 1.9f, 1.9f, 2.05f };
        static readonly float[] MarkerHeights = { 2.35f, 2.75f, 2.35f, 1.65f, 1.65f, 1.65f, 2.6f };

        /// <summary>
        /// PlayerPrefs key holding 1 when muted, read in `Awake` and written by `ToggleMute`.
        /// </summary>
        const string MuteKey = "DomeShift.Muted";

        /// <summary>
        /// Blocking rectangles around sites 0–5, built once during static initialisation; the
        /// airlock has none, so it can be walked onto.
        /// </summary>
        static readonly Rect[] Obstacles =
        {
            Footprint(0, 0.48f, 1.17f, 0.65f),
            Footprint(1, 0.53f, 1.10f, 0.81f),
            Footprint(2, 0.62f, 1.35f, 0.67f),
            Footprint(3, 0.00f, 0.44f, 0.44f),
            Footprint(4, 0.00f, 0.44f, 0.44f),
            Footprint(5, 0.00f, 0.44f, 0.44f)
        };

        DomeEnvironment environment;
        Transform environmentRoot;
        DomeWorld world;
        DomeHud hud;
        DomeAudio audioBus;
        Camera domeCamera;
        GUIStyle markerStyle;

        /// <summary>
        /// Environment-local ground position, with y standing for world z, as `SetPlayerPosition`
        /// maps it.
        /// </summary>
        Vector2 playerPosition;
        /// <summary>
        /// Last windowed size, restored when leaving fullscreen and clipped to the display.
        /// </summary>
        Vector2Int windowSize = new Vector2Int(1920, 1080);
        /// <summary>
        /// Animation clock for `world.Tick`; it is advanced only by `AnimateWorld` and reset by
        /// `ResetRun`.
        /// </summary>
        float worldTime;
        /// <summary>
        /// Unscaled time up to which losing focus does not pause; `ToggleFullscreen` sets it 0.75 s
        /// ahead.
        /// </summary>
        float displayTransitionUntil = -1f;

        public GamePhase Phase { get; private set; } = GamePhase.Title;
        public PlayableCharacter Character { get; private set; } = PlayableCharacter.Bud;
        public bool Exploring { get; private set; }
        public bool MapOpen { get; private set; }
        public bool Cutaway { get; private set; }
        public bool Overview { get; private set; }
        public DomeRegion CurrentRegion => DomeEnvironment.RegionAt(playerPosition);
        public Vector2 MapPosition => DomeEnvironment.MapCoordinates(playerPosition);
        public float RoundLength => 150f;
        public float TimeLeft { get; private set; }
        /// <summary>
        /// Bit i set means station i is repaired.
        /// </summary>
        public int RepairedMask { get; private set; }
        /// <summary>
        /// -1 for empty hands, otherwise the part index 0–2.
        /// </summary>
        public int Carried { get; private set; } = -1;
        public bool Muted => audioBus.Muted;
        public bool Fullscreen => Screen.fullScreen;
        public bool CanToggleFullscreen => !Application.isEditor;
        public string Dispatch { get; private set; } = "";
        public Vector2 MapPoint(int index) => DomeEnvironment.MapCoordinates(DomeEnvironment.Site(index));

        /// <summary>
        /// Closest in-range site index from `ClosestPoint`, or -1; it drives `Prompt`, `Interact`
        /// and marker highlighting.
        /// </summary>
        int nearby = -1;

        /// <summary>
        /// Builds the hint by following the same branches as `Interact`. For example, with nearby 4
        /// and empty hands it gives "E  Pick up mesh filter".
        /// </summary>
        public string Prompt
        {
            get
            {
                if (nearby == -1)
                    return RepairedMask == AllRepaired ? "Head to the airlock" : "";

                if (nearby == Airlock)
                    return RepairedMask == AllRepaired ? "E  Cycle the airlock" : "Airlock sealed until repairs are complete";

                if (nearby < PartNames.Length)
                {
                    if (IsRepaired(nearby))
                        return StationNames[nearby] + " is online";
                    return Carried == nearby
                        ? "E  Install " + PartNames[nearby].ToLowerInvariant()
                        : StationNames[nearby] + " needs a " + PartNames[nearby].ToLowerInvariant();
                }

                // Only stands 3–5 reach this point, because -1, the airlock and the stations have
                // returned above.
                int part = nearby - PartNames.Length;
                return Carried == -1
                    ? "E  Pick up " + PartNames[part].ToLowerInvariant()
                    : "E  Swap for " + PartNames[part].ToLowerInvariant();
            }
        }

        /// <summary>
        /// The environment must be built before `DomeWorld.Create` receives its root. The camera is
        /// created here in code and tagged MainCamera. The final zero-motion `Tick` shows the
        /// initial state before the first `Update`.
        /// </summary>
        void Awake()
        {
            environment = GetComponent<DomeEnvironment>();
            environmentRoot = environment.BuildForGame();
            world = DomeWorld.Create(environmentRoot, environment);
            world.SetCharacter(Character);
            hud = new DomeHud();
            audioBus = gameObject.AddComponent<DomeAudio>();
            audioBus.Muted = PlayerPrefs.GetInt(MuteKey, 0) == 1;

            var cameraObject = new GameObject("Dome Camera");
            cameraObject.transform.SetParent(transform, false);
            cameraObject.tag = "MainCamera";
            domeCamera = cameraObject.AddComponent<Camera>();
            cameraObject.AddComponent<AudioListener>();
            domeCamera.clearFlags = CameraClearFlags.SolidColor;
            domeCamera.backgroundColor = new Color32(30, 51, 58, 255);
            // Orthographic; `FrameDome` sets its size every frame from the aspect ratio.
            domeCamera.orthographic = true;
            domeCamera.nearClipPlane = 0.1f;
            domeCamera.farClipPlane = 400f;
            domeCamera.allowMSAA = true;

            TimeLeft = RoundLength;
            SetPlayerPosition(DomeEnvironment.Spawn);
            FrameDome();
            world.Tick(Vector2.zero, Carried, RepairedMask, 0f);
        }

        /// <summary>
        /// M and F11 work in every phase. Enter and Escape are read once and handed to the phase
        /// logic. `FrameDome` runs last so the camera follows any move made this frame.
        /// </summary>
        void Update()
        {
            if (Input.GetKeyDown(KeyCode.M))
                ToggleMute();

            if (Input.GetKeyDown(KeyCode.F11))
                ToggleFullscreen();

            bool enter = Input.GetKeyDown(KeyCode.Return) || Input.GetKeyDown(KeyCode.KeypadEnter);
            bool escape = Input.GetKeyDown(KeyCode.Escape);

            switch (Phase)
            {
                case GamePhase.Title:
                    UpdateTitle(enter);
                    break;
                case GamePhase.Playing:
                    // A frame that pauses skips movement and the timer.
                    if (escape) Pause();
                    else PlayFrame();
                    break;
                case GamePhase.Paused:
                    // B returns to the title only from a paused exploration; otherwise Escape or
                    // Enter resumes.
                    if (Exploring && Input.GetKeyDown(KeyCode.B)) ChooseCharacter();
                    else if (escape || enter) Resume();
                    break;
                case GamePhase.Won:
                case GamePhase.Lost:
                    // B goes back to character choice; Enter or R replays the same mode, because
                    // `Restart` reuses `Exploring`.
                    if (Input.GetKeyDown(KeyCode.B)) ChooseCharacter();
                    else if (enter || Input.GetKeyDown(KeyCode.R)) Restart();
                    break;
            }

            FrameDome();
        }

        /// <summary>
        /// Pauses on focus loss only while playing, and not within the grace window after a
        /// fullscreen toggle.
        /// </summary>
        void OnApplicationFocus(bool hasFocus)
        {
            if (!hasFocus && Phase == GamePhase.Playing
                && Time.unscaledTime >= displayTransitionUntil)
                Pause();
        }

        void OnGUI()
        {
            // Markers are drawn only on Repaint, only while playing with the map closed, and in
            // exploration mode not while in overview. The HUD draws on every event so it can also
            // take input.
            if (Phase == GamePhase.Playing && !MapOpen && (!Exploring || !Overview) && Event.current.type == EventType.Repaint)
                DrawMarkers();
            hud.Draw(this);
        }

        public void StartShift()
        {
            EnterDome(false);
        }

        public void StartExplore()
        {
            EnterDome(true);
        }

        /// <summary>
        /// Clears the run first, then sets the mode, a follow view with the roof cut away, a
        /// dispatch line and the Playing phase.
        /// </summary>
        void EnterDome(bool explore)
        {
            ResetRun();
            Exploring = explore;
            Overview = false;
            SetCutaway(true);
            // The dispatch text includes the character's enum name.
            Dispatch = explore
                ? $"{Character}, wander the dome at your own pace. Press Tab for the map." : $"{Character}, match the spares on the stands to the station colors.";
            Phase = GamePhase.Playing;
            audioBus.Play(DomeAudio.Cue.Start);
        }

        /// <summary>
        /// Works only on the title screen. It ignores reselecting the current character and any
        /// value other than Bud or Doyle.
        /// </summary>
        public void SelectCharacter(PlayableCharacter character)
        {
            if (Phase != GamePhase.Title || Character == character
                || character != PlayableCharacter.Bud && character != PlayableCharacter.Doyle)
                return;
            Character = character;
            world.SetCharacter(Character);
        }

        /// <summary>
        /// Allowed only after a win or loss, or from a paused exploration. The roof is restored for
        /// the title view.
        /// </summary>
        public void ChooseCharacter()
        {
            if (Phase != GamePhase.Won && Phase != GamePhase.Lost
                && !(Phase == GamePhase.Paused && Exploring))
                return;
            ResetRun();
            Exploring = false;
            Overview = false;
            SetCutaway(false);
            Phase = GamePhase.Title;
        }

        public void Restart()
        {
            EnterDome(Exploring);
        }

        public void Resume()
        {
            // Does nothing unless paused.
            if (Phase == GamePhase.Paused)
                Phase = GamePhase.Playing;
        }

        public void ToggleMute()
        {
            audioBus.Muted = !audioBus.Muted;
            // Saved at once so the setting survives a crash or quit.
            PlayerPrefs.SetInt(MuteKey, audioBus.Muted ? 1 : 0);
            PlayerPrefs.Save();
        }

        /// <summary>
        /// Going fullscreen remembers the current window size and switches to borderless at the
        /// display resolution. Going back restores that size clipped to the display; for example, a
        /// stored 1920×1080 on a 1600×900 display becomes 1600×900.
        /// </summary>
        public void ToggleFullscreen()
        {
            if (!CanToggleFullscreen)
                return;

            Resolution display = Screen.currentResolution;
            displayTransitionUntil = Time.unscaledTime + 0.75f;

            if (Fullscreen)
            {
                Screen.SetResolution(Mathf.Min(windowSize.x, display.width),
                    Mathf.Min(windowSize.y, display.height), FullScreenMode.Windowed);
            }
            else
            {
                windowSize = new Vector2Int(Screen.width, Screen.height);
                Screen.SetResolution(display.width, display.height, FullScreenMode.FullScreenWindow);
            }
        }

        public void ToggleMap() { MapOpen = !MapOpen; }

        /// <summary>
        /// Putting the roof back forces overview on. With `ToggleOverview`, which forces cutaway
        /// when overview ends, this means the close follow view always has the roof cut away during
        /// play.
        /// </summary>
        public void ToggleRoof()
        {
            SetCutaway(!Cutaway);
            if (!Cutaway)
                Overview = true;
        }

        public void ToggleOverview()
        {
            Overview = !Overview;
            if (!Overview)
                SetCutaway(true);
        }

        /// <summary>
        /// Keeps the property and the environment's roof state in step.
        /// </summary>
        void SetCutaway(bool cutaway)
        {
            Cutaway = cutaway;
            environment.SetCutaway(cutaway);
        }

        /// <summary>
        /// Reports zero motion to the world at the unchanged time; `Update` then stops calling
        /// `PlayFrame`, so the timer and the world clock hold.
        /// </summary>
        void Pause()
        {
            Phase = GamePhase.Paused;
            world.Tick(Vector2.zero, Carried, RepairedMask, worldTime);
        }

        /// <summary>
        /// Resets run data and the spawn position but leaves the phase, the mode, the character and
        /// the view toggles to the caller.
        /// </summary>
        void ResetRun()
        {
            TimeLeft = RoundLength;
            RepairedMask = 0;
            Carried = -1;
            nearby = -1;
            worldTime = 0f;
            MapOpen = false;
            Dispatch = "";
            SetPlayerPosition(DomeEnvironment.Spawn);
            world.Tick(Vector2.zero, Carried, RepairedMask, worldTime);
        }

        /// <summary>
        /// Left or 1 picks Bud, and Right or 2 picks Doyle. X starts exploration before Enter is
        /// checked, so pressing both explores. The world animates idly only on frames that start
        /// nothing.
        /// </summary>
        void UpdateTitle(bool enter)
        {
            if (Input.GetKeyDown(KeyCode.LeftArrow) || Input.GetKeyDown(KeyCode.Alpha1)
                || Input.GetKeyDown(KeyCode.Keypad1))
                SelectCharacter(PlayableCharacter.Bud);
            else if (Input.GetKeyDown(KeyCode.RightArrow) || Input.GetKeyDown(KeyCode.Alpha2)
                || Input.GetKeyDown(KeyCode.Keypad2))
                SelectCharacter(PlayableCharacter.Doyle);

            if (Input.GetKeyDown(KeyCode.X))
            {
                StartExplore();
                return;
            }
            if (enter)
                StartShift();
            else
                AnimateWorld(Vector2.zero);
        }

        /// <summary>
        /// The timer runs only in shift mode and stops at zero, at which point the round is lost
        /// before any movement.
        /// </summary>
        void PlayFrame()
        {
            if (Input.GetKeyDown(KeyCode.Tab)) ToggleMap();
            if (Input.GetKeyDown(KeyCode.V)) ToggleRoof();
            if (Input.GetKeyDown(KeyCode.C)) ToggleOverview();

            if (!Exploring)
                TimeLeft = Mathf.Max(0f, TimeLeft - Time.deltaTime);
            if (!Exploring && TimeLeft <= 0f)
            {
                Phase = GamePhase.Lost;
                Dispatch = "The safety timer locked out the dome.";
                world.Tick(Vector2.zero, Carried, RepairedMask, worldTime);
                audioBus.Play(DomeAudio.Cue.Lost);
                return;
            }

            // Clamping to length 1 keeps diagonals from being faster: (1,1) becomes about (0.707,
            // 0.707). The delta cap limits a stalled frame to a step of 8.2 × 0.08 = 0.656 units.
            var input = new Vector2(
                Axis(KeyCode.D, KeyCode.RightArrow, KeyCode.A, KeyCode.LeftArrow),
                Axis(KeyCode.W, KeyCode.UpArrow, KeyCode.S, KeyCode.DownArrow));
            Vector2 before = playerPosition;
            Move(Vector2.ClampMagnitude(input, 1f) * (WalkSpeed * Mathf.Min(Time.deltaTime, 0.08f)));

            // Found before `Interact` uses it, then found again because picking up or installing
            // changes which stands are eligible.
            nearby = ClosestPoint();
            if (Input.GetKeyDown(KeyCode.E))
            {
                Interact();
                nearby = ClosestPoint();
            }

            // Normalizing a zero displacement yields zero, so a blocked player stands still. If
            // `Interact` just won the round, the motion passed on is zero.
            Vector2 displacement = playerPosition - before;
            AnimateWorld(Phase == GamePhase.Playing ? displacement.normalized : Vector2.zero);
        }

        /// <summary>
        /// Returns 1, -1, or 0 when both directions or neither are held.
        /// </summary>
        static int Axis(KeyCode positive, KeyCode positiveArrow, KeyCode negative, KeyCode negativeArrow)
        {
            return (Input.GetKey(positive) || Input.GetKey(positiveArrow) ? 1 : 0)
                - (Input.GetKey(negative) || Input.GetKey(negativeArrow) ? 1 : 0);
        }

        void AnimateWorld(Vector2 motion)
        {
            worldTime += Time.deltaTime;
            world.Tick(motion, Carried, RepairedMask, worldTime);
        }

        /// <summary>
        /// Tests x and then z separately, so movement blocked on one axis still slides along the
        /// other; the z test uses the updated x.
        /// </summary>
        void Move(Vector2 movement)
        {
            var x = new Vector2(playerPosition.x + movement.x, playerPosition.y);
            if (CanWalk(x)) SetPlayerPosition(x);
            var z = new Vector2(playerPosition.x, playerPosition.y + movement.y);
            if (CanWalk(z)) SetPlayerPosition(z);
        }

        /// <summary>
        /// A position is walkable only if it lies outside every obstacle rectangle and the
        /// environment also accepts it.
        /// </summary>
        bool CanWalk(Vector2 position)
        {
            foreach (Rect forbidden in Obstacles)
                if (forbidden.Contains(position))
                    return false;
            return environment.CanWalk(position);
        }

        /// <summary>
        /// A rectangle centred on the site's x and shifted in z by `zOffset`, padded on every side
        /// by the clearance. For a stand, (0.44 + 0.27) × 2 = 1.42 units square.
        /// </summary>
        static Rect Footprint(int index, float zOffset, float halfWidth, float halfDepth)
        {
            var site = DomeEnvironment.Site(index);
            const float clearance = 0.27f;
            return new Rect(site.x - halfWidth - clearance,
                site.y + zOffset - halfDepth - clearance,
                (halfWidth + clearance) * 2f, (halfDepth + clearance) * 2f);
        }

        void SetPlayerPosition(Vector2 position)
        {
            playerPosition = position;
            // Ground y comes from the environment surface at that point.
            world.Player.localPosition = new Vector3(position.x, environment.SurfaceY(position), position.y);
        }

        /// <summary>
        /// For example, station 2 tests mask &amp; 4.
        /// </summary>
        bool IsRepaired(int station) => (RepairedMask & (1 << station)) != 0;

        /// <summary>
        /// Compares squared distances against squared ranges. Stands whose part is carried or whose
        /// station is already repaired are skipped. Because the test is strict, a tie keeps the
        /// lower index. For example, a station 2.0 away (4 ≤ 6.76) loses to a stand 1.5 away (2.25
        /// ≤ 3.61).
        /// </summary>
        int ClosestPoint()
        {
            int best = -1;
            float bestDistance = float.PositiveInfinity;
            for (int i = 0; i < PointRanges.Length; i++)
            {
                if (i >= PartNames.Length && i < Airlock)
                {
                    int part = i - PartNames.Length;
                    if (Carried == part || IsRepaired(part))
                        continue;
                }
                float distance = (playerPosition - DomeEnvironment.Site(i)).sqrMagnitude;
                if (distance <= PointRanges[i] * PointRanges[i] && distance < bestDistance)
                {
                    best = i;
                    bestDistance = distance;
                }
            }
            return best;
        }

        /// <summary>
        /// The branch order is airlock, then stands, then a repaired station (no action), then the
        /// wrong part (denied), then installation.
        /// </summary>
        void Interact()
        {
            if (nearby == -1) return;

            if (nearby == Airlock)
            {
                if (RepairedMask == AllRepaired)
                {
                    Phase = GamePhase.Won;
                    Dispatch = "Inez here. Bring that exit survey back blank, like everyone else.";
                    audioBus.Play(DomeAudio.Cue.Won);
                }
                else
                {
                    Dispatch = "The airlock needs all three stations online.";
                    audioBus.Play(DomeAudio.Cue.Denied);
                }
            }
            else if (nearby >= PartNames.Length)
            {
                // Swapping needs no other state change, because the old part's stand becomes
                // eligible again once `Carried` no longer names it.
                int pickedUp = nearby - PartNames.Length;
                int previous = Carried;
                Carried = pickedUp;
                Dispatch = previous == -1
                    ? "Take the " + PartNames[Carried].ToLowerInvariant()
                        + " to " + StationNames[Carried] + "."
                    : "Swapped parts. The " + PartNames[previous].ToLowerInvariant()
                        + " went back to its stand.";
                audioBus.Play(DomeAudio.Cue.Pickup);
            }
            else if (IsRepaired(nearby)) return;
            else if (Carried != nearby)
            {
                Dispatch = "Find the " + PartNames[nearby].ToLowerInvariant()
                    + " for " + StationNames[nearby] + ".";
                audioBus.Play(DomeAudio.Cue.Denied);
            }
            else
            {
                // Sets the station's bit and frees the player's hands; the last repair gives the
                // airlock hint instead of the station's line.
                RepairedMask |= 1 << nearby;
                Carried = -1;
                Dispatch = RepairedMask == AllRepaired
                    ? "Interlock cleared. Head back to the airlock."
                    : Repairs[nearby];
                audioBus.Play(DomeAudio.Cue.Repair);
            }
        }

        /// <summary>
        /// The title and overview use a fixed, distant view. Its size is the larger of a height fit
        /// and the required width divided by the aspect ratio. On the title the target shifts left
        /// by up to min(Width × 0.18, aspect × 9); for example, Width 40 at 16:9 gives 7.2.
        /// Otherwise the camera sits 16 up and 20 back from a point just ahead of the player.
        /// </summary>
        void FrameDome()
        {
            bool title = Phase == GamePhase.Title;
            // The floor keeps the width division finite.
            float aspect = Mathf.Max(domeCamera.aspect, 0.1f);
            if (title || Overview)
            {
                float titleSwing = title
                    ? Mathf.Min(environment.Width * 0.18f, aspect * 9f) : 0f;
                var intended = environmentRoot.position + new Vector3(
                    -titleSwing, environment.RoofHeight * 0.23f, -1f);
                float requiredWidth = environment.Width * 0.5f + environment.Depth * 0.09f
                    + 4.5f + titleSwing;
                domeCamera.transform.position = intended + new Vector3(15f, 67f, -79f);
                domeCamera.transform.LookAt(intended);
                domeCamera.orthographicSize = Mathf.Max(
                    environment.Depth * 0.35f + environment.RoofHeight * 0.62f + 3f,
                    requiredWidth / aspect);
            }
            else
            {
                Vector3 target = world.Player.position + new Vector3(0f, 0.5f, 1.15f);
                domeCamera.transform.position = target + new Vector3(0f, 16f, -20f);
                domeCamera.transform.LookAt(target);
                // Keep the player readable in landscape and foreshortened portrait windows.
                domeCamera.orthographicSize = Mathf.Max(9.4f, 11.5f / aspect);
            }
        }

        /// <summary>
        /// The style is created lazily, because `GUI.skin` is only available inside `OnGUI`. Text
        /// scales with the screen height: 1080 gives 1.5, which is 18 pt, clamped to 0.75–2.1.
        /// </summary>
        void DrawMarkers()
        {
            if (markerStyle == null)
                markerStyle = new GUIStyle(GUI.skin.label)
                {
                    alignment = TextAnchor.MiddleCenter,
                    fontStyle = FontStyle.Bold,
                    clipping = TextClipping.Overflow
                };
            float scale = Mathf.Clamp(Screen.height / 720f, 0.75f, 2.1f);
            markerStyle.fontSize = Mathf.RoundToInt(12f * scale);

            // Saved so the HUD drawn afterwards keeps its own tint.
            Color oldColor = GUI.color;
            for (int i = 0; i < PointRanges.Length; i++)
            {
                // The open airlock borrows the hydroponics green; while sealed it is grey.
                if (i == Airlock)
                    DrawMarker(i, RepairedMask == AllRepaired ? "Airlock open" : "Airlock",
                        RepairedMask == AllRepaired
                            ? PartColors[2]
                            : new Color32(178, 196, 204, 255), scale);
                else if (i < PartNames.Length)
                    DrawMarker(i, StationNames[i], PartColors[i], scale);
                else
                {
                    // Hides the same stands that `ClosestPoint` skips.
                    int part = i - PartNames.Length;
                    if (Carried != part && !IsRepaired(part))
                        DrawMarker(i, PartNames[part], PartColors[part], scale);
                }
            }
            GUI.color = oldColor;
        }

        /// <summary>
        /// Skips points behind the camera or within 2 px of a screen edge. GUI y runs downward,
        /// hence `Screen.height - screen.y`. The width is at least 52, so "Fuse" (4 × 7 + 20 = 48)
        /// gets 52. The nearby site is filled with its accent color and dark text; other sites use
        /// a dark fill and light text, each with a 3-unit accent strip on the left.
        /// </summary>
        void DrawMarker(int index, string label, Color accent, float scale)
        {
            var site = DomeEnvironment.Site(index);
            var worldPoint = environmentRoot.TransformPoint(
                new Vector3(site.x, environment.SurfaceY(site) + MarkerHeights[index], site.y));
            Vector3 screen = domeCamera.WorldToScreenPoint(worldPoint);
            if (screen.z <= 0f || screen.x < 2f || screen.x > Screen.width - 2f
                || screen.y < 2f || screen.y > Screen.height - 2f)
                return;

            float width = Mathf.Max(52f, label.Length * 7 + 20f) * scale;
            var box = new Rect(screen.x - width * 0.5f,
                Screen.height - screen.y - 9f * scale, width, 20f * scale);

            bool highlighted = index == nearby;
            GUI.color = highlighted ? accent : new Color32(27, 39, 49, 235);
            GUI.DrawTexture(box, Texture2D.whiteTexture);
            GUI.color = accent;
            GUI.DrawTexture(new Rect(box.x, box.y, 3f * scale, box.height), Texture2D.whiteTexture);
            GUI.color = highlighted ? new Color32(27, 39, 49, 255) : new Color32(241, 249, 244, 255);
            GUI.Label(box, label, markerStyle);
        }
    }
}
