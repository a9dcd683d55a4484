/*
 * Checks DomeGame through the Play helpers. Each test starts a fresh game, some with
 * DomeEnvironment settings, then drives it with frames, keys and walks. It asserts on the game's
 * public state, on labels and sounds recorded by StandIn, on the scene hierarchy and on mesh
 * vertices. Some checks call DomeEnvironment's static helpers without a game. All tests share
 * StandIn's static state, which is why the assembly attribute in Play.cs turns off parallel test
 * runs.
 */
using System.Linq;
using UnityEngine;
using Xunit;
using static DomeShift.Tests.Play;

namespace DomeShift.Tests
{
    /// <summary>The rules, branches and limits that the jobs rest on, grouped by script.</summary>
    public class RuleTests
    {
        [Fact]
        public void DomeGame_PointsAreReachedWithinTheirRangeAndStandsAreSkippedOnceUsed()
        {
            var game = Start();
            Press(KeyCode.X);
            // A point one unit below FuseStand gives no prompt, while FuseStand itself does, which
            // brackets the stand's reach.
            Walk(game, Corridor, new Vector2(24f, -11.5f));
            Assert.Equal("", game.Prompt);
            Walk(game, FuseStand);
            Assert.Equal("E  Pick up fuse", game.Prompt);
            Press(KeyCode.E);
            Assert.Equal("", game.Prompt);
            // The walk passes through (23, -10.5) on its way to Generator.
            Walk(game, new Vector2(23f, -10.5f), Generator);
            Press(KeyCode.E);
            Assert.Equal("Generator is online", game.Prompt);
            // A second E at the online generator must add no sound.
            int heard = StandIn.Sounds.Count;
            Press(KeyCode.E);
            Assert.Equal(heard, StandIn.Sounds.Count);
            // Back at the used fuse stand there is no prompt, and E leaves Carried at -1.
            Walk(game, new Vector2(23f, -10.5f), FuseStand);
            Assert.Equal("", game.Prompt);
            Press(KeyCode.E);
            Assert.Equal(-1, game.Carried);
        }

        [Fact]
        public void DomeGame_CharacterChangesOnlyOnTheTitleAndAfterARoundOrAnExplorePause()
        {
            var game = Start();
            Press(KeyCode.Return);
            Press(KeyCode.RightArrow);
            // During play, SelectCharacter leaves Bud in place, and ChooseCharacter changes
            // neither the playing nor the paused phase.
            game.SelectCharacter(PlayableCharacter.Doyle);
            Assert.Equal(PlayableCharacter.Bud, game.Character);
            game.ChooseCharacter();
            Assert.Equal(GamePhase.Playing, game.Phase);
            Press(KeyCode.Escape);
            game.ChooseCharacter();
            Assert.Equal(GamePhase.Paused, game.Phase);
            Assert.False(Shows("Return to title"));
        }

        [Fact]
        public void DomeGame_TheClockEndsTheShiftBeforeTheLastMove()
        {
            var game = Start();
            Press(KeyCode.Return);
            while (game.TimeLeft > .05f) Frames(1);
            var before = Position(game);
            StandIn.Press(KeyCode.W);
            StandIn.RunFrame(.05f);
            Frames(10);
            Assert.Equal(GamePhase.Lost, game.Phase);
            Assert.Equal(before, Position(game));
        }

        [Fact]
        public void DomeGame_FocusLostDuringAFullscreenSwitchDoesNotPause()
        {
            var game = Start();
            // Focus loss on the title keeps the title, and focus loss right after F11 keeps play
            // going. Only after a second of play does it pause.
            StandIn.SetFocus(false);
            Assert.Equal(GamePhase.Title, game.Phase);
            Press(KeyCode.Return);
            Press(KeyCode.F11);
            StandIn.SetFocus(false);
            Assert.Equal(GamePhase.Playing, game.Phase);
            Wait(1f);
            StandIn.SetFocus(false);
            Assert.Equal(GamePhase.Paused, game.Phase);
        }

        [Fact]
        public void DomeEnvironment_RegionsSplitOnTheGridLinesAndWalkingKeepsOffWallsAndCorners()
        {
            // The lines x = 14 and y = 0 are boundaries. (14, 0) is still Orchard, while at x
            // 14.01 the point is FogDesert at y 0 and ThornScrub at y .01.
            Assert.Equal(DomeRegion.Orchard, DomeEnvironment.RegionAt(new Vector2(14f, 0f)));
            Assert.Equal(DomeRegion.FogDesert, DomeEnvironment.RegionAt(new Vector2(14.01f, 0f)));
            Assert.Equal(DomeRegion.ThornScrub, DomeEnvironment.RegionAt(new Vector2(14.01f, .01f)));
            Assert.Equal(DomeRegion.Ocean, DomeEnvironment.RegionAt(new Vector2(-14f, 10.5f)));
            Assert.Equal(DomeRegion.Rainforest, DomeEnvironment.RegionAt(new Vector2(-14.01f, 10.5f)));
            Assert.Equal(DomeRegion.HumanHabitat, DomeEnvironment.RegionAt(new Vector2(0f, -11f)));
            Assert.Equal(DomeRegion.Agriculture, DomeEnvironment.RegionAt(new Vector2(-14.01f, -11f)));
            // A point far outside the map clamps to (1, 0).
            var corner = DomeEnvironment.MapCoordinates(new Vector2(100f, -100f));
            Assert.Equal((1f, 0f), (corner.x, corner.y));
            Start();
            var environment = Play.Environment;
            // Walkable edges: at y 0 the edge lies between x 42.1 and 42.3, and at x -40 it lies
            // between y -27.05 and -27.15.
            Assert.True(environment.CanWalk(new Vector2(42.1f, 0f)));
            Assert.False(environment.CanWalk(new Vector2(42.3f, 0f)));
            Assert.False(environment.CanWalk(new Vector2(0f, -31.3f)));
            Assert.True(environment.CanWalk(new Vector2(-40f, -27.05f)));
            Assert.False(environment.CanWalk(new Vector2(-40f, -27.15f)));
        }

        [Fact]
        public void DomeBiomes_WaterIsRefusedDecksCarryThePlayerAndTrunksAndBarriersBlock()
        {
            var game = Start();
            var environment = Play.Environment;
            Assert.False(environment.CanWalk(new Vector2(0f, 20f)));
            Assert.False(environment.CanWalk(new Vector2(30f, 20f)));
            Assert.True(environment.CanWalk(new Vector2(30f, 22.5f)));
            Assert.False(environment.CanWalk(new Vector2(29.7f, -16.45f)));
            Assert.False(environment.CanWalk(new Vector2(33.4f, -23.45f)));
            Assert.False(environment.CanWalk(new Vector2(-7.3f, -18.4f)));
            // Surface height differs by place: .035 in the corridor and .172 at (-5, 20).
            Assert.Equal(.035f, environment.SurfaceY(new Vector2(0f, -10.5f)));
            Assert.Equal(.172f, environment.SurfaceY(new Vector2(-5f, 20f)));
            Press(KeyCode.X);
            // The last leg runs north along x 2.5 and must stop within .1 of y 20, with the
            // player's local height at .23.
            Walk(game, Corridor, new Vector2(2.5f, -10.5f), new Vector2(2.5f, 20f));
            Assert.InRange(Position(game).y, 19.9f, 20.1f);
            Assert.Equal(.23f, Find("Dome Shift/Generated Bio-Dome/Shift equipment and crew/Player").localPosition.y);
            Walk(game, new Vector2(-5f, 20f));
            // With precision 0 both values are rounded to whole numbers, so the westward walk must
            // stop at an x that rounds to 1, still in Ocean.
            Assert.Equal(1f, Position(game).x, 0);
            Assert.Equal(DomeRegion.Ocean, game.CurrentRegion);
        }

        [Fact]
        public void DomeBiomes_TheSameSeedGivesTheSameDome()
        {
            const string Rocks = "Dome Shift/Generated Bio-Dome/Biome terrain and furnishings/Biome #829171";
            Start("seed=31");
            // Vertex lists of the same generated mesh from two games with seed 31 must match
            // element by element.
            var first = Vertices(Rocks);
            Start("seed=31");
            Assert.Equal(first, Vertices(Rocks));
        }

        [Fact]
        public void DomeArchitecture_TheShellStaysInsideTheChamferedOutlineAndGlazingOffBuildsNoPanes()
        {
            Start();
            foreach (string part in new[] { "Spaceframe and columns", "Pane muntins and wall braces", "Sage glass panels" })
                foreach (var v in Vertices("Dome Shift/Generated Bio-Dome/Glass superstructure/" + part))
                {
                    // The shell is the rectangle |x| ≤ 43.2, |z| ≤ 32.2 with its corners cut by
                    // |x| + |z| ≤ 68.3. For example, (43, 25) sums to 68 and passes, and (43, 32)
                    // sums to 75 and fails.
                    bool shell = Mathf.Abs(v.x) <= 43.2f && Mathf.Abs(v.z) <= 32.2f && Mathf.Abs(v.x) + Mathf.Abs(v.z) <= 68.3f;
                    // Vertices in the entry strip |x| ≤ 4.6 with z ≥ -37.5 are also allowed.
                    bool entry = Mathf.Abs(v.x) <= 4.6f && v.z >= -37.5f;
                    Assert.True(shell || entry, part + " " + v);
                }
            Start("glazing=false");
            Assert.NotNull(Find("Dome Shift/Generated Bio-Dome/Glass superstructure/Spaceframe and columns"));
            Assert.Null(Find("Dome Shift/Generated Bio-Dome/Glass superstructure/Sage glass panels"));
        }

        [Fact]
        public void DomeHud_TheClockRoundsUpAndMapLabelsLieWhereTheirRegionsDo()
        {
            var game = Start();
            Press(KeyCode.Return);
            Wait(.5f);
            // Half a second after the shift starts, the label still reads 2:30, so the remaining
            // time is rounded up rather than down.
            Assert.True(Shows("2:30"));
            Press(KeyCode.Tab);
            Rect Region(DomeRegion region) => Label(DomeEnvironment.RegionName(region)).Rect;
            // Each pair of region labels must not overlap along the compared axis, which fixes
            // their order on the map.
            Assert.True(Region(DomeRegion.Rainforest).xMax < Region(DomeRegion.Ocean).xMin);
            Assert.True(Region(DomeRegion.Ocean).xMax < Region(DomeRegion.MangroveWetlands).xMin);
            Assert.True(Region(DomeRegion.Rainforest).yMax < Region(DomeRegion.Savanna).yMin);
            Assert.True(Region(DomeRegion.ThornScrub).yMax < Region(DomeRegion.FogDesert).yMin);
            Assert.True(Region(DomeRegion.Savanna).yMax < Region(DomeRegion.Agriculture).yMin);
        }

        [Fact]
        public void DomeAudio_CuesAreMadeToTheirLength()
        {
            var game = Start();
            var effects = Find("Dome Shift").GetComponent<AudioSource>();
            Press(KeyCode.Return);
            // The start cue is 17280 samples at 24000 Hz, which is 0.72 s.
            Assert.Equal(("Shift start", 17280, 24000), (effects.clip.name, effects.clip.samples, effects.clip.frequency));
            var samples = new float[effects.clip.samples];
            effects.clip.GetData(samples, 0);
            Assert.Equal(0f, samples[0]);
            // The cue must begin at exactly zero, peak above .2 and stay strictly inside ±1.
            Assert.True(samples.Max() > .2f && samples.All(s => Mathf.Abs(s) < 1f));
            // After 150.1 s the timeout cue, 21840 samples or 0.91 s at that rate, replaces the
            // start cue on the same source.
            Wait(150.1f);
            Assert.Equal(("Shift timeout", 21840), (effects.clip.name, effects.clip.samples));
        }
    }
}
