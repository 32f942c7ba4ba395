/*
 * Simulates a pool table in two dimensions, with 2D x mapped to world X and 2D y mapped to world
 * Z. Each frame is split into sub-steps: find the soonest event within the remaining time (a rail,
 * a pocket-jaw segment, a pocket, or a ball-to-ball contact), move every moving ball up to that
 * moment, resolve the event, and repeat on what is left. Per-ball state lives in parallel arrays
 * indexed by ball number, with 0 the cue ball, plus two bitmasks; a ball counts as moving only
 * when it has both its on-table bit and its in-motion bit. RenderBilliardsTable is called once per
 * frame and also animates balls falling into pockets. Shoot, Rack and PlaceBall change state
 * between frames, and callbacks report collisions, pocketing, sinking and all balls stopping.
 */
using System;
using UnityEngine;
using System.Collections.Generic;

public class BilliardsPhysics
{
    // ball
    const float cfBallDiameter = 0.065722495f;
    /// <summary>
    /// Contact between two balls is tested against the full diameter, because two centers one
    /// diameter apart means the balls are touching.
    /// </summary>
    const float cfBallRadius = cfBallDiameter / 2f;
    /// <summary>
    /// Compared against squared center distances in BallsCollide and BuildTouchingArray, so no
    /// square root is needed.
    /// </summary>
    const float cfBallDiameterSquared = cfBallDiameter * cfBallDiameter;
    const float cfBallMass = 0.5f;

    // time of contact
    const float cfCueContactTime = 0.010f;

    // stiffness of balls
    const float cfK = 10f;

    // amount of momentum lost by the ball when it hits the cushion
    // comparing a ball bouncing on the floor with a ball on the table,
    // the ball on the table hits in one line and thus the floor
    // has a slightly greater loss of energy
    const float cfCushionMomentumLoss = 0.84f;

    // useful numbers
    const float cfEqualateralTriangleBaseHeight = 0.8660254f;

    /// <summary>
    /// Both pocket ratios are fractions of rTable.width; with a width of 1.8686 the corner size is
    /// about 0.1588 and the side size is about 0.0742.
    /// </summary>
    const float cfCornerPocketRatio = 0.085f;
    const float cfSidePocketRatio = 0.039717562f;

    /// <summary>
    /// Event ids share one integer range: 1 to 4 are the rails (1 left, 2 top at yMin, 3 right, 4
    /// bottom at yMax), 5 to 16 are the twelve jaw segments, and 17 upward are the pockets.
    /// </summary>
    const int ciCushionPocketCushionBase = 5;

    const int ciPocketCount = 6;
    /// <summary>
    /// Evaluates to 17, so pocket index p maps to event id 17 + p, for p from 0 to 5.
    /// </summary>
    const int ciCushionPocketBase = (ciPocketCount * 2) + 5;

    // up to 16 balls can be on the table
    const int  ciMaxBallsAllowedOnTable = 16;

    // friction coefficients
    const float cfCoefficientOfSlidingFriction = 0.2f;
    /// <summary>
    /// Gives a constant deceleration of 0.01 × 11 = 0.11 units per second squared in
    /// ReduceBallVelocityDueToFriction.
    /// </summary>
    const float cfCoefficientOfRollingFriction = 0.01f;

    // ball indexes
    const int ciCueBall = 0;

    // three-ball rack
    static int[] aiRackThreeBall = { 1, 2, 3 };

    // eight-ball rack
    static int[] aiRackEightBall = { 1, 14, 15, 2, 8, 3, 11, 7, 12, 13, 5, 4, 9, 6, 10 };


    /// <summary>
    /// These arrays are sized 16 in the constructor. Entries at or above ciMaxBallCount are skipped
    /// by every simulation loop.
    /// </summary>
    Vector2[] av2BallPosition;
    Vector2[] av2BallVelocity;
    /// <summary>
    /// Holds the speed of each moving ball and 0 for a resting ball. Multiplied by a time it gives
    /// the distance covered, for the broad-phase check in BallsCollide.
    /// </summary>
    float[] afBallRange;
    GameObject[] agoBalls;

    /// <summary>
    /// The area a ball center may occupy: the tabletop bounds inset by one ball diameter on each
    /// side.
    /// </summary>
    Rect rTable;
    /// <summary>
    /// rTable grown by 0.4 corner pocket sizes on every side. A predicted position outside it
    /// counts as pocketed, and PlaceBall accepts only positions inside it.
    /// </summary>
    Rect rOuterTable;
    Vector2 v2TableCenter;
    Vector3 v3HeadSpot;
    /// <summary>
    /// Twelve jaw segments, two per pocket, in pocket order: TL, BL, TR, BR, top side, bottom side.
    /// Segments 2k and 2k+1 belong to pocket k.
    /// </summary>
    Vector2[] av2PocketCushionPoint;
    Vector2[] av2PocketCushionDirection;
    Vector2[] av2PocketCushionNormal;
    /// <summary>
    /// The event id of the last rail or jaw each ball bounced off, with 0 meaning none.
    /// PredictPocketCollision skips that jaw so a ball leaving it is not caught again at once. The
    /// entry is cleared on ball contact, stop and rack.
    /// </summary>
    int[] aiLastCushionHit;
    Vector2[] av2PocketCenter;
    Vector2[] av2PocketDropBoundsCenter;
    /// <summary>
    /// Bitmask of rack neighbours for each ball. Ball n uses bit n-1, so ball 1 is 1 and ball 3 is
    /// 4; ManageTheBreak walks the masks in the same order.
    /// </summary>
    int[] aiTouchingAtTheBreak;
    bool bInitialized;
    bool bInDemoMode;
    /// <summary>
    /// -2 and -1 are waiting states for StrikeBallIfInDemoMode; any other value is a Time.time
    /// deadline.
    /// </summary>
    float fWaitTime = -2;
    int iBallsInMotionBits;
    /// <summary>
    /// Bit n stands for ball n, so a value of 1 means only the cue ball is on the table.
    /// </summary>
    int iBallsOnTableBits;
    /// <summary>
    /// Set by Shoot and cleared once the all-stopped callback has fired, so that callback fires
    /// once per shot.
    /// </summary>
    public bool fBallsAreInMotion;
    /// <summary>
    /// These maxima only record the worst frames seen by RenderBilliardsTable.
    /// </summary>
    int iMaxIterations = 5;
    int iMaxCollisionChecks;
    int iMaxCollisions;
    bool bOnTheBreak = true; // no cushion collisions allowed when on the break
    float fPocketRadius;
    float fPocketRadiusSquared;
    float fPocketDropBoundsRadius;
    public float cfGravity = 11f;

    /// <summary>
    /// The number of ball slots simulated, cue ball included. Rack replaces it with 4 or 16.
    /// </summary>
    int ciMaxBallCount = 10;

    // Table Y
    float cfTableTopY = -1;

    // Table bounds
    Bounds boundsTabletop;

    float cfCornerPocketSize;
    float cfSidePocketSize;
    float cfSidePocketMin;
    float cfSidePocketMax;

    // Pocketing
    const int NOT_DROPPING = -1;

    // our timers
    float fLastSecond = 0;

    // outside-world notifications
    public delegate void OnAllBallsStopped();
    public delegate void OnBallSunk(int iBall);
    public delegate void OnBallPocketingStart(int iBall, int iPocketIndex);
    public delegate void OnCollision(int ballIndexA, int ballIndexB, float collisionStrengh);

    // our callbacks
    public OnAllBallsStopped OnAllBallsStoppedCallback;
    public OnBallSunk OnBallSunkCallback;
    public OnBallPocketingStart OnBallPocketingStartCallback;
    public OnCollision OnCollisionCallback;

    // our pocketing animation helpers
    int[] aiDroppingAtPocket;
    /// <summary>
    /// The 2D point where each ball left the table. HandlePocketAnimations measures how far the
    /// ball has fallen away from it.
    /// </summary>
    Vector2[] av2DropStartPosition;

    Vector3[] av3DroppingBallVelocity;
    /// <summary>
    /// Downward acceleration for falling balls, scaled by how far the ball is over the pocket
    /// opening.
    /// </summary>
    static float DROPPING_ACCELLERATION = 1.7f;
    float Y_DROP_LIMIT = 0.5f;

    GameObject helperBall;
    /// <summary>
    /// The ball that PredictPocketCollision reported during the current sub-step, or -1. MoveBalls
    /// skips it for that sub-step.
    /// </summary>
    int iPocketedBall;

    // hit point of the cue on the cue ball for the current shot
    Vector2? v2HitPoint;

    /// <summary>
    /// Constructor
    /// </summary>
    public BilliardsPhysics(string strTableTopName, int iTable, int iBallCount)
    {
        // If the tabletop object is missing, the constructor returns at once and bInitialized
        // stays false, so RenderBilliardsTable skips its event loop.
        GameObject goTable = GameObject.Find(strTableTopName);
        if (!goTable)
        {
            return;
        }

        // This choice lasts only until the Rack call at the end of the constructor, which sets the
        // count to 16 for eight-ball.
        if(iBallCount > 0 && iBallCount <= ciMaxBallsAllowedOnTable)
        {
            ciMaxBallCount = iBallCount;
        }
        else
        {
            ciMaxBallCount = 10;
        }

        // insert Table Bounds
        boundsTabletop = goTable.GetComponent<Renderer>().bounds;

        // set up the active rect
        rTable = new Rect(boundsTabletop.center.x - boundsTabletop.extents.x + cfBallDiameter,
                          boundsTabletop.center.z - boundsTabletop.extents.z + cfBallDiameter,
                          (boundsTabletop.extents.x - cfBallDiameter) * 2,
                          (boundsTabletop.extents.z - cfBallDiameter) * 2);

        // table center
        v2TableCenter.x = (rTable.xMin + rTable.xMax) / 2;
        // The 2D center is taken from rTable, and rTable shares its center with the renderer
        // bounds.
        v2TableCenter.y = (rTable.yMin + rTable.yMax) / 2;
        
        // Every ball is drawn at this height: one diameter above the bounds center plus 26% of the
        // half-height.
        cfTableTopY = boundsTabletop.center.y + cfBallDiameter + (boundsTabletop.extents.y * 0.26f);

        // set up the cushion structure
        cfCornerPocketSize = rTable.width * cfCornerPocketRatio;
        // The pocket sizes must be set before BuildPocketCushions runs, because the jaw segments,
        // pocket radius and drop bounds are all derived from them.
        cfSidePocketSize = rTable.width * cfSidePocketRatio;

        BuildPocketCushions();

        // ball/sim
        agoBalls = new GameObject[ciMaxBallsAllowedOnTable];
        // All 16 slots are always allocated, so a later Rack can switch between game types without
        // reallocating.
        av2BallPosition = new Vector2[ciMaxBallsAllowedOnTable];
        av2BallVelocity = new Vector2[ciMaxBallsAllowedOnTable];
        afBallRange = new float[ciMaxBallsAllowedOnTable];
        aiTouchingAtTheBreak = new int[ciMaxBallsAllowedOnTable];
        aiLastCushionHit = new int[ciMaxBallsAllowedOnTable];

        // pocketing timers
        aiDroppingAtPocket = new int[ciMaxBallsAllowedOnTable];
        av2DropStartPosition = new Vector2[ciMaxBallsAllowedOnTable];
        av3DroppingBallVelocity = new Vector3[ciMaxBallsAllowedOnTable];

        // Every ball is cloned from this one model; only its texture differs by ball number.
        GameObject goSource = GameObject.Find("billiards_balls_multires/ball_high");
        if (!goSource)
        {
            Debug.LogError("Billiard ball high model not found.");
        }

        // create and silence balls
        for (int ii = 0; ii < ciMaxBallsAllowedOnTable; ii++)
        {
            aiLastCushionHit[ii] = 0;

            // If the source model was not found this clones null; the error above is the only
            // check.
            GameObject goBall = (GameObject)GameObject.Instantiate (goSource, Vector3.zero, Quaternion.identity);
            agoBalls[ii] = goBall;

            if (ii == 0)
            {
                goBall.name = "CueBall";
            }
            else
            {
                goBall.name = "Ball " + ii;
            }

            // The texture path ends with the ball index, so slot ii shows texture ii.
            Texture2D texture = (Texture2D)AssetBundleLoader.Load("bundle0/UI/Balls/"+ii);
            goBall.GetComponent<Renderer>().material.SetTexture("_MainTex", texture);
            goBall.GetComponent<Renderer>().material.color = Color.white;
            goBall.GetComponent<Renderer>().castShadows = false;

            av2BallVelocity[ii] = Vector2.zero;
            aiDroppingAtPocket[ii] = NOT_DROPPING;
        }

        // Racking here sets the positions, the on-table bits and the touching masks before the
        // first frame runs.
        Rack(BilliardGameState.GameType.eightball);

        // we are playing darn it
        bInitialized = true;
    }

    /// <summary>
    /// After this call, RenderBilliardsTable shoots the cue ball itself whenever all balls have
    /// stopped.
    /// </summary>
    public void EnableDemoMode()
    {
        bInDemoMode = true;
    }

    /// <summary>
    /// Rotates the vector 90 degrees clockwise, (x, y) to (y, -x); for example (1, 0) becomes (0,
    /// -1).
    /// </summary>
    Vector2 Normal(Vector2 v2)
    {
        return (new Vector2(v2.y, -v2.x));
    }

    /// <summary>
    /// Lays out the twelve jaw segments, their normals, the outer rect, the pocket centers and the
    /// drop centers, all derived from rTable and the pocket sizes.
    /// </summary>
    void BuildPocketCushions()
    {
        av2PocketCushionPoint = new Vector2[12];
        av2PocketCushionDirection = new Vector2[12];
        av2PocketCushionNormal = new Vector2[12];

        // Centers a side opening one side-pocket size plus two diameters wide. With a width of
        // 1.8686: min = xMin + (1.8686 - 0.0742 - 0.1314) / 2, about xMin + 0.8315, and max = min
        // + 0.2056.
        cfSidePocketMin =
            rTable.xMin +
            ((rTable.width - (cfSidePocketSize) - (cfBallDiameter * 2f)) / 2f);

        cfSidePocketMax = cfSidePocketMin + (cfSidePocketSize) + (cfBallDiameter * 2f);

        // Each jaw runs 1.6 radii along x and along y, about 0.0526 per axis, set diagonally away
        // from the corner or opening.
        float cfCPShrinkFactor = 1.6f;

        // TL
        av2PocketCushionPoint[0] = new Vector2(
            rTable.xMin,
            rTable.yMin + cfBallRadius);

        // At each corner, one point sits half a ball width along one rail and its partner sits
        // along the other rail; both share the same outward diagonal direction.
        av2PocketCushionPoint[1] = new Vector2(
            rTable.xMin + cfBallRadius,
            rTable.yMin);

        av2PocketCushionDirection[0] = new Vector2(
            -cfBallRadius * cfCPShrinkFactor,
            -cfBallRadius * cfCPShrinkFactor);

        av2PocketCushionDirection[1] = av2PocketCushionDirection[0];

        // BL
        av2PocketCushionPoint[2] = new Vector2(
            rTable.xMin,
            rTable.yMax - cfBallRadius);

        av2PocketCushionPoint[3] = new Vector2(
            rTable.xMin + cfBallRadius,
            rTable.yMax);

        av2PocketCushionDirection[2] = new Vector2(
            -cfBallRadius * cfCPShrinkFactor,
            (cfBallRadius * cfCPShrinkFactor));

        av2PocketCushionDirection[3] = av2PocketCushionDirection[2];

        // TR
        av2PocketCushionPoint[4] = new Vector2(
            rTable.xMax,
            rTable.yMin + cfBallRadius);

        av2PocketCushionPoint[5] = new Vector2(
            rTable.xMax - cfBallRadius,
            rTable.yMin);

        av2PocketCushionDirection[4] = new Vector2(
            ( cfBallRadius * cfCPShrinkFactor),
            (-cfBallRadius * cfCPShrinkFactor));

        av2PocketCushionDirection[5] = av2PocketCushionDirection[4];
        
        // BR
        av2PocketCushionPoint[6] = new Vector2(
            rTable.xMax,
            rTable.yMax - cfBallRadius);

        av2PocketCushionPoint[7] = new Vector2(
            rTable.xMax - cfBallRadius,
            rTable.yMax);

        av2PocketCushionDirection[6] = new Vector2(
            (cfBallRadius * cfCPShrinkFactor),
            (cfBallRadius * cfCPShrinkFactor));

        av2PocketCushionDirection[7] = av2PocketCushionDirection[6];

        // Top
        av2PocketCushionPoint[8] = new Vector2(
            cfSidePocketMin + cfBallRadius,
            rTable.yMin);

        av2PocketCushionPoint[9] = new Vector2(
           cfSidePocketMax - cfBallRadius,
            rTable.yMin);

        av2PocketCushionDirection[8] =  av2PocketCushionDirection[4];
        av2PocketCushionDirection[9] =  av2PocketCushionDirection[0];

        // Bottom
        av2PocketCushionPoint[10] = new Vector2(
            cfSidePocketMin + cfBallRadius,
            rTable.yMax);

        av2PocketCushionPoint[11] = new Vector2(
            cfSidePocketMax - cfBallRadius,
            rTable.yMax);

        av2PocketCushionDirection[10] = av2PocketCushionDirection[6];
        av2PocketCushionDirection[11] = av2PocketCushionDirection[2];

        // point+dir represents line center. Extend to front side of cushion
        // until we figure out how to sweep a circle.
        for (int ii = 0; ii < 12; ii++)
        {
            // Moves each point to the outer end of its diagonal, then reverses the direction, so
            // each segment runs from the outer end back to the original rail point.
            av2PocketCushionPoint[ii] += av2PocketCushionDirection[ii];

            av2PocketCushionDirection[ii] *= -1;
        }

        // compute the cushion normals
        for (int ii = 0; ii < 12; ii++)
        {
            // Normals come from the reversed directions. They must be computed after the loop
            // above has flipped those directions.
            av2PocketCushionNormal[ii] = Normal(av2PocketCushionDirection[ii]).normalized;
        }

        // flip the cushions that are mis-aligned WRT the mathematical expectation that we will only test
        // a point whose X,Y are both higher than whichever side of the cushions line that it collides with. 

        // These are the badly-aligned cushions to consider flipping
        av2PocketCushionNormal[1] *= -1;
        av2PocketCushionNormal[2] *= -1;
        av2PocketCushionNormal[4] *= -1;
        av2PocketCushionNormal[7] *= -1;
        av2PocketCushionNormal[10] *= -1;
        av2PocketCushionNormal[9] *= -1;

        // flip all (first eight are corners, last four are side pockets)
        // corners first, then sides from left to right
        for (int ii = 0; ii < 12; ii++)
        {
            // After the six flips above and this flip of all twelve, segments 1, 2, 4, 7, 9 and 10
            // keep the raw Normal() orientation, and the other six end up negated.
            av2PocketCushionNormal[ii] *= -1;
        }

        // Grows the pocketing rect by 0.4 corner sizes, about 0.0635 for a corner size of 0.1588.
        float fHowFarPocketBounds = cfCornerPocketSize * 0.4f;
        rOuterTable = rTable;
        rOuterTable.x -= fHowFarPocketBounds;
        rOuterTable.y -= fHowFarPocketBounds;
        rOuterTable.width += fHowFarPocketBounds * 2;
        rOuterTable.height += fHowFarPocketBounds * 2;

        // A predicted end point within this radius of a pocket center counts as pocketed; 0.75 ×
        // 0.1588 is about 0.1191.
        fPocketRadius = cfCornerPocketSize * 0.75f;
        fPocketRadiusSquared = fPocketRadius * fPocketRadius;

        // corner pockets
        float pocketOffset = cfCornerPocketSize * 0.55f;

        // Both side pockets are centered on this x value, matching the centered side opening
        // above.
        float xMiddle = (rTable.xMin + rTable.xMax) / 2f;

        // define pocket drop bounds
        fPocketDropBoundsRadius = cfCornerPocketSize * 0.12f;
        // Drop centers sit closer to the rails than the pocket centers: 0.23 instead of 0.55
        // corner sizes.
        float pocketDropOffset = cfCornerPocketSize * 0.23f;

        av2PocketCenter = new Vector2[6];
        // The pocket order matches the jaw pairs: 0 TL, 1 BL, 2 TR, 3 BR, 4 top side, 5 bottom
        // side.
        av2PocketCenter[0] = new Vector2(rTable.xMin - pocketOffset, rTable.yMin - pocketOffset);
        av2PocketCenter[1] = new Vector2(rTable.xMin - pocketOffset, rTable.yMax + pocketOffset);
        av2PocketCenter[2] = new Vector2(rTable.xMax + pocketOffset, rTable.yMin - pocketOffset);
        av2PocketCenter[3] = new Vector2(rTable.xMax + pocketOffset, rTable.yMax + pocketOffset);

        // middle pockets, in the middle
        av2PocketCenter[4] = new Vector2(xMiddle, rTable.yMin - (fPocketRadius * 1.21f));
        // Side pocket centers sit 1.21 pocket radii beyond the rail, instead of on a diagonal as
        // the corners do.
        av2PocketCenter[5] = new Vector2(xMiddle, rTable.yMax + (fPocketRadius * 1.21f));

        // drop bounds
        av2PocketDropBoundsCenter = new Vector2[8];
        // Entries 0 to 5 follow the pocket order. Entries 6 and 7 are the final headings that
        // HandlePocketAnimations uses for the side pockets.
        av2PocketDropBoundsCenter[0] = new Vector2(rTable.xMin - pocketDropOffset, rTable.yMin - pocketDropOffset);
        av2PocketDropBoundsCenter[1] = new Vector2(rTable.xMin - pocketDropOffset, rTable.yMax + pocketDropOffset);
        av2PocketDropBoundsCenter[2] = new Vector2(rTable.xMax + pocketDropOffset, rTable.yMin - pocketDropOffset);
        av2PocketDropBoundsCenter[3] = new Vector2(rTable.xMax + pocketDropOffset, rTable.yMax + pocketDropOffset);
        av2PocketDropBoundsCenter[4] = new Vector2(xMiddle, rTable.yMin - (pocketDropOffset * 2.1f));
        av2PocketDropBoundsCenter[5] = new Vector2(xMiddle, rTable.yMax + (pocketDropOffset * 2.1f));

        // extra bounds for when the ball goes in for good
        av2PocketDropBoundsCenter[6] = new Vector2(xMiddle, rTable.yMin - (pocketDropOffset * 1.7f));
        // Sits at 1.7 drop offsets, shallower than the 2.1 used for entries 4 and 5.
        av2PocketDropBoundsCenter[7] = new Vector2(xMiddle, rTable.yMax + (pocketDropOffset * 1.7f));
    }

    /// <summary>
    /// Debug view of the rails and jaws; each line stays visible for 1000 seconds.
    /// </summary>
    void DrawBounds()
    {
        // top
        Vector2 v2Pos = new Vector2(rTable.xMin, rTable.yMin);
        Vector2 v2Dir = new Vector2(rTable.width, 0);
        Draw2DRay(v2Pos, v2Dir, Color.green, 1000);

        // bottom
        v2Pos.y = rTable.yMax;
        Draw2DRay(v2Pos, v2Dir, Color.green, 1000);

        // left
        v2Dir.x = 0;
        v2Dir.y = -rTable.height;
        Draw2DRay(v2Pos, v2Dir, Color.green, 1000);

        // right
        v2Pos.x = rTable.xMax;
        Draw2DRay(v2Pos, v2Dir, Color.green, 1000);

        // middle pockets
        v2Pos.x = cfSidePocketMin;
        v2Pos.y = rTable.yMax;
        v2Dir.x = 0;
        v2Dir.y = -cfBallRadius;
        Draw2DRay(v2Pos, v2Dir, Color.cyan, 1000);

        Color color = Color.red;
        for (int ii = 0; ii < 12; ii++)
        {
            // Even and odd segments of each pocket pair get different colors, so the two jaws can
            // be told apart.
            if ((ii & 1) == 0)
            {
                color = Color.yellow;
            }
            else
            {
                color = Color.green;
            }

            Draw2DRay(av2PocketCushionPoint[ii], av2PocketCushionDirection[ii], color, 1000);
            Draw2DRay(av2PocketCushionPoint[ii] + (av2PocketCushionDirection[ii] / 2f), av2PocketCushionNormal[ii].normalized * cfBallRadius, Color.red, 1000);
        }
    }

    /// <summary>
    /// Records which racked object balls touch each other, so the break can pass the first impact
    /// through the whole rack. The cue ball is excluded because both loops start at 1.
    /// </summary>
    void BuildTouchingArray()
    {
        bool  bTouching = false;
        // Gives ball n the mask bit n-1, so ball 1 gets 1, ball 2 gets 2 and ball 4 gets 8.
        int[] aiBallMask = new int[ciMaxBallCount];
        int   ii = 1; int iJ = 1;

        while (ii < ciMaxBallCount)
        {
            aiBallMask[ii] = iJ;
            aiTouchingAtTheBreak[ii] = 0;
            ii++;
            iJ <<= 1;
        }

        for (ii = 1; ii < (ciMaxBallCount - 1); ii++)
        {
            for (int iJJ = ii + 1; iJJ < ciMaxBallCount; iJJ++)
            {
                // Exact float equality is used, so only pairs whose rack positions compute to
                // exactly one diameter apart are marked.
                bTouching = (av2BallPosition[ii] - av2BallPosition[iJJ]).sqrMagnitude == cfBallDiameterSquared;
                if (bTouching)
                {
                    aiTouchingAtTheBreak[ii] |= aiBallMask[iJJ];
                    aiTouchingAtTheBreak[iJJ] |= aiBallMask[ii];
                }
            }
        }
    }

    /// <summary>
    /// A null or unknown game type only logs an error, leaving the count and the positions
    /// unchanged.
    /// </summary>
    public void Rack(BilliardGameState.GameType? gameType)
    {
        if (gameType != null)
        {
            switch (gameType)
            {
                case BilliardGameState.GameType.threeball:
                    // Four slots hold the cue ball plus the three rack balls.
                    ciMaxBallCount = 4;
                    Rack(aiRackThreeBall);
                    break;
                case BilliardGameState.GameType.eightball:
                    // Sets the count to 16 before racking, so the eight-ball layout in Rack(int[])
                    // uses all slots.
                    ciMaxBallCount = ciMaxBallsAllowedOnTable;
                    Rack(aiRackEightBall);
                    break;
                default:
                    Debug.LogError("bad gametype:" + gameType);
                    break;
            }
        }
        else
        {
            Debug.LogError("bad gametype:" + gameType);
        }
    }

    /// <summary>
    /// Hides object balls 1 to 15 and resets their cushion memory, then enables the listed balls
    /// and lays the rack out as a triangle. The cue ball object is never hidden here.
    /// </summary>
    public void Rack(int[] aiBallsInRack)
    {
        // clear the balls on the table position
        for (int ii = 1; ii < ciMaxBallsAllowedOnTable; ii++)
        {
            if (agoBalls[ii] != null && agoBalls[ii].activeSelf == true)
            {
                agoBalls[ii].SetActive(false);
            }

            aiLastCushionHit[ii] = 0;
        }

        // Always place cue ball down 
        iBallsOnTableBits = 1;

        // Counts down the object-ball slots still open. Placement stops when ciMaxBallCount - 1
        // balls are in; for three-ball it goes 4, 3, 2, 1 after balls 1, 2 and 3.
        int ii2 = ciMaxBallCount;
        
        // The rack array must supply that many accepted entries before its end, or the read past
        // its end throws.
        for (int ii3 = 0; ii3 < ciMaxBallCount && ii2 > 1; ii3++)
        {
            int iRackValue = aiBallsInRack[ii3];
            int iCompare = 1 << iRackValue;
            // Entries of 0 and repeated ball numbers are skipped by the bit test, and they do not
            // use up a slot.
            if (iRackValue > 0 && ii3 < ciMaxBallsAllowedOnTable && (iBallsOnTableBits & iCompare) == 0)
            {
                iBallsOnTableBits |= iCompare;
                
                if (agoBalls != null)
                {
                    GameObject goBall = agoBalls[iRackValue];
                    if ((goBall != null) && !goBall.activeSelf)
                    goBall.SetActive(true);
                }

                ii2--;
            }
        }
        
        // Starts at the table center at ball height. The head spot is half the half-width toward
        // +X, and the rack apex is the same distance toward -X.
        Vector3 v3Dir = boundsTabletop.center;
        v3Dir.y = cfTableTopY;

        // define headspot: longitudinal center, transverse center
        v3HeadSpot = v3Dir + (Vector3.right * (boundsTabletop.extents.x * 0.5f));

        // The triangle is laid out row by row: the first row holds one ball and each new row holds
        // one more.
        int   iLineCount = 1;
        int  iLineCurr = 0;
        int  iLineDelta = 1;
        float fLineFactor = 1.5f;

        bOnTheBreak = true; // no cushions on first hit

        v3Dir += Vector3.left * (boundsTabletop.extents.x * 0.5f);
        for (int ii = 0, ii3 = 1; ii3 < (ciMaxBallCount + ii); ii3++)
        {
            int iBall = ii3;
            if (iBall > 0)
            {
                // Positions go to ball numbers 1, 2, 3 and so on in increasing order; the rack
                // array only decides which of them are active.
                agoBalls[iBall].transform.position = v3Dir;
                av2BallPosition[iBall] = new Vector2(v3Dir.x, v3Dir.z);
            }
            else
            {
                ii++;
            }

            // When a row is full, the next row starts 0.866 diameters further toward -X and shifts
            // back in Z. After a row of k balls ending at z + (k-1)/2 D, stepping back (k - 0.5) D
            // puts the new row's start at z - k/2 D, which centers it.
            if (++iLineCurr >= iLineCount)
            {
                // new line
                if ((ciMaxBallCount == 10) && (iLineCount == 3))
                {
                    // For ten slots the rows shrink after the third row, giving a diamond of 1, 2,
                    // 3, 2, 1 = 9 object balls. The factor 0.5 keeps the shrinking rows centered.
                    iLineDelta = -1;
                    fLineFactor = 0.5f;
                }

                iLineCount += iLineDelta;
                iLineCurr = 0;
                v3Dir += (Vector3.back * cfBallDiameter) * (iLineCount - fLineFactor);
                v3Dir += (Vector3.left * cfBallDiameter) * cfEqualateralTriangleBaseHeight;
            }
            else
            {
                // move to next spot in line
                v3Dir += Vector3.forward * cfBallDiameter;
            }
        }

        // Must run after the positions above are written, because it compares them.
        BuildTouchingArray();
    }

    /// <summary>
    /// Constant deceleration opposite the velocity, mu times g times fTime, at most down to rest;
    /// velocity magnitude is never zero here because only moving balls reach this.
    /// </summary>
    void ReduceBallVelocityDueToFriction(int iBall, float fTime)
    {
        // At speed 1.0 with fTime 0.02 the speed drops by 0.11 × 0.02 = 0.0022, to 0.9978. The Min
        // caps the loss so that friction never reverses the ball.
        av2BallVelocity[iBall] -= Mathf.Min(cfCoefficientOfRollingFriction * cfGravity * fTime, av2BallVelocity[iBall].magnitude) * av2BallVelocity[iBall] / av2BallVelocity[iBall].magnitude;

        // Re-evaluating the motion bit here is what stops a ball once friction brings it below the
        // threshold.
        CheckWhetherBallIsMoving(iBall);
    }

    void CheckWhetherBallIsMoving(int iBall)
    {
        // Squared speed below 1e-6 means speed below 0.001 units per second; the ball is zeroed
        // and leaves the motion mask.
        if (av2BallVelocity[iBall].sqrMagnitude < 0.000001f)
        {
            StopBall(iBall);
        }
        else
        {
            SetBallInMotion(iBall);
        }
    }

    void StopBall(int iBall)
    {
        av2BallVelocity[iBall] = Vector2.zero;

        // The & 0x1f keeps the shift count between 0 and 31.
        iBallsInMotionBits &= ~(1 << (iBall & 0x1f));

        aiLastCushionHit[iBall] = 0;
    }

    /// <summary>
    /// Needs both bits, so a pocketed ball with a stale motion bit still reads as not moving.
    /// </summary>
    bool BallInMotion(int iBall)
    {
        return ((iBallsInMotionBits & iBallsOnTableBits) & (1 << iBall)) > 0;
    }

    void SetBallInMotion(int iBall)
    {
        iBallsInMotionBits |= 1 << (iBall & 0x1f);
    }

    /// <summary>
    /// Clears the ball's bits and its velocity, but its last position is kept. An index outside 0
    /// to 15 only logs.
    /// </summary>
    void RemoveBallFromTable(int iBall)
    {
        DrawCircle(av2BallPosition[iBall], ciMaxBallsAllowedOnTable, cfBallRadius, Color.blue, cfK);
        DrawCircle(av2BallPosition[iBall], ciMaxBallsAllowedOnTable, 0.0016430623f, Color.blue, cfK);

        if (iBall >= 0 && iBall < ciMaxBallsAllowedOnTable)
        {
            int iMask = ~(1 << iBall);

            iBallsInMotionBits &= iMask; // stop moving
            iBallsOnTableBits  &= iMask; // tell system ball is gone

            av2BallVelocity[iBall] = Vector2.zero;
        }
        else
        {
            Debug.Log("Could not remove ball from table: #" + iBall);
        }
    }

    /// <summary>
    /// Also cancels any pocket fall, so HandlePocketAnimations stops animating this ball.
    /// </summary>
    public void DisableBall(int iBall)
    {
        RemoveBallFromTable(iBall);
        agoBalls[iBall].SetActive(false);
        aiDroppingAtPocket[iBall] = NOT_DROPPING;
    }

    bool BallOnTable(int iBall)
    {
        return (iBallsOnTableBits & (1 << (iBall))) > 0;
    }

    float Squared(float f)
    {
        return (f * f);
    }

    /// <summary>
    /// Finds the parameters, along B's velocity, of A's start and end points, using x unless B's x
    /// velocity is zero. It reports a hit only when the clamped range collapses to a single value,
    /// and then scales fTime by that value.
    /// </summary>
    bool OldVectorsXCollide(Vector2 v2PA, Vector2 v2VA, Vector2 v2PB, Vector2 v2VB, ref float fTime)
    {
        Vector2 v2BottomEdge = v2PA - v2PB;
        Vector2 v2TopEdge = (v2PA + v2VA) - v2PB;
        float f1, f2;

        bool bIntersect = false;

        if(v2VB.x != 0)
        {
            f1 = v2BottomEdge.x / v2VB.x;
            f2 = v2TopEdge.x / v2VB.x;
        }

        else
        {
            f1 = v2BottomEdge.y / v2VB.y;
            f2 = v2TopEdge.y / v2VB.y;
        }

        if(f1 > f2)
        {
            float f = f1;

            f1 = f2;
            f2 = f;
        }

        if(!((f1 > 1.0f) || (f2 < 0.0f)))
        {
            f1 = f1 < 0 ? 0 : f1;
            f2 = f2 > 1 ? 1 : f2;

            if(f1 == f2)
            {
                fTime *= f1;
                bIntersect = true;
            }
        }

        return (bIntersect);
    }

    bool OlderVectorsXCollide(Vector2 v2AStart, Vector2 v2AEnd, Vector2 v2BStart, Vector2 v2BEnd, ref float fTime)
    {
        bool b = false;

        return b;
    }

    /// <summary>
    /// Projects the start offset onto B's velocity and divides by the dot product of both
    /// velocities. A value in [0, 1] scales fTime.
    /// </summary>
    bool OldestVectorsXCollide(Vector2 v2PA, Vector2 v2VA, Vector2 v2PB, Vector2 v2VB, ref float fTime)
    {
        bool b = false;

        float f1 = Vector2.Dot(v2VA, v2VB);

        if(f1 != 0)
        {
            float f2 = Vector2.Dot(v2PB - v2PA, v2VB) / f1;

            if(f2 >= 0 && f2 <= 1.0f)
            {
                fTime *= f2;
                b = true;
            }
        }

        return (b);
    }

    /// <summary>
    /// Projects the start offset onto both unit directions. It accepts only when both projections
    /// lie in [0, 1], and then scales fTime by the projection along B.
    /// </summary>
    bool VectorsCollide(Vector2 v2PA, Vector2 v2VA, Vector2 v2PB, Vector2 v2VB, ref float fTime)
    {
        Draw2DRay(v2PB, v2VB, Color.red, 13f);

        bool bCollide = false;

        Vector2 v2NormA = v2VA.normalized;
        Vector2 v2NormB = v2VB.normalized;

        float f1 = Vector2.Dot(v2NormA, v2NormB);

        if(f1 != 0)
        {
            Vector2 v2P = v2PB - v2PA;

            float fDotA = Vector2.Dot(v2P, v2NormA);
            float fDotB = Vector2.Dot(v2P, v2NormB);

            if((fDotA >= 0) && (fDotA <= 1) && (fDotB >= 0) && (fDotB <= 1))
            {
                fTime *= fDotB;
                bCollide = true;

                Vector2 v2Pt = v2PB + (fDotB * v2VB);
                DrawCircle(v2Pt, 12, 0.0006f, Color.green, cfK);
            }
        }

        return (bCollide);
    }

    /// <summary>
    /// iPocket arrives 1-based, from 1 to 6. fNewTime returns the fraction of this sub-step's
    /// movement at which the jaw or pocket event happens.
    /// </summary>
    bool PredictPocketCollision(int iPocket, int iBall, float fTime, ref int iCushion, ref float fNewTime)
    {
        fNewTime = 1;

        // Converts to the 0-based pocket and its first jaw. For a pocket argument of 5 (top side),
        // iPocket becomes 4, the jaws are 8 and 9, their event ids are 13 and 14, and the pocket
        // id is 21.
        int iPocketOffset = (--iPocket) << 1;
        // The whole movement for this sub-step, so the segment test fractions fall between 0 and
        // 1.
        Vector2 v2Velocity = av2BallVelocity[iBall] * fTime;

        bool bCollided = false;

        Draw2DRay(av2PocketCushionPoint[iPocketOffset], av2PocketCushionDirection[iPocketOffset],
            Color.yellow, 2f);

        Draw2DRay(av2PocketCushionPoint[iPocketOffset + 1], av2PocketCushionDirection[iPocketOffset + 1],
            Color.yellow, 2f);

        // The jaw the ball last bounced off is skipped, so a ball starting on that segment is not
        // caught again at time 0.
        if (aiLastCushionHit[iBall] != (iPocketOffset + ciCushionPocketCushionBase) &&
            JVectorsCollide(av2PocketCushionPoint[iPocketOffset],
                                 av2PocketCushionDirection[iPocketOffset],
                                 av2BallPosition[iBall], v2Velocity, ref fNewTime))
        {
            iCushion = ciCushionPocketCushionBase + iPocketOffset;
            bCollided = true;
        }

        if (!bCollided &&
            (aiLastCushionHit[iBall] != (iPocketOffset + ciCushionPocketCushionBase + 1) &&
            JVectorsCollide(av2PocketCushionPoint[iPocketOffset + 1],
                                 av2PocketCushionDirection[iPocketOffset + 1],
                                 av2BallPosition[iBall], v2Velocity, ref fNewTime)))
        {
            iCushion = ciCushionPocketCushionBase + iPocketOffset + 1;
            bCollided = true;
        }

        if(!bCollided)
        {
            bool bPocket = false;

            // If neither jaw is crossed, only the end point is tested: it counts as pocketed when
            // it leaves rOuterTable or lands within the pocket radius.
            Vector2 v2Pt = av2BallPosition[iBall] + v2Velocity;

            if(!rOuterTable.Contains(v2Pt))
            {
                bPocket = true;
            }

            else if((v2Pt - av2PocketCenter[iPocket]).sqrMagnitude <= fPocketRadiusSquared)
            {
                bPocket = true;
            }

            bCollided = bPocket;

            if(bPocket)
            {
                // MoveBalls leaves this ball in place for the sub-step, so its position stays
                // where the prediction started.
                iPocketedBall = iBall;

                iCushion = ciCushionPocketBase + iPocket;

                float fDx, fDy;

                if(v2Pt.x < rTable.xMin)
                {
                    fDx = rTable.xMin - v2Pt.x;
                }

                else if(v2Pt.x > rTable.xMax)
                {
                    fDx = v2Pt.x - rTable.xMax;
                }

                else
                {
                    fDx = 0;
                }

                if(v2Pt.y < rTable.yMin)
                {
                    fDy = rTable.yMin - v2Pt.y;
                }
                else if(v2Pt.y > rTable.yMax)
                {
                    fDy = v2Pt.y - rTable.yMax;
                }
                else
                {
                    fDy = 0;
                }

                if(fDx == 0 && fDy == 0)
                {
                    Debug.LogError(SuiteExtensions.F("weird: xPredictPocketCollision: fDX, fDY=>[@,@]", fDx, fDy));
                }

                // Uses the larger overshoot past rTable divided by that axis's movement, made
                // positive. For an x movement of -0.05 ending 0.02 past xMin, 0.02 / -0.05 = -0.4,
                // which becomes 0.4.
                if (fDx > fDy)
                {
                    fNewTime = fDx / v2Velocity.x;
                }
                else
                {
                    fNewTime = fDy / v2Velocity.y;
                }

                if (fNewTime < 0)
                {
                    fNewTime = -fNewTime;
                }
            }
        }

        return (bCollided);
    }

    /// <summary>
    /// The first pair is the jaw segment and the second is the ball's path for this sub-step. On a
    /// hit, time becomes the distance to the crossing divided by the path length; with no crossing,
    /// time keeps its value.
    /// </summary>
    bool JVectorsCollide(Vector2 p1, Vector2 v1, Vector2 p2, Vector2 v2, ref float time)
    {
        Vector2 lineP = p1;
        Vector2 lineP12End = p1 + v1;

        Vector2 lineP2 = p2;
        Vector2 lineP2End = p2 + v2;

        float precision = 0.000001f;
        Vector2? intersectionPoint = GetIntersectionPoint(lineP, lineP12End, lineP2, lineP2End, precision);

        if (intersectionPoint != null)
        {
            Vector2 p = intersectionPoint.Value;
            // For example, a crossing 0.01 from the ball on a path 0.04 long gives 0.25.
            time = (p2 - p).magnitude / v2.magnitude;

            return true;
        }

        return false;
    }

    /// <summary>
    /// Intersects segments p1–p2 and p3–p4. It returns null for exactly parallel segments, or when
    /// the crossing of the infinite lines lies off either segment.
    /// </summary>
    Vector2? GetIntersectionPoint(Vector2 p1, Vector2 p2, Vector2 p3, Vector2 p4, float precision)
    {
        float a1, a2, b1, b2, c1, c2;
        float l1, l2;             // The length of line segment AB and CD
        float c, d5, d6;
        float d;

        a1 = p2.x - p1.x;
        b1 = p4.x - p3.x;

        a2 = p2.y - p1.y;
        b2 = p4.y - p3.y;

        c1 = p1.x - p3.x;
        c2 = p1.y - p3.y;

        l1 = Mathf.Sqrt(a1 * a1 + a2 * a2);
        l2 = Mathf.Sqrt(b1 * b1 + b2 * b2);

        d = a1 * b1 + a2 * b2;

        float cos = d / (l1 * l2);
        // |cos| equal to 1 means parallel lines, where the denominator of c below would be zero.
        if (Mathf.Abs(cos) == 1)
        {
            return null;
        }

        Vector2 inc = new Vector2(0, 0);

        // c is the crossing's parameter along p1–p2. For (0,0)–(2,0) against (1,-1)–(1,1): c =
        // (0×1 - 2×(-1)) / 4 = 0.5, giving the point (1, 0).
        c = b2 * a1 - b1 * a2;
        c = (b1 * c2 - b2 * c1) / c;
        inc.x = p1.x + c * a1;
        inc.y = p1.y + c * a2;

        a1 = inc.x - p1.x;
        b1 = inc.x - p2.x;

        a2 = inc.y - p1.y;
        b2 = inc.y - p2.y;

        // A point lies on a segment when its distances to the two ends add up to the segment
        // length. For the example, 1 + 1 = 2 on both segments, so (1, 0) is returned.
        d5 = Mathf.Sqrt(a1 * a1 + a2 * a2) + Mathf.Sqrt(b1 * b1 + b2 * b2);
        a1 = inc.x - p3.x;
        b1 = inc.x - p4.x;

        a2 = inc.y - p3.y;
        b2 = inc.y - p4.y;

        d6 = Mathf.Sqrt(a1 * a1 + a2 * a2) + Mathf.Sqrt(b1 * b1 + b2 * b2);

        if (Mathf.Abs(l1 - d5) > precision || Mathf.Abs(l2 - d6) > precision)
        {
            return null;
        }

        return inc;
    }

    /// <summary>
    /// Shrinks fTime to the soonest rail, jaw or pocket event of any moving ball, and reports that
    /// ball and the event id. fTime shrinks after each recorded hit, so a ball checked later
    /// registers only if it gets there sooner.
    /// </summary>
    void PredictNextCushionCollision(ref float fTime, ref int iBall, ref int iCushion)
    {
        iCushion = 0;

        for (int ii = 0; ii < ciMaxBallCount; ii++)
        {
            // Resting balls and balls off the table are skipped, because BallInMotion checks both
            // masks.
            if (!BallInMotion(ii)) continue;

            float fDx = av2BallVelocity[ii].x;
            float fDelta = fDx * fTime;
            float fPosX = av2BallPosition[ii].x;
            float fNextX = fPosX + fDelta;

            float fDy = av2BallVelocity[ii].y;
            float fDeltaY = fDy * fTime;
            float fPosY = av2BallPosition[ii].y;
            float fNextY = fPosY + fDeltaY;

            float fCushion = 0;
            float fHitPointY = 0;

            // Fraction of this sub-step before the rail is reached. For x = xMin + 0.01, vx = -1
            // and fTime = 0.02, the end point is xMin - 0.01 and the fraction is 0.01 / 0.02 =
            // 0.5.
            float fHowFarToGo = 1;

            bool bCushion = false;
            // Both a position past the rail and an outward velocity are needed, so a ball already
            // beyond a rail but heading back in is not reflected again.
            if (fNextX <= rTable.xMin && fDx < 0)
            {
                // hit left
                if (fDelta == 0)
                {
                    L.i("weird: av2BallVelocity[iBallIndex]=@  time=@", new object[] { av2BallVelocity[ii], fTime });
                    Debug.LogError(" fDX is 0f, and it will be used to divide ...");
                }
                iCushion = 1;
                fHowFarToGo = (fPosX - rTable.xMin) / (-fDelta);
                fCushion = fPosX + (fDx * (fTime * fHowFarToGo));
                fHitPointY = fPosY + (fDy * (fTime * fHowFarToGo));
                bCushion = true;
            }
            else if (fNextX >= rTable.xMax && fDx > 0)
            {
                // hit right

                if (fDelta == 0)
                {
                    L.i("weird: av2BallVelocity[iBallIndex]=@  time=@", new object[] { av2BallVelocity[ii], fTime });
                    Debug.LogError(" fDX is 0f, and it will be used to divide ...");
                }
                iCushion = 3;
                fHowFarToGo = (rTable.xMax - fPosX) / (fDelta);
                fCushion = fPosX + (fDx * (fTime * fHowFarToGo));
                fHitPointY = fPosY + (fDy * (fTime * fHowFarToGo));
     
                bCushion = true;
            }

            if (fNextY <= rTable.yMin && fDy < 0)
            {
                // hit top

                if (fDeltaY == 0)
                {
                    L.i("weird: av2BallVelocity[iBallIndex]=@  time=@", new object[] { av2BallVelocity[ii], fTime });
                    Debug.LogError(" fDY is 0f, and it will be used to divide ...");
                }

                // A y-rail hit replaces an x-rail hit only if it comes sooner; both fractions are
                // measured against the same fTime, so they compare directly.
                float fTemp = (fPosY - rTable.yMin) / (-fDeltaY);

                if (fTemp < fHowFarToGo)
                {
                    fHowFarToGo = fTemp;
                    iCushion = 2;
                    fCushion = fPosX + (fDx * (fTime * fHowFarToGo));
                    fHitPointY = fPosY + (fDy * (fTime * fHowFarToGo));
                    bCushion = true;
                }
            }
            else if (fNextY >= rTable.yMax && fDy > 0)
            {
                // hit bottom

                if (fDeltaY == 0)
                {
                    L.i("weird: av2BallVelocity[iBallIndex]=@  time=@", new object[] { av2BallVelocity[ii], fTime });
                    Debug.LogError(" fDY is 0f, and it will be used to divide ...");
                }

                float fTemp = (rTable.yMax - fPosY) / (fDeltaY);

                if (fTemp < fHowFarToGo)
                {
                    fHowFarToGo = fTemp;

                    iCushion = 4;
                    fCushion = fPosX + (fDx * (fTime * fHowFarToGo));
                    fHitPointY = fPosY + (fDy * (fTime * fHowFarToGo));
             
                    bCushion = true;
                }
            }

            // fCushion holds the hit x and fHitPointY holds the hit y. Both decide whether the hit
            // is near a pocket.
            if (bCushion)
            {
                // pockets near the hit point
                int fPocket;
                // On the top and bottom rails, the hit x picks the pocket, 1-based: rail id 2
                // gives 1, 3 or 5 (TL, TR, top side) and rail id 4 gives 2, 4 or 6 (BL, BR, bottom
                // side). A value of 0 means a plain rail.
                if ((iCushion & 1) == 0)
                {
                    fPocket = (int)(iCushion >> 1);

                    if (fCushion < rTable.xMin + cfBallRadius)
                    {
                        // left corner pocket
                    }
                    else if (fCushion > rTable.xMax - cfBallRadius)
                    {
                        // right corner pocket
                        fPocket += 2;
                    }
                    else if (fCushion > cfSidePocketMin && fCushion < cfSidePocketMax)
                    {
                        // middle pocket
                        fPocket += 4;
                    }
                    else
                    {
                        fPocket = 0;
                    }
                }
                else
                {
                    // On the left and right rails, the hit y picks the pocket: rail id 1 gives 1
                    // or 2 (TL, BL) and rail id 3 gives 3 or 4 (TR, BR).
                    fPocket = iCushion;

                    if (fHitPointY < (rTable.yMin + cfBallRadius))
                    {
                        // top pocket
                    }
                    else if (fHitPointY > rTable.yMax - cfBallRadius)
                    {
                        // bottom pocket
                        fPocket += 1;
                    }
                    else
                    {
                        fPocket = 0;
                    }
                }

                DrawCircle(new Vector2(fCushion, fHitPointY), 10, 0.006f, fPocket > 0 ? Color.red : Color.green, cfK);

                // Near a pocket, the rail hit counts only if a jaw or pocket event is predicted;
                // that event's id and fraction then replace the rail's.
                if (fPocket > 0)
                {
                    // pocket hit?
                    bCushion = PredictPocketCollision(fPocket, ii, fTime, ref iCushion, ref fHowFarToGo);
                }

                // take the previous result if the prediction failed
                if (fPocket == 0 || bCushion)
                {
                    iBall = ii;
                    // For example, an fTime of 0.02 and a fraction of 0.5 leave 0.01 as the new
                    // soonest time for the balls checked after this one.
                    fTime *= fHowFarToGo;
                }
            }
        }
    }

    /// <summary>
    /// Testing two balls for collision. A is assumed to be the ball in motion
    /// </summary>
    bool BallsCollide(int iBallA, int iBallB, float fRangeASquaredPlusDiameter, ref float fDeltaTime)
    {
        // The test is a moving circle against a point: B is held still and A moves with the
        // relative velocity, and a hit shrinks fDeltaTime to the moment of contact.
        bool bCollided = false;

        // r b relative position
        Vector2 v2RelativePos = av2BallPosition[iBallB] - av2BallPosition[iBallA];

        // B's own reach during the step is added to the broad-phase radius below, so a moving B is
        // not rejected too early.
        float fRangeB = afBallRange[iBallB] * fDeltaTime;

        // dist a to b
        float fDistance = v2RelativePos.sqrMagnitude;

        // fDistance holds the squared center distance. Pairs farther apart than both balls' reach
        // are skipped before the exact test.
        if(fDistance < (fRangeASquaredPlusDiameter + (fRangeB * fRangeB)))
        {
            // When B is moving, B's velocity is subtracted, so only the closing motion matters.
            Vector2 v2AToB = av2BallVelocity[iBallA];

            if(BallInMotion(iBallB))
            {
                v2AToB -= av2BallVelocity[iBallB];
            }

            // get relative movemevnt
            Vector2 v2AToBNormalized = v2AToB.normalized;

            // Ball A is heading toward ball B
            float fDotor = Vector2.Dot(v2AToBNormalized, v2RelativePos);

            if(fDotor > 0)
            {
                // fDotor is the distance along the relative path to the point of closest approach.
                // Subtracting its square leaves the squared miss distance.
                float fPointToSegment = fDistance - Squared(fDotor);

                if(fPointToSegment < cfBallDiameterSquared)
                {
                    float fSecondT = cfBallDiameterSquared - fPointToSegment;

                    if(fSecondT >= 0)
                    {
                        // Steps back from closest approach to first contact. For B 0.2 straight
                        // ahead: fX = 0.2 - 0.0657 = 0.1343.
                        float fX = fDotor - Mathf.Sqrt(fSecondT);

                        Vector2 v2Velocity = v2AToB * fDeltaTime;

                        float fRange = v2Velocity.magnitude;

                        // Contact must fall within this step's relative travel. With a relative
                        // speed of 2 and fDeltaTime 0.1, the range is 0.2, so 0.1343 hits and
                        // fDeltaTime becomes 0.1 × 0.6714, about 0.0671.
                        bCollided = fX <= fRange;

                        if(bCollided)
                        {
                            fDeltaTime *= fX / fRange;
                        }
                    }
                }
            }
        }

        return (bCollided);
    }

    /// <summary>
    /// True when B lies in front of A's direction of travel. ManageTheBreak uses it so that only
    /// balls ahead of the impact are pushed.
    /// </summary>
    bool ForceApplies(int iBallA, int iBallB)
    {
        Vector2 v2Dir = av2BallVelocity[iBallA].normalized;
        Vector2 v2BallDir = av2BallPosition[iBallB] - av2BallPosition[iBallA];

        float fDot = Vector2.Dot(v2Dir, v2BallDir);

        return (fDot > 0);
    }

    /// <summary>
    /// Passes the break impact through the touching rack. Each neighbour ahead of iBall that is not
    /// yet in iCompleted gets a collision; all of this level's collisions run before any recursion,
    /// so each neighbour already has its new velocity when it pushes on.
    /// </summary>
    void ManageTheBreak(int iBall, ref int iCompleted)
    {
        // are we a valid ball?
        if ((iBall > 0) && (iBall < ciMaxBallCount))
        {
            // get a list of the balls we collided with and shoot them all
            int[] aiCollisionArray = new int[ciMaxBallCount];
            int iCollisionBalls = 0;

            // Touch masks and iCompleted both use bit n-1 for ball n, so a ball reached once along
            // one path is not hit again along another.
            int iTouchList = (aiTouchingAtTheBreak[iBall] & iBallsOnTableBits) & ~iCompleted;
            int iMask = 1;
            int iTestBall = 1;

            while (iTouchList > 0 && iTestBall < ciMaxBallCount)
            {
                if ((iMask & iTouchList) > 0)
                {
                    if (ForceApplies(iBall, iTestBall))
                    {
                        aiCollisionArray[iCollisionBalls++] = iTestBall;
                        iCompleted |= iMask;
                    }

                    iTouchList &= ~iMask;
                }

                iTestBall++;
                iMask <<= 1;
            }

            for (int ii = 0; ii < iCollisionBalls; ii++)
            {
                ManageTheCollision(iBall, aiCollisionArray[ii]);
            }

            for (int ii = 0; ii < iCollisionBalls; ii++)
            {
                ManageTheBreak(aiCollisionArray[ii], ref iCompleted);
            }
        }
    }

    void ManageTheCollision(int iBallA, int iBallB)
    {
        aiLastCushionHit[iBallA] = 0;
        aiLastCushionHit[iBallB] = 0;

        // The unit vector points from B to A. Each velocity is split into a part along the line of
        // centers and a part across it.
        Vector2 v2Normalized = (av2BallPosition[iBallA] - av2BallPosition[iBallB]).normalized;
        Vector2 v2VelocityA = av2BallVelocity[iBallA];
        Vector2 v2VelocityB;

        Vector2 v2OriginalVelocity = v2VelocityA;
        Vector2 v2VelocityBInit = Vector2.zero;

        // a is heading toward b and a collision vector still exists
        Vector2 v2DotProduct = Vector2.Dot(v2VelocityA, -v2Normalized) * -v2Normalized;

        // non-hit axis remains the same after collision
        Vector2 v2VelocityInit = v2VelocityA - v2DotProduct;

        // This is an equal-mass elastic exchange: across-parts are kept and along-parts are
        // swapped. For A at (1, 0) hitting a resting B straight ahead, A ends at (0, 0) and B at
        // (1, 0).
        if (BallInMotion(iBallB))
        {
            v2VelocityB = av2BallVelocity[iBallB];

            v2VelocityBInit = Vector2.Dot(v2VelocityB, v2Normalized) * v2Normalized;

            Vector2 v2VelocityPostColllision = v2VelocityB - v2VelocityBInit;

            v2VelocityA = v2VelocityInit + v2VelocityBInit;
            v2VelocityB = v2VelocityPostColllision + v2DotProduct;

        }
        else
        {
            v2VelocityA = v2VelocityInit;
            v2VelocityB = v2DotProduct;
        }

        float deflection;
        // Only the cue ball's first contact after Shoot uses the hit point, and it is then
        // cleared. A hit y of 0.4 adds 0.2 times the pre-contact velocity to the cue ball.
        if (iBallA == ciCueBall)
        {
            if (v2HitPoint != null)
            {
                deflection = ((Vector2)v2HitPoint).y;
                v2VelocityA = v2VelocityA + (0.5f * deflection * v2OriginalVelocity);
                v2HitPoint = null;
            }
        }

        av2BallVelocity[iBallA] = v2VelocityA;
        av2BallVelocity[iBallB] = v2VelocityB;

        CheckWhetherBallIsMoving(iBallA);
        CheckWhetherBallIsMoving(iBallB);

        // Strength is the size of the along-line exchange, clamped to [0.1, 2] and mapped to [0,
        // 1]. An exchange of 1.05 gives (1.05 - 0.1) / 1.9 = 0.5.
        if(OnCollisionCallback != null)
        {
            float f = (v2DotProduct - v2VelocityBInit).magnitude;
            float fMin = 0.1f, fMax = 2.0f;
            float r = (Mathf.Clamp(f, fMin, fMax) - fMin) / (fMax - fMin);

            OnCollisionCallback(iBallA, iBallB, r);
        }
    }

    // management of cushion for either cushion of pocket handling
    void ManageTheCushion(int iBallCollider, int iCushionCollidee)
    {
        // no collidee for cushions
        bool bPocket = false;

        // Remembering the event lets PredictPocketCollision skip this jaw on the ball's next
        // prediction.
        aiLastCushionHit[iBallCollider] = iCushionCollidee;

        // The rail ids: 2 and 4 run along x, so y flips; 1 and 3 run along y, so x flips.
        if(iCushionCollidee < 5)
        {
            if((iCushionCollidee & 1) == 0)
            {
                av2BallVelocity[iBallCollider].y = -av2BallVelocity[iBallCollider].y;
            }
            else
            {
                av2BallVelocity[iBallCollider].x = -av2BallVelocity[iBallCollider].x;
            }
        }
        else if(iCushionCollidee < ciCushionPocketBase)
        {
            // Each jaw lies on the line y = x or y = -x. Reflecting off y = x swaps the
            // components; reflecting off y = -x swaps and negates them.
            int iTemp = iCushionCollidee - 5;
            int iMult = 1;

            // Jaws 2, 3, 4, 5, 8 and 11 point along the y = -x diagonal, so for them the swap also
            // negates.
            if((iTemp >= 2 && iTemp <= 5) || iTemp == 8 || iTemp == 11)
            {
                iMult = -1;
            }

            // On jaw 0, (0.3, -0.5) becomes (-0.5, 0.3), and the damping below turns that into
            // (-0.42, 0.252).
            float fTemp = av2BallVelocity[iBallCollider].x * iMult;

            av2BallVelocity[iBallCollider].x = av2BallVelocity[iBallCollider].y * iMult;
            av2BallVelocity[iBallCollider].y = fTemp;
        }
        else
        {
            // pocketing
            int iPocketIndex = iCushionCollidee - ciCushionPocketBase;
            DropBallIntoPocket(iBallCollider, iPocketIndex);
            bPocket = true;
        }

        // damp it for a change
        if(!bPocket)
        {
            // Rail and jaw bounces lose 16% of their speed, and a ball slowed below the stop
            // threshold is stopped right away.
            av2BallVelocity[iBallCollider] *= cfCushionMomentumLoss;

            CheckWhetherBallIsMoving(iBallCollider);
        }
    }

    /// <summary>
    /// Hands the ball from the table simulation to HandlePocketAnimations. It keeps the start point
    /// and the horizontal velocity, and adds no vertical speed yet.
    /// </summary>
    void DropBallIntoPocket(int iBallCollider, int iPocketIndex)
    {
        Vector2 v2Velocity = av2BallVelocity[iBallCollider];
        Vector2 v2Position = av2BallPosition[iBallCollider];

        // The position and velocity are read first, because removing the ball zeroes its velocity.
        RemoveBallFromTable(iBallCollider);

        aiDroppingAtPocket[iBallCollider] = iPocketIndex;
        av2DropStartPosition[iBallCollider] = v2Position;

        // start with no vertical velocity
        Vector3 v3Velocity = new Vector3(v2Velocity.x, 0, v2Velocity.y);
        av3DroppingBallVelocity[iBallCollider] = v3Velocity;

        if (OnBallPocketingStartCallback != null)
        {
            OnBallPocketingStartCallback(iBallCollider, iPocketIndex);
        }
    }

    /// <summary>
    /// For a speed of 2 and a time of 0.1, this gives 0.2² + 0.0657 = 0.1057, which feeds the
    /// broad-phase bound in BallsCollide.
    /// </summary>
    float ComputeRangeSquaredPlusDiameter(int iBall, float fTime)
    {
        float fBallRange = afBallRange[iBall] * fTime;
        fBallRange *= fBallRange;
        fBallRange += cfBallDiameter; // BallRange ^2 + diameter

        return (fBallRange);
    }

    /// <summary>
    /// Tests each moving ball against every other ball on the table. fSoonestCollision only
    /// shrinks, so the ball pair left recorded at the end is the soonest contact found.
    /// </summary>
    void CheckForNextBallCollision(ref float fSoonestCollision,
                                   ref int iBallCollider,
                                   ref int iBallCollidee,
                                   ref int iCollisionChecks,
                                   ref int iCollisions)
    {
        for (int iOuterBall = 0; iOuterBall < ciMaxBallCount; iOuterBall++)
        {
            if (!BallInMotion(iOuterBall)) continue;

            float fBallRangePlusDiameterSquared =
                ComputeRangeSquaredPlusDiameter(iOuterBall, fSoonestCollision);

            for (int iInnerBall = 0; iInnerBall < ciMaxBallCount; iInnerBall++)
            {
                // When both balls are moving, the pair is checked from both sides, each time with
                // that side's relative velocity.
                if (iOuterBall == iInnerBall || !BallOnTable(iInnerBall)) continue;

                iCollisionChecks++;

                if (BallsCollide(iOuterBall, iInnerBall,
                    fBallRangePlusDiameterSquared, ref fSoonestCollision))
                {

                    iBallCollider = iOuterBall;
                    iBallCollidee = iInnerBall;

                    iCollisions++;

                    // end the 'break'
                    if(bOnTheBreak)
                    {
                        // On the break the first contact found ends the search, because
                        // ManageTheBreak then pushes through the rack from it.
                        iOuterBall = ciMaxBallCount;
                        break;
                    }

                    // The bound is recomputed with the shorter time, so later pairs are screened
                    // against the new soonest time.
                    fBallRangePlusDiameterSquared =
                        ComputeRangeSquaredPlusDiameter(iOuterBall, fSoonestCollision);
                }
            }
        }
    }

    /// <summary>
    /// Must run before each prediction, because the sub-step before it may have changed speeds or
    /// stopped balls.
    /// </summary>
    void ComputeRangeOfMovingBalls()
    {
        for (int ii = 0; ii < ciMaxBallCount; ii++)
        {
            float fBallRange = 0f;

            if (BallInMotion(ii))
            {
                fBallRange = av2BallVelocity[ii].magnitude;
            }

            afBallRange[ii] = fBallRange;
        }
    }

    /// <summary>
    /// Main physiks loop
    /// </summary>
    public void RenderBilliardsTable()
    {
        // Nothing moves until the constructor has finished, but pocket animations and the stop
        // check below still run.
        if (bInitialized)
        {
            // find next event in the life of the table, 
            // process it, and continue until no more events exist

            float fDeltaTime = Time.deltaTime;
            // Counters for this frame only; they feed the stored maxima after the loop.
            int iIterations = 0;
            int iCollisionChecks = 0;
            int iCollisions = 0;

            // draw border
            DebugDrawPocketCircle();
            DebugDrawPocketDropBounds();
            DebugDrawRectangle(rOuterTable, Color.blue);

            // With no event, the soonest time equals all the remaining time and the loop ends
            // after one pass. The counter check at the end of each pass stops the loop once 102
            // passes have run.
            while (fDeltaTime > 0)
            {
                iPocketedBall = -1;
                int iBallCollider = -1;
                int iBallCollidee = -1;

                int iCushion = 0;

                // determine how far the balls need to move

                float fSoonestCollision = fDeltaTime;

                // Ranges are refreshed every pass, because collisions change speeds between
                // passes.
                ComputeRangeOfMovingBalls();

                // Rails and pockets are predicted first; the ball check that follows can only make
                // the time shorter.
                PredictNextCushionCollision(ref fSoonestCollision, ref iBallCollider, ref iCushion);

                // A ball contact found here overwrites the collider recorded by the rail check,
                // because it is sooner.
                CheckForNextBallCollision(ref fSoonestCollision, ref iBallCollider, ref iBallCollidee,
                                          ref iCollisionChecks, ref iCollisions);

                // Every moving ball advances to the event time, so positions match at the moment
                // the event is resolved.
                MoveBalls(fSoonestCollision);

                if (iBallCollider >= 0)
                {
                    // A ball contact leaves iBallCollidee set, and then that contact wins even if
                    // iCushion was also set.
                    if (iBallCollidee == -1 && iCushion > 0)
                    {
                        ManageTheCushion(iBallCollider, iCushion);
                    }
                    else
                    {
                        // begin calculation

                        // calculate the collision between two balls
                        ManageTheCollision(iBallCollider, iBallCollidee);

                        // On the first contact of a break shot, the impact spreads through the
                        // rack, every ball gets a tiny extra step, and break handling ends for
                        // this shot.
                        if (bOnTheBreak)
                        {
                            int iCompleted = 0;
                            ManageTheBreak(iBallCollidee, ref iCompleted);

                            // apply first step as even now
                            MoveBalls(Time.deltaTime / 100f);
                            bOnTheBreak = false;
                        }
                    }
                }

                // continue on with this time quantum
                fDeltaTime -= fSoonestCollision;

                // so as not to hang based on an invalid quantum
                if (iIterations++ > 100) break;
            }

            // Track stats on loop count
            if (iIterations > iMaxIterations) iMaxIterations = iIterations;
            if (iCollisionChecks > iMaxCollisionChecks) iMaxCollisionChecks = iCollisionChecks;
            if (iCollisions > iMaxCollisions) iMaxCollisions = iCollisions;
        }

        if(Time.time > fLastSecond)
        {
            fLastSecond = Time.time + 5f;
        }

        // Handle balls dropping into pockets
        bool bShiftPocketedBallsDown = HandlePocketAnimations();

        // The callback needs a Shoot since the last stop, and no ball may still be falling. The
        // demo strike is still checked on every frame while nothing moves.
        if (iBallsInMotionBits == 0)
        {
            if (fBallsAreInMotion && !bShiftPocketedBallsDown)
            {
                if (OnAllBallsStoppedCallback != null)
                {
                    OnAllBallsStoppedCallback();
                }

                fBallsAreInMotion = false;
            }

            // do we need to strike the ball ourselves?
            StrikeBallIfInDemoMode();
        }
    }

    /// <summary>
    /// Draws consecutive points as blue debug lines; a null list draws nothing.
    /// </summary>
    void DrawPath(List<Vector3> path)
    {
        if (path == null)
        {
            return;
        }

        Vector3? previous = null;

        foreach (Vector3 current in path.ToArray())
        {
            if (previous != null)
            {
                Debug.DrawLine(previous.Value, current, UnityEngine.Color.blue);
            }

            previous = current;
        }
    }

    /// <summary>
    /// Steps through the waiting states: -2 sets an almost-immediate deadline, -1 sets a
    /// half-second deadline, and a passed deadline shoots. Each change takes a separate frame in
    /// which all balls have stopped.
    /// </summary>
    void StrikeBallIfInDemoMode()
    {
        if (bInDemoMode == true)
        {
            if (fWaitTime == -2)
            {
                // we've just completed the last shot in the break, wait for an instant
                fWaitTime = Time.time + 0.001f;
            }
            else if (fWaitTime == -1)
            {
                // set a delay before we shoot again
                fWaitTime = Time.time + 0.5f;
            }
            else if (Time.time > fWaitTime)
            {
                // do the shoot
                fWaitTime = -1;
                StrikeBall();
            }
        }
    }

    /// <summary>
    /// Moves each falling ball: its horizontal speed is damped, gravity pulls it down, and it is
    /// pulled toward its pocket's drop center until it falls below Y_DROP_LIMIT. It returns true if
    /// any ball was falling this frame, including one that just finished.
    /// </summary>
    bool HandlePocketAnimations()
    {
        bool bMoveDownPocketedBalls = false;

        // move dropping balls toward their pocket
        for (int ii = 0; ii < aiDroppingAtPocket.Length; ii++)
        {
            int iPocketIndex = aiDroppingAtPocket[ii];

            if (iPocketIndex == NOT_DROPPING)
            {
                continue;
            }

            // Any falling ball holds back the all-stopped callback in RenderBilliardsTable.
            bMoveDownPocketedBalls = true;

            Transform goTransform = agoBalls[ii].transform;

            Vector3 v3DropLocalPosition = goTransform.localPosition;
            Vector2 v2PocketCenter = av2PocketDropBoundsCenter[iPocketIndex];
            Vector2 v2BallDropPosition = new Vector2(v3DropLocalPosition.x, v3DropLocalPosition.z);
            // Distance in the XZ plane from the ball to its pocket's drop center. It decides how
            // much gravity applies.
            float fDistanceToCenter = (v2PocketCenter - v2BallDropPosition).magnitude;

            // for directional acceleration (clamp inside bounds)
            float fDistanceFromCenterToBall = Mathf.Clamp(fDistanceToCenter - fPocketDropBoundsRadius, 0, cfBallRadius);
            float fPercentDistanceFromCenterToBall = fDistanceFromCenterToBall / cfBallRadius;
            // Inside the drop radius the ball gets full gravity, and one ball radius beyond it
            // gets none. At half a radius beyond, the factor is √(1 - 0.25) ≈ 0.866, so gravity is
            // about 1.47.
            float fPercentFromVertical = Mathf.Sqrt(1 - (fPercentDistanceFromCenterToBall * fPercentDistanceFromCenterToBall));

            // apply some gravity, wastefully, via observation
            Vector3 v3DroppingBallVelocity = av3DroppingBallVelocity[ii];
            Vector2 v2DroppingBallVelocity = new Vector2(v3DroppingBallVelocity.x, v3DroppingBallVelocity.z);

            // damp the horizontal velocity over elapsed time
            float factor = 7f;
            // The horizontal speed loses 7 × deltaTime of itself each frame, about 11.7% per frame
            // at 60 frames per second.
            v3DroppingBallVelocity.x -= v3DroppingBallVelocity.x * factor * Time.deltaTime;
            v3DroppingBallVelocity.y -= DROPPING_ACCELLERATION * fPercentFromVertical * Time.deltaTime;
            v3DroppingBallVelocity.z -= v3DroppingBallVelocity.z * factor * Time.deltaTime;

            // save progress
            av3DroppingBallVelocity[ii] = v3DroppingBallVelocity;

            // ascertain distance from original drop point
            float fDistance = (av2DropStartPosition[ii] - v2BallDropPosition).magnitude;
            float fDistancInBalls = fDistance / cfBallDiameter;
            float fClampBallsDist = Mathf.Clamp01(fDistancInBalls);
            // The pull toward the heading grows with the square of the distance fallen, measured
            // in diameters, up to 33 at one diameter. Half a diameter gives 8.25, which at 60
            // frames per second lerps about 14% of the way each frame.
            float fFinalAdjustment = fClampBallsDist * fClampBallsDist * 33f;

            // move to position
            v3DropLocalPosition = v3DropLocalPosition + (v3DroppingBallVelocity * Time.deltaTime);

            Vector3 v3Drop;
            // Side pockets head for the extra centers 6 and 7, and corner pockets head for their
            // own drop centers.
            Vector2 v2HeadingInsteadOfPocket;
            // drop in middle
            if (iPocketIndex == 4 || iPocketIndex == 5)
            {
                // real center
                v2HeadingInsteadOfPocket = av2PocketDropBoundsCenter[iPocketIndex + 2];
            }
            else
            {
                // center
                v2HeadingInsteadOfPocket = av2PocketDropBoundsCenter[iPocketIndex];
            }

            v3Drop = new Vector3(v2HeadingInsteadOfPocket.x, 0, v2HeadingInsteadOfPocket.y);
            Vector3 v3NewDropLocalPosition = Vector3.Lerp(v3DropLocalPosition, v3Drop, fFinalAdjustment * Time.deltaTime);
            // The lerp only steers in X and Z; the height comes from the velocity step alone.
            v3NewDropLocalPosition.y = v3DropLocalPosition.y;
            goTransform.localPosition = v3NewDropLocalPosition;

            // apply rotatio
            Quaternion rotationV = GetRotationFromMovement(v2BallDropPosition, v2DroppingBallVelocity * Time.deltaTime);

            // The spin uses the velocity from before this frame's damping.
            goTransform.localRotation = rotationV * goTransform.localRotation;

            // ball needs to be out of view
            if (goTransform.position.y < Y_DROP_LIMIT)
            {
                // Once the ball is below the limit, it is hidden and reported as sunk, and it
                // leaves the animation.
                aiDroppingAtPocket[ii] = NOT_DROPPING;

                agoBalls[ii].SetActive(false);

                if (OnBallSunkCallback != null)
                {
                    OnBallSunkCallback(ii);
                }
            }
        }

        return (bMoveDownPocketedBalls);
    }

    /// <summary>
    /// Traces the rectangle's four corners at ball-center height, for one frame.
    /// </summary>
    void DebugDrawRectangle(Rect rOuterTable, Color color)
    {
        // draw border
        float fYDebug = cfTableTopY + cfBallRadius;
        Vector3 v3TL = new Vector3(rOuterTable.xMin, fYDebug, rOuterTable.yMin);
        Vector3 v3TR = new Vector3(rOuterTable.xMax, fYDebug, rOuterTable.yMin);
        Vector3 v3BL = new Vector3(rOuterTable.xMax, fYDebug, rOuterTable.yMax);
        Vector3 v3BR = new Vector3(rOuterTable.xMin, fYDebug, rOuterTable.yMax);

        Debug.DrawLine(v3TL, v3TR, color);
        Debug.DrawLine(v3TR, v3BL, color);
        Debug.DrawLine(v3BL, v3BR, color);
        Debug.DrawLine(v3BR, v3TL, color);
    }

    void DebugDrawPocketDropBounds()
    {
        int iLines = 20;

        foreach (Vector2 v2PocketCenter in av2PocketDropBoundsCenter)
        {
            DrawCircle(v2PocketCenter, iLines, fPocketDropBoundsRadius, Color.green, 0);
            DrawCircle(v2PocketCenter, iLines, fPocketDropBoundsRadius + cfBallRadius, Color.blue, 0);
        }
    }

    void DebugDrawPocketCircle()
    {
        int iLines = 20;

        for (int ii = 0; ii < av2PocketCenter.Length; ii++)
        {
            Vector2 v2PocketCenter = av2PocketCenter[ii];
            DrawCircle(v2PocketCenter, iLines, fPocketRadius, Color.yellow, 0);
            DrawCircle(v2PocketCenter, iLines, fPocketRadius + cfBallRadius, Color.red, 0);
        }
    }

    /// <summary>
    /// Draws a closed polygon of the given number of sides. The last point, at 2π, repeats the
    /// first and closes the shape.
    /// </summary>
    void DrawCircle(Vector2 pocketCenter, int lines, float r, Color color, float duration)
    {
        Vector2 v2Point;
        Vector2? v2Prev = null;

        float fYDebug = cfTableTopY + cfBallRadius;

        for (int ii = 0; ii <= lines; ii++)
        {
            float fTheta = Mathf.PI * 2 * ((float)ii / (float)lines);
            v2Point = new Vector2(r * Mathf.Cos(fTheta), r * Mathf.Sin(fTheta));

            if (v2Prev != null)
            {
                Vector2 v2Prev2 = ((Vector2)v2Prev);
                Vector2 v2PrevRelative = pocketCenter + v2Point;
                Vector2 v2PointRelative = pocketCenter + v2Prev2;

                Vector3 v3Point = new Vector3(v2PrevRelative.x, fYDebug, v2PrevRelative.y);
                Vector3 v3Prev = new Vector3(v2PointRelative.x, fYDebug, v2PointRelative.y);

                Debug.DrawLine(v3Point, v3Prev, color, duration);
            }

            v2Prev = v2Point;
        }
    }

    /// <summary>
    /// Advances each moving ball except the one being pocketed, then applies friction for the same
    /// time. The sub-step is always covered at the speed the ball had at its start.
    /// </summary>
    void MoveBalls(float fTime)
    {
        for (int ii = 0; ii < ciMaxBallCount; ii++)
        {
            if (BallInMotion(ii) && ii != iPocketedBall)
            {
                GameObject goBall = agoBalls[ii];

				// A NaN time skips every ball, so no position or velocity becomes NaN.
				if (float.IsNaN (fTime)) {
					continue;
				}

                // sanity checks
                if (float.IsNaN ( fTime)) {
                    Debug.LogError ( SuiteExtensions.F("ball #{0} fTime  is NaN", ii));
                }
                if (float.IsNaN(av2BallVelocity[ii].x))
                {
                    Debug.LogError(SuiteExtensions.F("ball #{0} av2BallVelocity.x[i]  is NaN", ii));
                }
                if (float.IsNaN(av2BallVelocity[ii].y))
                {
                    Debug.LogError(SuiteExtensions.F("ball #{0} av2BallVelocity.y[i]  is NaN", ii));
                }

                Vector2 v2DeltaPosition = av2BallVelocity[ii] * fTime;

                // calculate physik
                Vector2 v2Position = av2BallPosition[ii];

                // sanity checks
                if (float.IsNaN (v2Position.x) ){
                    Debug.LogError (SuiteExtensions.F("ball #{0} oldBallPos X is NaN", ii));
                }
                if (float.IsNaN (v2Position.y) ){
                    Debug.LogError (SuiteExtensions.F("ball #{0} oldBallPos Y is NaN", ii));
                }
                if (float.IsNaN (v2DeltaPosition.x) ){
                    Debug.LogError (SuiteExtensions.F("ball #{0} v2DeltaPosition X is NaN", ii));
                }
                if (float.IsNaN (v2DeltaPosition.y) ){
                    Debug.LogError (SuiteExtensions.F("ball #{0} v2DeltaPosition Y is NaN", ii));
                }

                Vector2 v2NewPos = v2Position + v2DeltaPosition;

                av2BallPosition[ii] = v2NewPos;

                // Move the ball
                Quaternion rotationV = GetRotationFromMovement(v2NewPos, v2DeltaPosition);

                goBall.transform.localRotation = rotationV * goBall.transform.localRotation;
                agoBalls[ii].transform.position = new Vector3(v2NewPos.x, cfTableTopY, v2NewPos.y);
                
                // Friction runs once per sub-step, and the sub-steps add up to the frame time, so
                // the total slowdown does not depend on how many events the frame had.
                ReduceBallVelocityDueToFriction(ii, fTime);
            }
        }
    }

    /// <summary>
    /// Rolls the ball about the horizontal axis at right angles to its movement, by distance over
    /// radius in radians. Moving one radius, about 0.0329, turns it 1 radian, about 57.3°.
    /// </summary>
    Quaternion GetRotationFromMovement(Vector2 v2BallPosition, Vector2 v2DeltaPosition)
    {
        Vector3 v3Pos;

        v3Pos.x = v2BallPosition.x;
        v3Pos.y = cfTableTopY;
        v3Pos.z = v2BallPosition.y;

        // compute direction and plane on which to rotate
        Vector3 v3DeltaPosition = new Vector3(v2DeltaPosition.x, 0, v2DeltaPosition.y);

        // Up crossed with the movement gives the horizontal axis at right angles to it, and the
        // rotation follows the right-hand rule about that axis.
        Vector3 v3RotationAxis = Vector3.Cross(Vector3.up, v3DeltaPosition);

        // amount (arbitrary)
        float fForce = 2f * v3DeltaPosition.magnitude / cfBallDiameter;

        Quaternion rotationV = Quaternion.AngleAxis(fForce * Mathf.Rad2Deg, v3RotationAxis);
        return rotationV;
    }

    public GameObject[] GetBalls()
    {
        return agoBalls;
    }

    /// <summary>
    /// Indices at or beyond 16 return null rather than throwing.
    /// </summary>
    public GameObject GetBall(int iBall)
    {
        GameObject goBall = null;

        if(iBall < agoBalls.Length)
        {
            goBall = agoBalls[iBall];
        }

        return goBall;
    }

    /// <summary>
    /// Succeeds only while nothing moves, for a simulated slot, and for a point inside rOuterTable.
    /// The ball is put on the table at ball height and at rest.
    /// </summary>
    public bool PlaceBall(int iBall, Vector3 v3Position)
    {
        bool bMoved = false;
        Vector2 v2Position = new Vector2(v3Position.x, v3Position.z);

        if (iBallsInMotionBits == 0 && iBall < ciMaxBallCount && rOuterTable.Contains(v2Position))
        {
            GameObject goBall = agoBalls[iBall];
            goBall.SetActive(true);

            v3Position.y = cfTableTopY;
            goBall.transform.position = v3Position;

            // The motion bit is left alone, so a placed ball stays still until hit.
            iBallsOnTableBits |= 1 << (iBall & 0x1f);

            av2BallVelocity[iBall] = Vector2.zero;
            av2BallPosition[iBall] = v2Position;

            bMoved = true;
        }

        return (bMoved);
    }

    /// <summary>
    /// The cue ball moves opposite to v2Direction, scaled by -0.19999999 × fForce. A force of 5
    /// along (1, 0) gives about (-1, 0).
    /// </summary>
    public void Shoot(Vector2 v2Direction, Vector2 v2HitPoint, float fForce, bool bBreak)
    {
        bOnTheBreak = bBreak;
        av2BallVelocity[0] = -0.19999999f * fForce * v2Direction;
        fBallsAreInMotion = true;
        CheckWhetherBallIsMoving(ciCueBall);

        // The hit point is kept until the cue ball's first contact, where ManageTheCollision
        // applies it.
        this.v2HitPoint = v2HitPoint;
    }

    /// <summary>
    /// Maps 2D x and y to world X and Z at ball-center height, with no vertical part.
    /// </summary>
    void Draw2DRay(Vector2 v2Start, Vector2 v2Dir, Color color, float fDuration)
    {
        Vector3 v3Pos = new Vector3(v2Start.x, cfTableTopY + cfBallRadius, v2Start.y);
        Vector3 v3Dir = new Vector3(v2Dir.x, 0, v2Dir.y);

        Debug.DrawRay(v3Pos, v3Dir, color, fDuration);
    }

    void Draw3DRay(Vector2 v2Start, Vector3 v3Dir, Color color)
    {
        Vector3 v3Pos = new Vector3(v2Start.x, cfTableTopY + cfBallRadius, v2Start.y);

        Debug.DrawRay(v3Pos, v3Dir, color);
    }

    /// <summary>
    /// Takes a demo shot. If the cue ball is off the table, it is put back on the head spot; if
    /// only the cue ball remains, the balls are re-racked; otherwise the cue ball is aimed at a
    /// random ball. These demo shots do not set fBallsAreInMotion.
    /// </summary>
    void StrikeBall()
    {
        Vector2 v2Dir = Vector2.one;
        // This default velocity only takes effect in the aiming branch, which also sets the motion
        // bit. The other branches leave the cue ball resting.
        av2BallVelocity[ciCueBall] = -0.19999999f * v2Dir;

        // Is the cue ball on the table?
        if ((iBallsOnTableBits & 1) == 0)
        {
            // Resetting to -2 makes the next shot follow the placement almost at once.
            PlaceBall(ciCueBall, v3HeadSpot);
            fWaitTime = -2;
        }
        else if(iBallsOnTableBits == 1)
        {
            // next iteration
            fWaitTime = -2;
            Rack(BilliardGameState.GameType.eightball);
        }
        else
        {
            // The upper bound is exclusive, so the target is an object-ball slot from 1 to
            // ciMaxBallCount - 1.
            int iTestBall = UnityEngine.Random.Range(1, ciMaxBallCount);
            if (!BallOnTable(iTestBall))
            {
                // A target that is off the table ends this attempt; the deadline is already
                // passed, so another ball is picked on a later frame in which everything is still.
                fWaitTime = Time.time;
            }
            else
            {
                // Break shots always aim at ball 1 with a power of 2. Other shots pick a power
                // between 1.4 and 2.4.
                if (bOnTheBreak) iTestBall = 1;

                // apply some variation
                float fPower = 2f;

                if (!bOnTheBreak)
                {
                    fPower = UnityEngine.Random.Range(1.4f, 2.4f);
                }

                // determine direction from target ball
                Vector2 v2Vector = av2BallPosition[iTestBall] - av2BallPosition[ciCueBall];

                // determine quadrant of passing
                float x = v2Vector.x < 0 ? rTable.xMin : rTable.xMax;
                // Picks the rTable corner that lies in the direction from the cue ball toward the
                // target.
                float y = v2Vector.y < 0 ? rTable.yMin : rTable.yMax;

                // determine crossover point
                v2Vector.x = x;
                v2Vector.y = y;

                Vector2 v2BallPathEntry = av2BallPosition[iTestBall] - v2Vector;
                float fLength = v2BallPathEntry.magnitude;
                // Stretches the corner-to-target vector by one diameter. A length of 0.5 becomes
                // 0.5657, a factor of 1.1314.
                float valuePlusADiameter = (fLength + cfBallDiameter) / fLength;
                v2BallPathEntry *= valuePlusADiameter;

                // project a hit point slightly away from the surface
                Vector2 v2EstimatedHitPoint = v2Vector + v2BallPathEntry;

                // Aims at the point one diameter beyond the target, on the line from the chosen
                // corner through it.
                av2BallVelocity[ciCueBall] = (v2EstimatedHitPoint - av2BallPosition[ciCueBall]) * fPower;
                
                // The speed is raised by the stretched vector's length and then by 30%, keeping
                // the direction.
                av2BallVelocity[ciCueBall] = av2BallVelocity[ciCueBall].normalized * (av2BallVelocity[ciCueBall].magnitude + v2BallPathEntry.magnitude) * 1.3f;

                // strobe
                Draw2DRay(av2BallPosition[ciCueBall], av2BallVelocity[ciCueBall], Color.red, 7f);
                Draw2DRay(v2EstimatedHitPoint, -v2BallPathEntry, Color.magenta, 7f);

                // Setting bit 0 directly starts the cue ball without going through the stop
                // threshold check.
                iBallsInMotionBits |= 1;
            }
        }        
    }
}
