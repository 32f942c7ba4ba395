/// <summary>
/// The Facebook side of a three-ball challenge: the challenger's score goes to the invited friend
/// as an app request that carries the challenge, and the result goes back to the challenger.
/// </summary>
public static class ThreeballFacebookChallenges
{
    public static void InviteToChallenge(ThreeballChallenge challenge)
    {
        FBRouter.FBAppRequestUserData userData = new FBRouter.FBAppRequestUserData();
        userData.data = challenge.ToJson();
        string message = "@ challenges you to three-ball: can you clear the table in fewer than @ shots?".F(challenge.challengerId, challenge.challengerShotCount);
        FBRouter.FBInviteFriends(true, "Three-ball challenge", message, new string[] { challenge.inviteeId }, userData, null);
    }

    public static void FinishChallenge(string challengerId, string inviteeId, int challengerShotCount, int inviteeShotCount)
    {
        string message = "@ answered your three-ball challenge: you @ shots, @ @ shots.".F(inviteeId, challengerShotCount, inviteeId, inviteeShotCount);
        FBRouter.FBInviteFriends(true, "Three-ball challenge", message, new string[] { challengerId }, null, null);
    }
}
