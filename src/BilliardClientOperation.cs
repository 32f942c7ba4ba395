/// <summary>
/// Operation codes a billiards client sends, covering matchmaking, rematches, opponent choice,
/// resignation, timeouts, shots and cue-ball placement.
/// </summary>
public enum BilliardClientOperation
{
    tryToJoinGame = 0,
    cancelJoinRequest = 1,
    requestRematch = 2,
    rejectRematch = 3,
    acceptOpponent = 4,
    rejectOpponent = 5,
    resign = 6,
    endTurnForTimeout = 7,
    endSinglePlayerGame = 8,
    respondToChallenge = 9,
    applyShot = 10,
    whiteballPlacement = 11,
}
