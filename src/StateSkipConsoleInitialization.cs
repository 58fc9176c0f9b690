/// <summary>
/// Development shortcut: starts a new game on the first AR update, with no console. A console
/// laid later opens the menu, as in the normal flow.
/// </summary>
public class StateSkipConsoleInitialization : State
{
    private bool gameStarted;

    public override void AfterARUpdate()
    {
        if (arConsoleManager.ConsoleActive)
        {
            gameManager.SwitchToState(gameManager.MenuState);
            return;
        }
        if (gameStarted)
        {
            return;
        }
        gameStarted = true;
        gameManager.PreludeNewGame();
    }
}
