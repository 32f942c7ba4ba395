/*
 * A central string table. The nested String enum names each message, and the static constructor
 * fills a dictionary from each key to its English text before first use. GameTextOutput uses
 * GetString to turn MessagePair keys into chat lines. Inside this class, String means the enum,
 * not System.String, so the dictionary maps enum keys to text.
 */
using System.Collections.Generic;


public class R
{
    /// <summary>
    /// Maps each enum key to its display text. The static constructor fills it once.
    /// </summary>
    static Dictionary<String, string> strings;

    public static string GetString(String s)
    {
        // Every named enum member is registered below, so a lookup by a named member finds its
        // text. A key missing from the table would throw KeyNotFoundException.
        return strings[s];
    }

    static R()
    {
        strings = new Dictionary<String, string>();
        RegisterStrings();
    }

    private static void RegisterStrings()
    {
        strings[String.LOCAL_SCRATCHED] = "Scratch! Opponent will place the whiteball.";
        strings[String.REMOTE_SCRATCHED] = "Opponent scratched! Place the whiteball.";
        strings[String.SINGLEPLAYER_SCRATCHED] = "Whiteball scratched.";

        // REMOTE texts are worded for the opponent of the player the event happened to, so a local
        // win pairs with "Your opponent won!".
        strings[String.LOCAL_GAME_OVER_WIN] = "You won the game!";
        strings[String.REMOTE_GAME_OVER_WIN] = "Your opponent won!";

        strings[String.LOCAL_GAME_OVER_LOST] = "Game Over: You lost!";
        // The remote side of a loss is the other player's win.
        strings[String.REMOTE_GAME_OVER_LOST] = "You win! Game over!";

        strings[String.LOCAL_EIGHTBALL_SUNK_DURING_BREAK] = "Eightball sunk during break: Break will be repeated.";
        strings[String.REMOTE_EIGHTBALL_SUNK_DURING_BREAK] = "Opponent sunk eightball during break: Break will be repeated.";

        strings[String.LOCAL_FIRST_BALL_SUNK_SOLID] = "You sunk the first ball: You have the solids.";
        // A solid first ball for the shooter means striped balls for the opponent, so the remote
        // text names the opposite group.
        strings[String.REMOTE_FIRST_BALL_SUNK_SOLID] = "Opponent sunk the first ball: You have the striped balls.";

        strings[String.LOCAL_FIRST_BALL_SUNK_STRIPED] = "You sunk the first ball: You have the striped balls.";
        strings[String.REMOTE_FIRST_BALL_SUNK_STRIPED] = "Opponent sunk the first ball: You have the solid balls.";

        strings[String.LOCAL_OPPONENTS_BALL_HIT_AS_FIRST_BALL] = "Foul: Opponent's ball hit as first ball. => Ball in hand";
        strings[String.REMOTE_OPPONENTS_BALL_HIT_AS_FIRST_BALL] = "Foul: Opponent's whiteball hit one of your balls as the first contact.";

        strings[String.LOCAL_WHITEBALL_PLACED] = "Whiteball placed.";
        strings[String.REMOTE_WHITEBALL_PLACED] = "Opponent placed the whiteball.";

        // The turn, waiting, timeout, resign and disconnect texts have no entry in
        // GameTextOutput's event table. They are reached by key, for example through
        // PrintLocalMessage(R.String).
        strings[String.LOCAL_YOUR_TURN_STANDARD] = "Your turn.";
        strings[String.LOCAL_OPPONENTS_TURN_STANDARD] = "Opponent's turn.";

        strings[String.LOCAL_YOUR_TURN_WITH_BALL_IN_HAND] = "Your turn - drag whiteball to desired place and hit button.";
        strings[String.LOCAL_OPPONENTS_TURN_WITH_BALL_IN_HAND] = "Waiting for opponent to place the whiteball.";

        strings[String.LOCAL_WAITING_FOR_OPPONENT] = "2 Player game started. Waiting for opponent...";

        strings[String.LOCAL_EXPIRED_GAME_CLEANED_UP] = "Your game was inactive for a long time. GameState was reset.";

        strings[String.LOCAL_YOU_LOST_BECAUSE_OF_TIMEOUT] = "Your opponent request a timeout win. => You lost.";
        strings[String.LOCAL_YOU_WON_BECAUSE_OF_TIMEOUT] = "Timeout request successful => You won!";

        strings[String.LOCAL_YOU_LOST_BECAUSE_YOU_RESIGNED] = "You resigned: You lost the game.";
        strings[String.LOCAL_YOU_WON_BECAUSE_YOUR_OPPONENT_RESIGNED] = "Opponent resigned => You won!";
        strings[String.LOCAL_HOSTING_PLAYER_HAS_DISCONNECTED] = "Can't join this game: The owner of the game disconnected!";

        // One text serves the local, remote and single-player slots of its event. GameTextOutput
        // then clears the remote slot.
        strings[String.PLEASE_ADJUST_FORCE_BY_TOUCHING_CUE_STICK] = "Please adjust the strength of the cue hit by dragging the cue stick.";
    }

    /// <summary>
    /// Member order sets the numeric values, so inserting a member renumbers all members after it.
    /// This matters wherever the values are stored or sent as integers.
    /// </summary>
    public enum String
    {
        LOCAL_SCRATCHED,
        SINGLEPLAYER_SCRATCHED,
        LOCAL_GAME_OVER_WIN,
        LOCAL_GAME_OVER_LOST,
        LOCAL_EIGHTBALL_SUNK_DURING_BREAK,
        LOCAL_FIRST_BALL_SUNK_SOLID,
        LOCAL_FIRST_BALL_SUNK_STRIPED,
        LOCAL_OPPONENTS_BALL_HIT_AS_FIRST_BALL,

        REMOTE_SCRATCHED,

        REMOTE_GAME_OVER_WIN,

        REMOTE_GAME_OVER_LOST,

        REMOTE_EIGHTBALL_SUNK_DURING_BREAK,
        REMOTE_FIRST_BALL_SUNK_SOLID,
        REMOTE_FIRST_BALL_SUNK_STRIPED,
        REMOTE_OPPONENTS_BALL_HIT_AS_FIRST_BALL,

        LOCAL_WHITEBALL_PLACED,
        REMOTE_WHITEBALL_PLACED,
        LOCAL_YOUR_TURN_STANDARD,
        LOCAL_OPPONENTS_TURN_STANDARD,
        LOCAL_YOUR_TURN_WITH_BALL_IN_HAND,
        LOCAL_OPPONENTS_TURN_WITH_BALL_IN_HAND,
        LOCAL_WAITING_FOR_OPPONENT,
        LOCAL_EXPIRED_GAME_CLEANED_UP,
        LOCAL_YOU_LOST_BECAUSE_OF_TIMEOUT,
        LOCAL_YOU_WON_BECAUSE_OF_TIMEOUT,
        LOCAL_YOU_LOST_BECAUSE_YOU_RESIGNED,
        LOCAL_YOU_WON_BECAUSE_YOUR_OPPONENT_RESIGNED,
        LOCAL_HOSTING_PLAYER_HAS_DISCONNECTED,
        PLEASE_ADJUST_FORCE_BY_TOUCHING_CUE_STICK
    }
}
