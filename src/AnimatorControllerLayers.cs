/// <summary>
/// Animator layer indices: BASE is the base layer, AUX the game-control layer that
/// SurrealNavAgent.SetGameControlState plays on every client.
/// </summary>
public enum AnimatorControllerLayers
{
    BASE = 0,
    AUX = 5,
}
