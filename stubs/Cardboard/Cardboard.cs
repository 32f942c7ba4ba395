// Stand-in for the Google Cardboard SDK for Unity 0.5-0.7 (Cardboard, CardboardHead, CardboardPostRender, Pose3D, and the stereo
// controller behind Cardboard.Controller): no phone sensors, so the head pose stays level and forward; VR mode is off (a mono
// view) unless the game turns it on, and nothing is rendered. The trigger is pulled only through PullTrigger, the stand-in's
// control.
using System;
using UnityEngine;

public class Pose3D
{
    public Quaternion Orientation { get; } = Quaternion.identity;
}

public class CardboardHead : MonoBehaviour
{
    public bool trackRotation = true;
    public bool trackPosition = true;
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

    static Cardboard() { Engine.ResetHooks += () => sdk = null; }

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

    public void Recenter() { }

    /// <summary>Stand-in control: the player pulls the viewer's trigger.</summary>
    public void PullTrigger() { OnTrigger?.Invoke(); }
}
