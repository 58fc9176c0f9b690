using UnityEngine;

/// <summary>
/// Small helpers around the Unity API.
/// </summary>
public static class UnityHelper {

	/// <summary>
	/// The first instance in the scene whose object is active, or null.
	/// </summary>
	public static T FindFirstActiveInstance<T>() where T : Component {
		foreach (T instance in Object.FindObjectsOfType(typeof(T))) {
			if (instance.gameObject.activeInHierarchy)
				return instance;
		}
		return null;
	}

	/// <summary>
	/// Copies the world position and rotation of source.
	/// </summary>
	public static void CopyPositionAndRotationFrom(this Transform transform, Transform source) {
		transform.position = source.position;
		transform.rotation = source.rotation;
	}

	/// <summary>
	/// Turns a tracked marker's frame so that its normal (the tracker's z) becomes the up axis.
	/// </summary>
	public static void CorrectAlignment(this Transform transform) {
		transform.localRotation = transform.localRotation * Quaternion.Euler(90, 0, 0);
	}
}
