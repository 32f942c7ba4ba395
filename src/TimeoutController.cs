/*
 * Counts down a per-turn time limit against Photon network time and calls the supplied delegate
 * once the limit passes. OnTurnStarted records the start time and CheckIfTimedOut is polled to
 * fire the delegate; OnTurnEnded or a firing clears the start time.
 */
using UnityEngine;

public class TimeoutController 
{
    public enum TimeoutState
    {
        TIMEOUT_INACTIVE,
        COUNTING_DOWN_OWN_TURN,
        TIMED_OUT
    }

    public delegate void OnTimelimitExceeded();

    // Textdata constants
    public const float TIME_LIMIT_PER_TURN_IN_SECONDS = 130f; // 2:10

    private double? timeWhenPlayerStartedTurn = null;
    private OnTimelimitExceeded onTimelimitExceeded;

    public TimeoutController(OnTimelimitExceeded onTimelimitExceeded)
    {
        this.onTimelimitExceeded = onTimelimitExceeded;
    }

    /// <summary>
    /// Only multiplayer turns start a countdown; other modes leave the controller inactive.
    /// </summary>
    public void OnTurnStarted(BilliardGameState.Mode mode) 
    {
        if(mode == BilliardGameState.Mode.multiPlayer)
        {
            this.timeWhenPlayerStartedTurn = PhotonNetwork.time;
        }
    }

    public void CheckIfTimedOut()
    {
        float notUsed;
        TimeoutState state = this.GetState(out notUsed);
        
        if(state == TimeoutState.TIMED_OUT)
        {
            // Cleared before the callback, so later checks report inactive and the callback fires
            // once per started turn.
            this.timeWhenPlayerStartedTurn = null;
            this.onTimelimitExceeded();
        }
    }

    public void OnTurnEnded() 
    {
        this.timeWhenPlayerStartedTurn = null;
    }

    public TimeoutState GetState(out float secondsLeftInCountdown)
    {
        secondsLeftInCountdown = 0f;
        // Inactive when no turn is running or Photon is disconnected; secondsLeftInCountdown is
        // then 0.
        if(this.timeWhenPlayerStartedTurn == null || !PhotonNetwork.connected)
        {
            return TimeoutState.TIMEOUT_INACTIVE;
        }
        // Example: a turn started at 1000 with the time now 1100 leaves 30 seconds; at 1131 the
        // result is -1 and the state is TIMED_OUT, as it is at exactly 0.
        secondsLeftInCountdown = ((float)this.timeWhenPlayerStartedTurn.Value) + TIME_LIMIT_PER_TURN_IN_SECONDS - (float)PhotonNetwork.time;

        if(secondsLeftInCountdown > 0f)
        {
            return TimeoutState.COUNTING_DOWN_OWN_TURN;                
        }
        else
        {
            return TimeoutState.TIMED_OUT;
        }
    }
}
