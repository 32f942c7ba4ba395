/*
 * Holds one ball's sampled pose: its index, time, local position and rotation. The pose converts
 * to and from several forms. One is a separator-joined string that JSON sees in place of the
 * ignored position and rotation fields. Others are a queue of nine floats, a fixed 36-byte block
 * built with BitConverter, and a readable text line through the nested DeAndEnCoder. The queue and
 * byte forms share the field order ballIndex, time, position x y z, rotation x y z w, so each
 * writer and its reader must stay in step.
 */
using UnityEngine;
using System.Collections.Generic;
using System.IO;
using System.Text.RegularExpressions;
using System ;
using System.Linq;
using JsonFx.Json;

public class BallKeyFrame {

    const char SEPARATOR = '|';

    public float time ;
    public int ballIndex ;
    [JsonIgnore]
    public Vector3 position;
    [JsonIgnore]
    public Quaternion rotation;

    public BallKeyFrame() {
    }

    public BallKeyFrame(int ballIndex, float time, Vector3 position, Quaternion rotation) {
        this.ballIndex = ballIndex;
        this.time = time;
        this.position = position ;
        this.rotation = rotation ;
    }

    /// <summary>
    /// Position and rotation are JsonIgnore, so this string is what carries the pose through JSON.
    /// The setter expects at least seven separator-delimited values in the getter's order; fewer
    /// makes the indexing throw.
    /// </summary>
    public string positionAndRotation {
        get {
            string posAndRot =
                RollingBall.EncodeFloat(position.x) + SEPARATOR +
                RollingBall.EncodeFloat(position.y) + SEPARATOR +
                RollingBall.EncodeFloat(position.z) + SEPARATOR +
                RollingBall.EncodeFloat(rotation.x) + SEPARATOR +
                RollingBall.EncodeFloat(rotation.y) + SEPARATOR +
                RollingBall.EncodeFloat(rotation.z) + SEPARATOR +
                RollingBall.EncodeFloat(rotation.w);
            return posAndRot;
        }
        set {
            string[] values = value.Split(SEPARATOR) ;
            position.x = RollingBall.ParseFloat(values [0]);
            position.y = RollingBall.ParseFloat(values [1]);
            position.z = RollingBall.ParseFloat(values [2]);
            rotation.x = RollingBall.ParseFloat(values [3]);
            rotation.y = RollingBall.ParseFloat(values [4]);
            rotation.z = RollingBall.ParseFloat(values [5]);
            rotation.w = RollingBall.ParseFloat(values [6]);
        }
    }

    /// <summary>
    /// Appends nine floats with ballIndex stored as a float; ReadFromQueue casts it back and must
    /// consume the same nine values in the same order.
    /// </summary>
    public void AddToArray(Queue<float> queue) {
        queue.Enqueue(ballIndex);
        queue.Enqueue(time);
        queue.Enqueue(position.x);
        queue.Enqueue(position.y);
        queue.Enqueue(position.z);
        queue.Enqueue(rotation.x);
        queue.Enqueue(rotation.y);
        queue.Enqueue(rotation.z);
        queue.Enqueue(rotation.w);
    }

    public static BallKeyFrame ReadFromQueue(Queue<float> queue) {
        var ballIndex = (int)queue.Dequeue();
        var time = queue.Dequeue();
        var x = queue.Dequeue();
        var y = queue.Dequeue();
        var z = queue.Dequeue();
        var pos = new Vector3(x, y, z);

        var rx = queue.Dequeue();
        var ry = queue.Dequeue();
        var rz = queue.Dequeue();
        var rw = queue.Dequeue();
        var rot = new Quaternion(rx, ry, rz, rw);

        return new BallKeyFrame(ballIndex, time, pos, rot);
    }

    /// <summary>
    /// Counts as the same pose within 0.005 per position component and the looser 0.1 on rotation.
    /// </summary>
    internal bool IsAlmostTheSameAs(BallKeyFrame ballKeyFrame) {
        return position.AlmostEquals(ballKeyFrame.position, 0.005f) &&
            rotation.AlmostEquals(ballKeyFrame.rotation, 0.1f)
            ;
    }

    // ===--- 4 byte for a float

    public static byte[] Serialize(object o) {
        // The object must be a BallKeyFrame; any other type makes the cast throw.
        var bkf = (BallKeyFrame)o;

        // Index, time, three position and four rotation values, each 4 bytes, make 36 bytes;
        // BallKeyFrames computes frame offsets from the same count.
        var floatCount = 1 +
            1 +
            3 +
            4;
        MemoryStream memoryStream = new MemoryStream(floatCount * 4);
        // Unlike the queue form, the index is written as raw int bytes, which Deserialize reads
        // back with ToInt32 at offset 0.
        memoryStream.Write(BitConverter.GetBytes(bkf.ballIndex), 0, 4);
        memoryStream.Write(BitConverter.GetBytes(bkf.time), 0, 4);
        memoryStream.Write(BitConverter.GetBytes(bkf.position.x), 0, 4);
        memoryStream.Write(BitConverter.GetBytes(bkf.position.y), 0, 4);
        memoryStream.Write(BitConverter.GetBytes(bkf.position.z), 0, 4);
        memoryStream.Write(BitConverter.GetBytes(bkf.rotation.x), 0, 4);
        memoryStream.Write(BitConverter.GetBytes(bkf.rotation.y), 0, 4);
        memoryStream.Write(BitConverter.GetBytes(bkf.rotation.z), 0, 4);
        memoryStream.Write(BitConverter.GetBytes(bkf.rotation.w), 0, 4);

        return memoryStream.ToArray();
    }

    /// <summary>
    /// Reads offsets 0 to 32 in steps of 4, mirroring Serialize; the array needs at least 36 bytes
    /// or BitConverter throws.
    /// </summary>
    public static BallKeyFrame Deserialize(byte[] bytes) {
        var ballIndex = BitConverter.ToInt32(bytes, 0);
        var time = BitConverter.ToSingle(bytes, 4);
        Vector3 pos;
        pos = new Vector3();
        pos.x = BitConverter.ToSingle(bytes, 8);
        pos.y = BitConverter.ToSingle(bytes, 12);
        pos.z = BitConverter.ToSingle(bytes, 16);
        Quaternion rotation;
        rotation = new Quaternion();
        rotation.x = BitConverter.ToSingle(bytes, 20);
        rotation.y = BitConverter.ToSingle(bytes, 24);
        rotation.z = BitConverter.ToSingle(bytes, 28);
        rotation.w = BitConverter.ToSingle(bytes, 32);

        return new BallKeyFrame(ballIndex, time, pos, rotation);
    }

    internal static BallKeyFrame FromTransform(int ballIndex, float time, Transform transform) {
        return new BallKeyFrame(ballIndex, time, transform.localPosition, transform.rotation);
    }


    public static class DeAndEnCoder
    {
        /// <summary>
        /// Matches the layout Encode writes: digits, a colon, digits, a parenthesised index, then
        /// seven pipe-separated tokens.
        /// </summary>
        private static Regex decoderRegex = new Regex(@"(\d+):(\d+)\s+\((\d*)\)\s+(\S+)\|(\S+)\|(\S+)\|(\S+)\|(\S+)\|(\S+)\|(\S+)");
        public static BallKeyFrame Decode(string inputString)
        {
            var match = decoderRegex.Match(inputString);
            if (match.Success)
            {
                // Groups.Count is the pattern's ten groups plus the whole match, so with this
                // pattern it is 11.
                if (match.Groups.Count == 11)
                {
                    var seconds = match.Groups[1].Value;
                    var centis = match.Groups[2].Value;
                    var ballIndex = match.Groups[3].Value;
                    var xPos = match.Groups[4].Value;
                    var yPos = match.Groups[5].Value;
                    var zPos = match.Groups[6].Value;
                    var xRot = match.Groups[7].Value;
                    var yRot = match.Groups[8].Value;
                    var zRot = match.Groups[9].Value;
                    var wRot = match.Groups[10].Value;

                    return new BallKeyFrame()
                    {
                        time = RollingBall.ParseFloat(seconds + "." + centis),
                        ballIndex = int.Parse(ballIndex),
                        position = new Vector3(RollingBall.ParseFloat(xPos), RollingBall.ParseFloat(yPos), RollingBall.ParseFloat(zPos)),
                        rotation = new Quaternion(RollingBall.ParseFloat(xRot), RollingBall.ParseFloat(yRot), RollingBall.ParseFloat(zRot), RollingBall.ParseFloat(wRot)),
                    };
                }
                else
                {
                    Debug.LogError("Could not parse BallKeyFrame: Bad number of groups found: " + match.Groups.Count);
                }
            }
            else
            {
                Debug.LogError("Could not parse BallKeyFrame: No pattern match.");
            }
            // Both failures log and fall through to null, so callers must check the result.
            return null;
        }

        public static string Encode(BallKeyFrame bkf)
        {
            // The time gets two or more integer digits and four decimals in invariant culture,
            // then the dot becomes a colon: 3.25 turns into "03:2500", left-aligned in seven
            // characters.
            var output = string.Format("{0,-7}  {1}  {2}",
                              bkf.time.ToString("00.0000", System.Globalization.CultureInfo.InvariantCulture).Replace(".", ":"), // [sec]:[fraction]
                              string.Format("({0})", bkf.ballIndex),
                              bkf.positionAndRotation
            );
            return output;
        }
    }
}
