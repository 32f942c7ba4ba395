/*
 * Holds the three optional R.String keys for one game event: the text for the player it happened
 * to, the text for the opponent, and the text for single-player mode. A null key suppresses that
 * message.
 */
using System;


public class MessagePair
{
    public R.String? localMessage;

    public R.String? remoteMessage;

    public R.String? localMessageDuringSinglePlayer;



    /// <summary>
    /// The two-key form leaves the single-player text null.
    /// </summary>
    public MessagePair(R.String localMessage, R.String remoteMessage)
    {
        this.localMessage = localMessage;
        this.remoteMessage = remoteMessage;
        this.localMessageDuringSinglePlayer = null;
    }

    public MessagePair(R.String localMessage, R.String remoteMessage, R.String localMessageDuringSinglePlayer)
    {
        this.localMessage = localMessage;
        this.remoteMessage = remoteMessage; 
        this.localMessageDuringSinglePlayer = localMessageDuringSinglePlayer;
    }

    
}
