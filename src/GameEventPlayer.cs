/*
 * Holds game event messages stamped with an animation time and prints each one through
 * GameTextOutput once playback time passes it. The event id is parsed when queued, so an unknown
 * id throws in QueueEvent rather than later.
 */
using System;
using System.Collections.Generic ;

public class GameEventPlayer {
    List<MessageEventAtTime> queuedMessages;
    GameTextOutput gameTextOutput ;

    public GameEventPlayer(GameTextOutput gameTextOutput) {
        this.gameTextOutput = gameTextOutput ;
        queuedMessages = new List<MessageEventAtTime>() ;
    }

    public void QueueEvent(string eventId, float timeInAnimation) {
        queuedMessages.Add(new MessageEventAtTime(eventId,timeInAnimation));
    }

    /// <summary>
    /// Print any event who's time is lower than timeIntoAnimation
    /// </summary>
    public void DisplayAndRemoveMessages(float timeIntoAnimation) {
        // Strict less-than: an event stamped exactly at the current time waits for a later call,
        // while float.MaxValue prints everything queued.
        foreach (var gameEvent in queuedMessages) {
            if( gameEvent.time < timeIntoAnimation) {
                // Display this game event: 
                gameTextOutput.PrintRemoteEventMessage(gameEvent.gameEvent);
                gameEvent.wasAlreadyDisplayed = true ;
            }
        }

        // Displayed events are flagged in the loop and removed afterwards, because removing from a
        // List while enumerating it with foreach throws.
        queuedMessages.RemoveAll(gameEvent => gameEvent.wasAlreadyDisplayed);
    }

    // convenience object: save that the action was displayed 
    class MessageEventAtTime {

        public GameTextOutput.GameEvent gameEvent ;
        public float time ;
        public bool wasAlreadyDisplayed ;

        public MessageEventAtTime(string eventId, float time) {
            // Enum.Parse is case-sensitive and throws ArgumentException for a name that is not a
            // GameEvent member.
            this.gameEvent = (GameTextOutput.GameEvent)(Enum.Parse(typeof(GameTextOutput.GameEvent),eventId));
            this.time = time ;
            this.wasAlreadyDisplayed = false ;
        }

        public MessageEventAtTime(GameTextOutput.GameEvent gameEvent, float time) {
            this.gameEvent = gameEvent;
            this.time = time ;
            this.wasAlreadyDisplayed = false ;
        }
    }
}
