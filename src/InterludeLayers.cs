/// <summary>
/// Animator layer indices of the interlude states (same numbers as SurrealNavAgent.BaseLayer,
/// GameControlLayer and TalkingHeadLayer).
/// </summary>
public enum InterludeLayers
{
    BaseInterludeLayer = 0,
    GameInterludeLayer = 5,
    TalkingInterludeLayer = 6,
}
