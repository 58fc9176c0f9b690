/*
 * Records one laser beam as a growing polyline plus its child beams, forming the tree that
 * LaserEmitter traces and draws. AddPosition appends a point and sets the direction for the next
 * step. It also clears the one-step ignore marks, so ignores passed to AddThread apply only to the
 * child's first raycast. Children created through the first AddThread overload start with a copy
 * of the parent's used receivers.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using UnityEngine;

public class LaserThread {

	/// <summary>
	/// power between 0.0f and 1.0f
	/// </summary>
	public float Power { get; private set; }

	public FlexibleColor Color { get; private set; }

	public Vector3 CurrentDirection { get; set; }

	public Vector3 CurrentPosition { get; private set; }

	private List<Vector3> positions;
	public ReadOnlyCollection<Vector3> Positions {
		// AsReadOnly returns a read-only view over the live list, not a copy.
		get { return positions.AsReadOnly(); }
	}

	private List<LaserThread> nextThreads;
	public ReadOnlyCollection<LaserThread> NextThreads {
		get { return nextThreads.AsReadOnly(); }
	}

	private List<Transform> ignoreTransformsUntilNextStep;
	private Entity ignoreEntityUntilNextStep;

	private List<LaserReceiverMonoBehaviour> usedEntities;
	public ReadOnlyCollection<LaserReceiverMonoBehaviour> UsedEntities {
		get { return usedEntities.AsReadOnly(); }
	}

	public LaserThread(Vector3 startPosition, Vector3 startDirection, float power, FlexibleColor color,
		IEnumerable<LaserReceiverMonoBehaviour> usedEntities) {
		positions = new List<Vector3>();
		nextThreads = new List<LaserThread>();

		// The given receivers are copied into a new list, so later changes to the source do not
		// affect this thread.
		this.usedEntities = usedEntities == null
			? new List<LaserReceiverMonoBehaviour>()
			: new List<LaserReceiverMonoBehaviour>(usedEntities);

		// The start point becomes the first polyline point, so Positions is never empty.
		AddPosition(startPosition, startDirection);

		Power = power;
		Color = color;
	}

	public void AddPosition(Vector3 position, Vector3 direction) {
		positions.Add(position);
		CurrentPosition = position;
		CurrentDirection = direction;

		ignoreTransformsUntilNextStep = null;
		ignoreEntityUntilNextStep = null;
	}

	public LaserThread AddThread(Vector3 startPosition, Vector3 startDirection, float power, FlexibleColor color,
		Entity entityToBeIgnored = null, Transform[] transformsToBeIgnored = null) {
		return AddThread(new LaserThread(startPosition, startDirection, power, color, UsedEntities),
			entityToBeIgnored, transformsToBeIgnored);
	}

	public LaserThread AddThread(LaserThread childThread, Entity entityToBeIgnored = null,
		Transform[] transformsToBeIgnored = null) {
		// The child's constructor has already made its first AddPosition call, so marks set here
		// survive until its second point is added.
		if (entityToBeIgnored != null) {
			childThread.SetEntityToIgnoreForNextStep(entityToBeIgnored);
		}

		if (transformsToBeIgnored != null) {
			foreach (Transform transform in transformsToBeIgnored) {
				childThread.AddToIgnoreListForNextStep(transform);
			}
		}

		nextThreads.Add(childThread);
		return childThread;
	}

	public bool CheckIfShouldBeIgnored(Transform transform, Entity entity) {
		// A hit is skipped when either its exact transform or its resolved Entity was marked for
		// this step.
		if (ignoreTransformsUntilNextStep != null && ignoreTransformsUntilNextStep.Contains(transform))
			return true;

		if (ignoreEntityUntilNextStep != null && ignoreEntityUntilNextStep == entity)
			return true;

		return false;
	}

	public void AddToIgnoreListForNextStep(Transform transform) {
		if (ignoreTransformsUntilNextStep == null) {
			ignoreTransformsUntilNextStep = new List<Transform>();
		}

		ignoreTransformsUntilNextStep.Add(transform);
	}

	public void SetEntityToIgnoreForNextStep(Entity entity) {
		ignoreEntityUntilNextStep = entity;
	}

	public bool IsEntityAlreadyUsed(LaserReceiverMonoBehaviour entity) {
		return usedEntities.Contains(entity);
	}

	public float Thickness {
		// For example, power 1 gives 0.1 and power 0.5 gives 0.05, before the emitter's multiplier
		// is applied.
		get { return Power * 0.1f; }
	}

}
