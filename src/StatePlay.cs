/*
 * Runs the game while it is the current state. After each AR update it adds the frame time to the
 * elapsed game time and passes the total to GameManager.GameUpdate, unless the game is stopped.
 * Marker detection events are passed to the marker's ControlMarker, and bringing the console back
 * switches to the menu state. Initialize must run once before activation so that the console event
 * is subscribed.
 */
using UnityEngine;

/// <summary>
/// The running game: advances the game time and updates the play field each AR update.
/// </summary>
public class StatePlay : State
{
    public float ElapsedGameTime
    {
        get; private set;
    }

    public override void Initialize()
    {
        base.Initialize();
        // The handler stays subscribed in every state, so ConsoleActivated checks that this state
        // is current.
        arConsoleManager.ConsoleActivatedEvent += ConsoleActivated;
    }

    public void ResetState()
    {
        // Only the clock is reset here.
        ElapsedGameTime = 0;
    }

    public override void Activate()
    {
        gameManager.GamePaused = false;
        arConsoleManager.ActivateButton(ARConsoleManager.ConsoleCommandType.RestartGame);
    }

    public override void AfterARUpdate()
    {
        // Stopped frames add no time, so the game clock holds while the game is stopped.
        if (gameManager.GameStopped)
        {
            return;
        }

        if (gameManager.CheatCodesActive && Input.GetButtonDown("CheatEnhanceLaserStrength"))
        {
            gameManager.PlayField.BaseEntity.LaserPower *= gameManager.CheatEnhanceLaserStrength;
        }

        // For example, 50 updates of 0.02 seconds each add 1.0 second.
        ElapsedGameTime += Time.deltaTime;
        gameManager.GameUpdate(ElapsedGameTime);
    }

    public override void DetectionStarted(MarkerObject markerObject)
    {
        UpdateControlMarker(markerObject);
    }

    public override void DetectionUpdated(MarkerObject markerObject)
    {
        UpdateControlMarker(markerObject);
    }

    public override void DetectionEnded(MarkerObject markerObject)
    {
        UpdateControlMarker(markerObject);
    }

    private void UpdateControlMarker(MarkerObject markerObject)
    {
        // Console buttons and other markers without a ControlMarker are ignored.
        ControlMarker controlMarker = markerObject.GetComponent<ControlMarker>();
        if (controlMarker != null)
        {
            controlMarker.UpdateStatus();
        }
    }

    /// <summary>
    /// Bringing the console back pauses the game.
    /// </summary>
    private void ConsoleActivated()
    {
        if (gameManager.CurrentState == this)
        {
            gameManager.SwitchToState(gameManager.MenuState);
        }
    }

    public override string GetDebugString()
    {
        // Gives, for example, "StatePlay 12.3s" on the first line, followed by the play field's
        // counts.
        return base.GetDebugString() + " " + ElapsedGameTime.ToString("0.0") + "s\n"
                + gameManager.PlayField.GetDebugString();
    }
}
