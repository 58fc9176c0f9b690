/*
 * Turns one tracked marker into a console button and keeps its look in step with the marker and
 * with ARConsoleManager. Awake builds a visual child from this button's prefab or the manager's
 * default, plus an optional highlight child, and Start subscribes to the marker's events. Moving
 * the marker blocks the pushed look until it stays still longer than the manager's
 * ReactionDelayAfterMoving. Losing detection counts as pushed and fades the button to half alpha.
 * Which children show depends on the manager's ConsoleActive together with ButtonActive and
 * Highlighted. The manager calls UpdateStateDependentAppearance when the console toggles; the
 * command itself is fired by the manager, not here.
 */
using UnityEngine;

// Dependencies
[RequireComponent(typeof(MarkerObject))]
public class ARConsoleButton : MonoBehaviour {
	
	MarkerObject markerObject;
	ARConsoleManager arConsoleManager;
	
	// Type of command when button is pressed
	[SerializeField]
	ARConsoleManager.ConsoleCommandType commandType;
	/// <summary>
	/// ARConsoleManager keys its command dictionary on this value and finds buttons through it in
	/// GetButton.
	/// </summary>
	public ARConsoleManager.ConsoleCommandType CommandType {
		get { return commandType; }
	}
	
	[SerializeField]
	GameObject buttonPrefab;
	
	GameObject buttonObject;
	GameObject highlightButtonObject;
	
	/// <summary>
	/// Counts seconds of stillness, but only while pushable is false; Update resets pushable once
	/// this passes the delay.
	/// </summary>
	float timeNotMoved = 0.0f;
	/// <summary>
	/// pushable is false just after movement; pushed is true while the marker is not detected.
	/// </summary>
	bool pushable = true;
	bool pushed = false;
	
	bool buttonActive = true;
	/// <summary>
	/// ARConsoleManager.ButtonDetectionEnded skips inactive buttons, and the setter redraws at
	/// once.
	/// </summary>
	public bool ButtonActive {
		get { return buttonActive; }
		set {
			buttonActive = value;
			UpdateStateDependentAppearance();
		}
	}
	
	bool highlighted = false;
	public bool Highlighted {
		get { return highlighted; }
		set {
			highlighted = value;
			UpdateStateDependentAppearance();
		}
	}
	
	void Awake() {
		markerObject = GetComponent<MarkerObject>();
		arConsoleManager = ARConsoleManager.FindInstance();
		
		// Create appearance object as child
		if (buttonPrefab) {
			buttonObject = (GameObject) Instantiate(buttonPrefab, transform.position, buttonPrefab.transform.rotation);
			buttonObject.transform.parent = transform;
			// The child is placed at its prefab's local offset, so the prefab decides where it
			// sits relative to the marker.
			buttonObject.transform.localPosition = buttonPrefab.transform.localPosition;
		} else if (arConsoleManager.DefaultButtonPrefab) {
			buttonObject = (GameObject) Instantiate(arConsoleManager.DefaultButtonPrefab, transform.position, arConsoleManager.DefaultButtonPrefab.transform.rotation);
			// The default prefab keeps this object's world position, because parenting does not
			// move it.
			buttonObject.transform.parent = transform;
		}
		
		if (arConsoleManager.DefaultHighlightButtonPrefab) {
			highlightButtonObject = (GameObject) Instantiate(arConsoleManager.DefaultHighlightButtonPrefab, transform.position, arConsoleManager.DefaultHighlightButtonPrefab.transform.rotation);
			highlightButtonObject.transform.position = new Vector3(transform.position.x, transform.position.y + 3.0f, transform.position.z);
			// The scale is set before parenting, so the parent assignment keeps 0.3 as the world
			// scale.
			highlightButtonObject.transform.localScale = new Vector3(0.3f, 0.3f, 0.3f);
			highlightButtonObject.transform.parent = transform;
		}
	}
	
	void Start() {
		if (markerObject == null) {
			return;
		}
		
		// Subscribe to events
		markerObject.MakeRequired(false);
		markerObject.EventPositionChanged += ButtonPositionChanged;
		markerObject.EventDetectionStarted += DetectionStarted;
		markerObject.EventDetectionEnded += DetectionEnded;
		
		// This draws the initial state, because no event may fire until the marker changes.
		UpdateStateDependentAppearance();
	}
	
	void ButtonPositionChanged(MarkerObject markerObject) {
		// Any movement restarts the stillness timer.
		pushable = false;
		timeNotMoved = 0.0f;
		UpdateStateDependentAppearance();
	}
	
	void DetectionEnded(MarkerObject markerObject) {
		// A marker that is no longer seen is taken to be covered by a hand, which counts as
		// pushed.
		pushed = true;
		UpdateStateDependentAppearance();
	}
	
	void DetectionStarted(MarkerObject markerObject) {
		pushed = false;
		UpdateStateDependentAppearance();
	}
	
	public void UpdateStateDependentAppearance() {
		buttonObject.SetActive(arConsoleManager.ConsoleActive && ButtonActive);
		if (highlightButtonObject)
			highlightButtonObject.SetActive(arConsoleManager.ConsoleActive && Highlighted);
		
		// The button is drawn faded only when it is both still and covered. For example, a button
		// covered right after moving stays at alpha 1 until Update sets pushable.
		if (pushable && pushed) {
			ChangeAlphaOfButtonObject(0.5f);
		}else {
			ChangeAlphaOfButtonObject(1.0f);
		}
	}
	
	void ChangeAlphaOfButtonObject(float alpha) {
		// If the root has its own renderer, only that renderer changes; otherwise every
		// MeshRenderer below it changes.
		if (buttonObject.GetComponent<MeshRenderer>() != null) {
			ChangeAlphaOfMeshRenderer(buttonObject.GetComponent<MeshRenderer>(), alpha);
		} else {
			MeshRenderer[] meshRenderers = buttonObject.GetComponentsInChildren<MeshRenderer>();
			foreach (MeshRenderer meshRenderer in meshRenderers) {
				ChangeAlphaOfMeshRenderer(meshRenderer, alpha);
			}
		}
	}
	
	void ChangeAlphaOfMeshRenderer(MeshRenderer meshRenderer, float alpha) {
		// Color is a struct, so it is read, changed and written back.
		Color newColor = meshRenderer.material.color;
		newColor.a = alpha;
		meshRenderer.material.color = newColor;
	}
	
	void Update() {
		if (!pushable) {
			timeNotMoved += Time.deltaTime;
			// The comparison is strict, so with the default delay of 1.0 the button becomes
			// pushable on the first frame after a full second of stillness.
			if (timeNotMoved > arConsoleManager.ReactionDelayAfterMoving) {
				pushable = true;
				UpdateStateDependentAppearance();
			}
		}
		
		if (Highlighted && highlightButtonObject) {
			// The highlight spins about its own up axis at 250 degrees per second, independent of
			// frame rate.
			highlightButtonObject.transform.Rotate(Vector3.up, Time.deltaTime * 250.0f);
		}
	}
}
