using UnityEngine;

/// <summary>
/// The paused game with the console open: runs the console commands and starts or resumes the
/// game when the console is taken away. Tracks markers like StateBeforeStart.
/// </summary>
public class StateMenu : StateBeforeStart
{
    private const float SizeStep = 0.1f;

    public bool NewGameRequested
    {
        get; set;
    }

    public override void Initialize()
    {
        base.Initialize();
        NewGameRequested = true;

        arConsoleManager.AddConsoleCommand(ARConsoleManager.ConsoleCommandType.RestartGame, RestartGame);
        arConsoleManager.AddConsoleCommand(ARConsoleManager.ConsoleCommandType.IncrementSize, IncrementSize);
        arConsoleManager.AddConsoleCommand(ARConsoleManager.ConsoleCommandType.DecrementSize, DecrementSize);
        arConsoleManager.AddConsoleCommand(ARConsoleManager.ConsoleCommandType.ToggleCalibration, ToggleCalibration);
        arConsoleManager.AddConsoleCommand(ARConsoleManager.ConsoleCommandType.FlipCameraHorizontal, FlipCameraHorizontal);
        arConsoleManager.AddConsoleCommand(ARConsoleManager.ConsoleCommandType.FlipCameraVertical, FlipCameraVertical);
        arConsoleManager.AddConsoleCommand(ARConsoleManager.ConsoleCommandType.ToggleSpeaker, ToggleSpeaker);
        arConsoleManager.ConsoleDeactivatedEvent += ConsoleDeactivated;
    }

    public override void Activate()
    {
        if (!gameManager.DebugAllowNonConsoleMarkersInMenuState)
        {
            gameManager.GamePaused = true;
        }
        UpdateGameStartText();
    }

    /// <summary>
    /// The menu stays current until the console is taken away.
    /// </summary>
    public override void AfterARUpdate()
    {
    }

    /// <summary>
    /// Shows how to start the game while the menu is current.
    /// </summary>
    public void UpdateGameStartText()
    {
        gameManager.PlayField.HowToStartText.SetActive(gameManager.CurrentState == this);
    }

    private void ConsoleDeactivated()
    {
        if (gameManager.CurrentState != this)
        {
            return;
        }

        if (NewGameRequested)
        {
            gameManager.PreludeNewGame();
        }
        else
        {
            gameManager.PreludeResumedGame();
        }
    }

    private void RestartGame()
    {
        gameManager.InitializeNewGame();
        NewGameRequested = true;
    }

    private void IncrementSize()
    {
        gameManager.PlayField.Scale += SizeStep;
    }

    private void DecrementSize()
    {
        gameManager.PlayField.Scale -= SizeStep;
    }

    /// <summary>
    /// Freezes the origin, so its marker can be taken away while the field stays.
    /// </summary>
    private void ToggleCalibration()
    {
        arManager.UpdateOriginMarker = !arManager.UpdateOriginMarker;
        arConsoleManager.HighlightButton(ARConsoleManager.ConsoleCommandType.ToggleCalibration,
                !arManager.UpdateOriginMarker);
    }

    private void FlipCameraHorizontal()
    {
        FlipCamera.FindInstance().ToggleFlipX();
        gameManager.PlayField.FlipTextsX();
    }

    private void FlipCameraVertical()
    {
        FlipCamera.FindInstance().ToggleFlipY();
        gameManager.PlayField.FlipTextsY();
    }

    private void ToggleSpeaker()
    {
        AudioListener.volume = AudioListener.volume > 0 ? 0 : 1;
        arConsoleManager.HighlightButton(ARConsoleManager.ConsoleCommandType.ToggleSpeaker,
                AudioListener.volume == 0);
    }
}
