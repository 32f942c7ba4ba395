/*
 * Static geometry helpers for touch handlers. They project table axes to screen space, measure a
 * vector along an axis with its sign, and read Euler angles in the -180..180 range.
 */
using UnityEngine;

public class TouchUiUtils
{
    public struct TwoAxes
    {
        public Vector3 forward;
        public Vector3 right;

        public TwoAxes(Vector3 forward, Vector3 right)
        {
            this.forward = forward;
            this.right = right;
        }
    }

    /// <summary>
    /// Returns how one world unit along +z and along +x at the given table point appears on screen
    /// in pixels, with depth dropped. Camera.main is read at call time.
    /// </summary>
    public static TouchUiUtils.TwoAxes CalculateScreenAxes(Vector3 positionOfTouchOnTablePlane)
    {
        Vector3 pointerPositionPlusForward = positionOfTouchOnTablePlane + Vector3.forward;
        Vector3 pointerPositionPlusRight = positionOfTouchOnTablePlane + Vector3.right;

        Vector3 pointerScreenPosition = Camera.main.WorldToScreenPoint(positionOfTouchOnTablePlane);
        Vector3 pointerPlusForwardScreenPosition = Camera.main.WorldToScreenPoint(pointerPositionPlusForward);
        Vector3 pointerPlusRightScreenPosition = Camera.main.WorldToScreenPoint(pointerPositionPlusRight);

        pointerScreenPosition.z = 0;
        pointerPlusForwardScreenPosition.z = 0;
        pointerPlusRightScreenPosition.z = 0;

        Vector3 forwardOnScreen = pointerPlusForwardScreenPosition - pointerScreenPosition;
        Vector3 rightOnScreen = pointerPlusRightScreenPosition - pointerScreenPosition;

        return new TwoAxes(forwardOnScreen, rightOnScreen);
    }

    /// <summary>
    /// Signed length of positionChange projected on projectedOnThis, in units of that axis's
    /// length. (3,0,0) on (2,0,0) gives 1.5, and (-3,0,0) gives -1.5. The error logs do not stop
    /// the calculation.
    /// </summary>
    public static float CalculateWorldVectorMagnitude(Vector3 positionChange, Vector3 projectedOnThis)
    {
        var magnitude = 0f;
        Vector3 project = Vector3.Project(positionChange, projectedOnThis);
        if (project.magnitude < 0.000001f)
        {
            Debug.LogError("too short");
        }

        magnitude = project.magnitude / projectedOnThis.magnitude;
        if (float.IsNaN(magnitude))
        {
            Debug.LogError("is NaN");
        }

        // The projection is parallel to the axis, so it points the opposite way exactly when
        // adding the two gives the shorter vector.
        if ((project + projectedOnThis).sqrMagnitude < (project - projectedOnThis).sqrMagnitude)
        {
            magnitude = -1.0f * magnitude;
        }

        return magnitude;
    }

    /// <summary>
    /// Angles above 180 wrap to negative: 270 returns -90, while 90 stays 90.
    /// </summary>
    public static float GetEulerZ(Quaternion rotation)
    {
        float z = rotation.eulerAngles.z;
        if (z > 180)
        {
            z = z - 360;
        }

        return z;
    }

    public static float GetEulerY(Quaternion rotation)
    {
        // Quaternion.eulerAngles[1] messes up when we rotate around y near 180 degrees
        float z = rotation.eulerAngles.y;
        if (z > 180)
        {
            z = z - 360;
        }

        return z;
    }
}
