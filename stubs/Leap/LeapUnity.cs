// Stand-in for the Leap Motion v2 Unity core assets (HandController, HandModel, RiggedHand, RigidHand, FingerModel,
// LeapCameraAlignment, LeapImageRetriever, and the ToUnity/ToUnityScaled extensions of Leap.Vector): the device and its frames
// are Leap.Controller's (no hands unless a test gives a frame). HandController never spawns hand models; a hand model places
// itself from the Leap hand it is given, through its controller.
using Leap;
using UnityEngine;

public static class LeapUnityExtensions
{
    /// <summary>Leap millimetres to Unity metres.</summary>
    public const float INPUT_SCALE = 0.001f;

    /// <summary>Leap's right-handed axes to Unity's left-handed ones (z flipped); mirrored flips x.</summary>
    public static Vector3 ToUnity(this Vector v, bool mirror = false)
    {
        return new Vector3(mirror ? -v.x : v.x, v.y, -v.z);
    }

    public static Vector3 ToUnityScaled(this Vector v, bool mirror = false)
    {
        return ToUnity(v, mirror) * INPUT_SCALE;
    }
}

public class HandController : MonoBehaviour
{
    public HandModel leftGraphicsModel;
    public HandModel rightGraphicsModel;

    readonly Controller leap_controller_ = new Controller();

    public bool IsConnected() { return leap_controller_.IsConnected; }
    public Leap.Frame GetFrame() { return leap_controller_.Frame(); }
    public HandModel[] GetAllGraphicsHands() { return new HandModel[0]; }
    public void DestroyAllHands() { }
}

public class HandModel : MonoBehaviour
{
    public FingerModel[] fingers = new FingerModel[5];
    public Transform palm;
    public Transform forearm;

    protected Hand hand_;
    protected HandController controller_;

    public Hand GetLeapHand() { return hand_; }
    public void SetLeapHand(Hand hand) { hand_ = hand; }
    public HandController GetController() { return controller_; }
    public void SetController(HandController controller) { controller_ = controller; }

    public virtual void InitHand() { }
    public virtual void UpdateHand() { }

    bool Tracked { get { return hand_ != null && controller_ != null; } }
    Vector3 Point(Vector v) { return controller_.transform.TransformPoint(v.ToUnityScaled()); }

    public Vector3 GetPalmPosition() { return Tracked ? Point(hand_.PalmPosition) : transform.position; }
    public Vector3 GetWristPosition() { return Tracked ? Point(hand_.WristPosition) : transform.position; }
    public Vector3 GetPalmDirection() { return Tracked ? controller_.transform.TransformDirection(hand_.Direction.ToUnity()) : transform.forward; }

    public Quaternion GetPalmRotation()
    {
        if (!Tracked) return transform.rotation;
        return controller_.transform.rotation * Quaternion.LookRotation(hand_.Direction.ToUnity(), -hand_.PalmNormal.ToUnity());
    }

    public Vector3 GetArmCenter()
    {
        if (!Tracked) return transform.position;
        return Point(hand_.WristPosition) * 0.5f + Point(hand_.Arm.ElbowPosition) * 0.5f;
    }

    public Quaternion GetArmRotation()
    {
        if (!Tracked) return transform.rotation;
        Vector3 direction = Point(hand_.WristPosition) - Point(hand_.Arm.ElbowPosition);
        return direction == Vector3.zero ? controller_.transform.rotation : Quaternion.LookRotation(direction);
    }
}

public class RiggedHand : HandModel { }

public class RigidHand : HandModel
{
    public float filtering = 0.5f;
    public override void UpdateHand() { }
}

public class FingerModel : MonoBehaviour
{
    public Transform[] bones = new Transform[4];

    Vector3 offset;

    public void SetOffset(Vector3 offset) { this.offset = offset; }
    public virtual void UpdateFinger() { }
    public Quaternion GetBoneRotation(int bone) { return bones[bone] != null ? bones[bone].rotation : Quaternion.identity; }
}

public class LeapCameraAlignment : MonoBehaviour { }

public class LeapImageRetriever : MonoBehaviour { }
