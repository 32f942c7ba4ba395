/*
 * Drives GameEventPlayer from real time. After StartPlayback stamps the start, each Update prints
 * events whose time has passed. Past the end time from SetAnimationEndTime, or the 20-second cap,
 * it flushes all remaining events. A start time of zero means idle.
 */
using UnityEngine ;

public class GameEventReceiver {
    const float TIMEOUT_MAXTIME = 20f;
    public float BUFFERING_TIME = 2f;

    float playbackStartTime;
    float animationEndTime ;

    GameEventPlayer gameEventPlayer ;

    public GameEventReceiver(GameTextOutput gameTextOutput) {
        this.playbackStartTime = 0;
        this.animationEndTime = float.MaxValue ;

        gameEventPlayer = new GameEventPlayer(gameTextOutput) ;
    }

    bool IsPlaying() {
        return playbackStartTime!= 0 ;
    }

    public void StartPlayback() {
        this.playbackStartTime = Time.time;
    }

    public void Update() {
        if (IsPlaying()) {
            var animationTime = Time.time - playbackStartTime ;
            // The start time is never cleared here, so once past the end every Update flushes
            // whatever was queued since.
            if (animationEndTime < animationTime || animationTime>TIMEOUT_MAXTIME) {
                ShowAllMessages();
            } else {
                gameEventPlayer.DisplayAndRemoveMessages(animationTime);
            }
        }
    }

    /// <summary>
    /// Keeps one end time for all steps; tableId and fromStep do not affect it.
    /// </summary>
    internal void SetAnimationEndTime(int tableId, int fromStep, float endTime) {
        animationEndTime = endTime ;
        
    }

    public void QueueEvent(string eventId, float timeInAnimation) {
        gameEventPlayer.QueueEvent(eventId,timeInAnimation);
    }

    internal void ShowAllMessages() {
        gameEventPlayer.DisplayAndRemoveMessages(float.MaxValue);
    }
}
