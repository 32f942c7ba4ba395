/*
 * Moves the hit point picker's position from pointer drags seen through the picking camera. When a
 * press ray hits the picking plane collider, WantsToHandle converts the controller's grid outline
 * into screen points. Each later move snaps the pointer to the nearest outline vertex, raycasts it
 * onto the plane and clamps the result to a disc around the plane's center before passing it to
 * the controller. The static helpers test whether a ray reaches the white ball before any other
 * ball or table part.
 */
using System.Collections.Generic;
using UnityEngine;

public class HitPointPickerTouchHandler : TouchOrMouseHandler
{
    private Vector3 movementOrigin;
    private HitPointPickerController hitPointPickerController;
    private Collider movementPlaneCollider;
    private Camera hitpointPickerCamera;
    private bool wasTableBaselHit;
    private float tableBaseHitDistance;
    private List<Vector2> validHitpointAreaOutline;

    /// <summary>
    /// Both lookups run once at construction, so the named scene objects must exist by then.
    /// SetController must also be called before any WantsToHandle.
    /// </summary>
    public HitPointPickerTouchHandler()
    {
        movementPlaneCollider = GameObject.Find("HitPointPickingRaycastPlane").GetComponent<Collider>();
        hitpointPickerCamera = GameObject.Find("HitPointPickingCamera").GetComponent<Camera>();
    }

    public bool WantsToHandle(Vector2 pointerPosition)
    {
        if (hitPointPickerController.enabled)
        {
            Ray ray = hitpointPickerCamera.ScreenPointToRay(new Vector3(pointerPosition.x, pointerPosition.y, 0f));
            RaycastHit hitInfo;
            // Claiming the gesture rebuilds the outline, so each gesture works on an outline built
            // from the controller's current data.
            if (movementPlaneCollider.Raycast(ray, out hitInfo, float.PositiveInfinity))
            {
                InitPickArea();
                return true;
            }
        }

        return false;
    }

    public void OnDrawGizmos()
    {
        if (validHitpointAreaOutline == null || validHitpointAreaOutline.Count < 1)
        {
            return;
        }
        
        Gizmos.color = Color.blue;
        for (int i = 0; i < validHitpointAreaOutline.Count; ++i)
        {
            int j = i + 1;

            if (j == validHitpointAreaOutline.Count)
            {
                j = 0;
            }
        }
    }

    private void DrawLine(Vector2 a, Vector2 b, Color color)
    {
        Gizmos.color = color;
        Gizmos.DrawLine(ToWorld(a), ToWorld(b));
    }

    private Vector3 ToWorld(Vector2 screen)
    {
        Vector3 screen3d = screen;
        screen3d.z = 0.2f;
        return hitpointPickerCamera.ScreenToWorldPoint(screen3d);
    }

    private void InitPickArea()
    {
        // Maps each outline point from grid steps to screen pixels inside scanRect. With xMin 100,
        // width 200 and 20 steps in x, grid x 5 lands at 100 + 5 * 10 = 150.
        Rect scanRect = hitPointPickerController.scanRect;

        List<IntVector2> validOutline = hitPointPickerController.selectionAreaOutline;

        validHitpointAreaOutline = new List<Vector2>();
        foreach (IntVector2 point in validOutline)
        {
            float screenX = scanRect.xMin + point.x * (scanRect.width / HitPointPickerController.STEPS.x);
            float screenY = scanRect.yMin + point.y * (scanRect.height / HitPointPickerController.STEPS.y);
            validHitpointAreaOutline.Add(new Vector2(screenX, screenY));
        }

        GUI.contentColor = Color.red;
    }

    public void OnMoved(Vector2 pointerPosition, Vector2 positionChange2d, float timeDiff, Vector2 secondPointerPosition)
    {
        MoveCursor(pointerPosition);
    }

    private void MoveCursor(Vector2 pointerPosition)
    {
        // The pointer snaps to the nearest outline vertex, not to the nearest point on an edge. An
        // empty outline yields null, and the raw pointer is used instead.
        Vector2? cursorPos = GetClosestPointOnOutline(pointerPosition, validHitpointAreaOutline);
        Vector2 clampedPoint = cursorPos ?? pointerPosition;

        Ray ray = hitpointPickerCamera.ScreenPointToRay(clampedPoint);
        RaycastHit hitInfo;
        if (movementPlaneCollider.Raycast(ray, out hitInfo, float.PositiveInfinity))
        {
            Vector3 hitpoint = hitInfo.point;
            Vector3 hitVector = hitpoint - movementPlaneCollider.transform.position;
            // Offsets from the plane's center longer than 0.45 units are shortened along the same
            // direction. For example, a hit 0.6 units to the right lands 0.45 to the right.
            Vector3 clampedHitVector = Vector3.ClampMagnitude(hitVector, 0.45f);
            Vector3 clampedPosition = (movementPlaneCollider.transform.position + clampedHitVector);
            hitPointPickerController.SetPosition(clampedPosition);
        }
    }

    private Vector2? GetClosestIntersectionPoint(Vector2 center, Vector2 pointer, List<Vector2> outline)
    {
        List<Vector2> intersectionPoints = new List<Vector2>();

        for (int i = 0; i < outline.Count; ++i)
        {
            int j = i + 1;

            if (j == outline.Count)
            {
                j = 0;
            }

            Vector2 start = outline[i];
            Vector2 end = outline[j];

            Vector2? intersectionPoint = GetIntersectionPoint(center, pointer, start, end);
            if (intersectionPoint != null)
            {
                intersectionPoints.Add(intersectionPoint.Value);
            }
        }

        float shortestLength = float.MaxValue;

        Vector2? shortestPoint = null;
        foreach (Vector2 point in intersectionPoints)
        {
            float length = Vector2.Distance(point, pointer);
            if (length < shortestLength)
            {
                shortestPoint = point;
                shortestLength = length;
            }
        }

        return shortestPoint;
    }

    /// <summary>
    /// Linear scan that returns the vertex with the smallest distance. Ties keep the earlier vertex
    /// because the comparison is strict, and an empty list returns null.
    /// </summary>
    private Vector2? GetClosestPointOnOutline(Vector2 pointer, List<Vector2> outline)
    {
        float shortestLength = float.MaxValue;

        Vector2? shortestPoint = null;
        foreach (Vector2 point in outline)
        {
            float length = Vector2.Distance(point, pointer);
            if (length < shortestLength)
            {
                shortestPoint = point;
                shortestLength = length;
            }
        }

        return shortestPoint;
    }

    /// <summary>
    /// Intersects segment p1-p2 with segment p3-p4. Returns null when they are parallel or when the
    /// crossing lies outside either segment.
    /// </summary>
    private Vector2? GetIntersectionPoint(Vector2 p1, Vector2 p2, Vector2 p3, Vector2 p4)
    {
        float dotLengthV1 = p2.x - p1.x;
        float dotLengthV2 = p4.x - p3.x;
        float sqrtV1 = p2.y - p1.y;
        float sqrtV2 = p4.y - p3.y;
        float m = p1.x - p3.x;
        float n = p1.y - p3.y;
        float cosA;
        float sinA;

        float lenVector1 = Mathf.Sqrt(dotLengthV1 * dotLengthV1 + sqrtV1 * sqrtV1);
        float lenVector2 = Mathf.Sqrt(dotLengthV2 * dotLengthV2 + sqrtV2 * sqrtV2);
        cosA = dotLengthV1 * dotLengthV2 + sqrtV1 * sqrtV2;
        // sinA holds the dot product divided by both lengths, so an absolute value of exactly 1
        // means parallel lines, where h below would be zero.
        sinA = cosA / (lenVector1 * lenVector2);
        if (Mathf.Abs(sinA) == 1)
        {
            return null;
        }

        float anotherSideLength1, anotherSideLength2, g, h;
        var point = new Vector2(0, 0);
        h = sqrtV2 * dotLengthV1 - dotLengthV2 * sqrtV1;
        // g is the crossing's position along p1-p2 as a fraction. For example, p1 (0,0), p2 (2,0),
        // p3 (1,-1) and p4 (1,1) give h = 4, g = 0.5 and the point (1,0).
        g = (dotLengthV2 * n - sqrtV2 * m) / h;
        point.x = p1.x + g * dotLengthV1;
        point.y = p1.y + g * sqrtV1;
        dotLengthV1 = point.x - p1.x;
        dotLengthV2 = point.x - p2.x;
        sqrtV1 = point.y - p1.y;
        sqrtV2 = point.y - p2.y;
        anotherSideLength1 = Mathf.Sqrt(dotLengthV1 * dotLengthV1 + sqrtV1 * sqrtV1) + Mathf.Sqrt(dotLengthV2 * dotLengthV2 + sqrtV2 * sqrtV2);
        dotLengthV1 = point.x - p3.x;
        dotLengthV2 = point.x - p4.x;
        sqrtV1 = point.y - p3.y;
        sqrtV2 = point.y - p4.y;
        anotherSideLength2 = Mathf.Sqrt(dotLengthV1 * dotLengthV1 + sqrtV1 * sqrtV1) + Mathf.Sqrt(dotLengthV2 * dotLengthV2 + sqrtV2 * sqrtV2);
        // A point lies on a segment when its distances to both ends add up to the segment's
        // length. In the example both sums are 2, so (1,0) is returned; the 0.01 tolerance absorbs
        // rounding.
        if (Mathf.Abs(lenVector1 - anotherSideLength1) > 0.01 || Mathf.Abs(lenVector2 - anotherSideLength2) > 0.01)
        {
            return null;
        }

        return point;
    }

    /// <summary>
    /// Casts at most 0.6 units. Reports true only when the given white ball collider is among the
    /// hits and no ball, table base or cushion is hit closer along the ray.
    /// </summary>
    public static bool WasWhiteballHit(Ray ray, Collider whiteballCollider, Collider tableBaseCollider, Collider cushionsCollider)
    {
        RaycastHit[] hits = Physics.RaycastAll(ray, 0.6f);
        bool wasWhiteballHit = false;
        float whiteballHitDistance = float.NaN;
        if (hits != null && hits.Length > 0)
        {
            for (int i = 0; i < hits.Length; i++)
            {
                RaycastHit info = hits[i];
                if (info.collider == whiteballCollider)
                {
                    wasWhiteballHit = true;
                    whiteballHitDistance = info.distance;
                }
            }

            if (wasWhiteballHit)
            {
                // Make sure no ball is in-between the camera and the whiteball
                for (int i = 0; i < hits.Length; i++)
                {
                    RaycastHit info = hits[i];
                    if (info.collider != whiteballCollider)
                    {
                        // Distances are compared rather than array positions because RaycastAll
                        // does not return hits in order.
                        if (info.distance < whiteballHitDistance)
                        {
                            if (isABall(info.collider) || info.collider == tableBaseCollider || info.collider == cushionsCollider)
                            {
                                return false;
                            }
                        }
                    }
                }

                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// A collider counts as a ball when its name, with every "Ball " removed, parses as an integer
    /// from 1 to 15. "Ball 7" passes, while "Ball 0" and "BallShadow" fail.
    /// </summary>
    public static bool isABall(Collider collider)
    {
        int number;
        return int.TryParse(collider.name.Replace("Ball ",
                string.Empty), out number) && number >= 1 && number <= 15;
    }

    public bool HasGestureEnded()
    {
        return false;
    }

    public void OnGestureEnding()
    {
    }

    /// <summary>
    /// Must be called before the first gesture, since WantsToHandle reads the controller's enabled
    /// flag.
    /// </summary>
    public void SetController(HitPointPickerController hitPointPickerController)
    {
        this.hitPointPickerController = hitPointPickerController;
    }
}
