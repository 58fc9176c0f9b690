/*
 * Exposes the floor's collider and lets callers fade or hide every child renderer at once. Both
 * setters skip work when the value is unchanged, then apply it to all renderers found under the
 * object at that moment.
 */
using UnityEngine;

internal class Floor : MonoBehaviour
{
	#region properties

	public Collider FloorCollider {
		get { return this.floorCollider; }
	}

	public float Alpha {
		get { return this._alpha; }
		set {
			
			// return if no actual assignment

			if (this._alpha == value) {

				return;
			}
			
			// actual assignment

			this._alpha = value;
			
			// change the color's alpha
			
			foreach (Renderer renderer in this.GetComponentsInChildren<Renderer>()) {
				
				// Reading material gives each renderer its own material instance, so the alpha
				// change affects only this floor.
				Color color = renderer.material.color;
				
				color.a = this._alpha;
				
				renderer.material.color = color;
			}
		}
	}

	public bool Show {
		get { return this._shown; }
		set {
			
			// return if no actual assignment
			
			if (this._shown == value) {
				
				return;
			}
			
			// actual assignment
			
			this._shown = value;
			
			// set visibility
			
			foreach (Renderer renderer in this.GetComponentsInChildren<Renderer>()) {
				
				renderer.enabled = this._shown;
			}
		}
	}

	#endregion

	#region editor members
	
	[SerializeField] private Collider floorCollider;

	#endregion
	
	#region members
	
	/// <summary>
	/// These start values mean that setting Alpha to 1 or Show to true first does nothing.
	/// </summary>
	private float _alpha = 1f;
	
	private bool _shown = true;

	#endregion
}
