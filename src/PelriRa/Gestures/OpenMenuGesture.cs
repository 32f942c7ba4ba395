/*
 * Detects a two-hand gesture by polling the Leap device every frame: the palms must stay within
 * HandsTogetherDistance of each other horizontally for longer than HandsTogetherMilliseconds, then
 * spread past HandsSpreadApartDistance. GestureWasPerformed then stays true until Reset runs,
 * which also happens whenever fewer than two hands are seen.
 */
using System;
using System.Diagnostics;
using Leap;
using PelriRa.Bones;
using UnityEngine;

namespace PelriRa.Gestures
{
    public class OpenMenuGesture : MonoBehaviour
    {
        public float HandsTogetherDistance = 0.15f;
        public float HandsTogetherMilliseconds = 250;
        public float HandsSpreadApartDistance = 0.3f;

        private readonly Controller vLeapControl;

        private readonly Stopwatch vTogetherTimer;

        private bool vTogetherSuccess;

        public OpenMenuGesture()
        {
            vLeapControl = new Controller();
            vTogetherTimer = new Stopwatch();
        }

        public bool GestureWasPerformed { get; set; }

        public void Reset()
        {
            vTogetherTimer.Reset();
            vTogetherSuccess = false;
            GestureWasPerformed = false;
        }

        public void Update()
        {
            if (!vLeapControl.IsConnected)
            {
                enabled = false;
            }
            var frame = vLeapControl.Frame(0);
            var hands = frame.Hands;

            if (hands.Count < 2)
            {
                Reset();
                return;
            }

            // The hands are picked by position, not by whether Leap reports them as left or right.
            var leftHand = hands.Leftmost;
            var rightHand = hands.Rightmost;

            // A filtered-out hand only skips this frame; progress so far is kept.
            if (!HandUtil.AllowHand(leftHand, false) || !HandUtil.AllowHand(rightHand, false))
            {
                return;
            }

            var leftPosition = leftHand.PalmPosition.ToUnityScaled();
            var rightPosition = rightHand.PalmPosition.ToUnityScaled();

            // Only the horizontal gap counts.
            var deltaX = Math.Abs(leftPosition.x - rightPosition.x);
            if (!vTogetherSuccess)
            {
                if (deltaX > HandsTogetherDistance)
                {
                    Reset();
                    return;
                }

                if (!vTogetherTimer.IsRunning)
                {
                    vTogetherTimer.Start();
                }
                // The timer starts on the first close frame, so with 250 ms the hands must stay
                // close for more than 250 ms.
                vTogetherSuccess = vTogetherTimer.ElapsedMilliseconds > HandsTogetherMilliseconds;
                return;
            }

            if (deltaX < HandsSpreadApartDistance)
            {
                return;
            }

            GestureWasPerformed = true;
        }
    }
}
