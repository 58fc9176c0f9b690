/*
 * Controls an entity instantiated from a prefab instead of one on the marker's own object. The
 * entity is shown only while the marker is required, or while it is detected if it need not exit
 * through the side. With preserveObject, the entity is created once in Awake and, when hidden,
 * only taken out of use and off the playfield. Otherwise it is created on show and destroyed on
 * hide. The base Update runs only while the entity is shown.
 */
using UnityEngine;

[RequireComponent(typeof(ControlMarker))]
internal class DetachedControllableEntityController : AbstractEntityController
{
	#region members

	private bool _show;
	
	[SerializeField] private ControllableEntity controllableEntityPrefab;

	[SerializeField] private bool preserveObject = true;
	
	#endregion

	#region MonoBehaviour
	
	protected override void Awake() {
		
		// parent
		
		base.Awake();
		
		// local
		
		this._show = false;
		
		if (this.preserveObject) {
			
			this.CreateControllableEntity();
		}
	}
	
	protected override void Update() {
		
		// visibility
		
		this.Show = markerObject.Required || !controlMarker.NeedToExitThroughSide && markerObject.Detected;
		
		if (!this.Show) {
			
			return;
		}
		
		// parent
		
		base.Update();
	}
	
	#endregion

	#region logic
	
	public bool Show {
		get { return this._show; }
		set {
			
			// return if no actual assignment
			
			if (this._show == value) {
				
				return;
			}
			
			// actual assignment
			
			this._show = value;
			
			// A preserved entity needs nothing on show, because the base Update re-adds it to the
			// playfield once the marker qualifies again.
			if (this.preserveObject) {
				
				if (!this._show) {
					
					// tell object that its about to hide
					
					this.controllableEntity.InUse = false;
					
					// tell playfield
					
					this.gameManager.PlayField.RemoveEntity(this.controllableEntity.GetComponent<Entity>());
				}
			}
			else {
				
				if (this._show) {
				
					this.CreateControllableEntity();
				}
				else {
				
					this.DestroyControllableEntity();
				}
			}
		}
	}

	private void CreateControllableEntity() {
		
		// create gameobject
		
		this.controllableEntity = ((GameObject) Instantiate(this.controllableEntityPrefab.gameObject)).GetComponent<ControllableEntity>();
		
		// move the controllable entity far away
		
		this.controllableEntity.transform.position = new Vector3(0f, 0f, -100f);
		
		this.controllableEntity.transform.rotation = Quaternion.identity;
		
		this.controllableEntity.InUse = false;
	}
	
	private void DestroyControllableEntity() {
		
		// tell object that its about to hide
		
		this.controllableEntity.InUse = false;
		
		// tell playfield
		
		this.gameManager.PlayField.RemoveEntity(this.controllableEntity.GetComponent<Entity>());
		
		// destroy the gameobject
		
		GameObject.Destroy(this.controllableEntity.gameObject);
		
		// Cleared so the next show creates a fresh entity. The Show check in Update keeps the base
		// Update from running while it is null.
		this.controllableEntity = null;
	}
	
	#endregion
}
