/*
 * Steers the shot view camera, which orbits a movable centre through CameraOrbittingHelper.
 * OnUpdate sets the camera distance from the zoom scale and turns the camera with the current
 * actor's facing, less 30 degrees of yaw and at a fixed pitch of 30 degrees. Zoom only sets a
 * target scale that OnUpdate then applies. MoveBy, Rotate and SetToPanoramaPosition act on the
 * orbit centre or the helper directly.
 */
using UnityEngine;

public class ShotViewCameraController : AbstractCameraController
{
    private const float DISTANCE_BETWEEN_CENTER_AND_CAM = 1;
    private Transform freeCamCenterTransform;
    private GameObject initalCenterForFreecam;

    // state variables related to input (drag, zoom, ...)
    private float distanceScale;
    /// <summary>
    /// Zoom target that OnUpdate moves distanceScale to.
    /// </summary>
    private float targetDistanceScale;
    private Vector3 translationSpeed;

    private CameraOrbittingHelper orbittingHelper;

    private BilliardBoss billiardBoss;

    private GameObject[] shotviewPockets;
    
    // -------

    public ShotViewCameraController(BilliardBoss billiardBoss) {
        this.billiardBoss = billiardBoss;
        this.cameraGameObject = GameObject.Find("ShotViewCamera");
        freeCamCenterTransform = GameObject.Find("FreeCamCenter").transform;
        distanceScale = 1;
        targetDistanceScale = distanceScale;
        translationSpeed = Vector3.zero;
        // The helper moves the camera transform around the free-cam centre transform.
        orbittingHelper = new CameraOrbittingHelper(freeCamCenterTransform, cameraGameObject.transform);
        initalCenterForFreecam = GameObject.Find("BilliardGameTable/FreeCamInitialCenter");
        // Starts in the panorama pose around the table's initial centre. That call sets
        // distanceScale to 1.5 while targetDistanceScale stays 1, so the first OnUpdate brings the
        // scale back to 1 unless Zoom has run.
        SetToPanoramaPosition(initalCenterForFreecam.transform.position);
    }

    public void SetRightShotViewPerspective(Transform trClosestPocket)
    {
        orbittingHelper.SetOrbittingCenter(trClosestPocket);
    }
    
    public override void OnUpdate() {
        // Each link of the chain from boss to actor controller to actor is checked, so the camera
        // keeps its pose while no actor with a movement script exists.
        if (billiardBoss != null && billiardBoss.actorController != null)
        {
            BilliardsActor ba = billiardBoss.actorController.CurrentActor();
            if (ba != null)
            {
                Actor actor = ba.CurrentActor();
                if (actor != null && actor.scriptMovement != null)
                {
                    // Mathf.Lerp clamps t to 1, so a factor of 1.5 makes distanceScale equal the
                    // target at once.
                    distanceScale = Mathf.Lerp(distanceScale, targetDistanceScale, 1.5f);
                    // The distance grows with the scale: a scale of 2 passes -6 to the helper.
                    float distance = -3f * distanceScale * DISTANCE_BETWEEN_CENTER_AND_CAM;
                    orbittingHelper.UpdatePosition(distance, 0, false);
                    // Takes the actor's facing, subtracts 30 degrees of yaw and fixes the pitch at
                    // 30, keeping the actor's roll.
                    Vector3 rot = actor.scriptMovement.transform.rotation.eulerAngles;
                    rot.y -= 30;
                    rot.x = 30;
                    Quaternion targetRotation = new Quaternion(0, 0, 0 ,0);
                    targetRotation.eulerAngles = rot;
                    SetOrbittingAngle(targetRotation);
                }
            }
        }
    }

    /// <summary>
    /// Picks the nearest of the six pockets to the actor and logs its name, then applies the same
    /// distance and rotation as OnUpdate.
    /// </summary>
    public void OldOnUpdate() {
        // Choose what pocket it should look at by default

        Transform trClosestPocket = null;
        Transform trBilliardsActor = null;
        int iClosestPocket = -1;

        if (billiardBoss != null && billiardBoss.actorController != null)
        {
            BilliardsActor ba = billiardBoss.actorController.CurrentActor();
            if(ba != null)
            {
                Actor actor = ba.CurrentActor();
                if (actor != null && actor.scriptMovement != null)
                {
                    // The pocket list is reordered from the boss's pockets once, then reused on
                    // later calls.
                    if (shotviewPockets == null) {
                        shotviewPockets = new GameObject[6];
                        shotviewPockets[0] = billiardBoss.pockets[2];
                        shotviewPockets[1] = billiardBoss.pockets[3];
                        shotviewPockets[2] = billiardBoss.pockets[5];
                        shotviewPockets[3] = billiardBoss.pockets[1];
                        shotviewPockets[4] = billiardBoss.pockets[0];
                        shotviewPockets[5] = billiardBoss.pockets[4];
                    }
                    
                    trBilliardsActor = actor.scriptMovement.transform;
                    
                    float fClosestPocket = float.PositiveInfinity;

                    for (int iLoop = 0; iLoop < 6; iLoop++)
                    {
                        Vector3 vPocketInActorSpace = trBilliardsActor.InverseTransformPoint(shotviewPockets[iLoop].transform.position);

                        float fDistanceToPocket = Vector3.Distance(shotviewPockets[iLoop].transform.position, actor.scriptMovement.transform.position);

                        if (fDistanceToPocket < fClosestPocket)
                        {
                            fClosestPocket = fDistanceToPocket;
                            iClosestPocket = iLoop;
                        }
                    }
                }
            }
        }

        // Save the closest pocket
        if (iClosestPocket >= 0 && iClosestPocket < 6)
        {
            trClosestPocket = shotviewPockets[iClosestPocket % 6].transform;            
            Debug.LogWarning("closest pocket is "+ trClosestPocket.name);
        }

        distanceScale = Mathf.Lerp(distanceScale, targetDistanceScale, 1.5f);
        float distance = -3f * distanceScale * DISTANCE_BETWEEN_CENTER_AND_CAM;
        orbittingHelper.UpdatePosition(distance, 0, false);
        Vector3 rot = trBilliardsActor.rotation.eulerAngles;
        rot.y -= 30;
        rot.x = 30;
        Quaternion targetRotation = new Quaternion(0,0,0,0);
        targetRotation.eulerAngles = rot;
        SetOrbittingAngle(targetRotation);

    }
    
    
    public void Zoom(float ratioDifference)
    {
        // The new target is relative to the current scale and kept within 1.2 to 3: from 1.5, a
        // difference of 2 gives 3.5, which is clamped to 3.
        targetDistanceScale = Mathf.Clamp(distanceScale + ratioDifference, 1.2f, 3f);
    }

    public void Brake() {
        // Each call cuts the stored translation speed to 30 percent.
        translationSpeed *= 0.3f;
    } 

    public void Rotate(Vector2 additionalRotation)
    {
        orbittingHelper.Rotate(additionalRotation, false);
    }

    public void MoveBy(Vector3 moveBy)
    {
        bool isCheckMode=false;
        // The moved centre is clamped to the table, so the camera cannot orbit a point off it.
        freeCamCenterTransform.position = billiardBoss.ClampPositionToTable(freeCamCenterTransform.position + moveBy, isCheckMode);
    }

    internal void SetToPanoramaPosition(Vector3 centerPosition)
    {
        freeCamCenterTransform.position = centerPosition;
        distanceScale = 1.5f;
        // The Euler rotation (90, 30) is handed to the orbit helper as the panorama angle.
        orbittingHelper.SetEulerRotation(new Vector2(90, 30));
    }

    internal UnityEngine.Quaternion GetOrbittingAngle()
    {
        return orbittingHelper.GetRotation();
    }

    internal void SetOrbittingAngle(UnityEngine.Quaternion rotation)
    {
        orbittingHelper.SetRotationAngle(rotation);
    }
}
