using UnityEngine;
using System.Collections.Generic;
using System.Linq;

/// <summary>
/// Collects ARConsoleButton markers and runs the registered command when exactly one button is
/// covered while the console is active and at rest.
/// </summary>
public class ARConsoleManager : MonoBehaviour {
	
	// Types of commands
	public enum ConsoleCommandType { // Make sure the casing is correct (everything in-code uses CamelCase)
		IncrementSize, DecrementSize, ToggleCalibration, FlipCameraHorizontal, FlipCameraVertical, RestartGame, ToggleSpeaker
	}

	ARManager arManager;
	List<ARConsoleButton> arButtons;
	
	// Prefabs
	[SerializeField]
	GameObject defaultButtonPrefab = null;
	public GameObject DefaultButtonPrefab {
		get { return defaultButtonPrefab; }
	}
	[SerializeField]
	GameObject defaultHighlightButtonPrefab = null;
	public GameObject DefaultHighlightButtonPrefab {
		get { return defaultHighlightButtonPrefab; }
	}
	
	[SerializeField]
	float reactionDelayAfterMoving = 1.0f;
	public float ReactionDelayAfterMoving {
		get { return reactionDelayAfterMoving; }
	}
	
	public delegate void OnCommand();
	Dictionary<ConsoleCommandType, OnCommand> consoleCommands;
	Dictionary<ConsoleCommandType, OnCommand> ConsoleCommands {
		get { return consoleCommands; }
	}
	
	// for the game to use if necessary
	public OnCommand ConsoleActivatedEvent;
	public OnCommand ConsoleDeactivatedEvent;
	
	// Enables the console when all buttons can be seen, disables it when none can be seen
	bool consoleActive = false;
	public bool ConsoleActive {
		get { return consoleActive; }
		set {
			if (value == consoleActive)
				return;
			if (value) {
				if (ConsoleActivatedEvent != null)
					ConsoleActivatedEvent();
			} else {
				if (ConsoleDeactivatedEvent != null)
					ConsoleDeactivatedEvent();
			}
			consoleActive = value;
			arButtons.ForEach(button => button.UpdateStateDependentAppearance() );
		}
	}
	
	float timeNotMoved = 0.0f;
	bool consoleMoving = false;
	
	// Is the console allowed to react to markers?
	public bool ButtonsPushable {
		get {
			return ConsoleActive && !consoleMoving;
		}
	}
	
	void Awake() {
		arButtons = new List<ARConsoleButton>();
		consoleCommands = new Dictionary<ConsoleCommandType, OnCommand>();
		
		arManager = ARManager.FindInstance();
		// Button markers exist only after ARManager has set up, so the list is built from its
		// initialization callback.
		arManager.CallWhenInitialized(Initialize);
	}
	
	void Initialize() {
		// Get a list of all the buttons by subscribing to events of all related markers
		foreach (MarkerObject markerObject in arManager.MarkerObjects) {
			ARConsoleButton arConsoleButton = markerObject.GetComponent<ARConsoleButton>();
			if (arConsoleButton != null) {
				arButtons.Add(arConsoleButton);
				
				// Subscribe to markers
				markerObject.EventDetectionStarted += ButtonDetectionStarted;
				markerObject.EventDetectionEnded += ButtonDetectionEnded;
				markerObject.EventPositionChanged += ButtonPositionChanged;
				
				// Create CommandType in dictionary if it doesn't exist
				if (!ConsoleCommands.ContainsKey(arConsoleButton.CommandType))
					ConsoleCommands.Add(arConsoleButton.CommandType, null);
			}
		}

		// The console starts active only if every button is visible; with no buttons at all, the
		// counts are both zero and it starts active.
		ConsoleActive = (arButtons.Count((button) => { return button.GetComponent<MarkerObject>().Visible; } ) == arButtons.Count);
	}

	// Call this to add console command events
	public void AddConsoleCommand(ConsoleCommandType commandType, OnCommand callback) {
		// Delegate += on a null entry yields just the callback, so both branches end with the
		// callback registered.
		if (!ConsoleCommands.ContainsKey(commandType)) {
			ConsoleCommands[commandType] = callback;
		} else {
			ConsoleCommands[commandType] += callback;
		}
	}
	
	public void DeactivateButton(ConsoleCommandType type) {
		GetButton(type).ButtonActive = false;
	}
	
	public void ActivateButton(ConsoleCommandType type) {
		GetButton(type).ButtonActive = true;
	}
	
	public void HighlightButton(ConsoleCommandType type, bool highlight) {
		GetButton(type).Highlighted = highlight;
	}
	
	/// <summary>
	/// Returns null when no button has this command type, so the activate and highlight helpers
	/// require that one exists.
	/// </summary>
	public ARConsoleButton GetButton(ConsoleCommandType type) {
		foreach (ARConsoleButton button in arButtons)
			if (button.CommandType == type)
				return button;
		return null;
	}
	
	// buttonUpdated
	void ButtonPositionChanged(MarkerObject markerObject) {
		consoleMoving = true;
		timeNotMoved = 0.0f;
	}
	
	// buttonPushed
	void ButtonDetectionEnded(MarkerObject markerObject) {
		int invisibleButtons = arButtons.Count((button) => {
			return !button.GetComponent<MarkerObject>().Visible; } );

		// Only react if exactly one button is covered
		if (ButtonsPushable && invisibleButtons == 1) {
			ARConsoleButton button = markerObject.GetComponent<ARConsoleButton>();
			// The entry always exists for a registered button because Initialize adds every
			// button's command type.
			if (button.ButtonActive && ConsoleCommands[button.CommandType] != null)
				ConsoleCommands[button.CommandType]();
		}

		// Hide the console if no button can be seen
		if (invisibleButtons == arButtons.Count)
			ConsoleActive = false;
	}

	// buttonVisible
	void ButtonDetectionStarted(MarkerObject markerObject) {
		if (arButtons.Count((button) => { return !button.GetComponent<MarkerObject>().Visible; } ) == 0)
			ConsoleActive = true;
	}
	
	void Update() {
		if (!arManager.Initialized)
			return;

		if (consoleMoving) {
			timeNotMoved += Time.deltaTime;
			// The console may react again once no button has moved for reactionDelayAfterMoving
			// seconds.
			if (timeNotMoved > reactionDelayAfterMoving) {
				consoleMoving = false;
			}
		}
	}

	#region Utility methods
	public static ARConsoleManager FindInstance() {
		return UnityHelper.FindFirstActiveInstance<ARConsoleManager>();
	}
	#endregion
}
