/*
 * Holds the dome's size, landscape and per-region density settings and builds a generated child
 * hierarchy from them. Build clears any earlier hierarchy and owned assets, then makes a root
 * object, scales it from the 86 by 64 layout to the set footprint, and has DomeArchitecture and
 * DomeBiomes fill it. In edit mode, enabling the component builds a preview that also gets its own
 * sun; the game builds through BuildForGame. CanWalk, SurfaceY and SetCutaway forward to the parts
 * made by the last Build, so one must run first.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace DomeShift
{
    [DisallowMultipleComponent]
    [ExecuteAlways]
    public sealed class DomeEnvironment : MonoBehaviour
    {
        [Header("Footprint and roof")]
        [SerializeField, Range(68f, 126f)] private float width = 86f;
        [SerializeField, Range(52f, 96f)] private float depth = 64f;
        [SerializeField, Range(10f, 22f)] private float roofHeight = 13f;
        [SerializeField, Range(4, 12)] private int roofBays = 7;
        [SerializeField] private bool glazing = true;
        [SerializeField, Range(.06f, .40f)] private float glazingOpacity = .16f;

        [Header("Landscape")]
        [SerializeField] private int seed = 1996;
        [SerializeField, Range(.3f, 1.5f)] private float vegetationDensity = 1f;
        [SerializeField, Range(0f, 1.6f)] private float terrainRelief = 1f;
        [Header("Region density")]
        [SerializeField, Range(.35f, 1.55f)] private float rainforest = 1f;
        [SerializeField, Range(.35f, 1.55f)] private float tropicalLagoon = 1f;
        [SerializeField, Range(.35f, 1.55f)] private float mangroveWetlands = 1f;
        [SerializeField, Range(.35f, 1.55f)] private float savanna = 1f;
        [SerializeField, Range(.35f, 1.55f)] private float orchard = 1f;
        [SerializeField, Range(.35f, 1.55f)] private float thornScrub = 1f;
        [SerializeField, Range(.35f, 1.55f)] private float greatDesert = 1f;
        [SerializeField, Range(.35f, 1.55f)] private float farm = 1f;
        [SerializeField, Range(.35f, 1.55f)] private float humanHabitat = 1f;
        [SerializeField, Range(.35f, 1.55f)] private float technosphere = 1f;

        [Header("Editor preview")]
        [SerializeField] private bool showScenePreview = true;
        [SerializeField] private bool sceneCutaway;
        private Transform generated;
        private DomeArchitecture architecture;
        private DomeBiomes biomes;
        private readonly List<UnityEngine.Object> owned = new List<UnityEngine.Object>();

        public float Width => width;
        public float Depth => depth;
        public float RoofHeight => roofHeight;
        public int RoofBays => roofBays;
        public bool Glazing => glazing;
        public float GlazingOpacity => glazingOpacity;
        public int Seed => seed;
        public float VegetationDensity => vegetationDensity;
        public float TerrainRelief => terrainRelief;
        /// <summary>
        /// Ocean reads the tropicalLagoon field and FogDesert reads greatDesert; any region not
        /// listed gets a neutral 1.
        /// </summary>
        public float DensityFor(DomeRegion region) => region switch
        {
            DomeRegion.Rainforest => rainforest,
            DomeRegion.Ocean => tropicalLagoon,
            DomeRegion.MangroveWetlands => mangroveWetlands,
            DomeRegion.Savanna => savanna,
            DomeRegion.Orchard => orchard,
            DomeRegion.ThornScrub => thornScrub,
            DomeRegion.FogDesert => greatDesert,
            DomeRegion.Agriculture => farm,
            DomeRegion.HumanHabitat => humanHabitat,
            DomeRegion.Technosphere => technosphere,
            _ => 1f
        };
        /// <summary>
        /// Gives the display label, which can differ from the enum name, such as Ocean shown as
        /// "Tropical Lagoon"; unlisted regions get an empty string.
        /// </summary>
        public static string RegionName(DomeRegion region) => region switch
        {
            DomeRegion.Rainforest => "Rainforest",
            DomeRegion.Ocean => "Tropical Lagoon",
            DomeRegion.MangroveWetlands => "Mangrove Wetlands",
            DomeRegion.Savanna => "Savanna",
            DomeRegion.Orchard => "Orchard",
            DomeRegion.ThornScrub => "Thorn Scrub",
            DomeRegion.FogDesert => "Great Desert",
            DomeRegion.Agriculture => "Farm",
            DomeRegion.HumanHabitat => "Human Habitat",
            DomeRegion.Technosphere => "Technosphere",
            _ => ""
        };

        private const string GeneratedName = "Generated Bio-Dome";
        internal static readonly Vector2 Spawn = new Vector2(0f, -23f);
        /// <summary>
        /// These are half the default 86 by 64 footprint; layout code works in these fixed units,
        /// and Build scales the root to the set size.
        /// </summary>
        internal const float HalfWidth = 43f, HalfDepth = 32f;
        private static readonly Vector2[] Sites = { new Vector2(23f, -17f), new Vector2(-3f, 13f), new Vector2(-27f, -15f), new Vector2(24f, -9f), new Vector2(18f, 11f), new Vector2(-7f, -3f), new Vector2(0f, -29f) };
        /// <summary>
        /// Splits the floor into three bands by y (north from 10.5 up, south from -11 down) and
        /// three columns at x = ±14; the middle-east cell is split again at y = 0. For example (20,
        /// -5) is in the middle band, east of 14, with y not above 0, so it is FogDesert; Spawn (0,
        /// -23) falls in HumanHabitat.
        /// </summary>
        internal static DomeRegion RegionAt(Vector2 p) => p.y >= 10.5f ? (p.x < -14f ? DomeRegion.Rainforest : p.x > 14f ? DomeRegion.MangroveWetlands : DomeRegion.Ocean) :
                                                            p.y <= -11f ? (p.x < -14f ? DomeRegion.Agriculture : p.x > 14f ? DomeRegion.Technosphere : DomeRegion.HumanHabitat) :
                                                            (p.x < -14f ? DomeRegion.Savanna : p.x <= 14f ? DomeRegion.Orchard : p.y > 0f ? DomeRegion.ThornScrub : DomeRegion.FogDesert);
        /// <summary>
        /// Maps the footprint onto 0 to 1 on each axis, so (0, 0) gives (0.5, 0.5) and (-43, 32)
        /// gives (0, 1); points outside are clamped by InverseLerp.
        /// </summary>
        internal static Vector2 MapCoordinates(Vector2 p) => new Vector2(Mathf.InverseLerp(-HalfWidth, HalfWidth, p.x), Mathf.InverseLerp(-HalfDepth, HalfDepth, p.y));
        /// <summary>
        /// The index goes straight into the seven-entry array, so it must be from 0 to 6.
        /// </summary>
        internal static Vector2 Site(int index) => Sites[index];
        /// <summary>
        /// Keeps the asset out of saved scenes and builds and records it, so that Clear destroys it
        /// on the next rebuild or on destroy.
        /// </summary>
        public T Own<T>(T asset) where T : UnityEngine.Object { asset.hideFlags = HideFlags.DontSaveInEditor | HideFlags.DontSaveInBuild; owned.Add(asset); return asset; }

        internal Transform BuildForGame() => Build(preview: false);

        /// <summary>
        /// In edit mode the preview is built when the component is enabled: scene opened, scripts
        /// reloaded or component added. In play mode DomeGame.Awake builds the dome instead.
        /// </summary>
        private void OnEnable()
        {
            // Play mode skips this so the preview never clashes with the game build.
            if (!Application.IsPlaying(gameObject) && showScenePreview) Build(preview: true);
        }

        /// <summary>
        /// Needs a 0.8 margin inside the footprint and |x| + |y| at most 67.1, which cuts the
        /// corners: (42, 31) passes the margin test but sums to 73, so it is refused. The biome
        /// check is last and needs a prior Build.
        /// </summary>
        internal bool CanWalk(Vector2 point) => Mathf.Abs(point.x) <= HalfWidth - .8f && Mathf.Abs(point.y) <= HalfDepth - .8f &&
            Mathf.Abs(point.x) + Mathf.Abs(point.y) <= 67.1f && biomes.CanWalk(point);
        internal float SurfaceY(Vector2 point) => biomes.SurfaceY(point);

        internal void SetCutaway(bool cutaway) => architecture.SetCutaway(cutaway);

        private Transform Build(bool preview)
        {
            // Removes the earlier root and every owned asset before anything new is made, so
            // repeated builds don't pile up.
            Clear();
            var root = new GameObject(GeneratedName);
            // The preview root is not saved and cannot be edited; the game root keeps default
            // flags.
            if (preview) root.hideFlags = HideFlags.DontSaveInEditor | HideFlags.NotEditable | HideFlags.DontSaveInBuild;
            generated = root.transform;
            generated.SetParent(transform, false);
            // With width 126 the x scale is 126 / 86, about 1.47; y is never scaled.
            generated.localScale = new Vector3(Width / 86f, 1f, Depth / 64f);
            architecture = DomeArchitecture.Create(generated, this);
            biomes = DomeBiomes.Create(generated, this);
            if (preview)
            {
                architecture.SetCutaway(sceneCutaway);
                var sun = new GameObject("Preview sunlight");
                sun.transform.SetParent(generated, false);
                sun.transform.localRotation = Quaternion.Euler(49f, -33f, 0f);
                var light = sun.AddComponent<Light>();
                light.type = LightType.Directional;
                light.color = new Color32(255, 236, 205, 255);
                light.intensity = 1.05f;
                light.shadows = LightShadows.Soft;
            }
            return generated;
        }

        private void Clear()
        {
            // The field is not serialized and is empty after a script reload, so the old root is
            // also looked up by name.
            var old = generated != null ? generated : transform.Find(GeneratedName);
            if (old != null)
            {
                // Destroy in play mode only takes effect at the end of the frame, so the root is
                // deactivated first to hide it at once; edit mode needs DestroyImmediate.
                if (Application.IsPlaying(gameObject)) { old.gameObject.SetActive(false); Destroy(old.gameObject); }
                else DestroyImmediate(old.gameObject);
            }
            foreach (var asset in owned)
                if (asset != null)
                {
                    if (Application.IsPlaying(gameObject)) Destroy(asset); else DestroyImmediate(asset);
                }
            // Both the list and the root reference are reset so that a later Clear finds nothing
            // left to destroy.
            owned.Clear();
            generated = null;
        }

        /// <summary>
        /// Ensures generated objects and owned assets do not outlive the component.
        /// </summary>
        private void OnDestroy() => Clear();
    }
}
