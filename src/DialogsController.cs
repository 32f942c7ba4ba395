/*
 * Decides which modal dialog, if any, fits the current game state, and shows it through
 * Surreal.ShowMessageBox. MaybeShowDialog checks the cases in a fixed order and shows at most one
 * dialog per call: rematch first, then single-player and threeball endings, then join requests to
 * the host. Each dialog has a matching choice callback that maps the pressed button index to one
 * of the actions given to the constructor. The callback then closes its own box by passing itself
 * and the level to Surreal.CloseMessageBox. Static helpers build the message text for eightball
 * and threeball endings from the players' results, the win reason and the shot counts.
 */
using UnityEngine;
using System.Collections.Generic;

public class DialogsController
{
    /// <summary>
    /// The local player's nickname, compared with player names and challenge ids to choose which
    /// dialog to show and how to word it.
    /// </summary>
    private string nickname;
    private System.Action<string> acceptOpponent;
    private System.Action<string> rejectOpponent;
    private System.Action requestRematch;
    private System.Action rejectRematch;
    private System.Action restartSpGame;
    private System.Action endSpGame;
    private System.Action sendThreeballChallengeInvitation;

    public DialogsController(string nickname, System.Action<string> acceptOpponent, System.Action<string> rejectOpponent, System.Action requestRematch, System.Action rejectRematch, System.Action restartSpGame, System.Action endSpGame, System.Action sendThreeballChallengeInvitation)
    {
        this.nickname = nickname;
        this.acceptOpponent = acceptOpponent;
        this.rejectOpponent = rejectOpponent;
        this.requestRematch = requestRematch;
        this.rejectRematch = rejectRematch;
        this.restartSpGame = restartSpGame;
        this.endSpGame = endSpGame;
        this.sendThreeballChallengeInvitation = sendThreeballChallengeInvitation;
    }
    

    #region DetermineDialogToShow
    /// <summary>
    /// The first branch that matches wins, so a rematch dialog takes precedence over any
    /// single-player ending. The join dialog shows only to the first player in the list, and only
    /// while the game is in progress.
    /// </summary>
    public void MaybeShowDialog(BilliardGameState gameState, CueController cuecontroller)
    {
        // Covers single-player endings that have not reached the gameOver status: any set status
        // other than deadGame where the player at turn has lost. It is only checked after the
        // explicit gameOver branch.
        bool gameOver = gameState.status == BilliardGameState.Status.gameOver || (gameState.status != default(BilliardGameState.Status) && gameState.status != BilliardGameState.Status.deadGame && gameState.GetPlayerAtTurn().gameResult==BilliardGameState.Player.GameResult.loss);
        if (gameState.CanRequestOrRejectRematch(this.nickname))
        {
            ShowGameOverDialog(gameState, this.nickname);
        }
        else if ((BilliardGameState.Mode.singlePlayer == gameState.mode) && (BilliardGameState.Status.gameOver == gameState.status))
        {
            // A threeball challenge takes over the ending; without one, the end dialog shows only
            // to a participant.
            if (null != gameState.threeballChallenge)
            {
                this.HandleThreeballChallengeGameOver(gameState.threeballChallenge);
            }
            else if (gameState.IsParticipant(this.nickname))
            {
                this.ShowEndSpGameDialog();
            }
        }
        else if (BilliardGameState.Mode.singlePlayer == gameState.mode && gameOver)
        {
            this.ShowEndSpGameDialog();
        }
        else if (gameState.mode != default(BilliardGameState.Mode) && gameState.IsGameInProgress() && this.nickname == gameState.players[0].name)
        {
            // Only the first pending requester is asked about in each call; the others wait for
            // later calls.
            List<string> requesters = gameState.GetRequesters();

            if (requesters.Count > 0)
            {
                this.ShowAllowOtherPlayerToJoinGameDialog(requesters[0], cuecontroller);
            }
        }
    }

    #endregion

    #region Threeball

    private void CancelGameOverDialog()
    {
        Debug.LogError("we dont have a cancel game over dialog");
    }

    /// <summary>
    /// Choice 0 is the first button, Send Challenge!; any other choice, Cancel included, falls back
    /// to the single-player end dialog.
    /// </summary>
    void SendChallengeChoice(MessageBox.MessageBoxLevel mbLevel, string strKey, int iChoice, string EnteredText = null)
    {
        if (iChoice == 0)
        {
            this.sendThreeballChallengeInvitation();
        }
        else
        {
            this.ShowEndSpGameDialog();
        }

        Surreal.CloseMessageBox(SendChallengeChoice, mbLevel);
    }

    private void HandleThreeballChallengeGameOver(ThreeballChallenge threeballChallenge)
    {
        // The challenger is offered to send the challenge, the invitee sees the final comparison,
        // and any other nickname gets no dialog.
        string inviteeUsername = threeballChallenge.inviteeId;
        if (this.nickname == threeballChallenge.challengerId)
        {
            if (null == threeballChallenge.inviteeId)
            {
                Debug.LogError("Challenger set but no invitee!");
            }

            if (null == threeballChallenge.challengerShotCount)
            {
                Debug.LogError("Challenger set but no challenger shot count found!");
            }

            int challengerShotCount = threeballChallenge.challengerShotCount.Value;

            string message = string.Format("You finished your game with @ shots.\n\nLet's send the challenge to @!".F(challengerShotCount, inviteeUsername));

            // OKCancel with custom button labels; SendChallengeChoice receives the pressed index.
            Surreal.ShowMessageBox(
                this.SendChallengeChoice
                , string.Empty
                , message
                , inviteeUsername
                , null
                , MessageBox.MessageBoxType.OKCancel //sends challenge
                , MessageBox.MessageBoxLevel.Important
                , MessageBox.MessageBoxIcon.Question
                , "Send Challenge!,Cancel"
                , "#736c40"
                , null
            );
        }
        else if (this.nickname == threeballChallenge.inviteeId)
        {
            this.CompleteThreeballChallenge(threeballChallenge);
        }
    }

    private void CompleteThreeBallChallengeChoice(MessageBox.MessageBoxLevel mbLevel, string strKey, int iChoice, string EnteredText = null)
    {
        Surreal.CloseMessageBox(this.CompleteThreeBallChallengeChoice, mbLevel);
    }

    /// <summary>
    /// Shown to the invitee. The invitee's count goes into the first parameter of
    /// GetThreeballGameOverMessage, which labels it YOU, and the challenger's count becomes the
    /// opponent. With no game state there is no win reason, so the result rests on the shot counts
    /// alone.
    /// </summary>
    private void CompleteThreeballChallenge(ThreeballChallenge c)
    {
        if (null == c.inviteeId)
        {
            Debug.LogError("invitee undefined");
        }

        if (null == c.challengerId)
        {
            Debug.LogError("challenger undefined");
        }

        if (null == c.inviteeShotCount)
        {
            Debug.LogError("inviteeShotCount undefined");
        }

        if (null == c.challengerShotCount)
        {
            Debug.LogError("challengerShotCount undefined");
        }

        PlayerWithPoints opponent = new PlayerWithPoints(c.inviteeId, c.inviteeShotCount.Value);
        PlayerWithPoints local = new PlayerWithPoints(c.challengerId, c.challengerShotCount.Value);
        string gameOverMessage = DialogsController.GetThreeballGameOverMessage(opponent, local, null);



        Surreal.ShowMessageBox(this.CompleteThreeBallChallengeChoice
            , gameOverMessage
            , string.Empty
            , Hotspot.SurrealPlayerName// pass surreal as "opponent", since the two players are using the same device
            , null
            , MessageBox.MessageBoxType.OK
            , MessageBox.MessageBoxLevel.Important
            , MessageBox.MessageBoxIcon.Information
            , null // no custom buttons
            , null // no custom buttons
            , null
        );
    }

    #endregion

    #region Other players trying to join a game

    /// <summary>
    /// strKey is passed on as the requester's name, which ShowAllowOtherPlayerToJoinGameDialog
    /// supplies in the matching argument. Choice 0 is Allow; any other choice rejects.
    /// </summary>
    private void AllowToJoinChoice(MessageBox.MessageBoxLevel mbLevel, string strKey, int iChoice, string EnteredText = null)
    {
        if (iChoice == 0)
        {
            this.acceptOpponent(strKey);
        }
        else
        {
            this.rejectOpponent(strKey);
        }

        Surreal.CloseMessageBox(this.AllowToJoinChoice, mbLevel);
    }

    #endregion

    #region ShowDialog

    private void ShowAllowOtherPlayerToJoinGameDialog(string requesterNickname, CueController cuecontroller)
    {
        // The cue is hidden first, so it is not in play while the host decides.
        cuecontroller.HideCueModels();
        string message = string.Format("Allow\n{0}\nto join the game?", requesterNickname);
        Surreal.ShowMessageBox(this.AllowToJoinChoice, message, string.Empty, requesterNickname, null, MessageBox.MessageBoxType.Freeform, MessageBox.MessageBoxLevel.Important, MessageBox.MessageBoxIcon.Attention, "Allow,Reject", "#736c40", null);
    }

    void RematchChoice(MessageBox.MessageBoxLevel mbLevel, string strKey, int iChoice, string EnteredText = null)
    {
        if (iChoice == 0)
        {
            this.requestRematch(); // start the new game (no need to wait for a response)
        }
        else
        {
            this.rejectRematch();
        }

        Surreal.CloseMessageBox(this.RematchChoice, mbLevel);
    }

    private void ShowGameOverDialog(BilliardGameState gameState, string nickname)
    {
        string gameOverMessage = CreateGameOverMessage(gameState, nickname);
        // Button 0 is Rematch!, which RematchChoice maps to requestRematch.
        Surreal.ShowMessageBox(this.RematchChoice, gameOverMessage, string.Empty, Hotspot.SurrealPlayerName, null, MessageBox.MessageBoxType.Freeform, MessageBox.MessageBoxLevel.Important, MessageBox.MessageBoxIcon.Information, "Rematch!,No Rematch", "#736c40", null);
    }

    /// <summary>
    /// Threeball games compare shot counts, and they pass the state on so the winner can be read
    /// from it. Every other game type gets the eightball text with a rematch question appended.
    /// </summary>
    private static string CreateGameOverMessage(BilliardGameState gameState, string nickname)
    {
        BilliardGameState.Player player = gameState.GetPlayer(nickname);
        BilliardGameState.Player opponent = gameState.GetOpponent(player);

        if (gameState.gameType == BilliardGameState.GameType.threeball)
        {
            PlayerWithPoints me = new PlayerWithPoints(player.name, player.threeballShotCount);
            PlayerWithPoints other = new PlayerWithPoints(opponent.name, opponent.threeballShotCount);
            return GetThreeballGameOverMessage(me, other, gameState);
        }
        else
        {
            string gameOverMessage = GetEightballGameOverMessage(gameState, nickname);
            return "@\n\nDo you want a rematch?".F(gameOverMessage);
        }
    }

    /// <summary>
    /// The wording follows the local player's result. A win reason other than timeout or
    /// resignation falls back to the plain win or loss text, and any result other than win or loss
    /// gives Game ended.
    /// </summary>
    private static string GetEightballGameOverMessage(BilliardGameState gameState, string nickname)
    {
        BilliardGameState.Player player = gameState.GetPlayer(nickname);
        string opponentName = gameState.GetOpponent(player).name;

        switch (player.gameResult)
        {
            case BilliardGameState.Player.GameResult.win:
                if (gameState.winReason != null)
                {
                    switch (gameState.winReason)
                    {
                        case BilliardGameState.WinReason.timeout:
                            return "@ timed out. You won!".F(opponentName);
                        case BilliardGameState.WinReason.resignation:
                            return "@ resigned. You won!".F(opponentName);
                    }
                }
                return "You won!";
            case BilliardGameState.Player.GameResult.loss:
                if (gameState.winReason != null)
                {
                    switch (gameState.winReason)
                    {
                        case BilliardGameState.WinReason.timeout:
                            return "You timed out. @ won.".F(opponentName);
                        case BilliardGameState.WinReason.resignation:
                            return "You resigned. @ won.".F(opponentName);
                    }
                }
                return "You lost.";
        }

        return "Game ended.";
    }

    public struct PlayerWithPoints
    {
        public string name;
        public int shotCount;

        public PlayerWithPoints(string name, int shotCount)
        {
            this.name = name;
            this.shotCount = shotCount;
        }
    }

    /// <summary>
    /// Fewer shots wins: local 7 against opponent 9 gives You won!, 9 against 7 gives You lost!,
    /// and equal counts give Game tied!. A resignation or timeout takes precedence, and its wording
    /// depends on whether local is the winner recorded in the state.
    /// </summary>
    public static string GetThreeballGameOverMessage(PlayerWithPoints local, PlayerWithPoints opponent, BilliardGameState gameState)
    {
        var type = gameState == null ? null : gameState.winReason;

        // Winner and loser are read from the first player's result, and a forfeit counts as a loss
        // for that player. Both stay null when there is no state or the result is anything else.
        BilliardGameState.Player winner = null, loser = null;

        if (gameState != null)
        {
            var firstPlayer = gameState.players[0];
            switch (firstPlayer.gameResult)
            {
                case BilliardGameState.Player.GameResult.win: winner = firstPlayer; loser = gameState.GetOpponent(firstPlayer); break;
                case BilliardGameState.Player.GameResult.loss: loser = firstPlayer; winner = gameState.GetOpponent(firstPlayer); break;
                case BilliardGameState.Player.GameResult.forfeit: loser = firstPlayer; winner = gameState.GetOpponent(firstPlayer); break;
            }
        }

        // The suffix names the win reason in brackets only for reasons other than regular;
        // resignation and timeout return before it is used.
        string suffix = (type == BilliardGameState.WinReason.regular || type == null) ? string.Empty : " (@)".F(type);
        switch (type)
        {
            case BilliardGameState.WinReason.resignation:
                if (winner != null && local.name == winner.name)
                {
                    // When local is the recorded winner, the opponent is named as the one who
                    // resigned.
                    return "{0} resigned.\nGame Over!\n YOU : {1}\n{0} : {2}\n".F(opponent.name, local.shotCount, opponent.shotCount);
                }
                // Any case where local is not the recorded winner, a null winner included, is
                // worded as the local player resigning.
                return "You resigned.\nGame Over!\n YOU : {1}\n{0} : {2}\n".F(opponent.name, local.shotCount, opponent.shotCount);
            case BilliardGameState.WinReason.timeout:
                if (winner != null && local.name == winner.name)
                {
                    return "{0} timed out.\nGame Over!\n YOU : {1}\n{0} : {2}\n".F(opponent.name, local.shotCount, opponent.shotCount);
                }

                return "You timed out.\nGame Over!\n YOU : {1}\n{0} : {2}\n".F(opponent.name, local.shotCount, opponent.shotCount);
        }

        if (local.shotCount < opponent.shotCount)
        {
            return "Game Over!{3}\n\n YOU : {1}\n{0} : {2}\n You won!".F(opponent.name, local.shotCount, opponent.shotCount, suffix);
        }
        else if (local.shotCount > opponent.shotCount)
        {
            return "Game Over!{3}\n\n YOU : {1}\n{0} : {2}\n You lost!".F(opponent.name, local.shotCount, opponent.shotCount, suffix);
        }
        else
        {
            return "Game Over!{3}\n\n YOU : {1}\n{0} : {2}\n Game tied!".F(opponent.name, local.shotCount, opponent.shotCount, suffix);
        }
    }

    #endregion

    #region single player

    /// <summary>
    /// Choice 0 is Restart!, which restarts the game; Leave Table or any other choice ends it.
    /// </summary>
    private void EndSinglePlayerGameChoice(MessageBox.MessageBoxLevel mbLevel, string strKey, int iChoice, string EnteredText = null)
    {
        if (iChoice == 0)
        {
            this.restartSpGame();
        }
        else
        {
            this.endSpGame();
        }

        Surreal.CloseMessageBox(this.EndSinglePlayerGameChoice, mbLevel);
    }

    /// <summary>
    /// YesNo type at Confirm level with custom button labels; EndSinglePlayerGameChoice handles the
    /// pressed button.
    /// </summary>
    private void ShowEndSpGameDialog()
    {
        Surreal.ShowMessageBox(
            this.EndSinglePlayerGameChoice
            , "Game over!"
            , "Play again?"
            , Hotspot.SurrealPlayerName
            , null
            , MessageBox.MessageBoxType.YesNo
            , MessageBox.MessageBoxLevel.Confirm
            , MessageBox.MessageBoxIcon.Information
            , "Restart!,Leave Table"
            , "#736c40"
            , null
        );
    }
    #endregion
}
