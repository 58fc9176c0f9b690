// Stand-in for the NyARToolkit marker tracker and its Unity helpers. It does no image recognition:
// a marker's pattern file holds its name, and update() asks the stand-in webcam which of the
// registered markers it sees and where. Poses are kept in the tracker's conventions: a matrix in
// the camera's frame with the marker's normal on z, and unprojected points with x mirrored.
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using jp.nyatla.nyartoolkit.cs.core;
using jp.nyatla.nyartoolkit.cs.markersystem;

namespace jp.nyatla.nyartoolkit.cs.core {
	public class NyARDoublePoint3d {
		public double x, y, z;
	}

	public class NyARDoubleMatrix44 {
		public double m00, m01, m02, m03, m10, m11, m12, m13, m20, m21, m22, m23;

		internal void Set(Matrix4x4 m) {
			m00 = m.m00; m01 = m.m01; m02 = m.m02; m03 = m.m03;
			m10 = m.m10; m11 = m.m11; m12 = m.m12; m13 = m.m13;
			m20 = m.m20; m21 = m.m21; m22 = m.m22; m23 = m.m23;
		}
		internal NyARDoubleMatrix44 Copy() { return (NyARDoubleMatrix44)MemberwiseClone(); }
		internal Vector3 Column(int i) {
			return i == 0 ? new Vector3((float)m00, (float)m10, (float)m20) : i == 1 ? new Vector3((float)m01, (float)m11, (float)m21)
				: i == 2 ? new Vector3((float)m02, (float)m12, (float)m22) : new Vector3((float)m03, (float)m13, (float)m23);
		}
		internal Quaternion Rotation { get { return Quaternion.LookRotation(Column(2), Column(1)); } }
	}

	/// <summary>The webcam's viewing frustum, a perspective of 40 degrees over the picture.</summary>
	public class NyARFrustum {
		internal readonly Matrix4x4 projection;
		readonly int width, height;

		internal NyARFrustum(int width, int height) {
			this.width = width;
			this.height = height;
			projection = Matrix4x4.Perspective(40f, (float)width / height, 0.3f, 1000f);
		}

		/// <summary>The point on the marker's plane that the picture shows at pixel (x, y), in the
		/// marker's frame, x mirrored.</summary>
		public void unProjectOnMatrix(int i_x, int i_y, NyARDoubleMatrix44 i_mat, NyARDoublePoint3d o_pos) {
			Vector3 ray = new Vector3((2f * i_x / width - 1f) / projection.m00, (1f - 2f * i_y / height) / projection.m11, 1f);
			Vector3 origin = i_mat.Column(3), normal = i_mat.Column(2);
			Vector3 onPlane = ray * (Vector3.Dot(origin, normal) / Vector3.Dot(ray, normal));
			Vector3 local = Quaternion.Inverse(i_mat.Rotation) * (onPlane - origin);
			o_pos.x = -local.x;
			o_pos.y = local.y;
			o_pos.z = local.z;
		}
	}
}

namespace jp.nyatla.nyartoolkit.cs.markersystem {
	public class NyARMarkerSystemConfig {
		internal readonly int width, height;
		public NyARMarkerSystemConfig(int i_width, int i_height) { width = i_width; height = i_height; }
	}
}

namespace NyARUnityUtils {
	public class NyARUnityWebCam {
		internal readonly WebCamTexture texture;
		public NyARUnityWebCam(WebCamTexture i_wtx) { texture = i_wtx; }
		public void start() { texture.Play(); }
		/// <summary>The stand-in's picture is read live by the marker system's update.</summary>
		public void update() { }
	}

	public class NyARUnityMarkerSystem {
		readonly NyARFrustum frustum;
		readonly List<string> patterns = new List<string>();
		readonly List<NyARDoubleMatrix44> matrices = new List<NyARDoubleMatrix44>();
		readonly List<bool> seen = new List<bool>();
		Camera camera;

		public NyARUnityMarkerSystem(NyARMarkerSystemConfig i_config) { frustum = new NyARFrustum(i_config.width, i_config.height); }

		/// <summary>Registers the pattern (here: the marker's name) and returns its id.</summary>
		public int addARMarker(StreamReader i_stream, int i_patt_resolution, int i_patt_edge_percentage, double i_patt_size) {
			patterns.Add(i_stream.ReadToEnd().Trim());
			matrices.Add(new NyARDoubleMatrix44());
			seen.Add(false);
			return patterns.Count - 1;
		}

		/// <summary>Refreshes which markers the webcam sees, and their matrices in place.</summary>
		public void update(NyARUnityWebCam i_sensor) {
			Camera view = camera ?? Camera.main;
			Quaternion toCamera = Quaternion.Inverse(view.transform.rotation);
			for (int id = 0; id < patterns.Count; id++) {
				Vector3 position;
				Quaternion rotation;
				seen[id] = i_sensor.texture.Sees(patterns[id], out position, out rotation);
				if (seen[id])
					matrices[id].Set(Matrix4x4.TRS(toCamera * (position - view.transform.position),
						toCamera * rotation * Quaternion.Euler(-90f, 0f, 0f), Vector3.one));
			}
		}

		public bool isExistMarker(int i_id) { return seen[i_id]; }
		public NyARDoubleMatrix44 getMarkerMatrix(int i_id) { return matrices[i_id]; }
		public NyARFrustum getFrustum() { return frustum; }

		/// <summary>Places the transform at the marker's pose in the world, seen from the camera.</summary>
		public void setMarkerTransformGlobal(int i_id, Transform i_t) {
			Camera view = camera ?? Camera.main;
			i_t.position = view.transform.position + view.transform.rotation * matrices[i_id].Column(3);
			i_t.rotation = view.transform.rotation * matrices[i_id].Rotation;
		}

		/// <summary>Places the background panel (a child of the camera) far in front, filling the picture.</summary>
		public void setARBackgroundTransform(Transform i_bg_panel) {
			float distance = 900f, height = 2f * distance / frustum.projection.m11;
			i_bg_panel.localPosition = new Vector3(0f, 0f, distance);
			i_bg_panel.localRotation = Quaternion.identity;
			i_bg_panel.localScale = new Vector3(height * frustum.projection.m11 / frustum.projection.m00, height, 1f);
		}

		public void setARCameraProjection(Camera i_camera) {
			camera = i_camera;
			i_camera.projectionMatrix = frustum.projection;
		}
	}

	public static class NyARUnityHelper {
		public static NyARDoubleMatrix44 Copy(NyARDoubleMatrix44 i_src) { return i_src.Copy(); }
	}
}
