using UnityEngine;

/// <summary>
/// Works out where the local shooting avatar stands and faces at the table, and sends it through
/// the delegate (an RPC to every client). The avatar stands behind the white ball on the cue line,
/// as far back as the chosen stroke needs; which stroke depends on how far the white ball lies from
/// the table border behind it. Distances are in world units on the XZ plane.
/// </summary>
public class ActorPositionsCalculator
{
    /// <summary>
    /// The longest reach from the table border to the white ball; the longest stroke covers reaches
    /// above 1.0.
    /// </summary>
    public const float MAX_DISTANCE_BETWEEN_WHITEBALL_AND_TABLEBORDER_TO_SHOOT = 1.2f;
    /// <summary>
    /// How far outside the table border the avatar stands to place the white ball.
    /// </summary>
    const float WHITEBALL_PLACEMENT_DISTANCE_FROM_TABLEBORDER = 0.5f;

    CueController cueController;
    BallInHandController ballInHandController;
    BilliardBoss.SendActorDestinationDelegate sendActorDestination;
    Transform tableOrigin;
    Vector3 tableMin;
    Vector3 tableMax;
    BilliardActorDestination lastSentDestination;

    public ActorPositionsCalculator(CueController cueController, BallInHandController ballInHandController,
        BilliardBoss.SendActorDestinationDelegate sendActorDestination, Transform tableOrigin)
    {
        this.cueController = cueController;
        this.ballInHandController = ballInHandController;
        this.sendActorDestination = sendActorDestination;
        this.tableOrigin = tableOrigin;
        // Same helpers as BilliardBoss.ClampPositionToTable: the playing surface's corners.
        tableMin = GameObject.Find("TableMinHelper").transform.position;
        tableMax = GameObject.Find("TableMaxHelper").transform.position;
    }

    /// <summary>
    /// Keeps the cue told how far the white ball is from the border behind it. While the player
    /// aims, the avatar is sent (without an animation) to the stand point of the current aim once
    /// the aiming gesture has ended, and only when that point changed.
    /// </summary>
    public void OnUpdate(int step, Gender gender, bool gestureEnded)
    {
        Vector3 forward = GetFlatDirection(cueController.GetForwardVector());
        cueController.SetDistanceToTableBorder(GetDistanceToTableBorder(cueController.GetWhiteballTransform().position, -forward));

        if (!gestureEnded || !cueController.isPlayerControllingCue || ballInHandController.IsEnabled())
        {
            return;
        }
        BilliardActorDestination aim = GetShotDestination(forward, gender, null);
        BilliardActorDestination destination = BilliardActorDestination.CreateWithOnlyPositionalData(aim.GetTableLocalPosition(), aim.forward, step);
        if (!destination.AlmostEquals(lastSentDestination))
        {
            Send(destination);
        }
    }

    /// <summary>
    /// A shot sends the stand point with the stroke that fits the reach; a white-ball placement
    /// sends the point just outside the nearest table border, facing the placed ball.
    /// </summary>
    public void SendActorActionDestination(BilliardsPlayerAction playerAction)
    {
        if (playerAction.shotType == BilliardsPlayerAction.ShotType.whiteballPlacement)
        {
            Vector3 ballPosition = new Vector3(playerAction.hitpoint.x, tableMin.y, playerAction.hitpoint.y);
            Vector3 outward = GetOutwardNormalOfNearestBorder(ballPosition);
            float distance = GetDistanceToTableBorder(ballPosition, outward) + WHITEBALL_PLACEMENT_DISTANCE_FROM_TABLEBORDER;
            Vector3 standPoint = ballPosition + outward * distance;
            standPoint.y = tableOrigin.position.y;   // on the floor the table stands on
            Send(new BilliardActorDestination(tableOrigin.InverseTransformPoint(standPoint), -outward,
                new BilliardActorAnimation(SurrealNavAgent.BilliardMoves.blrd_whiteball), playerAction));
        }
        else
        {
            Send(GetShotDestination(GetFlatDirection(playerAction.direction), playerAction.gender, playerAction));
        }
    }

    /// <summary>
    /// After a shot the avatar stays where it stood and plays a reaction to how the turn went.
    /// </summary>
    public void SendPostTurnActorDestination(TurnEventsRecorder.TurnRating turnRating, int step, Gender gender)
    {
        BilliardActorDestination standing = lastSentDestination ?? GetShotDestination(GetFlatDirection(cueController.GetForwardVector()), gender, null);
        Send(new BilliardActorDestination(standing.GetTableLocalPosition(), standing.forward,
            BilliardActorAnimation.CreateFromTurnRating(turnRating),
            BilliardsPlayerAction.CreateForPostTurnAnimation(step, gender)));
    }

    private BilliardActorDestination GetShotDestination(Vector3 forward, Gender gender, BilliardsPlayerAction playerAction)
    {
        Vector3 whiteball = cueController.GetWhiteballTransform().position;
        BilliardActorAnimation animation = BilliardActorAnimation.CreateShotAnimFromDistance(GetDistanceToTableBorder(whiteball, -forward));
        // The cue is held in the right hand, so the body stands left of the cue line.
        Vector3 right = Vector3.Cross(Vector3.up, forward);
        Vector3 standPoint = whiteball - forward * animation.GetDistance(gender) - right * animation.GetPerpendicularCorrection(gender);
        standPoint.y = tableOrigin.position.y;   // on the floor the table stands on
        return new BilliardActorDestination(tableOrigin.InverseTransformPoint(standPoint), forward, animation, playerAction);
    }

    private void Send(BilliardActorDestination destination)
    {
        lastSentDestination = BilliardActorDestination.CopyOf(destination);
        sendActorDestination(destination);
    }

    /// <summary>
    /// Distance from the point to where a ray in the direction leaves the playing surface; zero
    /// for a point already outside it.
    /// </summary>
    private float GetDistanceToTableBorder(Vector3 point, Vector3 direction)
    {
        float distance = float.PositiveInfinity;
        if (direction.x != 0f)
        {
            distance = Mathf.Min(distance, ((direction.x > 0f ? tableMax.x : tableMin.x) - point.x) / direction.x);
        }
        if (direction.z != 0f)
        {
            distance = Mathf.Min(distance, ((direction.z > 0f ? tableMax.z : tableMin.z) - point.z) / direction.z);
        }
        return Mathf.Max(distance, 0f);
    }

    private Vector3 GetOutwardNormalOfNearestBorder(Vector3 point)
    {
        float[] distances = { point.x - tableMin.x, tableMax.x - point.x, point.z - tableMin.z, tableMax.z - point.z };
        Vector3[] normals = { Vector3.left, Vector3.right, Vector3.back, Vector3.forward };
        int nearest = 0;
        for (int i = 1; i < distances.Length; i++)
        {
            if (distances[i] < distances[nearest])
            {
                nearest = i;
            }
        }
        return normals[nearest];
    }

    private static Vector3 GetFlatDirection(Vector3 direction)
    {
        direction.y = 0f;
        return direction.normalized;
    }
}
