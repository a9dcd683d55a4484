using System.Linq;
using UnityEngine;
using Xunit;
using static DomeShift.Tests.Play;

namespace DomeShift.Tests
{
    /// <summary>One test for each job of shared/jobs.md, played as a player plays it.</summary>
    public class JobTests
    {
        /// <summary>
        /// Path prefix of the crew and station objects inside the generated dome; the tests append
        /// Player, Generator and their children to it.
        /// </summary>
        const string Crew = "Dome Shift/Generated Bio-Dome/Shift equipment and crew/";

        [Fact]
        public void Job01_StartShowsTheTitleCardOverTheDomeAndPlaysTheHum()
        {
            // Right after start only the ventilation hum has been reported, so Sounds must equal
            // exactly that one name, not merely contain it.
            var game = Start();
            Assert.Equal(GamePhase.Title, game.Phase);
            foreach (string text in new[] { "DOME", "SHIFT", "Bud", "Doyle", "EXPLORE DOME", "Start timed shift", "WASD / ARROWS", "Fullscreen", "SOUND ON    M" })
                Assert.True(Shows(text), text);
            Assert.Equal(new[] { "Dome ventilation" }, StandIn.Sounds);
            Assert.NotNull(Find(Crew + "Player"));
        }

        [Fact]
        public void Job02_CharacterIsChosenOnTheTitleByKeysAndCards()
        {
            var game = Start();
            // From Bud, the right arrow selects Doyle, and the chosen character's model under the
            // movement rig is the only one of the two left active.
            Press(KeyCode.RightArrow);
            Assert.Equal(PlayableCharacter.Doyle, game.Character);
            Assert.True(Find(Crew + "Player/Movement rig/Doyle").gameObject.activeSelf);
            Assert.False(Find(Crew + "Player/Movement rig/Bud").gameObject.activeSelf);
            // Keypad and number-row keys pick by position: 1 is Bud and 2 is Doyle; clicking the
            // card labelled Macintosh picks Bud again.
            Press(KeyCode.Keypad1);
            Assert.Equal(PlayableCharacter.Bud, game.Character);
            Press(KeyCode.Alpha2);
            Assert.Equal(PlayableCharacter.Doyle, game.Character);
            Click("Macintosh");
            Assert.Equal(PlayableCharacter.Bud, game.Character);
            Assert.True(Find(Crew + "Player/Movement rig/Bud").gameObject.activeSelf);
        }

        [Fact]
        public void Job03_TimedShiftStartsWithTheClockAndTheDispatch()
        {
            var game = Start();
            Click("Start timed shift");
            Assert.Equal(GamePhase.Playing, game.Phase);
            Assert.False(game.Exploring);
            // A fresh timed shift shows no repairs out of three and the full 2:30 clock, that is
            // 150 seconds.
            Assert.True(Shows("0 / 3") && Shows("2:30") && Shows("RESTORE THE DOME"));
            Assert.StartsWith("Bud, ", game.Dispatch);
            Assert.Equal("Shift start", StandIn.Sounds.Last());
            Wait(2.5f);
            // After 2.5 s the clock holds 147.5 s; it shows 2:28, so the display does not truncate
            // the seconds, which would give 2:27.
            Assert.Equal(147.5f, game.TimeLeft, 1);
            Assert.True(Shows("2:28"));
        }

        [Fact]
        public void Job04_ExploringHasNoClockAndNamesTheRegion()
        {
            var game = Start();
            Press(KeyCode.X);
            Assert.True(game.Exploring);
            Assert.Equal(GamePhase.Playing, game.Phase);
            Wait(3f);
            // Exploring never counts down: after 3 s TimeLeft still equals RoundLength, and no
            // safety readout is drawn.
            Assert.Equal(game.RoundLength, game.TimeLeft);
            Assert.True(Shows("EXPLORING AS BUD") && Shows("Human Habitat"));
            Assert.False(Shows("SAFETY"));
            // Escape opens the pause menu; leaving to the title and clicking EXPLORE DOME must
            // start exploring again, not a timed shift.
            Press(KeyCode.Escape);
            Click("Return to title");
            Click("EXPLORE DOME");
            Assert.True(game.Exploring);
        }

        [Fact]
        public void Job05_WalkingFollowsTheRegionsAndStopsAtWalls()
        {
            var game = Start();
            // Return starts a timed shift from the title, the same phase that clicking Start timed
            // shift gives in Job03.
            Press(KeyCode.Return);
            Hold(2f, KeyCode.W);
            Assert.Equal(DomeRegion.Orchard, game.CurrentRegion);
            Assert.True(Shows("Orchard"));
            Hold(4f, KeyCode.S);
            // Four seconds south runs into the wall, so the y position is checked against a
            // 0.2-unit band rather than one value.
            Assert.InRange(Position(game).y, -31.2f, -31f);
            Hold(.5f, KeyCode.D);
            // Half a second east then moves x to 4.1, compared rounded to one decimal place.
            Assert.Equal(4.1f, Position(game).x, 1);
        }

        [Fact]
        public void Job06_PartsArePickedUpAndSwappedAtTheStands()
        {
            var game = Start();
            Press(KeyCode.X);
            Walk(game, Corridor, FuseStand);
            Assert.Equal("E  Pick up fuse", game.Prompt);
            Press(KeyCode.E);
            // Carried holds the index of the part in hand: 0 for the fuse after the pickup, 1
            // after swapping it for the mesh filter, and -1 once a part is installed (Job07).
            Assert.Equal(0, game.Carried);
            Assert.Equal("Take the fuse to Generator.", game.Dispatch);
            Assert.Equal("Supply pickup", StandIn.Sounds.Last());
            // The literal points are passed between the named spots as further stops on the route.
            Walk(game, new Vector2(23f, -10.5f), EastCorridor, NorthEast, FilterStand);
            Assert.Equal("E  Swap for mesh filter", game.Prompt);
            Press(KeyCode.E);
            Assert.Equal(1, game.Carried);
            Assert.Equal("Swapped parts. The fuse went back to its stand.", game.Dispatch);
        }

        [Fact]
        public void Job07_APartInstalledAtItsStationBringsItOnline()
        {
            var game = Start();
            Press(KeyCode.Return);
            Walk(game, Corridor, new Vector2(23f, -10.5f), Generator);
            // Using a station with nothing in hand is refused with a dispatch naming the missing
            // part and the Access denied sound.
            Press(KeyCode.E);
            Assert.Equal("Find the fuse for Generator.", game.Dispatch);
            Assert.Equal("Access denied", StandIn.Sounds.Last());
            Walk(game, new Vector2(23f, -10.5f), FuseStand);
            Press(KeyCode.E);
            Walk(game, new Vector2(23f, -10.5f), Generator);
            Assert.Equal("E  Install fuse", game.Prompt);
            Press(KeyCode.E);
            // RepairedMask has one bit per station; installing the fuse at the generator makes it
            // 1, and the carried part is used up.
            Assert.Equal(1, game.RepairedMask);
            Assert.Equal(-1, game.Carried);
            Assert.StartsWith("Power's back", game.Dispatch);
            Assert.Equal("Station repaired", StandIn.Sounds.Last());
            Assert.True(Shows("1 / 3") && Shows("ONLINE"));
            // The indicator's material name carries its colour, so comparing the name checks the
            // colour the beacon takes once the station is online.
            Assert.Equal("Dome Shift #A4FFB9", Find(Crew + "Generator/Status beacon/Indicator").GetComponent<MeshRenderer>().sharedMaterial.name);
        }

        [Fact]
        public void Job08_TheAirlockOpensOnlyWhenAllStationsAreOnline()
        {
            var game = Start();
            Press(KeyCode.Return);
            Walk(game, Airlock);
            // With no station repaired the airlock only explains what it needs, and the shift
            // stays in play.
            Press(KeyCode.E);
            Assert.Equal("The airlock needs all three stations online.", game.Dispatch);
            Assert.Equal(GamePhase.Playing, game.Phase);
            Walk(game, Corridor, FuseStand); Press(KeyCode.E);
            Walk(game, new Vector2(23f, -10.5f), Generator); Press(KeyCode.E);
            Walk(game, new Vector2(23f, -10.5f), EastCorridor, NorthEast, FilterStand); Press(KeyCode.E);
            Walk(game, NorthEast, Cooling); Press(KeyCode.E);
            Walk(game, new Vector2(0f, 10.5f), new Vector2(0f, -3f), SeedStand); Press(KeyCode.E);
            Walk(game, new Vector2(-6.2f, -10.5f), new Vector2(-27f, -10.5f), Hydroponics); Press(KeyCode.E);
            // Three stations, one bit each: 1 + 2 + 4 gives a mask of 7, after which the HUD sends
            // the player back to the airlock.
            Assert.Equal(7, game.RepairedMask);
            Assert.True(Shows("RETURN TO THE AIRLOCK"));
            Walk(game, new Vector2(-27f, -10.5f), Corridor, Airlock);
            Assert.Equal("E  Cycle the airlock", game.Prompt);
            Press(KeyCode.E);
            Assert.Equal(GamePhase.Won, game.Phase);
            Assert.True(Shows("You made it out."));
            Assert.Equal("Airlock released", StandIn.Sounds.Last());
        }

        [Fact]
        public void Job09_TheClockRunningOutLosesTheShift()
        {
            var game = Start();
            Press(KeyCode.Return);
            // 150.1 s is just past the 150-second clock, so the shift is lost and the clock is
            // shown at 0:00.
            Wait(150.1f);
            Assert.Equal(GamePhase.Lost, game.Phase);
            Assert.True(Shows("Lockdown.") && Shows("0:00"));
            Assert.Equal("Shift timeout", StandIn.Sounds.Last());
        }

        [Fact]
        public void Job10_TheShiftReportRetriesOrChangesCharacter()
        {
            var game = Start();
            Press(KeyCode.Return);
            Wait(150.1f);
            // R retries at once with a full clock; the report is then reached again by losing each
            // time before trying the next way out: the RETRY AS BUD button, B to the title, and
            // the Change character button.
            Press(KeyCode.R);
            Assert.Equal(GamePhase.Playing, game.Phase);
            Assert.Equal(game.RoundLength, game.TimeLeft, 1);
            Wait(150.1f);
            Click("RETRY AS BUD");
            Assert.Equal(GamePhase.Playing, game.Phase);
            Wait(150.1f);
            Press(KeyCode.B);
            Assert.Equal(GamePhase.Title, game.Phase);
            Press(KeyCode.Return);
            Wait(150.1f);
            Click("Change character");
            Assert.Equal(GamePhase.Title, game.Phase);
        }

        [Fact]
        public void Job11_PauseHoldsTheClockAndResumes()
        {
            var game = Start();
            Press(KeyCode.Return);
            // Escape pauses a timed shift, and TimeLeft stays the same over two seconds of frames.
            Press(KeyCode.Escape);
            Assert.Equal(GamePhase.Paused, game.Phase);
            float left = game.TimeLeft;
            Wait(2f);
            Assert.Equal(left, game.TimeLeft);
            Assert.True(Shows("Taking a break?"));
            Press(KeyCode.Return);
            Assert.Equal(GamePhase.Playing, game.Phase);
            // Losing focus pauses too. SetFocus runs no frame, so the pause menu has not been
            // repainted into StandIn.Labels yet; one frame draws it before its button is clicked.
            StandIn.SetFocus(false);
            Assert.Equal(GamePhase.Paused, game.Phase);
            Frames(1);
            Click("RESUME SHIFT");
            Assert.Equal(GamePhase.Playing, game.Phase);
            // Escape toggles, so a second press resumes; B in the pause menu of a timed shift
            // changes nothing, while from an exploring pause it returns to the title.
            Press(KeyCode.Escape);
            Press(KeyCode.Escape);
            Assert.Equal(GamePhase.Playing, game.Phase);
            Press(KeyCode.Escape);
            Press(KeyCode.B);
            Assert.Equal(GamePhase.Paused, game.Phase);
            game = Start();
            Press(KeyCode.X);
            Press(KeyCode.Escape);
            Assert.True(Shows("Human Habitat") && Shows("Return to title"));
            Press(KeyCode.B);
            Assert.Equal(GamePhase.Title, game.Phase);
        }

        [Fact]
        public void Job12_TheMapShowsRegionsAndPinsWithNameCards()
        {
            var game = Start();
            Press(KeyCode.X);
            Click("Map");
            Assert.True(game.MapOpen);
            // An exploring map shows no station or spare pins; those appear only in a timed shift,
            // opened here with Tab after going back to the title.
            Assert.False(Shows("Station") || Shows("Spare"));
            Press(KeyCode.Escape);
            Press(KeyCode.B);
            Press(KeyCode.Return);
            Press(KeyCode.Tab);
            Assert.True(game.MapOpen);
            Assert.True(Shows("Dome map") && Shows("Station") && Shows("Spare") && Shows("Film tour") && Shows("N"));
            var map = Label("Dome map").Rect;
            // Labels use screen pixels from the top left, so y greater than the heading's yMax
            // puts every region name below the Dome map heading.
            foreach (DomeRegion region in System.Enum.GetValues(typeof(DomeRegion)))
                Assert.Contains(StandIn.Labels, label => label.Text == DomeEnvironment.RegionName(region) && label.Rect.y > map.yMax);
            Assert.Equal(1, Count("Airlock"));
            // MoveMouse only stores the position; the next frame's events carry it, and hovering
            // at (640, 560) adds a second Airlock label, its name card.
            StandIn.MoveMouse(640f, 560f);
            Frames(1);
            Assert.Equal(2, Count("Airlock"));
            Click("Close");
            Assert.False(game.MapOpen);
        }

        [Fact]
        public void Job13_CamerasSwitchAndTheRoofIsShownOrCutAway()
        {
            var game = Start();
            var glass = Find("Dome Shift/Generated Bio-Dome/Glass superstructure").gameObject;
            var camera = Find("Dome Shift/Dome Camera").GetComponent<Camera>();
            // The glass roof is shown on the title but cut away once play starts, with the camera
            // at an orthographic size of 9.4.
            Assert.True(glass.activeSelf);
            Press(KeyCode.Return);
            Assert.False(glass.activeSelf);
            Assert.Equal(9.4f, camera.orthographicSize);
            Press(KeyCode.C);
            Assert.True(game.Overview && Shows("Overview cam"));
            Assert.True(camera.orthographicSize > 20f);
            Press(KeyCode.C);
            // C toggles the overview and V shows the roof; going back to the play camera with C
            // cuts the roof away again.
            Press(KeyCode.V);
            Assert.True(glass.activeSelf && game.Overview && Shows("Roof visible"));
            Press(KeyCode.C);
            Assert.False(glass.activeSelf || game.Overview);
        }

        [Fact]
        public void Job14_MuteIsSavedForTheNextStart()
        {
            string preferences = NewPreferences();
            var game = Open(true, preferences);
            // M mutes at once, and the shift start that follows is never reported, because StandIn
            // drops clips whose source is muted at the end of the frame.
            Press(KeyCode.M);
            Assert.True(game.Muted && Shows("SOUND OFF    M"));
            Press(KeyCode.Return);
            Assert.Equal(new[] { "Dome ventilation" }, StandIn.Sounds);
            // Opening again with the same preferences file reads it back, so the game starts muted
            // and even the ventilation hum is not reported.
            game = Open(true, preferences);
            Assert.True(game.Muted);
            Assert.Empty(StandIn.Sounds);
            Click("SOUND OFF    M");
            Assert.False(game.Muted);
            Press(KeyCode.X);
            Assert.Equal(new[] { "Shift start" }, StandIn.Sounds);
            System.IO.File.Delete(preferences);
        }

        [Fact]
        public void Job15_FullscreenAndBackToTheRememberedWindow()
        {
            var game = Start();
            // Fullscreen takes the display size StandIn.Reset sets, 1920×1080, and going windowed
            // must restore the 1000×600 the window had before.
            StandIn.Resize(1000, 600);
            Press(KeyCode.F11);
            Assert.True(game.Fullscreen);
            Assert.Equal((1920, 1080), (Screen.width, Screen.height));
            Frames(1);
            Click("Windowed");
            Assert.False(game.Fullscreen);
            Assert.Equal((1000, 600), (Screen.width, Screen.height));
        }

        [Fact]
        public void Job16_MarkersFloatOverThePointsAndThePromptSaysWhatEDoes()
        {
            var game = Start();
            Press(KeyCode.Return);
            var marker = Label("Airlock").Rect.center;
            // The airlock marker's centre sits on the screen's middle column, compared in whole
            // pixels, and in the lower half, as y grows downward.
            Assert.Equal(Screen.width / 2f, marker.x, 0);
            Assert.InRange(marker.y, Screen.height / 2f, Screen.height);
            Walk(game, Airlock);
            // Near the sealed airlock the prompt carries a notice instead of an E action, and the
            // same text is drawn on screen.
            Assert.Equal("Airlock sealed until repairs are complete", game.Prompt);
            Assert.True(Shows("Airlock sealed until repairs are complete"));
        }

        [Fact]
        public void Job17_TheDomeIsGeneratedFromTheEnvironmentSettings()
        {
            Start();
            foreach (string part in new[] { "Foundation and galleries", "Glass superstructure/Sage glass panels", "Biome terrain and furnishings", "Shift equipment and crew/Player" })
                Assert.NotNull(Find("Dome Shift/Generated Bio-Dome/" + part));
            // The vertex arrays of the same biome mesh differ between the default build and seed
            // 7; xUnit compares the arrays element by element.
            var trees = Vertices("Dome Shift/Generated Bio-Dome/Biome terrain and furnishings/Biome #57945B");
            Start("seed=7", "width=126", "roofHeight=22");
            Assert.NotEqual(trees, Vertices("Dome Shift/Generated Bio-Dome/Biome terrain and furnishings/Biome #57945B"));
            // width=126 scales the dome by 126/86, about 1.4651, checked to four decimal places.
            Assert.Equal(126f / 86f, Find("Dome Shift/Generated Bio-Dome").localScale.x, 4);
            // roofHeight=22 puts the highest spaceframe vertex at 22, compared as a whole number.
            Assert.Equal(22f, Vertices("Dome Shift/Generated Bio-Dome/Glass superstructure/Spaceframe and columns").Max(v => v.y), 0);
        }

        [Fact]
        public void Job18_TheEditorPreviewHonoursItsSettings()
        {
            // The editor preview adds its own sunlight, keeps the roof and builds no camera;
            // sceneCutaway=true hides the roof and showScenePreview=false builds no dome at all.
            Open(false, NewPreferences());
            Assert.NotNull(Find("Dome Shift/Generated Bio-Dome/Preview sunlight"));
            Assert.True(Find("Dome Shift/Generated Bio-Dome/Glass superstructure").gameObject.activeSelf);
            Assert.Null(Find("Dome Shift/Dome Camera"));
            Open(false, NewPreferences(), "sceneCutaway=true");
            Assert.False(Find("Dome Shift/Generated Bio-Dome/Glass superstructure").gameObject.activeSelf);
            Open(false, NewPreferences(), "showScenePreview=false");
            Assert.Null(Find("Dome Shift/Generated Bio-Dome"));
        }
    }
}
