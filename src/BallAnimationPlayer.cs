/*
 * Replays the per-ball keyframe animation received for one step by moving the ball GameObjects
 * over time. StartPlayback records the step and the current time. Each Update then reads that
 * step's keyframe lists and end time from the shared BallMovementReceiver and interpolates every
 * ball's local position and rotation. Playback ends when the received end time has passed or the
 * 30-second cap is exceeded: the start time is cleared and the finished callback gets the step. A
 * start time of zero doubles as the idle flag.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;
using System;

public class BallAnimationPlayer {
    /// <summary>
    /// Cap in seconds that ends playback even when no end time has arrived, because GetEndTime
    /// reports float.MaxValue for an unknown step.
    /// </summary>
    const float TIMEOUT_MAXTIME = 30f;
    GameObject [] balls ;
    Action<int> onAnimationFinished;
    float playbackStartTime ;
    int fromStep;
    BallMovementReceiver movementReceiver ;

    public BallAnimationPlayer(GameObject[] balls, BallMovementReceiver receiver, Action<int> onAnimationFinished) {
        this.movementReceiver = receiver;
        playbackStartTime = 0;
        this.balls = balls;
        this.onAnimationFinished = onAnimationFinished;
    }

    public void Update() {
        if (!IsPlaying()) {
            return;
        }

        var animationTime = Time.time - playbackStartTime ;

        if (movementReceiver.GetEndTime(fromStep) < animationTime || animationTime>TIMEOUT_MAXTIME) {
            // Clearing the start time before invoking the callback makes IsPlaying false first, so
            // a callback that calls StartPlayback begins a fresh run.
            playbackStartTime = 0;
            onAnimationFinished.Invoke(fromStep);
        } else {
            UpdateBallPositions(fromStep);
        }
    }
    private void UpdateBallPositions(int fromStep)
    {
        var keyframesArrays = movementReceiver.GetBallKeyframeArrays(fromStep);
        // Loops over as many lists as the receiver holds (sixteen from AddKeyFrames) and uses the
        // same index into balls.
        for (int ballIndex = 0; ballIndex < keyframesArrays.Length; ballIndex++)        {
            UpdateBallPosition(ballIndex, keyframesArrays);
        }
    }

    private void UpdateBallPosition(int ballIndex, List<BallKeyFrame>[] keyframesArray)
    {
        var keyframes = keyframesArray[ballIndex];
        var keyframeAtTheEnd = keyframes.Last();
        BallKeyFrame kfBefore = keyframes[0];
        BallKeyFrame kfAfter = keyframeAtTheEnd;

        float timeIntoAnimation = Time.time - playbackStartTime;
        bool isOverTime = timeIntoAnimation > keyframeAtTheEnd.time;
        if (isOverTime)
        {
            var ballTransform = balls[ballIndex].transform;
            ballTransform.localPosition = keyframeAtTheEnd.position;
            ballTransform.rotation = keyframeAtTheEnd.rotation;
        }
        else
        {
            // kfBefore ends as the last keyframe at or before now, and the reverse pass leaves
            // kfAfter as the earliest one at or after now; with times 0, 1, 2 and now 1.5 this
            // gives 1 and 2 and a fraction of 0.5.
            foreach (var keyframe in keyframes)
            {
                if (keyframe.time <= timeIntoAnimation)
                {
                    kfBefore = keyframe;
                }

            }

            foreach (var keyframe in Enumerable.Reverse(keyframes))
            {
                if (keyframe.time >= timeIntoAnimation)
                {
                    kfAfter = keyframe;
                }
            }

            float fractionBetweenKeyframes = (timeIntoAnimation - kfBefore.time) / (kfAfter.time - kfBefore.time);
            // When now equals a keyframe time, before and after are the same frame, 0/0 gives NaN,
            // and the transform is left as it is for this frame.
            if (!Single.IsNaN(fractionBetweenKeyframes))
            {
                var ballTransform = balls[ballIndex].transform;
                ballTransform.localPosition = Vector3.Lerp(kfBefore.position, kfAfter.position, fractionBetweenKeyframes);
                ballTransform.rotation = Quaternion.Lerp(kfBefore.rotation, kfAfter.rotation, fractionBetweenKeyframes) ;
            }
        }
    }

    public bool IsPlaying() {
        return playbackStartTime != 0;
    }

    public void StartPlayback(int fromStep) {
        this.fromStep = fromStep;
        this.playbackStartTime = Time.time;
    }

    internal float GetAnimationStartTime() {
        return playbackStartTime ;
    }

}
