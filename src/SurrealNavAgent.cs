using UnityEngine;
using System.Collections;
using System.Collections.Generic;

using RootMotion;
using RootMotion.FinalIK;

using ExitGames.Client.Photon;
using PelriRa;

using Hashtable = ExitGames.Client.Photon.Hashtable;


public partial class SurrealNavAgent : MonoBehaviour {

    public const float DOUBLETAP_TIME = 0.3f; // 350ms is a good average.

    // UMA Animation Layers
	public const int HandNotBusy = 1 << 3;
    /// <summary>
    /// These are single-bit masks, 8 and 2, so they can be combined with bitwise OR.
    /// </summary>
    public const int BothHandsNotBusy = 1 << 1;

    public const int BaseLayer = 0;
    public const int DanceLayer = 1;
    public const int RightHandHoldDrinkLayer = 2;
    public const int LeftHandHoldDrinkLayer = 3;
    public const int UpperBodyExpressionLayer  = 4;
    public const int GameControlLayer = 5;
    public const int TalkingHeadLayer  = 6;

    public const float cfTotalDuration = 1.0f;

    private const float cfAuraHeightMultiplier = 1.5f;
    /// <summary>
    /// The interest range starts at the underwater layer, 8, and ends at the table layer, 24.
    /// Layers 25 to 29 fall outside it.
    /// </summary>
    public const int MIN_INTEREST_LAYER = 8;
    public const int ciLayerUnderwater = 8;
    public const int ciLayerWall = 9;
    public const int ciLayerFloor = 10;
    public const int ciLayerSeat = 11;
    public const int ciLayerAvatar = 12;
    public const int ciLayerDoor = 13;
    public const int ciLayerSceneProps = 14;
    public const int ciLayerCorridorDoors = 15;
    public const int ciLayerInteractor = 16;
    public const int ciLayerHighScoresRender = 17;
    public const int ciLayerPoolWater = 18;
    public const int ciLayerChaiseLounge = 19;
    public const int ciLayerPoolSidewalls = 20;
    public const int ciLayerBarStool = 21;
    public const int ciLayerDanceFloor = 22;
    public const int ciLayerUsableObject = 23;
 	public const int ciLayerTable = 24;
	public const int ciLayerBilliardLights = 25;
    public const int ciLayerCameraMaskPins = 26;
    public const int ciLayerCameraMaskWall = 27;
    public const int ciLayerHighlightObjects = 28;
    public const int ciLayerCameraColliders = 29;
    public const int MAX_INTEREST_LAYER = 24;
    public const float fInteractionDistance = 5.0f; // meters


	
    private string sDialOutPhone = string.Empty;  // filled out when dialing out.
    public const string STANDARD_BUTTON_COLOR = "#736c40";
    // Special Commands
    public const int MIN_SPECIAL_COMMAND = 0;
    public const int PICTURE_SPECIAL_COMMAND = 0;
    public const int EXIT_GAME_SPECIAL_COMMAND = 1;
    public const int TELEPORT_TO_ROOM_SPECIAL_COMMAND = 2;
    public const int BANK_SPECIAL_COMMAND = 3;
    public const int TELEPORT_TO_CLOSET_SPECIAL_COMMAND = 4;
    public const int BACKGROUND_AUDIO_ON_SPECIAL_COMMAND = 5;
    public const int BACKGROUND_AUDIO_OFF_SPECIAL_COMMAND = 6;
    public const int DROPITEM_SPECIAL_COMMAND = 7;
    public const int FLIPCONTROLS_SPECIAL_COMMAND = 8;
    public const int FLIPBACKCONTROLS_SPECIAL_COMMAND = 9;
    public const int INVITEFRIENDS_SPECIAL_COMMAND = 10;
    public const int MAX_SPECIAL_COMMAND = 15;

	// Expressions
    public const int MIN_IDLE_EXPRESSIONS = 15;
    public const int MAX_IDLE_EXPRESSIONS = 31;
    public const int MIN_TWOPERSON_EXPRESSIONS = 31;
    public const int MAX_TWOPERSON_EXPRESSIONS = 47;
    public const int MIN_PERMAMENT_FACIAL_EXPRESSIONS = 48;
    public const int MAX_PERMAMENT_FACIAL_EXPRESSIONS = 63;

    // Bartender commands
    public const int MIN_BARTENDER_COMMAND = 63;
    public const int MAX_BARTENDER_COMMAND = 79;
    public const int MIN_DANCE_MOVE = 80;
    public const int MAX_DANCE_MOVE = 95;
    public const int MIN_BILLIARDS_BADEXPRESSIONS = 96;
    public const int MAX_BILLIARDS_BADEXPRESSIONS = 97;
    public const int MIN_BILLIARDS_GOODEXPRESSIONS = 100;
    public const int MAX_BILLIARDS_GOODEXPRESSIONS = 101;

    public const int ciAnimLayerIdle = 1;
    public const int ciAnimLayerMove = 2;


    
    /// <summary>
    /// Transform pointing to a UI echo on an floating HUD above the head of the HMD-wielder. This allows them to see the talking animation through the
    /// HMD, and get a chat history if you want.
    /// </summary>
    public Transform ourEcho;
    /// <summary>
    /// Transform pointing to the keyboard shown to the HMD-wielder.
    /// </summary>
    public Transform ourKeyboard;
    /// <summary>
    /// The RPG-style stalking camera that follows the avatar.
    /// </summary>
    public PhatRobit.SimpleRpgCamera ourStalkingCam;

    /// <summary>
    /// An array of the cameras available to the player under the "base" avatar.
    /// </summary>
    private Camera[] mycams;

    /// <summary>
    /// Provide immersive 3d menu control instead of the 2d menu that does not work inside the 3d environment.
    /// </summary>
    public Menu menu = null;

    public GameObject OurCapsuleCollider;
    private CapsuleCollider capsie = null;
    public bool bNeedToBeCheckingAviRoot = false;
    private bool bMasterColliderDataUpdated = false;
    private bool bLookingForPhone;
    public bool myPhoneRinging;
    private float fLastBallLaunched;

    private float fTransformOculusCamAdjustmentTime;
    // Try to force that the head of the avatar and the oculus cam are positionally close enough. Track this by a stopwatch so
    // we can be sure it doesn't run too long.
    private float fOculusTransformCamAdjustmentTime;
    
    private float fLastWASDKeyHit;

    /// <summary>
    /// How many times we recursively tried to get agent position to navmesh.
    /// </summary>
    private int iStalkingAdjustmentRequest;
    public DestinationTarget destTarget;  // object on surreal_flats and surreal_venue that tells avatar where to walk to when travel is not possible.
    private float fHeadHeight;

    /// <summary>
    /// Fixes "offmesh" position stucks
    /// </summary>
    private int iCatchNavMeshStuck;

    public Texture2D CurrentGameIcon;
    public System.Action CurrentGameExitHandler;

    public bool TrackerAcquired;

    /// <summary>
    /// It is useful to have a collider on the avatar for trigger detection. Most avatars use a box collider.
    /// </summary>
    public SphereCollider NoticePeopleCollider;

    private bool bResetNavigation = false;
    public bool bInitialPositionIsSatisfied = false;
    public bool bInitialPositionIsSitting = true;

    // Public so ChangePose can set it false
    public bool bInExecuteStepAfterStep = false;

    /// <summary>
    /// An (avatar) variable indicating if they are sitting or not. Public because it is accessed by various config scripts.
    /// </summary>
    public bool bSitting = false;

    /// <summary>
    /// An (avatar) variable indicating the sitting hierarchy, enabling a more generic algorithm.
    /// </summary>
    public int iActuallySitting = 0; // -1 = dipping toe into the water, 0=standing, 1=sitting, 2=bending into the curb, 3=lying down, -1=standing up, -2=leaning back out to chaise, -3=sit back up from lying down.

    /// <summary>
    /// Indicates if the avatar has come to a resting place and not moving, an idle state where no other action is taking place and 
    /// the various idle timers are counting down.
    /// </summary>
    private bool bIdle = false;

    /// <summary>
    /// Tap the TouchPad a second time to elevate the current expression.
    /// </summary>
    private float fLastTouchTapTime = 0.0f;
    /// <summary>
    /// Make sure that a long-hold is not considered a doubletap
    /// </summary>
    private float fLastTouchOnTime = 0.0f;
    private bool bOVRTouchPadTap = false;
    private bool bOVRTouchPadSwipeLeft = false;
    private bool bOVRTouchPadSwipeRight = false;
    private bool bOVRTouchPadSwipeUp = false;
    private bool bOVRTouchPadSwipeDown = false;
    private bool bPromptRestrictedLevel = false;
    private bool bPromptTwoPersonInteraction = false;

    /// <summary>
    /// True if currently exclusively processing a request to walk the avatar through a door.
    /// </summary>
    private bool bProcessingWASDDoorRequest = false;

    /// <summary>
    /// Recursion counter for turning the avatar to face its target.
    /// </summary>
    private int iAngleAdjustmentRecursiveLevel = 0;

    /// <summary>
    /// Lets level designers see other players moving through the scene at a glance by setting a bool to true.
    /// </summary>
    public bool bTryToRun = false;

    private float PseudoWalkFromCardboardTrigger = 0.0f;
    public SurrealNavAgent.GUIInputProcessor guiCallback;

    private float fLerpingStart = 0.0f;
    private bool bWalkingToTarget = false;
    private bool bTurningToTarget = false;

    public GameObject particle;
    private Object particleClone;

    private GameObject goSelectionTarget = null;

    private Texture2D t2dCurrentHeadshot;
    private NavMeshAgent agent;
    private NavMeshObstacle myObstacle;
    public PelriRa.Head.HeadFollow headFollow;
    public FullBodyBipedIK fbik;
    public Animator animator;
    private Transform FutureInteractor;
    private Transform CurrentInteractor;
    private GameObject CurrentInteractingPlayer;
    private GameObject goAvatarHolder;
    private bool bTyping;
    private bool bContemplatingMove;
    private bool bPoolMode;
    private Transform trHead;
    private Transform trBody;
    private SkinnedMeshRenderer smrHead;
    private SkinnedMeshRenderer smrBody;
    private BoxCollider boxie;
    private List<SkinnedMeshRenderer> myskins;
    public SurrealNPCRoleSelector surre;
    private GameObject goLocationManager;
    public SurrealLocationManager monoLocationManager;
    private GameObject camFaces;
    private float fStartingToTrackOculus;
    private float fStartingToLookforOculusTracker;
    public bool bLevelLoading;
    public bool bInitialized;
    public bool bHaveMoved;
    public bool bHaveRotated;
    public bool bPoseRecentered;
    public bool bIsStar;
    public bool bIsAnNPC;
    public bool bIsFuse;
    public bool bInVehicle;
    public bool bProcessingNetworkCommand;
    public bool bIsFemale;
    private Transform ROOT;
    private Transform root_joint;
    private Transform righthip_joint;
    private Transform rightknee_joint;
    private Transform rightankle_joint;
    private float fUpperLegHeight;
    private float fLowerLegHeight;
    private float fFootLength;
    private float fHandLength;
    private Transform lefthip_joint;
    private Transform leftknee_joint;
    private Transform leftankle_joint;
    private Transform hip_joint;
    private GameObject goPivotPoint;
    private GameObject FrontShield;
    private GameObject BackShield;
    private GameObject LeftShield;
    private GameObject RightShield;
    private GameObject goLeftKneeIKHandle;
    private GameObject goRightKneeIKHandle;
    private GameObject goLeftAnkleIKHandle;
    private GameObject goRightAnkleIKHandle;
    private GameObject goRightHipIKHandle;
    private GameObject goLeftHipIKHandle;
    private GameObject goRightWristIKHandle;
    private GameObject goLeftWristIKHandle;
    private Transform trRightHand;
    private Transform trLefthand;
    private Transform trRightThumb;
    private Transform trLeftThumb;
    private Transform trRightRingFinger;
    private Transform trLeftRingFinger;
    private GameObject myLeftFoot;
    private GameObject myRightFoot;
    private Collider myFloor;
    private Locomotion locomotion;
    private System.Action<string> onBilliardAnimationEnded;
    private System.Action onBilliardAnimationEvent;
    public SurrealNavAgent.HoldingPoseStates HoldingPoseState;
    private float fPrevHeight;
    private bool bHaveDestination;
    private bool bDestinationInterrupted;
    private int iStacker;
    private Transform ColliderTreeTransform;
    private Quaternion OffMeshLinkRotation;
    private float lastSwipeDirection;
    public Vector3 vHeadOffset = Vector3.zero;
    private Vector3 vPreviousRootPosition = Vector3.zero;
    private int i = 25;
    private string LastLeaveRoomKey = string.Empty;

    /// <summary>
    /// Speeds up or slows down an agent according to target distance
    /// </summary>
    public float INCIDENTAL_DOOR_TARGET_DISTANCE = 18.0f;

    public float PROPER_AVATAR_INTERACTION_OFFSET = 0.65f;
    public float AVATAR_INTERACTION_RADIUS = 2.5f;
    public float MAX_WALK_SPEED = 5f;
    public float MAX_RUN_SPEED = 8f;
    /// <summary>
    /// The NavMesh code needs this field to be public, as the comment on this line notes.
    /// </summary>
    public float MaxAgentWalkSpeed = 5; //This field has to be public per NavMesh code.
    public float DistanceSpeedCoefficient = 4; //applied to remainingDistance as magnitude of how many movements behind we allow to get to a position.
    /// <summary>
    /// Starting at infinity means the first measured remaining distance always counts as smaller.
    /// </summary>
    private float fPreviousRemainingDistance = Mathf.Infinity;

    /// <summary>
    /// Navigation requests are handled first in, first out.
    /// </summary>
    private Queue<NavigationRequest> NavRequests = new Queue<NavigationRequest>();

    /// <summary>
    /// Expressions waiting their turn to play.
    /// </summary>
    public Queue<int> TalkingQueue = new Queue<int>();

    public string PreClosetRoomName = string.Empty;
    public string sRequestedTwoPersonActorName = string.Empty;
    public int iRequestedTwoPErsonExpression = -1;
    public string sCurrentTwoPersonActorName = string.Empty;
    public int iCurrentTwoPersonExpression = -1;

    private Vector3 pendingDestination = Vector3.zero;
    private Hashtable ObservablePositions = new Hashtable();
    private Hashtable ObservableRotations = new Hashtable();
    private List<Transform> DanceFloors = new List<Transform>();
    private List<Transform> PoolBottoms = new List<Transform>();
    public Dictionary<string, float> SurrealAnimationEventsPct = new Dictionary<string, float>();
    public Dictionary<string, System.Action> SurrealAnimationEvents = new Dictionary<string, System.Action>();
    private List<Transform> Bars = new List<Transform>();
    private Hashtable hashLastNetworkProps = new Hashtable();
    private int iNetworkCommand = -1;
    private int iUserInputCounterCommand = -1;
    private Quaternion previousHMDRotation = Quaternion.identity;
    public bool bFirstWalk = true;
    public bool bIsNavigatable = true;
    public bool bIsNavigatingMode = true;
    public string strRole = string.Empty;
    public float AverageSeatHeight = 0.525f;
    public float StairHeight = 0.2f;
    private string BilliardAnimID = string.Empty;
    public bool UseIK = true;
    public int iBackgroundAudioOffset = 1;
    public int iFlipControlsOffset = 1;

    // Menu layouts
    private int[] aiMenuSelfBilliards = new int[] { 0, -1, 48, 49, 50, 51, -1, 16, 17, 18, 19, 20, -1, 104, 105, 106, 107, -1, 1 };
    private int[] aiMenuSelfWithObject = new int[] { 0, 2, 3, 4, 6, 9, -1, 48, 49, 50, 51, 7, -1, 16, 17, 18, 19, 20, 22, -1, 23, 24, 25, 26, 27, 28 };
    private int[] aiMenuSelf = new int[] { 0, 10, 2, 3, 4, 6, 9, -1, 48, 49, 50, 51, -1, 16, 17, 18, 19, 20, 22, -1, 23, 24, 25, 26, 27, 28 };
    private int[] aiMenuTestSelf = new int[] { 0, 2, 3, 4, 6, 9, -1, 48, 49, 50, 51, 17, 20, -1, 16, 18, 19, 22, 23, 24, 25, -1, 26, 27, 28 };
    /// <summary>
    /// The dance menu's 81 to 93 fall inside the dance move range of 80 to 95.
    /// </summary>
    private int[] aiMenuDanceSelf = new int[] { 0, 48, 49, 50, 51, 81, -1, 82, 83, 84, 85, 86, 87, -1, 88, 89, 90, 91, 92, 93 };
    private int[] aiMenuSelfGameMode = new int[] { 0, -1, 48, 49, 50, 51, -1, 16, 17, 18, 19, 20, -1, 1 };
    private int[] aiMenuOtherAvatar = new int[] { 38, 37, 32, 33, 36 };
    private int[] aiMenuOtherAvatarSitting = new int[] { 33 };
    private int[] aiMenuOtherAvatarBar = new int[] { 38, 37, 32, 33, 36, 70 };
    private int[] aiMenuOtherAvatarSittingBar = new int[] { 33, 70 };
    private int[] aiMenuOtherAvatarSittingTooFarBar = new int[] { 70 };
    /// <summary>
    /// 69, 70 and 72 fall inside the bartender command range of 63 to 79.
    /// </summary>
    private int[] aiMenuOtherBartender = new int[] { 70, 69, 72 };
    private int[] aiMenuOtherNPCAvatar = new int[] { -1 };

    private string sCurrentAnyStateTransition = string.Empty;
    public Vector3 vRightHandMatchTarget = Vector3.zero;
    public Vector3 vLeftHandMatchTarget = Vector3.zero;
    public Vector3 vRightFootMatchTarget = Vector3.zero;
    public Vector3 vLeftFootMatchTarget = Vector3.zero;
    public Quaternion qRightHandMatchTarget = Quaternion.identity;
    public Quaternion qLeftHandMatchTarget = Quaternion.identity;
    public Quaternion qRightFootMatchTarget = Quaternion.identity;
    public Quaternion qLeftFootMatchTarget = Quaternion.identity;
    private Dictionary<string, SurrealNavAgent.OffMeshTransition> OffMeshTransitions = new Dictionary<string, SurrealNavAgent.OffMeshTransition>();
    private Queue<SurrealNavAgent.WayPoint> waypoints = new Queue<SurrealNavAgent.WayPoint>();

    /// <summary>
    /// Will destroy the head follow target if it is provided through the remote.
    /// </summary>
    private void OnDestroy()
    {
      //FInished at OnDestroy because new targets were not destroyed on avatar re-instantiation.
      if (headFollow!= null && headFollow.FollowProvider !=null && headFollow.FollowProvider.name.ToLower().Contains("remote"))
        DestroyImmediate(headFollow.FollowProvider.gameObject);
    }
    void OnEnable()
    {

    }
    void OnLevelWasLoaded(int iLevel)
    {
      // Only the local player's own avatar restarts its setup after a level load, and never on the
      // logo or asset loader levels. The leave-room key is cleared first so the new room does not
      // treat the previous leave as still pending.
      if (name == Hotspot.SurrealPlayerName && Application.loadedLevelName!="LogoPlayer" && Application.loadedLevelName!="assetloader")
      {
          LastLeaveRoomKey = string.Empty;
          StartCoroutine(SurrealStart());
      }
    }

    /// <summary>
    /// Sets the transform the avatar is currently interacting with and reports it to the animator.
    /// </summary>
    /// <param name="trInteractor">could be null to clear the interator.</param>
    public void SetCurrentInteractor(Transform trInteractor)
    {
        // The interactor is reported to the animator as the hash of its hierarchy path, so
        // animator conditions can compare it as an integer. Zero stands for no interactor.
        if (trInteractor != null)
        {
            CurrentInteractor = trInteractor;

            // The animator is fetched lazily because this can be called before setup has assigned
            // it.
            if (animator == null)
                animator = GetComponent<Animator>();

            if (animator != null)
                animator.SetInteger("CurrentInteractor", Animator.StringToHash(GetPath(CurrentInteractor)));
        }
        else
        {
            CurrentInteractor = null;
            if (animator == null)
                animator = GetComponent<Animator>();
            if (animator != null)
                animator.SetInteger("CurrentInteractor", 0);
        }
    }

    // Dictionary that maps the global network state to a shorter network name.
    // The goal here is to save message bytes in the network.
    public static Dictionary<SurrealNetworkStates, string> SurrealNetworkState = new Dictionary<SurrealNetworkStates, string>();

    private static readonly string[] astrLevels = new string[] { "Elevator", "LidoDeck", "GreatHall", "EliteDeck", "PromenadeCorridor", "GreatHall", "PromenadeCorridor", "PromenadeCorridor", "EliteDeck", "EliteDeck" };
    private static readonly int[] aiElevatorMenu = new int[] { 1, 5, 2, 3, 4 };

    /// <summary>
    /// Sends the current state to the specified player when needed.
    /// </summary>
    /// <param name="otherplayer">Player to update</param>
    /// <param name="additionalProps">Additional properties for the update</param>
    /// <param name="bSend">Send even when the avatar is not moving</param>
    public void UpdateSpecificPlayerIfNeeded(PhotonPlayer otherplayer, ExitGames.Client.Photon.Hashtable additionalProps, bool bSend)
    {
      Hashtable hashProps = new Hashtable();
      // Only the master client forwards its own custom properties and the state of NPCs, since the
      // master runs the NPCs.
      if (PhotonNetwork.isMasterClient)
      {
        Hashtable us = PhotonNetwork.player.customProperties;

        // Copy our own custom properties
        foreach (object o in us.Keys)
        {
          hashProps[o] = us[o];
        }

        // Send this player extrapolation data for NPCs:
        foreach (Transform tr in Surreal.goAvatarHolder.transform)
        {
          // now check if they are a player or an NPC
          SurrealNavAgent sna = tr.gameObject.GetComponent<SurrealNavAgent>();
          if (sna != null && sna.bIsAnNPC)
          {
            UnityEngine.Animator ani = tr.gameObject.GetComponent<Animator>();
            if (ani != null)
            {
              AnimatorStateInfo animState = ani.GetCurrentAnimatorStateInfo(SurrealNavAgent.BaseLayer);
              // NPC state is only sent while the NPC is walking or swimming on the base layer.
              // Idle NPCs need no extrapolation data.
              if (animState.IsTag("walk") || animState.IsTag("swim"))
              {
                Hashtable us2 = sna.CurrentState();
                // Each moving NPC's state goes out as its own RPC to the one player, separate from
                // this avatar's update.
                Hotspot.Router.RPC("LookForNetworkInput", otherplayer, new object[] { us2 });
              }
            }
          }
        }
      }

      // Extra properties are nested under the short key for usable objects, not merged into the
      // top level.
      if (additionalProps != null && additionalProps.Count > 0)
        hashProps[SurrealNetworkState[SurrealNetworkStates.usableobjects]] = additionalProps;

      List<PhotonPlayer> targetList = new List<PhotonPlayer>();

      //120914 Report Transitional states (Walk , Run or Swim)
      if (animator != null)
      {

        bool bReportTransitionals = false;

        //With Only one transition per tag.
        bReportTransitionals = !IsLocomotionComplete(animator);


        if (bReportTransitionals || bSend)
        {

          targetList.Add(otherplayer);
          if (bReportTransitionals == false)
          {
            // When sending without movement, the user input entry is set to null so the receiver
            // clears any input it is still replaying.
            hashProps[SurrealNetworkState[SurrealNetworkStates.userinput]] = null;
          }
          else
          {
            // While moving, the last network properties are replayed so the newly updated player
            // sees the same movement state as everyone else.
            foreach (object o in hashLastNetworkProps.Keys)
            {
              hashProps[o] = hashLastNetworkProps[o];
            }
          }

          // The target list holds only the one player passed in, so this update is never
          // broadcast.
          UpdateNetworkedStatus(true, true, hashProps,targetList);
        }
      }
    }

    public ExitGames.Client.Photon.Hashtable AddMecanimStates(Animator ani, ExitGames.Client.Photon.Hashtable hashProps)
    {
      if (ani != null)
      {
        // The type of each sample value in Hotspot.MecanimParams decides which animator getter is
        // used. Parameters of any other type are skipped.
        foreach (string sParam in Hotspot.MecanimParams.Keys)
        {
          if (Hotspot.MecanimParams[sParam].GetType() == typeof(float))
          {
            hashProps[sParam] = ani.GetFloat(sParam);
          }
          else if (Hotspot.MecanimParams[sParam].GetType() == typeof(int))
          {
            hashProps[sParam] = ani.GetInteger(sParam);
          }
          else if (Hotspot.MecanimParams[sParam].GetType() == typeof(bool))
          {
            hashProps[sParam] = ani.GetBool(sParam);
          }
          else if (Hotspot.MecanimParams[sParam].GetType() == typeof(Vector3))
          {
            hashProps[sParam] = ani.GetVector(sParam);
          }
        }
      }
      // The same table that was passed in is filled and returned, not a copy.
      return hashProps;
    }
	
	public float StateNormalizedTime(int iLayer)
    {
      // Without an animator this reports 0, as if the state had just started.
      if (animator == null)
        return 0.0f;

      // For looping states the normalized time keeps growing past 1, with the whole part counting
      // completed loops.
      return animator.GetCurrentAnimatorStateInfo(iLayer).normalizedTime;
    }
	
    void SetupAnimatorHelperObjects()
    {
      // Extend animator * Support*
      if (animator)
      {
        // Locomotion wraps the animator, so this must only run once the animator is assigned.
        locomotion = new Locomotion(animator);

        // Local animation
        animator.applyRootMotion = true;
        animator.feetPivotActive = 1.0f;

        Transform[] transformsAllChildren;
        transformsAllChildren = this.gameObject.GetComponentsInChildren<Transform>();
        foreach (Transform child in transformsAllChildren)
        {
            // ROOT and root_joint are matched by exact name across all children. If a name occurs
            // more than once, the last match wins.
            if(child.gameObject.name == "ROOT")
            {
                ROOT = child;
            }
            else if (child.gameObject.name == "root_joint")
            {
                root_joint = child;
            }
        }

        // Head object
        trHead = this.gameObject.transform.FindChild("head");
        if (trHead)
        {
            smrHead = trHead.gameObject.GetComponent<SkinnedMeshRenderer>();
        }

        // Body object
        trBody = this.gameObject.transform.FindChild("body");
        if (trBody)
        {
            smrBody = trBody.gameObject.GetComponent<SkinnedMeshRenderer>();
        }

        boxie = this.gameObject.GetComponent<BoxCollider>();

        // Figure out some IK and other animation setup, needed for billiards and other scene based interaction
        lefthip_joint = animator.GetBoneTransform(HumanBodyBones.LeftUpperLeg);
        leftknee_joint = animator.GetBoneTransform(HumanBodyBones.LeftLowerLeg);
        leftankle_joint = animator.GetBoneTransform(HumanBodyBones.LeftFoot);

        // Knee Stuff
        goLeftKneeIKHandle = GameObject.CreatePrimitive(PrimitiveType.Cube);
        // Each handle is an invisible 0.25 m cube used only as an IK target.
        goLeftKneeIKHandle.transform.localScale = new Vector3(0.25f, 0.25f, 0.25f);
        goLeftKneeIKHandle.transform.position = leftknee_joint.position;
        goLeftKneeIKHandle.transform.rotation = animator.GetIKRotation(AvatarIKGoal.LeftHand);
        goLeftKneeIKHandle.GetComponent<Renderer>().enabled = false;
        // The avatar's name is put into each handle's name so that handles from several avatars in
        // one scene stay distinct.
        goLeftKneeIKHandle.name = this.name + "_leftkneeIKHandle";

        righthip_joint = animator.GetBoneTransform(HumanBodyBones.RightUpperLeg);
        rightknee_joint = animator.GetBoneTransform(HumanBodyBones.RightLowerLeg);

        goRightKneeIKHandle = GameObject.CreatePrimitive(PrimitiveType.Cube);
        goRightKneeIKHandle.transform.localScale = new Vector3(0.25f, 0.25f, 0.25f);
        goRightKneeIKHandle.transform.position = rightknee_joint.position;
        goRightKneeIKHandle.transform.rotation = animator.GetIKRotation(AvatarIKGoal.RightHand);
        goRightKneeIKHandle.GetComponent<Renderer>().enabled = false;
        goRightKneeIKHandle.name = this.name + "_rightkneeIKHandle";

        goLeftAnkleIKHandle = GameObject.CreatePrimitive(PrimitiveType.Cube);
        goLeftAnkleIKHandle.transform.localScale = new Vector3(0.25f, 0.25f, 0.25f);
        goLeftAnkleIKHandle.transform.position = leftknee_joint.position;
        goLeftAnkleIKHandle.transform.rotation = animator.GetIKRotation(AvatarIKGoal.LeftHand);
        goLeftAnkleIKHandle.GetComponent<Renderer>().enabled = false;
        goLeftAnkleIKHandle.name = this.name + "_leftankleIKHandle";

        goRightAnkleIKHandle = GameObject.CreatePrimitive(PrimitiveType.Cube);
        goRightAnkleIKHandle.transform.localScale = new Vector3(0.25f, 0.25f, 0.25f);
        goRightAnkleIKHandle.transform.position = rightknee_joint.position;
        goRightAnkleIKHandle.transform.rotation = animator.GetIKRotation(AvatarIKGoal.RightHand);
        goRightAnkleIKHandle.GetComponent<Renderer>().enabled = false;
        goRightAnkleIKHandle.name = this.name + "_rightankleIKHandle";

        //ALSO Set up the fingers
        trRightHand = animator.GetBoneTransform(HumanBodyBones.RightHand);
        trLefthand = animator.GetBoneTransform(HumanBodyBones.LeftHand);
        // The fingers are found by fixed joint paths. On a rig with other joint names these stay
        // null.
        trRightThumb = trRightHand.Find("rightthumb1_joint/rightthumb2_joint/rightthumb3_joint/rightthumb4_joint");
        trRightRingFinger = trRightHand.Find("rightringfinger1_joint");
        trLeftThumb = trLefthand.Find("leftthumb1_joint/leftthumb2_joint/leftthumb3_joint/leftthumb4_joint");
        trLeftRingFinger = trLefthand.Find("leftringfinger1_joint");


        rightankle_joint = animator.GetBoneTransform(HumanBodyBones.RightFoot);

        fUpperLegHeight = lefthip_joint.position.y - leftknee_joint.position.y;
        // This value replaces the vertical difference on the line before, so the upper leg length
        // is the full hip-to-knee distance.
        fUpperLegHeight = Vector3.Magnitude(lefthip_joint.position - leftknee_joint.position);
        // The lower leg is measured vertically only, from knee to ankle.
        fLowerLegHeight = leftknee_joint.position.y - leftankle_joint.position.y;
        fFootLength = Vector3.Distance(animator.GetBoneTransform(HumanBodyBones.LeftFoot).position,
                   animator.GetBoneTransform(HumanBodyBones.LeftToes).position);            
        fHandLength = Vector3.Distance(animator.GetBoneTransform(HumanBodyBones.LeftLowerArm).position, 
                    animator.GetBoneTransform(HumanBodyBones.LeftHand).position);
        

        // reports unused bone - not important.
        animator.logWarnings = false;
      }
    }

    public bool AdvanceAura(bool bAppear, float fStartTime, GameObject goChangingBooth, float fParentScale)
    {
      bool bRet = false;
      float fElapsed = Time.time - fStartTime;

      // Once the full duration has passed, this reports completion and destroys the booth so the
      // caller can stop advancing.
      if (fElapsed > cfTotalDuration)
      {
        bRet = true;
        Destroy(goChangingBooth);
      }

      // The aura shrinks linearly over cfTotalDuration. At 0.25 s elapsed the scale is 0.75, so
      // the local height is 0.75 × 1.5 × fParentScale.
      float fScale = 1.0f - fElapsed / cfTotalDuration;

      if (goChangingBooth != null)
      {
        goChangingBooth.transform.localScale = new Vector3(1.0f, fScale * cfAuraHeightMultiplier, 1.0f) * fParentScale;
      }

      return bRet;
    }

    public IEnumerator ShowMyAura(bool bAppear)
    {
        GameObject goChangingBooth = null;

        // Appearing uses the normal aura prefab and leaving uses the red one.
        string sPrefabPath = bAppear ? "bundle0/ui/selection/auraprefab" : "bundle0/ui/selection/redauraprefab";

        GameObject goPrefab = (GameObject)Surreal.ResourcesLoad(sPrefabPath);

        goChangingBooth = (GameObject)Instantiate(goPrefab);

        goChangingBooth.transform.localScale = new Vector3(1.0f, 0.0f, 1.0f);

        // The aura is parented to the avatar and placed at its origin, so it follows the avatar
        // while it moves.
        goChangingBooth.transform.parent = transform;

        goChangingBooth.transform.localPosition = Vector3.zero;

        //Scale Aura as a Function of the Parent Object Scale
        float fParentScale = transform.localScale.y;
        // Inverting the parent's Y scale keeps the aura the same height in world space. A parent
        // scaled 2 gives 0.5, so a local height of 1.5 × 0.5 = 0.75 becomes 1.5 in the world. A
        // zero scale is left at zero rather than divided.
        if (fParentScale != 0.0f) fParentScale = 1.0f / fParentScale;

        // The aura starts at full height, 1.5 times the avatar, corrected for the parent's scale,
        // and then shrinks from there.
        goChangingBooth.transform.localScale = new Vector3(1.0f, cfAuraHeightMultiplier, 1.0f) * fParentScale;

        // Delay the aura animation when a star appears or when the avatar disappears
        if (bIsStar && bAppear || bAppear == false)
        {
          // We must be sure that the initial transition has completed before we can set up an avatar
          if (bAppear == true)
          {                        
            // An appearing star waits until the transition background has cleared, so the aura is
            // not hidden behind the title card.
            while (Surreal.t2dTransitionBackground != null)
              yield return 0;
          }

          // A disappearing avatar or an appearing star gets an extra half second before the aura
          // starts shrinking.
          yield return new WaitForSeconds(0.5f);
        }

        float fStartingTime = Time.time;

        // The loop yields before each step, so the first shrink happens one frame after
        // fStartingTime. It ends either on time or when AdvanceAura reports completion.
        while (Time.time - fStartingTime < cfTotalDuration)
        {
            yield return 0;
            if (AdvanceAura(bAppear, fStartingTime, goChangingBooth, fParentScale))
                break;
        }
    }

    // The collider data WILL be needed.
    IEnumerator UpdateMasterColliderDataAfterLocationsLoaded()
    {
      // Polls every tenth of a second until the location manager has loaded all locations.
      while (!monoLocationManager.bLocationsLoaded)
      {
        yield return new WaitForSeconds(.1f);
      }

      // Instances that had not yet received UpdateMasterColliderData could not be taken out of the AvatarHolder,
      // so their colliders stayed in the scene and obscured additional raycasts.
      UpdateMasterColliderData();

      // switch level loaded off here so we can be sure that at startup, the title card shows accurately and consistently.
      bLevelLoading = false;
    }
}
