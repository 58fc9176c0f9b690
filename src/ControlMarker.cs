/*
 * Tracks whether a physical marker counts as being on the playfield, and holds a playfield
 * acknowledgement while it does. UpdateStatus, called from outside, recomputes the marker's
 * required state and OnPlayfield from its position. The OnPlayfield setter requests an
 * acknowledgement on entering and frees it on leaving, and Update retries the request each frame
 * until it is granted. While the marker is on the playfield but undetected, a countdown runs down
 * and then removes it; each detected UpdateStatus reloads that countdown.
 */
using UnityEngine;

public class ControlMarker : MonoBehaviour
{	
	#region properties

	[SerializeField] private bool needToExitThroughSide = true;
	
	public bool NeedToExitThroughSide {
		get { return this.needToExitThroughSide; }
	}

	#endregion

	#region members
	
	private GameManager gameManager;

	private MarkerObject markerObject;

	private bool _onPlayfield;

	/// <summary>
	/// Reloaded from HiddenIngameMarkersTimeout whenever UpdateStatus sees the marker detected. It
	/// only counts down while the marker is on the playfield, undetected, and the game is not
	/// paused.
	/// </summary>
	public float timeoutCountdown;
	
	#endregion
	
	#region MonoBehaviour

	private void Awake() {
		
		// obj

		this.gameManager = GameManager.FindInstance();

		this.markerObject = this.GetComponent<MarkerObject>();
		
		// local

		this._onPlayfield = false;

		this.Acknowledged = false;
	}

	private void Update() {

		// The playfield may refuse an acknowledgement, so the request is repeated every frame
		// while on the playfield.
		if (this.OnPlayfield && !this.Acknowledged) {

			this.RequestAcknowledgement();
		}

		// A timeout of zero or less turns off removal of hidden markers entirely.
		if (this.gameManager.GamePaused || !this.OnPlayfield || this.markerObject.Detected || this.gameManager.HiddenIngameMarkersTimeout <= 0f) {
		
			return;
		}

		this.timeoutCountdown -= Time.deltaTime;

		if (this.timeoutCountdown <= 0f) {
	
			this.markerObject.MakeUnrequired();

			this.OnPlayfield = false;
		}
	}
	
	#endregion

	#region logic
	
	private void RequestAcknowledgement() {
	
		if (!this.OnPlayfield || this.Acknowledged) {

			return;
		}
		
		// acknowledge

		if (this.gameManager.PlayField.RequestAcknowledgement()) {

			this.Acknowledged = true;
		}
	}
	
	private void FreeAcknowledgement() {

		if (!this.Acknowledged) {

			return;
		}
	
		// Freed only when held, so each granted request is released once.
		this.gameManager.PlayField.FreeAcknowledgement();
		
		this.Acknowledged = false;
	}
	
	public bool OnPlayfield {
		get { return this._onPlayfield; }
		// Only a real change triggers acknowledgement handling, so the repeated assignments from
		// UpdateStatus never request or free twice.
		set {

			// return if no actual assignment

			if (this._onPlayfield == value) {

				return;
			}
			
			// actual assignment

			this._onPlayfield = value;
			
			// acknowledge	
			
			if (this.OnPlayfield && !this.Acknowledged) {

				this.RequestAcknowledgement();
			}
			
			// unacknowledge	
			
			if (!this.OnPlayfield && this.Acknowledged) {

				this.FreeAcknowledgement();
			}
		}
	}

	public bool Acknowledged { get; set; }

	public void UpdateStatus() {
	
		// out-of-the-box-marker
	
		if (this.NeedToExitThroughSide) {

			// With NeedToExitThroughSide, being inside the field makes the marker required and
			// being outside unrequires it, so leaving the field area, rather than losing
			// detection, releases it.
			if (this.gameManager.PlayField.IsOnPlayField(this.transform.position)) {
				
				if (!this.markerObject.Required) {

					this.markerObject.MakeRequired(false);
				}
			}
			else {
				
				if (this.markerObject.Required) {

					this.markerObject.MakeUnrequired();
				}
			}
		}
		
		// InPlay

		if (this.markerObject.Detected || this.markerObject.Required) {
	
			this.OnPlayfield = this.gameManager.PlayField.IsOnPlayField(this.transform.position);
		
		} else {
			
			// This branch only runs when the marker is neither detected nor required, so
			// OnPlayfield becomes false here.
			this.OnPlayfield = this.markerObject.Required;
		}
		
		// activeObject

		if (this.markerObject.Detected) {

			this.timeoutCountdown = this.gameManager.HiddenIngameMarkersTimeout;
		}
	}

	/// <summary>
	/// Has the same effect as the timeout: the marker is unrequired and dropped from the playfield,
	/// which frees any acknowledgement it holds.
	/// </summary>
	public void RemoveFromPlayfield() {
	
		this.markerObject.MakeUnrequired();

		this.OnPlayfield = false;
	}

	#endregion
}
