/*
 * A laser receiver that adds the hit point to the laser's path and reports the hit as taken; it
 * also exposes a length set in the editor.
 */
using UnityEngine;

internal class WallEntity : LaserReceiverMonoBehaviour
{
	#region properties

	public float Length {
		get { return this.length; }
	}

	#endregion

	#region MonoBehaviour

	[SerializeField] private float length;

	public override bool LaserHit(LaserThread laserThread, RaycastHit hit)
	{
		// add positions

		laserThread.AddPosition(hit.point, Vector3.zero);

		return true;
	}

	#endregion
}
