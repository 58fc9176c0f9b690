/*
 * Drives a controllable entity from a tracked marker. While the marker is detected, legal, on the
 * playfield and acknowledged, Update marks the entity in use, adds it to the playfield on the
 * frame it becomes used, and reads a target pose from the marker. The entity is then eased toward
 * that target at the configured speeds, or snapped there when a speed is zero or the entity was
 * not in use last frame. Subclasses must assign controllableEntity before Update runs, because
 * this class dereferences it but never sets it.
 */
using UnityEngine;

public abstract class AbstractEntityController : MonoBehaviour
{
	#region properties
	
	public float MoveSpeed {
		// A negative override, such as the -1 default, falls back to the game manager's shared
		// speed. Zero or more is used as is, so an override of 0 makes Update snap instead of
		// ease.
		get { return this.overridingMoveSpeed >= 0f ? this.overridingMoveSpeed : this.gameManager.ControllableGameEntityMoveSpeed; }
	}

	public float RotateSpeed {
		get { return this.overridingRotateSpeed >= 0f ? this.overridingRotateSpeed : this.gameManager.ControllableGameEntityRotateSpeed; }
	}
	
	#endregion

	#region editor members

	[SerializeField] private float overridingMoveSpeed = -1f;

	[SerializeField] private float overridingRotateSpeed = -1f;

	#endregion

	#region members
	
	protected ControllableEntity controllableEntity;

	protected MarkerObject markerObject;

	protected ControlMarker controlMarker;

	protected GameManager gameManager = null;

	/// <summary>
	/// Stays false until the marker has given a pose once, so the entity is never moved to the zero
	/// default target before any reading.
	/// </summary>
	protected bool targetInitialized;

	protected Vector3 targetPosition;

	protected Quaternion targetRotation;
	
	#endregion

	#region MonoBehaviour
	
	protected virtual void Awake() {
		
		this.markerObject = this.GetComponent<MarkerObject>();

		this.controlMarker = this.GetComponent<ControlMarker>();

		//obj

		this.gameManager = GameManager.FindInstance ();
		
		// local
		
		this.targetInitialized = false;
	}
	
	protected virtual void Update() {

		if (this.gameManager.GameStopped) {

			return;
		}
	
		// check for active entity
		
		bool wasInUse = this.controllableEntity.InUse;

		// If any of the four checks fails, InUse is left as it was, so an entity already in use
		// keeps moving toward its last target.
		if (this.markerObject.Detected && this.markerObject.Legal && this.controlMarker.OnPlayfield && this.controlMarker.Acknowledged) {

			this.controllableEntity.InUse = true;

			if (!wasInUse) {

				this.gameManager.PlayField.AddEntity(this.controllableEntity.GetComponent<Entity>());
			}

			// read new position from marker object
			
			float deltaDistance = Vector3.Distance(this.targetPosition, this.markerObject.transform.position);
			
			// Jitter below the minimal distance is ignored. For example, with a minimum of 0.05, a
			// marker shift of 0.02 keeps the old target, while rotation is still taken every
			// frame.
			if (deltaDistance >= this.gameManager.ControllableGameEntityMinimalPositionDistance) {
				
				this.targetPosition = this.markerObject.transform.position;
				
				this.targetPosition = this.gameManager.PlayField.RestrictToPlayField(this.targetPosition);
			}
		
			// read new orientation from marker object

			this.targetRotation = this.markerObject.transform.rotation;

			this.targetInitialized = true;
		}

		bool isInUse = this.controllableEntity.InUse;
		
		if (isInUse && this.targetInitialized) {

			// Snapping on the first used frame, when wasInUse is false, avoids sliding in from a
			// stale position. After that, MoveTowards covers at most MoveSpeed per second: speed 2
			// at 0.02 s per frame moves 0.04 units.
			this.controllableEntity.gameObject.transform.position = this.MoveSpeed > 0f && wasInUse ? Vector3.MoveTowards(this.controllableEntity.gameObject.transform.position, this.targetPosition, this.MoveSpeed * Time.deltaTime) : this.targetPosition;
		
			this.controllableEntity.gameObject.transform.rotation = this.RotateSpeed > 0f && wasInUse ? Quaternion.RotateTowards(this.controllableEntity.gameObject.transform.rotation, this.targetRotation, this.RotateSpeed * Time.deltaTime) : this.targetRotation;
		}
	}
	
	#endregion
}
