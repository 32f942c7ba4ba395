/*
 * Drives the on-table cue each frame: it follows the white ball, slides along its own axis by the
 * chosen force, shifts by the picked hit point, and decides whether a shot may be taken. OnUpdate
 * turns the border distance stored by SetDistanceToTableBorder into a camera zoom factor and a
 * pulled-back flag. OnLateUpdate then uses those values to place the cue model and the force
 * origin, and it drives the aim line and the hit point picker. SetBilliardBoss has to run before
 * OnLateUpdate or any kitchen check, since both use the aim line helper or the boss without a null
 * test. GetPlayerActionAndHideTheCue turns the force origin's forward direction and the stored
 * force into a player action, then hides the cue.
 */
using UnityEngine;

public class CueController {
    private const float CUE_UP_DOWN_ROTATION = 10;
    /// <summary>
    /// Scales a picked hit point into the cue's local x/y offset, e.g. a hit point of (1, -0.5)
    /// becomes a cue offset of (0.44, -0.22).
    /// </summary>
    private const float BALL_HITPOINT_CONVERSION_FACTOR = 0.44f; // 6mm[= maxHitpointOffset] => 2.64cm[= maxOffsetForceSpot]

	public CueTouchHandler cueTouchHandler;
    
	private GameObject cueModel;
    private GameObject cueGroup;
    private GameObject cueCamera;
    private GameObject whiteballGameObject;

    public AudioClip cueAudioClip;
    private Transform cueForceOrigin;

    public static bool isDragFromCue;
    private Transform cueTipHelper;
    private Transform cueEndHelper;
    /// <summary>
    /// Vector from the tip helper to the end helper in local space, taken once in the constructor;
    /// OnLateUpdate moves the cue along multiples of it.
    /// </summary>
    private Vector3 fromTipToEnd;

    public bool isPlayerControllingCue { get; private set; }

    private BilliardBoss billiardBoss;
    private AimLineHelper aimLineHelper;

    private Vector3 cueOffset;
    private float distanceToTableBorder;
    private float unreachableWhiteballCamDistanceFactor;

    private GameObject cueRendererHiliteGreenForUserInput;
    private GameObject cueRendererNormal;
    private HitPointPickerController hitPointPickerController;
    private GameObject cueHiliteForUnreachableWhiteball;
    /// <summary>
    /// Shot force as a fraction of the maximum; ChangeCueForce keeps it within 0.1 to 1, and it
    /// drops back to 0.1 each time a shot is read out.
    /// </summary>
    public float percentageOfMaximumForce = 0.5f;
    
    public bool HiLiteBecauseBeingHeld
    {
        get
        {
            return cueRendererHiliteGreenForUserInput.GetComponent<Renderer>().enabled;
        }
        set
        {
            cueRendererHiliteGreenForUserInput.GetComponent<Renderer>().enabled = value;
        }
    }

    /// <summary>
    /// Eased copy of cueMovedBackFactor, moved toward it on each late update so the cue slides back
    /// instead of jumping.
    /// </summary>
    private float lerpLastWhiteball;
    private float cueMovedBackFactor;

    /// <summary>
    /// Looks up each scene object by name, so every named object must exist when this runs or the
    /// .transform reads here throw; the aim line helper is created later, in SetBilliardBoss.
    /// </summary>
    public CueController(GameObject whiteballGameObject)
    {
        this.cueModel = GameObject.Find("cue");
        this.cueForceOrigin = GameObject.Find("CueForceOrigin").transform;
        this.cueGroup = GameObject.Find("CueGroup");
        this.cueCamera = GameObject.Find("CueCamera");
        this.whiteballGameObject = whiteballGameObject;

        cueRendererHiliteGreenForUserInput = GameObject.Find("CueRendererHilite");
        cueRendererNormal = GameObject.Find("CueRendererNormal");
        cueHiliteForUnreachableWhiteball = GameObject.Find("CueHiliteUnreachableWhiteball");
        this.cueTipHelper = GameObject.Find("cueTipHelper").transform;
        this.cueEndHelper = GameObject.Find("cueEndHelper").transform;
        hitPointPickerController = new HitPointPickerController(this);
		percentageOfMaximumForce = 0.5f;
        this.fromTipToEnd = cueEndHelper.localPosition - cueTipHelper.localPosition;

    }

    public void OnUpdate()
    {
        CalculateUnreachableWhiteballCamDistanceFactor();
    }

    /// <summary>
    /// Maps the white ball's distance to the table border onto a camera zoom factor: the distance
    /// is clamped to 10..33, reduced by 10 and divided by 9, then capped at 1.5. A distance of 5
    /// gives 0, 20 gives about 1.11, and 40 gives 23/9 ≈ 2.56, which is capped to 1.5.
    /// </summary>
    private void CalculateUnreachableWhiteballCamDistanceFactor()
    {
        float camFactor = 0;
        float minDistance = CUE_UP_DOWN_ROTATION; // distance to wall when movement starts
        float currentDistance = Mathf.Clamp(distanceToTableBorder, minDistance, 33); // the distance to the wall is at maximum 33, otherwise we need to reposition to get full movement
        camFactor = (currentDistance - minDistance) / 9f;
        camFactor = Mathf.Clamp(camFactor, 0, 1.5f); // set to 1.5 to make zoom appear somewhat immediate...
        unreachableWhiteballCamDistanceFactor = camFactor;
        
        // Set to 1 when the ball is too far from the border to shoot; OnLateUpdate then pulls the
        // cue back and drops its force offset.
        cueMovedBackFactor = IsPlayerCloseEnoughToWhiteball() ? 0 : 1;
    }

    public void OnLateUpdate() {
        // The cue group sits on the white ball, pitched by a fixed 10 degrees and turned with the
        // cue camera's yaw and roll.
        cueGroup.transform.position = whiteballGameObject.transform.position;
		cueGroup.transform.localEulerAngles = new Vector3(CUE_UP_DOWN_ROTATION, cueCamera.transform.localEulerAngles.y, cueCamera.transform.localEulerAngles.z);
        
        // Eases toward the pulled-back target at a rate of 1.6 per second of frame time, so a
        // change of cueMovedBackFactor plays out over several frames.
        float newLerpLastWhiteball = Mathf.Lerp(lerpLastWhiteball, cueMovedBackFactor, Time.deltaTime * 1.6f);
        lerpLastWhiteball = newLerpLastWhiteball;

		if (float.IsNaN (percentageOfMaximumForce)) {
			percentageOfMaximumForce = 0.5f;
		}

        // While the cue is pulled back the force offset is dropped, so only the eased pull-back
        // term moves the cue.
        var s = cueMovedBackFactor > 0 ? 0 : percentageOfMaximumForce;

        if (s == float.NaN) {
            Debug.LogWarning("nan what?");//? when loading a shot game and you hit shoot in tun immediately. indeed percentage of max force is nan
        }

        // Offsets the cue from the tip helper along the tip-to-end vector by the force fraction
        // plus 2.2 times the eased pull-back. With force 0.5 and an eased value of 0, that is half
        // the tip-to-end vector; when fully pulled back it is 2.2 times the vector.
        cueModel.transform.localPosition = cueTipHelper.localPosition + (fromTipToEnd * s) + fromTipToEnd * (newLerpLastWhiteball * 4.4f / 2);
		Vector3 newCueModelPos = cueModel.transform.localPosition;
		// x and y are overwritten by the hit point offset, so the formula above only decides the
		// position along z.
		newCueModelPos.x = cueOffset.x;
		newCueModelPos.y = cueOffset.y;
        cueModel.transform.localPosition = newCueModelPos;

		Vector3 fixENodeRotationPoint = cueForceOrigin.transform.localPosition;
		fixENodeRotationPoint.x = cueOffset.x;
		fixENodeRotationPoint.y = cueOffset.y;
		cueForceOrigin.transform.localPosition = fixENodeRotationPoint;

		Vector3 flueto = cueForceOrigin.transform.localEulerAngles;
		// Yaws the force origin against the sideways hit point offset; an offset x of 0.44 gives
		// -26.4 degrees. This turns the direction used by GetForwardVector and the player action.
		flueto.y = cueOffset.x * -60;
		cueForceOrigin.transform.localEulerAngles = flueto;

        aimLineHelper.OnLateUpdate();
        hitPointPickerController.OnLateUpdate();
        // The warning highlight shows when the ball is too far from the border, or when the player
        // holds the cue and the kitchen direction check fails.
        cueHiliteForUnreachableWhiteball.GetComponent<Renderer>().enabled = !IsPlayerCloseEnoughToWhiteball() || (isPlayerControllingCue && !CanShootForKitchenDirection());
    }

	public bool IsPlayerCloseEnoughToWhiteball()
	{
		return distanceToTableBorder < ActorPositionsCalculator.MAX_DISTANCE_BETWEEN_WHITEBALL_AND_TABLEBORDER_TO_SHOOT;
	}

    /// <summary>
    /// Every condition must hold: the cue is shown, the force is above zero, the ball is close
    /// enough to the border and the kitchen direction check passes.
    /// </summary>
    public bool CanShoot()
    {
        return isPlayerControllingCue && !IsShotForceZero() && IsPlayerCloseEnoughToWhiteball() && CanShootForKitchenDirection();
    }

    /// <summary>
    /// This only matters when the boss requires a shot out of the kitchen; then it passes only
    /// while the force origin's forward x is negative.
    /// </summary>
    private bool CanShootForKitchenDirection()
    {
        bool result = true;
        if (billiardBoss.IsPlayerRequiredToShootOutOfKitchen() && !IsBadAngleForKitchen())
        {
            result = false;
        }
        return result;
    }

    private bool IsBadAngleForKitchen()
    {
        return this.cueForceOrigin.forward.x < 0;
    }

	public bool IsShotForceZero()
	{
		// ChangeCueForce alone never reaches this, since it floors the force at 0.1; only a direct
		// write to the public field can.
		return percentageOfMaximumForce <= 0.0f;
	}

	/// <summary>
	/// Shows the cue, puts the force origin back at its fixed local pose and recentres the hit
	/// point.
	/// </summary>
	public void ResetCueAndHitpoint()
	{
		ShowCueModels();
		cueForceOrigin.localPosition = new Vector3(0f, 0f, -0.742f);
		cueForceOrigin.localEulerAngles = new Vector3(0f, 0f, 0f);
		hitPointPickerController.ResetHitPositionToCenter();
	}

    public void ShowCueModels()
    {
        cueRendererNormal.GetComponent<Renderer>().enabled = true;
        isPlayerControllingCue = true;
        // The aim line helper only exists after SetBilliardBoss, so this method can run earlier
        // without it.
        if (aimLineHelper != null)
        {
            aimLineHelper.enabled = true;
        }        
    }

    public void HideCueModels() {
        cueRendererNormal.GetComponent<Renderer>().enabled = false;
        cueRendererHiliteGreenForUserInput.GetComponent<Renderer>().enabled = false;
        cueHiliteForUnreachableWhiteball.GetComponent<Renderer>().enabled = false;
        isPlayerControllingCue = false;
        if (aimLineHelper != null)
        {
			aimLineHelper.enabled = false;
			aimLineHelper.OnLateUpdate (); // attempt to reset drag to prevent fake shots on fast clicking
		}
    }

	public void ChangeCueForce(float change)
	{
        // E.g. 0.95 plus 0.2 gives 1, and 0.15 minus 0.2 gives 0.1.
        percentageOfMaximumForce = Mathf.Clamp(percentageOfMaximumForce + change, 0.1f, 1);
	}

	public void Shoot()
	{
		billiardBoss.Shoot ();
	}

    public void SetBilliardBoss(BilliardBoss billiardBoss, Transform trShadowBall)
    {
        this.billiardBoss = billiardBoss;
        this.aimLineHelper = new AimLineHelper(whiteballGameObject.transform, billiardBoss.cueController, billiardBoss.ballGameObjects, trShadowBall);
        this.hitPointPickerController.SetCameraController(billiardBoss.cameraController);
        // The cue starts hidden until ShowCueModels or ResetCueAndHitpoint hands control to the
        // player.
        HideCueModels();
    }

	public void UpdateCueHitPosition(Vector2 hitpointPosition)
    {
        // Keeps both the scaled offset used for placement and the raw hit point sent with the
        // shot.
        cueOffset = hitpointPosition * BALL_HITPOINT_CONVERSION_FACTOR;
		this.hitpointPosition = hitpointPosition;
    }

    public BilliardsPlayerAction GetPlayerActionAndHideTheCue(BilliardGameState gameState, Gender gender)
    {
		// The force is read before it is reset to 0.1 and the cue is hidden, so the next turn
		// starts at minimum force with no control.
		var force = percentageOfMaximumForce;
		this.percentageOfMaximumForce = 0.1f;
        this.HideCueModels();
        L.i("GetplayerActionAndHideTheCue  force=@", force);
		// The shot vector is the unit forward direction scaled by the force fraction; a break shot
		// is chosen only while the state is in the break-shot status.
		return new BilliardsPlayerAction(cueForceOrigin.forward.normalized * force, hitpointPosition, gameState.status == BilliardGameState.Status._1breakshot? BilliardsPlayerAction.ShotType.breakShot : BilliardsPlayerAction.ShotType.regularShot, gameState.step, gender);
    }

    public Vector3 GetForwardVector()
    {
        return cueForceOrigin.forward;
    }

    public Transform GetForceOrigin()
    {
        return this.cueForceOrigin;
    }

    public HitPointPickerController GetHitPointPickerController()
    {
        return this.hitPointPickerController;
    }

    public Transform GetWhiteballTransform()
    {
        return whiteballGameObject.transform;
    }

    public void SetDistanceToTableBorder(float distanceToTableBorder)
    {
        this.distanceToTableBorder = distanceToTableBorder;
    }

    public float GetCamDistanceFactor()
    {
        return unreachableWhiteballCamDistanceFactor;
    }
    
    private Vector2 hitpointPosition;

    /// <summary>
    /// True only while the cue is shown and the boss requires a shot out of the kitchen.
    /// </summary>
    internal bool ShouldConstrainRotationToKitchenDirection()
    {
        return this.isPlayerControllingCue && this.billiardBoss.IsPlayerRequiredToShootOutOfKitchen();
    }
}
