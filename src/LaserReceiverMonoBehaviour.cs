/*
 * Base class for components that react when a traced laser thread hits them.
 */
using UnityEngine;

public abstract class LaserReceiverMonoBehaviour : MonoBehaviour {
	public abstract bool LaserHit(LaserThread laserThread, RaycastHit hit);
}
