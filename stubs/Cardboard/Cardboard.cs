// Stand-in for the Google Cardboard SDK for Unity 0.5-0.7 (Cardboard, CardboardHead, CardboardPostRender, Pose3D, and the stereo
// controller behind Cardboard.Controller): no phone sensors; the head's orientation (what the sensors would give) is the
// stand-in's control Cardboard.SetHeadPose (the player's typed "look"), Recenter makes its yaw the origin, and a CardboardHead
// that tracks rotation turns to it each frame. VR mode is off (a mono view) unless the game turns it on, and nothing is
// rendered. No viewer is here: its trigger is never pulled.
using System;
using UnityEngine;

public class Pose3D
{
    public Quaternion Orientation { get { return Cardboard.HeadOrientation; } }
}

public class CardboardHead : MonoBehaviour
{
    public bool trackRotation = true;
    public bool trackPosition = true;

    void LateUpdate()
    {
        if (trackRotation) transform.localRotation = Cardboard.SDK.HeadPose.Orientation;
    }
}

public class CardboardPostRender : MonoBehaviour { }

public class Cardboard : MonoBehaviour
{
    /// <summary>What Cardboard.Controller answers: the head of the stereo rig in the scene.</summary>
    public class StereoController
    {
        public CardboardHead Head { get { return FindObjectOfType<CardboardHead>(); } }
    }

    static Cardboard sdk;
    static readonly StereoController controller = new StereoController();

    static Quaternion sensed = Quaternion.identity, origin = Quaternion.identity;
    static Cardboard() { Engine.ResetHooks += () => { sdk = null; sensed = origin = Quaternion.identity; }; }

    /// <summary>Stand-in control (not the SDK's API): the phone's sensors give this head orientation.</summary>
    public static void SetHeadPose(Quaternion rotation) { sensed = rotation; }
    internal static Quaternion HeadOrientation { get { return Quaternion.Inverse(origin) * sensed; } }

    /// <summary>The Cardboard in the scene; one is made if there is none.</summary>
    public static Cardboard SDK
    {
        get
        {
            if (sdk == null) sdk = FindObjectOfType<Cardboard>();
            if (sdk == null) sdk = new GameObject("Cardboard").AddComponent<Cardboard>();
            return sdk;
        }
    }

    public static StereoController Controller { get { return controller; } }

    public bool VRModeEnabled;
    public Pose3D HeadPose { get; } = new Pose3D();

    public event Action OnTrigger;

    /// <summary>The head's facing (its yaw) becomes the origin.</summary>
    public void Recenter() { origin = Quaternion.Euler(0f, sensed.eulerAngles.y, 0f); }
}
