/*
 * Builds a small dome scene entirely from Unity primitive shapes and animates it each frame from
 * game state passed in from outside. The constructor makes a shared material palette, the scene
 * lighting, three repair stations at sites 0 to 2, a parts plinth for each at sites 3 to 5, an
 * airlock at site 6, and a player rig with two switchable avatars. While building, it stores the
 * transforms and renderers that Tick later moves or recolours. Tick takes movement input, the
 * index of the carried part and a bitmask of repaired stations, and drives the walk cycle, part
 * visibility, station lamps, fan, dial and airlock shutter. The palette must exist before any
 * geometry is built, and each station must register its beacon before Tick runs.
 */
using UnityEngine;

namespace DomeShift
{
	internal sealed class DomeWorld
	{
		private readonly DomeEnvironment environment;
		private readonly Transform root;
		/// <summary>
		/// Shared palette. Each call to Surface makes one material, and every primitive that uses
		/// that colour shares it, so changing one of these changes every object painted with it.
		/// </summary>
		private readonly Material hull, trim, metal, cream, bolts, earth, leaf, youngLeaf, warmLamp, litLamp, redLamp;
		/// <summary>
		/// Pivots that Tick moves. Bud and doyle are sibling avatars under body, and only one of
		/// them is active at a time.
		/// </summary>
		private Transform body, bud, doyle, leftFoot, rightFoot, fan, coolantDial, hatch;
		private MeshRenderer exitLamp;
		/// <summary>
		/// Walk-cycle phase in radians. It grows only while moving, and its sine drives the bob and
		/// the foot swing.
		/// </summary>
		private float stride;
		public Transform Player { get; }
		/// <summary>
		/// The colour and glow arrays and the per-index arrays below are indexed by station: 0 is
		/// the generator, 1 the coolant, 2 the hydroponics. The same index selects the part kind in
		/// AddPart and the bit in Tick's repaired mask.
		/// </summary>
		private readonly Material[] colors = new Material[3];
		private readonly Material[] glows = new Material[3];
		private readonly Transform[] stationLamps = new Transform[3];
		private readonly MeshRenderer[] stationLampRenderers = new MeshRenderer[3];
		private readonly Transform[] supplyItems = new Transform[3];
		private readonly Transform[] carriedItems = new Transform[3];

		/// <summary>
		/// Step order matters here. All materials, including the colors and glows arrays, are
		/// filled before any Add method reads them. Player is created before AddPlayer, which
		/// parents the rig under it.
		/// </summary>
		private DomeWorld(Transform parent, DomeEnvironment environment)
		{
			this.environment = environment;
			root = Group(parent, "Shift equipment and crew", Vector3.zero);
			hull = Surface("#10262E", 0f, 0.13f); trim = Surface("#2A5356", 0.18f, 0.28f); metal = Surface("#6C9694", 0.32f, 0.35f);
			cream = Surface("#DAD6AC", 0.12f, 0.25f); bolts = Surface("#8C9F89", 0.35f, 0.34f); earth = Surface("#243625", 0f, 0.13f);
			leaf = Surface("#3C7B4D", 0f, 0.36f); youngLeaf = Surface("#83A849", 0f, 0.42f);
			colors[0] = Surface("#DA6A36", 0.16f, 0.28f); colors[1] = Surface("#429BB0", 0.22f, 0.35f); colors[2] = Surface("#80AA49", 0.06f, 0.3f);
			glows[0] = Surface("#FCA363", 0f, 0.13f, 0.35f); glows[1] = Surface("#95DFEB", 0f, 0.13f, 0.35f); glows[2] = Surface("#CEF176", 0f, 0.13f, 0.33f);
			warmLamp = Surface("#F6CE87", 0f, 0.13f, 0.28f); litLamp = Surface("#A4FFB9", 0f, 0.13f, 0.48f); redLamp = Surface("#C4503B", 0f, 0.13f, 0.13f);
			AddLighting(); AddGenerator(); AddCoolant(); AddHydroponics();
			for (int i = 0; i < supplyItems.Length; i++) AddSupply(i);
			AddExit(); Player = Group(root, "Player", Vector3.zero);
			// Scales the player by the environment footprint only on x and z. For example, if
			// environment.Width were 172, the x scale would be 86/172 = 0.5. Height is never
			// scaled.
			Player.localScale = new Vector3(86f / environment.Width, 1f, 64f / environment.Depth); AddPlayer();
		}
		public static DomeWorld Create(Transform parent, DomeEnvironment environment) => new DomeWorld(parent, environment);
		/// <summary>
		/// Lifts the 2D site (x, z) onto the environment's surface height. This keeps every unit
		/// sitting on the ground rather than at y = 0.
		/// </summary>
		private Vector3 AtSite(int index) { Vector2 site = DomeEnvironment.Site(index); return new Vector3(site.x, environment.SurfaceY(site), site.y); }

		/// <summary>
		/// Toggles which avatar is active. Both stay built, so switching never rebuilds geometry,
		/// and the carried parts stay visible because they hang off body, not off either avatar.
		/// </summary>
		public void SetCharacter(PlayableCharacter character) { bool isDoyle = character == PlayableCharacter.Doyle; bud.gameObject.SetActive(!isDoyle); doyle.gameObject.SetActive(isDoyle); }

		/// <summary>
		/// Runs once per frame. Carried is a station index, and any value outside 0 to 2 shows no
		/// held part. Bit i of repairedMask marks station i as fixed. Elapsed drives all the
		/// time-based animation.
		/// </summary>
		public void Tick(Vector2 motion, int carried, int repairedMask, float elapsed)
		{
			// Inputs with a length of 0.1 or less count as standing still, so small stick drift
			// does not start the walk cycle.
			if (motion.sqrMagnitude > 0.01f)
			{
				// Atan2(x, y) measures the angle from +z. Motion (0, 1) gives 0°, and (1, 0) gives
				// 90°.
				float heading = Mathf.Atan2(motion.x, motion.y) * Mathf.Rad2Deg;
				// Turns at most 940° per second toward the heading, so a reversal of 180° takes
				// about 0.19 s rather than snapping.
				body.localRotation = Quaternion.RotateTowards(body.localRotation, Quaternion.Euler(0f, heading, 0f), 940f * Time.deltaTime);
				// The phase advances 12 radians per second. Abs(sin) bobs the body twice per
				// cycle, up to 0.076, while the feet swing ±0.14 in opposite directions.
				stride += Time.deltaTime * 12f; float step = Mathf.Sin(stride);
				body.localPosition = new Vector3(0f, Mathf.Abs(step) * 0.076f, 0f);
				leftFoot.localPosition = new Vector3(-0.18f, 0.16f, step * 0.14f); rightFoot.localPosition = new Vector3(0.18f, 0.16f, -step * 0.14f);
			}
			else
			{
				// Resetting stride makes the next walk start from a neutral pose.
				stride = 0f;
				// Only at elapsed exactly 0, which is the very first frame, the body faces 180°
				// toward -z. After that, an idle player keeps its last heading.
				if (elapsed == 0f) body.localRotation = Quaternion.Euler(0f, 180f, 0f);
				body.localPosition = Vector3.zero; leftFoot.localPosition = new Vector3(-0.18f, 0.16f, 0f); rightFoot.localPosition = new Vector3(0.18f, 0.16f, 0f);
			}
			for (int i = 0; i < stationLamps.Length; i++)
			{
				bool repaired = (repairedMask & (1 << i)) != 0;
				// A plinth shows its part only while the station is unrepaired and that part is
				// not in hand. Once repaired, neither copy is shown.
				bool waiting = !repaired && carried != i;
				// SetActive is called only when the state actually changes, so unchanged objects
				// get no call every frame.
				if (supplyItems[i].gameObject.activeSelf != waiting) supplyItems[i].gameObject.SetActive(waiting);
				if (carriedItems[i].gameObject.activeSelf != (carried == i)) carriedItems[i].gameObject.SetActive(carried == i);
				// Bobs between 0.545 and 0.695 and spins 44° per second. Adding i to the phase
				// keeps the three plinths out of step.
				supplyItems[i].localPosition = new Vector3(0f, 0.62f + 0.075f * Mathf.Sin(elapsed * 3f + i), 0f);
				supplyItems[i].localRotation = Quaternion.Euler(0f, elapsed * 44f, 0f);
				// Unrepaired lamps pulse in scale between 0.72 and 1.0 in their station glow.
				// Repaired ones hold at 1 and switch to the shared lit material.
				stationLamps[i].localScale = Vector3.one * (repaired ? 1f : 0.86f + 0.14f * Mathf.Sin(elapsed * 5f + i));
				stationLampRenderers[i].sharedMaterial = repaired ? litLamp : glows[i];
			}
			// Bit 0, the generator, speeds the fan rotor from 24° to 300° per second. The angle
			// comes from elapsed, so it is continuous but jumps when the speed changes.
			fan.localRotation = Quaternion.Euler(0f, 0f, -elapsed * ((repairedMask & 1) != 0 ? 300f : 24f));
			// Bit 1, the coolant, swings the pressure needle from 48° to -36°.
			coolantDial.localRotation = Quaternion.Euler(0f, 0f, (repairedMask & 2) != 0 ? -36f : 48f);
			bool open = repairedMask == 7;
			// The airlock opens only when the mask is exactly 7, meaning all three bits and no
			// others. The shutter group then rises to 1.44 and flattens to 8% height.
			hatch.localPosition = new Vector3(0f, open ? 1.44f : 0.02f, 0f); hatch.localScale = new Vector3(1f, open ? 0.08f : 1f, 1f);
			exitLamp.sharedMaterial = open ? litLamp : redLamp;
		}

		private void AddLighting()
		{
			// Trilight ambient uses separate sky, equator and ground colours. These are set
			// globally on RenderSettings, not per object.
			RenderSettings.ambientMode = UnityEngine.Rendering.AmbientMode.Trilight;
			RenderSettings.ambientSkyColor = Tone("#C6DACF"); RenderSettings.ambientEquatorColor = Tone("#748A83"); RenderSettings.ambientGroundColor = Tone("#546960");
			GameObject sun = new GameObject("Late shift sunlight"); sun.transform.SetParent(root, false); sun.transform.rotation = Quaternion.Euler(47f, -34f, 0f);
			Light light = sun.AddComponent<Light>(); light.type = LightType.Directional; light.color = Tone("#FFE0A8"); light.intensity = 1.05f; light.shadows = LightShadows.Soft; light.shadowStrength = 0.7f;
			// Registers this directional light as the scene sun used by the render settings.
			RenderSettings.sun = light;
		}

		private void AddGenerator()
		{
			Transform unit = Group(root, "Generator", AtSite(0)); StationPad(unit, 0);
			Box(unit, "Generator chassis", new Vector3(0f, 0.70f, 0.48f), new Vector3(2.32f, 1.08f, 1.26f), hull);
			Box(unit, "Generator enamel", new Vector3(0f, 1.22f, 0.48f), new Vector3(2.24f, 0.25f, 1.20f), colors[0]);
			Box(unit, "Front service panel", new Vector3(0f, 0.76f, -0.18f), new Vector3(2.05f, 0.79f, 0.11f), trim);
			Box(unit, "Identification stripe", new Vector3(0f, 1.10f, -0.27f), new Vector3(1.9f, 0.085f, 0.03f), cream);
			Cylinder(unit, "Fan shroud", new Vector3(0.47f, 0.72f, -0.26f), new Vector3(0.66f, 0.13f, 0.66f), metal).localRotation = Quaternion.Euler(90f, 0f, 0f);
			Cylinder(unit, "Fan cavity", new Vector3(0.47f, 0.72f, -0.34f), new Vector3(0.54f, 0.075f, 0.54f), hull).localRotation = Quaternion.Euler(90f, 0f, 0f);
			// Empty pivot placed at the fan centre, so rotating it about z in Tick spins the
			// blades and the hub together.
			fan = Group(unit, "Fan rotor", new Vector3(0.47f, 0.72f, -0.387f));
			// Five spokes at 72° steps complete one full turn. Each blade is offset 0.13 up its
			// spoke, so it sits away from the hub.
			for (int angle = 0; angle < 5; angle++)
			{
				Transform spoke = Group(fan, "Rotor spoke", Vector3.zero); spoke.localRotation = Quaternion.Euler(0f, 0f, angle * 72f);
				Box(spoke, "Fan blade", new Vector3(0f, 0.13f, 0f), new Vector3(0.079f, 0.20f, 0.027f), cream);
			}
			Sphere(fan, "Rotor hub", Vector3.zero, new Vector3(0.12f, 0.12f, 0.035f), colors[0]);
			// Four vent slats stacked at a 0.115 pitch, from 0.50 to 0.845.
			for (int vent = 0; vent < 4; vent++) Box(unit, "Heat vent", new Vector3(-0.53f, 0.50f + vent * 0.115f, -0.247f), new Vector3(0.7f, 0.042f, 0.03f), hull);
			Cylinder(unit, "Exhaust", new Vector3(-0.72f, 1.46f, 0.79f), new Vector3(0.24f, 0.58f, 0.24f), metal); Cylinder(unit, "Exhaust cap", new Vector3(-0.72f, 1.76f, 0.79f), new Vector3(0.36f, 0.1f, 0.36f), hull);
			// Four points make three pipe runs: out along x, down to 0.19, then out again.
			Pipe(unit, colors[0], 0.095f, new Vector3(1.14f, 0.80f, 0.50f), new Vector3(1.72f, 0.80f, 0.50f), new Vector3(1.72f, 0.19f, 0.50f), new Vector3(2.21f, 0.19f, 0.50f));
			AddBeacon(unit, 0, new Vector3(0.75f, 1.36f, 0.60f));
		}

		private void AddCoolant()
		{
			Transform unit = Group(root, "Coolant", AtSite(1)); StationPad(unit, 1);
			Cylinder(unit, "Reservoir base", new Vector3(0f, 0.22f, 0.53f), new Vector3(2.17f, 0.28f, 1.62f), hull);
			// Runs only for side -1 and 1, giving two tanks at x = ±0.46 that share the controller
			// between them.
			for (int side = -1; side <= 1; side += 2)
			{
				float x = side * 0.46f;
				Cylinder(unit, "Coolant tank", new Vector3(x, 0.90f, 0.53f), new Vector3(0.78f, 1.24f, 0.88f), colors[1]);
				Sphere(unit, "Tank dome", new Vector3(x, 1.53f, 0.53f), new Vector3(0.78f, 0.52f, 0.88f), metal);
				Cylinder(unit, "Tank strap", new Vector3(x, 1.15f, 0.53f), new Vector3(0.84f, 0.13f, 0.94f), cream);
				Cylinder(unit, "Tank boot", new Vector3(x, 0.42f, 0.53f), new Vector3(0.87f, 0.15f, 0.97f), trim);
			}
			Box(unit, "Pressure controller", new Vector3(0f, 0.77f, -0.07f), new Vector3(0.78f, 0.65f, 0.44f), trim);
			Cylinder(unit, "Pressure dial rim", new Vector3(0f, 0.83f, -0.312f), new Vector3(0.5f, 0.08f, 0.5f), hull).localRotation = Quaternion.Euler(90f, 0f, 0f);
			Cylinder(unit, "Pressure dial face", new Vector3(0f, 0.83f, -0.359f), new Vector3(0.42f, 0.028f, 0.42f), cream).localRotation = Quaternion.Euler(90f, 0f, 0f);
			// Needle pivot at the dial centre. The needle box is offset 0.07 up, so z rotation in
			// Tick swings it around the pivot.
			coolantDial = Group(unit, "Pressure dial needle", new Vector3(0f, 0.83f, -0.38f));
			Box(coolantDial, "Needle", new Vector3(0f, 0.07f, 0f), new Vector3(0.025f, 0.16f, 0.02f), colors[0]); Sphere(coolantDial, "Pivot", Vector3.zero, new Vector3(0.063f, 0.063f, 0.028f), hull);
			Pipe(unit, metal, 0.105f, new Vector3(-0.93f, 0.44f, 0.58f), new Vector3(-1.69f, 0.44f, 0.58f), new Vector3(-1.69f, 0.18f, 0.58f), new Vector3(-2.08f, 0.18f, 0.58f));
			AddBeacon(unit, 1, new Vector3(0f, 1.42f, 0.53f));
		}

		private void AddHydroponics()
		{
			Transform unit = Group(root, "Hydroponics", AtSite(2)); StationPad(unit, 2);
			Planter(unit, new Vector3(0f, 0f, 0.62f), 2.62f, 1.26f, 6);
			Box(unit, "Irrigation control", new Vector3(0f, 0.48f, -0.16f), new Vector3(0.9f, 0.44f, 0.32f), hull);
			Box(unit, "Irrigation display", new Vector3(0f, 0.55f, -0.333f), new Vector3(0.6f, 0.18f, 0.032f), glows[2]);
			Box(unit, "Display detail", new Vector3(-0.095f, 0.55f, -0.352f), new Vector3(0.29f, 0.032f, 0.012f), hull);
			AddBeacon(unit, 2, new Vector3(0f, 0.87f, 0.02f));
		}

		/// <summary>
		/// Lays plants in a zig-zag along whichever side is longer. Spread runs evenly across the
		/// bed, and side alternates the plants ±0.17 of the short side. For example, with width
		/// 2.62, depth 1.26 and six plants, plant 0 has spread 0.5/6 - 0.5 ≈ -0.417. That gives x ≈
		/// -0.417 × 2.37 ≈ -0.99 and z = 0.17 × 1.26 ≈ 0.21.
		/// </summary>
		private void Planter(Transform parent, Vector3 at, float width, float depth, int plants)
		{
			Transform bed = Group(parent, "Grow bed", at);
			Box(bed, "Bed base", new Vector3(0f, 0.17f, 0f), new Vector3(width, 0.24f, depth), hull);
			Box(bed, "Bed sides", new Vector3(0f, 0.46f, 0f), new Vector3(width, 0.48f, depth), trim);
			Box(bed, "Bed lip", new Vector3(0f, 0.68f, 0f), new Vector3(width + 0.08f, 0.1f, depth + 0.08f), metal);
			Box(bed, "Growing medium", new Vector3(0f, 0.73f, 0f), new Vector3(width - 0.14f, 0.042f, depth - 0.14f), earth);
				for (int plant = 0; plant < plants; plant++)
				{
					bool longSide = width > depth; float spread = (plant + 0.5f) / plants - 0.5f; float side = (plant % 2 == 0 ? 1f : -1f) * 0.17f;
					Vector3 position = longSide ? new Vector3(spread * (width - 0.25f), 0.72f, side * depth) : new Vector3(side * width, 0.72f, spread * (depth - 0.25f));
					// Each plant turns 57° more than the last, and sizes cycle 0.85, 0.96, 1.07 so
					// neighbours differ.
					Plant(bed, position, plant * 57f, 0.85f + (plant % 3) * 0.11f);
				}
			}

		private void Plant(Transform parent, Vector3 at, float spin, float size)
		{
			Transform plant = Group(parent, "Seedling", at); plant.localScale = Vector3.one * size; plant.localRotation = Quaternion.Euler(0f, spin, 0f);
			Cylinder(plant, "Stem", new Vector3(0f, 0.21f, 0f), new Vector3(0.044f, 0.42f, 0.044f), youngLeaf);
			// Four leaf nodes climb 0.043 apart and turn 104° each, spiralling leaves around the
			// stem. The material alternates between the two leaf tones.
			for (int node = 0; node < 4; node++)
			{
				Transform rotated = Group(plant, "Leaf node", new Vector3(0f, 0.19f + node * 0.043f, 0f)); rotated.localRotation = Quaternion.Euler(0f, node * 104f, 0f);
				Sphere(rotated, "Waxy leaf", new Vector3(0.145f, 0.08f, 0f), new Vector3(0.36f, 0.09f, 0.17f), node % 2 == 0 ? leaf : youngLeaf).localRotation = Quaternion.Euler(0f, 0f, 28f);
			}
			Sphere(plant, "New growth", new Vector3(0f, 0.44f, 0f), new Vector3(0.13f, 0.21f, 0.15f), youngLeaf);
		}

		private void AddSupply(int index)
		{
			// Plinths use sites 3 to 5, after the three station sites. The name shows a 1-based
			// number.
			Transform plinth = Group(root, "Parts plinth " + (index + 1).ToString(), AtSite(index + 3));
			Cylinder(plinth, "Supply floor ring", new Vector3(0f, 0.013f, 0f), new Vector3(1.49f, 0.022f, 1.49f), colors[index]);
			Cylinder(plinth, "Supply floor inset", new Vector3(0f, 0.028f, 0f), new Vector3(1.35f, 0.018f, 1.35f), hull);
			Cylinder(plinth, "Plinth", new Vector3(0f, 0.21f, 0f), new Vector3(0.83f, 0.35f, 0.83f), trim); Cylinder(plinth, "Plinth edge", new Vector3(0f, 0.41f, 0f), new Vector3(0.87f, 0.095f, 0.87f), colors[index]); Cylinder(plinth, "Plinth bed", new Vector3(0f, 0.46f, 0f), new Vector3(0.68f, 0.045f, 0.68f), hull);
			Box(plinth, "Plinth status bar", new Vector3(0f, 0.27f, -0.406f), new Vector3(0.25f, 0.062f, 0.036f), glows[index]);
			// The floating part is stored so Tick can hide it and bob it. The same AddPart builds
			// the held copy in AddPlayer, so both look alike.
			supplyItems[index] = Group(plinth, "Available spare part", new Vector3(0f, 0.63f, 0f)); AddPart(supplyItems[index], index);
		}

		/// <summary>
		/// Index 0 builds a fuse and 1 a filter cartridge. Any other value falls through to the
		/// seed pack.
		/// </summary>
		private void AddPart(Transform part, int index)
		{
			if (index == 0)
			{
				Box(part, "Fuse body", new Vector3(0f, 0.16f, 0f), new Vector3(0.34f, 0.32f, 0.26f), colors[0]);
				Box(part, "Fuse window", new Vector3(0f, 0.17f, -0.138f), new Vector3(0.17f, 0.14f, 0.03f), glows[0]);
				for (int side = -1; side <= 1; side += 2) Box(part, "Contact", new Vector3(side * 0.113f, 0.38f, 0f), new Vector3(0.072f, 0.16f, 0.13f), cream);
			}
			else if (index == 1)
			{
				Cylinder(part, "Filter cartridge", new Vector3(0f, 0.19f, 0f), new Vector3(0.34f, 0.34f, 0.34f), colors[1]); Cylinder(part, "Filter end", new Vector3(0f, 0.34f, 0f), new Vector3(0.39f, 0.08f, 0.39f), cream);
				Cylinder(part, "Filter end", new Vector3(0f, 0.044f, 0f), new Vector3(0.39f, 0.08f, 0.39f), cream); Cylinder(part, "Filter seal", new Vector3(0f, 0.385f, 0f), new Vector3(0.19f, 0.035f, 0.19f), glows[1]);
			}
			else
			{
				Box(part, "Seed pack", new Vector3(0f, 0.2f, 0f), new Vector3(0.34f, 0.4f, 0.19f), colors[2]);
				Box(part, "Seed label", new Vector3(0f, 0.23f, -0.1f), new Vector3(0.22f, 0.21f, 0.022f), cream);
				Sphere(part, "Seed icon", new Vector3(0f, 0.23f, -0.118f), new Vector3(0.095f, 0.14f, 0.021f), leaf);
			}
		}

		private void AddExit()
		{
			Transform exit = Group(root, "Airlock", AtSite(6));
			Box(exit, "Airlock floor", new Vector3(0f, 0.034f, 0f), new Vector3(3.37f, 0.067f, 1.52f), hull);
			PaintCrossing(exit, new Vector3(0f, 0.071f, -0.38f));
			for (int side = -1; side <= 1; side += 2)
			{
				Box(exit, "Airlock jamb", new Vector3(side * 1.42f, 0.79f, 0f), new Vector3(0.43f, 1.55f, 0.50f), metal);
				Box(exit, "Jamb stripe", new Vector3(side * 1.42f, 0.65f, -0.28f), new Vector3(0.17f, 0.81f, 0.07f), cream);
			}
			Box(exit, "Airlock lintel", new Vector3(0f, 1.63f, 0f), new Vector3(3.26f, 0.37f, 0.46f), trim);
			Box(exit, "Clearance panel", new Vector3(0f, 1.66f, -0.258f), new Vector3(0.98f, 0.24f, 0.073f), hull);
			// The renderer is kept so Tick can swap the lamp between the red and lit materials.
			exitLamp = Box(exit, "Airlock light", new Vector3(0f, 1.66f, -0.306f), new Vector3(0.7f, 0.083f, 0.03f), redLamp).GetComponent<MeshRenderer>();
			// All slats hang off one group at the origin, so Tick can raise and flatten the whole
			// shutter with a single transform.
			hatch = Group(exit, "Airlock shutter", Vector3.zero);
			// Six slats at a 0.228 pitch cover from 0.12 to 1.26, alternating metal and trim.
			for (int slat = 0; slat < 6; slat++)
				Box(hatch, "Shutter slat", new Vector3(0f, 0.12f + slat * 0.228f, 0.08f), new Vector3(2.39f, 0.205f, 0.1f), slat % 2 == 0 ? metal : trim);
			Box(hatch, "Shutter handle", new Vector3(0f, 0.38f, -0.01f), new Vector3(0.55f, 0.085f, 0.15f), cream);
		}

		private void AddPlayer()
		{
			// The feet hang off body, so they follow its turn and bob. Tick then overrides their
			// local positions.
			body = Group(Player, "Movement rig", Vector3.zero); leftFoot = Group(body, "Left boot", new Vector3(-0.18f, 0.16f, 0f)); rightFoot = Group(body, "Right boot", new Vector3(0.18f, 0.16f, 0f));
			foreach (Transform foot in new[] { leftFoot, rightFoot }) { Box(foot, "Sneaker", new Vector3(0f, -0.043f, 0.05f), new Vector3(0.23f, 0.18f, 0.37f), hull); Box(foot, "Sneaker sole", new Vector3(0f, -0.126f, 0.05f), new Vector3(0.24f, 0.047f, 0.38f), cream); }
			Material dark = Surface("#453336");
			// One dark material is shared by both avatars' eyes and smiles.
			bud = Group(body, "Bud", Vector3.zero); AddBud(bud, dark); doyle = Group(body, "Doyle", Vector3.zero); AddDoyle(doyle, dark);
			// Bud is shown by default. This must come after both avatars exist, because
			// SetCharacter touches both.
			SetCharacter(PlayableCharacter.Bud);
			// Three held copies at 80% scale sit at the same hand point, all hidden. Tick shows at
			// most the one matching the carried index.
			for (int i = 0; i < carriedItems.Length; i++) { carriedItems[i] = Group(body, "Held spare part", new Vector3(0.36f, 0.46f, 0.31f)); carriedItems[i].localScale = Vector3.one * 0.8f; AddPart(carriedItems[i], i); carriedItems[i].gameObject.SetActive(false); }
		}

		private void AddBud(Transform avatar, Material faceDetail)
		{
			Material skin = Surface("#C3855D", 0f, 0.24f), hair = Surface("#48302C", 0f, 0.28f), chestnutHair = Surface("#694539", 0f, 0.28f), redShirt = Surface("#C85B54");
			Material flannel = Surface("#C27642"), maroon = Surface("#743E39"), jeans = Surface("#3E5569");
			Vector3 head = new Vector3(0f, 1.17f, 0.026f);
			Capsule(avatar, "Loose jeans", new Vector3(0f, 0.42f, 0f), new Vector3(0.48f, 0.54f, 0.35f), jeans);
			Sphere(avatar, "Flannel overshirt", new Vector3(0f, 0.73f, 0f), new Vector3(0.57f, 0.62f, 0.43f), flannel);
			Box(avatar, "Undershirt", new Vector3(0f, 0.77f, 0.202f), new Vector3(0.16f, 0.40f, 0.04f), cream);
			Box(avatar, "Back yoke", new Vector3(0f, 0.79f, -0.195f), new Vector3(0.41f, 0.10f, 0.046f), maroon);
			for (int side = -1; side <= 1; side += 2)
			{
				Sphere(avatar, "Flannel sleeve", new Vector3(side * 0.315f, 0.69f, 0.025f), new Vector3(0.195f, 0.38f, 0.24f), flannel);
				Box(avatar, "Sleeve cuff", new Vector3(side * 0.339f, 0.55f, 0.031f), new Vector3(0.16f, 0.103f, 0.18f), maroon);
				Sphere(avatar, "Hand", new Vector3(side * 0.34f, 0.486f, 0.071f), new Vector3(0.139f, 0.153f, 0.155f), skin);
				Box(avatar, "Flannel stripe", new Vector3(side * 0.158f, 0.744f, 0.188f), new Vector3(0.043f, 0.405f, 0.048f), maroon).localRotation = Quaternion.Euler(0f, side * 24f, 0f);
			}
			AddFace(avatar, head, new Vector3(0.475f, 0.492f, 0.46f), skin, faceDetail);
			// A huge, round, compressed curly crown and a visibly long rear mass.
			Sphere(avatar, "Curly crown", head + new Vector3(0f, 0.18f, -0.061f), new Vector3(0.515f, 0.365f, 0.434f), hair);
			Sphere(avatar, "Long hair", head + new Vector3(0f, -0.046f, -0.144f), new Vector3(0.534f, 0.617f, 0.331f), hair);
			// Seven curls step by π/6 from angle 0 to π. The negative sine puts them on an arc
			// from the right side, around the back, to the left. Odd ones sit 0.037 higher, and
			// curls 0, 3 and 6 use the chestnut tone.
			for (int i = 0; i < 7; i++)
			{
				float angle = i * Mathf.PI / 6f; Vector3 at = head + new Vector3(Mathf.Cos(angle) * 0.208f, 0.150f + (i % 2) * 0.037f, -Mathf.Sin(angle) * 0.165f);
				Sphere(avatar, "Crown curl", at, new Vector3(0.182f, 0.218f, 0.196f), i % 3 == 0 ? chestnutHair : hair);
			}
			// Three curl rows per side step down 0.122 each. The middle row juts 0.033 further out
			// and uses the chestnut tone.
			for (int side = -1; side <= 1; side += 2)
				for (int row = 0; row < 3; row++) { Vector3 at = head + new Vector3(side * (0.247f + (row % 2) * 0.033f), 0.053f - row * 0.122f, -0.064f - row * 0.013f); Sphere(avatar, "Side curl", at, new Vector3(0.203f, 0.230f, 0.223f), row == 1 ? chestnutHair : hair); }
			Sphere(avatar, "Bandana", head + new Vector3(0f, 0.091f, 0.015f), new Vector3(0.508f, 0.126f, 0.471f), redShirt);
			Sphere(avatar, "Bandana knot", head + new Vector3(-0.234f, 0.072f, -0.086f), new Vector3(0.144f, 0.139f, 0.136f), redShirt);
		}

		private void AddDoyle(Transform avatar, Material faceDetail)
		{
			Material skin = Surface("#DEAA7F", 0f, 0.24f), beige = Surface("#BA853E"), blond = Surface("#EEC773");
			Material blue = Surface("#488EB9"), aqua = Surface("#84CED6"), shorts = Surface("#263E5F");
			Vector3 head = new Vector3(0f, 1.220f, 0.032f);
			Capsule(avatar, "Athletic shorts", new Vector3(0f, 0.425f, 0f), new Vector3(0.52f, 0.48f, 0.37f), shorts);
			Sphere(avatar, "Oversized jersey", new Vector3(0f, 0.757f, 0f), new Vector3(0.642f, 0.647f, 0.465f), blue);
			Sphere(avatar, "Contrast collar", new Vector3(0f, 1.012f, 0.07f), new Vector3(0.324f, 0.122f, 0.305f), aqua);
			Box(avatar, "Chest stripe", new Vector3(0f, 0.772f, 0.219f), new Vector3(0.345f, 0.079f, 0.041f), aqua);
			Box(avatar, "Back stripe", new Vector3(0f, 0.772f, -0.219f), new Vector3(0.345f, 0.079f, 0.041f), aqua);
			for (int side = -1; side <= 1; side += 2) { Sphere(avatar, "Short sleeve", new Vector3(side * 0.319f, 0.809f, 0.018f), new Vector3(0.25f, 0.33f, 0.26f), aqua); Sphere(avatar, "Forearm", new Vector3(side * 0.367f, 0.585f, 0.074f), new Vector3(0.151f, 0.295f, 0.158f), skin); }
			AddFace(avatar, head, new Vector3(0.481f, 0.506f, 0.458f), skin, faceDetail);
			// A smaller vertical-volume top with a loose brushed-up fringe.
			Sphere(avatar, "Short blond hair", head + new Vector3(0f, 0.155f, -0.057f), new Vector3(0.494f, 0.367f, 0.409f), beige);
			// Four fringe tufts run left to right from x = -0.153 in 0.087 steps, each 0.018
			// higher. Only the first uses the darker tone.
			for (int i = 0; i < 4; i++) { Vector3 at = head + new Vector3(-0.153f + 0.087f * i, 0.245f + 0.018f * i, 0.037f); Sphere(avatar, "Brushed-up fringe", at, new Vector3(0.144f, 0.229f, 0.261f), i == 0 ? beige : blond).localRotation = Quaternion.Euler(-21f, 0f, -18f); }
		}

		/// <summary>
		/// Builds the face from spheres placed relative to the head centre. This lets both avatars
		/// share the layout with different head positions and sizes.
		/// </summary>
		private void AddFace(Transform avatar, Vector3 at, Vector3 size, Material skin, Material detail)
		{
			Sphere(avatar, "Face", at, size, skin);
			for (int side = -1; side <= 1; side += 2) { Sphere(avatar, "Ear", at + new Vector3(side * 0.228f, -0.013f, 0.013f), new Vector3(0.100f, 0.147f, 0.106f), skin); Sphere(avatar, "Eye", at + new Vector3(side * 0.096f, 0.018f, 0.209f), new Vector3(0.043f, 0.049f, 0.031f), detail); }
			Sphere(avatar, "Nose", at + new Vector3(0f, -0.023f, 0.224f), new Vector3(0.075f, 0.073f, 0.067f), skin);
			Sphere(avatar, "Smile", at + new Vector3(0.018f, -0.102f, 0.207f), new Vector3(0.138f, 0.035f, 0.028f), detail);
		}

		private void AddBeacon(Transform unit, int index, Vector3 at)
		{
			Cylinder(unit, "Beacon mount", at + Vector3.up * 0.049f, new Vector3(0.37f, 0.105f, 0.37f), hull);
			// Fills the station slot that Tick reads. Every index 0 to 2 must be set here before
			// the first Tick.
			Transform beacon = Group(unit, "Status beacon", at + Vector3.up * 0.174f); stationLamps[index] = beacon;
			stationLampRenderers[index] = Sphere(beacon, "Indicator", Vector3.zero, new Vector3(0.25f, 0.23f, 0.25f), glows[index]).GetComponent<MeshRenderer>();
		}

		private void StationPad(Transform parent, int index)
		{
			Box(parent, "Station foundation", new Vector3(0f, 0.06f, 0.46f), new Vector3(2.96f, 0.12f, 2.16f), hull);
			Box(parent, "Station cut-in", new Vector3(0f, 0.125f, 0.45f), new Vector3(2.79f, 0.026f, 2.01f), trim);
			Box(parent, "Color-coded approach", new Vector3(0f, 0.028f, -0.96f), new Vector3(2.62f, 0.052f, 0.54f), colors[index]);
			// Five hash marks spaced 0.41 apart, angled 29°, with shadow casting off because they
			// lie nearly flush with the floor.
			for (int i = -2; i <= 2; i++) Box(parent, "Caution hash", new Vector3(i * 0.41f, 0.061f, -0.956f), new Vector3(0.13f, 0.020f, 0.41f), hull, false).localRotation = Quaternion.Euler(0f, 29f, 0f);
		}

		private void PaintCrossing(Transform parent, Vector3 center)
		{
			// Five painted stripes 0.29 apart, angled 24°, with shadow casting off.
			for (int stripe = -2; stripe <= 2; stripe++) Box(parent, "Painted crossing", center + new Vector3(stripe * 0.29f, 0.018f, 0f), new Vector3(0.09f, 0.021f, 0.47f), cream, false).localRotation = Quaternion.Euler(0f, 24f, 0f);
		}

		/// <summary>
		/// SetParent with false keeps local values rather than world ones, so the position given is
		/// relative to the parent.
		/// </summary>
		private static Transform Group(Transform parent, string objectName, Vector3 at)
		{ Transform group = new GameObject(objectName).transform; group.SetParent(parent, false); group.localPosition = at; return group; }
		private static Transform Box(Transform parent, string objectName, Vector3 at, Vector3 size, Material material, bool shadows = true) => Solid(parent, objectName, PrimitiveType.Cube, at, size, material, shadows);
		private static Transform Sphere(Transform parent, string objectName, Vector3 at, Vector3 size, Material material) => Solid(parent, objectName, PrimitiveType.Sphere, at, size, material, true);
		/// <summary>
		/// Unity's cylinder primitive is 2 units tall at scale 1, so y is halved to make size.y the
		/// full height. Capsule does the same for the same reason.
		/// </summary>
		private static Transform Cylinder(Transform parent, string objectName, Vector3 at, Vector3 size, Material material) => Solid(parent, objectName, PrimitiveType.Cylinder, at, new Vector3(size.x, size.y / 2f, size.z), material, true);
		private static Transform Capsule(Transform parent, string objectName, Vector3 at, Vector3 size, Material material) => Solid(parent, objectName, PrimitiveType.Capsule, at, new Vector3(size.x, size.y / 2f, size.z), material, true);
		private static Transform Solid(Transform parent, string objectName, PrimitiveType shape, Vector3 at, Vector3 scale, Material material, bool shadows)
		{
			GameObject solid = GameObject.CreatePrimitive(shape); solid.name = objectName; solid.transform.SetParent(parent, false); solid.transform.localPosition = at; solid.transform.localScale = scale;
			// Destroy takes effect only after the current update, so the collider is disabled
			// first to keep it out of physics until then. The rendered geometry has no colliders.
			solid.GetComponent<Collider>().enabled = false; Object.Destroy(solid.GetComponent<Collider>());
			// The shadows flag only turns off casting. Every solid still receives shadows.
			MeshRenderer renderer = solid.GetComponent<MeshRenderer>(); renderer.sharedMaterial = material; if (!shadows) renderer.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off; return solid.transform;
		}
		/// <summary>
		/// Draws a cylinder between each pair of consecutive points and a joint sphere at every
		/// point after the first. Fewer than two points draws nothing. For example, a first run
		/// from x 1.14 to 1.72 is 0.58 long and centred at x 1.43.
		/// </summary>
		private static void Pipe(Transform parent, Material material, float radius, params Vector3[] points)
		{
			float diameter = radius * 2f;
			// FromToRotation aligns the cylinder's long y axis with the segment direction, and the
			// magnitude becomes its height through Cylinder's halving.
			for (int i = 1; i < points.Length; i++) { Vector3 direction = points[i] - points[i - 1]; Cylinder(parent, "Pipe", (points[i] + points[i - 1]) * 0.5f, new Vector3(diameter, direction.magnitude, diameter), material).localRotation = Quaternion.FromToRotation(Vector3.up, direction); Sphere(parent, "Pipe joint", points[i], Vector3.one * diameter, material); }
		}

		private static Color Tone(string hex) { ColorUtility.TryParseHtmlString(hex, out Color color); return color; }
		private Material Surface(string hex, float metallic = 0f, float smoothness = 0.13f, float emission = 0f)
		{
			// Uses the built-in Standard shader, whose smoothness property is named _Glossiness.
			// Each material is passed through environment.Own, and instancing is enabled.
			Color color = Tone(hex); Material material = environment.Own(new Material(Shader.Find("Standard"))); material.name = "Dome Shift " + hex; material.color = color; material.SetFloat("_Metallic", metallic); material.SetFloat("_Glossiness", smoothness); material.enableInstancing = true;
			// The Standard shader needs the _EMISSION keyword for its emission colour to show. The
			// glow strength scales the base colour, so 0.35 means 35% of it.
			if (emission > 0f) { material.EnableKeyword("_EMISSION"); material.SetColor("_EmissionColor", color * emission); } return material;
		}
	}
}
