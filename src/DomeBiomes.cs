/*
 * Builds the ground, water, paths, plants and structures of ten dome regions, then merges all of
 * it into one mesh per colour and records where walking is blocked. The constructor runs one
 * builder per region. Each builder calls Begin first, which reseeds the shared random generator
 * from the profile seed and the region, so a region's layout repeats for the same seed and profile
 * settings. Builders send geometry through Add, Bar and Face into Surface buckets keyed by hex
 * colour, and record footprints with Block and AvoidTrunk. Once every region is done, each Surface
 * builds its mesh under one root, and CanWalk tests floor points against the outline, water, decks
 * and the recorded footprints.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using Rng = System.Random;

namespace DomeShift
{
    internal sealed partial class DomeBiomes
    {
        /// <summary>
        /// Floor points kept clear of clutter. TerrainHeight flattens the ground within 2.4 of each
        /// point, Scatter rejects candidates closer than 2.9, and Orchard drops basins closer than
        /// 3.3.
        /// </summary>
        private static readonly Vector2[] ServicePoints =
        {
            new Vector2(23, -17), new Vector2(-3, 13), new Vector2(-27, -15),
            new Vector2(24, -9), new Vector2(18, 11), new Vector2(-7, -3),
            new Vector2(0, -29), new Vector2(0, -23)
        };

        /// <summary>
        /// Water rectangle for Ocean. Water tiles it, and Ocean places its reef clusters inside it.
        /// </summary>
        private static readonly Rect Lagoon = Rect.MinMaxRect(-11.8f, 15.5f, 11.8f, 29.5f);
        /// <summary>
        /// Water rectangle for Mangroves.
        /// </summary>
        private static readonly Rect Wetland = Rect.MinMaxRect(16.5f, 15.3f, 40.4f, 29.7f);
        /// <summary>
        /// Deck rectangles. AddBoardwalk draws them by index, and IsDeck checks them, so CanWalk
        /// accepts deck points even when they are over water. Water ripples, scatter and reef
        /// placement all skip deck points.
        /// </summary>
        private static readonly Rect[] WalkDecks =
        {
            Rect.MinMaxRect(-12.25f, 14.1f, 12.25f, 16.8f), Rect.MinMaxRect(1.0f, 15.5f, 4.1f, 30.1f),
            Rect.MinMaxRect(-2.1f, 23.8f, 7.1f, 26.0f), Rect.MinMaxRect(25.8f, 13.75f, 28.6f, 30.4f),
            Rect.MinMaxRect(15.9f, 21.55f, 40.95f, 24.2f)
        };

        /// <summary>
        /// Every shape is unit-sized and centred on the origin, with y running from -0.5 to 0.5.
        /// Callers therefore pass full extents as the size, and Bar can place a shape at the
        /// midpoint of its two ends. Prism is an eight-sided capped cylinder and Cone tapers to a
        /// point. Crown's end radii are zero, so it closes without caps.
        /// </summary>
        private static readonly Shape Cube = MakeBox();
        private static readonly Shape Prism = MakeLathe(new[] { -.5f, .5f }, new[] { .5f, .5f }, 8, true);
        private static readonly Shape Cone = MakeLathe(new[] { -.5f, .5f }, new[] { .5f, 0f }, 7, true);
        private static readonly Shape Crown = MakeLathe(new[] { -.5f, -.32f, 0f, .32f, .5f },
            new[] { 0f, .38f, .5f, .38f, 0f }, 8, false);

        private readonly DomeEnvironment profile;
        private readonly Transform root;
        private readonly Shader shader;
        /// <summary>
        /// Reseeded by Begin for each region. Range and Spin both draw from it, so adding or
        /// removing a draw inside a builder shifts every later result in that region, but not in
        /// other regions.
        /// </summary>
        private Rng random;
        private readonly List<Terrain> terrains = new List<Terrain>();
        /// <summary>
        /// Axis-aligned footprints, added by Block, that CanWalk rejects.
        /// </summary>
        private readonly List<Rect> barriers = new List<Rect>();
        /// <summary>
        /// Circular footprints, added by AvoidTrunk, that CanWalk rejects.
        /// </summary>
        private readonly List<Trunk> trunks = new List<Trunk>();
        /// <summary>
        /// Keyed by the exact hex string with a case-sensitive comparer, so two spellings of the
        /// same colour make two separate meshes.
        /// </summary>
        private readonly Dictionary<string, Surface> surfaces = new Dictionary<string, Surface>();

        /// <summary>
        /// Height-field parameters for one region. Relief is the amplitude after scaling by the
        /// profile, Phase is a random offset in radians, and Dunes selects the diagonal sine
        /// profile.
        /// </summary>
        private readonly struct Terrain
        {
            public readonly Rect Bounds;
            public readonly float Relief, Phase;
            public readonly bool Dunes;

            public Terrain(Rect bounds, float relief, float phase, bool dunes)
            {
                Bounds = bounds;
                Relief = relief;
                Phase = phase;
                Dunes = dunes;
            }
        }

        /// <summary>
        /// Stores the squared radius so CanWalk can compare squared distances without taking a
        /// square root.
        /// </summary>
        private readonly struct Trunk
        {
            public readonly Vector2 Center;
            public readonly float RadiusSquared;

            public Trunk(Vector2 center, float radiusSquared)
            {
                Center = center;
                RadiusSquared = radiusSquared;
            }
        }

        /// <summary>
        /// Unit-space vertices and triangle indices, shared by every instance. Surface.Add copies
        /// the vertices out transformed, so the shape arrays themselves never change.
        /// </summary>
        private readonly struct Shape
        {
            public readonly Vector3[] Vertices;
            public readonly int[] Indices;

            public Shape(Vector3[] vertices, int[] indices)
            {
                Vertices = vertices;
                Indices = indices;
            }
        }

        /// <summary>
        /// Each builder reseeds in Begin, so the order of the builders changes only the order of
        /// the barrier, trunk and surface lists, not any random result.
        /// </summary>
        private DomeBiomes(Transform parent, DomeEnvironment profile)
        {
            this.profile = profile;
            shader = Shader.Find("Standard");
            root = new GameObject("Biome terrain and furnishings").transform;
            root.SetParent(parent, false);
            Rainforest();
            Ocean();
            Mangroves();
            Savanna();
            Orchard();
            Scrub();
            Desert();
            Farm();
            Habitat();
            Technosphere();
            // Meshes are built only after every region has run, so one colour used in several
            // regions still ends up as a single mesh.
            foreach (var surface in surfaces.Values) surface.Build(root, profile);
        }

        public static DomeBiomes Create(Transform parent, DomeEnvironment profile)
        {
            return new DomeBiomes(parent, profile);
        }

        /// <summary>
        /// Tests are applied in this order: outside the outline, water without a deck, inside a
        /// barrier rectangle, inside a trunk circle. Rect.Contains includes the min edges and
        /// excludes the max edges, and the trunk test uses a strict less-than, so a point exactly
        /// on a trunk's radius counts as walkable.
        /// </summary>
        public bool CanWalk(Vector2 point)
        {
            if (!WithinOutline(point) || (IsWater(point) && !IsDeck(point))) return false;
            foreach (var block in barriers)
            {
                if (block.Contains(point)) return false;
            }

            foreach (var trunk in trunks)
            {
                if ((point - trunk.Center).sqrMagnitude < trunk.RadiusSquared) return false;
            }

            return true;
        }

        private void Rainforest()
        {
            // Begin must come first in every builder, because it reseeds random before any Range
            // call.
            var bounds = Rect.MinMaxRect(-42, 12, -15.1f, 31);
            Begin(DomeRegion.Rainforest, bounds, .76f, "#4A6446", "#466049", "#546B45");
            Trail(new Vector2(-41.4f, 20.7f), new Vector2(-15.6f, 20.7f), "#747D56", 25);
            Trail(new Vector2(-29, 12.2f), new Vector2(-29, 29.9f), "#747D56", 18);
            // Trees use spacing 2.15 and an edge margin of 2. Each tree also draws two suckers up
            // to 1.45 away. These can leave the dome, so each one is checked against the outline,
            // but its random draws are spent either way.
            Scatter(DomeRegion.Rainforest, bounds, 28, 2.15f, 2, p =>
            {
                float height = Range(3.8f, 7.1f);
                Tree(p, height, Range(1.4f, 2.15f), "#485743", "#346B46", "#3F8051", "#57945B");
                for (int i = 0; i < 2; i++)
                {
                    var sucker = p + new Vector2(Range(-1.45f, 1.45f), Range(-1.1f, 1.1f));
                    if (WithinOutline(sucker)) Rosette(sucker, Range(.55f, 1.08f), "#609A62", "#80A957");
                }
            });
            Scatter(DomeRegion.Rainforest, bounds, 50, 1.05f, 1.2f, p =>
                Rosette(p, Range(.48f, 1.04f), "#4F8652", "#8EB16D"));
            // Fixed outcrops. Solid rocks also add a trunk obstacle.
            foreach (var outcrop in new[] { new Vector2(-39, 16.3f), new Vector2(-31.6f, 27.2f), new Vector2(-20.5f, 25.6f) })
                Rock(outcrop, 1.25f, "#6F8061", "#829171", true);
        }

        private void Ocean()
        {
            var bounds = Rect.MinMaxRect(-13.1f, 12, 13.1f, 31.05f);
            // A relief of 0 makes TerrainHeight return a flat 0.035 across the whole sand area.
            Begin(DomeRegion.Ocean, bounds, 0, "#CAB78B", "#D5C398", "#BFB083");
            Water(Lagoon, "#4AAEAC", "#238EB1", "#267EAA");
            AddBoardwalk(WalkDecks[0], true);
            AddBoardwalk(WalkDecks[1], false);
            AddBoardwalk(WalkDecks[2], true);
            // The vertical deck gets rails in two runs. The gap from 23.6 to 26.1 leaves an
            // opening where the cross deck, WalkDecks[2] at y 23.8 to 26.0, joins it.
            CrossRails(WalkDecks[1], false, 17, 23.6f);
            CrossRails(WalkDecks[1], false, 26.1f, 29.2f);
            var palms = new[] { new Vector2(-11.9f, 13.2f), new Vector2(10.1f, 13.05f), new Vector2(-10.2f, 30.33f), new Vector2(8.2f, 30.35f) };
            // With normal and max both 4, density 1 gives 4 palms and density 0.5 gives 2. The cap
            // keeps the index inside the array.
            for (int i = 0, n = Count(DomeRegion.Ocean, palms.Length, palms.Length); i < n; i++) Palm(palms[i], Range(3.9f, 5.1f));
            // Count is re-evaluated on every pass, but it has the same inputs each time. Points on
            // a deck are skipped only after their two Range draws.
            for (int i = 0; i < Count(DomeRegion.Ocean, 28, 60); i++)
            {
                var p = new Vector2(Range(-11.3f, 11.3f), Range(17.1f, 29.1f));
                if (IsDeck(p)) continue;
                var tint = i % 3 == 0 ? "#DD836E" : i % 3 == 1 ? "#BC77A0" : "#D5AA79";
                // A flattened Crown forms a disc at 0.215, and three Prism legs rise 0.17 to 0.55
                // from it, tinted by i modulo 3.
                Add(Crown, "#63BCB4", At(p, .215f), new Vector3(1.4f, .12f, 1.08f), Spin());
                for (int leg = 0; leg < 3; leg++)
                {
                    var foot = At(p, .22f);
                    var reef = foot + new Vector3(Range(-.21f, .21f), Range(.17f, .55f), Range(-.3f, .3f));
                    Bar(Prism, tint, foot, reef, .115f);
                }
            }
        }

        private void Mangroves()
        {
            var bounds = Rect.MinMaxRect(15.1f, 12, 42, 31.05f);
            Begin(DomeRegion.MangroveWetlands, bounds, 0, "#859262", "#909266", "#819068");
            // Wetland water tiles are laid before the decks, so the deck slabs sit on top of them.
            Water(Wetland, "#739D83", "#468B83", "#377F7C");
            AddBoardwalk(WalkDecks[3], false);
            AddBoardwalk(WalkDecks[4], true);
            // The rail gap from 21.5 to 24.3 on deck 3 leaves an opening where deck 4 (y 21.55 to
            // 24.2) crosses it.
            CrossRails(WalkDecks[3], false, 15.5f, 21.5f);
            CrossRails(WalkDecks[3], false, 24.3f, 29.4f);
            // Mangroves are scattered in a rectangle inset from the region bounds so they stay
            // inside the wetland water.
            Scatter(DomeRegion.MangroveWetlands, Rect.MinMaxRect(17.35f, 16.4f, 39.4f, 29), 19, 2.1f, 1.35f, p =>
            {
                float scale = Range(.76f, 1.28f);
                Add(Crown, "#78966D", At(p, .22f), new Vector3(1.5f, .19f, 1.29f) * scale, Spin());
                var crown = At(p, scale * .97f);
                // Five prop roots, 72 degrees apart (0.4π), run from a ring of radius 0.75·scale
                // at height 0.17 up to a point at 0.97·scale. The Tree call that follows lifts its
                // trunk base by 0.27 so it sits above the roots.
                for (int i = 0; i < 5; i++)
                {
                    float angle = i * Mathf.PI * .4f;
                    var prop = At(p + new Vector2(Mathf.Cos(angle), Mathf.Sin(angle)) * scale * .75f, .17f);
                    Bar(Prism, "#775B4D", prop, crown, scale * .17f);
                }
                Tree(p, scale * 3.2f, scale * 1.22f, "#6C5143", "#5D845B", "#709762", "#84A865", .27f);
            });
            // Understory rosettes use the full bounds, with a 1 margin and spacing 1.
            Scatter(DomeRegion.MangroveWetlands, bounds, 25, 1, 1, p => Rosette(p, Range(.42f, 1.02f), "#65875A", "#9BAC62"));
        }

        private void Savanna()
        {
            var bounds = Rect.MinMaxRect(-42, -9, -15.1f, 9);
            Begin(DomeRegion.Savanna, bounds, .54f, "#A49E5C", "#AB9D61", "#B3A468");
            Trail(new Vector2(-40.8f, 0), new Vector2(-15.6f, 0), "#BAAC74", 24);
            Trail(new Vector2(-28.7f, -8.7f), new Vector2(-28.7f, 8.6f), "#BAAC74", 17);
            Scatter(DomeRegion.Savanna, bounds, 11, 3.4f, 1.7f, p =>
            {
                // The canopy sits at 69% of the height. Three branches at i = -1, 0 and 1 fan out
                // 1.08 apart in x and rise a further 28% of the height.
                float baseY = SurfaceY(p), height = Range(2.65f, 4.35f);
                var canopy = At(p, baseY + height * .69f);
                Bar(Prism, "#776447", At(p, baseY), canopy, .34f);
                for (int i = -1; i <= 1; i++)
                {
                    var branch = canopy + new Vector3(i * 1.08f, height * .28f, i * .23f);
                    Bar(Prism, "#776447", canopy, branch, .19f);
                    Add(Crown, i == 0 ? "#79924E" : "#8CA054", branch, new Vector3(2.2f, .69f, 1.85f), Spin());
                }
                AvoidTrunk(p, .3f);
            });
            // Grass tufts are closely spaced (0.43) and numerous, capped at 264 by Scatter's
            // three-times limit.
            Scatter(DomeRegion.Savanna, bounds, 88, .43f, 1.13f, p => Tuft(p, Range(.34f, .83f), "#A1A059", "#C8BE74"));
            Rock(new Vector2(-36.8f, 4.55f), 1.44f, "#817B61", "#959175", true);
            Rock(new Vector2(-19.1f, -5.55f), .94f, "#817B61", "#959175", true);
        }

        private void Orchard()
        {
            var bounds = Rect.MinMaxRect(-13.1f, -9, 13.1f, 9);
            Begin(DomeRegion.Orchard, bounds, .22f, "#718B59", "#7A925D", "#829863");
            Trail(new Vector2(-12.65f, 0), new Vector2(12.65f, 0), "#B6AB80", 24);
            Trail(new Vector2(0, -8.65f), new Vector2(0, 8.65f), "#B6AB80", 16);
            // Two rows at z = ±4.95 with x = row·4.8. Row 0 falls on the x = 0 trail and is
            // skipped. NearService also removes basins such as (-4.8, -4.95), which is about 2.94
            // from (-7, -3).
            for (int side = -1; side <= 1; side += 2)
            {
                for (int row = -2; row <= 2; row++)
                {
                    var basin = new Vector2(row * 4.8f, side * 4.95f);
                    if (row == 0 || NearService(basin, 3.3f)) continue;
                    // The basin is kept with probability equal to the density, capped at 1. Basins
                    // skipped on the line above never consume this draw.
                    if (random.NextDouble() >= Mathf.Min(1, Density(DomeRegion.Orchard))) continue;
                    float y = SurfaceY(basin);
                    Add(Crown, "#648155", At(basin, y + .01f), new Vector3(2.7f, .078f, 2.47f), Spin());
                    Tree(basin, 2.7f, 1.04f, "#6F5A43", "#638E4E", "#78A359", "#87AC52");
                    for (int i = 0; i < 5; i++)
                    {
                        // 1.2566 is about 2π/5, so the five fruit sit 72 degrees apart on a ring
                        // of radius 0.68 around the trunk.
                        float angle = 1.2566f * i;
                        var fruit = basin + new Vector2(Mathf.Cos(angle), Mathf.Sin(angle)) * .68f;
                        Add(Crown, side < 0 ? "#DA9860" : "#D37F59", At(fruit, y + Range(2.34f, 2.72f)), Vector3.one * Range(.19f, .27f), Spin());
                    }
                }
            }
            Scatter(DomeRegion.Orchard, bounds, 18, .8f, .9f, p => Rosette(p, Range(.4f, .63f), "#718F54", "#99AC60"));
        }

        private void Scrub()
        {
            var bounds = Rect.MinMaxRect(15.1f, 1.2f, 42, 9);
            Begin(DomeRegion.ThornScrub, bounds, .37f, "#A7A078", "#AD9F78", "#9F9B71");
            Trail(new Vector2(15.5f, 4.45f), new Vector2(41.5f, 4.45f), "#C0AF88", 19);
            // cross is false, so shrubs may sit on the region's centre lines. Only shrubs with
            // scale above 0.87 block walking.
            Scatter(DomeRegion.ThornScrub, bounds, 28, 1.45f, 1.15f, p =>
            {
                float baseY = SurfaceY(p), scale = Range(.5f, 1.06f);
                for (int i = 0; i < 5; i++)
                {
                    var root = At(p, baseY + .04f);
                    var tip = root + new Vector3(Range(-.55f, .55f), Range(.39f, 1.08f), Range(-.5f, .5f)) * scale;
                    Bar(Prism, "#86785F", root, tip, .064f * scale);
                    Add(Crown, i % 2 == 0 ? "#83945F" : "#9DA475", tip, new Vector3(.49f, .23f, .48f) * scale, Spin());
                }
                if (scale > .87f) AvoidTrunk(p, .44f);
            }, false);
        }

        private void Desert()
        {
            var bounds = Rect.MinMaxRect(15.1f, -9, 42, -1.2f);
            // FogDesert is the only region whose Terrain uses the dune profile.
            Begin(DomeRegion.FogDesert, bounds, .9f, "#CCA475", "#D7B184", "#DDB989");
            Scatter(DomeRegion.FogDesert, bounds, 12, 1.6f, 1.15f, p =>
            {
                // About 48% of accepted points become solid rocks, and the rest become rosettes.
                if (random.NextDouble() < .48) Rock(p, Range(.52f, 1.05f), "#A78263", "#BC986D", true);
                else Rosette(p, Range(.65f, 1.05f), "#638C74", "#84A18A");
            }, false);
            var cacti = new[] { new Vector2(18.35f, -4.6f), new Vector2(30.1f, -6.85f), new Vector2(38.7f, -3.55f) };
            for (int i = 0; i < Count(DomeRegion.FogDesert, cacti.Length, cacti.Length); i++)
            {
                var p = cacti[i];
                float y = SurfaceY(p), height = Range(1.45f, 2.45f);
                Add(Prism, "#6D946D", At(p, y + height / 2), new Vector3(.52f, height, .48f), Spin());
                Add(Crown, "#87A275", At(p, y + height), new Vector3(.49f, .55f, .47f), Spin());
                // The left arm branches at 44% of the height and the right arm at 68%. Each arm
                // goes 0.46 outwards and then 0.49 up.
                for (int side = -1; side <= 1; side += 2)
                {
                    float fraction = side < 0 ? .44f : .68f;
                    var elbow = At(p, y + height * fraction);
                    var tip = elbow + new Vector3(side * .46f, .08f, 0);
                    Bar(Prism, "#729873", elbow, tip, .25f);
                    Bar(Prism, "#729873", tip, tip + Vector3.up * .49f, .22f);
                }
                AvoidTrunk(p, .31f);
            }
        }

        private void Farm()
        {
            var bounds = Rect.MinMaxRect(-42, -31, -15.1f, -13);
            Begin(DomeRegion.Agriculture, bounds, 0, "#7F8665", "#8A8C69", "#8F936E");
            Trail(new Vector2(-40.7f, -22.4f), new Vector2(-15.7f, -22.4f), "#A49D7C", 25);
            Trail(new Vector2(-27, -30.2f), new Vector2(-27, -13.3f), "#A49D7C", 17);
            // Bed x positions are -39, -35.45 and -31.9, then -23.55, -20 and -16.45. The extra
            // 4.8 leaves room for the x = -27 trail.
            for (int i = 0; i < 6; i++)
            {
                float x = -39 + 3.55f * i + (i > 2 ? 4.8f : 0);
                CropBed(x, -18.85f, 5.65f, i);
                // The southern bed is placed only if (x, -29.8) passes the outline test. For x =
                // -39, |x| + |z| is 68.8, which exceeds 68, so that column gets only its northern
                // bed.
                if (WithinOutline(new Vector2(x, -29.8f))) CropBed(x, -26.85f, 5.65f, i + 1);
            }
        }

        private void Habitat()
        {
            var bounds = Rect.MinMaxRect(-13.1f, -31, 13.1f, -13);
            Begin(DomeRegion.HumanHabitat, bounds, 0, "#858F79", "#8D9680", "#909685");
            Trail(new Vector2(-12.5f, -22.4f), new Vector2(12.5f, -22.4f), "#C6B994", 25);
            Trail(new Vector2(0, -30.5f), new Vector2(0, -13.3f), "#C6B994", 17);
            Pod(new Vector2(-7.3f, -18.4f), 6.2f, 4.15f, "#D9C795", "#B8B79B", "#446A70");
            Pod(new Vector2(7.35f, -18.35f), 6.2f, 4.1f, "#BAC4AF", "#9DAE9C", "#496F77");
            Pod(new Vector2(-7.25f, -26.6f), 5.75f, 4.05f, "#D1C198", "#B4B49A", "#4D6A70");
            Pod(new Vector2(7.45f, -26.7f), 5.6f, 3.8f, "#C7C1A0", "#AAB19B", "#526E72");
            var planters = new[] { new Vector2(-11.5f, -21.6f), new Vector2(11.6f, -21.4f), new Vector2(-5.5f, -14.25f), new Vector2(5.5f, -14.25f), new Vector2(-11.55f, -25.85f), new Vector2(11.55f, -25.85f), new Vector2(-10.65f, -30.1f) };
            // At least four planters, scaled by density, up to all seven positions.
            for (int count = Count(DomeRegion.HumanHabitat, 4, planters.Length), i = 0; i < count; i++)
            {
                var p = planters[i];
                Add(Prism, "#A6A28A", At(p, .35f), new Vector3(1.25f, .6f, 1.25f), Quaternion.identity);
                Add(Crown, "#7E9E6A", At(p, .86f), new Vector3(1.3f, .81f, 1.3f), Spin());
                AvoidTrunk(p, .57f);
            }
        }

        private void Technosphere()
        {
            var bounds = Rect.MinMaxRect(15.1f, -31, 42, -13);
            Begin(DomeRegion.Technosphere, bounds, 0, "#637B7A", "#6D8581", "#718783");
            Trail(new Vector2(15.75f, -22.3f), new Vector2(41, -22.3f), "#93A298", 25);
            Trail(new Vector2(23, -30.35f), new Vector2(23, -13.2f), "#93A298", 16);
            Lung(new Vector2(33.4f, -23.45f));
            var servers = new[] { new Vector2(29.7f, -16.45f), new Vector2(33.35f, -16.45f), new Vector2(36.95f, -16.4f), new Vector2(18.3f, -27.25f), new Vector2(18, -17.55f), new Vector2(26.45f, -28.7f) };
            // This count uses only the region factor, not VegetationDensity, and it never falls
            // below one server.
            int farms = Mathf.Clamp(Mathf.RoundToInt(4 * profile.DensityFor(DomeRegion.Technosphere)), 1, servers.Length);
            for (int i = 0; i < farms; i++)
            {
                var p = servers[i];
                Add(Prism, "#415B5D", At(p, .28f), new Vector3(2.84f, .46f, 2.76f), Quaternion.identity);
                Add(Prism, "#9EB3A7", At(p, 1.34f), new Vector3(2.35f, 2.13f, 2.35f), Quaternion.identity);
                Add(Crown, "#BAC6AB", At(p, 2.25f), new Vector3(2.33f, 1.12f, 2.33f), Quaternion.identity);
                Add(Prism, "#617C79", At(p, .74f), new Vector3(2.42f, .24f, 2.42f), Quaternion.identity);
                Add(Prism, "#688786", At(p, 1.75f), new Vector3(2.42f, .13f, 2.42f), Quaternion.identity);
                AvoidTrunk(p, 1.39f);
            }
            // A fixed pipe along z = -14.98 at height 0.36, from x 29.7 to 37.65.
            var intake = new Vector3(29.7f, .36f, -14.98f);
            var end = new Vector3(37.65f, .36f, -14.98f);
            Bar(Prism, "#A79B78", intake, end, .29f);
        }

        /// <summary>
        /// Draws one raised bed with its plant rows along z and blocks its footprint. variety
        /// alternates the colours.
        /// </summary>
        private void CropBed(float x, float z, float length, int variety)
        {
            var center = new Vector2(x, z);
            Add(Cube, "#9D876A", At(center, .26f), new Vector3(1.86f, .43f, length), Quaternion.identity);
            Add(Cube, "#6C5944", At(center, .491f), new Vector3(1.64f, .08f, length - .17f), Quaternion.identity);
            float density = Density(DomeRegion.Agriculture);
            // With zero rows the loop does not run, so the division below never sees rows = 0.
            int rows = Mathf.Clamp(Mathf.RoundToInt(10 * density), 0, 20);
            for (int i = 0; i < rows; i++)
            {
                // Rows spread evenly along the bed. For rows = 10 and length 5.65, row 0 sits at
                // (0.05 - 0.5) · 5.41 ≈ -2.43 from the centre. Rows alternate 0.25 either side of
                // the bed's midline.
                float offset = ((i + .5f) / rows - .5f) * (length - .24f);
                float height = Range(.24f, .415f);
                var plant = new Vector2(x + (i % 2 == 0 ? -.25f : .25f), z + offset);
                Add(Crown, variety % 2 == 0 ? "#658F4E" : "#7E9F52", At(plant, .53f + .6f * height), new Vector3(.94f, height * 1.35f, .63f), Spin());
                Add(Crown, variety % 2 == 0 ? "#AACC6A" : "#A51946", At(plant, .53f + height), new Vector3(.42f, height * .83f, .4f), Spin());
            }
            // The blocked half-extents are 1.04 across and half the length plus 0.12.
            Block(center, 1.04f, length * .5f + .12f);
        }

        /// <summary>
        /// Draws a building: a base, walls, a roof, a window and sill on the -z face, a roof cap
        /// and three window posts. Its footprint is blocked with a margin of about 0.16 each side.
        /// </summary>
        private void Pod(Vector2 p, float width, float depth, string shell, string roof, string glass)
        {
            Add(Cube, "#596967", At(p, .22f), new Vector3(width + .4f, .34f, depth + .42f), Quaternion.identity);
            Add(Cube, shell, At(p, 1.36f), new Vector3(width, 2.28f, depth), Quaternion.identity);
            Add(Cube, roof, At(p, 2.64f), new Vector3(width + .28f, .38f, depth + .28f), Quaternion.identity);
            Add(Cube, glass, At(p + new Vector2(0, -depth * .5f - .03f), 1.66f), new Vector3(width - .93f, .92f, .14f), Quaternion.identity);
            Add(Cube, "#708C89", At(p + new Vector2(0, -depth * .5f - .115f), 1.86f), new Vector3(width - 1.08f, .075f, .045f), Quaternion.identity);
            Add(Cube, "#718880", At(p, 2.88f), new Vector3(width * .55f, .26f, depth * .56f), Quaternion.identity);
            for (int i = -1; i <= 1; i++)
                Add(Cube, shell, At(p + new Vector2(i * width * .21f, -depth * .5f - .125f), 1.64f), new Vector3(.1f, 1.12f, .097f), Quaternion.identity);
            Block(p, width / 2 + .16f, depth / 2 + .17f);
        }

        /// <summary>
        /// Draws a stacked octagonal structure ringed by eight posts on an ellipse with radii 4.36
        /// and 3.8. Each post is turned -45 degrees per step so it faces outward consistently.
        /// </summary>
        private void Lung(Vector2 p)
        {
            Add(Prism, "#4C6667", At(p, .27f), new Vector3(9.6f, .43f, 8.45f), Quaternion.identity);
            Add(Prism, "#9CADAA", At(p, .72f), new Vector3(8.9f, .91f, 7.8f), Quaternion.identity);
            Add(Prism, "#557275", At(p, 1.09f), new Vector3(9.1f, .29f, 8), Quaternion.identity);
            Add(Crown, "#B4C5B2", At(p, 1.25f), new Vector3(8.49f, 3.8f, 7.48f), Quaternion.identity);
            Add(Crown, "#C9D4B8", At(p, 2.19f), new Vector3(5.55f, 2.23f, 4.98f), Quaternion.Euler(0, 22.5f, 0));
            for (int i = 0; i < 8; i++)
            {
                float angle = i * Mathf.PI / 4;
                var post = At(p, 1.1f) + new Vector3(Mathf.Cos(angle) * 4.36f, 0, Mathf.Sin(angle) * 3.8f);
                Add(Cube, "#617C7A", post, new Vector3(.39f, .79f, .5f), Quaternion.Euler(0, -i * 45, 0));
                Add(Cube, "#D4BE82", post - Vector3.up * .12f, new Vector3(.48f, .1f, .53f), Quaternion.Euler(0, -i * 45, 0));
            }
            Block(p, 4.45f, 3.94f);
        }

        /// <summary>
        /// Starts a region. It reseeds random, records the terrain, and tiles the bounds with
        /// ground cells about 1.55 wide. Rainforest's 26.9 by 19 area becomes 18 by 13 cells,
        /// slightly narrower than 1.55, so the cells tile the bounds exactly.
        /// </summary>
        private void Begin(DomeRegion region, Rect bounds, float relief, string baseColor, string low, string high)
        {
            // Integer arithmetic. Each region gets a different offset from the same profile seed.
            random = new Rng(profile.Seed * 104729 + ((int)region + 1) * 524287);
            float h = Mathf.Clamp(profile.TerrainRelief, 0, 2) * relief;
            // The phase is the first draw after reseeding, so it depends only on the seed and the
            // region.
            var terrain = new Terrain(bounds, h, Range(0, Mathf.PI * 2), region == DomeRegion.FogDesert);
            terrains.Add(terrain);
            int columns = Mathf.CeilToInt(bounds.width / 1.55f), rows = Mathf.CeilToInt(bounds.height / 1.55f);
            for (int x = 0; x < columns; x++)
            {
                for (int z = 0; z < rows; z++)
                {
                    float minX = Mathf.Lerp(bounds.xMin, bounds.xMax, x / (float)columns), maxX = Mathf.Lerp(bounds.xMin, bounds.xMax, (x + 1f) / columns);
                    float minZ = Mathf.Lerp(bounds.yMin, bounds.yMax, z / (float)rows), maxZ = Mathf.Lerp(bounds.yMin, bounds.yMax, (z + 1f) / rows);
                    var rect = Rect.MinMaxRect(minX, minZ, maxX, maxZ);
                    var centerPoint = rect.center;
                    // Product of two waves, between -1 and 1. Values above 0.43 get the high
                    // colour, values below -0.4 the low colour, and the rest the base colour.
                    float pattern = Mathf.Sin(centerPoint.x * .68f + terrain.Phase) * Mathf.Cos(centerPoint.y * .55f - terrain.Phase);
                    var colour = pattern > .43f ? high : pattern < -.4f ? low : baseColor;
                    // Heights are sampled per vertex through the callback, so neighbouring cells
                    // share heights along their edges.
                    Face(rect, colour, p => TerrainHeight(terrain, p));
                }
            }
        }

        /// <summary>
        /// Height is 0.035 plus relief times a rolling wave, faded out near the region edges and
        /// near service points. This makes every region border meet at 0.035 and keeps a flat pad
        /// at each service point.
        /// </summary>
        private static float TerrainHeight(Terrain terrain, Vector2 p)
        {
            var rect = terrain.Bounds;
            // Distance to the nearest side of the region. SmoothStep ramps from 0 at the edge to 1
            // at 2.1 in.
            float edge = Mathf.Min(Mathf.Min(p.x - rect.xMin, rect.xMax - p.x), Mathf.Min(p.y - rect.yMin, rect.yMax - p.y));
            float safeFlat = Mathf.SmoothStep(0, 1, Mathf.Clamp01(edge / 2.1f));
            // The dune wave ranges from 0.10 to 0.88. The other wave ranges from 0.12 to 0.66.
            float rolling = terrain.Dunes
                ? .49f + .39f * Mathf.Sin(p.x * .64f + p.y * .47f + terrain.Phase)
                : .39f + .27f * Mathf.Sin(p.x * .30f + terrain.Phase) * Mathf.Cos(p.y * .32f);
            float nearest = float.PositiveInfinity;
            foreach (var point in ServicePoints) nearest = Mathf.Min(nearest, (p - point).sqrMagnitude);
            // Flat within 2.4 of a service point, rising to full relief at 4.6. A point 3.5 away
            // gives (3.5 - 2.4) / 2.2 = 0.5, which smooth-steps to 0.5.
            float serviceRing = (Mathf.Sqrt(nearest) - 2.4f) / 2.2f;
            float service = Mathf.SmoothStep(0, 1, Mathf.Clamp01(serviceRing));
            return .035f + safeFlat * terrain.Relief * rolling * service;
        }

        /// <summary>
        /// A rectangle with its corners cut by the lines |x| + |z| = 68. The edges count as inside.
        /// </summary>
        private static bool WithinOutline(Vector2 p)
        {
            float x = Mathf.Abs(p.x), z = Mathf.Abs(p.y);
            return x <= DomeEnvironment.HalfWidth && z <= DomeEnvironment.HalfDepth && x + z <= 68;
        }

        private static bool NearService(Vector2 p, float distance)
        {
            foreach (var service in ServicePoints) if ((p - service).sqrMagnitude < distance * distance) return true;
            return false;
        }

        /// <summary>
        /// Uses Rect.Contains, so each deck includes its min edges and excludes its max edges.
        /// </summary>
        private static bool IsDeck(Vector2 p)
        {
            foreach (var deck in WalkDecks) if (deck.Contains(p)) return true;
            return false;
        }

        /// <summary>
        /// Tiles the rectangle at a constant height of 0.172, above the flat 0.035 ground. The two
        /// outer rings of cells lean to the shallow colour and the interior to the deep colour.
        /// </summary>
        private void Water(Rect bounds, string shallow, string middle, string deep)
        {
            int columns = Mathf.CeilToInt(bounds.width / 1.43f), rows = Mathf.CeilToInt(bounds.height / 1.30f);
            for (int x = 0; x < columns; x++)
            {
                for (int z = 0; z < rows; z++)
                {
                    float minX = Mathf.Lerp(bounds.xMin, bounds.xMax, x / (float)columns), maxX = Mathf.Lerp(bounds.xMin, bounds.xMax, (x + 1f) / columns);
                    float minZ = Mathf.Lerp(bounds.yMin, bounds.yMax, z / (float)rows), maxZ = Mathf.Lerp(bounds.yMin, bounds.yMax, (z + 1f) / rows);
                    var rect = Rect.MinMaxRect(minX, minZ, maxX, maxZ);
                    bool edge = x < 2 || z < 2 || x >= columns - 2 || z >= rows - 2;
                    float wave = Mathf.Sin(rect.center.x * .86f + rect.center.y * .79f);
                    var colour = edge ? wave < -.55f ? middle : shallow : wave > .38f ? middle : deep;
                    Face(rect, colour, p => .172f);
                    // The random draw happens only after the deck and outline tests pass, so where
                    // ripples land depends on the deck layout. About 26% of the remaining cells
                    // get a thin strip turned 15 degrees.
                    if (!IsDeck(rect.center) && WithinOutline(rect.center) && random.NextDouble() < .26)
                        Add(Cube, shallow, At(rect.center, .181f), new Vector3(Range(.27f, 1.21f), .016f, .052f), Quaternion.Euler(0, 15, 0));
                }
            }
        }

        /// <summary>
        /// Draws a deck slab plus planks laid across the long axis. across = true means the planks
        /// step along x. For WalkDecks[0], 24.5 / 0.57 rounds to 43 planks about 0.57 wide, with a
        /// 0.035 gap between them.
        /// </summary>
        private void AddBoardwalk(Rect rect, bool across)
        {
            Add(Cube, "#746753", At(rect.center, .123f), new Vector3(rect.width, .205f, rect.height), Quaternion.identity);
            float depth = across ? rect.width : rect.height;
            int boards = Mathf.RoundToInt(depth / .57f);
            float step = depth / boards;
            for (int i = 0; i < boards; i++)
            {
                float offset = (i + .5f) * step - depth / 2;
                var point = rect.center + (across ? Vector2.right : Vector2.up) * offset;
                var size = across ? new Vector3(step - .035f, .065f, rect.height - .08f) : new Vector3(rect.width - .08f, .065f, step - .035f);
                // Every fourth plank is lighter. The planks sit just proud of the slab top at
                // about 0.226.
                Add(Cube, i % 4 == 0 ? "#C4AC7E" : "#AF9871", At(point, .1975f), size, Quaternion.identity);
            }
        }

        /// <summary>
        /// With across false, a rail runs along the deck from `from` to `to`, 0.12 inside each long
        /// edge. On WalkDecks[1] that gives x = 1.12 and 3.98. Each rail has four posts at 0, 1/3,
        /// 2/3 and 1 of its length.
        /// </summary>
        private void CrossRails(Rect deck, bool across, float from, float to)
        {
            float mainMin = across ? deck.yMin : deck.xMin, mainMax = across ? deck.yMax : deck.xMax;
            for (int side = -1; side <= 1; side += 2)
            {
                float offset = side < 0 ? mainMin + .12f : mainMax - .12f;
                var start = across ? new Vector2(from, offset) : new Vector2(offset, from);
                var end = across ? new Vector2(to, offset) : new Vector2(offset, to);
                Bar(Cube, "#B7AB87", At(start, .97f), At(end, .97f), .095f);
                for (int i = 0; i < 4; i++)
                {
                    var post = Vector2.Lerp(start, end, i / 3f);
                    Add(Cube, "#9D9276", At(post, .58f), new Vector3(.14f, .78f, .14f), Quaternion.identity);
                }
            }
        }

        /// <summary>
        /// Lays count flat stepping stones evenly along the segment at (i + 0.5) / count. Stones
        /// outside the dome or over water are skipped before any random draw.
        /// </summary>
        private void Trail(Vector2 start, Vector2 end, string tint, int count)
        {
            bool horizontal = Mathf.Abs(end.x - start.x) > Mathf.Abs(end.y - start.y);
            for (int i = 0; i < count; i++)
            {
                var p = Vector2.Lerp(start, end, (i + .5f) / count);
                if (!WithinOutline(p) || IsWater(p)) continue;
                // Jitter of up to 0.16 is applied perpendicular to the trail, and each stone is
                // stretched along the trail's direction.
                p += (horizontal ? Vector2.up : Vector2.right) * Range(-.16f, .16f);
                Add(Crown, tint, At(p, SurfaceY(p) + .015f), new Vector3(horizontal ? 1.34f : .87f, .045f, horizontal ? .89f : 1.3f), Spin());
            }
        }

        /// <summary>
        /// The trunk reaches 65% of the height. Four branches sit 90 degrees apart under one random
        /// yaw, and a top crown sits at the full height. A width of 1.4 gives a trunk 0.316 thick,
        /// clamped to the 0.2 to 0.53 range.
        /// </summary>
        private void Tree(Vector2 p, float height, float width, string bark, string dark, string middle, string bright, float rootHeight = 0)
        {
            float y = SurfaceY(p) + rootHeight;
            Vector3 root = At(p, y), crown = root + Vector3.up * (height * .65f);
            Bar(Prism, bark, root, crown, Mathf.Clamp(width * .226f, .2f, .53f));
            var rotation = Spin();
            for (int i = 0; i < 4; i++)
            {
                float angle = i * Mathf.PI / 2;
                var offset = rotation * new Vector3(Mathf.Sin(angle) * width * .43f, height * Range(.13f, .29f), Mathf.Cos(angle) * width * .43f);
                var branch = crown + offset;
                Bar(Prism, bark, crown, branch, width * .115f);
                Add(Crown, i == 0 ? dark : middle, branch, new Vector3(width * 1.53f, width * .92f, width * 1.45f), Spin());
            }
            Add(Crown, bright, crown + Vector3.up * (height * .35f), new Vector3(width * 1.52f, width * .94f, width * 1.48f), Spin());
            // The blocking radius grows with the tree's width: a width of 1.4 blocks 0.426.
            AvoidTrunk(p, width * .19f + .16f);
        }

        /// <summary>
        /// Draws a two-segment leaning trunk and seven fronds. Each frond rises 0.38 to a stem
        /// point, then droops to a tip 0.11 below the head.
        /// </summary>
        private void Palm(Vector2 p, float height)
        {
            var root = At(p, SurfaceY(p));
            var mid = root + new Vector3(.21f, height * .61f, .11f);
            var head = root + new Vector3(-.17f, height, .15f);
            Bar(Prism, "#8C7857", root, mid, .28f);
            Bar(Prism, "#A88C66", mid, head, .23f);
            for (int i = 0; i < 7; i++)
            {
                float angle = i * Mathf.PI * 2 / 7;
                var direction = new Vector3(Mathf.Sin(angle), 0, Mathf.Cos(angle));
                var stem = head + direction * .64f + Vector3.up * .38f;
                var tip = head + direction * Range(1.65f, 2.4f) - Vector3.up * .11f;
                Bar(Crown, i % 2 == 0 ? "#5D995E" : "#73A369", head, stem, .55f);
                Bar(Crown, i % 2 == 0 ? "#69A361" : "#80AC66", stem, tip, .48f);
            }
            AvoidTrunk(p, .32f);
        }

        /// <summary>
        /// Five leaves 72 degrees apart from a random start. Each leaf is a Crown stretched along
        /// its offset vector, 1.24 times the offset's length, and centred 55% of the way out.
        /// </summary>
        private void Rosette(Vector2 p, float scale, string dark, string bright)
        {
            float y = SurfaceY(p), turn = Range(0, 1.4f);
            for (int i = 0; i < 5; i++)
            {
                float angle = 1.2566f * i + turn;
                var offset = new Vector3(Mathf.Sin(angle) * scale * .57f, scale * Range(.31f, .68f), Mathf.Cos(angle) * scale * .57f);
                var center = At(p, y + .034f) + offset * .55f;
                Add(Crown, i % 2 == 0 ? dark : bright, center, new Vector3(scale * .31f, offset.magnitude * 1.24f, scale * .12f), Quaternion.FromToRotation(Vector3.up, offset));
            }
        }

        /// <summary>
        /// Four cone blades from one root, alternating colours. Tufts never block walking.
        /// </summary>
        private void Tuft(Vector2 p, float scale, string dark, string bright)
        {
            var root = At(p, SurfaceY(p));
            for (int i = 0; i < 4; i++)
            {
                var tip = root + new Vector3(Range(-.38f, .38f), Range(.38f, 1.04f), Range(-.31f, .31f)) * scale;
                Bar(Cone, i % 2 == 0 ? dark : bright, root, tip, .12f * scale);
            }
        }

        /// <summary>
        /// Two overlapping crowns, the second shifted by 0.31 and -0.18 of the size. Only solid
        /// rocks add an obstacle.
        /// </summary>
        private void Rock(Vector2 p, float size, string dark, string bright, bool solid)
        {
            float y = SurfaceY(p);
            Add(Crown, dark, At(p, y + size * .23f), new Vector3(size * 1.27f, size * .85f, size), Spin());
            Add(Crown, bright, At(p + new Vector2(size * .31f, -size * .18f), y + size * .3f), new Vector3(size * .8f, size * .69f, size * .79f), Spin());
            if (solid) AvoidTrunk(p, size * .59f + .17f);
        }

        /// <summary>
        /// Rejection sampling. Candidates stop once `wanted` are accepted or after 16·wanted
        /// attempts, so crowded areas may yield fewer. render runs right after each acceptance,
        /// which interleaves its random draws with the candidate draws.
        /// </summary>
        private void Scatter(DomeRegion region, Rect bounds, int normal, float spacing, float edge, Action<Vector2> render, bool cross = true)
        {
            int wanted = Count(region, normal, normal * 3);
            var accepted = new List<Vector2>(wanted);
            for (int attempt = 0; accepted.Count < wanted && attempt < wanted * 16; attempt++)
            {
                var p = new Vector2(Range(bounds.xMin + edge, bounds.xMax - edge), Range(bounds.yMin + edge, bounds.yMax - edge));
                // The outline test uses the point pushed 0.85 diagonally outward, which keeps a
                // margin from the dome wall.
                if (!WithinOutline(p + new Vector2(Mathf.Sign(p.x), Mathf.Sign(p.y)) * .85f) || NearService(p, 2.9f) || IsDeck(p)) continue;
                // Rejects bands about 1.5 wide around the bounds' centre lines. Rainforest's
                // centre is (-28.55, 21.5), and its trails at x = -29 and y = 20.7 fall inside
                // those bands.
                if (cross && (Mathf.Abs(p.x - bounds.center.x) < 1.48f || Mathf.Abs(p.y - bounds.center.y) < 1.45f)) continue;
                bool crowded = false;
                foreach (var existing in accepted) if ((p - existing).sqrMagnitude < spacing * spacing) { crowded = true; break; }
                if (crowded) continue;
                accepted.Add(p);
                render(p);
            }
        }

        /// <summary>
        /// Global density times the region factor, clamped to between 0 and 3.
        /// </summary>
        private float Density(DomeRegion region)
        {
            return Mathf.Clamp(profile.VegetationDensity * profile.DensityFor(region), 0, 3);
        }

        /// <summary>
        /// Rounds normal × density and clamps it to between 0 and max. Density 1.5 with 28 gives
        /// 42, and density 3 with 28 gives 84, which the reef loop clamps to 60. Mathf.RoundToInt
        /// rounds halves to even.
        /// </summary>
        private int Count(DomeRegion region, int normal, int max)
        {
            return Mathf.Clamp(Mathf.RoundToInt(normal * Density(region)), 0, max);
        }

        /// <summary>
        /// NextDouble is in [0, 1), so the result lies in [min, max).
        /// </summary>
        private float Range(float min, float max)
        {
            return Mathf.Lerp(min, max, (float)random.NextDouble());
        }

        private Quaternion Spin()
        {
            return Quaternion.Euler(0, Range(0, 360), 0);
        }

        /// <summary>
        /// Maps a floor point to 3D. The Vector2's y holds the world z.
        /// </summary>
        private static Vector3 At(Vector2 point, float y)
        {
            return new Vector3(point.x, y, point.y);
        }

        /// <summary>
        /// x and z are half-extents, so the rectangle is centred on p.
        /// </summary>
        private void Block(Vector2 p, float x, float z)
        {
            barriers.Add(new Rect(p.x - x, p.y - z, x * 2, z * 2));
        }

        private void AvoidTrunk(Vector2 p, float radius)
        {
            trunks.Add(new Trunk(p, radius * radius));
        }

        /// <summary>
        /// Creates a bucket the first time a colour string appears, then reuses it.
        /// </summary>
        private Surface GetSurface(string hex)
        {
            Surface surface;
            if (surfaces.TryGetValue(hex, out surface)) return surface;
            surface = new Surface(hex, shader);
            surfaces.Add(hex, surface);
            return surface;
        }

        private void Add(Shape shape, string hex, Vector3 position, Vector3 size, Quaternion rotation)
        {
            GetSurface(hex).Add(shape, position, size, rotation);
        }

        /// <summary>
        /// Places a unit-height shape midway between the ends and stretches its height to the
        /// distance between them. Start (0,0,0) and end (0,2,0) give centre (0,1,0) and height 2.
        /// The rotation turns local up onto the delta.
        /// </summary>
        private void Bar(Shape shape, string hex, Vector3 start, Vector3 end, float diameter)
        {
            var delta = end - start;
            Add(shape, hex, (start + end) * .5f, new Vector3(diameter, delta.magnitude, diameter), Quaternion.FromToRotation(Vector3.up, delta));
        }

        /// <summary>
        /// The corners run a, b, c, d clockwise seen from above, which is Unity's front-face order,
        /// so the ground faces up.
        /// </summary>
        private void Face(Rect rect, string hex, Func<Vector2, float> height)
        {
            var a = new Vector2(rect.xMin, rect.yMin);
            var b = new Vector2(rect.xMin, rect.yMax);
            var c = new Vector2(rect.xMax, rect.yMax);
            var d = new Vector2(rect.xMax, rect.yMin);
            if (WithinOutline(a) && WithinOutline(b) && WithinOutline(c) && WithinOutline(d))
            {
                GetSurface(hex).Quad(At(a, height(a)), At(b, height(b)), At(c, height(c)), At(d, height(d)));
                return;
            }
            // At least one corner is outside, so the cell is clipped against the four diagonal
            // edges only and the result is fan-triangulated from its first point. A cell clipped
            // away entirely produces no triangles.
            var shape = new List<Vector2> { a, b, c, d };
            foreach (var normal in new[] { new Vector2(-1, -1), new Vector2(-1, 1), new Vector2(1, -1), new Vector2(1, 1) })
                shape = CutCorner(shape, normal);
            for (int i = 1; i < shape.Count - 1; i++)
                GetSurface(hex).Triangle(At(shape[0], height(shape[0])), At(shape[i], height(shape[i])), At(shape[i + 1], height(shape[i + 1])));
        }

        /// <summary>
        /// Clips a polygon to the half-plane dot(p, normal) ≤ 68. With normal (1, 1) and an edge
        /// from (30, 40) (distance 2) to (30, 36) (distance -2), it inserts (30, 38) at t = 0.5. An
        /// empty input returns empty.
        /// </summary>
        private static List<Vector2> CutCorner(List<Vector2> outline, Vector2 normal)
        {
            var kept = new List<Vector2>();
            if (outline.Count == 0) return kept;
            var previous = outline[outline.Count - 1];
            float previousDistance = Vector2.Dot(previous, normal) - 68;
            foreach (var point in outline)
            {
                float distance = Vector2.Dot(point, normal) - 68;
                bool crossed = (distance <= 0) != (previousDistance <= 0);
                if (crossed) kept.Add(Vector2.Lerp(previous, point, previousDistance / (previousDistance - distance)));
                if (distance <= 0) kept.Add(point);
                previous = point;
                previousDistance = distance;
            }
            return kept;
        }

        /// <summary>
        /// 24 vertices, four per face, so the normals stay flat instead of being averaged across
        /// edges. Vertices 0 to 3 are the top, 4 to 7 are the bottom in reverse order so it faces
        /// down, and 8 to 23 are the sides.
        /// </summary>
        private static Shape MakeBox()
        {
            var bottom = new[] { new Vector3(-.5f, -.5f, -.5f), new Vector3(-.5f, -.5f, .5f), new Vector3(.5f, -.5f, .5f), new Vector3(.5f, -.5f, -.5f) };
            var top = new Vector3[4];
            for (int i = 0; i < 4; i++) top[i] = bottom[i] + Vector3.up;
            var vertices = new Vector3[24];
            for (int i = 0; i < 4; i++)
            {
                vertices[i] = top[i];
                vertices[i + 4] = bottom[3 - i];
                int next = (i + 1) % 4, side = 8 + i * 4;
                vertices[side] = bottom[i]; vertices[side + 1] = bottom[next]; vertices[side + 2] = top[next]; vertices[side + 3] = top[i];
            }
            var indices = new[] { 0,1,2, 0,2,3, 4,5,6, 4,6,7, 8,9,10, 8,10,11, 12,13,14, 12,14,15, 16,17,18, 16,18,19, 20,21,22, 20,22,23 };
            return new Shape(vertices, indices);
        }

        /// <summary>
        /// Sweeps the profile given by heights and radii around the y axis. Each side and ring pair
        /// gets its own four vertices for faceted shading. With caps, each side adds a bottom and a
        /// top triangle to the centre, the top wound the opposite way.
        /// </summary>
        private static Shape MakeLathe(float[] heights, float[] radii, int sides, bool caps)
        {
            var vertices = new List<Vector3>();
            var indices = new List<int>();
            // When junction equals sides the angle is 2π, so the last face closes the ring without
            // a modulo.
            Vector3 At(int ring, int junction)
            {
                float angle = junction * Mathf.PI * 2 / sides;
                return new Vector3(Mathf.Cos(angle) * radii[ring], heights[ring], Mathf.Sin(angle) * radii[ring]);
            }
            for (int side = 0; side < sides; side++)
            {
                for (int ring = 0; ring < heights.Length - 1; ring++)
                {
                    int first = vertices.Count;
                    vertices.Add(At(ring, side)); vertices.Add(At(ring + 1, side)); vertices.Add(At(ring + 1, side + 1)); vertices.Add(At(ring, side + 1));
                    indices.AddRange(new[] { first, first + 1, first + 2, first, first + 2, first + 3 });
                }
                if (!caps) continue;
                int last = heights.Length - 1, cap = vertices.Count;
                vertices.Add(new Vector3(0, heights[0], 0)); vertices.Add(At(0, side)); vertices.Add(At(0, side + 1));
                vertices.Add(new Vector3(0, heights[last], 0)); vertices.Add(At(last, side + 1)); vertices.Add(At(last, side));
                indices.AddRange(new[] { cap, cap + 1, cap + 2, cap + 3, cap + 4, cap + 5 });
            }
            return new Shape(vertices.ToArray(), indices.ToArray());
        }

        /// <summary>
        /// Collects every triangle drawn in one colour, then turns them into a single mesh,
        /// material and object.
        /// </summary>
        private sealed class Surface
        {
            private readonly string hex;
            private readonly Shader shader;
            private readonly List<Vector3> vertices = new List<Vector3>();
            private readonly List<int> indices = new List<int>();

            public Surface(string hex, Shader shader)
            {
                this.hex = hex;
                this.shader = shader;
            }

            /// <summary>
            /// Scales, then rotates, then translates each unit vertex, and shifts the shape's
            /// indices by the current vertex count.
            /// </summary>
            public void Add(Shape shape, Vector3 position, Vector3 scale, Quaternion rotation)
            {
                int offset = vertices.Count;
                foreach (var vertex in shape.Vertices) vertices.Add(position + rotation * Vector3.Scale(vertex, scale));
                foreach (int index in shape.Indices) indices.Add(offset + index);
            }

            public void Quad(Vector3 a, Vector3 b, Vector3 c, Vector3 d)
            {
                int first = vertices.Count;
                vertices.Add(a); vertices.Add(b); vertices.Add(c); vertices.Add(d);
                indices.AddRange(new[] { first, first + 1, first + 2, first, first + 2, first + 3 });
            }

            public void Triangle(Vector3 a, Vector3 b, Vector3 c)
            {
                int first = vertices.Count;
                vertices.Add(a); vertices.Add(b); vertices.Add(c);
                indices.AddRange(new[] { first, first + 1, first + 2 });
            }

            public void Build(Transform parent, DomeEnvironment profile)
            {
                var mesh = new Mesh { name = "Biome " + hex };
                // The default 16-bit index buffer can only address 65,536 vertices, so larger
                // meshes switch to 32-bit indices.
                if (vertices.Count > 65535) mesh.indexFormat = UnityEngine.Rendering.IndexFormat.UInt32;
                mesh.SetVertices(vertices);
                mesh.SetTriangles(indices, 0);
                mesh.RecalculateNormals();
                mesh.RecalculateBounds();
                profile.Own(mesh);

                Color color;
                // The parse result is ignored, so a string that does not parse leaves color at
                // whatever the call wrote out.
                ColorUtility.TryParseHtmlString(hex, out color);
                var material = new Material(shader) { name = mesh.name, color = color };
                material.SetFloat("_Glossiness", .18f);
                profile.Own(material);

                var body = new GameObject(mesh.name);
                body.transform.SetParent(parent, false);
                body.AddComponent<MeshFilter>().sharedMesh = mesh;
                body.AddComponent<MeshRenderer>().sharedMaterial = material;
            }
        }
    }
}
