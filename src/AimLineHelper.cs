/*
 * Draws a predicted white-ball path as up to three line meshes, shown only while the public
 * enabled flag is set. Each late update, DoTraceHitsAndUpdateAimLines casts a ray from the white
 * ball along the cue's horizontal forward vector. GetRaycastHitWithBoundary returns the first
 * stop, checking the other balls before the cushion and table-border colliders. Only a cushion hit
 * continues the path: the direction is mirrored about the hit normal and traced again from the hit
 * point, for at most two bounces.
 */
using UnityEngine;

public class AimLineHelper
{
    GameObject cushionsCollider;
    GameObject tableBordersCollider;
    Transform whiteballTransform;
    MeshLine aimLine1;
    MeshLine aimLine2;
    MeshLine aimLine3;
    CueController cueController;
    public bool enabled;
    GameObject[] balls;

    /// <summary>
    /// The shadow height comes from trShadowBall when one is given, otherwise from a scene object
    /// named BallShadow, and stays 0 if neither exists; all three lines receive the same height.
    /// </summary>
    public AimLineHelper(Transform whiteballTransform, CueController cueController, GameObject[] balls, Transform trShadowBall)
    {
        this.balls = balls;
        this.whiteballTransform = whiteballTransform;
        this.cueController = cueController;

        float ballShadowY = 0f;
        GameObject ballShadow;

        if (trShadowBall == null)
            ballShadow = GameObject.Find("BallShadow");
        else
            ballShadow = trShadowBall.gameObject;

        if (ballShadow != null)
            ballShadowY = ballShadow.transform.position.y;

        cushionsCollider = GameObject.Find("BilliardGameTable/cushionsCollider");
        tableBordersCollider = GameObject.Find("BilliardGameTable/tableBordersCollider");
        aimLine1 = new MeshLine(GameObject.Find("AimLine1"), ballShadowY);
        aimLine2 = new MeshLine(GameObject.Find("AimLine2"), ballShadowY);
        aimLine3 = new MeshLine(GameObject.Find("AimLine3"), ballShadowY);
        enabled = false;
    }

    public void OnLateUpdate()
    {
        // Disabling hides every line at once, while the enabled path sets visibility segment by
        // segment as the trace goes.
        if (enabled)
            DoTraceHitsAndUpdateAimLines();
        else
        {
            aimLine1.IsVisible = false;
            aimLine2.IsVisible = false;
            aimLine3.IsVisible = false;
        }
    }

    private void DoTraceHitsAndUpdateAimLines()
    {
        aimLine1.IsVisible = true;

        Vector3 origin = whiteballTransform.transform.position;

        // floats drifting to the side
        Vector3 initialBallDirection = cueController.GetForwardVector();
        // Zeroing y keeps every traced segment parallel to the table, so the reflected directions
        // also stay in the table plane.
        initialBallDirection.y = 0;

        bool didHitCushion;
        var raycastHit_ball0 = GetRaycastHitWithBoundary(origin, initialBallDirection, out didHitCushion);
        if (raycastHit_ball0 == null)
            return;
        var hit_ball0 = raycastHit_ball0.Value;
        var positionOfFirstHit = hit_ball0.point;
        aimLine1.UpdateMesh(origin, positionOfFirstHit);

        // A ball or table-border stop ends the path here, so the second and third segments are
        // hidden.
        if (!didHitCushion)
        {
            aimLine2.IsVisible = false;
            aimLine3.IsVisible = false;
            return;
        }

        aimLine2.IsVisible = true;

        // Reflect mirrors the direction about the cushion normal: (0.6, 0, 0.8) hitting a normal
        // of (0, 0, -1) becomes (0.6, 0, -0.8).
        var directionOfNextBounce = Vector3.Reflect(initialBallDirection, hit_ball0.normal);
        bool didHitCushion2;
        var raycastHit_ball1 = GetRaycastHitWithBoundary(positionOfFirstHit, directionOfNextBounce, out didHitCushion2);
        if (raycastHit_ball1 == null)
            return;
        var hit_ball1 = raycastHit_ball1.Value;
        var positionOfSecondHit = hit_ball1.point;
        aimLine2.UpdateMesh(positionOfFirstHit, positionOfSecondHit);

        if (!didHitCushion2)
        {
            aimLine3.IsVisible = false;
            return;
        }

        aimLine3.IsVisible = true;

        // after reaching the cushion the maximum two more "bounces" can happen
        // as the width of the table is shorter than the whiteball path
        // so this is a special case for the third attempt of generating a line
        var directionOfTheLastBounce = Vector3.Reflect(directionOfNextBounce, hit_ball1.normal);
        bool didHitCushion3;
        var raycastHit_ball2 = GetRaycastHitWithBoundary(positionOfSecondHit, directionOfTheLastBounce, out didHitCushion3);
        if (raycastHit_ball2 == null)
            return;
        var hit_ball2 = raycastHit_ball2.Value;
        var positionOfThirdHit = hit_ball2.point;
        // Tracing stops after this third segment, whatever it hit.
        aimLine3.UpdateMesh(positionOfSecondHit, positionOfThirdHit);
    }

    /// This tries to find a next hit, starting at @param startPosition.
    /// It first considers the balls other than the white ball, 
    /// then the cushion colliders.
    RaycastHit? GetRaycastHitWithBoundary(Vector3 startPosition, Vector3 direction, out bool didHitCushion)
    {
        var ray = new Ray(startPosition, direction);
        RaycastHit raycastHit;
        // Starts at 1 to skip balls[0], which the ray begins inside; the nearest ball that is hit
        // wins.
        RaycastHit? nearestBallHit = null;
        for (int ballNr = 1; ballNr < this.balls.Length; ballNr++)
        {
            // Each collider is tested on its own with Collider.Raycast, so other scene geometry
            // cannot block the ray; 111 is the maximum ray length passed to every test.
            if (balls[ballNr].GetComponent<Collider>().Raycast(ray, out raycastHit, 111))
            {
                if (nearestBallHit == null || raycastHit.distance < nearestBallHit.Value.distance)
                    nearestBallHit = raycastHit;
            }
        }
        // A ball hit is returned even when a cushion lies nearer, because the cushion and border
        // colliders are only tested when no ball is hit at all.
        if (nearestBallHit != null)
        {
            didHitCushion = false;
            return nearestBallHit;
        }
        // Only the cushions collider reports didHitCushion as true; a table-border hit still
        // returns a point, but the caller stops the path there.
        if (cushionsCollider.GetComponent<Collider>().Raycast(ray, out raycastHit, 111))
        {
            didHitCushion = true;
            return raycastHit;
        }
        if (tableBordersCollider.GetComponent<Collider>().Raycast(ray, out raycastHit, 111))
        {
            didHitCushion = false;
            return raycastHit;
        }
        didHitCushion = false;
        return null; // unlikely
    }

}
