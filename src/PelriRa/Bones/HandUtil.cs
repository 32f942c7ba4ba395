/*
 * Decides whether a Leap hand is used: it must be valid (not checked for remote hands), reach
 * MinConfidence, and have its palm within MaxDistance of the device origin.
 */
using Leap;
using UnityEngine;

namespace PelriRa.Bones
{
    public static class HandUtil
    {
        public static float MinConfidence = 0.02f;
        public static float MaxDistance = 0.5f;
        public static bool AllowHand(Hand pLeapHand, bool bRemote = false)
        {
            string debug = "Hand filtered: IsLeft="+pLeapHand.IsLeft+", ";
            if (!pLeapHand.IsValid && !bRemote)
            {
                Debug.Log(debug + "IsValid="+pLeapHand.IsValid);
                return false;
            }
            if (pLeapHand.Confidence < MinConfidence)
            {
                return false;
            }
            // The distance is measured in device space, with no scene transform applied.
            var position = pLeapHand.PalmPosition.ToUnityScaled(false);
            var distance = position.magnitude;
            if (distance > MaxDistance)
            {
                return false;
            }
            return true;
        }
    }
}
