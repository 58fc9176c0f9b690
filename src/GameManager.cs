/*
 * Central game controller that waits for the ARManager to initialize, then routes every AR update
 * and marker detection callback to whichever State object is current. It owns the four states,
 * switches between them with Deactivate and Activate, and builds each new PlayField under the AR
 * origin marker, keeping camera flip and play field scale across restarts. Starting or resuming a
 * game runs a once-per-second countdown through Invoke that console activation can cancel. OnGUI
 * shows debug read-outs in development builds and an exit hint while in the before-start or menu
 * state. Other components reach it through FindInstance and read its tuning values through
 * getters.
 */
using UnityEngine;
using System;

/// <summary>
/// this should get instantiated only once at the beginning.
/// </summary>
public class GameManager : MonoBehaviour 
{
    public delegate void GameStartedDelegate();
    /// <summary>
    /// Raised by InitializeNewGame each time a new PlayField has been created.
    /// </summary>
    public event GameStartedDelegate EventGameStarted;
    
    [SerializeField]
    private GameObject playfieldPrefab;
    [SerializeField]
    private FlexibleColorAssignment flexibleColorAssignment;
    [SerializeField]
    private float controllableGameEntityMoveSpeed = 40;
    [SerializeField]
    private float controllableGameEntityRotateSpeed = 500;
    [SerializeField]
    private float controllableGameEntityMinimalPositionDistance = 0.1f;
    [SerializeField]
    private Vector3 playfieldOffset = new Vector3(-8, 0, -6.5f);
    [SerializeField]
    private float laserRenderStrengthMultiplier = 2;
    [SerializeField]
    private float timeToShowNextWaveIndicator;
    [SerializeField]
    private float hiddenIngameMarkersTimeout = 5;
    [SerializeField]
    private GUISkin defaultGuiSkin;
    [SerializeField]
    private bool debugSkipConsole;
    [SerializeField]
    private bool debugGameOverDeactivated;
    [SerializeField]
    private bool debugAllowNonConsoleMarkersInMenuState;
    [SerializeField]
    private int delayBeforeNewGameStarts = 6;
    [SerializeField]
    private string newGameStartsText = "New game starting ... ";
    [SerializeField]
    private int delayBeforeGameResumes = 3;
    [SerializeField]
    private string resumedGameStartsText = "Game resuming ... ";
    [SerializeField]
    private bool cheatCodesActive = true;
    [SerializeField]
    private float cheatEnhanceLaserStrength = 2;
    
    private ARManager arManager;
    private ARConsoleManager arConsoleManager;
    
    /// <summary>
    /// Seconds still to show in the start countdown; it is above zero only while a prelude is
    /// counting down, which ConsoleActivatedListener checks.
    /// </summary>
    private int timeBeforeCurrentGameStarts;
    private string currentGameStartsText;
    
    private State currentState;
    private StateBeforeStart beforeStartState;
    private StateMenu menuState;
    private StatePlay playState;
    private StateSkipConsoleInitialization skipConsoleInitializationState;
    
    private PlayField playField;
    private MusicPlayer musicPlayer;
    /// <summary>
    /// Set by console activation during a countdown and consumed by the next PreludeGameRecursive
    /// tick, which ends the countdown.
    /// </summary>
    private bool cancelNewGamePrelude;
    
    public float ControllableGameEntityMoveSpeed
    {
        get { return controllableGameEntityMoveSpeed; }
    }

    public float ControllableGameEntityRotateSpeed
    {
        get { return controllableGameEntityRotateSpeed; }
    }

    public float ControllableGameEntityMinimalPositionDistance
    {
        get { return controllableGameEntityMinimalPositionDistance; }
    }

    public float LaserRenderStrengthMultiplier
    {
        get { return laserRenderStrengthMultiplier; }
    }
    
    public State CurrentState
    {
        get { return currentState; }
    }
    
    public StatePlay PlayState
    {
        get { return playState; }
    }
    
    public StateMenu MenuState
    {
        get { return menuState; }
    }
    
    public StateBeforeStart BeforeStartState
    {
        get { return beforeStartState; }
    }

    public PlayField PlayField
    {
        get { return playField; }
    }
    
    public bool DebugSkipConsole
    {
        get { return debugSkipConsole; }
    }

    public bool GamePaused
    {
        get; set;
    }

    public bool GameOver
    {
        get; set;
    }

    public bool GameStopped
    {
        // True while the game is either paused or over.
        get { return GamePaused || GameOver; }
    }
    
    public float TimeToShowNextWaveIndicator
    {
        get { return timeToShowNextWaveIndicator; }
    }

    public bool DebugGameOverDeactivated
    {
        // Both debug getters are false in release builds even if the field were still set.
        get { return Debug.isDebugBuild && debugGameOverDeactivated; }
    }
    
    public bool DebugAllowNonConsoleMarkersInMenuState
    {
        get { return Debug.isDebugBuild && debugAllowNonConsoleMarkersInMenuState; }
    }
    
    public float HiddenIngameMarkersTimeout
    {
        get { return hiddenIngameMarkersTimeout; }
    }

    public GUISkin DefaultGuiSkin
    {
        get { return defaultGuiSkin; }
    }

    public bool CheatCodesActive
    {
        get { return cheatCodesActive; }
    }

    public float CheatEnhanceLaserStrength
    {
        get { return cheatEnhanceLaserStrength; }
    }

    /// Wait for the ARManager to initialize the ARCamera first
    void Awake()
    {
        arManager = ARManager.FindInstance();
        // Initialize runs only once the ARManager is ready, so states, playField and the other
        // managers stay null until then.
        arManager.CallWhenInitialized(Initialize);
    }

    /// <summary>
    /// Initializes all possible states, subscribes methods to events
    /// </summary>
    private void Initialize()
    {
        arConsoleManager = ARConsoleManager.FindInstance();
        musicPlayer = MusicPlayer.FindInstance();
        
        if (!Debug.isDebugBuild)
        {
            // don't need these while running a release
            debugAllowNonConsoleMarkersInMenuState = false;
            debugGameOverDeactivated = false;
            // Clearing the fields as well keeps direct uses such as debugSkipConsole in Initialize
            // from seeing debug values in a release build.
            debugSkipConsole = false;
        }
        
        // subscribe to ARManager events
        arManager.EventBeforeUpdate += BeforeARUpdate;
        arManager.EventAfterUpdate += AfterARUpdate;
        // These two are plain delegate assignments and replace any earlier handler, unlike the
        // events above and below that are added to.
        arManager.DelegateAcknowledgeNewRecognition = AcknowledgeNewRecognition;
        arManager.DelegateAcknowledgeUpdate = AcknowledgeUpdate;
        arManager.EventDetectionStarted += DetectionStarted;
        arManager.EventDetectionUpdated += DetectionUpdated;
        arManager.EventDetectionEnded += DetectionEnded;
        // subscribe to ARConsoleManager events
        arConsoleManager.ConsoleActivatedEvent += ConsoleActivatedListener;

        // initialize states and set default
        beforeStartState = new StateBeforeStart();
        beforeStartState.Initialize();
        
        menuState = new StateMenu();
        menuState.Initialize();
        
        playState = new StatePlay();
        playState.Initialize();
        
        skipConsoleInitializationState = new StateSkipConsoleInitialization();
        skipConsoleInitializationState.Initialize();
        
        // In debug builds the console setup can be skipped by starting in the skip-console state
        // instead of the before-start state.
        if (debugSkipConsole)
        {
            SwitchToState(skipConsoleInitializationState);
        }
        else
        {
            SwitchToState(beforeStartState);
        }
        
        // Called after the first state switch, so that state's Activate runs while PlayField is
        // still null.
        InitializeNewGame();
        
        // playField wasn't instantiated until now, call GameStartsText from here
        playField.GameStartsText.SetActive(false);
    }

    private void ConsoleActivatedListener()
    {
        // Only a running countdown can be cancelled; after it finishes the value stays below 1 and
        // console activation has no effect.
        if (timeBeforeCurrentGameStarts > 0)
        {
            cancelNewGamePrelude = true;
        }
    }
    
    public void PreludeNewGame()
    {
        // Each prelude variant sets its own length and text, then both share PreludeGame.
        timeBeforeCurrentGameStarts = delayBeforeNewGameStarts;
        currentGameStartsText = newGameStartsText;
        PreludeGame();
    }
    
    public void PreludeResumedGame()
    {
        timeBeforeCurrentGameStarts = delayBeforeGameResumes;
        currentGameStartsText = resumedGameStartsText;
        PreludeGame();
    }
    

    private void PreludeGame()
    {
        PlayField.HowToStartText.SetActive(false);
        playField.GameStartsText.SetActive(true);

        // invoke method directly and then every second
        Invoke("PreludeGameRecursive", 0);
    }
    
    private void PreludeGameRecursive()
    {   
        if (cancelNewGamePrelude)
        {
            // Resets the flag and ends the chain without rescheduling, so the game does not start.
            cancelNewGamePrelude = false;
            return;
        }
        
        // if countdown is over, actually start the game
        if (timeBeforeCurrentGameStarts < 1)
        {
            playField.GameStartsText.SetActive(false);
            SwitchToState(playState);
            // The play state is entered first, then the menu's pending new-game request is
            // cleared.
            menuState.NewGameRequested = false;
            return;
        }

        // Post-decrement shows the current value before lowering it: with a delay of 6 the text
        // shows 6 down to 1, and the seventh tick starts the game.
        playField.GameStartsText.GetComponent<TextMesh>().text = 
                currentGameStartsText + timeBeforeCurrentGameStarts--;
        
        // invoke method again in a second
        Invoke("PreludeGameRecursive", 1);
    }
    
    public void InitializeNewGame()
    {
        // The camera is forced to FlipX true and FlipY false while the new play field is built,
        // and the saved flags are restored at the end.
        FlipCamera flipCamera = FlipCamera.FindInstance();
        bool cameraWasFlippedY = flipCamera.FlipY;
        bool cameraWasFlippedX = flipCamera.FlipX;
        flipCamera.FlipX = true;
        flipCamera.FlipY = false;

        // The first game uses scale 1; later games reuse the scale of the play field being
        // replaced.
        float playfieldScale = 1;
        
        if (playField != null)
        {
            playfieldScale = playField.Scale;
            
            ControlMarker[] controlMarkers = (ControlMarker[])FindSceneObjectsOfType(typeof(ControlMarker));
            foreach(ControlMarker controlMarker in controlMarkers)
            {
                // Control markers are detached before the old play field is destroyed.
                controlMarker.RemoveFromPlayfield();
            }
            
            Destroy(playField.gameObject);
        }
        
        GameOver = false;
        if (!DebugAllowNonConsoleMarkersInMenuState)
        {
            // Without the debug override a new game starts paused; GamePaused is not set to false
            // here.
            GamePaused = true;
        }
        
        CreateNewPlayField();

        // Null when nothing has subscribed.
        if (EventGameStarted != null)
        {
            EventGameStarted();
        }
        
        // These resets run after the new PlayField exists and the event has been raised.
        playState.ResetState();
        menuState.UpdateGameStartText();
        musicPlayer.NewGameWasInitialized();
        ARConsoleManager.FindInstance().DeactivateButton(ARConsoleManager.ConsoleCommandType.RestartGame);
        // restore flipping parameters
        if (!cameraWasFlippedX)
        {
            // Toggling back from the forced FlipX true restores an unflipped camera, and the new
            // play field's texts are flipped to match.
            flipCamera.ToggleFlipX();
            playField.FlipTextsX();
        }
        if (cameraWasFlippedY)
        {
            // Likewise restores a flipped Y axis from the forced false value.
            flipCamera.ToggleFlipY();
            playField.FlipTextsY();
        }
        playField.Scale = playfieldScale;
    }
    
    public void GameUpdate(float elapsedGameTime)
    {
        playField.GameUpdate(elapsedGameTime);
    }
    
    private void CreateNewPlayField()
    {
        playField = ((GameObject)Instantiate(playfieldPrefab)).GetComponent<PlayField>();
        // Parenting to the AR origin marker makes the play field follow that marker, placed at
        // playfieldOffset, by default (-8, 0, -6.5), with no rotation.
        playField.transform.parent = arManager.OriginMarkerObject.transform;
        playField.transform.localPosition = playfieldOffset;
        playField.transform.localRotation = Quaternion.identity;
    }

    /// <summary>
    /// Method of the "BeforeUpdate" subscription of ARManager
    /// </summary>
    private void BeforeARUpdate()
    {
        // The AR callbacks below all forward to the current state, so behavior changes only by
        // switching states.
        currentState.BeforeARUpdate();
    }
    
    /// <summary>
    /// Method of the "AfterUpdate" subscription of ARManager
    /// </summary>
    private void AfterARUpdate()
    {
        // exit when console is active and exit button is enabled
        if (CanExitTheGame
                && Input.GetButtonDown("ExitWhileConsoleIsOpen"))
        {
            // Quits only when CanExitTheGame holds, that is in the before-start or menu state and
            // not in a web player.
            Application.Quit();
        }
        
        currentState.AfterARUpdate();
    }

    private bool AcknowledgeNewRecognition(MarkerObject markerObject)
    {
        // The current state's answer decides whether ARManager accepts the new recognition.
        return currentState.AcknowledgeNewRecognition(markerObject);
    }
    
    private bool AcknowledgeUpdate(MarkerObject markerObject)
    {
        return currentState.AcknowledgeUpdate(markerObject);
    }

    public void DetectionStarted(MarkerObject markerObject)
    {
        currentState.DetectionStarted(markerObject);
    }

    public void DetectionUpdated(MarkerObject markerObject)
    {
        currentState.DetectionUpdated(markerObject);
    }

    public void DetectionEnded(MarkerObject markerObject)
    {
        currentState.DetectionEnded(markerObject);
    }
    
    public void SwitchToState(State newState)
    {
        if (newState == null)
        {
            // A null state is rejected with an exception before the current state is touched.
            throw new System.Exception("Cannot set GameManager.state to an empty state");
        }

        if (currentState != null)
        {
            // The old state is deactivated before the new one activates; switching to the same
            // state deactivates and reactivates it.
            currentState.Deactivate();
        }
        
        currentState = newState;
        currentState.Activate();
    }
    
    public Color GetColor(FlexibleColor flexibleColor)
    {
        return flexibleColorAssignment.GetColor(flexibleColor);
    }
    
    /// <summary>
    /// draws indicator to remember how to exit game
    /// </summary>
    public void OnGUI()
    {
        // Development builds show the game's and the tracker's debug read-outs.
        if (Debug.isDebugBuild && playField != null)
        {
            // Fills the top half of the screen with this class's and the ARManager's debug text;
            // the playField check keeps GetDebugString from running before a play field exists.
            GUI.Label(new Rect(0, 0, Screen.width, Screen.height / 2), GetDebugString() + "\n" + arManager.GetDebugString());
        }

        if (!CanExitTheGame)
        {
            return;
        }

        GUI.skin = defaultGuiSkin;
        string text = "Press Escape to exit the game.";
        Vector2 size = GUI.skin.label.CalcSize(new GUIContent(text));
        // Centers the hint horizontally and places it against the bottom edge using its measured
        // size.
        Rect rect = new Rect(Screen.width / 2 - size.x / 2,
                Screen.height - size.y, size.x, size.y);
        GUI.skin.box.alignment = TextAnchor.MiddleCenter;
        GUI.Label(rect, text);
    }
    
    /// <summary>
    /// true if you're able to exit the game, shows OnGUI indicator
    /// </summary>
    protected bool CanExitTheGame
    {
        // Exiting is offered only outside the web player and only in the before-start or menu
        // state.
        get { return !Application.isWebPlayer 
                    && (currentState == beforeStartState || currentState == menuState); }
    }
    
    public string GetDebugString()
    {
        // Shows used over allowed control markers, then the current state's own debug text.
        return "Control Markers: " + playField.UsedControlMarkers
                + "/" + playField.AllowedControlMarkers + "\n" + currentState.GetDebugString();
    }

    public static GameManager FindInstance()
    {
        return UnityHelper.FindFirstActiveInstance<GameManager>();
    }
}
