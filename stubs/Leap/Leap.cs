// Stand-in for the Leap Motion v2 C# API (namespace Leap: Controller, Frame, HandList, Hand, Arm, Vector): no device is connected,
// so every frame is an invalid frame without hands, unless the stand-in's control Controller.Give hands it a frame (a test's
// device: connected from then on, seeing that frame). Frame.Serialize/Deserialize round-trip a frame and its hands.
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;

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
        public Vector ElbowPosition { get; set; } = new Vector();
    }

    /// <summary>Positions in millimetres from the device, Leap's right-handed axes (y up, z toward the user).</summary>
    public class Hand
    {
        /// <summary>No hand: invalid.</summary>
        public Hand() { }

        /// <summary>A tracked hand: valid, fully confident, palm and wrist at this point, palm down, fingers away from the user.</summary>
        public Hand(bool left, Vector palm)
        {
            IsValid = true;
            IsLeft = left;
            Confidence = 1f;
            PalmPosition = palm;
            WristPosition = new Vector(palm.x, palm.y, palm.z + 50f);
            Arm.ElbowPosition = new Vector(palm.x, palm.y - 50f, palm.z + 300f);
            PalmNormal = new Vector(0f, -1f, 0f);
            Direction = new Vector(0f, 0f, -1f);
        }

        public bool IsValid { get; set; }
        public bool IsLeft { get; set; }
        public bool IsRight { get { return IsValid && !IsLeft; } }
        public float Confidence { get; set; }
        public Vector PalmPosition { get; set; } = new Vector();
        public Vector PalmNormal { get; set; } = new Vector();
        public Vector Direction { get; set; } = new Vector();
        public Vector WristPosition { get; set; } = new Vector();
        public Arm Arm { get; } = new Arm();
    }

    public class HandList : IEnumerable<Hand>
    {
        internal readonly List<Hand> hands = new List<Hand>();
        public int Count { get { return hands.Count; } }
        /// <summary>The hand furthest left (least x); with no hands, an invalid hand.</summary>
        public Hand Leftmost { get { return hands.OrderBy(h => h.PalmPosition.x).FirstOrDefault() ?? new Hand(); } }
        public Hand Rightmost { get { return hands.OrderBy(h => h.PalmPosition.x).LastOrDefault() ?? new Hand(); } }
        public IEnumerator<Hand> GetEnumerator() { return hands.GetEnumerator(); }
        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
    }

    public class Frame
    {
        /// <summary>An invalid frame without hands.</summary>
        public Frame() { }

        /// <summary>A valid frame seeing these hands (none: the hands were lost).</summary>
        public Frame(params Hand[] hands)
        {
            IsValid = true;
            Hands.hands.AddRange(hands);
        }

        public bool IsValid { get; private set; }
        public HandList Hands { get; } = new HandList();

        /// <summary>The frame's validity, then each hand: validity, side, confidence and its points.</summary>
        public byte[] Serialize
        {
            get
            {
                var stream = new MemoryStream();
                var w = new BinaryWriter(stream);
                w.Write(IsValid);
                w.Write(Hands.Count);
                foreach (Hand h in Hands)
                {
                    w.Write(h.IsValid); w.Write(h.IsLeft); w.Write(h.Confidence);
                    foreach (Vector v in new[] { h.PalmPosition, h.PalmNormal, h.Direction, h.WristPosition, h.Arm.ElbowPosition })
                    {
                        w.Write(v.x); w.Write(v.y); w.Write(v.z);
                    }
                }
                return stream.ToArray();
            }
        }

        public void Deserialize(byte[] data)
        {
            Hands.hands.Clear();
            IsValid = false;
            if (data == null || data.Length < 5) return;
            var r = new BinaryReader(new MemoryStream(data));
            IsValid = r.ReadBoolean();
            for (int i = r.ReadInt32(); i > 0; i--)
            {
                var h = new Hand { IsValid = r.ReadBoolean(), IsLeft = r.ReadBoolean(), Confidence = r.ReadSingle() };
                h.PalmPosition = Read(r); h.PalmNormal = Read(r); h.Direction = Read(r); h.WristPosition = Read(r); h.Arm.ElbowPosition = Read(r);
                Hands.hands.Add(h);
            }
        }

        static Vector Read(BinaryReader r) { return new Vector(r.ReadSingle(), r.ReadSingle(), r.ReadSingle()); }
    }

    public class Controller
    {
        static Frame given;

        static Controller() { UnityEngine.Engine.ResetHooks += () => given = null; }

        /// <summary>Stand-in control (not Leap API): a device is connected and sees this frame from now on; null unplugs it.</summary>
        public static void Give(Frame frame) { given = frame; }

        public bool IsConnected { get { return given != null; } }
        public Frame Frame() { return given ?? new Frame(); }
        public Frame Frame(int history) { return Frame(); }
    }
}
