using UnityEngine;

/// <summary>
/// Mirrors the picture of the camera it sits on by flipping its projection while it renders.
/// </summary>
public class FlipCamera : MonoBehaviour {

	Matrix4x4 originalProjection;

	public bool FlipX { get; set; }
	public bool FlipY { get; set; }

	void OnPreCull() {
		originalProjection = camera.projectionMatrix;
		camera.projectionMatrix = originalProjection * Matrix4x4.Scale(new Vector3(FlipX ? -1 : 1, FlipY ? -1 : 1, 1));
	}

	/// <summary>
	/// Restores the projection, so that WorldToViewportPoint outside rendering is not mirrored.
	/// </summary>
	void OnPostRender() {
		camera.projectionMatrix = originalProjection;
	}

	public void ToggleFlipX() {
		FlipX = !FlipX;
	}

	public void ToggleFlipY() {
		FlipY = !FlipY;
	}

	/// <summary>
	/// Mirrors a GUI position on the flipped axes.
	/// </summary>
	public Vector2 TransformScreenPosition(Vector2 screenPosition) {
		if (FlipX)
			screenPosition.x = Screen.width - screenPosition.x;
		if (FlipY)
			screenPosition.y = Screen.height - screenPosition.y;
		return screenPosition;
	}

	#region Utility methods
	public static FlipCamera FindInstance() {
		return UnityHelper.FindFirstActiveInstance<FlipCamera>();
	}
	#endregion
}
