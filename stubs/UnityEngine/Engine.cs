// Stand-in for the Unity engine's player loop, scene loading, Instantiate/Destroy and the devices
// in front of it (webcam table, input, web player), plus a text "screen". Not part of Unity's API:
// the example (the engine's part) and the tests drive the game through it.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;

namespace UnityEngine {
	public static class Engine {
		internal class Invocation {
			public readonly MonoBehaviour target;
			public readonly string method;
			public readonly float due;
			public Invocation(MonoBehaviour target, string method, float due) { this.target = target; this.method = method; this.due = due; }
		}

		internal static List<GameObject> objects = new List<GameObject>();
		internal static List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
		internal static List<Invocation> invokes = new List<Invocation>();
		static List<KeyValuePair<MonoBehaviour, IEnumerator>> coroutines = new List<KeyValuePair<MonoBehaviour, IEnumerator>>();
		static List<Object> doomed = new List<Object>();
		static bool loading;
		static Dictionary<string, Pose> table = new Dictionary<string, Pose>();
		internal static List<string> gui = new List<string>(), lastGui = new List<string>();
		static string pictureFlip = "no";

		struct Pose { public Vector3 position; public Quaternion rotation; }

		/// <summary>Where log lines, sounds and screens go.</summary>
		public static TextWriter Out = Console.Out;
		public static int FrameCount { get; private set; }
		/// <summary>Session settings: a webcam is plugged in; the game runs as a web player; the
		/// user's answer to the next webcam request; the game asked to quit.</summary>
		public static bool WebcamConnected = true, WebPlayer, UserGrantsWebcam = true, QuitRequested;

		public static void Reset(int seed = 0) {
			objects = new List<GameObject>();
			behaviours = new List<MonoBehaviour>();
			invokes = new List<Invocation>();
			coroutines.Clear();
			doomed.Clear();
			table.Clear();
			gui.Clear();
			lastGui.Clear();
			loading = false;
			FrameCount = 0;
			Random.seed = seed;
			WebcamConnected = UserGrantsWebcam = true;
			WebPlayer = QuitRequested = Debug.isDebugBuild = false;
			AudioListener.volume = 1f;
			Input.Clear();
			GUI.skin = null;
			Application.authorized = false;
		}

		/// <summary>Objects created until EndLoad are the scene: none wakes before all are there.</summary>
		public static void BeginLoad() { loading = true; }
		public static void EndLoad() {
			loading = false;
			foreach (GameObject go in objects.ToList()) Wake(go);
		}
		/// <summary>Keeps an object and its children out of the scene, as a prefab asset.</summary>
		public static void MakePrefab(GameObject go) { go.prefab = true; }

		#region Lifecycle
		internal static void Wake(GameObject go) {
			if (loading || !go.InScene || !go.activeInHierarchy) return;
			foreach (MonoBehaviour behaviour in go.components.OfType<MonoBehaviour>().ToList())
				if (!behaviour.awoken) {
					behaviour.awoken = true;
					Call(behaviour, "Awake");
				}
			foreach (Transform child in go.transform) Wake(child.gameObject);
		}

		static Dictionary<string, MethodInfo> methods = new Dictionary<string, MethodInfo>();
		static MethodInfo FindMethod(Type type, string name) {
			string key = type.FullName + "." + name;
			MethodInfo found;
			if (!methods.TryGetValue(key, out found)) methods[key] = found = SearchMethod(type, name);
			return found;
		}
		static MethodInfo SearchMethod(Type type, string name) {
			for (; type != null && type != typeof(MonoBehaviour); type = type.BaseType) {
				MethodInfo method = type.GetMethod(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
				if (method != null) return method;
			}
			return null;
		}

		internal static void Call(MonoBehaviour behaviour, string name) {
			MethodInfo method = FindMethod(behaviour.GetType(), name);
			if (method == null) return;
			try {
				object result = method.Invoke(behaviour, null);
				if (result is IEnumerator) StartCoroutine(behaviour, (IEnumerator)result);
			} catch (TargetInvocationException e) {
				Out.WriteLine("Exception: " + e.InnerException);
			}
		}

		internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine) {
			Step(new KeyValuePair<MonoBehaviour, IEnumerator>(owner, routine));
			return new Coroutine();
		}
		/// <summary>
		/// Whatever the routine yields is ignored, so it simply resumes on the next frame. A
		/// yielded WaitForSeconds or nested Coroutine therefore delays nothing here, unlike Unity,
		/// which waits out the seconds or until the nested routine ends.
		/// </summary>
		static void Step(KeyValuePair<MonoBehaviour, IEnumerator> coroutine) {
			try {
				if (coroutine.Value.MoveNext()) coroutines.Add(coroutine);
			} catch (Exception e) {
				Out.WriteLine("Exception: " + e);
			}
		}

		static bool Runs(MonoBehaviour b) { return b && b.enabled && b.awoken && b.gameObject.InScene && b.gameObject.activeInHierarchy; }

		/// <summary>One frame: Start, Update, coroutines, invokes, render, OnGUI, then destruction.</summary>
		public static void Frame() {
			Input.BeginFrame();
			List<MonoBehaviour> current = behaviours.ToList();
			foreach (MonoBehaviour b in current)
				if (Runs(b) && !b.started) {
					b.started = true;
					Call(b, "Start");
				}
			foreach (MonoBehaviour b in current)
				if (Runs(b) && b.started) Call(b, "Update");
			List<KeyValuePair<MonoBehaviour, IEnumerator>> waiting = coroutines;
			coroutines = new List<KeyValuePair<MonoBehaviour, IEnumerator>>();
			// A coroutine whose behaviour no longer runs is dropped for good here, and that
			// includes a merely disabled behaviour. Unity keeps a disabled behaviour's coroutines
			// going and stops them only when the object is deactivated or destroyed.
			foreach (var coroutine in waiting)
				if (Runs(coroutine.Key)) Step(coroutine);
			foreach (Invocation invocation in invokes.Where(i => i.due <= Time.time + 1e-4f).ToList()) {
				invokes.Remove(invocation);
				if (invocation.target) Call(invocation.target, invocation.method);
			}
			// Only Camera.main receives OnPreCull and OnPostRender here, whereas Unity sends them
			// to each enabled camera that renders.
			Camera camera = Camera.main;
			if (camera) {
				Matrix4x4 projection = camera.projectionMatrix;
				camera.SendMessage("OnPreCull");
				Matrix4x4 rendered = camera.projectionMatrix;
				bool x = rendered.m00 * projection.m00 < 0, y = rendered.m11 * projection.m11 < 0;
				pictureFlip = x && y ? "horizontally and vertically" : x ? "horizontally" : y ? "vertically" : "no";
				camera.SendMessage("OnPostRender");
			}
			gui.Clear();
			foreach (MonoBehaviour b in behaviours.ToList())
				if (Runs(b) && b.started) Call(b, "OnGUI");
			lastGui = gui.ToList();
			// Destroyed objects are removed only after rendering and OnGUI here. Unity removes
			// them after the Update loop and before rendering.
			foreach (Object o in doomed.ToList()) DestroyNow(o);
			doomed.Clear();
			FrameCount++;
		}

		/// <summary>Runs the game for that many seconds, 30 frames a second, until it quits.</summary>
		public static void Run(float seconds) {
			for (int frames = Mathf.RoundToInt(seconds / Time.deltaTime); frames > 0 && !QuitRequested; frames--) Frame();
		}
		#endregion

		#region Objects
		internal static void Destroy(Object o) { if (o) doomed.Add(o); }

		/// <summary>
		/// No OnDisable or OnDestroy message is sent to the behaviours removed here. Unity calls
		/// OnDestroy on each awoken behaviour of a destroyed object or component.
		/// </summary>
		static void DestroyNow(Object o) {
			if (!o) return;
			GameObject go = o as GameObject;
			if (go == null) {
				Component component = (Component)o;
				component.owner.components.Remove(component);
				component.destroyed = true;
				behaviours.Remove(component as MonoBehaviour);
				return;
			}
			foreach (Transform child in go.transform) DestroyNow(child.gameObject);
			if (go.transform.parent != null) go.transform.parent.children.Remove(go.transform);
			foreach (Component component in go.components) {
				component.destroyed = true;
				behaviours.Remove(component as MonoBehaviour);
			}
			go.destroyed = true;
			objects.Remove(go);
		}

		internal static Object[] Find(Type type) {
			List<Object> found = new List<Object>();
			foreach (GameObject go in objects)
				if (go.InScene && go.activeInHierarchy) {
					if (type.IsInstanceOfType(go)) found.Add(go);
					found.AddRange(go.components.Where(type.IsInstanceOfType));
				}
			Object[] result = (Object[])Array.CreateInstance(type, found.Count);
			found.ToArray().CopyTo(result, 0);
			return result;
		}

		internal static Object Instantiate(Object original) {
			GameObject source = original is GameObject ? (GameObject)original : ((Component)original).gameObject;
			Dictionary<Object, Object> clones = new Dictionary<Object, Object>();
			bool wasLoading = loading;
			loading = true;
			GameObject clone = CloneTree(source, clones);
			clone.transform.position = source.transform.position;
			clone.transform.rotation = source.transform.rotation;
			foreach (KeyValuePair<Object, Object> pair in clones.ToList())
				if (pair.Key is Component && !(pair.Key is Transform)) CopyFields(pair.Key, pair.Value, clones);
			clone.name = source.name + "(Clone)";
			loading = wasLoading;
			Wake(clone);
			return clones[original];
		}

		static GameObject CloneTree(GameObject source, Dictionary<Object, Object> clones) {
			GameObject clone = new GameObject(source.name);
			clone.transform.localScale = source.transform.localScale;
			clones[source] = clone;
			clones[source.transform] = clone.transform;
			clone.SetActive(source.activeSelf);
			foreach (Component component in source.components)
				if (!(component is Transform)) clones[component] = clone.GetComponent(component.GetType()) ?? clone.AddComponent(component.GetType());
			foreach (Transform child in source.transform) {
				Transform childClone = CloneTree(child.gameObject, clones).transform;
				childClone.parent = clone.transform;
				childClone.localPosition = child.localPosition;
				childClone.localRotation = child.localRotation;
				childClone.localScale = child.localScale;
			}
			return clone;
		}

		/// <summary>
		/// Besides public and [SerializeField] fields, this also accepts any non-public field
		/// declared in this stub's own assembly, so Instantiate copies such fields where Unity
		/// would leave them at their defaults.
		/// </summary>
		static bool Serialized(FieldInfo field) {
			return !field.IsStatic && !field.IsNotSerialized && !field.IsInitOnly
				&& (field.IsPublic || field.IsDefined(typeof(SerializeField), false) || field.DeclaringType.Assembly == typeof(Engine).Assembly);
		}

		static IEnumerable<FieldInfo> SerializedFields(Type type) {
			for (; type != null && type != typeof(Component) && type != typeof(object); type = type.BaseType)
				foreach (FieldInfo field in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
					if (Serialized(field)) yield return field;
		}

		static void CopyFields(object source, object target, Dictionary<Object, Object> clones) {
			foreach (FieldInfo field in SerializedFields(source.GetType()))
				field.SetValue(target, Copy(field.GetValue(source), field.FieldType, clones));
		}

		static bool IsSerializableClass(Type type) {
			return type.IsClass && type != typeof(string) && !typeof(Object).IsAssignableFrom(type)
				&& type.IsDefined(typeof(SerializableAttribute), false) && !type.IsArray;
		}

		static object Copy(object value, Type type, Dictionary<Object, Object> clones) {
			if (value == null) return IsSerializableClass(type) ? Activator.CreateInstance(type, true) : null;
			if (value is Object) {
				Object clone;
				return clones.TryGetValue((Object)value, out clone) ? clone : value;
			}
			if (value is Array) {
				Array array = (Array)((Array)value).Clone();
				for (int i = 0; i < array.Length; i++) array.SetValue(Copy(array.GetValue(i), type.GetElementType(), clones), i);
				return array;
			}
			if (value is IList && type.IsGenericType) {
				IList list = (IList)Activator.CreateInstance(type);
				foreach (object item in (IList)value) list.Add(Copy(item, type.GetGenericArguments()[0], clones));
				return list;
			}
			if (IsSerializableClass(value.GetType())) {
				object copy = Activator.CreateInstance(value.GetType(), true);
				CopyFields(value, copy, clones);
				return copy;
			}
			return value;
		}

		/// <summary>As Unity's loader does: a serialized field of a [Serializable] class is never null.</summary>
		internal static void FillSerializableFields(object target) {
			foreach (FieldInfo field in SerializedFields(target.GetType()))
				if (field.GetValue(target) == null && IsSerializableClass(field.FieldType)) {
					object value = Activator.CreateInstance(field.FieldType, true);
					FillSerializableFields(value);
					field.SetValue(target, value);
				}
		}
		#endregion

		#region What the webcam sees
		/// <summary>The camera sees marker NAME lying on the table at x, z (world units: the table is
		/// the world's y = 0 plane), turned yaw degrees, height above the table, tilted tilt degrees.</summary>
		public static void Show(string name, float x, float z, float yaw = 0f, float height = 0f, float tilt = 0f) {
			table[name] = new Pose { position = new Vector3(x, height, z), rotation = Quaternion.Euler(tilt, yaw, 0f) };
		}
		public static void Hide(string name) { table.Remove(name); }

		/// <summary>Whether the webcam sees the marker, and its pose (its up axis is the marker's normal).</summary>
		internal static bool Sees(string name, out Vector3 position, out Quaternion rotation) {
			Pose pose = new Pose();
			bool seen = table.TryGetValue(name, out pose);
			position = seen ? pose.position : Vector3.zero;
			rotation = seen ? pose.rotation : Quaternion.identity;
			return seen;
		}
		#endregion

		#region Text screen
		/// <summary>What the screen shows now: the last frame's GUI texts, then every active object
		/// in the camera's picture with an enabled renderer or a text, and every beam's line that has a width.</summary>
		public static string ScreenText() {
			StringBuilder screen = new StringBuilder();
			screen.AppendLine("--- screen at " + Time.time.ToString("0.00", System.Globalization.CultureInfo.InvariantCulture)
				+ " s, picture flipped: " + pictureFlip + " ---");
			foreach (string text in lastGui) screen.AppendLine(text);
			Camera camera = Camera.main;
			foreach (GameObject go in objects) {
				if (!go.InScene || !go.activeInHierarchy) continue;
				Renderer renderer = go.GetComponent<Renderer>();
				TextMesh textMesh = go.GetComponent<TextMesh>();
				if (textMesh == null && (renderer == null || !renderer.enabled)) continue;
				LineRenderer line = renderer as LineRenderer;
				if (line != null && line.startWidth <= 0f && line.endWidth <= 0f) continue;
				Vector3 view = camera ? camera.WorldToViewportPoint(go.transform.position) : Vector3.zero;
				if (line == null && (view.x < 0f || view.x > 1f || view.y < 0f || view.y > 1f || view.z <= 0f)) continue;
				screen.Append(go.name + " at " + go.transform.position);
				if (go.transform.lossyScale != Vector3.one) screen.Append(" scale " + go.transform.lossyScale);
				if (textMesh != null) screen.Append(" text \"" + textMesh.text + "\"");
				if (line != null)
					screen.Append(" line " + string.Join(" -> ", line.positions.Select(p => (line.useWorldSpace ? p : go.transform.TransformPoint(p)).ToString())));
				screen.AppendLine();
			}
			return screen.ToString();
		}
		#endregion
	}
}
