// Stand-in for UnityEngine's TextAsset and Caching, UnityEngine.VR (no headset; the head pose that the Oculus stand-in gives),
// UnityEngine.EventSystems' pointer handler interfaces, and the namespaces UnityEngine.UI, .SceneManagement and .Serialization
// (imported by src, no type used).
namespace UnityEngine
{
    public class TextAsset : Object
    {
        /// <summary>Made by the Player for what Resources.Load answers.</summary>
        public TextAsset(string text) { this.text = text ?? ""; }
        public string text { get; private set; }
    }

    /// <summary>No asset bundle is ever cached here.</summary>
    public static class Caching
    {
        public static bool IsVersionCached(string url, int version) { return false; }
        public static long spaceFree { get { return 4L << 30; } }
        public static long spaceOccupied { get { return 0L; } }
        public static long spaceAvailable { get { return spaceFree; } }
    }
}

namespace UnityEngine.VR
{
    public enum VRNode { Head = 3 }

    public static class VRSettings { public static bool enabled { get { return false; } } }
    public static class VRDevice { public static string family { get { return ""; } } }
    /// <summary>The head's pose from the origin of tracking; the Oculus stand-in sets it (OVRManager.SetHeadPose) and recentres it.</summary>
    public static class InputTracking
    {
        internal static Vector3 position, originPosition;
        internal static Quaternion rotation = Quaternion.identity, originRotation = Quaternion.identity;

        public static Vector3 GetLocalPosition(VRNode node) { return Quaternion.Inverse(originRotation) * (position - originPosition); }
        public static Quaternion GetLocalRotation(VRNode node) { return Quaternion.Inverse(originRotation) * rotation; }

        /// <summary>The head's place and facing (its yaw) become the origin.</summary>
        internal static void Recenter()
        {
            originPosition = position;
            originRotation = Quaternion.Euler(0f, rotation.eulerAngles.y, 0f);
        }
    }
}

namespace UnityEngine.EventSystems
{
    public interface IEventSystemHandler { }
    public interface IPointerClickHandler : IEventSystemHandler { void OnPointerClick(PointerEventData eventData); }
    public interface IPointerEnterHandler : IEventSystemHandler { void OnPointerEnter(PointerEventData eventData); }
    public interface IPointerExitHandler : IEventSystemHandler { void OnPointerExit(PointerEventData eventData); }
    public class BaseEventData { }
    public class PointerEventData : BaseEventData { }
}

namespace UnityEngine.UI { }
namespace UnityEngine.SceneManagement { }
namespace UnityEngine.Serialization { }
