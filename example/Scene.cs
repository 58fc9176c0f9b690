// Builds the scene that the game's scripts expect, as the editor's scene and prefabs would hold it:
// blank placeholder art (plain objects and materials), colliders where beams must hit, and the
// serialized fields set as the inspector would. The table is the world's y = 0 plane; the camera
// looks down on it from the player's side (-z).
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;
using Command = ARConsoleManager.ConsoleCommandType;

public static class Scene {
	/// <summary>Creates the scene; beforeAwake may change serialized fields before anything wakes.</summary>
	public static void Build(Action beforeAwake = null) {
		// Every object below is created between this call and EndLoad, and beforeAwake is called
		// last, just before EndLoad.
		Engine.BeginLoad();
		GameObject camera = new GameObject("Main Camera");
		camera.AddComponent<Camera>();
		camera.AddComponent<FlipCamera>();
		camera.AddComponent<AudioListener>();
		// The view vector to the look-at point is (0, -30, 30), so the camera looks down at 45
		// degrees toward +z along the x = -6 line.
		camera.transform.position = new Vector3(-6f, 30f, -36f);
		camera.transform.LookAt(new Vector3(-6f, 0f, -6f));
		// Shape parents the panel to the camera at its local origin, so the panel moves with the
		// camera.
		GameObject background = Shape("BackgroundPanel", camera.transform, Vector3.zero, Vector3.one, Color.white);

		List<ARManager.MarkerModelPair> markers = new List<ARManager.MarkerModelPair>();
		// Adds one console-button marker per ConsoleCommandType value, with the value stored in
		// its ARConsoleButton's commandType field and its name used as the pattern text; snap is
		// false, so these models do not snap to the origin plane.
		foreach (Command command in Enum.GetValues(typeof(Command)))
			markers.Add(Marker(command.ToString(), false, typeof(ARConsoleButton), "commandType", command));
		// Both the emitter entity and the base's LaserEmitter use this one prefab's LineRenderer
		// as lineRendererPrefab.
		GameObject line = Prefab(new GameObject("Laser"));
		// With useWorldSpace off, the line's points are read in the laser object's local space.
		Add<LineRenderer>(line, "useWorldSpace", false, "sharedMaterial", new Material(Shader.Find("Laser")));
		line.AddComponent<ParticleSystem>();
		// The mirror's 2-unit width puts its two frame colliders at x = -1.1 and x = 1.1, each 0.2
		// wide, so they touch its edges at x = ±1.0.
		markers.Add(Control("mirror", Entity("Mirror", typeof(MirrorEntity), new Vector3(2f, 1f, 0.1f), Color.cyan, frame: true)));
		GameObject prism = Entity("Prism", typeof(PrismEntity), new Vector3(1f, 1f, 1f), Color.white);
		// The prism's own MeshRenderer, added by Shape, and its own transform fill these fields.
		Set(prism.GetComponent<PrismEntity>(), "meshRenderer", prism.renderer, "center", prism.transform);
		markers.Add(Control("prism", prism));
		GameObject lens = Entity("Lens", typeof(LensEntity), new Vector3(1.5f, 1f, 0.2f), Color.white);
		// The lens mesh and frame are child shapes at half height: the frame is 1.5 by 1 by 0.2,
		// and the slightly smaller lens sits inside it.
		Set(lens.GetComponent<LensEntity>(), "targetColor", FlexibleColor.A, "rotationSpeedWhenActivated", 90f,
			"lensMesh", Shape("LensMesh", lens.transform, new Vector3(0f, 0.5f, 0f), new Vector3(1.4f, 0.9f, 0.1f), Color.white),
			"frameMesh", Shape("LensFrame", lens.transform, new Vector3(0f, 0.5f, 0f), new Vector3(1.5f, 1f, 0.2f), Color.gray));
		markers.Add(Control("lens", lens));
		markers.Add(Control("splitter", Entity("Splitter", typeof(SplitterEntity), new Vector3(2f, 1f, 0.1f), Color.gray)));
		GameObject emitter = Entity("Emitter", typeof(SingleLaserEmitterEntity), new Vector3(1f, 1f, 1f), Color.white);
		GameObject start = new GameObject("LaserStart");
		start.transform.parent = emitter.transform;
		// The entity's box collider spans z from -0.5 to 0.5, so the beam starts 0.1 in front of
		// its front face, at mid height.
		start.transform.localPosition = new Vector3(0f, 0.5f, 0.6f);
		Set(emitter.GetComponent<SingleLaserEmitterEntity>(), "laserStartPoint", start.transform);
		Set(emitter.GetComponent<LaserEmitter>(), "lineRendererPrefab", line.GetComponent<LineRenderer>());
		// This overwrites the UseLinkedReceiverBehaviour value that Entity set, so beams stop at
		// the emitter rather than going to its receiver.
		Set(emitter.GetComponent<Entity>(), "receiverBehaviour", global::Entity.ReceiverBehaviour.BlockLaser);
		markers.Add(Control("emitter", emitter));
		markers.Add(Control("wall", Entity("Wall", typeof(WallEntity), new Vector3(3f, 1f, 0.3f), Color.gray)));
		// The base marker gets ControlMarker and BaseEntityController with no field pairs, and its
		// model snaps to the origin plane like the control markers.
		markers.Add(Marker("base", true, typeof(ControlMarker), typeof(BaseEntityController)));

		GameObject manager = new GameObject("AR Manager");
		// The four indicator prefabs differ only in name and colour; the origin marker's pattern
		// is a TextAsset whose text is "origin".
		Add<ARManager>(manager, "backgroundPanel", background, "mainCamera", camera.GetComponent<Camera>(),
			"markerModelPairs", markers.ToArray(), "originMarkerPattern", new TextAsset("origin"),
			"markerObjectConfigDataPackage", new ARManager.MarkerObjectConfigDataPackage {
				legalMarkerIndictatorPrefab = Prefab(Shape("LegalIndicator", null, Vector3.zero, Vector3.one, Color.green)),
				illegalMarkerIndictatorPrefab = Prefab(Shape("IllegalIndicator", null, Vector3.zero, Vector3.one, Color.red)),
				requiredNotMovableIndicatorPrefab = Prefab(Shape("NotMovableIndicator", null, Vector3.zero, Vector3.one, Color.yellow)),
				correctIllegalPositionHelperPrefab = Prefab(Shape("CorrectPositionHelper", null, Vector3.zero, Vector3.one, Color.white))
			});
		Add<ARConsoleManager>(new GameObject("AR Console Manager"),
			"defaultButtonPrefab", Prefab(Shape("Button", null, Vector3.zero, Vector3.one, Color.blue)),
			"defaultHighlightButtonPrefab", Prefab(Shape("Highlight", null, Vector3.zero, Vector3.one, Color.yellow)));
		// The debug switches, ticked here as in the inspector, work only in a development build.
		Add<GameManager>(new GameObject("Game Manager"), "playfieldPrefab", PlayField(line), "timeToShowNextWaveIndicator", 2f,
			"debugSkipConsole", false, "debugGameOverDeactivated", false, "debugAllowNonConsoleMarkersInMenuState", false);
		GameObject sound = new GameObject("Sound Manager");
		sound.AddComponent<AudioSource>();
		// There are two appear clips because SoundManager picks a clip by health index, and the
		// waves use health indexes 0 and 1.
		Add<SoundManager>(sound, "monsterAppearsClips", new[] { new AudioClip("monster appears"), new AudioClip("big monster appears") },
			"monsterEatsWizardClip", new AudioClip("monster eats wizard"));
		GameObject music = new GameObject("Music Player");
		// The music source loops, so MusicPlayer only has to stop and play it again to restart
		// from the beginning.
		Add<AudioSource>(music, "clip", new AudioClip("background music"), "loop", true);
		music.AddComponent<MusicPlayer>();
		Spawner();
		// Field changes made here are on every object Build created, since all of them already
		// exist.
		if (beforeAwake != null) beforeAwake();
		Engine.EndLoad();
	}

	/// <summary>
	/// Builds the play field prefab: the base with its health-orb container, a floor, one wall and
	/// the two texts, all children of the field so they move and scale with it.
	/// </summary>
	static GameObject PlayField(GameObject line) {
		GameObject field = Prefab(new GameObject("PlayField"));
		GameObject wizard = new GameObject("Base");
		wizard.transform.parent = field.transform;
		// The orb prefab has no parent, because it is only a template handed to BaseEntity.
		GameObject orb = Prefab(Shape("HealthOrb", null, Vector3.zero, new Vector3(0.2f, 0.2f, 0.2f), Color.red));
		orb.AddComponent<HealthOrb>();
		GameObject orbs = new GameObject("HealthOrbs");
		orbs.transform.parent = wizard.transform;
		// The orb container sits one unit above the base's origin.
		orbs.transform.localPosition = new Vector3(0f, 1f, 0f);
		Add<LaserEmitter>(wizard, "lineRendererPrefab", line.GetComponent<LineRenderer>());
		Add<BaseEntity>(wizard, "wizardGameObject", Shape("Wizard", wizard.transform, new Vector3(0f, 0.5f, 0f), Vector3.one, Color.blue),
			"startHealth", 4, "healthOrbPrefab", orb.GetComponent<HealthOrb>(), "healthOrbContainer", orbs.transform,
			"healthOrbDistance", 1f, "healthOrbRotationSpeed", 1f, "healthOrbFloatDistance", 0.1f, "healthOrbFloatAngleMultiplier", 3f,
			"debugContinuousLaserUpdate", false);
		// The base ignores beams, so its own laser does not hit the base that sends it.
		Add<Entity>(wizard, "receiverBehaviour", global::Entity.ReceiverBehaviour.IgnoreLaser);
		wizard.AddComponent<ControllableEntity>();
		// The floor's 16 by 13 scale matches the field's half extents of (8, 6.5) given below.
		GameObject floor = Shape("Floor", field.transform, Vector3.zero, new Vector3(16f, 0.01f, 13f), Color.gray);
		// A unit box collider centred at zero is scaled by the floor's transform, so it covers the
		// whole floor.
		Set(floor.AddComponent<Floor>(), "floorCollider", Box(floor, Vector3.zero, Vector3.one));
		// The wall's x scale of 4 equals its length field, and its z of 5 lies inside the field's
		// half extent of 6.5.
		GameObject wall = Shape("Wall", field.transform, new Vector3(0f, 0.5f, 5f), new Vector3(4f, 1f, 0.5f), Color.gray);
		Add<WallEntity>(wall, "length", 4f);
		Add<Entity>(wall, "receiverBehaviour", global::Entity.ReceiverBehaviour.UseLinkedReceiverBehaviour, "linkedReceiverBehaviour", wall.GetComponent<WallEntity>());
		Box(wall, Vector3.zero, Vector3.one);
		// With three allowed control markers, RequestAcknowledgement grants the first three
		// requests and refuses the fourth until one is freed.
		Add<PlayField>(field, "baseEntity", wizard.GetComponent<BaseEntity>(), "size", new Vector2(8f, 6.5f), "allowedControlMarkers", 3,
			"gameStartsText", Text("GameStartsText", field, ""),
			"howToStartText", Text("HowToStartText", field, "Take the console away to start."));
		return field;
	}

	static void Spawner() {
		GameObject spawner = new GameObject("Enemy Spawner");
		GameObject enemy = Prefab(new GameObject("Enemy"));
		Add<EnemyEntity>(enemy, "totalFadeOutTime", 0.5f);
		// The enemy's Entity hands beams to its EnemyEntity, in the same way Entity links a
		// receiver for the controllable entities.
		Add<Entity>(enemy, "receiverBehaviour", global::Entity.ReceiverBehaviour.UseLinkedReceiverBehaviour, "linkedReceiverBehaviour", enemy.GetComponent<EnemyEntity>());
		// The sphere's centre is raised half a unit, level with the monster shapes placed at y =
		// 0.5.
		Set(enemy.AddComponent<SphereCollider>(), "center", new Vector3(0f, 0.5f, 0f));
		GameObject trail = Prefab(new GameObject("Trail"));
		trail.AddComponent<ParticleSystem>();
		GameObject fastTrail = Prefab(new GameObject("FastTrail"));
		Set(fastTrail.AddComponent<ParticleSystem>(), "startLifetime", 1f);
		// The two size prefabs, two trail prefabs and every level array each have two entries, and
		// the waves below use only indexes 0 and 1.
		Add<EnemyFactory>(spawner, "enemyBase", enemy.GetComponent<EnemyEntity>(),
			"enemySizePrefabs", new[] { Prefab(Shape("SmallMonster", null, new Vector3(0f, 0.5f, 0f), Vector3.one, Color.white)),
				Prefab(Shape("BigMonster", null, new Vector3(0f, 0.5f, 0f), new Vector3(1.5f, 1.5f, 1.5f), Color.white)) },
			"enemySpeedPrefabs", new[] { trail, fastTrail }, "healthLevels", new[] { 1f, 3f }, "speedLevels", new[] { 1f, 2f },
			"speedParticleSystemSizeLevels", new[] { 1f, 2f });
		spawner.AddComponent<EnemyWaveQueue>();
		// The three waves come after gaps of 5, 15 and 15 seconds and hold 3, 3 and 4 enemies, 10
		// in all.
		Add<EnemySpawnerPlanned>(spawner, "distance", 2f, "distanceOnLineDefault", new[] { 1.5f, 2f }, "swarmRadiusDefault", new[] { 1f, 1.5f },
			"timeGapToLastWaveMultiplier", 1f, "waves", new[] {
				Wave(5f, 3, EnemyWaveFormation.StraightLine, 0, 0, FlexibleColor.A),
				Wave(15f, 3, EnemyWaveFormation.Scattered, 0, 1, FlexibleColor.B, FlexibleColor.C),
				Wave(15f, 4, EnemyWaveFormation.Swarm, 1, 0, FlexibleColor.A, FlexibleColor.B) });
	}

	static EnemyWaveInfoPlanned Wave(float gap, int count, EnemyWaveFormation formation, int health, int speed, params FlexibleColor[] colors) {
		return new EnemyWaveInfoPlanned { TimeGapToLastWave = gap, NumberOfEntities = count, WaveFormation = formation,
			HealthIndex = health, SpeedIndex = speed, FlexibleColors = colors };
	}

	/// <summary>A marker whose pattern file holds its name, and its model prefab.</summary>
	static ARManager.MarkerModelPair Marker(string name, bool snap, params object[] components) {
		// A name followed by a Type, then optional field name and value pairs that apply to the
		// last component added; a field name before any Type would pass null to Set, which throws
		// there.
		GameObject model = Prefab(new GameObject(name + " marker"));
		Set(model.AddComponent<MarkerObject>(), "snapToOriginPlane", snap);
		Component last = null;
		// For example, Control's arguments add ControlMarker and then
		// DetachedControllableEntityController, and the ++i step reads the value after
		// controllableEntityPrefab and sets that field on the second component.
		for (int i = 0; i < components.Length; i++)
			if (components[i] is Type) last = model.AddComponent((Type)components[i]);
			else Set(last, (string)components[i], components[++i]);
		// The pattern asset holds the marker's name both as its text and as its object name.
		return new ARManager.MarkerModelPair { ModelPrefab = model.GetComponent<MarkerObject>(), MarkerPattern = new TextAsset(name) { name = name } };
	}

	static ARManager.MarkerModelPair Control(string name, GameObject entity) {
		// A snapped marker whose DetachedControllableEntityController gets the entity's
		// ControllableEntity as its prefab.
		return Marker(name, true, typeof(ControlMarker), typeof(DetachedControllableEntityController),
			"controllableEntityPrefab", entity.GetComponent<ControllableEntity>());
	}

	/// <summary>A controllable entity whose Entity hands beams to its receiver, on a collider at beam height.</summary>
	static GameObject Entity(string name, Type receiver, Vector3 size, Color color, bool frame = false) {
		// The shape has unit scale at the origin, so the box collider's centre and size below are
		// in world units while the entity stays unscaled.
		GameObject entity = Prefab(Shape(name, null, Vector3.zero, Vector3.one, color));
		entity.AddComponent<ControllableEntity>();
		Component linked = entity.AddComponent(receiver);
		Add<Entity>(entity, "receiverBehaviour", global::Entity.ReceiverBehaviour.UseLinkedReceiverBehaviour,
			"linkedReceiverBehaviour", linked as LaserReceiverMonoBehaviour);
		// A height of 1 centred at y = 0.5 makes the collider stand on the y = 0 table from 0 to
		// 1.
		Box(entity, new Vector3(0f, 0.5f, 0f), size);
		// The loop runs only when frame is true, once with side = -1 and once with side = 1,
		// putting one collider on each side.
		for (int side = -1; frame && side <= 1; side += 2) {
			GameObject part = new GameObject("ColliderFrame");
			part.transform.parent = entity.transform;
			Box(part, new Vector3(side * (size.x / 2f + 0.1f), 0.5f, 0f), new Vector3(0.2f, 1f, 0.3f));
		}
		return entity;
	}

	static GameObject Shape(string name, Transform parent, Vector3 localPosition, Vector3 scale, Color color) {
		GameObject shape = new GameObject(name);
		shape.transform.parent = parent;
		shape.transform.localPosition = localPosition;
		shape.transform.localScale = scale;
		// Each shape gets its own Diffuse material, so changing one shape's colour leaves the
		// others unchanged.
		Add<MeshRenderer>(shape, "sharedMaterial", new Material(Shader.Find("Diffuse")) { color = color });
		return shape;
	}

	static GameObject Text(string name, GameObject field, string text) {
		GameObject go = new GameObject(name);
		go.transform.parent = field.transform;
		// The text hangs two units above the field's origin.
		go.transform.localPosition = new Vector3(0f, 2f, 0f);
		Add<TextMesh>(go, "text", text);
		return go;
	}

	static BoxCollider Box(GameObject go, Vector3 center, Vector3 size) {
		BoxCollider box = go.AddComponent<BoxCollider>();
		box.center = center;
		box.size = size;
		return box;
	}

	/// <summary>
	/// Returns its argument, so the call can wrap an expression and be passed straight into a
	/// field.
	/// </summary>
	static GameObject Prefab(GameObject go) {
		Engine.MakePrefab(go);
		return go;
	}

	static T Add<T>(GameObject go, params object[] fields) where T : Component {
		T component = go.AddComponent<T>();
		Set(component, fields);
		return component;
	}

	/// <summary>Sets serialized fields, as the inspector does: name, value, name, value...</summary>
	public static void Set(object target, params object[] fields) {
		// Values are read in pairs, so an odd count runs past the end of the array.
		for (int i = 0; i < fields.Length; i += 2) {
			FieldInfo field = null;
			// The loop walks from the runtime type up through BaseType, because GetField on a
			// subclass does not return a private field declared by its base; a name that no class
			// declares makes type null, and the next GetField call throws.
			for (Type type = target.GetType(); field == null; type = type.BaseType)
				field = type.GetField((string)fields[i], BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
			// The value must be assignable to the field's type, or SetValue throws.
			field.SetValue(target, fields[i + 1]);
		}
	}
}
