/*
 * Turns game events into chat lines that start with "[GAME] ". A static table, built once in the
 * static constructor, maps each GameEvent to a MessagePair of R.String keys. The instance methods
 * choose the local, remote or single-player key, look up its text with R.GetString and pass the
 * result to the ChatManager. CreateEvent speaks to the player the event happened to, and
 * PrintRemoteEventMessage speaks to the other player. A null key in the pair means that audience
 * sees nothing.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class GameTextOutput
{
    public enum GameEvent
    {
        SCRATCHED,

        GAME_OVER_WIN,

        GAME_OVER_LOST,

        EIGHTBALL_SUNK_DURING_BREAK,

        FIRST_BALL_SUNK_SOLID,

        FIRST_BALL_SUNK_STRIPED,

        OPPONENTS_BALL_HIT_AS_FIRST_BALL,

        WHITEBALL_PLACED,

        PLEASE_ADJUST_FORCE_BY_TOUCHING_THE_CUE
    }

    private ChatManager chatManager;
    /// <summary>
    /// Shared by all instances, and every GameEvent member has an entry, so looking up a named
    /// event never misses.
    /// </summary>
    static Dictionary<GameEvent, MessagePair> messages;
    /// <summary>
    /// Evaluated on every local print, so a switch between single-player and two-player mode
    /// between events takes effect.
    /// </summary>
    private Func<bool> isSinglePlayer;
    private string GAME_TEXT_PREFIX = "[GAME] ";

    static GameTextOutput()
    {
        messages = new Dictionary<GameEvent, MessagePair>();
        CreateEventMessages();
    }

    public GameTextOutput(ChatManager chatManager, Func<bool> isSinglePlayer)
    {
        this.chatManager = chatManager;
        this.isSinglePlayer = isSinglePlayer;
    }

    private static void CreateEventMessages()
    {
        messages[GameEvent.SCRATCHED] =
            new MessagePair(
                R.String.LOCAL_SCRATCHED,
                R.String.REMOTE_SCRATCHED,
                R.String.SINGLEPLAYER_SCRATCHED
            );

        // Pairs built with two keys leave the single-player text null, so in single-player mode
        // this event prints nothing locally.
        messages[GameEvent.GAME_OVER_WIN] = new MessagePair(R.String.LOCAL_GAME_OVER_WIN, R.String.REMOTE_GAME_OVER_WIN);
        messages[GameEvent.GAME_OVER_LOST] =
            new MessagePair(R.String.LOCAL_GAME_OVER_LOST, R.String.REMOTE_GAME_OVER_LOST);

        messages[GameEvent.EIGHTBALL_SUNK_DURING_BREAK] =
            new MessagePair(
                R.String.LOCAL_EIGHTBALL_SUNK_DURING_BREAK,
                R.String.REMOTE_EIGHTBALL_SUNK_DURING_BREAK
            );

        messages[GameEvent.FIRST_BALL_SUNK_SOLID] = new MessagePair(
            R.String.LOCAL_FIRST_BALL_SUNK_SOLID,
            R.String.REMOTE_FIRST_BALL_SUNK_SOLID
        );

        messages[GameEvent.FIRST_BALL_SUNK_STRIPED] =
            new MessagePair(
                R.String.LOCAL_FIRST_BALL_SUNK_STRIPED,
                R.String.REMOTE_FIRST_BALL_SUNK_STRIPED
            );

        messages[GameEvent.OPPONENTS_BALL_HIT_AS_FIRST_BALL] =
            new MessagePair(
                R.String.LOCAL_OPPONENTS_BALL_HIT_AS_FIRST_BALL,
                R.String.REMOTE_OPPONENTS_BALL_HIT_AS_FIRST_BALL
            );

        // The single-player slot reuses the local text, so "Whiteball placed." reads the same in
        // both modes.
        messages[GameEvent.WHITEBALL_PLACED] =
            new MessagePair(
                R.String.LOCAL_WHITEBALL_PLACED,
                R.String.REMOTE_WHITEBALL_PLACED
                , R.String.LOCAL_WHITEBALL_PLACED);

        // The hint is for the player at the cue alone, so the opponent is told nothing.
        messages[GameEvent.PLEASE_ADJUST_FORCE_BY_TOUCHING_THE_CUE] =
            new MessagePair(
                R.String.PLEASE_ADJUST_FORCE_BY_TOUCHING_CUE_STICK,
                R.String.PLEASE_ADJUST_FORCE_BY_TOUCHING_CUE_STICK
                , R.String.PLEASE_ADJUST_FORCE_BY_TOUCHING_CUE_STICK) { remoteMessage = null };
    }

    public void CreateEvent(GameEvent gameEvent)
    {
        PrintLocalMessage(gameEvent);
    }

    public void PrintRemoteEventMessage(GameEvent gameEvent)
    {
        // A null entry, as for the cue-force hint, makes this print nothing.
        var message = messages[gameEvent].remoteMessage;
        if (message.HasValue)
        {
            chatManager.AddLine(GAME_TEXT_PREFIX + R.GetString(message.Value));
        }
    }


    private void PrintLocalMessage(GameEvent gameEvent)
    {
        var pair = messages[gameEvent];

        // Example: for SCRATCHED this picks SINGLEPLAYER_SCRATCHED in single-player mode and
        // LOCAL_SCRATCHED in a two-player game.
        var message = !isSinglePlayer() ? pair.localMessage : pair.localMessageDuringSinglePlayer;

        if (message.HasValue)
        {
            chatManager.AddLine(GAME_TEXT_PREFIX + R.GetString(message.Value));
        }
    }

    /// <summary>
    /// Prints any key directly, without the event table or the single-player choice. Unlike the
    /// event paths, it skips output when no ChatManager was given.
    /// </summary>
    internal void PrintLocalMessage(R.String message)
    {
        if (this.chatManager != null)
        {
            this.chatManager.AddLine(GAME_TEXT_PREFIX + R.GetString(message));
        }
    }
}
