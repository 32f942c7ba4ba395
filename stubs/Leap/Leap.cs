// Stand-in for the Leap Motion v2 C# API (namespace Leap: Controller, Frame, HandList, Hand, Arm, Vector): no device is connected,
// so every frame is an invalid frame without hands. Frame.Serialize/Deserialize round-trip such a frame.
using System.Collections;
using System.Collections.Generic;

namespace Leap
{
    public class Vector
    {
        public float x, y, z;
        public Vector() { }
        public Vector(float x, float y, float z) { this.x = x; this.y = y; this.z = z; }
    }

    public class Arm
    {
        public Vector ElbowPosition { get; } = new Vector();
    }

    public class Hand
    {
        public bool IsValid { get { return false; } }
        public bool IsLeft { get { return false; } }
        public bool IsRight { get { return false; } }
        public float Confidence { get { return 0f; } }
        public Vector PalmPosition { get; } = new Vector();
        public Vector PalmNormal { get; } = new Vector();
        public Vector Direction { get; } = new Vector();
        public Vector WristPosition { get; } = new Vector();
        public Arm Arm { get; } = new Arm();
    }

    public class HandList : IEnumerable<Hand>
    {
        readonly List<Hand> hands = new List<Hand>();
        public int Count { get { return hands.Count; } }
        /// <summary>With no hands, an invalid hand.</summary>
        public Hand Leftmost { get { return new Hand(); } }
        public Hand Rightmost { get { return new Hand(); } }
        public IEnumerator<Hand> GetEnumerator() { return hands.GetEnumerator(); }
        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
    }

    public class Frame
    {
        public bool IsValid { get; private set; }
        public HandList Hands { get; } = new HandList();

        /// <summary>Two bytes: the frame's validity and its hand count (always 0 here).</summary>
        public byte[] Serialize { get { return new byte[] { (byte)(IsValid ? 1 : 0), 0 }; } }

        public void Deserialize(byte[] data)
        {
            IsValid = data != null && data.Length > 0 && data[0] == 1;
        }
    }

    public class Controller
    {
        public bool IsConnected { get { return false; } }
        public Frame Frame() { return new Frame(); }
        public Frame Frame(int history) { return new Frame(); }
    }
}
