/*
 * Moves an avatar toward clicked or scripted destinations and plays the animations tied to what it
 * reaches. LookForUserInput turns a pointer event into a raycast, sorts the hit collider by layer,
 * and then calls a Goto overload, opens a menu or changes scene. Those calls fill shared state: a
 * destination, up to twenty waypoints, the target layer, queued animation names and an
 * animation-event callback. FixedUpdate uses that state each physics step to steer the
 * LocomotionCharacterMotor, advance waypoints, and on arrival set the facing and cross-fade the
 * queued animations. GetSkeletalPath turns a joint name into a transform path from two parallel
 * tables, so animations can be limited to parts of the skeleton.
 */
using UnityEngine;
using System.Collections.Generic;

public class Movement : MonoBehaviour
{
	/// <summary>
	/// Unity layer numbers, compared with the hit collider's layer in LookForUserInput and Goto to
	/// decide what a click means.
	/// </summary>
	public const int ciLayerUnderwater			= 8;
	public const int ciLayerWall				= 9;
	public const int ciLayerFloor				= 10;
	public const int ciLayerSeat				= 11;
	public const int ciLayerAvatar				= 12;
	public const int ciLayerDoor				= 13;
	public const int ciLayerInteractor			= 16;
	
	public CharacterController character;
	
	public const float fInteractionDistance		= 5f ;
	public const int ciAnimLayerIdle			= 1 ;
	public const int ciAnimLayerMove			= 2 ;
	/// <summary>
	/// Sentinel meaning no floor height is saved; fLastGoodYPositionOverFloor holds it except
	/// between sitting down and the next move.
	/// </summary>
	const float cfDefaultPositionOverFloor		= -999999f ;
	
	// rate per animation frame
	public float cfWalkSpeed					= 2.25f ;
	public float cfWalkAnimSpeed				= 1.2f ;
	/// <summary>
	/// Height saved when the avatar snaps onto a seat; the next move restores it once and then
	/// resets it to the sentinel.
	/// </summary>
	float fLastGoodYPositionOverFloor			= cfDefaultPositionOverFloor ;
	const int ciMaxWayPoints					= 20 ;
	
	LocomotionCharacterMotor	motor ;

	/// <summary>
	/// Layer of the last clicked collider; FixedUpdate checks it on arrival to decide whether to
	/// snap onto a seat.
	/// </summary>
	int iTargetLayer							= -1 ;
	public Vector3 v3Destination ;
	Vector3 v3DestinationFacingDirection ;
	/// <summary>
	/// Fixed buffer of ciMaxWayPoints entries; iWayPoints counts the valid ones and
	/// iCurrentWayPoint is the one being walked to.
	/// </summary>
	Vector3[] av3WayPoints ;
	int iWayPoints ;
	int iCurrentWayPoint ;

	/// <summary>
	/// Animation cross-faded on arrival; strDestAnimation2 is queued after it, and both are cleared
	/// once played.
	/// </summary>
	string strDestAnimation						= string.Empty;
	string strDestAnimation2					= string.Empty;
	/// <summary>
	/// Set when sitting down and moved into strExtractionAnimation on arrival, so the stand-up
	/// plays at the start of the next move before any walking.
	/// </summary>
	string strPendingExtractionAnimation		= string.Empty;
	string strExtractionAnimation				= string.Empty;
	/// <summary>
	/// One AnimationEvent is reused; clipAnimEvent remembers which clip it was added to, so it can
	/// be removed before being re-added or after it fires.
	/// </summary>
	AnimationEvent animEvent ;
	AnimationClip clipAnimEvent ;
	
	System.Action				actionAnimationEventCallback ;
	System.Action<float>		animationStartedCallback ;
	/// <summary>
	/// Time.time at which the extraction animation finishes; FixedUpdate does not steer until then.
	/// </summary>
	float				fPostExtractionAnimationTime ;
	/// <summary>
	/// Real-time deadline for the next head-look check, re-rolled 4 to 20 seconds ahead.
	/// </summary>
	float				fLastHeadPositioning ;
	
	/// <summary>
	/// Width of one seat in bench-local units; the bench's x scale divided by it gives the seat
	/// count.
	/// </summary>
	float				cfSeatWidth				= 0.7218914f ;
	Collider			colliderTarget ;
	
	bool				bHaveDestination ;
	/// <summary>
	/// When true, reaching the last waypoint wraps back to the first instead of ending the trip.
	/// </summary>
	bool				bRepeating ;
	public bool			bIsTheStar ;
	
	/// <summary>
	/// Item lists handed to the animation menu when the click lands on this avatar, on another
	/// avatar, or on the avatar named Phil.
	/// </summary>
	int [] aiMenuSelf			= new int[] { 0,1,2,3,4, 5 } ;
	int [] aiMenuOtherAvatar	= new int[] { 0,1,2,3,4,    -1,   8,-1,12,13,14,15} ;
	int [] aiMenuOtherBartender	= new int[] { 0,1,2,3,4,    -1,  16,17,18,-1,20,21,22} ;

	/// <summary>
	/// Each animation here is limited to the joint at the same index in castrSegmentedJoints by
	/// InitializeStandardAnimations.
	/// </summary>
	static readonly string [] castrSegmentedAnimations = new string[] {		// NEVER CHANGE THIS ORDER ! (append only, and delete only from the end)
		"holding",
		"hello",
		"thumbsup",
		"clapping",
		"yawn",
		"blowkiss",
		"fistbump",
		"pose_chain",
		"pose_relax",
		"pose_sexy",
		"pose_shy",
		"mouthopen",
		"mouthsmile"
	};
	static readonly string [] castrSegmentedJoints = new string[] {			// NEVER CHANGE THIS ORDER! - (append only, delete only from the end) 
		"rightshoulder_joint",
		"back3_joint",
		"back3_joint",
		"back3_joint",
		"back3_joint",
		"back3_joint",
		"back3_joint",
		"back3_joint",
		"back3_joint",
		"back3_joint",
		"back3_joint",
		"face_root_joint",
		"face_root_joint"
	};
	/// <summary>
	/// Indexed by the value the animation menu hands to PlayAnimation(GameObject, int); empty
	/// entries do nothing, and entries from index 12 on also play on this avatar.
	/// </summary>
	string [] castrAminations = new string[] {
		"hello",
		"Laugh",
		"thumbsup",
		"clapping",
		"yawn",
		"",
		"",
		"",
		"blowkiss",
		"",
		"",
		"",
		"fistbump",
		"kiss",
		"highfive",
		"hug",
		"bar_martini1",
		"bar_beer1",
		"bar_whiskey1",
		"",
		"bar_juggle1",
		"bar_juggle2",
		"bar_shakershow1",
		"",
		"",
		"",
		"",
		"",
		"",
		"",
		"",
		""
	};
	/// <summary>
	/// Indexed by the elevator menu value through GotoLevel; index 0 is empty and rejected there.
	/// </summary>
	static readonly string [] astrLevels = new string [] {
		string.Empty,
		"LidoDeck",
		"GreatHall",
		"GreatHall",
		"EliteDeck",
		"PromenadeCorridor"
	};
	
	/// <summary>
	/// Joint names whose positions line up with aiParents; GetSkeletalPath walks from a joint up to
	/// root_joint through them.
	/// </summary>
	static readonly string [] astrJoints = new string [] {
		"root_joint",
		"back1_joint",
		"back2_joint",
		"back3_joint",
		"leftnipple1_joint",
		"leftnipple2_joint",
		"leftshoulder_joint",
		"leftarm_fk_joint",
		"leftelbow_fk_joint",
		"lefthand_fk_joint",
		"leftarm_ik_joint",
		"leftelbow_ik_joint",
		"lefthand_ik_joint",
		"leftarm_joint",
		"leftelbow_joint",
		"lefthand_joint",
		"leftindexfinger1_joint",
		"leftindexfinger2_joint",
		"leftindexfinger3_joint",
		"leftindexfinger4_joint",
		"leftmiddlefinger1_joint",
		"leftmiddlefinger2_joint",
		"leftmiddlefinger3_joint",
		"leftmiddlefinger4_joint",
		"leftringfinger1_joint",
		"leftringfinger2_joint",
		"leftringfinger3_joint",
		"leftringfinger4_joint",
		"leftthumb1_joint",
		"leftthumb2_joint",
		"leftthumb3_joint",
		"leftthumb4_joint",
		"neck_joint",
		"head_joint",
		"face_root_joint",
		"face_lefteye_joint",
		"face_leftlip_joint",
		"face_lowerjaw_joint",
		"face_righteye_joint",
		"face_rightlip_joint",
		"face_top_joint",
		"face_upperjaw_joint",
		"rightnipple1_joint",
		"rightnipple2_joint",
		"rightshoulder_joint",
		"rightarm_fk_joint",
		"rightelbow_fk_joint",
		"righthand_fk_joint",
		"rightarm_ik_joint",
		"rightelbow_ik_joint",
		"righthand_ik_joint",
		"rightarm_joint",
		"rightelbow_joint",
		"righthand_joint",
		"rightindexfinger1_joint",
		"rightindexfinger2_joint",
		"rightindexfinger3_joint",
		"rightindexfinger4_joint",
		"rightmiddlefinger1_joint",
		"rightmiddlefinger2_joint",
		"rightmiddlefinger3_joint",
		"rightmiddlefinger4_joint",
		"rightringfinger1_joint",
		"rightringfinger2_joint",
		"rightringfinger3_joint",
		"rightringfinger4_joint",
		"rightthumb1_joint",
		"rightthumb2_joint",
		"rightthumb3_joint",
		"rightthumb4_joint",
		"pelvis1_joint",
		"lefthip_joint",
		"leftknee_joint",
		"leftankle_joint",
		"lefttoe1_joint",
		"lefttoe1_reverse_joint",
		"lefttoe2_reverse_joint",
		"lefttoe2_joint",
		"pelvis2_joint",
		"righthip_joint",
		"rightknee_joint",
		"rightankle_joint",
		"righttoe1_joint",
		"righttoe1_reverse_joint",
		"righttoe2_reverse_joint",
		"righttoe2_joint",
	};
	
	/// <summary>
	/// One-based parent index for each joint in astrJoints: entry i minus one is the parent's
	/// position, so root_joint's 0 becomes -1 and ends the walk. For example back2_joint at 2 has
	/// 2, giving 1 (back1_joint); that has 1, giving 0 (root_joint); that has 0, giving -1.
	/// </summary>
	static readonly int [] aiParents = new int[] {
		0,    1,    2,    3,    4,    5,    4,    7,    8,    9,    7,   11,   12,
		7,   14,   15,   16,   17,   18,   19,   16,   21,   22,   23,   16,
		25,   26,   27,   16,   29,   30,   31,    4,   33,   34,   35,   35,
		35,   35,   35,   35,   35,    4,   43,    4,   45,   46,   47,   45,
		49,   50,   45,   52,   53,   54,   55,   56,   57,   54,   59,   60,
		61,   54,   63,   64,   65,   54,   67,   68,   69,    1,   71,   72,
		73,   74,   75,   76,   75,   71,   71,   80,   81,   82,   83,   84,
		83,
	};
	
	void OnControllerColliderHit(ControllerColliderHit hit)
	{
	}

	/// <summary>
	/// Builds "ROOT" followed by "/name" for each joint from root_joint down to strJoint, so
	/// back2_joint gives "ROOT/root_joint/back1_joint/back2_joint".
	/// </summary>
	public static string GetSkeletalPath(string strJoint)
	{
		string strPath	= string.Empty ;
		int iParentIndex    = 0 ;
		int iSub			= astrJoints.Length ;

		// Scans from the end, so the last matching name wins; an unknown name leaves the index at
		// 0 and yields the root_joint path.
		while ((iSub = iSub - 1) >= 0)
		{
			if (astrJoints[iSub] == strJoint)
			{
				iParentIndex = iSub ;
				break ;
			}
		}
		
		iSub = astrJoints.Length ;
		// iSub caps the walk at one step per table entry, so the loop always ends; normally the
		// parent index reaching -1 ends it first.
		while (iSub-- > 0 && iParentIndex >= 0 && iParentIndex < astrJoints.Length)
		{
			strPath = "/" + astrJoints[iParentIndex] + strPath ;
			if (iParentIndex < aiParents.Length)
			{
				if (iParentIndex != aiParents[iParentIndex] - 1)
				{
					iParentIndex = aiParents[iParentIndex] - 1 ;
				}
			}
		}
		
		if (strPath.Length > 0)
		{
			strPath	= "ROOT" + strPath ;
		}
		
		return strPath ;
	}
	
	/// <summary>
	/// Limits strAnimation to the subtree under strJoint; nothing happens if that joint is not
	/// found under go.
	/// </summary>
	void CopyMixingState(GameObject go, string strAnimation, string strJoint)
	{
		Transform trans = go.transform.Find(GetSkeletalPath(strJoint));
		
		if (trans != null)
		{
			go.GetComponent<Animation>()[strAnimation].AddMixingTransform(trans);
		}
	}
	
	/// <summary>
	/// Called by the clip event that Goto registers, whose functionName is this method. The action
	/// and its event are cleared before the action runs, so the action can call Goto to register a
	/// fresh callback without it being wiped afterwards.
	/// </summary>
	public void OnAnimationEvent()
	{
		if (actionAnimationEventCallback != null)
		{
			System.Action action = actionAnimationEventCallback;

			// may be NULL after this call step (so save state ordering!)
			actionAnimationEventCallback = null;
			if (clipAnimEvent != null)
			{
				// Taken off the shared clip so it fires only once.
				RemoveAnimationEvent(clipAnimEvent, animEvent);
				clipAnimEvent = null;
			}

			action();
		}
	}
	
	/// <summary>
	/// Copies the clip's events, drops the first one with the same function name and time as
	/// animEventOld, and assigns the array back; with no match the events are unchanged.
	/// </summary>
	static void RemoveAnimationEvent(AnimationClip clip, AnimationEvent animEventOld)
	{
		List<AnimationEvent> listKept = new List<AnimationEvent>(clip.events);
		int iIndex = listKept.FindIndex(e => e.functionName == animEventOld.functionName && e.time == animEventOld.time);
		if (iIndex >= 0)
		{
			listKept.RemoveAt(iIndex);
		}
		clip.events = listKept.ToArray();
	}
	
	/// <summary>
	/// Allocates the waypoint buffer; SetPatrol repeats the check in case it runs first.
	/// </summary>
	void Awake()
	{
		if (av3WayPoints == null)
		{
			av3WayPoints = new Vector3[ciMaxWayPoints];
		}
	}
	
	// Use this for initialization
	void Start ()
	{
		// Only the avatar marked as the star looks up the face camera here; LookForUserInput finds
		// it when needed otherwise.
		if (bIsTheStar)
		{
			camFaces	= GameObject.Find("FaceCam");
		}
		v3DestinationFacingDirection = Vector3.zero;
	}
	
	GameObject goSelectionTarget;
	GameObject camFaces;

	/// <summary>
	/// Reads afXZs as x,z pairs at y 0 and keeps at most ten pairs, because i stops below
	/// ciMaxWayPoints; a trailing odd value is ignored. For example {1,2,3,4,5} gives (1,0,2) and
	/// (3,0,4).
	/// </summary>
	public void SetPatrol(float [] afXZs)
	{
		if (av3WayPoints == null)
		{
			av3WayPoints = new Vector3[ciMaxWayPoints];
		}
		iWayPoints				= 0 ;
		for (int i = 0 ; i < afXZs.Length - 1 && i < ciMaxWayPoints ; i += 2)
		{
			av3WayPoints[iWayPoints++]	= new Vector3(afXZs[i], 0, afXZs[i + 1]) ;
		}

		// The patrol starts again at the first stored waypoint.
		iCurrentWayPoint		= 0 ;
		v3Destination			= av3WayPoints[iCurrentWayPoint] ;
		bHaveDestination		= true ;
		bRepeating				= true ;
	}

	/// <summary>
	/// Walks straight to v3Dest, dropping any queued waypoints and any patrol.
	/// </summary>
	public void Goto(Vector3 v3Dest)
	{
		iWayPoints				= 0 ;
		iCurrentWayPoint		= 0 ;
		v3Destination			= v3Dest ;
		bHaveDestination		= true ;
		bRepeating				= false ;
	}
	
	/// <summary>
	/// With no active destination, the call becomes the direct destination and keeps its height;
	/// later calls append with y set to 0 and are dropped once twenty are stored. The facing from
	/// the latest call is the one applied on arrival.
	/// </summary>
	public void AddWayPoint(Vector3 v3Dest,Vector3 v3Facing)
	{
		if (!bHaveDestination)
		{
			iWayPoints				= 0 ;
			iCurrentWayPoint		= 0 ;
			v3Destination			= v3Dest ;
			bHaveDestination		= true ;
			bRepeating				= false ;
			v3DestinationFacingDirection	= v3Facing ;
			return ;
		}
		if (iWayPoints >= ciMaxWayPoints)
		{
			return ;
		}

		v3Dest.y				= 0 ;
		av3WayPoints[iWayPoints++]	= v3Dest ;	
		v3DestinationFacingDirection	= v3Facing ;
	}

	/// <summary>
	/// Walks to v3Dest and, if strAnimation names a state on go, plays it on arrival. With a frame
	/// and an action, the action runs through OnAnimationEvent when the clip reaches that frame;
	/// onAnimationStarted gets the clip length when the animation starts. A missing state is logged
	/// and the walk still goes ahead without it.
	/// </summary>
	public void Goto(GameObject go, Vector3 v3Dest,Vector3 v3Facing, string strAnimation, int iFrame, System.Action action, System.Action<float> onAnimationStarted)
	{
		Goto(v3Dest) ;
		v3DestinationFacingDirection	= v3Facing ;
		if (strAnimation != null && strAnimation != string.Empty)
		{
			AnimationState anim = go.GetComponent<Animation>()[strAnimation];
			if (anim == null)
			{
				Debug.Log("animation ["+strAnimation+"] is missing on avatar ["+go.name+"]") ;
				return ;
			}
			strDestAnimation = strAnimation;
			// register animation event
			if (iFrame >= 0 && action != null)
			{
				if (animEvent == null)
				{
					animEvent = new AnimationEvent();
				}
				else if (clipAnimEvent != null)
				{
					RemoveAnimationEvent(clipAnimEvent, animEvent);
				}
				animEvent.functionName = "OnAnimationEvent";
				animEvent.messageOptions = SendMessageOptions.RequireReceiver;
				// Frame converted to seconds: frame 30 on a 30 fps clip gives 1.0.
				animEvent.time = iFrame / anim.clip.frameRate;
				// AddEvent attaches the event to the shared clip, so every object using that clip
				// gets the event until it is removed.
				anim.clip.AddEvent(animEvent);
				clipAnimEvent = anim.clip;
				
				actionAnimationEventCallback = action;
			}
			animationStartedCallback	= onAnimationStarted;
		}
	}
	
	/// <summary>
	/// Handles seat targets: picks the sit-down, sit-idle and stand-up animations and queues
	/// waypoints toward the seat. Seat geometry is read from colliderTarget, which LookForUserInput
	/// sets to the clicked collider before calling this. For other layers only the idle animation
	/// is set.
	/// </summary>
	public void Goto(Collider colDest, Vector3 v3Point)
	{
		iWayPoints = 0 ;
		iCurrentWayPoint = 0 ;
		strDestAnimation	= "idle_basic";
		bHaveDestination	= true ;
		iTargetLayer		= colDest.gameObject.layer ;

		if (iTargetLayer == ciLayerSeat)
		{
			Transform trans	= colliderTarget.transform.parent.FindChild("table") ;
			strDestAnimation			= "sitdown";
			strDestAnimation2			= "sit_idle";
			strPendingExtractionAnimation	= "standup";
			
			// Colliders scaled 0.35 or less in y use the low-seat animations.
			if (colDest.transform.localScale.y <= 0.35f)
			{	// a low bench
				strDestAnimation			= "sitdown_low";
				strDestAnimation2			= "sit_idle_low";
			}

			if (trans != null)
			{
				Debug.Log("Found table"+trans.forward + "  " + trans.position + "   children in set:" + trans.parent.childCount) ;
				// More than three children in the table's parent counts as un-enclosed, and only
				// then is a detour considered.
				if (trans.parent.childCount > 3)
				{// un-enclosed table
					float fDist	= Vector3.Distance(trans.position, this.transform.position) ;
					// If the avatar is farther from the table than its parent renderer's
					// half-width on x, it first goes to a point 2 units in front of the table.
					if (fDist > trans.parent.GetComponent<Renderer>().bounds.extents.x)
					{// we are starting off to the side of the longest axis
					// so insert a step to a spot in front of the object before walking to it.
						av3WayPoints[iWayPoints++]	= trans.position + trans.forward * 2 ;
					}
				}
				// Table centre, then a spot half a unit in front of the seat, which is the final
				// waypoint.
				av3WayPoints[iWayPoints++]	= trans.position ;
				av3WayPoints[iWayPoints++]	= colliderTarget.transform.position + colliderTarget.transform.forward * 0.5f ;
				
				// switching from new, fixed system to the old one. only being used for the end seats on the lido deck tables.
			}
			else if ((trans = colliderTarget.transform.parent.FindChild("ztable"))!= null)
			{
				Debug.Log("Found table"+trans.forward + "  " + trans.position + "   children in set:" + trans.parent.childCount) ;
				if (trans.parent.childCount > 3)
				{// un-enclosed table
					float fDist	= Vector3.Distance(trans.position, this.transform.position) ;
					if (fDist > trans.parent.GetComponent<Renderer>().bounds.extents.x)
					{// we are starting off to the side of the longest axis
					 // so insert a step to a spot in front of the object before walking to it.
						av3WayPoints[iWayPoints++]	= trans.position + trans.forward * 0.5f ;
					}
				}
				av3WayPoints[iWayPoints++]	= trans.position ;
				av3WayPoints[iWayPoints++]	= colliderTarget.transform.position + colliderTarget.transform.forward * 0.5f ;
			}
			else
			{
				// Bench without a table: the seat count is bench width over cfSeatWidth rounded
				// down, and the click's local x picks the seat. Example: width 2.2 gives 3 seats;
				// a click at local x -0.4 gives floor(3*0.1)=0, and the position
				// (0-1.5)*0.7219+0.361 is about -0.722, so the target is one seat width left of
				// centre and 0.6 in front.
				float fBenchWidth				= colliderTarget.transform.localScale.x ;
				Debug.Log("Bench Width: " + fBenchWidth) ;
				float fSeatsAvailable			= Mathf.Floor(fBenchWidth / cfSeatWidth) ;
				Debug.Log("Seats available here: " + fSeatsAvailable) ;
				v3Destination					= colliderTarget.bounds.center ;
				if (fSeatsAvailable > 1)
				{
					Vector3 v3t						= colliderTarget.transform.InverseTransformPoint(v3Point) ;
					Debug.Log("v3t.x: " + v3t.x) ;
					float fClickDistance			= v3t.x ;
					Debug.Log("Center: " + colliderTarget.bounds.center) ;
					Debug.Log("Offset: " + ((fSeatsAvailable * cfSeatWidth) - fClickDistance)) ;
					float fSeatsHere	= Mathf.Floor(fSeatsAvailable * (fClickDistance + 0.5f));
					Debug.Log("Sitting in position: "+ fSeatsHere) ;
					float fSeatPosition				= ((fSeatsHere - fSeatsAvailable / 2) * cfSeatWidth) + (cfSeatWidth / 2) ;
					v3Destination					+= colliderTarget.transform.right * fSeatPosition + colliderTarget.transform.forward * 0.6f ;
					Debug.Log("Sitting at: " + fSeatPosition + " at coords: " + v3Destination) ;
					
					GameObject go = new GameObject("Sphere") ;
					go.transform.localScale			= Vector3.one * 0.1f ;
					go.transform.position			= v3Destination ;
					
					av3WayPoints[iWayPoints++]	= v3Destination ;
				}
				else
				{
					// Single-seat bench: stand 0.6 units in front of its pivot.
					av3WayPoints[iWayPoints++]	= colliderTarget.transform.position + colliderTarget.transform.forward * 0.6f ;
				}
			}
			
			v3Destination		= av3WayPoints[0] ; // dump into the first waypoint from the top...
		}
	}

	/// <summary>
	/// Splits at the first underscore after position 0, so "GreatHall_Stairs" loads GreatHall and
	/// stores "Stairs" under NextSpawnPointName in PlayerPrefs. If that scene is already loaded,
	/// only the menu is hidden.
	/// </summary>
	void GotoNewScene(string strScene)
	{
		bHaveDestination = false ;	// cancel navigation
		string strSpawnPoint = string.Empty ;
		int iU = strScene.IndexOf('_') ;
		if (iU > 0)
		{
			strSpawnPoint	= strScene.Substring(iU+1) ;
			strScene		= strScene.Substring(0,iU) ;
			PlayerPrefs.SetString("NextSpawnPointName", strSpawnPoint) ;
		}

		Debug.Log("Level: " + strScene) ;

		Debug.Log("Loading " + strScene + " at " + strSpawnPoint + "...") ;
		if (Application.loadedLevelName == strScene)
		{// already in this level, just clear the menu
			Surreal.menu.HideMenu() ;
		}
		else
		{// bring up the loading panel, close the menu, and really load the level
			Surreal.LoadingSurrealLevel(strScene, true, null);
			StartCoroutine(AssetBundleLoader.LoadLevel(strScene, 0.0f, (SurrealNavAgent.ClientArrivalNotification)null)) ;
		}
	}
	/// <summary>
	/// Elevator menu callback: indices 2 and 3 both lead to GreatHall, and out-of-range values do
	/// nothing.
	/// </summary>
	void GotoLevel(GameObject go, int iAtlasIndex)
	{
		if (iAtlasIndex > 0 && iAtlasIndex < astrLevels.Length)
		{
			GotoNewScene(astrLevels[iAtlasIndex]) ;
		}
	}
	
	/// <summary>
	/// Limits each segmented animation to the subtree of its joint, so it moves only that part of
	/// the body. Consecutive entries that share a joint reuse one Find, and if the tables differ in
	/// length only the shorter count is used.
	/// </summary>
	public void InitializeStandardAnimations(GameObject go)
	{
		string strJoint		= string.Empty ;
		Transform transJoint	= null ;
		
		int iIndex			= castrSegmentedAnimations.Length ;
		if (castrSegmentedJoints.Length != iIndex)
		{
			Debug.Log("HEY - the animations and joints are mismatched!") ;
			if (castrSegmentedJoints.Length < iIndex)
			{
				iIndex = castrSegmentedJoints.Length ;
			}
		}
		for (int iSegment = 0 ; iSegment < iIndex ; iSegment++)
		{
			if (castrSegmentedJoints[iSegment] != strJoint)
			{
				strJoint			= castrSegmentedJoints[iSegment] ;
				transJoint			= go.transform.Find(GetSkeletalPath(strJoint)) ;
			}

			if (transJoint != null)
			{
				go.GetComponent<Animation>()[castrSegmentedAnimations[iSegment]].AddMixingTransform(transJoint) ;
			}
		}
	}
	
	/// <summary>
	/// Plays strAnimation once on layer 7 with a cross-fade; an empty name or a state that go lacks
	/// is ignored.
	/// </summary>
	static void PlayAnimation(GameObject go, string strAnimation)
	{
		if (strAnimation != string.Empty)
		{
			AnimationState state = go.GetComponent<Animation>()[strAnimation];
			
			if (state)
			{
				state.layer		= 7 ;
				state.wrapMode	= WrapMode.Once;
				go.GetComponent<Animation>().CrossFade(strAnimation);
			}
		}
	}
	
	/// <summary>
	/// Animation menu callback: plays the chosen entry on the clicked avatar and, for indices of 12
	/// (ciLayerAvatar) and up, on this avatar too. The kiss entry uses a left and right pair of
	/// sit_kiss clips instead of its own name.
	/// </summary>
	void PlayAnimation(GameObject goMenuFocus, int iAtlasIndex)
	{
		if (iAtlasIndex >= 0 && iAtlasIndex < castrAminations.Length)
		{
			string strAnim	= castrAminations[iAtlasIndex] ;
			if (strAnim != string.Empty)
			{
				if (strAnim == "kiss")
				{
					PlayAnimation(goMenuFocus, "sit_kiss_french_left_x2") ;
					if (iAtlasIndex >= ciLayerAvatar)
					{
						PlayAnimation(this.gameObject, "sit_kiss_french_right_x2") ;
					}
				}
				else
				{
					PlayAnimation(goMenuFocus, strAnim) ;
					if (iAtlasIndex >= ciLayerAvatar)
					{
						PlayAnimation(this.gameObject, strAnim) ;
					}
				}
			}
		}
	}
	
	/// <summary>
	/// Handles one new pointer event and then always clears its new-event flag. A drag starting
	/// more than a twentieth of the screen vertically is ignored; a horizontal one turns the camera
	/// so that a full screen width is 360 degrees. Only event type 3 casts a ray.
	/// </summary>
	public void LookForUserInput(PointingInput opi, StalkingCamera scam)
	{
		if (opi.NewEvent)
		{
			Debug.Log(opi.fDXStart + "," + opi.fDYStart) ;
			if (Mathf.Abs(opi.fDYStart) > Screen.height / ciMaxWayPoints)
			{
				// ignore - he started the drag off in the wrong place
			}
			else if (Mathf.Abs(opi.fDXStart) > Screen.width / ciMaxWayPoints)
			{
				scam.AddToUserAngle(opi.fDX * 360 / Screen.width) ;
			}
			else
			
			if (opi.iEventType == 3)
			{
				Ray ray = scam.GetComponent<Camera>().ScreenPointToRay(Input.mousePosition);
				
				RaycastHit hit ;
				// Mask -8 has every bit set except the lowest three, so layers 0, 1 and 2 are
				// never hit.
				if(Physics.Raycast(ray,out hit, Mathf.Infinity , -8) )
				{
					GameObject go	= null ;
					strDestAnimation			= string.Empty ;
					strDestAnimation2			= string.Empty ;
					// Each hit resets the queued animations and waypoints and assumes a
					// destination; avatar clicks then cancel it.
					colliderTarget				= hit.collider; // options become available
					iWayPoints					= 0 ;
					iCurrentWayPoint			= 0 ;
					bHaveDestination			= true ;
					iTargetLayer				= hit.collider.gameObject.layer ;
					Debug.Log("Clicked on a layer " + iTargetLayer + " named " + hit.collider.gameObject.name);
					if (iTargetLayer == ciLayerAvatar)
					{
						go						= hit.transform.gameObject ;
						bHaveDestination		= false ; // dont go to Phil, just display options
					}
					else if (iTargetLayer == ciLayerInteractor) // activate an InteractiveObject
					{	// move near it, then click it.
						// Walk to one unit off the surface and face into it; within
						// fInteractionDistance the object is also clicked right away.
						Goto(colliderTarget.transform.position + hit.normal) ;
						v3DestinationFacingDirection	= - hit.normal ;
						if (hit.distance < fInteractionDistance)
						{
							Interactor interactor	= colliderTarget.GetComponent("Interactor") as Interactor ;
							if (interactor != null)
							{
								interactor.OnClick(null) ;
							}
							else
							{
								// Objects without an Interactor get the OnSurrealClick message,
								// which may have no receiver.
								colliderTarget.gameObject.SendMessage("OnSurrealClick", colliderTarget.gameObject, SendMessageOptions.DontRequireReceiver) ;
							}
						}
					}
					else if (iTargetLayer == ciLayerSeat)
					{
						Goto(colliderTarget,hit.point) ;
					}
					else if (iTargetLayer == ciLayerWall)
					{
						Goto(hit.point + hit.normal) ;
					}
					else if (iTargetLayer == ciLayerFloor || iTargetLayer == ciLayerUnderwater)
					{	// 'floor'
						Goto(hit.point) ;
					}
					else if (iTargetLayer == ciLayerDoor)
					{	// scene/level changer - 'door' - or generic door transporter
						// if hit.distance > cfDoorClickRadius, go there, don't go to the new scene
						// else, go to the new scene - chosen by object name.
						Debug.Log("At a door, distance: " + hit.distance) ;
						// Doors farther than 7 units are walked to. Closer ones act on the name
						// after the "Door_" prefix: Elevator opens the level menu, Teleport_
						// followed by a name moves the avatar and the main camera to
						// TeleportManager/ followed by that name, and anything else is a scene
						// name.
						if (hit.distance > 7)
						{
							Goto(hit.point + hit.normal) ;
						}
						else
						{
							string name = hit.collider.gameObject.name ;
							if (name.StartsWith("Door_", System.StringComparison.OrdinalIgnoreCase))
							{
								string strScene		= name.Substring(5) ;	// skip the "door_" prefix
							
								if (strScene.StartsWith("Elevator", System.StringComparison.OrdinalIgnoreCase))
								{
									// Item list shown by the elevator menu, whose callback is
									// GotoLevel.
									int [] ai = new int[] { 1,5,2,3,4} ;
									Surreal.menu.OpenMenu(hit.transform.gameObject, null, "UI/Menu/ElevatorAtlas", ai, GotoLevel, string.Empty) ;
								}
								else if (strScene.StartsWith("Teleport_",System.StringComparison.OrdinalIgnoreCase))
								{
									string strTeleportName	= strScene.Substring(9) ;
									GameObject go2			= GameObject.Find("TeleportManager/"+strTeleportName) ;
									if (go2 != null)
									{
										// Uses the marker's local position and rotation; the event
										// is cancelled and the walk dropped so the avatar stays
										// where it was placed.
										this.gameObject.transform.position	= go2.transform.localPosition ;
										this.gameObject.transform.rotation	= go2.transform.localRotation ;
										Camera.main.transform.position		= go2.transform.localPosition ;
										Camera.main.transform.rotation		= go2.transform.localRotation ;
										opi.CancelEvent() ;
										bHaveDestination			= false ;
										GetComponent<Animation>().Play("idle_basic") ;
									}
								}
								else
								{
									GotoNewScene(strScene) ;
								}
							}
						}
					}
					
					// Any move starts easing the user's camera angle back.
					if (bHaveDestination)
					{
						scam.DecayUserAngle() ;
					}
					
					// go is set only for avatar clicks, so the menu opens when a different avatar
					// is picked and hides when a non-avatar click follows an avatar; clicking the
					// same target again changes nothing.
					if (go != goSelectionTarget)
					{
						goSelectionTarget = go ;
						if (iTargetLayer == ciLayerAvatar)
						{// paste up menu items 
							if (camFaces == null)
							{
								camFaces	= GameObject.Find("FaceCam");
							}
							FaceCamMgr fcm	= camFaces.GetComponent("FaceCamMgr") as FaceCamMgr ;
							Texture2D	texture		= fcm.Headshot(hit.transform.gameObject) ;
							int [] aiMenu ;
							// The menu depends on who was clicked: this avatar, the one named
							// Phil, or any other.
							if (hit.transform.gameObject == gameObject)
							{
								aiMenu	= aiMenuSelf ;
							}
							else if (hit.transform.gameObject.name == "Phil")
							{
								aiMenu			= aiMenuOtherBartender ;
							}
							else
							{
								aiMenu	= aiMenuOtherAvatar ;
							}
							Surreal.menu.OpenMenu(hit.transform.gameObject, texture, "UI/Menu/AnimationsAtlas",aiMenu, PlayAnimation, string.Empty) ;
						}
						else
						{
							Surreal.menu.HideMenu() ;
						}
					}
				}
			}
			opi.ResetNewEventFlag();
		}
	}
	
	/// <summary>
	/// Each physics step, occasionally checks for a HeadLookController. While a destination is
	/// active, it plays any pending stand-up animation, then steers the motor toward v3Destination,
	/// advancing waypoints and finishing the trip on arrival.
	/// </summary>
	void FixedUpdate ()
	{
		if (fLastHeadPositioning < Time.realtimeSinceStartup)
		{
			fLastHeadPositioning = Time.realtimeSinceStartup + Random.Range(4f,20f);
			
			HeadLookController headlook	= GetComponent<HeadLookController>();
			if (headlook == null)
			{
				Debug.LogWarning("didnt get head look controller");
			}
		}
		
		if (bHaveDestination)
		{
			if (motor == null)
			{
				motor		= GetComponent<LocomotionCharacterMotor>() ;
			}
			// The stand-up animation starts first, and steering waits for its length.
			if (strExtractionAnimation != string.Empty)
			{
				fPostExtractionAnimationTime	= Time.time + GetComponent<Animation>()[strExtractionAnimation].length ;
				GetComponent<Animation>().Play(strExtractionAnimation) ;
				strExtractionAnimation			= string.Empty ;
			}
			else if (fPostExtractionAnimationTime < Time.time)
			{
				Vector3 v3Difference		= v3Destination - this.transform.position ;
				v3Difference.y				= 0 ;
				float fDistance				= v3Difference.magnitude ;
				// The arrival radius equals Surreal.fSceneScale and is measured on the horizontal
				// plane only.
				float fWaypointDistance		= Surreal.fSceneScale ;
				if (fDistance < fWaypointDistance)
				{
					// Go to the next waypoint if there is one; patrols wrap to the first;
					// otherwise the trip ends.
					if (++iCurrentWayPoint < iWayPoints)
					{
						v3Destination	= av3WayPoints[iCurrentWayPoint] ;
					}
					else if (bRepeating)
					{
						iCurrentWayPoint	= 0 ;
					}
					else
					{
						Debug.Log("fDistance: " + fDistance) ;
						bHaveDestination		= false ;
						motor.desiredMovementDirection = Vector3.zero ;
						// On a seat, face the seat's forward, remember the current height for the
						// next move and snap onto the seat spot.
						if (iTargetLayer == ciLayerSeat)
						{
							motor.desiredFacingDirection	= colliderTarget.transform.forward ;
							fLastGoodYPositionOverFloor		= this.transform.position.y ;
							this.transform.position			= v3Destination ;
						}
						else
						{
							if (v3DestinationFacingDirection != Vector3.zero)
							{
								motor.desiredFacingDirection	= v3DestinationFacingDirection ;
								v3DestinationFacingDirection	= Vector3.zero ;
							}
						}
						if (strDestAnimation != string.Empty)
						{
							// The started callback is cleared before it is called, so it fires
							// once, and it receives the clip length in seconds.
							if (animationStartedCallback != null)
							{
								AnimationState animState		= GetComponent<Animation>()[strDestAnimation] ;
								System.Action<float> onStarted	= animationStartedCallback ;
								animationStartedCallback		= null ;
								onStarted(animState.clip.length);
							}
							GetComponent<Animation>().CrossFade(strDestAnimation) ;
							if (strDestAnimation2 != string.Empty)
							{
								GetComponent<Animation>().CrossFadeQueued(strDestAnimation2) ;
							}
							strDestAnimation	= string.Empty ;
							strDestAnimation2	= string.Empty ;
							// A pending stand-up becomes the extraction animation, played when the
							// next move begins.
							strExtractionAnimation		= strPendingExtractionAnimation ;
							strPendingExtractionAnimation = string.Empty ;
						}
					}
				}
				else if (motor != null)
				{
					float fStepsPerSecond =	 15f ;
					// Example: with scene scale 1, a target 60 units away gives 28 steps per
					// second and a max forward speed of 28.
					if (fDistance / Surreal.fSceneScale > 50)
					{// far away - go faster
						fStepsPerSecond		= 28f;
					}
					motor.maxForwardSpeed		= fStepsPerSecond * Surreal.fSceneScale ;
				}
				
				// Restores the pre-sit height once, then steers, with the world-space offset
				// rotated into the avatar's local space for the motor.
				if (bHaveDestination && motor != null)
				{
					if (fLastGoodYPositionOverFloor != cfDefaultPositionOverFloor)
					{
						this.transform.position			= new Vector3(this.transform.position.x, fLastGoodYPositionOverFloor, this.transform.position.z) ;
						fLastGoodYPositionOverFloor		= cfDefaultPositionOverFloor ;
					}
					motor.gravity				= 10 ;
					motor.desiredFacingDirection            = Vector3.zero ;
					motor.desiredMovementDirection = Quaternion.Inverse(this.transform.rotation) * (v3Destination - this.transform.position) ;// forward is Z
				}
			}
		}
	}
}
