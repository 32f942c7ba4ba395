/*
 * Lets the player place the cue ball by moving a marker across the table, showing a valid or
 * invalid indicator together with a fake white-ball renderer. SetPosition clamps touch positions
 * to the table through BilliardBoss, and OnUpdate redraws the indicators from CanPlaceBallHere.
 * PlaceTheWhiteBall hands the marker position back to BilliardBoss only when it is valid.
 * ShowAtInitialPosition turns placement on at the marker's starting scene position, and Hide or a
 * successful placement turns it off.
 */
using UnityEngine;

public class BallInHandController {

    /// <summary>
    /// Both limits are world distances: pockets are compared in the table plane, balls in full 3D.
    /// </summary>
    const float MINIMAL_DISTANCE_TO_COUNT_AS_NOT_INTERSECTED_WITH_POCKET = 0.1f;
    const float MINIMAL_DISTANCE_TO_BALL_TO_COUNT_AS_NOT_INTERSECTED = 0.07f;

    BilliardBoss billiardBoss;
    Renderer fakeWhiteball;
    Renderer validIndicator;
    Renderer invalidIndicator;

    public GameObject markerGameObject { get; private set; }

    Texture textureValid1;
    Texture textureValid2;
    Texture textureInvalid1;
    Texture textureInvalid2;

    bool enabled = false;
    GameObject[] pockets;

    Vector3 INITIAL_MARKER_POSITION;

    public BallInHandController(BilliardBoss billiardBoss, GameObject[] pockets)
    {
        this.billiardBoss = billiardBoss;
        this.pockets = pockets;
        markerGameObject = GameObject.Find("BallInHandMarker");
        // Captured once so ShowAtInitialPosition can return the marker to where it sat in the
        // scene.
        INITIAL_MARKER_POSITION = markerGameObject.transform.position;
        validIndicator = GameObject.Find("valid").GetComponent<Renderer>();
        invalidIndicator = GameObject.Find("invalid").GetComponent<Renderer>();
        fakeWhiteball = GameObject.Find("fakeWhiteball").GetComponent<Renderer>();

        textureValid1 = (Texture)AssetBundleLoader.Load("bundle0/ui/Billiard/Textures/billiard_ball_in_hand__valid1");
        textureValid2 = (Texture)AssetBundleLoader.Load("bundle0/ui/Billiard/Textures/billiard_ball_in_hand__valid2");
        textureInvalid1 = (Texture)AssetBundleLoader.Load("bundle0/ui/Billiard/Textures/billiard_ball_in_hand__invalid1");
        textureInvalid2 = (Texture)AssetBundleLoader.Load("bundle0/ui/Billiard/Textures/billiard_ball_in_hand__invalid2");
        enabled = false;
        // enabled is false at this point, so this call hides both indicators and the fake ball
        // from the start.
        OnUpdate();
    }

    public void SetPosition(Vector3 positionOfTouchOnMovementPlane)
    {
        bool fromUserInteraction = true;
        positionOfTouchOnMovementPlane = billiardBoss.ClampPositionToTable(positionOfTouchOnMovementPlane, fromUserInteraction);
        markerGameObject.transform.position = positionOfTouchOnMovementPlane;
    }

    public void OnUpdate()
    {
        if (enabled)
        {
            if (CanPlaceBallHere())
            {
                validIndicator.enabled = true;
                invalidIndicator.enabled = false;
                Animate(true);
            }
            else
            {
                validIndicator.enabled = false;
                invalidIndicator.enabled = true;
                Animate(false);
            }
            fakeWhiteball.enabled = true;
        }
        else
        {
            validIndicator.enabled = false;
            invalidIndicator.enabled = false;
            fakeWhiteball.enabled = false;
        }
    }

    void Animate(bool valid)
    {
        // The result flips every half second: Time.time 0.3 gives 0 (first texture), 0.7 gives 1
        // (second), and 1.2 gives 2 (first again).
        bool isFirstStep = (int)(Time.time * 2) % 2 == 0;
        if (valid)
        {
            validIndicator.material.mainTexture = isFirstStep ? textureValid1 : textureValid2;
        }
        else
        {
            invalidIndicator.material.mainTexture = isFirstStep ? textureInvalid1 : textureInvalid2;
        }
    }
    
    public static bool IsIntersectingAnyOtherBall(GameObject thisCenter, GameObject[] ballGameObjects)
    {
        for (int i = 0; i < ballGameObjects.Length; i++)
        {
            var activeOtherBall = ballGameObjects[i];
            // Inactive balls and the tested object itself are skipped, so only other active balls
            // can block a placement.
            if (activeOtherBall.activeSelf == false)
                continue;

            if (activeOtherBall == thisCenter)
                continue;

            if (Vector3.Distance(thisCenter.transform.position, activeOtherBall.transform.position) < MINIMAL_DISTANCE_TO_BALL_TO_COUNT_AS_NOT_INTERSECTED)
                return true;
        }
        return false;
    }

    public void PlaceTheWhiteBall()
    {
        if (CanPlaceBallHere())
        {
            billiardBoss.OnWhiteballPlaced(markerGameObject.transform.position);
            // Only the flag is cleared here; the indicators disappear on the next OnUpdate,
            // whereas Hide refreshes them at once.
            enabled = false;
        }
    }

    public bool CanPlaceBallHere()
    {
        // The marker is valid only when no active ball in BilliardBoss's list is within 0.07 and
        // no pocket is within 0.1.
        return !IsIntersectingAnyOtherBall(markerGameObject, billiardBoss.ballGameObjects) && !IsTooCloseToAPocket();
    }

    bool IsTooCloseToAPocket()
    {
        var thisBallPosition = markerGameObject.transform.position;
        // Dropping y measures distance in the table plane: a marker at (0.05, y, 0.08) and a
        // pocket at (0, y', 0) are about 0.094 apart, under 0.1, so too close.
        thisBallPosition.y = 0;
        for (int i = 0; i < pockets.Length; i++)
        {
            var onePocket = pockets[i];
            var onePocketPosition = onePocket.transform.position;
            onePocketPosition.y = 0;

            if (Vector3.Distance(thisBallPosition, onePocketPosition) < MINIMAL_DISTANCE_TO_COUNT_AS_NOT_INTERSECTED_WITH_POCKET)
                return true;
        }
        return false;
    }

    public Vector3 GetWhiteBallPosition()
    {
        return markerGameObject.transform.position;
    }

    public void ShowAtInitialPosition()
    {
        enabled = true;
        markerGameObject.transform.position = INITIAL_MARKER_POSITION;
    }

    public bool IsEnabled()
    {
        return enabled;
    }

    internal void Hide()
    {
        enabled = false;
        OnUpdate();
    }
}
