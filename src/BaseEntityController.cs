using UnityEngine;

/// <summary>
/// Controls the base, which is looked up through the play field.
/// </summary>
internal class BaseEntityController : AbstractEntityController
{
	[SerializeField] private bool onlyMoveWhileMarkerIsAcknowledged = true;

	#region MonoBehaviour
	
	protected void Start() {
			
		this.GameStartedListener();

		// Each new play field has its own base, so the one to control is looked up again.
		this.gameManager.EventGameStarted += this.GameStartedListener;
	}

	private void GameStartedListener() {

		this.controllableEntity = this.gameManager.PlayField.BaseEntity.GetComponent<ControllableEntity>();
	}

	protected override void Update() {

		// Skipping base.Update here also means InUse and the target pose are not updated.
		if (this.onlyMoveWhileMarkerIsAcknowledged && !this.controlMarker.Acknowledged) {

			return;
		}

		base.Update();
	}
	
	#endregion
}
