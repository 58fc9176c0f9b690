/// <summary>
/// The first state: only console buttons are tracked, and the menu follows once the console is
/// active.
/// </summary>
public class StateBeforeStart : State
{
    public override void AfterARUpdate()
    {
        if (arConsoleManager.ConsoleActive)
        {
            gameManager.SwitchToState(gameManager.MenuState);
        }
    }

    public override bool AcknowledgeNewRecognition(MarkerObject markerObject)
    {
        return IsAllowedMarker(markerObject);
    }

    public override bool AcknowledgeUpdate(MarkerObject markerObject)
    {
        return IsAllowedMarker(markerObject);
    }

    /// <summary>
    /// Console buttons only, so the other markers freeze where they are.
    /// </summary>
    private bool IsAllowedMarker(MarkerObject markerObject)
    {
        return gameManager.DebugAllowNonConsoleMarkersInMenuState
                || markerObject.GetComponent<ARConsoleButton>() != null;
    }
}
