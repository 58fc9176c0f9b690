// Stand-in for the Unity engine's time, input, application, audio, debug, webcam and physics
// classes; the devices answer as the session (Engine's settings) says.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine {
	public static class Time {
		public static float deltaTime { get { return 1f / 30f; } }
		public static float time { get { return Engine.FrameCount * deltaTime; } }
	}

	public static class Input {
		static HashSet<string> pending = new HashSet<string>(), down = new HashSet<string>();

		/// <summary>The input button is down for the next frame.</summary>
		public static void Press(string button) { pending.Add(button); }
		public static void Click() { pending.Add("mouse 0"); }
		internal static void BeginFrame() {
			down = pending;
			pending = new HashSet<string>();
		}
		internal static void Clear() { pending.Clear(); down.Clear(); }

		public static bool GetButtonDown(string buttonName) { return down.Contains(buttonName); }
		public static bool GetMouseButtonDown(int button) { return down.Contains("mouse " + button); }
	}

	public enum UserAuthorization { WebCam = 1 }

	public class AsyncOperation { }

	public static class Application {
		internal static bool authorized;
		public static bool webSecurityEnabled { get { return Engine.WebPlayer; } }
		public static bool isWebPlayer { get { return Engine.WebPlayer; } }
		/// <summary>The user answers as the session said before this request.</summary>
		public static AsyncOperation RequestUserAuthorization(UserAuthorization mode) {
			authorized = Engine.UserGrantsWebcam;
			return new AsyncOperation();
		}
		public static bool HasUserAuthorization(UserAuthorization mode) { return authorized; }
		public static void Quit() { Engine.QuitRequested = true; }
	}

	public static class Debug {
		/// <summary>False, as in a release player, unless a test sets it.</summary>
		public static bool isDebugBuild { get; set; }
		public static void Log(object message) { Engine.Out.WriteLine(message); }
		public static void LogError(object message) { Engine.Out.WriteLine("Error: " + message); }
	}

	public class AudioClip : Object {
		public AudioClip(string name) { this.name = name; }
	}

	public class AudioListener : Behaviour {
		public static float volume = 1f;
	}

	/// <summary>Playing prints one line naming the clip, nothing while AudioListener.volume is 0.</summary>
	public class AudioSource : Behaviour {
		public AudioClip clip;
		public bool loop;
		public void Play() { Announce(clip); }
		public void Stop() { }
		public void PlayOneShot(AudioClip oneShot) { Announce(oneShot); }
		static void Announce(AudioClip played) {
			if (played != null && AudioListener.volume > 0f) Engine.Out.WriteLine("Sound: " + played.name);
		}
	}

	public struct WebCamDevice { }

	public class WebCamTexture : Texture {
		bool isPlayingNow;

		public WebCamTexture(int requestedWidth, int requestedHeight, int requestedFPS) {
			this.requestedWidth = requestedWidth;
			this.requestedHeight = requestedHeight;
		}
		public int requestedWidth { get; }
		public int requestedHeight { get; }
		public void Play() { isPlayingNow = true; }
		/// <summary>Whether the playing camera sees the marker with this pattern lying on the
		/// table, and its pose in the world (its up axis is the marker's normal).</summary>
		public bool Sees(string pattern, out Vector3 position, out Quaternion rotation) {
			return Engine.Sees(pattern, out position, out rotation) && isPlayingNow;
		}
		/// <summary>One stand-in webcam, unless the session says there is none.</summary>
		public static WebCamDevice[] devices {
			get { return Engine.WebcamConnected ? new[] { new WebCamDevice() } : new WebCamDevice[0]; }
		}
	}

	public struct RaycastHit {
		public Vector3 point, normal;
		public float distance;
		public Collider collider;
		public Transform transform { get { return collider.transform; } }
	}

	public abstract class Collider : Component {
		public bool enabled = true;
		/// <summary>The first hit of a ray that starts outside the collider (on its surface counts as inside).</summary>
		internal abstract bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hit);
	}

	public class BoxCollider : Collider {
		public Vector3 center = Vector3.zero, size = Vector3.one;

		internal override bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hit) {
			hit = new RaycastHit();
			Matrix4x4 toLocal = transform.worldToLocalMatrix;
			Vector3 o = toLocal.MultiplyPoint3x4(origin) - center, d = toLocal.MultiplyVector(direction);
			float enter = float.NegativeInfinity, exit = float.PositiveInfinity;
			Vector3 normal = Vector3.zero;
			bool inside = true;
			for (int i = 0; i < 3; i++) {
				float half = size[i] / 2f;
				inside &= Mathf.Abs(o[i]) <= half + 1e-4f;
				if (Mathf.Abs(d[i]) < 1e-9f) {
					if (Mathf.Abs(o[i]) > half) return false;
					continue;
				}
				float near = (-Mathf.Sign(d[i]) * half - o[i]) / d[i], far = (Mathf.Sign(d[i]) * half - o[i]) / d[i];
				if (near > enter) {
					enter = near;
					normal = Vector3.zero;
					normal[i] = -Mathf.Sign(d[i]);
				}
				exit = Mathf.Min(exit, far);
			}
			if (inside || enter > exit || enter < 0f) return false;
			hit.point = transform.TransformPoint(o + d * enter + center);
			hit.normal = (transform.rotation * normal).normalized;
			hit.distance = (hit.point - origin).magnitude;
			hit.collider = this;
			return true;
		}
	}

	public class SphereCollider : Collider {
		public Vector3 center = Vector3.zero;
		public float radius = 0.5f;

		internal override bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hit) {
			hit = new RaycastHit();
			Vector3 scale = transform.lossyScale, middle = transform.TransformPoint(center);
			float r = radius * Mathf.Max(Mathf.Abs(scale.x), Mathf.Abs(scale.y), Mathf.Abs(scale.z));
			Vector3 fromMiddle = origin - middle, d = direction.normalized;
			float b = Vector3.Dot(fromMiddle, d), discriminant = b * b - fromMiddle.sqrMagnitude + r * r;
			if (fromMiddle.magnitude <= r + 1e-4f || discriminant < 0f || -b - Mathf.Sqrt(discriminant) < 0f) return false;
			hit.distance = -b - Mathf.Sqrt(discriminant);
			hit.point = origin + d * hit.distance;
			hit.normal = (hit.point - middle).normalized;
			hit.collider = this;
			return true;
		}
	}

	public static class Physics {
		/// <summary>Every hit along the ray on enabled colliders of active objects; a zero direction hits nothing.</summary>
		public static RaycastHit[] RaycastAll(Vector3 origin, Vector3 direction) {
			List<RaycastHit> hits = new List<RaycastHit>();
			if (direction.sqrMagnitude == 0f) return hits.ToArray();
			foreach (Collider collider in Engine.Find(typeof(Collider)))
				if (collider.enabled && collider.Raycast(origin, direction, out RaycastHit hit)) hits.Add(hit);
			return hits.ToArray();
		}
	}
}
