/// <summary>
/// Ball indices on the table; the white (cue) ball is index 0.
/// </summary>
public enum BilliardsBall
{
    white = 0,
}
