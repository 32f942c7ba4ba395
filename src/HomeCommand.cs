/// <summary>
/// Home-menu choices, with None at -1 below every real command.
/// </summary>
public enum HomeCommand
{
    None = -1,
    NewGame = 0,
    Continue = 1,
    Quit = 2,
}
