/*
 * Runs one bowling ball through a lane cycle as a state machine that FixedUpdate advances. The
 * ball sits in the return machine, waits for pickup, is carried, aimed, thrown, rolls with a
 * scripted speed loss and hook, then comes back once the pin setter is triggered. Mouse handlers
 * let the controlling player drag the ball sideways and step their avatar to follow, and
 * RotateMyBall stores an aim point that the BeingAimed state turns into a rotation. Start
 * registers GetBallParameters and SetBallParameters, along with the pickup, owner-destroyed and
 * naming handlers, as delegates on the UsableObjectHandler base; they pack and unpack the throw
 * settings as a Photon Hashtable keyed by BallParameters numbers. Start must run before the first
 * FixedUpdate, because it caches the Rigidbody, the lane activator, the UI manager and the head
 * pin.
 */
using System;
using UnityEngine;
using ExitGames.Client.Photon;

/// <summary>
/// What each FixedUpdate step does depends on ballState together with the Rigidbody's isKinematic
/// flag, which several states use as a first-step marker.
/// </summary>
public class BowlingBallController : UsableObjectHandler {
	public Transform trBowlingUIManager;
	public Transform trMyPinSetter;
	public Transform trMyDirectionPointer;
	public Transform trMyShadow;
	public Transform trMyMachineBallTrack;
	public Transform trMyLane;
	public Transform trMyTakeBallPosition;
	public Transform trMyLeftBumper;
	public Transform trMyRightBumper;
	public Transform trMyLeftCorridor;
	public Transform trMyRightCorridor;
	/// <summary>
	/// FixedUpdate reads and advances this every physics step, and GetBallParameters sends it to
	/// other clients.
	/// </summary>
	public BowlingBallState ballState;
	/// <summary>
	/// Set during Rolling once every pin's Rigidbody sleeps or the cleanup deadline passes;
	/// BeingAimed clears it for the next throw.
	/// </summary>
	public bool PinsNeedToBeSet;
	public bool BeingDragged;
	public GameObject goIdealSphere;

	/// <summary>
	/// Copied into the Rigidbody on the first Rolling step; until then the limit stays at the value
	/// Start set from InitMaxAngularVelocity.
	/// </summary>
	public float MaxAngularVelocity = 10;
	public int SolverIterationCount = 10;
	
	private float InitMaxAngularVelocity = 10;
	private int InitSolverIterationCount = 10;
	private float SpinVelocity = -99;
	private Transform headPin;
	
	public Transform ActionDisplay = null;
	public Vector3 SpinForce = Vector3.zero;
	/// <summary>
	/// Drift is the end value of the z angular velocity, which swings from Drift to -Drift while
	/// rolling; Hook scales how fast that swing runs, and a Hook of zero keeps the angle at zero.
	/// </summary>
	public float Drift = 0;
	public float Hook = 0;
	public float AngularDrag = 0;
	public bool UseConeFriction = false;
	public Vector3 Velocity = Vector3.zero;
	/// <summary>
	/// Written every FixedUpdate from the Rigidbody, so it can be watched in the inspector.
	/// </summary>
	public Vector3 ActualVelocity;
	public Vector3 ActualAngularVelocity;
	private Rigidbody rigid;
	private LineRenderer liner;
	private float InitAngularDrag = 0;
	private Vector3 InitSpinForce = Vector3.zero;
	private bool InitUseConeFriction = false;
	private Vector3 InitVelocity = Vector3.zero;
	private Vector3 OriginalBallPosition;
	private Quaternion OriginalBallRotation;
	/// <summary>
	/// The throw impulse in the Thrown state points from the ball's position toward this point.
	/// </summary>
	public Vector3 LastAimPosition = Vector3.zero;
	public Quaternion LastAimRotation;
	/// <summary>
	/// True once the first Rolling step has copied the throw settings into the Rigidbody;
	/// StartAiming and BeingAimed clear it so that the next roll applies them again.
	/// </summary>
	private bool bInitialValuesSet = false;
	/// <summary>
	/// Set when the ball passes outside a bumper in x while rolling. They stay set until aiming
	/// restarts or parameters are applied, and they force the sideways velocity toward that gutter.
	/// </summary>
	private bool bRightGutterBall = false, bLeftGutterBall = false;
	private float InitialSpeed = 0;
	/// <summary>
	/// Seconds over which Rolling reduces the forward speed from Velocity.z to three quarters of
	/// it.
	/// </summary>
	private float SlowdownTime = 0;
	private float fTimeStart = 0;
	private BowlingUIManager bowlingUIManager;
	private BowlingAlleyActivator baa;
	private Vector3 screenPoint;
	private Vector3 offset;
	private bool bPlaying = false;
	/// <summary>
	/// Dragging moves only x; y and z stay at this position taken in Start.
	/// </summary>
	private Vector3 vOriginalBallPosition = Vector3.zero;
	/// <summary>
	/// A pending look-at point from RotateMyBall; Vector3.zero means no aim change is waiting.
	/// </summary>
	private Vector3 vAdjustmentRotationVector = Vector3.zero;
	private Vector3 vShadowOffset = Vector3.zero;

	private float fAdjustmentAngle = 0;
	private Vector3 OriginalForward = Vector3.zero;
	public Animator MyPinSetterAnimator;
	/// <summary>
	/// Time at which a rolled ball stops waiting for pins to settle; zero means no deadline is
	/// running.
	/// </summary>
	private float fTimeToCleanupPins = 0;
	/// <summary>
	/// Another UsableObjectHandler on the same GameObject, found once and kept in step with this
	/// ball's owner.
	/// </summary>
	private UsableObjectHandler usi;
	
	/// <summary>
	/// Hides the base property, so only calls made through a BowlingBallController reference reach
	/// this setter and mirror the owner onto usi.
	/// </summary>
	public new GameObject goObjectOwner {
		set {
			base.goObjectOwner = value;
			if (usi==null) usi = System.Array.Find(gameObject.GetComponents<UsableObjectHandler>(), handler => handler != this);
			if (usi!=null) usi.goObjectOwner = value;
		}
		get {
			return base.goObjectOwner;
		}
	}
	
	/// <summary>
	/// SetBallParameters turns this back from an int, so the order of the members decides the value
	/// each client reads.
	/// </summary>
	public enum BowlingBallState{
		ComingBack, InMachine, BeingDelivered, ReadyForPickup, InHands
		, StartAiming, BeingAimed, BeingThrown, Thrown, Rolling,
	}
	

	/// <summary>
	/// Each number is a Hashtable key. GetBallParameters writes nine of these keys, plus ownername
	/// when an owner is set.
	/// </summary>
	public enum BallParameters: int{
		spinforce = 1001,
		drift = 1002,
		position = 1003,
		rotation=1004,
		hook=1005,
		angulardrag = 1006,
		velocity = 1007,
		lastaimposition = 1008,
		lastaimrotation = 1009,
		angularvelocity=1010,
		balllookat=1011,
		ballstate=1012,
		ownername=1013,
		name = 1014,
	}
	
	/// <summary>
	/// The keys are the BallParameters numbers, which SetBallParameters reads back.
	/// </summary>
	public Hashtable GetBallParameters(){
		//we need to send the same ball parameters as to actors joining the lane,
		//but with the current translate and rotation
		
		Hashtable h = new Hashtable();
		h[(int)BallParameters.spinforce] = SpinForce;
		h[(int)BallParameters.drift] = Drift;
		h[(int)BallParameters.position] = transform.position;
		h[(int)BallParameters.angulardrag] = AngularDrag;
		h[(int)BallParameters.velocity] = Velocity;
		h[(int)BallParameters.hook] = Hook;
		h[(int)BallParameters.lastaimposition] = LastAimPosition;
		h[(int)BallParameters.lastaimrotation] = LastAimRotation;
		// The state at this moment is copied and boxed into the table, so later changes to
		// ballState do not alter it.
		BowlingBallState curBallState = ballState;
		h[(int)BallParameters.ballstate] = curBallState;
		// Without an owner the ownername key is absent, and a receiver keeps its current owner.
		if (goObjectOwner!=null)
			h[(int)BallParameters.ownername]=goObjectOwner.name;
		return h;
	}
	
	/// <summary>
	/// Applies a table from GetBallParameters. A missing key or wrong type makes a cast throw, and
	/// the catch only logs, so fields assigned before the failing key keep their new values. State
	/// and owner are taken only when bStartupSynch is set, as for a client joining the lane.
	/// </summary>
	public void SetBallParameters(Hashtable hashBallProps,bool bStartupSynch){
		try{
			SpinForce = (Vector3)hashBallProps[(int)BowlingBallController.BallParameters.spinforce];
			Drift = (float)hashBallProps[(int)BowlingBallController.BallParameters.drift];
			transform.position = (Vector3)hashBallProps[(int)BowlingBallController.BallParameters.position];
			AngularDrag = (float)hashBallProps[(int)BowlingBallController.BallParameters.angulardrag];
			Velocity = (Vector3)hashBallProps[(int)BowlingBallController.BallParameters.velocity];
			Hook = (float)hashBallProps[(int)BowlingBallController.BallParameters.hook];
			LastAimPosition = (Vector3)hashBallProps[(int)BowlingBallController.BallParameters.lastaimposition];
			LastAimRotation = (Quaternion)hashBallProps[(int)BowlingBallController.BallParameters.lastaimrotation];
			bRightGutterBall = bLeftGutterBall = false;//on (re)start, assume we're still not gettin in the gutter
			fTimeToCleanupPins = 0;
			
			// A remote copy is turned to face along the sender's last aim.
			transform.rotation = LastAimRotation;

			if (bStartupSynch){
				// The boxed state is unboxed as int and then cast back to the enum.
				ballState = (BowlingBallState)(int)hashBallProps[(int)BowlingBallController.BallParameters.ballstate];
				string ownerplayername = (string)hashBallProps[(int)BowlingBallController.BallParameters.ownername];
				if (ownerplayername != string.Empty && ownerplayername != null){
					// The owner is looked up by name under the Avatars root. If no match is found
					// the owner becomes null, and the setter passes that null on to usi too.
					goObjectOwner = GameObject.Find("Avatars/"+ownerplayername);
					Debug.LogWarning("for ball "+transform.name+" owner is " + ownerplayername+" gameobject owner is "+
					    goObjectOwner + " and ball state is "+ballState);
				}
			}
			Debug.LogWarning("set "+hashBallProps.Count+" bowl parameters, rotation was "+transform.rotation.eulerAngles);
		}
		catch{
			Debug.LogWarning("crashed setting ball parameters at "+DateTime.Now);
		}
	}
	
	/// <summary>
	/// The delegate assignments hand this ball's sync, pickup and naming behaviour to the base
	/// class, which calls them later.
	/// </summary>
	void Start () {
		SurvivesActorDisconnet = true;
		ObjectPickedUp = new System.Action<bool>(OnObjectPickup);
		ObjectOwnerDestroyed = new System.Action(OnOwnerObjectDestroyed);
		GetUsableObjectProperties = new GetUsableObjectPropertiesDelegate(GetBallParameters);
		SetUsableObjectProperties = new System.Action<ExitGames.Client.Photon.Hashtable, bool>(SetBallParameters);
		UsableObjectFullName = new UsableObjectFullNameDelegate(GetUsableBallName);

		if (trMyPinSetter != null){
			// The head pin gives the distance that SlowdownTime is based on.
			headPin = trMyPinSetter.GetComponent<BowlingPinsSetter>().PinGroup.FindChild("pin_0");
		}
		
		vOriginalBallPosition = transform.position;
		if (trBowlingUIManager != null){
			bowlingUIManager = trBowlingUIManager.gameObject.GetComponent<BowlingUIManager>();
		}
		if (trMyLane){
			baa = trMyLane.gameObject.GetComponent<BowlingAlleyActivator>();
		}
		rigid = gameObject.GetComponent<Rigidbody>();
		InitAngularDrag = rigid.angularDrag;
		InitSpinForce = rigid.angularVelocity;
		// The limit is set from the private default of 10, not read from the Rigidbody.
		rigid.maxAngularVelocity = InitMaxAngularVelocity;
		InitSolverIterationCount = rigid.solverIterationCount;
		InitUseConeFriction = rigid.useConeFriction;
		InitVelocity = rigid.velocity;
		
		OriginalBallPosition = transform.position;
		OriginalBallRotation = transform.rotation;
		LastAimRotation = OriginalBallRotation;
		
		// SlowdownTime is the distance to the head pin divided by Velocity.z, then doubled; for
		// example 18 m at 9 gives 2 s, doubled to 4 s.
		InitialSpeed = Velocity.z;

		SlowdownTime = Vector3.Distance(transform.position,headPin.transform.position)/InitialSpeed;
		SlowdownTime*=2f;
		
		if (trMyShadow != null){
			// Update adds this offset each frame, so the shadow keeps its placement relative to
			// the ball.
			vShadowOffset = trMyShadow.position - transform.position;
			if (!trMyShadow.gameObject.activeSelf)trMyShadow.gameObject.SetActive(true);
		}
	}

	/// <summary>
	/// Only the local star avatar, or a ball with no nav agent, can be dragged. The recorded screen
	/// depth and cursor offset keep the ball from snapping its centre to the cursor.
	/// </summary>
	void OnMouseDown(){
		if (sunavi != null && !sunavi.bIsStar) return;
		//this offset allows to send the object to the mouse cursor position,
		//ie. it's not going to center itself on the mouse cursor position
		if (bowlingUIManager!=null&& bowlingUIManager.bShowGameUI  ){
			screenPoint = bowlingUIManager.CurrentCamera().WorldToScreenPoint(gameObject.transform.position);
			offset = gameObject.transform.position - bowlingUIManager.CurrentCamera().ScreenToWorldPoint(new Vector3(Input.mousePosition.x,Input.mousePosition.y,screenPoint.z));
		}
	}
	
	public Vector3 PlayerPositionToBowl(){
		// The midpoint between the left bumper, moved one ball width against its right axis, and
		// the right bumper. For example, left x -1, width 0.2 and right x 1 give -0.1, and z is
		// taken from the take-ball point.
		Vector3 v = (trMyLeftBumper.position+ (-trMyLeftBumper.right*this.GetComponent<Renderer>().bounds.size.x)+trMyRightBumper.position)/2;
		v.z = trMyTakeBallPosition.position.z;
		return v;
	}
	
	public void MakeKinematic(bool bKinematic){
		if (rigid!=null) rigid.isKinematic = bKinematic;
	}


	public void PositionBallInMachineReadyForPickup(){
		rigid.isKinematic = true;
		// Places the ball on the machine track at the track's x, raised by a third of the ball's
		// height. The z computed here is replaced by the ball's current z on the next line.
		Vector3 v =
			new Vector3(trMyMachineBallTrack.position
				.x,trMyMachineBallTrack.position.y+ this.transform.GetComponent<Collider>().bounds.size.y/3,
					(trMyMachineBallTrack.GetComponent<Collider>().bounds.max.z-2*this.transform.GetComponent<Collider>().bounds.size.z));
		v.z = transform.position.z;
		transform.position = v;
		ballState = BowlingBallState.ReadyForPickup;
	}

	public void PositionBallInMachine(){
		rigid.isKinematic = true;
		Vector3 v =
			new Vector3(trMyMachineBallTrack.position
				.x,trMyMachineBallTrack.position.y+ this.transform.GetComponent<Collider>().bounds.size.y/3,
			           (trMyMachineBallTrack.GetComponent<Collider>().bounds.max.z-2*this.transform.GetComponent<Collider>().bounds.size.z));
		v.z = transform.position.z;
		transform.position = v;
		// Unlike PositionBallInMachineReadyForPickup, this leaves the state unchanged and hands
		// the ball to the lane activator's coroutine.
		StartCoroutine(baa.MachineEatsBall(this.transform));
	}
	
	public SurrealNavAgent sunavi;
	
	public void StepAvatarIfNeeded(){
		Vector3 vBallPositionInLane = transform.position-(trMyLeftBumper.right*GetComponent<Renderer>().bounds.size.x);
		vBallPositionInLane.z = trMyTakeBallPosition.position.z;
		if (goObjectOwner != null){
			// Counts ball widths between the lane point and the owner's x, rounded. A negative
			// count gets one extra step, and the result is clamped to plus or minus 6. With width
			// 0.2, a gap of 0.45 gives 2, and a gap of -0.45 gives -2 and then -3.
			int MovementStepsGOO = Mathf.RoundToInt((vBallPositionInLane.x-goObjectOwner.transform.position.x)/GetComponent<Renderer>().bounds.size.x);
			if (MovementStepsGOO < 0) MovementStepsGOO--;
			MovementStepsGOO = Mathf.Clamp(MovementStepsGOO,-6,6);
			if (sunavi!=null && MovementStepsGOO != 0)sunavi.StepSideways(MovementStepsGOO);

		}
	}
	
	public void OnMouseUp(){
		BeingDragged = false;
		if (sunavi != null && !sunavi.bIsStar) return;
		if (bowlingUIManager!=null){
			// Outside the game UI, releasing the mouse freezes the ball and leaves the play
			// cameras; inside it, the avatar is stepped to match where the ball was dropped.
			if (!bowlingUIManager.bShowGameUI){
				rigid.isKinematic = true;
				bowlingUIManager.SwitchPlayModeCameras(false);
			}else if (sunavi!=null && !BeingDragged && bowlingUIManager.bShowGameUI ) {
				StepAvatarIfNeeded();
			}
		}
	}
	
	//used in base class too!
	private string GetUsableBallName(){
		// Registered in Start as UsableObjectFullName. It gives only the ball's own name, whereas
		// GetPath includes every parent.
		return "/"+transform.name;
	}
	
	void OnMouseDrag(){
		if (sunavi != null && !sunavi.bIsStar) return;
		if (bowlingUIManager!=null&& bowlingUIManager.bShowGameUI ){
			BeingDragged = true;
			//keep track of mouse position
			Vector3 curScreenPoint = new Vector3(Input.mousePosition.x,Input.mousePosition.y,screenPoint.z);
			//convert the screen mouse position to world point and adjust with offset
			Vector3 curPosition = bowlingUIManager.CurrentCamera().ScreenToWorldPoint(curScreenPoint)+offset;
			//final position is current position but the Zvalue is fixed to original ball Z
			float fX = Mathf.Clamp(curPosition.x, vOriginalBallPosition.x-0.625f-offset.x, vOriginalBallPosition.x+0.625f);
			this.transform.position = new Vector3(fX,vOriginalBallPosition.y, vOriginalBallPosition.z);
			// Sleeping the body stops physics from moving the ball between drag events.
			GetComponent<Rigidbody>().Sleep();
			StepAvatarIfNeeded();
		}
	}
	
	public void RotateMyBall(float fRotate){
		fAdjustmentAngle = fRotate;
	}
	
	public void RotateMyBall(Vector3 vNewLookAtPoint){
		// Keeps the look-at point between the bumpers in x and no nearer than the right bumper in
		// z. BeingAimed applies it once and then resets it to zero.
		if (vNewLookAtPoint.x > trMyRightBumper.position.x)vNewLookAtPoint.x = trMyRightBumper.position.x;
		else if (vNewLookAtPoint.x < trMyLeftBumper.position.x)vNewLookAtPoint.x = trMyLeftBumper.position.x;
		vAdjustmentRotationVector = new Vector3(vNewLookAtPoint.x,vNewLookAtPoint.y, Mathf.Max(vNewLookAtPoint.z, trMyRightBumper.position.z));
	}

	/// <summary>
	/// Callback passed to SurrealNavAgent.Goto, which gets the arriving agent as user data. Only
	/// the local hot agent detaches the ball and switches cameras. Setting the "bowl" control state
	/// is what StartAiming waits for.
	/// </summary>
	public void ArrivedAtBowlingLocation(System.Object oUserData){
		SurrealNavAgent client = (SurrealNavAgent)oUserData;
		
		if (client == Hotspot.hotSunavi){
			transform.parent = null;
			bowlingUIManager.SwitchPlayModeCameras(true);
		}
		ballState = BowlingBallState.StartAiming;
		if (client != null)
			client.SetGameControlState("bowl",0);;
	}
	
	public void WalkAvatarToBowlingSpot(){
		// The same standing spot that PlayerPositionToBowl computes. The avatar walks only if it
		// is more than 0.2 away, and it ends facing opposite the pin setter through an extra 180
		// degrees of yaw.
		Vector3 vFBBP_X = (trMyLeftBumper.position-(trMyLeftBumper.right*GetComponent<Renderer>().bounds.size.x) +trMyRightBumper.position)/2;
		vFBBP_X.z = trMyTakeBallPosition.position.z;
		if (Vector3.Distance(vFBBP_X,goObjectOwner.transform.position) > 0.2f){
			if (sunavi == null && goObjectOwner != null){
				sunavi = goObjectOwner.GetComponent<SurrealNavAgent>();
			}
			if (sunavi != null){
				sunavi.Goto(vFBBP_X, trMyPinSetter.rotation.eulerAngles+new Vector3(0,180,0),false, new SurrealNavAgent.ClientArrivalNotification(ArrivedAtBowlingLocation),sunavi);
			}
		}
	}
	
	#region UsableObjectHandler methods
	public override void OnUsableObjectSync(Hashtable hashUsableObjectProps)
	{
	}
	/// <summary>
	/// When the owner is gone, the ball drops its owner and agent and is parked, kinematic, on the
	/// machine track in ReadyForPickup for the next player.
	/// </summary>
	public override void OnOwnerObjectDestroyed()
	{
		goObjectOwner = null;
		sunavi = null;
		PositionBallInMachineReadyForPickup();
	}

	public override void OnObjectPickup(bool bWalkToBowlingSpot)
	{
		if (bWalkToBowlingSpot)WalkAvatarToBowlingSpot();
	}

	#endregion

	/// <summary>
	/// Launch speed for a projectile at the given angle is sqrt(d*g/sin 2a), with d first corrected
	/// by height/tan a. For example, d 10 at 45 degrees with g 9.81 gives about 9.9, along the
	/// elevated direction.
	/// </summary>
	private Vector3 BallisticVelocity(Vector3 vTargetPosition, float fShootingAngle){
		Vector3 dir = vTargetPosition - transform.position;  // get target direction
		float  height = dir.y;  // get height difference
		dir.y = 0;  // retain only the horizontal difference
		float dist = dir.magnitude ; // get horizontal distance
		float a = fShootingAngle * Mathf.Deg2Rad;  // convert angle to radians
		dir.y = dist * Mathf.Tan(a);  // set dir to the elevation angle
		dist += height/Mathf.Tan (a);  // correct for small height differences
		float  velocity = Mathf.Sqrt( Mathf.Abs(dist) *  Physics.gravity.magnitude / Mathf.Sin(2*a) );
		return  velocity * dir.normalized;
	}

	/// <summary>
	/// Builds the full hierarchy path recursively, for example "/Lane/Ball" for a ball under a root
	/// named Lane.
	/// </summary>
	public string GetPath( Transform current  )
	{
		if ( current.parent == null  )
			return "/" + current.name;
		return GetPath( current.parent ) + "/" + current.name;
	}
	
	void Update () {
		if (trMyShadow!=null){
			trMyShadow.position = transform.position+vShadowOffset;
		}
		if (sunavi == null && goObjectOwner != null){
			sunavi = goObjectOwner.GetComponent<SurrealNavAgent>();
		}
		if (sunavi != null){
			// The hand target is half the collider's height above the ball's position, so the
			// owner's hand reaches for that point.
			vIdealPickupPosition = transform.position + Vector3.up * GetComponent<Collider>().bounds.extents.y;
			sunavi.vRightHandMatchTarget = vIdealPickupPosition;
		}
		
	}
	
	void FixedUpdate () {
		ActualVelocity = rigid.velocity;
		if (MyPinSetterAnimator == null && trMyPinSetter !=null )
			MyPinSetterAnimator = trMyPinSetter.gameObject.GetComponent<Animator>();
		if (trMyShadow!=null){
			// While the ball is carried, aimed or thrown, its shadow shows only when the game UI
			// is on. It is hidden while the ball is coming back and shown in every other state.
			if (ballState == BowlingBallState.InHands|| ballState == BowlingBallState.BeingAimed|| ballState == BowlingBallState.StartAiming || ballState == BowlingBallState.BeingThrown){
				if (!bowlingUIManager.bShowGameUI){
					if (trMyShadow.gameObject.activeSelf)trMyShadow.gameObject.SetActive(false);
				}
				else if (!trMyShadow.gameObject.activeSelf)
					trMyShadow.gameObject.SetActive(true);
			}else if (ballState == BowlingBallState.ComingBack){
				if (trMyShadow.gameObject.activeSelf)trMyShadow.gameObject.SetActive(false);
			}else if (!trMyShadow.gameObject.activeSelf)trMyShadow.gameObject.SetActive(true);
		}
		switch(ballState){
		case BowlingBallState.BeingThrown:
			if (trMyDirectionPointer != null && trMyDirectionPointer.gameObject.activeSelf)trMyDirectionPointer.gameObject.SetActive(false);break;
		case BowlingBallState.InHands:
			if (trMyDirectionPointer != null && trMyDirectionPointer.gameObject.activeSelf)trMyDirectionPointer.gameObject.SetActive(false);
			// The carrying agent follows whoever is the lane's current player.
			if (baa.CurrentPlayerSunavi() != null && sunavi != baa.CurrentPlayerSunavi())
				sunavi = baa.CurrentPlayerSunavi();
			if (sunavi != null){
				if (sunavi.IsInGameControlState("putdownball")){
					ballState = BowlingBallState.ReadyForPickup;
					sunavi.MakeBowlingMove(SurrealNavAgent.BowlingMove.bowling_putdownball,this.transform);
				}else if (sunavi.bIsStar && !sunavi.IsInGameControlState("pickupball")){
					if (transform.parent == null){
						ballState = BowlingBallState.ReadyForPickup;
					}
				}else if (!sunavi.bIsStar && !IsObjectInPlayerRightHand(sunavi.gameObject) && !sunavi.IsInGameControlState("pickupball")){
					sunavi.PickupBowlingBall(gameObject);
				}
			}break;
		case BowlingBallState.InMachine:
			// This takes two steps. First, a kinematic ball is placed near the track's far end,
			// facing the track, and made dynamic. On a later step with a current player, it is
			// pushed along +z and becomes ready for pickup.
			if (trMyMachineBallTrack != null){
				if (Hotspot.hotSunavi!=null && baa.CurrentPlayerSunavi()!=null && Hotspot.hotSunavi == baa.CurrentPlayerSunavi() && baa.CurrentPlayerSunavi().bIsStar)
					bowlingUIManager.InitializeUIAccessToLane(baa, true);
				GetComponent<Renderer>().enabled=true;
				if (rigid.isKinematic){
					Vector3 v = new Vector3(trMyMachineBallTrack.position
						.x,trMyMachineBallTrack.position.y+ this.transform.GetComponent<Collider>().bounds.size.y/3,
					                        trMyMachineBallTrack.GetComponent<Collider>().bounds.max.z-this.transform.GetComponent<Collider>().bounds.size.z/3);
					transform.position = v;
					transform.LookAt(trMyMachineBallTrack.position);
					rigid.isKinematic = false;
				}else
				if (baa.CurrentPlayerSunavi()!=null){
					ballState = BowlingBallState.ReadyForPickup;
					rigid.AddForce(0,0,1000,ForceMode.Impulse);
				}
			}break;
		case BowlingBallState.Thrown:
			// The first Thrown step makes the body dynamic and fires an impulse toward
			// LastAimPosition. Later steps wait until the ball is back within 0.1 of its start
			// height, then switch to Rolling with the stored Velocity.
			if (rigid.isKinematic){
				if (sunavi == Hotspot.hotSunavi){
					transform.rotation = OriginalBallRotation;
				}else{
					transform.rotation= LastAimRotation;
				}
				rigid.isKinematic = false;
				Debug.LogWarning("AS WE THROW, LastAim is "+LastAimPosition+" and transform is "+transform.position+" and rotation "
				                 +transform.rotation.eulerAngles + " at "+DateTime.Now);
				rigid.AddForce((LastAimPosition-transform.position).normalized*1000,ForceMode.Impulse);
			}else if (Mathf.Abs(transform.position.y-OriginalBallPosition.y) < 0.1f){
				ballState = BowlingBallState.Rolling;
				if (MyPinSetterAnimator != null)MyPinSetterAnimator.SetBool("ball",true);
				rigid.velocity = Velocity;
			}break;
		case BowlingBallState.ReadyForPickup:
			// Removes vertical velocity so a ball waiting in the machine does not bounce.
			if (!rigid.isKinematic && rigid.velocity.y != 0) rigid.velocity = new Vector3(rigid.velocity.x,0,rigid.velocity.z);
			if (sunavi != baa.CurrentPlayerSunavi())
				sunavi = baa.CurrentPlayerSunavi();
			if (sunavi != null){
				// Pickup happens only once the body sleeps and the agent is in the "pickupball"
				// state.
				if (rigid.IsSleeping() && sunavi.IsInGameControlState("pickupball") && trMyPinSetter != null){
					ballState = BowlingBallState.InHands;
					rigid.constraints = new RigidbodyConstraints();
					rigid.isKinematic = true;	
					
					if (sunavi.IsInGameControlState("pickupball")){
						sunavi.MakeBowlingMove(SurrealNavAgent.BowlingMove.bowling_pickupball,this.transform);
					}else{
						sunavi.MakeBowlingMove(SurrealNavAgent.BowlingMove.bowling_putdownball,this.transform);
					}
				}
			}
			break;
		case BowlingBallState.Rolling:
		rigid.isKinematic = false;
		bPlaying = true;
		if (transform.position.x > trMyRightBumper.position.x){
			bRightGutterBall = true;
		}else if (transform.position.x < trMyLeftBumper.position.x){
			bLeftGutterBall = true;
		}
		if (ActionDisplay != null && !ActionDisplay.gameObject.activeSelf)ActionDisplay.gameObject.SetActive(true);
		if (trMyDirectionPointer != null && trMyDirectionPointer.gameObject.activeSelf)trMyDirectionPointer.gameObject.SetActive(false);
		// DeltaTime is the fraction of SlowdownTime since the roll started. With SlowdownTime 4
		// and 2 s elapsed it is 0.5, so a Velocity.z of 10 gives a speed of 8.75. With Drift 2 and
		// Hook 1 the angle is 0, and with Hook 2 it is -2, because Lerp clamps at 1.
		float DeltaTime = (Time.time-fTimeStart)/SlowdownTime;
		float fAngle = 0;
		if (Hook != 0) fAngle = Mathf.Lerp(Drift,-Drift,DeltaTime*Hook);
		rigid.angularVelocity = new Vector3(0,SpinForce.y,fAngle);
		ActualAngularVelocity = rigid.angularVelocity;
		Vector3 vNewVelocity = new Vector3(0,0,Mathf.Lerp(Velocity.z,0.75f*Velocity.z,DeltaTime));
		// The speed from the lerp is applied along the forward direction recorded on the first
		// Rolling step.
		vNewVelocity = OriginalForward * vNewVelocity.magnitude;
		// On the lane, a tenth of the hook angle is added sideways. In a gutter, a fixed 0.4
		// pushes toward that gutter's side.
		if (!bRightGutterBall && !bLeftGutterBall){
			vNewVelocity.x += fAngle/10;
		}else if (bRightGutterBall){
			vNewVelocity.x = 0.4f;
		}else{
			vNewVelocity.x = -0.4f;
		}
		rigid.velocity = vNewVelocity;
		// This is true once the ball's z passes the far z of the right corridor's collider. From
		// then on a 3 s deadline runs, and the pins are reset when all of them sleep or the
		// deadline passes.
		if ((transform.position.z-trMyMachineBallTrack.position.z) >
									(trMyRightCorridor.GetComponent<Collider>().bounds.max.z-trMyMachineBallTrack.position.z)){
			if (fTimeToCleanupPins == 0){
				fTimeToCleanupPins = Time.time + 3;
			}
			if (Time.time > fTimeToCleanupPins){
				// After the deadline this is cleared, so the block below runs and forces the pin
				// reset even if a pin is still moving.
				PinsNeedToBeSet = false;//this is the case where it doesn't really hit anything
			}
			if (!PinsNeedToBeSet && trMyPinSetter != null){
				PinsNeedToBeSet = true;
				foreach (Transform t in trMyPinSetter.GetComponent<BowlingPinsSetter>().PinGroup){
					if (!t.gameObject.GetComponent<Rigidbody>().IsSleeping()){
						PinsNeedToBeSet = false;
						break;
					}
				}
				if (Time.time > fTimeToCleanupPins){
					fTimeToCleanupPins = 0;
					PinsNeedToBeSet = true;
				}
				if (PinsNeedToBeSet && MyPinSetterAnimator != null){
					//get all pins in the lane and clear them
					Debug.LogWarning("For "+sunavi.name+" setting pinsetter after roll at "+DateTime.Now);
					// The "setpins" trigger and the ComingBack state end the roll.
					ballState = BowlingBallState.ComingBack;
					MyPinSetterAnimator.SetTrigger("setpins");
				}
				
			}
		}
		if (!bInitialValuesSet){
			bInitialValuesSet = true;
			fTimeStart = Time.time;
			OriginalForward = transform.forward;
			if (rigid.angularDrag != AngularDrag)rigid.angularDrag = AngularDrag;
			// The z spin gets the angular velocity left under the Rigidbody's current limit, with
			// the sign of the y spin. For example, a limit of 10 and y -3 give z -7.
			SpinForce.z = Mathf.Sign(SpinForce.y)*(rigid.maxAngularVelocity-Mathf.Abs(SpinForce.y));
			if (rigid.angularVelocity != SpinForce)rigid.angularVelocity = SpinForce;
			if (rigid.maxAngularVelocity != MaxAngularVelocity)rigid.maxAngularVelocity = MaxAngularVelocity;
			if (rigid.solverIterationCount != SolverIterationCount)rigid.solverIterationCount = SolverIterationCount;
			if (rigid.useConeFriction != UseConeFriction)rigid.useConeFriction = UseConeFriction;
			rigid.velocity = Velocity;
			// The second assignment decides the result: the speed of Velocity along the recorded
			// forward.
			rigid.velocity = OriginalForward*Velocity.magnitude;
			SpinVelocity = rigid.velocity.x;
		}
		break;
		case BowlingBallState.StartAiming:
			// Waits for the "bowl" control state that ArrivedAtBowlingLocation sets. It then
			// freezes the ball and clears Drift. Only the local player's ball returns to its start
			// position, and the yaw is reset to zero.
			if (sunavi != null && sunavi.IsInGameControlState("bowl")){
				bInitialValuesSet = false;
				rigid.isKinematic = true;
				Drift = 0f;
				if (sunavi == Hotspot.hotSunavi){
					transform.position = OriginalBallPosition;
				}
				OriginalBallRotation = Quaternion.Euler(OriginalBallRotation.eulerAngles.x,0,OriginalBallRotation.z);
				LastAimRotation = OriginalBallRotation;
				transform.rotation =OriginalBallRotation;
				ballState = BowlingBallState.BeingAimed;
			}
			break;
		case BowlingBallState.BeingAimed:
			// These resets run on every aiming step so that a restarted aim begins with no gutter
			// flag, no cleanup deadline and a frozen body.
			bRightGutterBall = bLeftGutterBall = false;//on (re)start, assume we're still not gettin in the gutter
			fTimeToCleanupPins = 0;
			rigid.isKinematic = true;
			rigid.constraints = new RigidbodyConstraints();
			if (trMyRightBumper!= null && trMyRightBumper.gameObject.GetComponent<Renderer>().enabled && !trMyRightBumper.parent.gameObject.activeSelf)
				trMyRightBumper.parent.gameObject.SetActive(true);
			PinsNeedToBeSet = false;
			
			// A set flag means a roll has just ended, so the ball is put back once. Otherwise the
			// local player's aim position and any pending look-at rotation are taken every step.
			if (bInitialValuesSet){
				bInitialValuesSet = false;
				rigid.isKinematic = true;
				if (sunavi == Hotspot.hotSunavi){
					transform.position = OriginalBallPosition;
					LastAimPosition = transform.position;
				}
				OriginalBallRotation = Quaternion.Euler(OriginalBallRotation.eulerAngles.x,0,OriginalBallRotation.z);
				transform.rotation = OriginalBallRotation;
			}else if (!bInitialValuesSet && sunavi == Hotspot.hotSunavi) {
				LastAimPosition = transform.position;
				if (vAdjustmentRotationVector == Vector3.zero){
					transform.rotation = OriginalBallRotation;
				}else{
					transform.LookAt(vAdjustmentRotationVector);
					OriginalBallRotation = transform.rotation;
					LastAimRotation = OriginalBallRotation;
					vAdjustmentRotationVector = Vector3.zero;
					rigid.Sleep();
				}
				OriginalForward = transform.rotation.eulerAngles.normalized;
			}
			if (sunavi != null){
				if (sunavi.bIsStar)
					bowlingUIManager.bShowGameUI = true;
				if (bowlingUIManager.bShowGameUI && !sunavi.IsInGameControlState("bowl")){
					Debug.LogWarning("is this our case?");
				}
				// Leaving the "bowl" state ends aiming and returns the ball to InHands, and the
				// star's camera steps away. A remote agent's ball goes to InHands at once, because
				// only the local player aims.
				if (!sunavi.IsInGameControlState("bowl")){
					if (sunavi.bIsStar){
						bowlingUIManager.BowlCameraOption = BowlingUIManager.BowlMenuOptions.StepAway;
						bowlingUIManager.SwitchPlayModeCameras(false);
					}
					ballState = BowlingBallState.InHands;
				}else
					if (sunavi != Hotspot.hotSunavi){
						ballState = BowlingBallState.InHands;
					}
			}
			break;
		}
	}
}
