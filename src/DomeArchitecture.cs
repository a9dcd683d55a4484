/*
 * Builds the pavilion's visible architecture as generated meshes and gives a switch that hides its
 * glass superstructure. Create makes two child groups under the parent, and a Builder fills them
 * in turn: first the plinth, sills and floor galleries, then the roof tiles, facade and entry
 * canopy. Every part is written into one of several Geometry buffers, which grow vertex, normal
 * and index lists. Each buffer then becomes a single mesh object with one material. A shared 3×3
 * table of eave heights and the diagonal limit CornerLimit keep the foundation, roof tiles and
 * facade walls on the same grid and chamfered corners.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Rendering;

namespace DomeShift
{
    // Custom-mesh volumes for a catalogue-built space-frame pavilion: concrete
    // sill slabs, double-height glazing panels, steel spandrels, hip rafters and
    // purlin bands.
    internal sealed class DomeArchitecture
    {
        /// <summary>
        /// Deck is the gallery deck height and the tread thickness. CorridorHalfWidth sets the
        /// gallery width and the gaps where galleries meet. CornerLimit is the chamfer line |x| +
        /// |z| = 68 that all corner-cut outlines share.
        /// </summary>
        const float Deck = 0.02f, CorridorHalfWidth = 1.86f, CornerLimit = 68f;
        /// <summary>
        /// Unscaled eave heights for the nine roof tiles, indexed [row, column]. Row 0 is the front
        /// band (negative z) and row 2 the back. Column 0 is the −x band. Builder multiplies each
        /// value by heightScale.
        /// </summary>
        static readonly float[,] Eaves = { { 4.7f, 5.05f, 4.6f }, { 5.1f, 4.95f, 4.75f }, { 5.75f, 5.1f, 4.9f } };
        /// <summary>
        /// The "Glass superstructure" group that SetCutaway toggles. The foundation group is not
        /// kept.
        /// </summary>
        readonly Transform shell;
        DomeArchitecture(Transform shell) { this.shell = shell; }

        /// <summary>
        /// The foundation is built before the shell, and each part goes into its own group. Only
        /// the shell group is kept, so a cutaway can hide the roof, frame and glazing while the
        /// plinth and galleries stay visible.
        /// </summary>
        public static DomeArchitecture Create(Transform parent, DomeEnvironment profile)
        {
            var foundation = Group(parent, "Foundation and galleries");
            var glass = Group(parent, "Glass superstructure");
            var builder = new Builder(profile);
            builder.BuildFoundation(foundation);
            builder.BuildShell(glass);
            return new DomeArchitecture(glass);
        }

        /// <summary>
        /// Deactivating the group hides every shell mesh, including the aluminium frame and
        /// muntins, not only the glass.
        /// </summary>
        public void SetCutaway(bool cutaway) { shell.gameObject.SetActive(!cutaway); }
        static Transform Group(Transform parent, string name) { var go = new GameObject(name); go.transform.SetParent(parent, false); return go.transform; }

        /// <summary>
        /// Returns an octagon: a rectangle of half-extents x and z with its four corners cut on the
        /// line |px| + |pz| = corner. Points start on the front edge (−z) and run toward +x, so
        /// edge 0 is the front, 2 is +x, 4 is the back, 6 is −x, and the odd edges are diagonals.
        /// Example: (42.9, 31.9, 68) gives d = 36.1 and e = 25.1. Corner must exceed both x and z,
        /// or the points fold over.
        /// </summary>
        static Vector2[] Outline(float x, float z, float corner)
        {
            float d = corner - z, e = corner - x;
            return new[] { new Vector2(-d, -z), new Vector2(d, -z), new Vector2(x, -e), new Vector2(x, e),
                           new Vector2(d, z), new Vector2(-d, z), new Vector2(-x, e), new Vector2(-x, -e) };
        }

        /// <summary>
        /// Clips a polygon against the four half-planes ±x ± z ≤ CornerLimit, one diagonal after
        /// another, and keeps points on or inside each line. A tile that stays inside returns
        /// unchanged. For the tile x∈[−42.9, −14], z∈[10.5, 31.9], corner (−42.9, 31.9) is 6.8
        /// beyond the (−1, 1) line. It is replaced by (−42.9, 25.1) and (−36.1, 31.9), which leaves
        /// 5 points.
        /// </summary>
        static Vector2[] ClipCorners(Vector2[] points)
        {
            Vector2[] diagonals = { new Vector2(1, 1), new Vector2(1, -1), new Vector2(-1, 1), new Vector2(-1, -1) };
            foreach (var diagonal in diagonals)
            {
                var next = new List<Vector2>(points.Length + 1);
                var previous = points[points.Length - 1];
                // Walking begins with the closing edge from the last point to the first, so every
                // edge of the ring is tested once.
                float previousDistance = CornerLimit - Vector2.Dot(diagonal, previous);
                foreach (var candidate in points)
                {
                    float distance = CornerLimit - Vector2.Dot(diagonal, candidate);
                    // A sign change means the edge crosses the clip line. The crossing point is
                    // added before the candidate so the winding order is kept.
                    if (previousDistance < 0f != distance < 0f)
                    {
                        // The fraction of the way from previous to candidate where the distance
                        // reaches zero. Example: distances −6.8 and 14.6 give f = 6.8 / 21.4 ≈
                        // 0.318.
                        float f = previousDistance / (previousDistance - distance);
                        next.Add(Vector2.LerpUnclamped(previous, candidate, f));
                    }
                    // A point lying exactly on the line (distance 0) is kept without adding an
                    // extra intersection point.
                    if (distance >= 0f) next.Add(candidate);
                    previous = candidate;
                    previousDistance = distance;
                }
                points = next.ToArray();
            }
            return points;
        }

        /// <summary>
        /// Scales each point toward or away from center separately in x and z, then lifts it to
        /// height. The point count and order stay the same, so rings built from one outline pair up
        /// index by index.
        /// </summary>
        static Vector3[] ScaledRing(Vector2[] points, Vector2 center, float scaleX, float scaleZ, float height)
        {
            var result = new Vector3[points.Length];
            for (int i = 0; i < points.Length; i++)
            {
                var d = points[i] - center;
                result[i] = World(center + new Vector2(d.x * scaleX, d.y * scaleZ), height);
            }
            return result;
        }

        static Vector3 World(Vector2 point, float height) { return new Vector3(point.x, height, point.y); }

        /// <summary>
        /// Holds the materials and scale settings for one build. It appends parts to Geometry
        /// buffers and turns each buffer into a named mesh object.
        /// </summary>
        sealed class Builder
        {
            readonly DomeEnvironment profile;
            readonly float heightScale;
            readonly int bays;
            readonly Material concrete, sandstone, steel, aluminum, mullions, floor, floorEdge, amber, glass;

            public Builder(DomeEnvironment profile)
            {
                this.profile = profile;
                // A profile roof height of 13 gives scale 1. Example: RoofHeight 9.1 gives 0.7, so
                // an eave of 5.0 becomes 3.5. Sill heights and some offsets are absolute and are
                // not scaled.
                heightScale = profile.RoofHeight / 13f;
                // Sets how finely walls and roof edges are divided: segments = round(bays × length
                // / 28), at least 1. Example: bays 10 on a 28.9 edge gives 10 segments.
                bays = Mathf.Clamp(profile.RoofBays, 2, 20);
                concrete = Material("Cream concrete", "#AFA998", 0f, 0.16f);
                sandstone = Material("Sandstone retaining wall", "#AA8B69", 0f, 0.11f);
                steel = Material("Slate steel", "#516566", 0.12f, 0.27f);
                aluminum = Material("Warm aluminum frame", "#DDDCC5", 0.22f, 0.33f);
                mullions = Material("Light gray mullions", "#ABB7AA", 0.12f, 0.27f);
                floor = Material("Gallery concrete", "#AAB2A1", 0f, 0.19f);
                floorEdge = Material("Gallery edge", "#D2CFB7", 0f, 0.2f);
                amber = Material("Amber wayfinding paint", "#CC9B50", 0f, 0.22f);
                // Without glazing, glass stays null. Every pane, seam and apex-cap step checks it,
                // so no glass faces or glass mesh are produced.
                if (profile.Glazing) glass = GlassMaterial();
            }

            /// <summary>
            /// Fills six buffers (stone, service slab, steel bands, gallery decks, deck borders,
            /// amber markings), then applies each with its own material. Steps add to a buffer only
            /// before that buffer is applied.
            /// </summary>
            public void BuildFoundation(Transform parent)
            {
                var gallery = new Geometry(); var guide = new Geometry(); var service = new Geometry();
                var stone = new Geometry(); var hardware = new Geometry(); var arrival = new Geometry();
                // The footprint octagon, chamfered on the same CornerLimit line as the roof and
                // facade.
                var visible = Outline(DomeEnvironment.HalfWidth, DomeEnvironment.HalfDepth, CornerLimit);

                // Three nested ground aprons give the building a natural desert
                // podium instead of stopping at a service skirt.
                stone.Prism(Outline(47.6f, 36.8f, 75f), -1.35f, -0.87f);
                // The second stone step starts where the first one ends (−0.87), and the concrete
                // slab starts where this step ends (−0.62). The three layers stack without gaps or
                // overlap.
                stone.Prism(Outline(45.6f, 34.7f, 71.9f), -0.87f, -0.62f);
                service.Prism(visible, -0.62f, -0.07f);
                // A pad in front of the entrance, centred on the vestibule between z −37 and
                // −31.9.
                service.Box(new Vector3(0f, -0.41f, -34.4f), new Vector3(8.4f, 0.68f, 5.3f), Quaternion.identity);

                // Two lengthwise galleries run along x = ±14, which are also roof-grid lines.
                foreach (float x in new[] { -14f, 14f })
                    Gallery(gallery, guide, arrival, new Vector2(x, -31.7f), new Vector2(x, 31.7f));
                // Cross galleries on z = ±10.5 are split so they stop at the edges of the
                // lengthwise decks (14 ± 1.86 = 12.14 / 15.86). The flat decks therefore do not
                // overlap there.
                foreach (float z in new[] { -10.5f, 10.5f })
                {
                    Gallery(gallery, guide, arrival, new Vector2(-42.8f, z), new Vector2(-15.86f, z));
                    Gallery(gallery, guide, arrival, new Vector2(-12.14f, z), new Vector2(12.14f, z));
                    Gallery(gallery, guide, arrival, new Vector2(15.86f, z), new Vector2(42.8f, z));
                }
                // The entry gallery ends at −12.36, the front edge of the z = −10.5 cross gallery
                // (10.5 + 1.86).
                Gallery(gallery, guide, arrival, new Vector2(0f, -37f), new Vector2(0f, -12.36f));

                for (int index = 0; index < visible.Length; index++)
                {
                    var start = visible[index]; var end = visible[(index + 1) % visible.Length];
                    // The front edge leaves a gap from x −4.25 to 4.25 for the entrance.
                    // AddEntryBase puts its own sills along the vestibule sides instead.
                    if (index == 0)
                    {
                        BuildSill(service, hardware, start, new Vector2(-4.25f, start.y));
                        BuildSill(service, hardware, new Vector2(4.25f, end.y), end);
                    }
                    else BuildSill(service, hardware, start, end);
                }

                AddEntryBase(service, hardware, arrival);
                foreach (float offset in new[] { -39.2f, -14f, 14f, 39.2f })
                {
                    // Keeps each service post at z 31.95 unless the back chamfer is nearer.
                    // Example: offset ±39.2 gives 68 − 39.2 = 28.8, on the diagonal. Offset ±14
                    // stays at 31.95.
                    float z = Mathf.Min(31.95f, CornerLimit - Mathf.Abs(offset));
                    service.Box(new Vector3(offset, 0.64f, z), new Vector3(0.85f, 1.45f, 0.74f), Quaternion.identity);
                    hardware.Box(new Vector3(offset, 1.38f, z), new Vector3(0.98f, 0.13f, 0.86f), Quaternion.identity);
                }
                // Each Apply produces one mesh and child object. An empty buffer adds nothing.
                stone.Apply(parent, sandstone, "Stepped desert plinth", profile);
                service.Apply(parent, concrete, "Concrete slab and facade sills", profile);
                hardware.Apply(parent, steel, "Foundation bands", profile);
                gallery.Apply(parent, floor, "Crossing galleries", profile);
                guide.Apply(parent, floorEdge, "Gallery borders", profile);
                arrival.Apply(parent, amber, "Service markings", profile);
            }

            /// <summary>
            /// Builds the 3×3 roof tiles, then the seams between tiles of different eave height,
            /// the perimeter walls and the entry canopy. Structure, detail and panes are shared
            /// across all of these steps and are applied once at the end.
            /// </summary>
            public void BuildShell(Transform parent)
            {
                var structure = new Geometry(); var detail = new Geometry(); var panes = new Geometry();
                var cladding = new Geometry();
                // Tiles are given as left, right, front, back, eave, crown height, and the crown's
                // x and z shrink factors. Only this back-left tile is terraced.
                BuildRoof(structure, detail, panes, -42.9f, -14f, 10.5f, 31.9f, Eaves[2, 0], 13f, 0.16f, 0.08f, true);
                BuildRoof(structure, detail, panes, -14f, 14f, 10.5f, 31.9f, Eaves[2, 1], 10.6f, 0.49f, 0.06f, false);
                BuildRoof(structure, detail, panes, 14f, 42.9f, 10.5f, 31.9f, Eaves[2, 2], 9.6f, 0.10f, 0.21f, false);
                BuildRoof(structure, detail, panes, -42.9f, -14f, -10.5f, 10.5f, Eaves[1, 0], 9.4f, 0.58f, 0.045f, false);
                BuildRoof(structure, detail, panes, -14f, 14f, -10.5f, 10.5f, Eaves[1, 1], 10.35f, 0.18f, 0.08f, false);
                BuildRoof(structure, detail, panes, 14f, 42.9f, -10.5f, 10.5f, Eaves[1, 2], 8.55f, 0.56f, 0.050f, false);
                BuildRoof(structure, detail, panes, -42.9f, -14f, -31.9f, -10.5f, Eaves[0, 0], 8.4f, 0.03f, 0.56f, false);
                BuildRoof(structure, detail, panes, -14f, 14f, -31.9f, -10.5f, Eaves[0, 1], 8.85f, 0.06f, 0.48f, false);
                BuildRoof(structure, detail, panes, 14f, 42.9f, -31.9f, -10.5f, Eaves[0, 2], 7.95f, 0.48f, 0.045f, false);
                // Seams and walls are built after the tiles. Heights are taken again from the same
                // Eaves entries, so they meet the tile eave rings exactly.
                AddRoofSeams(detail, panes);
                AddFacade(structure, detail, panes);
                AddEntrySuperstructure(structure, detail, panes, cladding);
                cladding.Apply(parent, concrete, "Airlock canopy", profile);
                structure.Apply(parent, aluminum, "Spaceframe and columns", profile);
                detail.Apply(parent, mullions, "Pane muntins and wall braces", profile);
                // Glass is applied without shadows, so the panels neither cast nor receive them.
                if (glass != null) panes.Apply(parent, glass, "Sage glass panels", profile, false);
            }

            /// <summary>
            /// Lays a deck strip 3.72 wide between two ground points. Borders sit 1.74 to each
            /// side, and amber dashes run along the centre. Normal is the direction turned 90° in
            /// the ground plane.
            /// </summary>
            static void Gallery(Geometry walkway, Geometry edges, Geometry paint, Vector2 start, Vector2 end)
            {
                Vector2 delta = (end - start).normalized;
                Vector2 normal = new Vector2(-delta.y, delta.x);
                var a = World(start, Deck); var b = World(end, Deck);
                // Beam centres its box on the line, so a deck of depth 0.08 at height 0.02 spans
                // −0.02 to 0.06.
                walkway.Beam(a, b, CorridorHalfWidth * 2f, 0.08f);
                foreach (float side in new[] { -1f, 1f })
                {
                    var offset = normal * (1.74f * side);
                    edges.Beam(World(start + offset, 0.065f), World(end + offset, 0.065f), 0.09f, 0.035f);
                }
                float length = Vector2.Distance(start, end);
                // Each dash is 1.08 long, centred every 3.6 from 1.5, while the centre is more
                // than 1.3 from the end. Example: the 63.4-long x = ±14 gallery gets 17 dashes,
                // the last at 59.1. Galleries 2.8 or shorter get none.
                for (float distance = 1.5f; distance < length - 1.3f; distance += 3.6f)
                {
                    var point = start + delta * distance;
                    paint.Beam(World(point - delta * 0.54f, 0.066f), World(point + delta * 0.54f, 0.066f), 0.085f, 0.018f);
                }
            }

            /// <summary>
            /// The slab spans −0.06 to 0.56. The upper steel band (0.53–0.63) overlaps its top
            /// edge, and the lower band sits below it at −0.265 to −0.175.
            /// </summary>
            static void BuildSill(Geometry slab, Geometry steelwork, Vector2 start, Vector2 end)
            {
                // A slab lift between two steel bands reads as a stepped desert plinth.
                slab.Beam(World(start, 0.25f), World(end, 0.25f), 0.53f, 0.62f);
                steelwork.Beam(World(start, 0.58f), World(end, 0.58f), 0.56f, 0.10f);
                steelwork.Beam(World(start, -0.22f), World(end, -0.22f), 0.58f, 0.09f);
            }

            /// <summary>
            /// Frames the entrance vestibule with sills along x = ±4.12, a steel post with an amber
            /// cap on each side, and seven diagonal amber treads.
            /// </summary>
            static void AddEntryBase(Geometry slab, Geometry steelwork, Geometry paint)
            {
                foreach (float side in new[] { -1f, 1f })
                {
                    float x = 4.12f * side;
                    BuildSill(slab, steelwork, new Vector2(x, -37.25f), new Vector2(x, -31.9f));
                    steelwork.Box(new Vector3(side * 3.6f, 0.62f, -36.5f), new Vector3(0.42f, 1.25f, 0.42f), Quaternion.identity);
                    paint.Box(new Vector3(side * 3.6f, 1.21f, -36.5f), new Vector3(0.44f, 0.17f, 0.44f), Quaternion.identity);
                }
                // Treads sit at x from −1.44 to 1.44 in steps of 0.48 and are turned −34° about
                // the vertical.
                for (int tread = -3; tread <= 3; tread++)
                    paint.Box(new Vector3(tread * 0.48f, 0.072f, -36.45f), new Vector3(0.18f, Deck, 0.58f), Quaternion.Euler(0f, -34f, 0f));
            }

            /// <summary>
            /// One roof tile. The rectangle is corner-clipped and set at eave height. A smaller
            /// copy, shrunk about the tile centre by crownX and crownZ, is set at crown height. The
            /// tile is then framed between these rings. Both rings come from the same clipped
            /// points, so AddRoofTier can pair them by index.
            /// </summary>
            void BuildRoof(Geometry structure, Geometry detail, Geometry panes,
                           float left, float right, float front, float back, float eave, float crown, float crownX, float crownZ, bool terraced = false)
            {
                var lower = ClipCorners(new[] { new Vector2(left, front), new Vector2(right, front), new Vector2(right, back), new Vector2(left, back) });
                var center = new Vector2((left + right) * 0.5f, (front + back) * 0.5f);
                var ring = ScaledRing(lower, center, 1f, 1f, eave * heightScale);
                // Example: crownX 0.16 and crownZ 0.08 on a 28.9 × 21.4 tile give a 4.6 × 1.7 top
                // opening.
                var apex = ScaledRing(lower, center, crownX, crownZ, crown * heightScale);
                if (terraced)
                {
                    // The large tier is meant to hold walkways inside, not sit as a
                    // solid table over the hall. A tapered drum opens its centre.
                    float intermediate = Mathf.Lerp(eave, crown, 0.52f) * heightScale;
                    var intermediateRing = ScaledRing(lower, center, 0.73f, 0.74f, intermediate);
                    var upperRing = ScaledRing(lower, center, 0.61f, 0.62f, intermediate + 0.14f);
                    AddRoofTier(structure, detail, panes, ring, intermediateRing, 3);
                    AddRoofTier(structure, detail, panes, intermediateRing, upperRing, 1);
                    AddRoofTier(structure, detail, panes, upperRing, apex, 3);
                }
                else AddRoofTier(structure, detail, panes, ring, apex, 4);

                // Caps the crown with a fan from apex[0]. This is valid because the clipped and
                // scaled ring stays convex.
                if (glass != null)
                    for (int index = 1; index < apex.Length - 1; index++)
                        panes.Triangle(apex[0], apex[index], apex[index + 1], true);
            }

            /// <summary>
            /// Frames and glazes the band between two matching rings. Each edge gets a corner
            /// rafter, an eave plate, an upper plate, and rows × segments panes with muntins and
            /// alternating braces. Lower and upper must have the same length.
            /// </summary>
            void AddRoofTier(Geometry structure, Geometry detail, Geometry panes,
                             Vector3[] lower, Vector3[] upper, int rows)
            {
                // A roof edge is a framed fascia: lower plate, upper plate, and
                // the sloping rafter between them. Giving the faces finite depth
                // and occasional purlins reads as architecture without
                // perforating the canopy with thousands of tiny cages.
                for (int edge = 0; edge < lower.Length; edge++)
                {
                    int next = (edge + 1) % lower.Length;
                    float length = Vector3.Distance(lower[edge], lower[next]);
                    // The division count comes from the lower edge's 3D length, and upper points
                    // are interpolated with the same fractions. Muntins therefore stay aligned
                    // even on a narrower upper ring.
                    int segments = Mathf.Max(1, Mathf.RoundToInt(bays * length / 28f));
                    var lowerA = lower[edge]; var lowerB = lower[next];
                    var upperA = upper[edge]; var upperB = upper[next];
                    // The rafter at lowerA also serves as span 0's left muntin, which is why spans
                    // start adding muntins from 1.
                    structure.Beam(lowerA, upperA, 0.24f, 0.24f);
                    structure.Beam(lowerA, lowerB, 0.26f, 0.23f);
                    structure.Beam(upperA, upperB, 0.19f, 0.16f);

                    for (int row = 0; row < rows; row++)
                    {
                        float y0 = row / (float)rows, y1 = (row + 1) / (float)rows;
                        var rowStart = Vector3.Lerp(lowerA, upperA, y0);
                        var rowEnd = Vector3.Lerp(lowerB, upperB, y0);
                        var upperEnd = Vector3.Lerp(lowerB, upperB, y1);
                        var upperStart = Vector3.Lerp(lowerA, upperA, y1);
                        // Row 0's bottom is the eave plate, and the top of the last row is the
                        // upper plate, so purlins are added only between rows.
                        if (row > 0) detail.Beam(rowStart, rowEnd, 0.13f, 0.115f);
                        for (int span = 0; span < segments; span++)
                        {
                            float x0 = span / (float)segments, x1 = (span + 1) / (float)segments;
                            var p0 = Vector3.Lerp(rowStart, rowEnd, x0);
                            var p1 = Vector3.Lerp(rowStart, rowEnd, x1);
                            var upperP1 = Vector3.Lerp(upperStart, upperEnd, x1);
                            var upperP0 = Vector3.Lerp(upperStart, upperEnd, x0);
                            if (span > 0) detail.Beam(p0, upperP0, 0.105f, 0.102f);
                            // (row + span) parity flips the brace direction in a checkerboard.
                            // Example: row 0 span 0 runs lower-left to upper-right, and row 0 span
                            // 1 runs lower-right to upper-left.
                            if ((row + span) % 2 == 0) detail.Beam(p0, upperP1, 0.075f, 0.076f);
                            else detail.Beam(p1, upperP0, 0.075f, 0.076f);
                            // Each pane is added double-sided, so it is visible from inside and
                            // outside.
                            if (glass != null) panes.Quad(p0, p1, upperP1, upperP0, true);
                        }
                    }
                }
            }

            /// <summary>
            /// Walls the perimeter under the roof eaves. It follows the 42.9 × 31.9 footprint,
            /// which matches the tile grid's outer edges. It splits edges at tile boundaries so
            /// each wall reaches the eave of the tile above it.
            /// </summary>
            void AddFacade(Geometry structure, Geometry detail, Geometry panes)
            {
                var ground = Outline(42.9f, 31.9f, CornerLimit);
                // Edges follow Outline's order. Diagonals 1 and 7 are front corners (row 0), 3 and
                // 5 are back corners (row 2), and edges below 4 lie on the +x side (column 2).
                for (int edge = 0; edge < ground.Length; edge++)
                {
                    var start = ground[edge]; var end = ground[(edge + 1) % ground.Length];
                    if (edge == 0)
                    {
                        Wall(structure, detail, panes, start, new Vector2(-14f, start.y), Eaves[0, 0]);
                        Wall(structure, detail, panes, new Vector2(-14f, start.y), new Vector2(-4.17f, end.y), Eaves[0, 1]);
                        // The doorway wall's sill is raised to 3.95 × heightScale, so only a
                        // glazed band remains above the entrance opening.
                        Wall(structure, detail, panes, new Vector2(-4.17f, start.y), new Vector2(4.17f, end.y), Eaves[0, 1], 3.95f * heightScale);
                        Wall(structure, detail, panes, new Vector2(4.17f, start.y), new Vector2(14f, end.y), Eaves[0, 1]);
                        Wall(structure, detail, panes, new Vector2(14f, start.y), end, Eaves[0, 2]);
                    }
                    else if (edge == 2 || edge == 6)
                    {
                        // Edge 2 runs toward +z (dir 1) and edge 6 toward −z (dir −1). The first
                        // split point is therefore at z = −10.5 on edge 2 and at z = +10.5 on edge
                        // 6.
                        float x = start.x, dir = Mathf.Sign(end.y - start.y);
                        var cornerStart = new Vector2(x, -10.5f * dir);
                        var cornerEnd = new Vector2(x, 10.5f * dir);
                        // Edge 2 goes from the front row to the back in column 2. Edge 6 goes from
                        // the back row to the front in column 0. The third wall uses row 2 − row
                        // to take the opposite end.
                        int column = edge == 2 ? 2 : 0, row = edge == 2 ? 0 : 2;
                        Wall(structure, detail, panes, start, cornerStart, Eaves[row, column]);
                        Wall(structure, detail, panes, cornerStart, cornerEnd, Eaves[1, column]);
                        Wall(structure, detail, panes, cornerEnd, end, Eaves[2 - row, column]);
                    }
                    else if (edge == 4)
                    {
                        Wall(structure, detail, panes, start, new Vector2(14f, start.y), Eaves[2, 2]);
                        // The back edge runs from +x to −x, so its walls take columns 2, 1, 0 in
                        // that order.
                        Wall(structure, detail, panes, new Vector2(14f, start.y), new Vector2(-14f, end.y), Eaves[2, 1]);
                        Wall(structure, detail, panes, new Vector2(-14f, start.y), end, Eaves[2, 0]);
                    }
                    else Wall(structure, detail, panes, start, end, Eaves[edge == 1 || edge == 7 ? 0 : 2, edge < 4 ? 2 : 0]);
                }
            }

            /// <summary>
            /// Twelve seams fill the vertical gap where neighbouring tiles' eaves differ. Six lie
            /// on the x grid lines between columns and six on the z lines between rows. All
            /// endpoints satisfy |x| + |z| ≤ 53.4, inside CornerLimit, so no clipping is needed.
            /// </summary>
            void AddRoofSeams(Geometry detail, Geometry panes)
            {
                float[] x = { -42.9f, -14f, 14f, 42.9f }, z = { -31.9f, -10.5f, 10.5f, 31.9f };
                for (int row = 0; row < 3; row++)
                {
                    for (int column = 0; column < 3; column++)
                    {
                        float left = Eaves[row, column];
                        // Example: row 0, column 0 gives a seam on x = −14 from z −31.9 to −10.5,
                        // between eaves 4.7 and 5.05.
                        if (column < 2) Seam(detail, panes, new Vector2(x[column + 1], z[row]), new Vector2(x[column + 1], z[row + 1]), left, Eaves[row, column + 1]);
                        if (row < 2) Seam(detail, panes, new Vector2(x[column], z[row + 1]), new Vector2(x[column + 1], z[row + 1]), left, Eaves[row + 1, column]);
                    }
                }
            }

            /// <summary>
            /// The seam band is ordered low to high, whichever side is taller. Example: 4.7 and
            /// 5.05 at scale 1 give a band 0.35 tall.
            /// </summary>
            void Seam(Geometry detail, Geometry panes, Vector2 start, Vector2 end, float left, float right)
            {
                float low = Mathf.Min(left, right) * heightScale, high = Mathf.Max(left, right) * heightScale;
                int segments = Mathf.Max(1, Mathf.RoundToInt(bays * Vector2.Distance(start, end) / 28f));
                // Starting at 1 places muntins only inside the seam, because the ends sit on tile
                // corners that already have rafters.
                for (int index = 1; index < segments; index++)
                {
                    var point = Vector2.Lerp(start, end, index / (float)segments);
                    detail.Beam(World(point, low), World(point, high), 0.12f, 0.12f);
                }
                if (glass != null) panes.Quad(World(start, low), World(end, low), World(end, high), World(start, high), true);
            }

            /// <summary>
            /// A glazed wall from sill to height × heightScale. Sill is taken as is, without
            /// scaling. Posts go only at segment starts, so the end post comes from the next wall
            /// starting there. Example: height 4.7, scale 1 and sill 0.6 put the transom at 0.6 +
            /// 0.53 × 4.1 ≈ 2.77.
            /// </summary>
            void Wall(Geometry structure, Geometry detail, Geometry panes, Vector2 start, Vector2 end, float height, float sill = 0.6f)
            {
                var top = height * heightScale; var slotTop = Mathf.Lerp(sill, top, 0.53f); int segments = Mathf.Max(1, Mathf.RoundToInt(bays * Vector2.Distance(start, end) / 28f));
                structure.Beam(World(start, top), World(end, top), 0.27f, 0.24f);
                detail.Beam(World(start, slotTop), World(end, slotTop), 0.135f, 0.14f);
                for (int segment = 0; segment < segments; segment++)
                {
                    var p0 = Vector2.Lerp(start, end, segment / (float)segments);
                    var p1 = Vector2.Lerp(start, end, (segment + 1) / (float)segments);
                    var low0 = World(p0, sill); var low1 = World(p1, sill); var high1 = World(p1, top); var high0 = World(p0, top);
                    structure.Beam(low0, high0, 0.22f, 0.26f);
                    // The continuous top rail is the main frame; alternating
                    // braces stiffen the fenestration without caging the volume.
                    if (segment % 2 == 0) detail.Beam(low0, high1, 0.088f, 0.090f);
                    else detail.Beam(low1, high0, 0.088f, 0.090f);
                    // Each wall pane is double-sided, the same as the roof panes.
                    if (glass != null) panes.Quad(low0, low1, high1, high0, true);
                }
            }

            /// <summary>
            /// Builds the entrance vestibule: side walls at x = ±4.12, thicker front columns, a
            /// lintel, and a concrete canopy slab and fascia over the wall tops.
            /// </summary>
            void AddEntrySuperstructure(Geometry structure, Geometry detail, Geometry panes, Geometry cladding)
            {
                // This is the same scaled height as the raised doorway sill in AddFacade, so the
                // canopy lines up with the glazing above the door.
                float wallTop = 3.95f * heightScale;
                cladding.Box(new Vector3(0f, wallTop + 0.13f, -34.55f), new Vector3(8.74f, 0.36f, 5.52f), Quaternion.identity);
                foreach (float side in new[] { -1f, 1f })
                {
                    float x = 4.12f * side;
                    // Passed unscaled, so these walls top out at the same scaled height as wallTop.
                    Wall(structure, detail, panes, new Vector2(x, -37.18f), new Vector2(x, -31.95f), 3.95f);
                    // These columns are 0.34 thick and stand at the vestibule's outer corners,
                    // from sill height 0.6 to the wall top.
                    structure.Beam(new Vector3(x, 0.6f, -37.18f), new Vector3(x, wallTop, -37.18f), 0.34f, 0.34f);
                }
                structure.Beam(new Vector3(-4.21f, wallTop - 0.26f, -37.22f), new Vector3(4.21f, wallTop - 0.26f, -37.22f), 0.36f, 0.43f);
                cladding.Box(new Vector3(0f, wallTop + 0.41f, -37.12f), new Vector3(7.2f, 0.3f, 0.42f), Quaternion.identity);
            }

            /// <summary>
            /// Creates a Standard-shader material with a hex colour and sets _Metallic and
            /// _Glossiness. Each material is handed to profile.Own.
            /// </summary>
            Material Material(string name, string hex, float metallic, float smoothness)
            {
                var material = new Material(Shader.Find("Standard")) { name = name };
                ColorUtility.TryParseHtmlString(hex, out var color);
                material.color = color; material.SetFloat("_Metallic", metallic); material.SetFloat("_Glossiness", smoothness);
                profile.Own(material); return material;
            }

            Material GlassMaterial()
            {
                var material = new Material(Resources.Load<Shader>("DomeGlass")) { name = "Sage glazing" };
                ColorUtility.TryParseHtmlString("#96C7BF", out var color);
                // Glass alpha comes from the profile's opacity, clamped to 0–1. The colour is
                // applied through material.color on the DomeGlass shader loaded from Resources.
                color.a = Mathf.Clamp01(profile.GlazingOpacity);
                material.color = color;
                profile.Own(material);
                return material;
            }
        }

        /// <summary>
        /// Grows one flat-shaded mesh. Every face adds its own vertices with a shared face normal,
        /// so no vertices are shared between faces.
        /// </summary>
        sealed class Geometry
        {
            readonly List<Vector3> vertices = new List<Vector3>();
            readonly List<Vector3> normals = new List<Vector3>();
            readonly List<int> triangles = new List<int>();

            /// <summary>
            /// Builds a box from a to b. Its length is the distance, width is across the beam, and
            /// depth follows the chosen up axis.
            /// </summary>
            public void Beam(Vector3 a, Vector3 b, float width, float depth)
            {
                var direction = b - a;
                // Segments shorter than about 0.003 are skipped. Callers can pass equal points,
                // such as zero-height seams, without producing degenerate boxes.
                if (direction.sqrMagnitude < 0.00001f) return;
                // For near-vertical beams (more than 0.95 along up), forward is used as the up
                // hint, because LookRotation needs a hint that is not parallel to the direction.
                var axis = Mathf.Abs(Vector3.Dot(direction.normalized, Vector3.up)) > 0.95f ? Vector3.forward : Vector3.up;
                Box((a + b) * 0.5f, new Vector3(width, depth, direction.magnitude), Quaternion.LookRotation(direction, axis));
            }

            /// <summary>
            /// The eight corners are the centre plus or minus each rotated half-extent. The top
            /// corners are the bottom ones shifted by the full height.
            /// </summary>
            public void Box(Vector3 center, Vector3 size, Quaternion rotation)
            {
                var right = rotation * new Vector3(size.x * 0.5f, 0f, 0f);
                var up = rotation * new Vector3(0f, size.y * 0.5f, 0f);
                var forward = rotation * new Vector3(0f, 0f, size.z * 0.5f);
                var p0 = center - right - up - forward;
                var p1 = center + right - up - forward;
                var p2 = center + right - up + forward;
                var p3 = center - right - up + forward;
                var p4 = p0 + 2 * up;
                var p5 = p1 + 2 * up;
                var p6 = p2 + 2 * up;
                var p7 = p3 + 2 * up;
                // The prism is viewed from outside and below. Its caps are front
                // faces, while the four side indices use the outward quad winding.
                Quad(p0, p1, p2, p3); Quad(p4, p7, p6, p5);
                Quad(p0, p4, p5, p1); Quad(p1, p5, p6, p2);
                Quad(p2, p6, p7, p3); Quad(p3, p7, p4, p0);
            }

            /// <summary>
            /// Extrudes a ground outline into a vertical-sided slab. Top and bottom are
            /// fan-triangulated from outline[0], which assumes a convex outline such as Outline's
            /// octagons.
            /// </summary>
            public void Prism(Vector2[] outline, float bottom, float top)
            {
                for (int index = 0; index < outline.Length; index++)
                {
                    var a = outline[index]; var b = outline[(index + 1) % outline.Length];
                    Quad(World(a, bottom), World(a, top), World(b, top), World(b, bottom));
                }
                // The top triangles use reversed vertex order compared with the bottom ones, so
                // the two caps face opposite ways.
                for (int index = 1; index < outline.Length - 1; index++)
                {
                    Triangle(World(outline[0], top), World(outline[index + 1], top), World(outline[index], top));
                    Triangle(World(outline[0], bottom), World(outline[index], bottom), World(outline[index + 1], bottom));
                }
            }

            /// <summary>
            /// A double-sided quad adds a second copy in reverse order, with the opposite normal,
            /// so both sides are lit.
            /// </summary>
            public void Quad(Vector3 a, Vector3 b, Vector3 c, Vector3 d, bool doubleSided = false)
            {
                AddQuad(a, b, c, d);
                if (doubleSided) AddQuad(d, c, b, a);
            }

            /// <summary>
            /// Splits a quad into triangles (a, b, c) and (a, c, d). The normal comes from the
            /// first three points, so the quad should be planar.
            /// </summary>
            void AddQuad(Vector3 a, Vector3 b, Vector3 c, Vector3 d)
            {
                var normal = Vector3.Cross(b - a, c - a).normalized;
                int first = vertices.Count;
                AddVertex(a, normal); AddVertex(b, normal); AddVertex(c, normal); AddVertex(d, normal);
                AddIndices(first, first + 1, first + 2); AddIndices(first, first + 2, first + 3);
            }

            public void Triangle(Vector3 a, Vector3 b, Vector3 c, bool doubleSided = false)
            {
                var normal = Vector3.Cross(b - a, c - a).normalized;
                int first = vertices.Count; AddVertex(a, normal); AddVertex(b, normal); AddVertex(c, normal);
                AddIndices(first, first + 1, first + 2);
                // The back face is added by calling again with reversed order and doubleSided left
                // false, so the recursion stops after one step.
                if (doubleSided) Triangle(c, b, a);
            }

            void AddVertex(Vector3 point, Vector3 normal) { vertices.Add(point); normals.Add(normal); }
            void AddIndices(int a, int b, int c) { triangles.Add(a); triangles.Add(b); triangles.Add(c); }

            /// <summary>
            /// Turns the buffer into a mesh and a child object named after it. The mesh is handed
            /// to profile.Own.
            /// </summary>
            public void Apply(Transform parent, Material material, string name, DomeEnvironment profile, bool shadow = true)
            {
                // An empty buffer creates no object. For example, panes stay empty when glazing is
                // off.
                if (vertices.Count == 0) return;
                var mesh = new Mesh { name = name };
                // Unity meshes default to 16-bit indices. Past 65535 vertices they need 32-bit
                // indices, or higher indices would be invalid.
                if (vertices.Count > 65535) mesh.indexFormat = UnityEngine.Rendering.IndexFormat.UInt32;
                mesh.SetVertices(vertices); mesh.SetNormals(normals); mesh.SetTriangles(triangles, 0);
                mesh.RecalculateBounds(); profile.Own(mesh);
                var meshObject = Group(parent, name).gameObject;
                meshObject.AddComponent<MeshFilter>().sharedMesh = mesh;
                var renderer = meshObject.AddComponent<MeshRenderer>();
                renderer.sharedMaterial = material;
                // The shadow flag controls both casting and receiving.
                renderer.shadowCastingMode = shadow ? ShadowCastingMode.On : ShadowCastingMode.Off;
                renderer.receiveShadows = shadow;
            }
        }
    }
}
