// Stand-in for the Oculus Utilities for Unity 0.x (OVRManager, OVRDisplay, OVRTracker, OVRCameraRig, OVRScreenFade, OVRTouchpad):
// no headset. An OVRManager component in the scene makes OVRManager.display exist (as the rig's manager does when it wakes);
// OVRManager.tracker always exists but reports no tracking camera, tracking off and no position. The health and safety
// warning is never shown, tracking is never acquired or lost, and no touchpad event comes. The head's pose (what the headset's
// sensors would give) is the stand-in's control OVRManager.SetHeadPose (a test, or the player's typed "look"); InputTracking
// answers it, RecenterPose makes it the origin, and an OVRCameraRig puts its eye anchors there each frame.
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.VR;

public class OVRDisplay
{
    public void RecenterPose() { InputTracking.Recenter(); }
}

public class OVRTracker
{
    public bool isPresent { get { return false; } }
    public bool isEnabled { get { return false; } }
    public bool isPositionTracked { get { return false; } }
}

public class OVRManager : MonoBehaviour
{
    static OVRManager()
    {
        Engine.ResetHooks += () =>
        {
            instance = null; display = null; tracker = new OVRTracker(); TrackingAcquired = null; TrackingLost = null;
            SetHeadPose(Vector3.zero, Quaternion.identity);
            InputTracking.originPosition = Vector3.zero; InputTracking.originRotation = Quaternion.identity;
        };
    }

    /// <summary>Stand-in control (not OVR API): the head is at this pose, as the headset's sensors give it before recentring.</summary>
    public static void SetHeadPose(Vector3 position, Quaternion rotation)
    {
        InputTracking.position = position;
        InputTracking.rotation = rotation;
    }

    public static OVRManager instance { get; private set; }
    /// <summary>Null until an OVRManager wakes in the scene.</summary>
    public static OVRDisplay display { get; private set; }
    public static OVRTracker tracker { get; private set; } = new OVRTracker();

    public static bool isHmdPresent { get { return false; } }
    public static bool isHSWDisplayed { get { return false; } }
    public static void DismissHSWDisplay() { }

    public static event Action TrackingAcquired;
    public static event Action TrackingLost;

    void Awake()
    {
        if (instance != null) return;
        instance = this;
        display = new OVRDisplay();
    }

    void OnDestroy()
    {
        if (instance != this) return;
        instance = null;
        display = null;
    }
}

public class OVRCameraRig : MonoBehaviour
{
    void Update()
    {
        foreach (string anchor in new[] { "TrackingSpace/CenterEyeAnchor", "TrackingSpace/LeftEyeAnchor", "TrackingSpace/RightEyeAnchor" })
        {
            Transform eye = transform.Find(anchor);
            if (eye == null) continue;
            eye.localPosition = InputTracking.GetLocalPosition(VRNode.Head);
            eye.localRotation = InputTracking.GetLocalRotation(VRNode.Head);
        }
    }
}

public class OVRScreenFade : MonoBehaviour
{
    /// <summary>Seconds of game time a fade takes.</summary>
    public float fadeTime = 2.0f;

    /// <summary>Fades the view out (nothing is drawn here): ends after fadeTime of game time.</summary>
    public IEnumerator FadeOut()
    {
        float elapsed = 0f;
        while (elapsed < fadeTime)
        {
            yield return new WaitForEndOfFrame();
            elapsed += Time.deltaTime;
        }
    }
}

public static class OVRTouchpad
{
    public enum TouchEvent { SingleTap, Left, Right, Up, Down }

    public class TouchArgs : EventArgs
    {
        public TouchEvent TouchType;
    }

    static OVRTouchpad() { Engine.ResetHooks += () => TouchHandler = null; }

    public static event EventHandler TouchHandler;

    public static void Create() { }
}
