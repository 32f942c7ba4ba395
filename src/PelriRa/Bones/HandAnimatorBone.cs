/*
 * Marks a transform with a bone type and side so HandAnimator can collect it into its bone map.
 */
using UnityEngine;

namespace PelriRa.Bones
{
    public class HandAnimatorBone : MonoBehaviour
    {
        public enum BoneType
        {
            Shoulder
            , Arm
            , Elbow
            , Wrist
        }

        public enum BoneSide
        {
            Right
            , Left
        }

        public BoneType Type;
        public BoneSide Side;
    }
}
