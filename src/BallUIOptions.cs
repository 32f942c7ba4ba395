/// <summary>
/// Controls of the bowling game UI. The value is sent as the bowling move of the
/// "BowlingMoveBroadcast" RPC, whose receiver casts it to SurrealNavAgent.BowlingMove.
/// </summary>
public enum BallUIOptions
{
    Bowl = (int)SurrealNavAgent.BowlingMove.bowling_throw1,
}
