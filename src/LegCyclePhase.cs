/// <summary>
/// Four phases a leg passes through during one step of a walk cycle.
/// </summary>
public enum LegCyclePhase
{
    Stance = 0,
    Lift = 1,
    Flight = 2,
    Land = 3,
}
