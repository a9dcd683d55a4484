using UnityEngine;

namespace DomeShift
{
    internal sealed partial class DomeBiomes
    {
        /// <summary>
        /// The walkable height at a point: a deck's board tops (0.1975 + 0.065 / 2 = 0.23) over
        /// the water surface at 0.172, over the ground of the region holding the point. Regions
        /// still to be built have no terrain yet, and a point in no region (a corridor) gets the
        /// flat base height of 0.035.
        /// </summary>
        public float SurfaceY(Vector2 point)
        {
            if (IsDeck(point)) return .23f;
            if (IsWater(point)) return .172f;
            foreach (var terrain in terrains)
            {
                if (terrain.Bounds.Contains(point)) return TerrainHeight(terrain, point);
            }
            return .035f;
        }

        private static bool IsWater(Vector2 p)
        {
            return Lagoon.Contains(p) || Wetland.Contains(p);
        }
    }
}
