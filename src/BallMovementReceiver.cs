/*
 * Collects incoming keyframe batches and end times keyed by step, for BallAnimationPlayer to read
 * during playback. Repeated AddKeyFrames calls for a step append to the same per-ball lists in
 * arrival order. RemoveAnimation drops both the keyframes and the end time of a step.
 */
using UnityEngine;
using System.Collections.Generic;


public class BallMovementReceiver {
    Dictionary<int,List<BallKeyFrame>[]> keyFrameData ;
    Dictionary<int, float> animationEndTimes;

    public BallMovementReceiver(GameObject [] balls) {
        keyFrameData  = new Dictionary<int, List<BallKeyFrame>[]>();
        animationEndTimes = new Dictionary<int, float>();
    }

    public void AddKeyFrames(BallKeyFrames keyframes) {
        var fromStep = keyframes.fromStep;
        if(!keyFrameData.ContainsKey(fromStep)) {
            // Sixteen per-ball lists, for indices 0 to 15; frames whose index falls outside are
            // skipped below.
            var ballKeyframeArrayPerBall = new List<BallKeyFrame>[16];
            for (int i = 0; i < ballKeyframeArrayPerBall.Length; i++) {
                ballKeyframeArrayPerBall [i] = new List<BallKeyFrame>();
            }
            keyFrameData[fromStep]= ballKeyframeArrayPerBall;
        }

        List<BallKeyFrame>[] ballKeyframeArrays = keyFrameData[fromStep] ;
        foreach (var keyframe in keyframes.frames) {
            if (keyframe.ballIndex < 0 || keyframe.ballIndex >= ballKeyframeArrays.Length) {
                continue;
            }
            ballKeyframeArrays [keyframe.ballIndex].Add(keyframe);
        }
    }

    internal void SetAnimationEndTime(int fromStep, float endTime) {
        L.i("SetAnimationEndTime=@",fromStep );
        animationEndTimes[fromStep] = endTime ;
    }

    public float GetEndTime(int fromStep) {
        float endtime;
        if(animationEndTimes.TryGetValue(fromStep,out endtime)){
            return endtime ;
        }

        // float.MaxValue for a step without an end time keeps BallAnimationPlayer running until
        // its own timeout.
        return float.MaxValue;
    }

    public List<BallKeyFrame>[] GetBallKeyframeArrays(int fromStep) {
        // Throws KeyNotFoundException when no keyframes arrived for the step, even if an end time
        // did.
        return keyFrameData[fromStep];
    }

    public bool HasReceivedAnyAnimationDataFor(int fromStep) {
        return keyFrameData.ContainsKey(fromStep) ||
            animationEndTimes.ContainsKey(fromStep)
        ;
    }

    internal void RemoveAnimation(int fromStep) {
        if(keyFrameData.ContainsKey(fromStep) ) {
            keyFrameData.Remove(fromStep) ;
        }
        animationEndTimes.Remove(fromStep);
    }
}
