// Stand-in for the Unity engine's renderer, camera and GUI classes: they hold what they are given
// and draw nothing; the text screen (Engine.ScreenText) reports them.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace UnityEngine {
	public class Texture : Object { }

	public class TextAsset : Object {
		public TextAsset(string text) { this.text = text; }
		public string text { get; private set; }
		public byte[] bytes { get { return Encoding.UTF8.GetBytes(text); } }
	}

	public class Shader : Object {
		/// <summary>
		/// Any name gives a new Shader in this stub, unlike Unity, which returns null when no
		/// shader has that name.
		/// </summary>
		public static Shader Find(string name) { return new Shader { name = name }; }
	}

	public class Material : Object {
		public Color color = Color.white;
		public Shader shader;
		public Texture mainTexture;
		public Material(Shader shader) { this.shader = shader; }
		public Material(Material source) {
			name = source.name;
			color = source.color;
			shader = source.shader;
			mainTexture = source.mainTexture;
		}
	}

	public class Renderer : Component {
		public bool enabled = true;
		public Material sharedMaterial;
		[NonSerialized] bool ownMaterial;

		/// <summary>As in Unity, the first read gives this renderer its own copy of the material.</summary>
		public Material material {
			get {
				if (!ownMaterial && sharedMaterial != null) sharedMaterial = new Material(sharedMaterial);
				ownMaterial = true;
				return sharedMaterial;
			}
			set { sharedMaterial = value; ownMaterial = true; }
		}
	}

	public class MeshRenderer : Renderer { }

	public class LineRenderer : Renderer {
		public bool useWorldSpace = true;
		internal List<Vector3> positions = new List<Vector3>();
		public float startWidth, endWidth;
		public Color startColor;

		public void SetVertexCount(int count) {
			while (positions.Count < count) positions.Add(Vector3.zero);
			positions.RemoveRange(count, positions.Count - count);
		}
		public void SetPosition(int index, Vector3 position) { positions[index] = position; }
		public void SetWidth(float start, float end) { startWidth = start; endWidth = end; }
		/// <summary>
		/// The end colour is dropped in this stub, while Unity's SetColors sets both ends of the
		/// line.
		/// </summary>
		public void SetColors(Color start, Color end) { startColor = start; }
	}

	public class TextMesh : Component {
		public string text = "";
	}

	public class ParticleSystem : Component {
		public float startSpeed = 5f, startLifetime = 5f, startSize = 1f, emissionRate = 10f;
		public Color startColor = Color.white;
		bool looping = true, playing;
		float stopsAt;

		/// <summary>A system that stops looping finishes startLifetime seconds later.</summary>
		public bool loop {
			set {
				if (looping && !value) stopsAt = Time.time + startLifetime;
				looping = value;
			}
		}
		public bool isPlaying { get { return playing && (looping || Time.time < stopsAt); } }
		public void Play() {
			playing = true;
			if (!looping) stopsAt = Time.time + startLifetime;
		}
		public void Stop() { playing = false; }
	}

	public class Camera : Behaviour {
		public float fieldOfView = 60f, nearClipPlane = 0.3f, farClipPlane = 1000f;
		Matrix4x4? projection;

		public static Camera main {
			// Any enabled camera counts here, unlike Unity, where Camera.main takes only a camera
			// tagged MainCamera.
			get { return Engine.Find(typeof(Camera)).Cast<Camera>().FirstOrDefault(c => c.enabled); }
		}
		public float aspect { get { return (float)Screen.width / Screen.height; } }
		public int pixelWidth { get { return Screen.width; } }
		public int pixelHeight { get { return Screen.height; } }
		public Matrix4x4 projectionMatrix {
			get { return projection ?? Matrix4x4.Perspective(fieldOfView, aspect, nearClipPlane, farClipPlane); }
			set { projection = value; }
		}

		/// <summary>x and y from 0 to 1 across the picture, z the distance in front of the camera.</summary>
		public Vector3 WorldToViewportPoint(Vector3 position) {
			Vector3 view = Quaternion.Inverse(transform.rotation) * (position - transform.position);
			Vector4 clip = projectionMatrix * new Vector4(view.x, view.y, -view.z, 1f);
			return new Vector3((clip.x / clip.w + 1f) / 2f, (clip.y / clip.w + 1f) / 2f, view.z);
		}
		public Vector3 WorldToScreenPoint(Vector3 position) {
			Vector3 viewport = WorldToViewportPoint(position);
			return new Vector3(viewport.x * pixelWidth, viewport.y * pixelHeight, viewport.z);
		}
	}

	public static class Screen {
		/// <summary>
		/// The size is fixed at 640 by 480 in this stub, while Unity reports the real size of the
		/// screen or window.
		/// </summary>
		public static int width { get { return 640; } }
		public static int height { get { return 480; } }
	}

	public enum TextAnchor { MiddleCenter = 4 }

	public class GUIContent {
		public string text;
		public GUIContent(string text) { this.text = text; }
	}

	public class GUIStyle {
		public TextAnchor alignment;
		/// <summary>8 pixels a character and 16 a line, with a margin.</summary>
		public Vector2 CalcSize(GUIContent content) {
			string[] lines = content.text.Split('\n');
			return new Vector2(lines.Max(l => l.Length) * 8 + 8, lines.Length * 16 + 8);
		}
	}

	public class GUISkin : Object {
		public GUIStyle box = new GUIStyle(), label = new GUIStyle();
	}

	public static class GUI {
		static GUISkin current;
		public static GUISkin skin {
			get { return current ?? (current = new GUISkin()); }
			set { current = value; }
		}
		public static void Box(Rect position, string text) { Engine.gui.Add("[box " + position + "] " + text); }
		public static void Label(Rect position, string text) { Engine.gui.Add("[label " + position + "] " + text); }
	}
}
