using UnityEngine;

/// <summary>
/// Controls the base, which is looked up through the play field.
/// </summary>
internal class BaseEntityController : AbstractEntityController
{
	[SerializeField] private bool onlyMoveWhileMarkerIsAcknowledged = true;

	#region MonoBehaviour
	
	protected void Start() {
			
		this.controllableEntity = this.gameManager.PlayField.BaseEntity.GetComponent<ControllableEntity>();
	}

	protected override void Update() {

		// Looked up each frame, so the base of a new play field is controlled after a restart.
		this.controllableEntity = this.gameManager.PlayField.BaseEntity.GetComponent<ControllableEntity>();

		// Skipping base.Update here also means InUse and the target pose are not updated.
		if (this.onlyMoveWhileMarkerIsAcknowledged && !this.controlMarker.Acknowledged) {

			return;
		}

		base.Update();
	}
	
	#endregion
}
