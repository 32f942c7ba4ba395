/*
 * Holds one shot, made up of a force, a position and a snapshot of every ball's local position and
 * Euler angles, and converts it to and from Photon bytes. A BallHit is built either from live ball
 * objects or from a decoded snapshot, and positionBalls puts the balls back into the snapshot
 * state. Serialize packs everything into one Vector3 array of 34 entries, and Deserialize checks
 * that length before rebuilding the object.
 */
using ExitGames.Client.Photon;
using UnityEngine;

public class BallHit
{
    public const int NUMBER_OF_BALLS = 16;
    /// <summary>
    /// Two entries per ball (16 × 2 = 32) plus one each for force and position gives 34.
    /// </summary>
    public const int SERIALIZATION_ARRAY_LENGTH = 34;
    public Vector3 force;
    public Vector3 position;

    /// <summary>
    /// It is not part of the packed array, so a deserialized hit always has it false.
    /// </summary>
    [System.NonSerialized] public bool isOriginPlayer;
    public PositionAndEuler[] ballsPositionsAndEulers;
    public int forStep;

    public BallHit(Vector3 force, Vector3 position, GameObject[] balls)
    {
        this.force = force;
        this.position = position;
        this.ballsPositionsAndEulers = getPositionsAndEulers(balls);
        this.isOriginPlayer = false;
    }

    public BallHit(Vector3 force, Vector3 position, PositionAndEuler[] ballsPositionsAndEulers)
    {
        this.force = force;
        this.position = position;
        this.ballsPositionsAndEulers = ballsPositionsAndEulers;
        this.isOriginPlayer = false;
    }

    /// <summary>
    /// Expects at most NUMBER_OF_BALLS objects; slots past balls.Length keep their default value.
    /// The array is stored in the field and also returned.
    /// </summary>
    private PositionAndEuler[] getPositionsAndEulers(GameObject[] balls)
    {
        this.ballsPositionsAndEulers = new PositionAndEuler[NUMBER_OF_BALLS];

        for (int i = 0; i < balls.Length; i++)
        {
            var tr = balls[i].transform;
            var entry = new PositionAndEuler(tr.localPosition, tr.localEulerAngles);
            this.ballsPositionsAndEulers[i] = entry;
        }

        return this.ballsPositionsAndEulers;
    }

    public void positionBalls(GameObject[] balls)
    {
        for (int i = 0; i < balls.Length; i++)
        {
            var tr = balls[i].transform;
            var entry = ballsPositionsAndEulers[i];

            // Velocities are cleared before the balls are moved, so they do not keep moving from
            // their previous motion.
            balls[i].GetComponent<Rigidbody>().angularVelocity = Vector3.zero;
            balls[i].GetComponent<Rigidbody>().velocity = Vector3.zero;
            tr.localPosition = entry.position;
            tr.localEulerAngles = entry.eulerAngles;
        }
    }

    /// can also be used in Setup via PhotonPeer.RegisterType(typeof(BallHit), 77, BallHit.Serialize, BallHit.Deserialize);
    public static byte[] Serialize(object customobject)
    {
        var ballHit = (BallHit)customobject;

        // pack the data into a single array
        var arr = new Vector3[SERIALIZATION_ARRAY_LENGTH];
        var balls = ballHit.ballsPositionsAndEulers;
        for (int i = 0; i < balls.Length; i++)
        {
            // Ball i occupies index 2i for its position and 2i+1 for its Euler angles; ball 15
            // uses 30 and 31, which leaves 32 and 33 for force and position.
            var ballIndex = i * 2;
            var entry = balls[i];
            arr[ballIndex] = entry.position;
            arr[ballIndex + 1] = entry.eulerAngles;
        }
        arr[32] = ballHit.force;
        arr[33] = ballHit.position;

        return Protocol.Serialize(arr);
    }

    /// can also be used in Setup via PhotonPeer.RegisterType(typeof(BallHit), 77, BallHit.Serialize, BallHit.Deserialize);
    public static object Deserialize(byte[] serializedHit)
    {
        var arr = Protocol.Deserialize(serializedHit) as Vector3[];
        // A payload that is not a Vector3 array, or has any other length, is logged and yields
        // null instead of a BallHit.
        if (arr == null || arr.Length != SERIALIZATION_ARRAY_LENGTH)
        {
            Debug.LogError("Invalid length for BallHit serialization input.");
            return null;
        }

        var ballsPositionsAndEulers= new PositionAndEuler[NUMBER_OF_BALLS];
        for (int i = 0; i < ballsPositionsAndEulers.Length; i++)
        {
            var entry = new PositionAndEuler();
            var ballIndex = i * 2;
            entry.position = arr[ballIndex];
            entry.eulerAngles = arr[ballIndex + 1];
            ballsPositionsAndEulers[i] = entry;
        }
        Vector3 force = arr[32];
        Vector3 Position = arr[33];

        return new BallHit(force, Position, ballsPositionsAndEulers);
    }
}
