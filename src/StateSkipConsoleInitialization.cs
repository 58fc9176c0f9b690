/// <summary>
/// Development shortcut: starts a new game on the first AR update, with no console.
/// </summary>
public class StateSkipConsoleInitialization : State
{
    private bool gameStarted;

    public override void AfterARUpdate()
    {
        if (gameStarted)
        {
            return;
        }
        gameStarted = true;
        gameManager.PreludeNewGame();
    }
}
