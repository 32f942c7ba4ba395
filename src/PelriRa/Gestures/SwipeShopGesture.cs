/*
 * Detects a sideways palm swipe from Leap Motion hand data, polled once per frame by Update. For
 * each allowed hand, CheckHand requires the palm to face outward on that hand's side and keeps a
 * per-hand queue of timestamped palm positions no older than MotionWithinMilliseconds. It then
 * compares the newest position with the oldest one left. A large enough outward move sets
 * GestureWasPerformed and IsLeftGesture and empties that hand's queue, so one swipe is not
 * reported again on the next frames.
 */
using System;
using System.Collections.Generic;
using PelriRa.Bones;
using UnityEngine;

namespace PelriRa.Gestures {
  public class SwipeShopGesture : MonoBehaviour
  {
    /// <summary>
    /// Minimum dot product between the palm normal and the expected side direction; 0.7 accepts
    /// normals within about 45.6 degrees of it.
    /// </summary>
    public float PalmNormalMinimumAngle = 0.7f;
    public float MotionWithinMilliseconds = 250;
    public float MotionMinimumDistance = 0.02f; //2cm

    private readonly Leap.Controller vLeapControl;
    private readonly IDictionary<bool /* left */, Queue<Snapshot>> vHandSnapshotsMap;

    public SwipeShopGesture()
    {
      vLeapControl = new Leap.Controller();
      vHandSnapshotsMap = new Dictionary<bool, Queue<Snapshot>> {
        { false, new Queue<Snapshot>() },
        { true, new Queue<Snapshot>() },
      };
    }

    public bool GestureWasPerformed { get; private set; }
    public bool IsLeftGesture { get; private set; }

    /// <summary>
    /// IsLeftGesture keeps its last value; only the queues and the flag are cleared.
    /// </summary>
    public void Reset()
    {
      foreach (var vHandSnapshots in vHandSnapshotsMap.Values) {
        vHandSnapshots.Clear();
      }
      GestureWasPerformed = false;
    }

    public void Update()
    {
      if (!vLeapControl.IsConnected) {
        enabled = false;
      }

      var vLeapHands = vLeapControl.Frame().Hands;

      // With no hands in view, all history and the flag are dropped, so a swipe can never be built
      // from positions seen before a gap.
      if (vLeapHands.Count == 0) {
        Reset();
        return;
      }

      foreach (var vLeapHand in vLeapHands) {
        CheckHand(vLeapHand);
      }
    }

    private void CheckHand(Leap.Hand pLeapHand)
    {
      if (!HandUtil.AllowHand(pLeapHand)) {
        return;
      }

      // VERIFY THAT IT"S DETECTED WITH THE CORRECT POSE
      var vExpectedPose = pLeapHand.IsLeft ? Vector3.left : Vector3.right;
      var vCurrentPose = Vector3.Dot(pLeapHand.PalmNormal.ToUnity(), vExpectedPose);
      var vHandSnapshots = vHandSnapshotsMap[pLeapHand.IsLeft];

      // A hand that leaves the pose loses its history, so every sample in a compared pair was
      // taken in the correct pose.
      if (vCurrentPose < PalmNormalMinimumAngle) {
        vHandSnapshots.Clear();
        return;
      }

      // VERIFY IT MOVED IN AT LEAST X MILLISECONDS
      while (vHandSnapshots.Count > 0) {
        var vDuration = DateTime.UtcNow - vHandSnapshots.Peek().Timestamp;
        if (vDuration.TotalMilliseconds < MotionWithinMilliseconds) {
          break;
        }
        vHandSnapshots.Dequeue();
      }

      // VERIFY THE NEW SNAPSHOT IS ONLY MOVED BY X METERS
      var vNormalizedPalmPos = pLeapHand.PalmPosition.ToUnityScaled();
      vHandSnapshots.Enqueue(new Snapshot {
        Timestamp = DateTime.UtcNow,
        PalmPos = vNormalizedPalmPos
      });

      if (vHandSnapshots.Count <= 1) { // not enough snapshots yet
        return;
      }

      var vPreviousPalmPos = vHandSnapshots.Peek().PalmPos;
      var vDiffVec = vNormalizedPalmPos - vPreviousPalmPos;
      // Magnitude times dot product squares the length of a move made straight along the expected
      // direction and turns negative for moves the other way. For example, 0.2 units straight
      // outward gives 0.04, above the 0.02 default.
      var vMotionDistance = vDiffVec.magnitude * Vector3.Dot(vDiffVec, vExpectedPose);

      // Recomputed for each hand that reaches this point, so within one frame a later hand's
      // result replaces an earlier one's.
      GestureWasPerformed = vMotionDistance > MotionMinimumDistance;
      if (GestureWasPerformed) {
        IsLeftGesture = pLeapHand.IsLeft;
        vHandSnapshots.Clear();
      }
    }

    private class Snapshot
    {
      public DateTime Timestamp;
      public Vector3 PalmPos;
    }

  }
}
