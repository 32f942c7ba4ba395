using UnityEngine;

namespace PelriRa.Bones
{
    public static class MathUtil
    {
        /// <summary>
        /// Returns the rotation about pAxis that carries pPerp to its rotated image projected onto
        /// the plane normal to pAxis.
        /// </summary>
        public static Quaternion GetTwist(this Quaternion pFullRot, Vector3 pAxis, Vector3 pPerp)
        {
            pPerp = pPerp.normalized;
            pAxis = pAxis.normalized;
            // Compute axis.
            var prePerp = pFullRot * pPerp;
            var preAxis = pAxis;
            var prePerpPostAxisPart = Vector3.Dot(prePerp, preAxis);
            // A rotated perpendicular with no component along the axis is used as it is. Otherwise
            // the axis component is removed before the rotation is measured.
            if (prePerpPostAxisPart == 0)
            {
                return Quaternion.FromToRotation(pPerp, prePerp.normalized);
            }
            var postAxisPart = preAxis * prePerpPostAxisPart;
            var projPrePerp = prePerp - postAxisPart;
            var projPrePerpNormalized = projPrePerp.normalized;
            var twist = Quaternion.FromToRotation(pPerp, projPrePerpNormalized);
            return twist;
        }

        public static Quaternion ScaleRotation(this Quaternion pFullRot, float pScale)
        {
            return Quaternion.Slerp(Quaternion.identity, pFullRot, pScale);
        }
    }
}
