/*
 * Lets each object choose, through a serialized setting, how a laser hit is handled: ignored,
 * stopped at the hit point, or passed on to a linked receiver.
 */
using System;
using UnityEngine;

public class Entity : LaserReceiverMonoBehaviour {

	public enum ReceiverBehaviour {
		BlockLaser,
		IgnoreLaser,
		UseLinkedReceiverBehaviour
	}

	[SerializeField]
	private ReceiverBehaviour receiverBehaviour;
	[SerializeField]
	private LaserReceiverMonoBehaviour linkedReceiverBehaviour;

	public override bool LaserHit(LaserThread laserThread, RaycastHit hit) {
		switch (receiverBehaviour) {
			case ReceiverBehaviour.IgnoreLaser:
				return false;
			case ReceiverBehaviour.BlockLaser:
				// A zero direction ends the thread, because the emitter stops stepping a thread
				// once its direction is zero.
				laserThread.AddPosition(hit.point, Vector3.zero);
				return true;
			case ReceiverBehaviour.UseLinkedReceiverBehaviour:
				return linkedReceiverBehaviour.LaserHit(laserThread, hit);
			default:
				throw new Exception("Receiver Behaviour not implemented: " + receiverBehaviour);
		}
	}
}
