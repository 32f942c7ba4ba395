/*
 * Bundles the keyframes for one table and step and packs them into bytes. The layout is a 12-byte
 * header of three ints (frame count, table index, from-step), followed by each frame's 36-byte
 * block from BallKeyFrame.Serialize. Deserialize reads the header, checks the count against the
 * remaining length and cuts each frame out at its fixed offset.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Linq;
using System.IO;


public class BallKeyFrames
{
    const int A_32BIT_INT_HAS_4BYTES = 4 ;
    const int SIZE_OF_FLOAT_AS_BYTES = 4;
    /// <summary>
    /// Must equal the nine values BallKeyFrame.Serialize writes, since both packing and unpacking
    /// derive frame offsets from it.
    /// </summary>
    public const int FLOAT_COUNT_PER_BALLKEYFRAME = 1 +
                    1 +
                    3 +
                    4;
    /// <summary>
    /// Header slots, in the order Serialize writes the three ints.
    /// </summary>
    const int SERIALIZATIION_INDEX_FRAMECOUNT = 0 ;
    const int SERIALIZATIION_INDEX_TABLE_ID = 1 ;
    const int SERIALIZATIION_INDEX_FROM_STEP = 2 ;

    public List<BallKeyFrame> frames ;
    public int tableIndex ;
    public int fromStep ;



    public BallKeyFrames(){
    }

    public BallKeyFrames(int tableIndex, int fromStep, List<BallKeyFrame> frames){
        this.tableIndex = tableIndex ;
        this.fromStep = fromStep ;
        this.frames = frames ;
    }


    public static byte[] Serialize(object o) {
        var ballKeyFrames = (BallKeyFrames)o;
        var frameCount = ballKeyFrames.frames.Count;
        var headerInts = new int[] {
            frameCount,
            ballKeyFrames.tableIndex,
            ballKeyFrames.fromStep,
        } ;

        int numberOfBytesPerFrame = FLOAT_COUNT_PER_BALLKEYFRAME * SIZE_OF_FLOAT_AS_BYTES;
        int numberOfHeaderBytes = headerInts.Length * A_32BIT_INT_HAS_4BYTES;
        MemoryStream memoryStream = new MemoryStream(numberOfHeaderBytes +
                                                     frameCount * numberOfBytesPerFrame);
        foreach (var bkf in headerInts) {
            memoryStream.Write(BitConverter.GetBytes(bkf), 0, A_32BIT_INT_HAS_4BYTES);
        }
        foreach (var bkf in ballKeyFrames.frames) {
            var bytes = BallKeyFrame.Serialize(bkf);
            memoryStream.Write(bytes, 0, bytes.Length);
        }

        return memoryStream.ToArray();
    }

    public static BallKeyFrames Deserialize(byte[] bytes) {

        int[] headerInts = new int[3];
        for (int i = 0; i < headerInts.Length; i++) {
            headerInts [i] = BitConverter.ToInt32(bytes, i*A_32BIT_INT_HAS_4BYTES) ;
        }

        int frameCount = headerInts [SERIALIZATIION_INDEX_FRAMECOUNT];
        int tableIndex = headerInts [SERIALIZATIION_INDEX_TABLE_ID] ;
        int fromStep = headerInts [SERIALIZATIION_INDEX_FROM_STEP] ;
        var numberOfHeaderBytes = ( headerInts.Length * A_32BIT_INT_HAS_4BYTES) ;

        int numberOfBytesPerFrame = FLOAT_COUNT_PER_BALLKEYFRAME * SIZE_OF_FLOAT_AS_BYTES;
        // Example: 84 bytes leave 72 after the 12-byte header, room for two 36-byte frames; a
        // count of 3 or a negative count throws before any frame is read, and bytes past the
        // counted frames are ignored.
        int maxFrameCount = (bytes.Length - numberOfHeaderBytes) / numberOfBytesPerFrame;
        if (frameCount < 0 || frameCount > maxFrameCount) {
            throw new ArgumentException("Frame count " + frameCount + " does not match data length " + bytes.Length);
        }

        var list = new List<BallKeyFrame>(frameCount);
        for (var i = 0; i < frameCount; i++) {
            var takeFromOverallIndex = numberOfHeaderBytes + (i * FLOAT_COUNT_PER_BALLKEYFRAME * SIZE_OF_FLOAT_AS_BYTES) ;
            // Each frame gets its own 36-byte copy because BallKeyFrame.Deserialize reads from
            // offset 0.
            var frameBytes = bytes.Skip(takeFromOverallIndex).Take(SIZE_OF_FLOAT_AS_BYTES * FLOAT_COUNT_PER_BALLKEYFRAME).ToArray();
            list.Add(BallKeyFrame.Deserialize(frameBytes));
        }

        return new BallKeyFrames(tableIndex, fromStep, list)  ;
    }
}
