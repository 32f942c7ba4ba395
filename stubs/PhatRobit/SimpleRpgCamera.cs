// Stand-in for PhatRobit's Simple RPG Camera (an orbit camera asset): holds the settings the game sets, moves no camera.
using UnityEngine;

namespace PhatRobit
{
    public class SimpleRpgCamera : MonoBehaviour
    {
        public bool allowRotation = true;
        public bool disableWhileUnlocked;
        public bool invertRotationX;
        public bool invertRotationY;
        public bool mouseLook;
        public bool useJoystick;
        public bool stayBehindTarget;
        public Vector2 rotationSensitivity = new Vector2(5f, 3f);
        public Vector2 mouseDragSensitivity = new Vector2(5f, 3f);
        public float rotationSmoothing = 50f;
    }
}
