using PelriRa.Bones;
using PelriRa.Head;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using JsonFx.Json;
using ExitGames.Client.Photon;
using ExitGames.Client.Photon.Chat;
using UnityEngine.VR;
using Hashtable = ExitGames.Client.Photon.Hashtable;



/// <summary>
/// Needs a PhotonView on the same GameObject, because Awake stores this.photonView in Router and
/// the RPCs sent through Hotspot.Router go out from it. Awake also calls DontDestroyOnLoad, so one
/// instance keeps running across scene loads and its coroutines survive level changes.
/// </summary>
public class Hotspot : Photon.MonoBehaviour, ExitGames.Client.Photon.Chat.IChatClientListener {
    /// <summary>
    /// Choice codes delivered to RemoteMessageBoxResponse callbacks. The code itself produces or
    /// acts on 2, 3 and 4. LocalRemoteResponse bans a sender when the local user answers 2.
    /// RemoteMessageBox hands 3 to the already pending callback when a box for the same pair is
    /// still open. RemoteShowMessageBox sends 4 back automatically to a banned sender.
    /// </summary>
    public const int REMOTE_MESSAGE_BOX_ACCEPT = 0;
    public const int REMOTE_MESSAGE_BOX_REJECT = 1;
    public const int REMOTE_MESSAGE_BOX_IGNORE = 2;
    public const int REMOTE_MESSAGE_BOX_IGNORE_DUPLICATE = 3;
    public const int REMOTE_MESSAGE_BOX_IGNORE_HARRASSMENT = 4;
    /// <summary>
    /// Callback shapes held in the static listener lists below. OnNetworkStatus receives true when
    /// RoomCastProcessor finishes a cast and false from OnDisconnectedFromPhoton.
    /// </summary>
    public delegate void OnNetworkStatus(bool bEnabled);
    public delegate void OnPlayerConnected(PhotonPlayer player);
    public delegate void OnPlayerStatus();
    public delegate void OnRoomStatus();
    /// <summary>
    /// Receives the remote player's name and the chosen button index or one of the
    /// REMOTE_MESSAGE_BOX_* codes. It is invoked at most once per pending key, because
    /// RemoteShowMessageBoxResponseReceiver removes the entry after calling it.
    /// </summary>
    public delegate void RemoteMessageBoxResponse(string strKey, int iChoice);
    public delegate void ServerRequestCompleted(string sResult, string sargs);

    /// <summary>
    /// The local player's avatar agent. OnJoinedRoom sets it from /Avatars/&lt;player name&gt;.
    /// RoomCastProcessor, ProcessConnectedPlayerWhenHeFullyInRoom and the echo code poll until it
    /// is non-null before continuing, so anything that needs it must wait the same way.
    /// </summary>
    public static SurrealNavAgent hotSunavi;
    public Material IncomingAvi;
    public Transform TransformVoiceController;
    public Transform HeadphoneRequirement;
    public Transform TutorialRequirement;
    /// <summary>
    /// Set in Start from GotoObject's DestinationTarget when GotoObject is assigned; otherwise left
    /// as is.
    /// </summary>
    public static DestinationTarget destiny;
    public Transform GotoObject;

    /// <summary>
    /// Base address of the REST chat service. AddChatMessageURL and GetChatMessagesURL append a
    /// method name and query string to it.
    /// </summary>
    public static string ChatServiceURL = "https://chat.example/Chat/Chat.asmx";

    /// <summary>
    /// ConnectToPhoton waits while this is true, polling every 0.1 s for at most 1000 polls (about
    /// 100 s) before logging and going on.
    /// </summary>
    public static bool bServerTalkInProgress = false;
    public bool bUpdatingProperties;
    /// <summary>
    /// While true, RoomCastProcessor holds off, and ConnectToPhoton's stuck-in-lobby check is
    /// skipped.
    /// </summary>
    public static bool bLoadingLevel = false;
    /// <summary>
    /// Set true by RoomCastProcessor once the room's actors have been created. Cleared by
    /// OnLeftRoom, the room-list callbacks and OnApplicationQuit. RoomPropertiesQueueProcessor
    /// discards queued properties while it is false.
    /// </summary>
    public static bool bInRoom = false;
    public static bool bDateTimeSynched = false;
    public bool bWaitingForConnectionMessageBox = false;
    /// <summary>
    /// Starts true, is set true again when RoomCastProcessor begins and false when it ends.
    /// NPCChangeProcessor, NPCChangeProcessorByRPC and PlayerChangeProcessor spin on it, so a cast
    /// that never ends holds them back. PotentialCustomers also clears it.
    /// </summary>
    public static bool bProcessingCast = true;
    /// <summary>
    /// Set false at the start of a cast and true once the cast has finished waiting for the other
    /// avatars to settle, whether or not they all settled.
    /// </summary>
    public static bool bPlacedEveryoneElse = false;
    public static string sCurrentAPI = string.Empty;
    private int iHeadsetCheckedCounter;
    /// <summary>
    /// Last result of OurDetectHeadset, i.e. whether more than one microphone device was present.
    /// </summary>
    public bool bLastHeadsetCheckValue = true;
    /// <summary>
    /// Prefab name passed to PhotonNetwork.Instantiate in LaunchBall. It must exist as a resource
    /// Photon can instantiate.
    /// </summary>
    public static string CurrentBallType = "beachball";
    /// <summary>
    /// Incremented before use in LaunchBall, so starting from -1 the first ball gets index 0, e.g.
    /// "&lt;avatar&gt;_beachball_0".
    /// </summary>
    public static int iThrownBallIndex = -1;

    private GameObject goWeather;

    #region PhotonVariables
    private string PreviousSurrealRoomName = "surreallobby";
    /// <summary>
    /// Base Photon room name before the universe suffix. Awake sets it to the scene name, and
    /// RoomCastProcessor may change it to "&lt;scene&gt;_&lt;owner id&gt;" for owned sessions
    /// before appending "_&lt;universe&gt;".
    /// </summary>
    public static string SurrealRoomName = "surreallobby";
    public static string SuggestedRoomName = string.Empty;
    private static float ChatUpdateInterval = 1;
    /// <summary>
    /// Set in OnJoinedRoom to PhotonNetwork.playerName. It forms the local half of the
    /// "local|remote" keys used for remote message boxes, so boxes sent before the first join use
    /// an empty local half.
    /// </summary>
    public static string SurrealPlayerName = string.Empty;
    public static string ChatAppID = "YOUR_PHOTON_CHAT_APP_ID";
    /// <summary>
    /// Created once in ConnectToChat with this component as its listener. Update calls Service() on
    /// it every frame, which is what drives its callbacks into OnConnected, OnGetMessages and the
    /// other listener methods.
    /// </summary>
    public static ChatClient PhotonChatClient;
    /// <summary>
    /// Channels to subscribe to once chat connects. Subscribe adds to it while chat is not yet
    /// connected, OnConnected subscribes to them together with the friend names, and
    /// ResetChatConnection removes the scene's channel.
    /// </summary>
    public static List<string> PhotonChatChannels;

    /// <summary>
    /// Set in Awake to this component's PhotonView. Static so that static helpers like
    /// RemoteMessageBox can send RPCs.
    /// </summary>
    public static PhotonView Router = null;
    /// <summary>
    /// Listener lists filled through the static Add... methods. List.Add accepts the same delegate
    /// twice, in which case it is called twice.
    /// </summary>
    private static List<OnNetworkStatus> NotificationFuncs = new List<OnNetworkStatus>();
    private static List<OnRoomStatus> RoomStatusFuncs = new List<OnRoomStatus>();
    private static List<OnPlayerStatus> PlayerStatusFuncs = new List<OnPlayerStatus>();
    private static List<OnPlayerConnected> PlayerConnectedFuncs = new List<OnPlayerConnected>();
    /// <summary>
    /// Pending remote message box callbacks keyed "localName|remoteName". An entry is removed when
    /// its first response arrives. While it is present, further boxes to the same player are
    /// refused with REMOTE_MESSAGE_BOX_IGNORE_DUPLICATE.
    /// </summary>
    private static Dictionary<string, RemoteMessageBoxResponse> PlayerResponses = new Dictionary<string, RemoteMessageBoxResponse>();
    /// <summary>
    /// Sender names the local user answered with REMOTE_MESSAGE_BOX_IGNORE. Any later box from one
    /// of them is answered automatically with REMOTE_MESSAGE_BOX_IGNORE_HARRASSMENT. Entries are
    /// only ever added.
    /// </summary>
    private static List<string> PlayersBannedFromInvites = new List<string>();
    /// <summary>
    /// Property batches from SetCustomRoomProperties. RoomPropertiesQueueProcessor merges them and
    /// applies them to the room at most once per second.
    /// </summary>
    private static Queue<Hashtable> RoomPropertiesQueue = new Queue<Hashtable>();
    private static Queue<byte[]> HandFrames = new Queue<byte[]>();

    /// <summary>
    /// Latest state hashtable received from each player through UpdateInitialPlayerState, keyed by
    /// sender name. Entries are removed on that player's disconnect and all are cleared on leaving
    /// the room.
    /// </summary>
    public static Dictionary<string, Hashtable> PlayerStates = new Dictionary<string, Hashtable>();
    /// <summary>
    /// Default animator parameter values, filled once by SetupMecanimDefaultParams from Awake.
    /// </summary>
    public static Hashtable MecanimParams = new Hashtable();

    private static int iCurrentSlot = -1;
    #endregion

    /// <summary>
    /// Used as maxPlayers for rooms this client creates. It is also the number of rooms sharing one
    /// universe suffix at which IsUniverseAvailable treats that universe as full.
    /// </summary>
    public byte AvatarsPerRoom = 4;

    /// <summary>
    /// JSON payload sent by private chat when the target of a remote message box is not in the
    /// local Photon room. The int fields carry MessageBox enum values. remotePlayer is the sender's
    /// name, which OnPrivateMessage prefixes to the title as "name:-" so RemoteShowMessageBox can
    /// recover it.
    /// </summary>
    public class RemoteMessageBoxRecord {
        public string remotePlayer;
        public string remoteTitle;
        public string remoteMessage;
        public int freeform;
        public int confirm;
        public int question;
        public string buttons;
    }
    /// <summary>
    /// JSON payload for a response sent back by private chat. remoteKey is "sender|responder",
    /// which is exactly the key the original sender stored in PlayerResponses.
    /// </summary>
    public class RemoteMessageBoxResponseReceiverRecord {
        public string remoteKey;
        public int iChoice;
    }

    /// <summary>
    /// Serialized into the chat online-status message by SetCurrentSession, pairing the Photon room
    /// name with the FBRouter user id.
    /// </summary>
    public class ChatSessionFBMapping {
        public string RoomName;
        public string FBUserID;
    }

    public class SessionActivityMonitor {
        public string SessionType { get; set; }
        public string Avatar { get; set; }
        public string ActivityType { get; set; }
        public string ParticipatingPlayers { get; set; }
    }


    public class SessionActivityMonitorList {
        public List<SessionActivityMonitor> sessionActivityMonitorList { get; set; }
    }


    /// <summary>
    /// IChatClientListener member; chat debug output is discarded.
    /// </summary>
    public void DebugReturn(DebugLevel dbglevel, string sString)
    {
    }
    /// <summary>
    /// Thin wrapper so static callers and other components can ask for the master-client flag
    /// through Hotspot.
    /// </summary>
    public static bool IsMasterClient()
    {
        return PhotonNetwork.isMasterClient;
    }
    void Start()
    {
        if (GotoObject != null) {
            Hotspot.destiny = GotoObject.GetComponent<DestinationTarget>();
        }
    }
    /// <summary>
    /// Chooses a player name, then starts a cloud connection only if Photon is fully disconnected,
    /// so repeated calls from ConnectToPhoton while a connect is pending do not start another. The
    /// name falls back first to FBRouter.SuggestedAvatarName and then, if still empty, to
    /// "UnityTester" plus the current local time string.
    /// </summary>
    private void BasicConnect()
    {
        if (string.IsNullOrEmpty(PhotonNetwork.playerName))
            PhotonNetwork.playerName = FBRouter.SuggestedAvatarName;

        if (PhotonNetwork.playerName == string.Empty)
            PhotonNetwork.playerName = "UnityTester" + System.DateTime.Now;

        if (PhotonNetwork.connectionState == global::ConnectionState.Disconnected)
        {
            PhotonNetwork.logLevel = PhotonLogLevel.ErrorsOnly;
            PhotonNetwork.MaxResendsBeforeDisconnect = 10;
            // Forces the us region as the best cloud server. "1.07" is the game version passed to
            // PUN, and PUN only matches clients that connect with the same version string.
            PhotonNetwork.OverrideBestCloudServer(CloudRegionCode.us);
            PhotonNetwork.ConnectToBestCloudServer("1.07");

            // Lets PUN dispatch queued incoming RPCs and events again once connected.
            PhotonNetwork.isMessageQueueRunning = true;
        }
    }
    /// <summary>
    /// Hashtable.Add throws on a key that is already present, and MecanimParams is static. This
    /// must therefore run only once per process, which relies on Awake running only once. Values
    /// are boxed with their intended type: 0.0f as float, false as bool, (int)0 or plain 0 as int,
    /// and Vector3.zero as Vector3.
    /// </summary>
    private void SetupMecanimDefaultParams() { // this should mirror the animator parameters of the base state of the animator controller
        MecanimParams.Add("Speed", 0.0f);
        MecanimParams.Add("AngularSpeed", 0.0f);
        MecanimParams.Add("Direction", (float)0);
        MecanimParams.Add("sit", false);
        MecanimParams.Add("targetcolliderlayer", (int)0);
        MecanimParams.Add("steppingup", false);
        MecanimParams.Add("steppingdown", false);
        MecanimParams.Add("Idle", false);
        MecanimParams.Add("sit_idle", false);
        MecanimParams.Add("pool_getin", false);
        MecanimParams.Add("pool_getout", false);
        MecanimParams.Add("lounge", false);
        MecanimParams.Add("poses", (int)0);
        MecanimParams.Add("checkappearance", (int)0);
        MecanimParams.Add("idleexpressions", (int)0);
        MecanimParams.Add("samegender", false);
        MecanimParams.Add("twoperson", (int)0);
        MecanimParams.Add("bartender", (int)0);
        MecanimParams.Add("pool_walk_swim", false);
        MecanimParams.Add("pool_swim_walk", false);
        MecanimParams.Add("stool", false);
        MecanimParams.Add("dance", (int)0);
        MecanimParams.Add("billiards", (int)0);
        MecanimParams.Add("blackjack", (int)0);
        MecanimParams.Add("poker", (int)0);
        MecanimParams.Add("craps", (int)0);
        MecanimParams.Add("roulette", (int)0);
        MecanimParams.Add("slots", (int)0);
        MecanimParams.Add("lookat_motion_time", 0.0f);
        MecanimParams.Add("lookat_duration", 0.0f);
        MecanimParams.Add("lookat_rate", 0.0f);
        MecanimParams.Add("lookat_bodypart", (int)0);
        MecanimParams.Add("lookat_target", Vector3.zero);
        MecanimParams.Add("lookat_player", 0);
        MecanimParams.Add("lefthandhold", 0);
        MecanimParams.Add("righthandhold", 0);
        MecanimParams.Add("distance", 0.0f);
        MecanimParams.Add("adjusting_angle", false);
        MecanimParams.Add("bowling", (int)0);
        MecanimParams.Add("bowlingballpickup", false);
        MecanimParams.Add("not_interruptable", false);
        MecanimParams.Add("sidestep", (int)0);
        MecanimParams.Add("WASDUp", (bool)false);
        MecanimParams.Add("WASDDown", (bool)false);
        MecanimParams.Add("WASDLeft", (bool)false);
        MecanimParams.Add("WASDRight", (bool)false);
        MecanimParams.Add("sit_car", (bool)false);
        MecanimParams.Add("liedown", (int)0);
        MecanimParams.Add("gym", (int)0);
        MecanimParams.Add("serviceperson", (int)0);
        MecanimParams.Add("CurrentInteractor", (int)0);
    }
    /// <summary>
    /// Sets up the shared tables and the PhotonView reference, then starts the connect loop and the
    /// room-property flusher. Both coroutines start only when Photon is fully disconnected at this
    /// point; in any other state only a warning is logged and neither coroutine runs.
    /// </summary>
    void Awake()
    {
        Debug.LogWarning("Awoke in Hotspot at " + System.DateTime.Now);
        // Maps each SurrealNetworkStates value to its own name, so property keys used over the
        // network are the enum names, e.g. SurrealNetworkStates.avi becomes the key "avi". Other
        // clients must build the same table for keys to match.
        foreach (SurrealNavAgent.SurrealNetworkStates sNetworkState in System.Enum.GetValues(typeof(SurrealNavAgent.SurrealNetworkStates)))
        {
            SurrealNavAgent.SurrealNetworkState[sNetworkState] = System.Enum.GetName(typeof(SurrealNavAgent.SurrealNetworkStates), sNetworkState);
        }

        // Default only; RoomCastProcessor recomputes it for each cast.
        SurrealRoomName = Application.loadedLevelName;   // default surreal room name

        Hotspot.Router = this.photonView;
        PhotonNetwork.logLevel = PhotonLogLevel.ErrorsOnly;

        if (PhotonNetwork.connected == false && PhotonNetwork.connectionState == global::ConnectionState.Disconnected)
        {
            StartCoroutine(ConnectToPhoton());
            StartCoroutine(RoomPropertiesQueueProcessor());
        }
        else
            Debug.LogWarning("unusual photon state " + PhotonNetwork.connectionState + " at " + System.DateTime.Now);

        SetupMecanimDefaultParams();

       // Applied to the component, which in Unity keeps its whole GameObject alive across scene
       // loads along with the coroutines started here.
       DontDestroyOnLoad(this);
    }
    /// <summary>
    /// Linear scan over the ban list; exact, case-sensitive string match.
    /// </summary>
    private static bool PlayerIsBannedFromInvites(string strKey)
    {
        bool bBanned = false;
        foreach (string bannedKey in Hotspot.PlayersBannedFromInvites)
        {
            if (bannedKey == strKey)
            {
                bBanned = true;
                break;
            }
        }
        return bBanned;
    }
    /// <summary>
    /// Shows a message box on another player's screen and registers remoteResponse for the reply. A
    /// null or empty strKey does nothing. If the target is in the current Photon room, the box goes
    /// by RPC straight to that player. Otherwise it goes as a private chat message carrying a
    /// serialized RemoteMessageBoxRecord, which OnPrivateMessage on the far side turns back into a
    /// RemoteShowMessageBox call.
    /// </summary>
    public static void RemoteMessageBox(string strKey, string remoteTitle, string remoteMessage, MessageBox.MessageBoxType freeform, MessageBox.MessageBoxLevel confirm, MessageBox.MessageBoxIcon question, string buttons, RemoteMessageBoxResponse remoteResponse) {
        if (strKey != null && strKey != string.Empty) {
            PhotonPlayer ppClient = null;
            foreach (PhotonPlayer pp in PhotonNetwork.playerList) {
                if (pp.name == strKey) {
                    ppClient = pp;
                    break;
                }
            }
            // Example: local player "Player1" targeting "Player2" stores "Player1|Player2".
            // Player2's LocalRemoteResponse rebuilds the same key as sender + "|" + its own name,
            // so the reply finds this entry.
            string uniqueKey = Hotspot.SurrealPlayerName + '|' + strKey;
            
            // Only one box per pair can be pending. The new callback is stored only when no entry
            // exists yet.
            if (!Hotspot.PlayerResponses.ContainsKey(uniqueKey)) {
                Hotspot.PlayerResponses[uniqueKey] = remoteResponse;
                if (ppClient != null)
                    Hotspot.Router.RPC("RemoteShowMessageBox", ppClient, new object[] { remoteTitle, remoteMessage, (int)freeform, (int)confirm, (int)question, buttons });
                else {
                    RemoteMessageBoxRecord rmbRecord = new RemoteMessageBoxRecord();
                    rmbRecord.remotePlayer = PhotonNetwork.player.name;
                    rmbRecord.remoteTitle = remoteTitle;
                    rmbRecord.remoteMessage = remoteMessage;
                    rmbRecord.freeform = (int)freeform;
                    rmbRecord.confirm = (int)confirm;
                    rmbRecord.question = (int)question;
                    rmbRecord.buttons = buttons;
                    string sRemoteMessageBoxInvokeJson = JsonWriter.Serialize(rmbRecord);
                    // Private chat to a name outside the room; the "RemoteShowMessageBox:" prefix
                    // is what OnPrivateMessage dispatches on.
                    Hotspot.SendChatMessage(strKey, "RemoteShowMessageBox:" + sRemoteMessageBoxInvokeJson);
                }
            }
            else {
                // Duplicate request: the callback already pending, not the one just passed in, is
                // called immediately with code 3, and the entry stays in place.
                Hotspot.PlayerResponses[uniqueKey](strKey, REMOTE_MESSAGE_BOX_IGNORE_DUPLICATE);
            }
        }
    }

    [PunRPC]
    void MakeItRain(float SecondsItRains, float SecondsUntilItRainsAgain) {
        RainFrequencyManager rainMan = FindObjectOfType<RainFrequencyManager>();
        if (rainMan != null)
        {
            StartCoroutine(rainMan.StartRain(SecondsItRains, SecondsUntilItRainsAgain));
        }
    }

    [PunRPC]
    void UpdateLeapHands(byte[] remoteFrameArray, PhotonMessageInfo phInfo) {
        if (remoteFrameArray != null &&
            remoteFrameArray.Length > 0) {
            Leap.Frame remoteFrame = new Leap.Frame();
            remoteFrame.Deserialize(remoteFrameArray);
            
            GameObject goPlayer = GameObject.Find("/Avatars/" + phInfo.sender.name);
            if (goPlayer != null) {

                HandAnimator hAnim = goPlayer.GetComponent<HandAnimator>();
                if (hAnim != null) {
                    hAnim.RemoteFrameUpdate(remoteFrame);
                }
            }
        }
    }

    [PunRPC]
    void LetsAllGoTogether(string sceneName, PhotonMessageInfo phInfo) {
        Hotspot.hotSunavi.monoLocationManager.bLocationsLoaded = false;

        SurrealNavAgent[] sunaviPlayers = FindObjectsOfType<SurrealNavAgent>();
        foreach (SurrealNavAgent sunaviPlayer in sunaviPlayers) {
            // NPCs keep their head follow provider; only player avatars with a HeadFollow are
            // detached.
            if (!sunaviPlayer.bIsAnNPC && sunaviPlayer.headFollow != null) {
                sunaviPlayer.headFollow.FollowProvider = null;
            }
        }


        // Uses a zero extra delay and runs on this component, which survives the scene load.
        StartCoroutine(hotSunavi.LeaveAfterMessageBoxClears(sceneName, 0.0f));

        return;
    }

    [PunRPC]
    void UpdateOculusCameraClone(
        Vector3 vNewOuterPosition,
        Vector3 vNewOuterRotation,
        Vector3 vNewInnerPosition,
        Vector3 vNewInnerRotation,
        Vector3 vTrackspacePosition,
        Vector3 vTrackspaceRotation,
        Vector3 vRotationFromCenter,
        Vector3 vMovementFromCenter,
        bool bHandsActive,
        PhotonMessageInfo phInfo) {
        GameObject goAviClone = GameObject.Find("/Avatars/" + phInfo.sender.name);

        if (goAviClone != null) {
            SurrealNavAgent sunaviClone = goAviClone.GetComponent<SurrealNavAgent>();

            bool bNewClone = false;

            GameObject goOVRCamClone = GameObject.Find("/SurrealRemoteOculusFollower_" + phInfo.sender.name);
            if (goOVRCamClone == null) {
                Debug.LogError("Creating Oculus Remote Follower for " + phInfo.sender.name + " at " + System.DateTime.Now);
                goOVRCamClone = (GameObject)GameObject.Instantiate(Resources.Load("SurrealRemoteOculusFollower"));
                goOVRCamClone.name = "SurrealRemoteOculusFollower_" + phInfo.sender.name;
                if (goOVRCamClone != null) {
                    bNewClone = true;
                    // Hands are turned off only when the clone is first created; later messages
                    // with a different bHandsActive do not change it.
                    if (bHandsActive == false)
                        goOVRCamClone.GetComponentInChildren<HandController>().enabled = false;
                }
            }

            if (goOVRCamClone != null) {
                GameObject goInnerEye = GameObject.Find(goOVRCamClone.name + "/TrackingSpace/CenterEyeAnchor");

                goOVRCamClone.GetComponent<OculusFollowProvider>().vRemoteHeadOffset = vMovementFromCenter;
                // Passes the head rotation relative to the avatar's facing: Inverse(avatar
                // rotation) * head rotation. An avatar turned 90 degrees with a head also at 90
                // degrees therefore yields no turn.
                goOVRCamClone.GetComponent<OculusFollowProvider>().UpdateCenter(Quaternion.Inverse(goAviClone.transform.rotation) * Quaternion.Euler(vNewInnerRotation));
                if (goInnerEye != null) {
                    goOVRCamClone.transform.position = vNewOuterPosition;
                    goOVRCamClone.transform.rotation = Quaternion.Euler(vNewOuterRotation);

                    // The rig transforms are written only when the eye anchor was found, so a
                    // follower prefab without TrackingSpace/CenterEyeAnchor keeps its old pose.
                    goOVRCamClone.transform.Find("TrackingSpace").position = vTrackspacePosition;
                    goOVRCamClone.transform.Find("TrackingSpace").rotation = Quaternion.Euler(vTrackspaceRotation);
                    goInnerEye.transform.position = vNewInnerPosition;
                    goInnerEye.transform.rotation = Quaternion.Euler(vNewInnerRotation);
                }
                // The head follow link is assigned only on the update that created the clone and
                // only when the local avatar is the star. A clone created while the local avatar
                // is not the star never gets it from this method.
                if (bNewClone && sunaviClone != null && hotSunavi.bIsStar) {
                    Debug.LogError("sent assignment to " + goOVRCamClone.name + " at " + DateTime.Now);
                    if (sunaviClone.headFollow == null)
                        sunaviClone.headFollow = sunaviClone.gameObject.GetComponent<HeadFollow>();
                    StartCoroutine(sunaviClone.AssignHeadFollowObject(goOVRCamClone));
                }
                sunaviClone.ProcessPseudoFPS(goInnerEye.transform);
            }
        }
    }

    [PunRPC]
    void voicechatreceiver(byte[] headers, byte[] rawData, PhotonMessageInfo phInfo) {

        return;
    }

    [PunRPC]
    public void RemoteShowMessageBoxResponseReceiver(string strKey, int iChoice, PhotonMessageInfo phInfo) {
        try {
            string sClientName = string.Empty;
            if (phInfo != null)
                sClientName = phInfo.sender.name;
            else {
                sClientName = strKey.Substring(strKey.LastIndexOf("|") + 1);
            }
            if (PlayerResponses.ContainsKey(strKey)) {
                PlayerResponses[strKey](sClientName, iChoice);
                PlayerResponses.Remove(strKey);
            }
        }
        catch {
        }
    }
    /// <summary>
    /// Returns the SurrealNavAgent of every avatar whose player is in the Photon room list, the
    /// local player included, or an empty array when not in a room. bInRoom is set from the room
    /// state here if it was false.
    /// </summary>
    public static SurrealNavAgent[] PotentialCustomers()
    {
        List<SurrealNavAgent> lRetVal = new List<SurrealNavAgent>();
        if (bInRoom == false)
            bInRoom = PhotonNetwork.room != null;

        // Clears bProcessingCast whenever it is set, so the test below only depends on bInRoom.
        // The cleared flag also releases the change processors that wait on it.
        if (bProcessingCast == true)
            bProcessingCast = false;

        if (bInRoom == true && bProcessingCast == false)
        {
            foreach (PhotonPlayer ppClient in PhotonNetwork.playerList)
            {
                GameObject goClient = GameObject.Find("/Avatars/" + ppClient.name);
                lRetVal.Add(goClient.GetComponent<SurrealNavAgent>());
            }
        }
        return lRetVal.ToArray();
    }

    /// <summary>
    /// Answer handler for a box shown by RemoteShowMessageBox; strKey is the sender name that was
    /// passed to Surreal.ShowMessageBox. The reply goes by RPC if the sender is in the room,
    /// otherwise by private chat as a RemoteMessageBoxResponseReceiverRecord. The box is closed in
    /// every case, including an empty key.
    /// </summary>
    private void LocalRemoteResponse(MessageBox.MessageBoxLevel mbLevel, string strKey, int iChoice, string EnteredText = null) {
        if (strKey != null && strKey != string.Empty) {
            bool bFound = false;
            // Rebuilds the sender's PlayerResponses key, "sender|me", so the reply finds the
            // pending callback on the sender's side.
            string remoteKey = strKey + "|" + Hotspot.SurrealPlayerName;
            PhotonPlayer ppSender = null;
            foreach (PhotonPlayer pp in PhotonNetwork.playerList) {
                if (pp.name == strKey) {
                    bFound = true;
                    ppSender = pp;
                    break;
                }
            }
            if (bFound)
                Hotspot.Router.RPC("RemoteShowMessageBoxResponseReceiver", ppSender, new object[] { remoteKey, iChoice });
            else {
                RemoteMessageBoxResponseReceiverRecord mbrrRecord = new RemoteMessageBoxResponseReceiverRecord();
                mbrrRecord.remoteKey = remoteKey;
                mbrrRecord.iChoice = iChoice;
                Hotspot.SendChatMessage(strKey, "RemoteShowMessageBoxResponseReceiver:" + JsonWriter.Serialize(mbrrRecord));
            }
            // Ignoring a sender also bans it, so every later box from that name is auto-answered
            // with code 4 and never shown. The list accepts the same name more than once.
            if (iChoice == REMOTE_MESSAGE_BOX_IGNORE) {
                try {
                    PlayersBannedFromInvites.Add(strKey);
                }
                catch {
                }
            }
        }
        Surreal.CloseMessageBox(LocalRemoteResponse, mbLevel);
    }

    [PunRPC]
    public void RemoteShowMessageBox(string remoteTitle, string remoteMessage, int messageboxType, int messageboxLevel, int messageboxIcon, string buttons, PhotonMessageInfo phInfo) {
        string strSender = string.Empty;
        if (phInfo != null) 
            strSender = phInfo.sender.name;
        else {
            strSender = remoteTitle.Substring(0, remoteTitle.IndexOf(":-"));
            remoteTitle = remoteTitle.Substring(remoteTitle.IndexOf(":-") + ":-".Length);
        }
        // Boxes from senders that are not banned are shown with LocalRemoteResponse as the answer
        // handler, which sends the user's choice back.
        if (PlayerIsBannedFromInvites(strSender) == false)
            Surreal.ShowMessageBox(LocalRemoteResponse, remoteTitle, remoteMessage, strSender, null, (MessageBox.MessageBoxType)messageboxType, (MessageBox.MessageBoxLevel)messageboxLevel, (MessageBox.MessageBoxIcon)messageboxIcon, buttons, "#736c40");
        else {
            // Banned sender: the box is not shown and code 4 is returned under the sender's own
            // key.
            string remoteKey = strSender + "|" + Hotspot.SurrealPlayerName;
            bool bFound = false;
            PhotonPlayer ppSender = null;
            foreach (PhotonPlayer pp in PhotonNetwork.playerList) {
                if (pp.name == strSender) {
                    bFound = true;
                    ppSender = pp;
                    break;
                }
            }
            if (bFound)
                Hotspot.Router.RPC("RemoteShowMessageBoxResponseReceiver", ppSender, new object[] { remoteKey, REMOTE_MESSAGE_BOX_IGNORE_HARRASSMENT });
            else {
                // A banned sender outside the room is handled locally: the receiver method only
                // acts if this client has a pending entry under "sender|me", and nothing goes back
                // over chat.
                RemoteShowMessageBoxResponseReceiver(remoteKey, REMOTE_MESSAGE_BOX_IGNORE_HARRASSMENT, null);
            }
        }
    }
    public static void AddPlayerConnectedFuncs(OnPlayerConnected pStatus) {
        Hotspot.PlayerConnectedFuncs.Add(pStatus);
    }
    public static void AddOnNetworkNotification(OnNetworkStatus pStatus) {
        Hotspot.NotificationFuncs.Add(pStatus);
    }
    public static void RemoveOnNetworkNotification(OnNetworkStatus pStatus) {
        Hotspot.NotificationFuncs.Remove(pStatus);
    }
    public static void SetHandFrames(byte[] leapFrameBytes) {
        if (HandFrames != null) {
            HandFrames.Enqueue(leapFrameBytes);
        }
    }
    /// <summary>
    /// Writes "billiardcount" = 0 into the caller's own hashtable before queueing it, so every
    /// batch also resets that room property. The batch reaches the room only when
    /// RoomPropertiesQueueProcessor next flushes, up to a second later, and only while in a room.
    /// </summary>
    public static void SetCustomRoomProperties(Hashtable hashProps) {
        hashProps["billiardcount"] = 0;
        RoomPropertiesQueue.Enqueue(hashProps);
    }
    public static void AddOnRoomStatusNotification(OnRoomStatus pStatus) {
        Hotspot.RoomStatusFuncs.Add(pStatus);
    }
    /// <summary>
    /// Only Message is URL-escaped. Room, sender and receiver are appended as given, so any of them
    /// containing '&amp;', '=' or spaces changes the query. AuthToken is always sent empty.
    /// </summary>
    public static string AddChatMessageURL(string ChatroomName, string Sender, string Receiver, string Message) {
        string URL_FriendlyMessage = WWW.EscapeURL(Message);
        string NewURL = Hotspot.ChatServiceURL + "/AddChatMessageExplicit?AuthToken=&RoomName=" + ChatroomName + "&Sender=" + Sender + "&Receiver=" + Receiver + "&Flags=0&Message=" + URL_FriendlyMessage;

        return NewURL;
    }
    /// <summary>
    /// Builds the read URL for Count messages starting at StartingSlot, with both numbers written
    /// as plain decimals.
    /// </summary>
    static string GetChatMessagesURL(string ChatroomName, string Receiver, int StartingSlot, int Count) {
        string NewURL = Hotspot.ChatServiceURL + "/GetChatRoomMessages?AuthToken=&RoomName=" + ChatroomName + "&Receiver=" + Receiver + "&StartingSlot=" + StartingSlot.ToString() + "&Count=" + Count.ToString();

        return NewURL;
    }
    /// <summary>
    /// Answer handler for the connection-failure box. Choice 1 quits the application. Any other
    /// choice only closes the box and leaves bWaitingForConnectionMessageBox true, so
    /// ConnectToPhoton never shows the box again.
    /// </summary>
    private void StopTryingToConnectChoice(MessageBox.MessageBoxLevel mbLevel, string strKey, int iChoice, string EnteredText = null) {
        if (iChoice == 1) {
            bWaitingForConnectionMessageBox = false;
            Application.Quit();
        }
        Surreal.CloseMessageBox(StopTryingToConnectChoice, mbLevel);
    }
    /// <summary>
    /// Connection watchdog that runs for the life of the component, one pass every 5 s. Each pass
    /// waits out server talk, may offer the user a chance to stop, reconnects through BasicConnect
    /// when disconnected, and disconnects if the client sits in the lobby for several passes so
    /// that a fresh connect brings a new room list.
    /// </summary>
    IEnumerator ConnectToPhoton() {
        bool bBadDisconnect = false;
        int iCatch = 0;
        int iLobbyCatch = 0;

        bWaitingForConnectionMessageBox = false;
        float fTimeStarted = Time.time;
        while (true)
        {
            // Waits at most 1000 polls of 0.1 s; iCatch is shared with the reconnect counting
            // below.
            while (bServerTalkInProgress && iCatch < 1000)
            {
                yield return new WaitForSeconds(0.1f);
                iCatch++;
            }
            if (iCatch >= 1000)
            {
                Debug.LogWarning("may be talking to server for long time for " + iCatch);
                iCatch = 0;
            }

            // Offered only after 240 s of game time since the loop began, while disconnected,
            // after at least one counted attempt, and when no box is already up. The loader scenes
            // are excluded.
            if (PhotonNetwork.connected == false && iCatch > 0 && !bWaitingForConnectionMessageBox && (Time.time - fTimeStarted > 240))
            {
                if (Application.loadedLevelName.ToLower() != "logoplayer" &&
                    Application.loadedLevelName.ToLower() != "assetloader")
                {
                    bWaitingForConnectionMessageBox = true;
                    iCatch = 0;
                    Debug.LogWarning("may be talking to server for long time for " + iCatch);
                    Surreal.ShowMessageBox(StopTryingToConnectChoice, "Surreal Network Connection", "Surreal was unable to connect to the network over multiple attempts, please check your network connection.  You can chose to STOP connecting, or CONTINUE trying.", string.Empty, null, MessageBox.MessageBoxType.Freeform, MessageBox.MessageBoxLevel.Error, MessageBox.MessageBoxIcon.Stop, "Continue,STOP", "#736c40");
                }

            }

            if (PhotonNetwork.connected == false || bBadDisconnect)
            {
                // No reconnect is tried in the assetloader and Creation scenes; those passes only
                // log.
                if (Application.loadedLevelName != "assetloader" && Application.loadedLevelName != "Creation")
                {
                    BasicConnect();
                    bBadDisconnect = false;
                }
                else
                {
                    // At 5 s per pass, logging on every tenth count limits the message to about
                    // once every 50 s.
                    if (iCatch % 10 == 0)
                    {
                        Debug.LogError("In application loaded level " + Application.loadedLevelName + " scene should be " + AssetBundleLoader.FirstSceneName + " not trying to connect? at " + DateTime.Now);
                    }
                }
                iCatch++;
            }
            else if (PhotonNetwork.room != null && PhotonNetwork.connectionStateDetailed != PeerState.Joined)
            {
                Debug.LogError("Photon disconnected us! at " + DateTime.Now);
            }
            else if (PhotonNetwork.connectionStateDetailed == PeerState.JoinedLobby && !bLoadingLevel)
            {
                Debug.LogError("Still in lobby with iLobbyCatch at " + iLobbyCatch + " at " + DateTime.Now);
                iLobbyCatch++;
                if (iLobbyCatch > 2)
                {
                    PhotonNetwork.Disconnect();
                    Debug.LogError("disconnecting to try and get new room list at " + DateTime.Now);
                }
            }
            else
                iLobbyCatch = 0;
            

            
            yield return new WaitForSeconds(5f);
        }
    }

    /// <summary>
    /// Posts one chat line to the REST service. The room is "RemoteMessageBox" when asked for
    /// explicitly, otherwise the current Photon room name, then sChatRoom if non-empty, then
    /// SurrealRoomName. The sender is sSender when non-empty, else SurrealPlayerName. The request
    /// starts and the method returns at once without reading the response.
    /// </summary>
    public static void InternalRESTfulChatWriter(string sChatRoom, string sSender, string sReceiver, string sMessageToBeSent) {
        string sRoomName = Hotspot.SurrealRoomName;
        string sPlayerName = Hotspot.SurrealPlayerName;

        if (sChatRoom == "RemoteMessageBox") {
            sRoomName = sChatRoom;
        } 
        else if (PhotonNetwork.room != null) {
            sRoomName = PhotonNetwork.room.name;
        } else if (sChatRoom != string.Empty) {
            sRoomName = sChatRoom;
        }

        if (sSender != string.Empty) {
            sPlayerName = sSender;
        }
        // Any message containing ":)" makes the local avatar smile briefly.
        if (sMessageToBeSent.Contains(":)")) {
            GameObject goAvatarHolder = GameObject.Find("/Avatars/" + PhotonNetwork.player.name);
            if (goAvatarHolder != null) {
                SurrealNavAgent sunaviAvi = goAvatarHolder.GetComponent<SurrealNavAgent>();
                if (sunaviAvi != null) {
                    sunaviAvi.MakeCommonFacialExpression(SurrealNavAgent.CommonFacialExpressions.smile, 1, 2, true);
                }
            }
        }

        string strChatmessageURL = AddChatMessageURL(sRoomName, sPlayerName, sReceiver, sMessageToBeSent);

        var postEvent = new WWW(strChatmessageURL);
        if (postEvent.isDone)
            Debug.Log("that was quick");
        return;
    }
    /// <summary>
    /// Defers all work to a coroutine, because the new player's avatar property and this client's
    /// own avatar may not be ready yet.
    /// </summary>
    void OnPhotonPlayerConnected(PhotonPlayer player) {
        StartCoroutine(ProcessConnectedPlayerWhenHeFullyInRoom(player));
    }
    /// <summary>
    /// Brings a newly connected player up to date. It waits until this client is in a room, the
    /// player appears in the player list, the local avatar and its animator exist, and the player's
    /// "avi" property has arrived. Then it sends the local state to that player, creates the
    /// player's avatar if missing, shares usable objects and music position (master only), and
    /// notifies PlayerConnectedFuncs.
    /// </summary>
    IEnumerator ProcessConnectedPlayerWhenHeFullyInRoom(PhotonPlayer player) {
        bool bPlayerInRoomAlready = false;
        while (PhotonNetwork.room == null) {
            yield return 0;
        }

        while (!bPlayerInRoomAlready) {
            foreach (PhotonPlayer pl in PhotonNetwork.playerList) {
                if (pl.name == player.name) {
                    bPlayerInRoomAlready = true;
                    break;
                }
            }
            if (bPlayerInRoomAlready)
                break;
            yield return 0;
        }
        while (Hotspot.hotSunavi == null)
            yield return 0;

        while (Hotspot.hotSunavi.animator == null)
            yield return 0;

        //these lines are necessary so that we get complete custom properties update from the newly connected player so we don't try to process state and time until
        //they are fully set, so we loop until our key avatar property is set.
        bool bInitialPlayerPropertiesAlreadySet = false;
        Hashtable hash = player.customProperties;
        while (!bInitialPlayerPropertiesAlreadySet) {
            yield return new WaitForSeconds(0.1f);
            if (hash.ContainsKey(SurrealNavAgent.SurrealNetworkState[SurrealNavAgent.SurrealNetworkStates.avi])) {
                break;
            }
            // Re-reads the properties every 0.1 s rather than trusting the first reference,
            // because updates may only show up through a fresh read.
            hash = player.customProperties;
        }

        // Targeted at the new player only; the receiver stores the state in its PlayerStates under
        // this client's name.
        Hotspot.Router.RPC("UpdateInitialPlayerState", player, new object[] { Hotspot.hotSunavi.CurrentState() });

        yield return new WaitForSeconds(1.0f);

        string myjson = string.Empty;
        // The rest applies only to other players; the local player's own connect event stops here.
        if (player.name != PhotonNetwork.playerName) {
            if (transform.Find("/Avatars/" + player.name) == null)
            {
                if (hash.ContainsKey(SurrealNavAgent.SurrealNetworkState[SurrealNavAgent.SurrealNetworkStates.avi]))
                    myjson = hash[SurrealNavAgent.SurrealNetworkState[SurrealNavAgent.SurrealNetworkStates.avi]] as string;
                
                if (myjson != string.Empty)
                {
                    Actor newActor = Surreal.OnNewActor(myjson);
                    if (newActor != null) {
                    }

                }
            }
            
            Transform trPlayer = transform.Find("/Avatars/" + PhotonNetwork.playerName);
            if (trPlayer != null) {
                SurrealNavAgent navi = trPlayer.gameObject.GetComponent<SurrealNavAgent>();

                // Only the master client includes the table of usable objects in the update sent
                // to the newcomer.
                if (PhotonNetwork.isMasterClient == false) {
                    navi.UpdateSpecificPlayerIfNeeded(player, null, false);
                }
                else {
                    Hashtable hashUsableObjects = navi.AddUsableObjects();
                    navi.UpdateSpecificPlayerIfNeeded(player, hashUsableObjects, true);
                }

                //if the master client connects need to send these NPC go-go song RPCs....
                if (nbcs != null && PhotonNetwork.isMasterClient) {
                    foreach (NothingButClubSongs nbc in nbcs) {
                        Hashtable hashSound = new Hashtable();
                        hashSound[0] = nbc.iLastRand;
                        hashSound[1] = nbc.auSource.timeSamples;
                        hashSound[2] = (Application.loadedLevelName + "/" + nbc.name);
                        Hotspot.Router.RPC("StringMaster", player, new object[] {hashSound});
                    }
                }

                // Listeners and the "entered the room" message only fire when the local avatar
                // exists under /Avatars.
                foreach (OnPlayerConnected playerGotOn in Hotspot.PlayerConnectedFuncs) {
                    playerGotOn.Invoke(player);
                }
                Surreal.chat.AddSystemMessage(player.name + " entered the room...");
            }
        }
    }
    /// <summary>
    /// Hides an NPC for 5 s and then brings it back. Only renderers that were enabled at the start
    /// are hidden and later re-enabled, so parts that were already hidden stay hidden. The aura is
    /// shown afterwards and then the NPC is sent to a waypoint.
    /// </summary>
    public static IEnumerator BringBackNPCToLife(GameObject goActor, SurrealNavAgent sunaviActor) {
        Renderer[] childrenRenderers = goActor.GetComponentsInChildren<Renderer>();
        List<Renderer> useRenderers = new List<Renderer>();
        foreach (Renderer r in childrenRenderers) {
            if (r.enabled) {
                useRenderers.Add(r);
                r.enabled = false;
            }
        }
        yield return new WaitForSeconds(5.0f);
        foreach (Renderer r in useRenderers) {
            // A renderer destroyed during the wait compares equal to null in Unity and is skipped;
            // the catch covers any other failure.
            try {
                if (r != null)
                    r.enabled = true;
            }
            catch {
            } //eat it if its been destroyed!
        }

        yield return sunaviActor.StartCoroutine(sunaviActor.ShowMyAura(true));

        sunaviActor.GotoNPCWayPoint(false, true, -1);

    }

    /// <summary>
    /// Removes a departed avatar after fading its aura. NPCs also get their surre restarted.
    /// Nothing happens at all when hotSunavi is null. Otherwise DismissActor runs even if no avatar
    /// with that name exists.
    /// </summary>
    public static IEnumerator SafelyDismissActor(string sName) {
        
        if (Hotspot.hotSunavi != null) {
            Transform trDismissedAvi = Hotspot.hotSunavi.transform.Find("/Avatars/" + sName);
            if (trDismissedAvi != null) {
                SurrealNavAgent sunaviDismissed = trDismissedAvi.gameObject.GetComponent<SurrealNavAgent>();
                if (sunaviDismissed != null) {
                    yield return Hotspot.hotSunavi.StartCoroutine(sunaviDismissed.ShowMyAura(false));
                    if (sunaviDismissed.bIsAnNPC) {
                        sunaviDismissed.surre.StartMe();
                    }
                }
            }

            DismissActor(sName,trDismissedAvi);
        }
        yield break;
    }

    /// <summary>
    /// Cleans up objects held by the departing avatar and then dismisses it. Each
    /// UsableObjectHandler owned by an object named sname is handled. If it is parented, its parent
    /// is destroyed, or, when SurvivesActorDisconnet is set, it is detached and told its owner is
    /// gone. If unparented, it is destroyed or notified the same way.
    /// </summary>
    private static void DismissActor(string sname,Transform trDismissedAvi) {
        // guard against possible remnant cloned player
        UsableObjectHandler[] uohs = (UsableObjectHandler[])UnityEngine.Object.FindObjectsOfType(typeof(UsableObjectHandler));
        foreach (UnityEngine.Object o in uohs) {
            if (o != null) {
                UsableObjectHandler uoh = (UsableObjectHandler)o;
                GameObject goPosessor = uoh.goObjectOwner;
                if (goPosessor != null && goPosessor.name == sname) {
                    GameObject goObject = ((UsableObjectHandler)o).gameObject;
                    
                    //NOTE YOU CAN CUSTOMIZE THIS IF THE OBJECT DOES COST LINDENS, FOR INSTANCE GIVING IT BACK TO THE STORE, THIS ALSO RELIES ON THE CLIENT
                    //TO BE HONEST.
                    if (goObject != null) {
                        if (goObject.transform.parent != null) {
                            if (uoh.SurvivesActorDisconnet == false) {
                                GameObject.Destroy(goObject.transform.parent.gameObject);
                            }
                            else {//right how this is reserved only for NPCs...
                                goObject.transform.parent = null;
                                if(uoh.ObjectOwnerDestroyed != null)
                                    uoh.ObjectOwnerDestroyed();//set this up so it happens BEFORE the dismissal...the handler in the component will deal with this...
                            }
                        }
                        else {
                            if (uoh.SurvivesActorDisconnet == false) {
                                GameObject.Destroy(goObject);
                            }
                            else {
                                if (uoh.ObjectOwnerDestroyed != null)
                                    uoh.ObjectOwnerDestroyed();//set this up so it happens BEFORE the dismissal...the handler in the component will deal with this...
                            }
                        }
                    }
                }
            }
        }

        // The warning is logged whenever a transform was passed in, i.e. whenever the avatar was
        // found before dismissal.
        Surreal.DismissActor(sname);
        if (trDismissedAvi != null)
        {
            Debug.LogWarning(sname + ": Dismiss failed (possible create error),deleting anyway");
        }
    }

    /// <summary>
    /// Forgets the departed player's state and dismisses its avatar. Only the master frees that
    /// player's avatar slot in the room properties, so slot bookkeeping depends on a master being
    /// present.
    /// </summary>
    void OnPhotonPlayerDisconnected(PhotonPlayer player) {
        if (player.name != PhotonNetwork.player.name) {
            PlayerStates.Remove(player.name);

            StartCoroutine(SafelyDismissActor(player.name));
            if (PhotonNetwork.isMasterClient) {
                SetAvatarBusyStatus(player.name, false);
            }
        }
    }
    /// <summary>
    /// Resets per-room state so the next join starts clean. The sound arrays are re-found in
    /// OnJoinedRoom and OnLevelWasLoaded.
    /// </summary>
    void OnLeftRoom() {
        Hotspot.bInRoom = false;
        bDateTimeSynched = false;
        nbcs = null;
        rsps = null;
        PlayerStates.Clear();
    }
    void OnReceivedRoomList() {
        Hotspot.bInRoom = false;
    }
    public void OnDisconnected() {
        Debug.LogWarning("got disconnected from chat app! at " + System.DateTime.Now);
    }
    /// <summary>
    /// Subscribes in one call to a channel per FBRouter friend name plus any channels Subscribe
    /// queued before chat connected. Subscribe is skipped when both lists are empty.
    /// </summary>
    public void OnConnected() {
        //get list of facebook friends...
        Debug.LogWarning("processing connected to chat at " + System.DateTime.Now);
        List<string> lchannels = new List<string>();

        foreach (FBRouter.Friend fr in FBRouter.FBFriendsList.data) {
            lchannels.Add(fr.name);
        }
        if (Hotspot.PhotonChatChannels != null)
            lchannels.AddRange(Hotspot.PhotonChatChannels);
        if (lchannels.Count > 0)
            Hotspot.PhotonChatClient.Subscribe(lchannels.ToArray());
        return;
    }

    public void OnChatStateChange(ExitGames.Client.Photon.Chat.ChatState chatState) {
        Debug.LogWarning("chat state is " + chatState + " at " + System.DateTime.Now);
    }

    public void OnUnsubscribed(string[] channels) {
        Debug.LogWarning("unsubscribing " + channels.Length + " channels");
        return;
    }

    /// <summary>
    /// senders and messages are parallel arrays; entry i of each belongs to the same message.
    /// </summary>
    public void OnGetMessages(string channelName, string[] senders, object[] messages) {
        for (int i = 0; i < senders.Length; i++) {
            Surreal.chat.AddChatMessage(senders[i], messages[i].ToString());
        }
    }

    /// <summary>
    /// Handles private chat. Messages from this client's own user id are ignored. The two remote
    /// message box prefixes carry JSON records; "Surreal:" lines become system messages, and
    /// anything else is shown as normal chat. The colon in "RemoteShowMessageBox:" keeps it from
    /// matching "RemoteShowMessageBoxResponseReceiver:", whose next character is 'R'.
    /// </summary>
    public void OnPrivateMessage(string sender, object message, string channelName) {
        Debug.LogWarning("Message from:" + sender + " was " + message + " on channel " + channelName);
        if (sender != Hotspot.PhotonChatClient.UserId) {
            string strMessage = (string)message;
            if (strMessage.StartsWith("RemoteShowMessageBox:") || strMessage.StartsWith("RemoteShowMessageBoxResponseReceiver:")) {
                Debug.LogWarning("got remote message box action!");
                if (strMessage.StartsWith("RemoteShowMessageBox:")) {
                    string strJson = strMessage.Substring("RemoteShowMessageBox:".Length);
                    Debug.LogWarning("Actual message was " + strJson + " at " + DateTime.Now);
                    JsonReader jrtemp = new JsonReader(strJson);
                    RemoteMessageBoxRecord rmbRecord = jrtemp.Deserialize<RemoteMessageBoxRecord>();
                    if (rmbRecord != null) {
                        // Prefixes the sender so RemoteShowMessageBox's chat path (phInfo null)
                        // can split the sender from the title at ":-".
                        rmbRecord.remoteTitle = rmbRecord.remotePlayer + ":-" + rmbRecord.remoteTitle;
                        RemoteShowMessageBox(rmbRecord.remoteTitle, rmbRecord.remoteMessage, rmbRecord.freeform, rmbRecord.confirm, rmbRecord.question, rmbRecord.buttons, null);
                    }
                    else {
                        Debug.LogWarning("failed to deserialize RMB!!!");
                    }
                }
                else {
                    string strJson = strMessage.Substring("RemoteShowMessageBoxResponseReceiver:".Length);
                    JsonReader jrtemp = new JsonReader(strJson);
                    RemoteMessageBoxResponseReceiverRecord rmbrrRecord = jrtemp.Deserialize<RemoteMessageBoxResponseReceiverRecord>();
                    if (rmbrrRecord != null) {
                        // Passes null phInfo so the receiver takes the responder's name from the
                        // key.
                        RemoteShowMessageBoxResponseReceiver(rmbrrRecord.remoteKey, rmbrrRecord.iChoice, null);
                    }
                }
            }
            else {
                if (strMessage.StartsWith("Surreal:"))
                    Surreal.chat.AddSystemMessage(strMessage);
                else
                    Surreal.chat.AddChatMessage(sender, strMessage);
            }

        }


        return;
    }

    public void OnSubscribed(string[] channelNames, bool[] subscribed) {
        Debug.LogWarning("Subscribed to " + channelNames[0] + " at " + DateTime.Now);
    }

    public void OnStatusUpdate(string playerName, int iNewStatus, bool bGotMessage, object message) {
        Debug.LogWarning("got status update for " + playerName);
        return;
    }
    /// <summary>
    /// Publishes the current room name and FBRouter user id as the chat online-status message, so
    /// chat contacts can see where this user is. Does nothing outside a room.
    /// </summary>
    public static void SetCurrentSession() {
        if (PhotonNetwork.room != null) {
            ChatSessionFBMapping csfbm = new ChatSessionFBMapping();
            csfbm.RoomName = PhotonNetwork.room.name;
            csfbm.FBUserID = FBRouter.fbAuth.authResponse.userID;
            string sCurrentSessionInfo = JsonWriter.Serialize(csfbm);
            Hotspot.PhotonChatClient.SetOnlineStatus(ChatUserStatus.Online, sCurrentSessionInfo);
        }
    }
    /// <summary>
    /// Subscribes immediately when chat is connected to the front end. Otherwise it queues the name
    /// in PhotonChatChannels for OnConnected to subscribe later. A missing chat client only logs.
    /// </summary>
    public static void Subscribe(string chatName) {
        Debug.LogError("attempting to subscribe to: " + chatName + " at " + DateTime.Now);
        if (Hotspot.PhotonChatClient != null) {
            if (Hotspot.PhotonChatClient.State == ChatState.ConnectedToFrontEnd) {
                string[] channels = new string[1];
                channels[0] = chatName;
                Debug.LogWarning("subscribing to " + channels[0] + " at " + DateTime.Now);
                Hotspot.PhotonChatClient.Subscribe(channels);
            }
            else {
                Debug.LogWarning("adding chat channel " + chatName + " to channel list at " + DateTime.Now);
                Hotspot.PhotonChatChannels.Add(chatName);
            }
        }
        else {
            Debug.LogError("PhotonChatClient is NULL!!! at " + DateTime.Now);
        }
    }
    /// <summary>
    /// Sends to the public chat channel named after the current Photon room, after keyword
    /// processing by the local avatar when there is one. Outside a room or without a chat client,
    /// it logs at most.
    /// </summary>
    public static void SendChatMessage(string sMessageToBeSent) {
        string sFormattedMessage = sMessageToBeSent;
        if (Hotspot.hotSunavi != null) {
            sFormattedMessage = Hotspot.hotSunavi.ProcessChatKeywords(sMessageToBeSent);
        }
        if (Hotspot.PhotonChatClient != null) {
            if (PhotonNetwork.room != null) {
                if (Hotspot.PhotonChatClient.PublishMessage(PhotonNetwork.room.name, sFormattedMessage) == false) {
                    Debug.LogError("failed to send chat message in room " + PhotonNetwork.room.name + "message was " + sMessageToBeSent + " at " + System.DateTime.Now);
                    Surreal.chat.AddSystemMessage("Sorry, chat is temporarily not available...");
                    // On failure, logs the channels the chat client believes it is subscribed to,
                    // to show whether the room channel is missing.
                    foreach (string chatname in Hotspot.PhotonChatClient.PublicChannels.Keys) {
                        Debug.LogWarning("chat channel " + chatname + " should be available at " + System.DateTime.Now);
                    }
                }
                else
                    Debug.LogError("Wrote chat message " + sFormattedMessage + "  to " + PhotonNetwork.room.name + " at " + DateTime.Now);
            }
            else {
                Debug.LogError("is our room EMPTY at " + DateTime.Now);
            }
        }
    }
    /// <summary>
    /// Sends a private chat message to sReceiver. A failed send is reported in the local chat
    /// window.
    /// </summary>
    public static void SendChatMessage(string sReceiver, string sMessageToBeSent) {
        string sFormattedMessage = sMessageToBeSent;
        if (Hotspot.hotSunavi != null) {
            sFormattedMessage = Hotspot.hotSunavi.ProcessChatKeywords(sFormattedMessage);
        }
        if (Hotspot.PhotonChatClient.SendPrivateMessage(sReceiver, sMessageToBeSent) == false) {
            Debug.LogError("failed in sending private message to " + sReceiver + " at " + System.DateTime.Now);
            Surreal.chat.AddSystemMessage("Sorry, chat is temporarily not available...");
        }
    }
    /// <summary>
    /// Disconnects chat and drops the first queued channel whose name contains the current scene
    /// name, so the next connect does not resubscribe the old room channel.
    /// </summary>
    public void ResetChatConnection() {
        if (Hotspot.PhotonChatClient != null) {
            Hotspot.PhotonChatClient.Disconnect();
        }
        //get rid of the room chat
        string strRemove = string.Empty;
        foreach (string ch in PhotonChatChannels) {
            if (ch.Contains(Application.loadedLevelName)) {
                strRemove = ch;
                break;
            }
        }
        if (strRemove != string.Empty) {
            PhotonChatChannels.Remove(strRemove);
        }
    }
    /// <summary>
    /// Creates and connects the chat client on first use. Later calls do nothing if it is already
    /// connected to the front end, and reconnect otherwise. The chat user id is the Photon player
    /// name and the chat version is "1.0".
    /// </summary>
    public void ConnectToChat() {
        Debug.LogWarning("Attempting connect to chat, PhotonChatClient is " + Hotspot.PhotonChatClient + " at " + System.DateTime.Now);
        if (Hotspot.PhotonChatClient == null) {
            Hotspot.PhotonChatClient = new ChatClient(this, ConnectionProtocol.Udp);
            if (Hotspot.PhotonChatClient != null) {
                Debug.LogWarning("connecting to chat as " + PhotonNetwork.playerName + " at " + System.DateTime.Now);
                Hotspot.PhotonChatClient.Connect(Hotspot.ChatAppID, "1.0", new ExitGames.Client.Photon.Chat.AuthenticationValues(PhotonNetwork.playerName));
            }
            else {
                Debug.LogError("new chat client failed!!! at " + System.DateTime.Now);
            }
        }
        else if (Hotspot.PhotonChatClient.State == ChatState.ConnectedToFrontEnd) {
            Debug.LogError("Already connected to PhotonChat at " + System.DateTime.Now);
        }
        else
        {
            Hotspot.PhotonChatClient.Connect(Hotspot.ChatAppID, "1.0", new ExitGames.Client.Photon.Chat.AuthenticationValues(PhotonNetwork.playerName));
        }

    }
    /// <summary>
    /// Service() must be called regularly to send and receive chat traffic and to raise the
    /// listener callbacks.
    /// </summary>
    void Update() {
        if (Hotspot.PhotonChatClient != null) {
            Hotspot.PhotonChatClient.Service();
            
        }
    }
    void OnReceivedRoomListUpdate() {
        Hotspot.bInRoom = false;
        OnReceivedRoomList();
    }
    
    #region proxyconnecttophoton
    void OnMasterClientSwitched(PhotonPlayer player) {
        return;
    }

    /// <summary>
    /// Publishes the local avatar description as the "avi" player property, which other clients
    /// wait for before creating this player's avatar. It then leaves any half-joined room and
    /// connects chat.
    /// </summary>
    void OnConnectedToPhoton() {
        Hashtable playerdata = new Hashtable();
        if (HotelServices.AvatarJson != string.Empty &&
            HotelServices.AvatarJson != null) {
            string sJson = HotelServices.AvatarJson;
            JsonReader jrtemp = new JsonReader(sJson);
            AvatarDetails.AvatarDetail ad = jrtemp.Deserialize<AvatarDetails.AvatarDetail>();
            // With a Fuse avatar selected, the heritage and gender are overridden. A preselected
            // name decides gender by the substring "female": "vr_leap_female_04" gives female,
            // "vr_leap_male_05" gives male. Without one, the test-user gender picks a fixed
            // default body.
            if (AssetLoaderOptions.FuseAvatarSelected == true) {
                if (Actor.PreselectedVRAvi != string.Empty) {
                    ad.heritage = "fuse-" + Actor.PreselectedVRAvi;
                    ad.gender = Actor.PreselectedVRAvi.Contains("female") ? "female" : "male";
                }
                else {
                    if (AssetLoaderOptions.TestUserGenderStatic == "male") {
                        ad.gender = "male";
                        ad.heritage = "fuse-vr_leap_male_05";
                    }
                    else {
                        ad.gender = "female";
                        ad.heritage = "fuse-vr_leap_female_04";
                    }
                }
                AssetLoaderOptions.TestUserGenderStatic = ad.gender;
                if (Actor.PreselectedVRAvi != string.Empty) {
                    ad.name = Actor.PreselectedVRAvi;
                }
                // Tracked when an OVR tracker object exists or the VR device family contains
                // "oculus". The second line then requires the tracker to be enabled or present, or
                // the family to be Oculus.
                ad.bTracked = (OVRManager.tracker != null) || (VRDevice.family.ToLower().Contains("oculus"));
                if (ad.bTracked == true)
                    ad.bTracked = (OVRManager.tracker.isEnabled == true) || (OVRManager.tracker.isPresent == true) || (VRDevice.family.ToLower().Contains("oculus"));
                sJson = JsonWriter.Serialize(ad);
            }
            playerdata.Add(SurrealNavAgent.SurrealNetworkState[SurrealNavAgent.SurrealNetworkStates.avi], sJson);
            PhotonNetwork.player.SetCustomProperties(playerdata);
        }

        if (PhotonNetwork.room != null && PhotonNetwork.connectionStateDetailed != PeerState.Joined) {
            PhotonNetwork.LeaveRoom();
        }
        ConnectToChat();
    }

    /// <summary>
    /// Handles a lost connection. It leaves a room that was not fully joined and deletes its
    /// session name. It restarts the room cast unless a cast is running or a loader scene is open,
    /// so the new cast waits for reconnection on its own. Then it tells listeners the network is
    /// down.
    /// </summary>
    void OnDisconnectedFromPhoton() {
        bDateTimeSynched = false;
        if (PhotonNetwork.room != null && PhotonNetwork.connectionStateDetailed != PeerState.Joined) {
            StartCoroutine(HotelServices.DeleteAvatarSessionName(PhotonNetwork.playerName, PhotonNetwork.room.name));
            PhotonNetwork.LeaveRoom();
        }
        string sClean = Application.loadedLevelName.ToLower();
        if (sClean != "assetloader" && sClean != "logoplayer" && sClean != "creation" && bProcessingCast == false) {
            StartCoroutine(RoomCastProcessor(Application.loadedLevelName));
        }
        try {

            // A listener that throws stops the loop and the remaining listeners are not called;
            // the exception is swallowed.
            foreach (OnNetworkStatus pStatus in Hotspot.NotificationFuncs) {
                pStatus(false);
            }
        }
        catch {
        }
    }
    void OnApplicationQuit() {
        //if you are aiming for just-in-time cleansing of "personal" avatars, you might want to hook in here to use "LastMinuteDelete()"
        HotelServices.LastMinuteDelete();
        if (Hotspot.PhotonChatClient != null) {
            Hotspot.PhotonChatClient.Disconnect();
        }
        Hotspot.bInRoom = false;
    }
    /// <summary>
    /// A failed connect gets the same handling as a disconnect.
    /// </summary>
    void OnFailedToConnectToPhoton(System.Object parameters) {
        OnDisconnectedFromPhoton();
    }
    void OnPhotonInstantiate() {

    }
    /// <summary>
    /// Sets up an NPC once its agent and animator exist and the client is in a room, polling every
    /// frame. The master writes the NPC's JSON into the room properties and adds its name to the
    /// "npcs" list. Other clients read the NPC's stored animator state from the room properties and
    /// jump to it.
    /// </summary>
    IEnumerator ProcessNPCInitializationWhenReady(GameObject goNewNPC, string pljson, int iNPCCount) {
        bool bPlayerFullyThere = false;
        SurrealNavAgent sunaviNew = null;
        Animator aniNew = null;
        if (goNewNPC == null) {
            Debug.LogWarning("shouldn't get to ProcessNPCInitialization with empty goNewNPC, quitting at " + DateTime.Now);
            yield break;
        }

        while (!bPlayerFullyThere) {
            yield return 0;
            if (PhotonNetwork.room == null) {
            }
            else {
                if (sunaviNew == null)
                    sunaviNew = goNewNPC.GetComponent<SurrealNavAgent>();

                if (sunaviNew != null && aniNew == null)
                    aniNew = goNewNPC.GetComponent<Animator>();

                if (aniNew == null || sunaviNew == null)
                    continue;

                bPlayerFullyThere = true;
                break;
            }
        }

        if (goNewNPC != null) {
            if (PhotonNetwork.room != null) {

                Hashtable hashCustomProperties = PhotonNetwork.room.customProperties;

                Hashtable hashNPCProps = null;
                if (PhotonNetwork.room != null) {
                    if (hashCustomProperties == null) {
                        hashCustomProperties = new Hashtable();
                    }
                    if (hashCustomProperties.ContainsKey(goNewNPC.name)) {
                        hashNPCProps = (Hashtable)hashCustomProperties[goNewNPC.name];
                    }
                    else
                        hashNPCProps = new Hashtable();
                }

                if (hashNPCProps == null) {
                    Debug.LogWarning("Unable to create hashtable for NPC, quitting at " + DateTime.Now);
                    yield break;
                }
                if (hashCustomProperties == null) {
                    Debug.LogWarning("Unable to get room custom properties, quitting at " + DateTime.Now);
                    yield break;
                }
                if (PhotonNetwork.isMasterClient) {
                    string sKey = SurrealNavAgent.SurrealNetworkState[SurrealNavAgent.SurrealNetworkStates.avi];
                    hashNPCProps[sKey] = pljson;

                    hashCustomProperties[goNewNPC.name] = hashNPCProps;

                    // iNPCCount 0 restarts the comma list, so a cast creating NPCs "a" then "b"
                    // with counts 0 and 1 ends with "a,b" rather than appending to a stale list.
                    // Callers passing -1 always append.
                    if (!hashCustomProperties.ContainsKey(SurrealNavAgent.SurrealNetworkState[SurrealNavAgent.SurrealNetworkStates.npcs]) ||
                        iNPCCount == 0) {
                        hashCustomProperties[SurrealNavAgent.SurrealNetworkState[SurrealNavAgent.SurrealNetworkStates.npcs]] = goNewNPC.name;
                    }
                    else
                        hashCustomProperties[SurrealNavAgent.SurrealNetworkState[SurrealNavAgent.SurrealNetworkStates.npcs]] =
                            hashCustomProperties[SurrealNavAgent.SurrealNetworkState[SurrealNavAgent.SurrealNetworkStates.npcs]] + "," + goNewNPC.name;

                    // Cleared again in OnPhotonCustomRoomPropertiesChanged when the room reports a
                    // change.
                    bUpdatingProperties = true;
                    SetCustomRoomProperties(hashCustomProperties);
                }
                else if (hashCustomProperties.ContainsKey(goNewNPC.name)) {
                    hashNPCProps = (Hashtable)hashCustomProperties[goNewNPC.name];
                    if (hashNPCProps == null) {
                        Debug.LogWarning("NPC " + goNewNPC.name + " did not have custom NPC props! at " + System.DateTime.Now);
                        yield break;
                    }
                    // The stored state, time and "time" keys must all be present, since the casts
                    // throw on a missing key. Elapsed network time is added to the stored time:
                    // time 0.3 written at PhotonNetwork.time 100.0 and read at 102.5 gives 2.8,
                    // which is passed to Animator.Play as the normalized time.
                    int iState = (int)hashNPCProps[SurrealNavAgent.SurrealNetworkState[SurrealNavAgent.SurrealNetworkStates.basegamecontrolstate]];
                    float fTime = (float)hashNPCProps[SurrealNavAgent.SurrealNetworkState[SurrealNavAgent.SurrealNetworkStates.basegamecontroltime]];
                    fTime += (float)(PhotonNetwork.time - (double)hashNPCProps["time"]);
                    SurrealNavAgent sunavi = goNewNPC.GetComponent<SurrealNavAgent>();
                    if (sunavi != null && hashNPCProps.ContainsKey("CurrentInteractorPath")) {
                        string FullInteractorPath = (string)hashNPCProps["CurrentInteractorPath"];
                        if (FullInteractorPath != null && FullInteractorPath != string.Empty) {
                            Transform trInteractor = transform.Find(FullInteractorPath);
                            if (trInteractor != null) {
                                sunavi.SetCurrentInteractor(trInteractor);
                            }
                        }
                    }

                    if (aniNew != null) {
                        aniNew.Play(iState, 0, fTime);
                    }
                }
            }
        }
    }
    /// <summary>
    /// Creates an NPC from its JSON only when no /Avatars child with its lowercased name exists,
    /// and starts its network initialization. Returns the new GameObject, or null when it already
    /// existed or creation failed.
    /// </summary>
    GameObject CreateNewNPCIfNeeded(string npcName, string pljson, string source, int iNPCCount) {
        bool bnew = false;
        GameObject goNewNPC = null;
        if (transform.Find("/Avatars/" + npcName.ToLower()) == null) {
            Actor newActor = Surreal.OnNewActor(pljson);
            if (newActor != null) {
                StartCoroutine(ProcessNPCInitializationWhenReady(newActor.go, pljson, iNPCCount));
                goNewNPC = newActor.go;
            }
            bnew = (newActor != null);
        }
        return goNewNPC;
    }
    /// <summary>
    /// Creates a remote player's avatar from its "avi" player property when none exists yet.
    /// Returns null when the avatar already exists, the property has not arrived, or creation
    /// failed.
    /// </summary>
    GameObject CreateNewActorIfNeeded(PhotonPlayer pl, string source) {
        bool bnew = false;
        GameObject goNewActor = null;
        if (transform.Find("/Avatars/" + pl.name) == null) {//player hasn't created avatar yet
            Hashtable playerprops = pl.customProperties;
            if (playerprops.ContainsKey(SurrealNavAgent.SurrealNetworkState[SurrealNavAgent.SurrealNetworkStates.avi])) {
                string myjson = playerprops[SurrealNavAgent.SurrealNetworkState[SurrealNavAgent.SurrealNetworkStates.avi]] as string;
                Actor newActor = Surreal.OnNewActor(myjson);
                if (newActor != null) {
                    bnew = true;
                    goNewActor = newActor.go;
                }
            }
        }
        return goNewActor;
    }

    /// <summary>
    /// Draws a four-digit universe suffix. The global Unity random seed is replaced with the hash
    /// of level and player name plus the current ticks truncated to int. Range(0, 9999) yields 0 to
    /// 9998 and "D4" pads it, so 42 becomes "0042". The do-while runs its body once: each room
    /// whose name ends with the current suffix triggers a fresh draw, and later rooms are checked
    /// against the new suffix.
    /// </summary>
    private string GenerateRandomUniverse(RoomInfo[] rooms, string ExpectedLevelName, string PlayerName)
    {
        UnityEngine.Random.seed = UnityEngine.Animator.StringToHash(ExpectedLevelName + PlayerName)+(int)System.DateTime.Now.Ticks;
        string sRetVal = UnityEngine.Random.Range(0, 9999).ToString("D4");
        if (rooms == null)
            return sRetVal;

        bool bAnOldOne = true;
        int iFailureCount = 0;
        do
        {
            foreach (RoomInfo room in rooms)
            {
                if (room.name.EndsWith(sRetVal))
                {
                    iFailureCount++;
                    sRetVal = UnityEngine.Random.Range(0, 9999).ToString("D4");
                }
            }

            bAnOldOne = false;
        } while (bAnOldOne && iFailureCount < 100);
        return sRetVal;

    }
    /// <summary>
    /// Counts listed rooms, of any place type, whose names end with the given universe suffix. Null
    /// gives 0.
    /// </summary>
    private int UniverseFullnessMeasure(RoomInfo[] rooms, string ProposedUniverseName)
    {
        int iRetVal = 0;
        if (rooms != null)
        {
            foreach (RoomInfo room in rooms)
            {
                if (room.name.EndsWith(ProposedUniverseName))
                    iRetVal++;
            }
        }

        return iRetVal;
    }
    /// <summary>
    /// A universe is available when fewer than AvatarsPerRoom listed rooms share its suffix and
    /// none of them, nor the tested room, has the local avatar's slot marked busy. With
    /// AvatarsPerRoom 4, rooms "Lobby_0042", "Pool_0042", "Bar_0042" and "Spa_0042" make "0042"
    /// unavailable. A null room list counts as available.
    /// </summary>
    private bool IsUniverseAvailable(RoomInfo[] rooms, RoomInfo RoomBeingTested)
    {
        bool bAvailable = true;
        if (rooms == null)
            return bAvailable;

        int iInstanceCount = 0;
        // Takes the text after the last '_', e.g. "Lobby_0042" gives "0042". Names without '_' use
        // the whole name.
        string sUniverse = RoomBeingTested.name.Substring(RoomBeingTested.name.LastIndexOf('_') + 1);
        foreach (RoomInfo room in rooms)
        {
            if (room.name.EndsWith(sUniverse))
            {
                iInstanceCount++;
                if (iInstanceCount >= AvatarsPerRoom)
                {
                    bAvailable = false;
                    break;
                }


            }
            if (room.name.EndsWith(sUniverse) && IsAvatarBusyForRoom(room))
            {
                bAvailable = false;
                break;
            }
        }
        if (bAvailable)
            bAvailable = iInstanceCount < AvatarsPerRoom && !IsAvatarBusyForRoom(RoomBeingTested);

        return bAvailable;

    }
    /// <summary>
    /// Finds or creates this scene's Photon room and populates it. It waits out level loading, a
    /// connection and the lobby, then picks a room: the remembered shared universe if it is recent,
    /// otherwise another room of the same place with a free universe, otherwise a newly created
    /// one. After the join is confirmed, it creates NPCs and other players' avatars, waits for them
    /// to settle, clears bProcessingCast and notifies the network listeners. Timeouts send it back
    /// to the start of the outer loop.
    /// </summary>
    IEnumerator RoomCastProcessor(string ExpectedLevelName) {
        // If the scene changes during loading, the new name is adopted and the wait ends. If
        // bLoadingLevel is still true at that point, the cast below is skipped entirely.
        while (bLoadingLevel) {
            if (ExpectedLevelName != Application.loadedLevelName) {
                ExpectedLevelName = Application.loadedLevelName;
                break;
            }
            yield return new WaitForSeconds(0.1f);
        }

        if (bLoadingLevel == false) {
            bProcessingCast = true;
            bPlacedEveryoneElse = false;
            bool bRoomIsActualRoom = false;
            float fRoomCastFloatTime = Time.time;
            // The whole selection repeats until a room is confirmed; the timeout paths further
            // down continue here.
            while (!bRoomIsActualRoom) {
                yield return 0;
                float fTimeNotConnectedToPhoton = Time.time;
                if (Time.time - fRoomCastFloatTime > 1.0f) {
                    fRoomCastFloatTime = Time.time;
                }

                while (PhotonNetwork.connectionState != ConnectionState.Connected) {
                    yield return 0;
                    if (Time.time - fTimeNotConnectedToPhoton > 1.0f) {
                        fTimeNotConnectedToPhoton = Time.time;
                    }
                }

                fTimeNotConnectedToPhoton = Time.time;
                // In offline mode the lobby wait is skipped.
                while (PhotonNetwork.connectionStateDetailed != PeerState.JoinedLobby && !PhotonNetwork.offlineMode) {
                    yield return 0;
                    if (Time.time - fTimeNotConnectedToPhoton > 1.0f) {
                        fTimeNotConnectedToPhoton = Time.time;
                    }
                }

                // The scene changed while waiting. The cast is abandoned after disconnecting, and
                // reconnection is left to ConnectToPhoton.
                if (Application.loadedLevelName != ExpectedLevelName) {
                    PhotonNetwork.Disconnect();
                    break;
                }

                // Unowned scenes use the scene name. Owned ones append the visited user, or else
                // the local FBRouter user id: scene "Lobby" visiting "xyz" gives "Lobby_xyz",
                // which later becomes "Lobby_xyz_0042".
                if (Application.loadedLevelName != string.Empty) {
                    if (!HotelServices.IsSessionOwned(Application.loadedLevelName)) {
                        SurrealRoomName = Application.loadedLevelName;
                    }
                    else if (HotelServices.UserToVisit != string.Empty) {
                        SurrealRoomName = Application.loadedLevelName + "_" + HotelServices.UserToVisit;
                    }
                    else
                        SurrealRoomName = Application.loadedLevelName + "_" + FBRouter.fbAuth.authResponse.userID;
                }
                string SharedUniverse = string.Empty;
                string RoomNameToCreate = SurrealRoomName;
                bool bComesFromSharedUniverse = false;
                RoomInfo Destination = null;
                string LatestName = string.Empty;
                bool bRoomCreationOrJoiningSucceeded = false;
                RoomInfo[] rooms = PhotonNetwork.GetRoomList();
                bool bPotentialRoomExists = false;
                bool bAvailableRoomExists = false;

                // The stored value is "<yyyyMMddHHmmss timestamp>_<universe>" and its universe is
                // reused only within one hour. bComesFromSharedUniverse is set whenever the key
                // exists, even when the value is stale. A timestamp not in that exact format makes
                // ParseExact throw.
                if (PlayerPrefs.HasKey("SharedUniverse"))
                {
                    string[] SharedUniverseDate = PlayerPrefs.GetString("SharedUniverse").Split('_');
                    if (SharedUniverseDate.Length == 2)
                    {
                        TimeSpan tsp = (DateTime.Now - DateTime.ParseExact(SharedUniverseDate[0], "yyyyMMddHHmmss", null));
                        if (tsp.TotalHours <= 1)
                            SharedUniverse = SharedUniverseDate[1];
                    }
                    bComesFromSharedUniverse = true;
                }

                if (SharedUniverse == null || SharedUniverse == string.Empty)
                {
                    SharedUniverse = GenerateRandomUniverse(rooms, ExpectedLevelName, PhotonNetwork.player.name);
                }
                // e.g. SurrealRoomName "Lobby" and universe "0042" give "Lobby_0042".
                RoomNameToCreate = RoomNameToCreate + "_" + SharedUniverse;
                int iFullnessMeasure = UniverseFullnessMeasure(rooms, SharedUniverse);
                if (rooms != null) {
                    foreach (RoomInfo room in rooms) {
                        // Exact name match. If the local avatar's slot there is free, the room
                        // counts as existing and is joined only when it is not full and the
                        // universe came from the saved preference. If the slot is busy, a new
                        // universe is drawn instead.
                        if (room.name == RoomNameToCreate) {//if any instance is busy or full stake out a universe
                            if (!IsAvatarBusyForRoom(room))
                            {
                                bPotentialRoomExists = true;
                                if (room.playerCount < room.maxPlayers && bComesFromSharedUniverse)
                                {
                                    Destination = room;
                                    break;
                                }
                            }
                            else
                            {
                                SharedUniverse = GenerateRandomUniverse(rooms, ExpectedLevelName, PhotonNetwork.player.name);
                                RoomNameToCreate = SurrealRoomName + "_" + SharedUniverse;
                            }
                        }
                        else if (room.name.StartsWith(SurrealRoomName)) {//it's the right place type
                            if (room.playerCount < room.maxPlayers && iFullnessMeasure==0)
                            {
                                ExitGames.Client.Photon.Hashtable hashit = room.customProperties;
                                if (IsUniverseAvailable(rooms, room))
                                {
                                    Destination = room;
                                    break;
                                }
                            }
                        }
                    }
                }

                // No room chosen: create one. A fresh universe is drawn first when a room with the
                // proposed name already exists, so the create does not collide with it.
                if (Destination == null) {
                    if (bPotentialRoomExists)
                    {
                        SharedUniverse = GenerateRandomUniverse(rooms, ExpectedLevelName, PhotonNetwork.player.name);
                        RoomNameToCreate = SurrealRoomName + "_" + SharedUniverse;
                    }
                    //aint found a room to use yet, make one
                    RoomOptions roDefault = new RoomOptions()
                    {//this ensures the room will be listed in the lobby
                        customRoomProperties = new ExitGames.Client.Photon.Hashtable()
                                               {
                                                   { "C0", string.Empty },
                                                   { "C1", string.Empty },
                                                   { "C2", string.Empty },
                                                   { "C3", string.Empty },
                                                   { "C4", string.Empty },
                                                   { "C5", string.Empty },
                                                   { "C6", string.Empty },
                                                   { "C7", string.Empty },
                                                   { "C8", string.Empty },
                                                   { "C9", string.Empty }
                                               },
                        maxPlayers = AvatarsPerRoom
                    };

                    // this makes the custom room properties available in the lobby
                    roDefault.customRoomPropertiesForLobby = new string[] { "C0", "C1", "C2", "C3", "C4", "C5", "C6", "C7", "C8", "C9" };
                    // On a false result a single retry is made with a fresh universe.
                    bRoomCreationOrJoiningSucceeded = PhotonNetwork.CreateRoom(RoomNameToCreate, roDefault, null);
                    if (!bRoomCreationOrJoiningSucceeded)
                    {
                        SharedUniverse = GenerateRandomUniverse(rooms, ExpectedLevelName, PhotonNetwork.player.name);
                        RoomNameToCreate = SurrealRoomName + "_" + SharedUniverse;
                        bRoomCreationOrJoiningSucceeded = PhotonNetwork.CreateRoom(RoomNameToCreate, roDefault, null);

                    }

                }
                else {
                    RoomNameToCreate = Destination.name;
                    bRoomCreationOrJoiningSucceeded = PhotonNetwork.JoinRoom(Destination.name);
                }

                if (bRoomCreationOrJoiningSucceeded == false)
                {
                    // Failure disconnects. The polling below then runs out and the outer loop
                    // starts over by waiting for a new connection.
                    PhotonNetwork.Disconnect();
                }
                else
                {
                    //persist the "this will be new universe" info a short time in case we get joined by all 4 members in same second...
                    SharedUniverse = RoomNameToCreate.Substring(RoomNameToCreate.LastIndexOf('_') + 1);
                    string s0LatestPlace = "SharedUniverse";
                    PlayerPrefs.SetString(s0LatestPlace, DateTime.Now.ToString("yyyyMMddHHmmss") + "_" + SharedUniverse);

                }

                fRoomCastFloatTime = Time.time;
                int iCatch = 0;
                // Polls up to 101 times at 0.1 s, about 10 s, for a joined room whose name
                // contains the scene name. A run ending with iCatch at 100 or more restarts the
                // outer loop.
                while (!bRoomIsActualRoom && iCatch<101) {
                    bRoomIsActualRoom = (PhotonNetwork.room != null && PhotonNetwork.connectionStateDetailed == PeerState.Joined);
                    if (bRoomIsActualRoom) {
                        try {
                            bRoomIsActualRoom = PhotonNetwork.room.ToString().Contains(Application.loadedLevelName);
                        }
                        catch {
                            bRoomIsActualRoom = false;
                        }
                    }
                    yield return new WaitForSeconds(0.1f);
                    iCatch = iCatch + 1;
                    if (Time.time - fRoomCastFloatTime > 1.0f) {
                        fRoomCastFloatTime = Time.time;
                    }

                    if (iCatch > 100) {
                        Debug.LogWarning("RoomCastProcessor: failed to connect to room in IsInActualRoom at " + System.DateTime.Now);
                    }
                }

                if (iCatch >= 100) {
                    continue;
                }
                fTimeNotConnectedToPhoton = Time.time;

                iCatch = 0;
                // Second wait for the detailed Joined state, with the same budget and the same
                // restart on timeout.
                while (PhotonNetwork.connectionStateDetailed != PeerState.Joined && iCatch<101) {
                    yield return new WaitForSeconds(0.1f);
                    if (Time.time - fTimeNotConnectedToPhoton > 1.0f) {
                        fTimeNotConnectedToPhoton = Time.time;
                    }
                    iCatch++;

                    if (iCatch > 100) {
                        Debug.LogWarning("RoomCastProcessor: failed to actually join at " + System.DateTime.Now);
                    }
                }

                if (iCatch >= 100) {
                    continue;
                }

                // Voice, Leap streams, the welcome line and session registration start only once
                // the join is confirmed.
                StartCoroutine(CreateVoiceChatAndAuxilariesIfPossibile());

                if (Surreal.chat != null)
                    Surreal.chat.AddSystemMessage("Hey there "+FBRouter.SuggestedAvatarName+", welcome to Surreal...");

                StartCoroutine(HotelServices.SetAvatarSessionName(PhotonNetwork.playerName, Application.loadedLevelName, PhotonNetwork.room.name));

                GameObject goAvatarHolder = null;
                fTimeNotConnectedToPhoton = Time.time;
                // /Avatars and hotSunavi must both exist before actors can be placed; hotSunavi is
                // set by OnJoinedRoom.
                while (goAvatarHolder == null) {
                    goAvatarHolder = GameObject.Find("Avatars");
                    yield return 0;
                    if (Time.time - fTimeNotConnectedToPhoton > 1.0f) {
                        fTimeNotConnectedToPhoton = Time.time;
                    }
                }

                fTimeNotConnectedToPhoton = Time.time;
                while (Hotspot.hotSunavi == null) {
                    yield return 0;
                    if (Time.time - fTimeNotConnectedToPhoton > 1.0f) {
                        fTimeNotConnectedToPhoton = Time.time;
                    }
                }

                Dictionary<string, string> lJsons = null;
                // Marks the local avatar's slot busy in the room, which keeps other clients whose
                // name maps to the same slot out of this universe.
                SetAvatarBusyStatus(Hotspot.hotSunavi.name, true);
                // The master creates NPCs from the scene's own list. Other clients take the names
                // from the room's "npcs" list and each NPC's "avi" JSON from its nested hashtable,
                // skipping NPCs already present.
                if (PhotonNetwork.isMasterClient) {
                    lJsons = SurrealLocationManager.GetSceneNPCs();
                }
                else if (PhotonNetwork.room != null && PhotonNetwork.room.name.Contains(ExpectedLevelName)) {
                    lJsons = new Dictionary<string, string>();
                    Hashtable hashRoomProps = PhotonNetwork.room.customProperties;
                    if (hashRoomProps.ContainsKey(SurrealNavAgent.SurrealNetworkState[SurrealNavAgent.SurrealNetworkStates.npcs])) {
                        string npcNameString = (string)hashRoomProps[SurrealNavAgent.SurrealNetworkState[SurrealNavAgent.SurrealNetworkStates.npcs]];
                        string[] npcNames = npcNameString.Split(',');
                        foreach (string npcName in npcNames) {
                            if (transform.Find("/Avatars/" + npcName) == null) {
                                Hashtable hashIt = (Hashtable)hashRoomProps[npcName];
                                string sJson = (string)hashIt[SurrealNavAgent.SurrealNetworkState[SurrealNavAgent.SurrealNetworkStates.avi]];
                                lJsons.Add(npcName, sJson);
                                yield return 0;
                            }
                        }
                    }
                }
                bool bAllPlayersAreSet = false;
                if (PhotonNetwork.room.name.Contains(ExpectedLevelName)) {
                    if (lJsons != null) {//add NPCs statically created in location to the Avatar holder...
                        int iNPCCount = 0;
                        foreach (string lJsonName in lJsons.Keys) {
                            string npcName = lJsonName;
                            string pljson = lJsons[lJsonName];
                            string source = "roomcast";
                            // Counting from 0 makes the first NPC of this cast reset the master's
                            // "npcs" room property (see ProcessNPCInitializationWhenReady).
                            GameObject goNewNPC = CreateNewNPCIfNeeded(npcName, pljson, source, iNPCCount++);
                            yield return new WaitForSeconds(0.1f);
                        }
                    }
                    // Other players' avatars are created with 0.1 s between them; the local player
                    // is skipped.
                    foreach (PhotonPlayer pl in PhotonNetwork.playerList) {
                        if (pl != null && PhotonNetwork.room != null && pl.name != PhotonNetwork.playerName) {
                            GameObject goNewPlayer = CreateNewActorIfNeeded(pl, "roomcast");
                            yield return new WaitForSeconds(0.1f);
                        }
                    }
                    // From here RoomPropertiesQueueProcessor starts applying queued room
                    // properties.
                    bInRoom = true;

                    List<SurrealNavAgent> sunavisInRoom = new List<SurrealNavAgent>();

                    foreach (Transform trPlayer in goAvatarHolder.transform) {
                        SurrealNavAgent sunaviPlayer = trPlayer.gameObject.GetComponent<SurrealNavAgent>();
                        if (sunaviPlayer != null)
                            sunavisInRoom.Add(sunaviPlayer);
                    }

                    float fTimeCastStartingToSetUp = Time.time;
                    if (sunavisInRoom.Count == 1)
                        bPlacedEveryoneElse = true;

                    // Settles for up to 5 s. The local avatar is skipped. An avatar is unsettled
                    // when it is not initialized, or when it should start seated and is not
                    // sitting or its base-layer state lacks the "LocomotionComplete.sit" tag. Each
                    // avatar checked adds 0.1 s of waiting.
                    while (!bAllPlayersAreSet && Time.time - fTimeCastStartingToSetUp < 5.0f) {
                        yield return 0;
                        bAllPlayersAreSet = true;
                        for (int i = 0; i < sunavisInRoom.Count; i++) {
                            yield return new WaitForSeconds(0.1f);
                            SurrealNavAgent sunaviPlayer = sunavisInRoom[i];

                            if (sunaviPlayer == Hotspot.hotSunavi && Hotspot.hotSunavi != null)
                                continue;

                            if (sunaviPlayer.bInitialPositionIsSitting) {
                                if (!sunaviPlayer.bSitting) {
                                    bAllPlayersAreSet = false;
                                    break;
                                }
                                else {//we need to check the anim is complete
                                    Animator aAnim = sunaviPlayer.gameObject.GetComponent<Animator>();
                                    if (aAnim != null) {
                                        AnimatorStateInfo astate = aAnim.GetCurrentAnimatorStateInfo(0);
                                        if (!astate.IsTag("LocomotionComplete.sit")) {
                                            bAllPlayersAreSet = false;
                                            break;
                                        }
                                    }
                                }
                            }
                            if (!sunaviPlayer.bInitialized) {
                                bAllPlayersAreSet = false;
                                break;
                            }
                        }
                    }
                    // Only the first NPC per spawn object keeps its spot; any later NPC sharing
                    // that spawn object is warped to a random one.
                    Dictionary<string, string> SpawnPlaces = new Dictionary<string, string>();
                    foreach (SurrealNavAgent sunaviPlayer in sunavisInRoom) {
                        if (sunaviPlayer.bIsAnNPC) {
                            if (sunaviPlayer.surre != null) {
                                string spawnplace = sunaviPlayer.surre.name;
                                if (SpawnPlaces.ContainsKey(spawnplace)) {
                                    sunaviPlayer.RandomSpawnWarp();
                                }
                                else {
                                    SpawnPlaces.Add(spawnplace, sunaviPlayer.name);
                                }
                            }
                        }
                    }
                }
                // bPlacedEveryoneElse ends true whether or not the settle wait succeeded.
                if (!bAllPlayersAreSet) {
                    bPlacedEveryoneElse = true;
                }
                else {
                    bPlacedEveryoneElse = true;
                }

                while (!hotSunavi.bInitialized)
                    yield return 0;

                // Cleared only after the local avatar is initialized, releasing the change
                // processors that wait on this flag; the outer loop then ends because the room is
                // confirmed.
                bProcessingCast = false;

                try
                {
                    if (NotificationFuncs.Count > 0)
                    {
                        foreach (OnNetworkStatus pStatus in Hotspot.NotificationFuncs)
                        {
                            if (pStatus != null)
                            {
                                pStatus(true);
                            }
                        }
                    }
                }

                catch
                {
                    Debug.LogError("what, crashing on Notification at " + System.DateTime.Now);
                }

            }
        }
    }
    /// <summary>
    /// Writes "YES" or "NO" to the room slot property for AviName, and does so only in a room with
    /// hotSunavi set. Names containing "female" use their last character as the slot number; other
    /// names use last digit + 5. So "..._female_4" maps to C4 and "..._male_3" to C8. For names
    /// without "female" the last character must be a digit, or int.Parse throws.
    /// </summary>
    private void SetAvatarBusyStatus(string AviName, bool busy) {
        string RoomProperty = "C";
        if (PhotonNetwork.room != null && Hotspot.hotSunavi != null) {
            if (AviName.Contains("female")) {
                RoomProperty += (AviName.Substring((AviName.Length - 1)));
            }
            else {
                RoomProperty += (int.Parse(AviName.Substring(AviName.Length - 1)) + 5).ToString();

            }
            Hashtable hashCustomProperties = new Hashtable();
            hashCustomProperties[RoomProperty] = (busy == true) ? "YES" : "NO";
            PhotonNetwork.room.SetCustomProperties(hashCustomProperties);
        }
    }
    /// <summary>
    /// Reads the local player's slot in the given room, mapped from the player name exactly as in
    /// SetAvatarBusyStatus. Without a local player or room properties it answers busy. A missing
    /// slot entry reads as null and counts as not busy.
    /// </summary>
    private bool IsAvatarBusyForRoom(RoomInfo room) {
        bool bRetVal = true;

        string RoomProperty = "C";
        if (PhotonNetwork.player != null) {
            if (PhotonNetwork.playerName.Contains("female")) {
                RoomProperty += (PhotonNetwork.playerName.Substring((PhotonNetwork.playerName.Length - 1)));
            }
            else {
                RoomProperty += (int.Parse(PhotonNetwork.playerName.Substring(PhotonNetwork.playerName.Length - 1)) + 5).ToString();

            }
            Hashtable rp = room.customProperties;
            if (rp != null) {
                string availability = (string)rp[RoomProperty];
                bRetVal = (availability == "YES");
            }
        }

        return bRetVal;
    }
    /// <summary>
    /// Starts the Leap hand streams, connects Photon Voice and waits every frame, with no time
    /// limit, until the voice client reaches the master server. Echo management and the saved audio
    /// volume are applied after that.
    /// </summary>
    IEnumerator CreateVoiceChatAndAuxilariesIfPossibile() {
        StartCoroutine(ManageMyLeapStream(Hotspot.hotSunavi));

        PhotonVoiceNetwork.Connect();
        while (PhotonVoiceNetwork.ClientState != ExitGames.Client.Photon.LoadBalancing.ClientState.ConnectedToMaster)
            yield return 0;

        //echo management starts only once the voice client is connected
        StartCoroutine(ManageMyEcho(Hotspot.hotSunavi));

        if (TransformVoiceController != null && AssetLoaderOptions.AudioChatEnabled) {
        }

        AudioListener.volume = Surreal.LastGoodVolume;
    }
    #endregion

    /// <summary>
    /// Spawns a networked ball 0.6 m forward, 0.3 m down and 0.6 m right of the local head. When
    /// there is no tracking eye anchor, VR is off and a cardboard mode has been chosen (index above
    /// -1), the cardboard head is used instead.
    /// </summary>
    public static void LaunchBall() {
        
        Transform traviHead = hotSunavi.monoLocationManager.GoOvrPlayer.transform.Find("TrackingSpace/CenterEyeAnchor");
        if (traviHead == null && VRSettings.enabled == false && MonoOrStereoCardboard.iCardboardModeChosen > -1)
        {
            traviHead = SurrealCameraInfoManager.cardboardHead.transform;
        }
       // The same name travels as instantiation data so that other clients can give their copy the
       // matching name.
       object[] oos = new object[] {hotSunavi.name+"_"+CurrentBallType+"_"+(iThrownBallIndex=iThrownBallIndex+1)};
        GameObject newBall = PhotonNetwork.Instantiate(CurrentBallType,
            traviHead.position + traviHead.forward * 0.6f + -traviHead.up * 0.3f + traviHead.right * 0.6f, Quaternion.identity, 0, oos);

        if (newBall != null) {
            newBall.name = hotSunavi.name + "_" + CurrentBallType + "_" + iThrownBallIndex;
        }
    }

    /// <summary>
    /// Treats more than one microphone device as a headset, so a single built-in microphone reads
    /// as no headset.
    /// </summary>
    private bool OurDetectHeadset() {
        bool bRetVal = false;

        bRetVal = UnityEngine.Microphone.devices.Length > 1;
            
        if (bLastHeadsetCheckValue != bRetVal) {
            bLastHeadsetCheckValue = bRetVal;
        }

        return bRetVal;
    }
    /// <summary>
    /// Creates the local voice echo and footstep objects once the avatar is initialized, then loops
    /// for as long as both the avatar and the echo exist. Each pass checks for a headset,
    /// reconnects voice if needed, and on any change resets the recorder and tells others whether
    /// this player is muted. Without a headset it shows the headphone notice once and hides it 5 s
    /// later.
    /// </summary>
    IEnumerator ManageMyEcho(SurrealNavAgent sunavi) {
        if (sunavi == null)
            yield break;

        while (!sunavi.bInitialized)
            yield return new WaitForSeconds(0.1f);

        bool bHeadsetDetected = OurDetectHeadset();
        bool bShowedMikeMessage = false;
        bool bHidMikeMessage = false;
        float fTimeMikeMessageShown = -1.0f;

        object[] oos = new object[] { sunavi.name + "-echo" };
        GameObject newVoiceEcho = PhotonNetwork.Instantiate("PhotonVoiceEcho", Vector3.zero, Quaternion.identity, 0, oos);
        
        UnityEngine.Object oFootSteps = Resources.Load("Prefabs/MyFootSteps");
        GameObject newFeetEcho = (GameObject)GameObject.Instantiate(oFootSteps);
        if (newFeetEcho != null) {
            EchoMyFootsteps eSteps = newFeetEcho.GetComponent<EchoMyFootsteps>();
            if (eSteps != null) {
                eSteps.myFeet = sunavi.transform;
            }
        }

        PhotonVoiceRecorder phvrc = null;
        PhotonVoiceEchoManager newVoiceEchoManager = null;
        newVoiceEcho.name = sunavi.name + "-echo";
        if (newVoiceEcho != null) {
            phvrc = newVoiceEcho.GetComponent<PhotonVoiceRecorder>();
            if (phvrc != null) {
                phvrc.SetTransmitMode(bHeadsetDetected);
            }
            newVoiceEchoManager = newVoiceEcho.GetComponent<PhotonVoiceEchoManager>();
        }
        sunavi.ourEcho = newVoiceEcho.transform;

        // With a headset, each pass waits in 5 s steps until voice is connected. Without one, each
        // pass waits 5 s, so changes are noticed about every 5 s.
        while (sunavi != null && newVoiceEcho != null) {
            bool bLatestHeadsetCheck = OurDetectHeadset();
            if (bLatestHeadsetCheck) {
                if (PhotonVoiceNetwork.ClientState != ExitGames.Client.Photon.LoadBalancing.ClientState.ConnectedToMaster) {
                    PhotonVoiceNetwork.Connect();
                    phvrc.SetTransmitMode(bLatestHeadsetCheck);
                }

                while (PhotonVoiceNetwork.ClientState != ExitGames.Client.Photon.LoadBalancing.ClientState.ConnectedToMaster) {
                    yield return new WaitForSeconds(5.0f);
                }
            }
            else {
                yield return new WaitForSeconds(5.0f);
            }

            // A headset change re-runs the recorder's Awake and switches transmit mode. It also
            // clears the notice flags, so losing the headset again shows the notice again.
            if (bHeadsetDetected != bLatestHeadsetCheck) {
                bHeadsetDetected = bLatestHeadsetCheck;
                phvrc.Awake();
                phvrc.SetTransmitMode(bHeadsetDetected);
                bShowedMikeMessage = false;
                bHidMikeMessage = false;
                fTimeMikeMessageShown = -1.0f;

                if (bHeadsetDetected && newVoiceEchoManager != null) {
                    newVoiceEchoManager.talkBoxRenderer.material.mainTexture = newVoiceEchoManager.TalkingTexture;
                    newVoiceEchoManager.GetComponent<PhotonView>().RPC("MuteUnmuteMe", PhotonTargets.Others, new object[] { bHeadsetDetected });
                }
            }

            if (!bHeadsetDetected) {
                if (!bShowedMikeMessage && HeadphoneRequirement != null) {
                    bShowedMikeMessage = true;
                    fTimeMikeMessageShown = Time.time;
                    // The notice is placed 2 m ahead (1 m in cardboard mode 0) and 1.4 m up from
                    // the avatar, turned to face the player.
                    float fDistance = 2.0f;
                    if (MonoOrStereoCardboard.iCardboardModeChosen == 0)
                        fDistance = 1.0f;

                    HeadphoneRequirement.position = Hotspot.hotSunavi.transform.position + Hotspot.hotSunavi.transform.forward * fDistance + Hotspot.hotSunavi.transform.up * 1.4f;
                    HeadphoneRequirement.rotation = Quaternion.LookRotation(-Hotspot.hotSunavi.transform.forward);
                    HeadphoneRequirement.gameObject.GetComponent<Renderer>().enabled = !bHeadsetDetected;
                    if (newVoiceEchoManager != null) {
                        if (!newVoiceEchoManager.name.Contains(hotSunavi.name))
                        {
                            newVoiceEchoManager.talkBoxRenderer.enabled = true;
                        }

                        newVoiceEchoManager.talkBoxRenderer.material.mainTexture = newVoiceEchoManager.MutedTexture;
                        newVoiceEchoManager.GetComponent<PhotonView>().RPC("MuteUnmuteMe", PhotonTargets.Others, new object[] { bHeadsetDetected });
                    }
                }
                else {
                    if (Time.time - fTimeMikeMessageShown > 5.0f && HeadphoneRequirement != null && !bHidMikeMessage) {
                        HeadphoneRequirement.gameObject.GetComponent<Renderer>().enabled = false;
                        bHidMikeMessage = true;
                    }
                }
            }
            yield return 0;
        }
    }

    /// <summary>
    /// Creates two networked hand-stream objects for the avatar, named "&lt;avatar&gt;-leaper-left"
    /// and "-leaper-right", with the names also sent as instantiation data.
    /// </summary>
    IEnumerator ManageMyLeapStream(SurrealNavAgent sunavi) {
        if (sunavi == null)
            yield break;

        object[] oos = new object[] { sunavi.name + "-leaper-left" };
        GameObject newLeaperLeft = PhotonNetwork.Instantiate("PhotonHandLeaper", Vector3.zero, Quaternion.identity, 0, oos);
        if (newLeaperLeft != null) {
            newLeaperLeft.name = sunavi.name + "-leaper-left";
        }
        oos = new object[] { sunavi.name + "-leaper-right" };
        GameObject newLeaperRight = PhotonNetwork.Instantiate("PhotonHandLeaper", Vector3.zero, Quaternion.identity, 0, oos);
        if (newLeaperRight != null) {
            newLeaperRight.name = sunavi.name + "-leaper-right";
        }

        yield return 0;
    }

    void DateTimeSynched() {
        Hotspot.bDateTimeSynched = true;
        Debug.LogWarning("synched back!");
    }
    void OnPhotonJoinRoomFailed(object[] oErrors) {
        Debug.LogError("Joining room failed! at " + System.DateTime.Now);
        if (oErrors != null) {
            string sError = "joining room error info:";
            foreach (object o in oErrors) {
                sError += o;
            }
            Debug.LogError(sError + " at  " + System.DateTime.Now);
        }
    }

    /// <summary>
    /// Adds the local player name to the room's lobby-listed property names if missing, and sets
    /// properties named after the room and the player whose values are the same strings.
    /// </summary>
    private void UpdateRoomPropertiesForMatchMaking() {
        string[] sPlayerList = PhotonNetwork.room.propertiesListedInLobby;
        List<string> lPlayers = new List<string>();
        foreach (string s in sPlayerList) {
            lPlayers.Add(s);
        }
        bool bAlreadyExists = false;

        if (sPlayerList != null) {
            foreach (string s in lPlayers) {
                if (s == PhotonNetwork.playerName) {
                    bAlreadyExists = true;
                    break;
                }
            }
        }

        if (!bAlreadyExists) {
            lPlayers.Add(PhotonNetwork.playerName);
            Hashtable hashCustomProperties = new Hashtable();
            hashCustomProperties.Add(Hotspot.SurrealRoomName, Hotspot.SurrealRoomName);
            hashCustomProperties.Add(PhotonNetwork.playerName, PhotonNetwork.playerName);
            PhotonNetwork.room.SetCustomProperties(hashCustomProperties);
            PhotonNetwork.room.SetPropertiesListedInLobby(lPlayers.ToArray());

        }
    }
    /// <summary>
    /// Runs on each join. It sends a starting hour to the weather system, records the local player
    /// name, binds hotSunavi to the local avatar (with its FBBIKLeapMotion turned off) and collects
    /// the scene's music and sound players for the sync RPCs.
    /// </summary>
    void OnJoinedRoom() {
        goWeather = null;
        goWeather = GameObject.Find("/UniStormSystem");
        if (goWeather != null) {
            DateTime baseTime = new DateTime(2001, 1, 1);
            DateTime PST = DateTime.UtcNow;
            long delta = PST.Ticks - baseTime.Ticks;
            TimeSpan timeDelta = new TimeSpan(delta);

            double weatherhour = timeDelta.TotalSeconds / 3600.0d;
            double fracpart = weatherhour - Mathf.Floor((float)weatherhour);
            int myhour = (int)Mathf.Round((float)fracpart * 24);
            // The value broadcast to the weather object is this last assignment, 8.
            myhour = 8;
            goWeather.BroadcastMessage("TheTimeIsNow", (float)myhour);
        }
        Hotspot.bDateTimeSynched = true;
        Hotspot.SurrealPlayerName = PhotonNetwork.playerName;

        Transform tavatar = transform.Find("/Avatars/" + Hotspot.SurrealPlayerName);
        if (tavatar != null) {
            Hotspot.hotSunavi = tavatar.gameObject.GetComponent<SurrealNavAgent>();
            RootMotion.Demos.FBBIKLeapMotion fbb = tavatar.gameObject.GetComponent<RootMotion.Demos.FBBIKLeapMotion>();
            if (fbb != null)
                fbb.enabled = false;
        }
        Debug.LogWarning(PhotonNetwork.playerName + " sunavi " + Hotspot.hotSunavi + " joined Level " + Application.loadedLevelName + 
            " and  Photon room " + PhotonNetwork.room.name+" at "+System.DateTime.Now+" and "+PhotonNetwork.time);

        nbcs = (NothingButClubSongs[])UnityEngine.Object.FindObjectsOfType(typeof(NothingButClubSongs));
        rsps = (RandomSoundPlayer[])UnityEngine.Object.FindObjectsOfType(typeof(RandomSoundPlayer));

    }
    protected NothingButClubSongs[] nbcs;
    protected RandomSoundPlayer[] rsps;

    IEnumerator HandMotionQueueProcessor() {

        while (true) {
            yield return new WaitForSeconds(0.1f);
        }
    }
    /// <summary>
    /// Runs forever. While in a room it merges every queued batch into one table, applies it with
    /// one SetCustomProperties call and then sleeps a second. Later batches overwrite earlier keys:
    /// {a:1} then {a:2, b:3} is sent as {a:2, b:3}. Outside a room, queued batches are thrown away.
    /// </summary>
    IEnumerator RoomPropertiesQueueProcessor() {
        Hashtable hashMasterProps = new Hashtable();

        if (hashMasterProps != null) {

            while (true) {
                if (PhotonNetwork.room == null || Hotspot.bInRoom == false || RoomPropertiesQueue.Count == 0) {
                    if (RoomPropertiesQueue.Count > 0) {
                        RoomPropertiesQueue.Clear();
                    }
                    yield return 0;
                    continue;
                }
                while (RoomPropertiesQueue.Count > 0) {
                    Hashtable hashProps = RoomPropertiesQueue.Dequeue();
                    foreach (object oKey in hashProps.Keys) {
                        hashMasterProps[oKey] = hashProps[oKey];
                    }
                    yield return 0;
                }

                if (hashMasterProps.Count > 0 && PhotonNetwork.room != null) {
                    PhotonNetwork.room.SetCustomProperties(hashMasterProps);
                    hashMasterProps.Clear();
                }

                yield return new WaitForSeconds(1f);
            }
        }
    }
    /// <summary>
    /// The "player" key names the avatar that should act on the input; entries without it are
    /// dropped.
    /// </summary>
    public void ForwardNetworkInputToPlayer(Hashtable hash) {
        string avi = hash[SurrealNavAgent.SurrealNetworkState[SurrealNavAgent.SurrealNetworkStates.player]] as string;
        if (avi != null && avi != string.Empty) {
            StartCoroutine(LiesInWaitAndActs(hash, avi));
        }
    }
	/// <summary>
	/// Retries up to 10 times at 0.2 s intervals, about 2 s in all, until the named avatar exists
	/// and is initialized, then hands it the input once. It gives up at once if the client stops
	/// being in the Joined state.
	/// </summary>
	private IEnumerator LiesInWaitAndActs(Hashtable hash, string aviName)
	{
	    int iNaviAttempts = 10;
        if (aviName != null && aviName != string.Empty)
        {
			while(iNaviAttempts-- > 0)
            {
                if (PhotonNetwork.connectionStateDetailed != PeerState.Joined)
                    yield break;

                Transform trPlayer = transform.Find("/Avatars/" + aviName);
                bool bForward = (trPlayer != null);
                if (bForward) {
                    SurrealNavAgent navi = trPlayer.gameObject.GetComponent<SurrealNavAgent>();
                    bForward = navi.bInitialized;
                    if (bForward) {
                        Debug.LogWarning("After "+(10-iNaviAttempts)+", in LiesInWaitAndActs forwarding networked command to " + trPlayer.name + " at " + System.DateTime.Now);
                        StartCoroutine(navi.LookForNetworkInput(hash));
                        yield break;
                    }
                }
                yield return new WaitForSeconds(0.2f);
            }
        }
    }
	#region RPCFunctions

    [PunRPC]
    public void BroadcastDramaticCostumeChange(int iStoreRack, int iRackItem, int iBaseItemColor, int iDetail1ItemColor, int iDetail2ItemColor, bool bPuttingOn, PhotonMessageInfo phInfo) {
        SurrealStore stoStore = FindObjectOfType<SurrealStore>();
        if (stoStore != null) {
            stoStore.AddDramaticCostumeChange(phInfo.sender.name, iStoreRack, iRackItem, iBaseItemColor, iDetail1ItemColor, iDetail2ItemColor, bPuttingOn);
        }
    }

    [PunRPC]
    public void BroadcastAddChangingAura(string scolor, float fTimeOn, string DressCode, PhotonMessageInfo phInfo) {
        if (phInfo != null && phInfo.sender != null && phInfo.sender.name != null) {
            GameObject goCloneAvi = GameObject.Find("/Avatars/" + phInfo.sender.name);
            if (goCloneAvi != null) {
                SurrealNavAgent sunaviClone = goCloneAvi.GetComponent<SurrealNavAgent>();
                StartCoroutine(sunaviClone.AddChangingAura(scolor, fTimeOn, DressCode));
            }
        }
    }

    [PunRPC]
    public void BowlingPinSetterBroadcast(string FullyQualifiedName, int iState, float fTime, PhotonMessageInfo phInfo) {
        Transform trPins = transform.Find(FullyQualifiedName);
        if (trPins != null) {
            BowlingPinsSetter bps = trPins.gameObject.GetComponent<BowlingPinsSetter>();
            if (bps != null) {

                Debug.LogWarning("got PIN setter update from " + phInfo.sender.name + " for pin " + FullyQualifiedName + " at " + System.DateTime.Now);
                bps.SetPinSetterFromNetwork(iState, fTime,phInfo.timestamp);
            }
        }
    }
    [PunRPC]
    public void BowlingPinBroadcast(string FullyQualifiedName, Hashtable hashPinProps, PhotonMessageInfo phInfo) {
        Transform trPin = transform.Find(FullyQualifiedName);
        if (trPin != null) {
            BowlingPinController bpc = trPin.gameObject.GetComponent<BowlingPinController>();
            if (bpc != null) {

                Debug.LogWarning("got PIN update from " + phInfo.sender.name + " for pin " + FullyQualifiedName + " at " + System.DateTime.Now);
                bpc.SetPinParameters(hashPinProps);
            }
        }
    }
    [PunRPC]
    public void BowlingMultiplayerGameStart(string FullyQualifiedPinSetterName, PhotonMessageInfo phInfo) {
        Transform trPinSetterBase = transform.Find(FullyQualifiedPinSetterName);
        if (trPinSetterBase != null) {
            BowlingPinsSetter bps = trPinSetterBase.gameObject.GetComponent<BowlingPinsSetter>();
            if (bps != null) {
                GameObject goHotspotAvatar = hotSunavi.gameObject;
                GameObject goStarterAvatar = GameObject.Find("/Avatars/" + phInfo.sender.name);
                if (goHotspotAvatar != null && goStarterAvatar != null) {
                    bps.RestartGame(goHotspotAvatar, goStarterAvatar);
                }

            }
        }
    }

    [PunRPC]
    public void BowlingMultiplayerGameEndInitiate(string FullyQualifiedLaneName, string TimedOutPlayerName, bool bForfeited, PhotonMessageInfo phInfo) {
        Transform trPinLaneContainer = transform.Find(FullyQualifiedLaneName);
        if (trPinLaneContainer != null) {
            BowlingAlleyActivator baa = trPinLaneContainer.gameObject.GetComponent<BowlingAlleyActivator>();
            if (baa != null) {
                BowlingPinsSetter bps = baa.trLanePinSetter.gameObject.GetComponent<BowlingPinsSetter>();
                if (bps != null) {
                    GameObject goHotspotAvatar = hotSunavi.gameObject;
                    GameObject goStarterAvatar = GameObject.Find("/Avatars/" + phInfo.sender.name);
                    if (bps.laneScoreCard != null && bForfeited ==true) {
                        if (TimedOutPlayerName == string.Empty) {
                            bps.laneScoreCard.ForfeitingPlayer = phInfo.sender.name;
                        }
                        else bps.laneScoreCard.ForfeitingPlayer = TimedOutPlayerName;
                    }
                    if (goHotspotAvatar != null && goStarterAvatar != null) {
                        string Forfeitee = TimedOutPlayerName;
                        if (bForfeited == true && Forfeitee == string.Empty)
                            Forfeitee = phInfo.sender.name;
                        baa.BowlingMultiplayerGameEndComplete(Forfeitee);
                    }

                }
            }
        }
    }

    [PunRPC]
    public void BowlingSingleplayerGameEndInitiate(string FullyQualifiedLaneName,PhotonMessageInfo phInfo) {
        Transform trPinLaneContainer = transform.Find(FullyQualifiedLaneName);
        if (trPinLaneContainer != null) {
            BowlingAlleyActivator baa = trPinLaneContainer.gameObject.GetComponent<BowlingAlleyActivator>();
            if (baa != null) {
                // The game counts as a freebie only when the local player sent the end request.
                bool bFreebie = (phInfo.sender.name == Hotspot.SurrealPlayerName) ? true : false;
                baa.BowlingSingleplayerGameEndComplete(bFreebie);
            }
        }
    }
    
    [PunRPC]
    public void GameDrivenGoto(string AvatarName, Vector3 vPosition, Vector3 vRotation) {
        GameObject goAvatar = GameObject.Find("/Avatars/" + AvatarName);
        if (goAvatar != null) {
            SurrealNavAgent sunav = goAvatar.GetComponent<SurrealNavAgent>();
            sunav.Goto(vPosition, vRotation, true, null, null);
        }
    }

    [PunRPC]
    public void RequestNPCInteraction(string NPCName, string sCommandType, int iCommand, PhotonMessageInfo phInfo) {
        if (phInfo != null && phInfo.sender != null && phInfo.sender.name != null) {
            // Every client seeds from the same sender name, so the NPC's random choices come out
            // the same on each of them. The seed is global, so it also affects any later Random
            // use on this client.
            UnityEngine.Random.seed = UnityEngine.Animator.StringToHash(phInfo.sender.name);//use this to static gen. random sequences for needed local stable AI
            GameObject goAvatar = GameObject.Find("/Avatars/" + phInfo.sender.name);
            if (goAvatar != null) {

                GameObject goNPC = GameObject.Find("/Avatars/" + NPCName);
                if (goNPC != null) {
                        SurrealNavAgent sunavNPC = goNPC.GetComponent<SurrealNavAgent>();
                        sunavNPC.ProcessNPCRequest(goNPC, sCommandType, goAvatar, iCommand);
                }
            }
        }
    }

    [PunRPC]
    public void SurrealNavAgentBroadcast(string AvatarName, string MethodName, Hashtable hshParams) {
        GameObject goAvatar = GameObject.Find("/Avatars/" + PhotonNetwork.playerName);
        if (goAvatar != null) {
            SurrealNavAgent sunavAgent = goAvatar.GetComponent<SurrealNavAgent>();
        }
        return;
    }

    [PunRPC]
    public void BroadcastGotoCollider(string FullyQualifiedPath, string WaitingPlayerName, PhotonMessageInfo phSender) {
        GameObject goAvatar = GameObject.Find("/Avatars/" + WaitingPlayerName);
        if (goAvatar != null) {
            SurrealNavAgent sunavAgent = goAvatar.GetComponent<SurrealNavAgent>();
            sunavAgent.GotoSeatNetworked(FullyQualifiedPath, Vector3.zero);
        }
    }

    [PunRPC]
    public void BroadcastDriveCar(PhotonMessageInfo phSender) {
        GameObject goAvatar = GameObject.Find("/Avatars/" + phSender.sender.name);
        if (goAvatar != null) {
        }
    }

        [PunRPC]
        public void GymMoveBroadcast(string GymApparatusPath, int iGymMove, PhotonMessageInfo phSender) {
            SurrealNavAgent.GymMove sgym = (SurrealNavAgent.GymMove)iGymMove;
            GameObject goAvatar = GameObject.Find("/Avatars/" + phSender.sender.name);
            Transform trFullPath = transform.Find(GymApparatusPath);
            if (goAvatar != null && trFullPath != null) {
                SurrealNavAgent sunavAgent = goAvatar.GetComponent<SurrealNavAgent>();

                if (sunavAgent != null && trFullPath != null) {
                    sunavAgent.SetCurrentInteractor(trFullPath);
                    sunavAgent.MakeGymMove(sgym, trFullPath);
                }

            }
        }
        [PunRPC]
        public void GymNPCMoveBroadcast(string GymApparatusPath, int iGymMove, string npcName) {
            SurrealNavAgent.GymMove sgym = (SurrealNavAgent.GymMove)iGymMove;
            GameObject goAvatar = GameObject.Find("/Avatars/" + npcName);
            Transform trFullPath = transform.Find(GymApparatusPath);
            if (goAvatar != null && trFullPath != null) {
                SurrealNavAgent sunavAgent = goAvatar.GetComponent<SurrealNavAgent>();

                if (sunavAgent != null && trFullPath != null) {
                    sunavAgent.SetCurrentInteractor(trFullPath);
                    sunavAgent.MakeGymMove(sgym, trFullPath);
                }

            }
        }
    
    [PunRPC]
    public void BowlingMoveBroadcast(string AvatarName, int iBowlingMove, string BallNamePath, Hashtable hashBallProps) {
        SurrealNavAgent.BowlingMove sbml = (SurrealNavAgent.BowlingMove)iBowlingMove;
        GameObject goAvatar = GameObject.Find("/Avatars/" + AvatarName);
        Transform trBallContainer = transform.Find(BallNamePath);
        if (goAvatar != null && trBallContainer != null) {
            SurrealNavAgent sunavAgent = goAvatar.GetComponent<SurrealNavAgent>();
            BowlingBallController bbc = trBallContainer.gameObject.GetComponent<BowlingBallController>();
            if (sunavAgent != Hotspot.hotSunavi && bbc != null) {
                bbc.SetBallParameters(hashBallProps, false);
            }
            if (sunavAgent != null) {
                sunavAgent.MakeBowlingMove(sbml, trBallContainer);
            }
            
        }
    }

    [PunRPC]
    public void WalkToBowlingSpotBroadcast(string AvatarName, string BallNamePath) {
        GameObject goAvatar = GameObject.Find("/Avatars/" + AvatarName);
        Transform trBallContainer = transform.Find(BallNamePath);
        if (goAvatar != null && trBallContainer != null) {
            SurrealNavAgent sunavAgent = goAvatar.GetComponent<SurrealNavAgent>();
            BowlingBallController bbc = trBallContainer.gameObject.GetComponent<BowlingBallController>();

            if (sunavAgent != null && bbc != null) {
                bbc.WalkAvatarToBowlingSpot();
            }

        }
    }
    [PunRPC]
    public void ConfirmTwoPersonExpression(string AvatarName, int iExpression, PhotonMessageInfo phInfo) {
        GameObject goFacingAvatar = GameObject.Find("/Avatars/" + phInfo.sender.name);
        if (goFacingAvatar != null) {
            GameObject goAvatar = GameObject.Find("/Avatars/" + AvatarName);
            if (goAvatar != null) {
                SurrealNavAgent sunavAgent = goAvatar.GetComponent<SurrealNavAgent>();
                Animator aniFacingAvatar = goFacingAvatar.GetComponent<Animator>();
                if (sunavAgent != null && aniFacingAvatar != null) {
                    GameObject goRandom = null;

                    if (sunavAgent == Hotspot.hotSunavi)
                        sunavAgent.iCurrentTwoPersonExpression = iExpression;
                    
                    sunavAgent.GotoAvatar(0.0f, aniFacingAvatar.gameObject, out goRandom, true);
                }
            }
        }
    }

    [PunRPC]
    public void RequestTwoPersonExpression(int iExpression, PhotonMessageInfo phInfo) {
        GameObject goAvatar = GameObject.Find("/Avatars/" + PhotonNetwork.playerName);
        if (goAvatar != null) {
            SurrealNavAgent sunavAgent = goAvatar.GetComponent<SurrealNavAgent>();
            sunavAgent.RequestTwoPersonExpression(iExpression, phInfo.sender.name);
        }
    }

    [PunRPC]
    public void SetTrigger(string FullyQualifiedName, string TriggerName, PhotonMessageInfo phInfo) {
        Transform trFullPath = transform.Find(FullyQualifiedName);
        if (trFullPath != null) {
            Animator ani = trFullPath.gameObject.GetComponent<Animator>();
            if (ani != null) {
                ani.SetTrigger(TriggerName);
            }
        }
    }

    [PunRPC]
    public void SetBoolean(string FullyQualifiedName, string ParameterName, bool bSet, PhotonMessageInfo phInfo) {
        Transform trFullPath = transform.Find(FullyQualifiedName);
        if (trFullPath != null) {
            Animator ani = trFullPath.gameObject.GetComponent<Animator>();
            if (ani != null) {
                ani.SetBool(ParameterName, bSet);
            }
        }
    }

    [PunRPC]
    public void SetInteger(string FullyQualifiedName, string ParameterName, int iValue, PhotonMessageInfo phInfo) {
        Transform trFullPath = transform.Find(FullyQualifiedName);
        if (trFullPath != null) {
            Animator ani = trFullPath.gameObject.GetComponent<Animator>();
            if (ani != null) {
                ani.SetInteger(ParameterName, iValue);
            }
        }
    }

    [PunRPC]
    public void SetFloat(string FullyQualifiedName, string ParameterName, float fValue, PhotonMessageInfo phInfo) {
        Transform trFullPath = transform.Find(FullyQualifiedName);
        if (trFullPath != null) {
            Animator ani = trFullPath.gameObject.GetComponent<Animator>();
            if (ani != null) {
                ani.SetFloat(ParameterName, fValue);
            }
        }
    }

    [PunRPC]
    public void SetWASD(string FullyQualifiedName, float Xvalue,
        float YValue,
        float fHeadDelta,
        bool bRun, Hashtable hashAviPositions, PhotonMessageInfo phInfo) {
        Transform trFullPath = transform.Find(FullyQualifiedName);
        if (trFullPath != null) {
            Animator ani = trFullPath.gameObject.GetComponent<Animator>();
            SurrealNavAgent agent = trFullPath.gameObject.GetComponent<SurrealNavAgent>();


            if (ani != null && agent != null) {
                Vector3 vSelfPosition = trFullPath.position;
                Vector3 vSelfRotation = trFullPath.rotation.eulerAngles;
                if (hashAviPositions != null && !FullyQualifiedName.Contains(hotSunavi.name)) {
                    vSelfPosition = (Vector3)hashAviPositions[0];
                    vSelfRotation = (Vector3)hashAviPositions[1];
                    trFullPath.position = vSelfPosition;
                    trFullPath.rotation = Quaternion.Euler(vSelfRotation);
                }
                float fabsXvalue = Mathf.Sign(Xvalue) * Xvalue;
                float fabsYvalue = Mathf.Sign(YValue) * YValue;
                float fSpeedYValue = agent.MaxAgentWalkSpeed * Mathf.Sign(YValue);
                // Mathf.Sign(0) returns 1, so the Approximately checks are needed to send 0 for no
                // input. X 0.5 gives 0.4 and X -0.2 gives -0.4.
                float fComputedXSpeed = Mathf.Approximately(Xvalue,0.0f)?0.0f:Mathf.Sign(Xvalue) * 0.4f;
                ani.SetFloat("WASDX", fComputedXSpeed);//lets all start at full speed
                ani.SetFloat("WASDY", Mathf.Approximately(YValue, 0.0f) ? 0.0f: Mathf.Sign(YValue));
                ani.SetFloat("WASDADD", fHeadDelta);

                if (Mathf.Abs(YValue) > 0.01f) {
                    // Y -1 with bRun false gives -MaxAgentWalkSpeed, so backward input plays
                    // reverse speed. Moving also stands a seated avatar up.
                    ani.SetFloat("Speed", ((bRun == true) ? agent.MAX_RUN_SPEED : agent.MaxAgentWalkSpeed) * Mathf.Sign(YValue));
                    if (ani.GetBool("sit")) {
                        ani.SetBool("sit", false);
                    }
                   
                }
                else
                    ani.SetFloat("Speed", 0.0f);
                                
                // The turn follows the head delta, 10% faster when strafing the same way and 10%
                // slower against it. A small delta under 5 with any strafe becomes ±10: X 0.5,
                // delta 3 gives 3.3 and then 10.
                if (Mathf.Abs(YValue) > 0.01f) {//if user is pushing fwd/rear wasd client side AngularSpeed should be slaved to head/camera delta

                  float fModHeadDelta = fHeadDelta;
                   if (Mathf.Abs(Xvalue) > 0.0f) {
                       if (Mathf.Sign(Xvalue) == Mathf.Sign(fHeadDelta)) {
                            //user walking forward while turning right...animation should have him fused to camera/head, however
                            // we want motion to be faster for including strafe...
                            fModHeadDelta = fHeadDelta * 1.1f;
                       }
                       else {
                            fModHeadDelta = fHeadDelta * 0.9f;
                       }
                   }
                    if (Mathf.Abs(fHeadDelta) < 5.0f && Mathf.Abs(Xvalue) > 0.0f) {//if we are still in throes of frass, slightly push view if there is Xvalue...
                       fModHeadDelta = Mathf.Sign(Xvalue)*10.0f;

                   }

                    ani.SetFloat("AngularSpeed", fModHeadDelta);
                }
                else {
                    // With no forward input, strafing becomes a direction value of 200 × X, e.g. X
                    // -0.5 gives -100.
                    ani.SetFloat("Direction", 200.0f * Xvalue);
                    ani.SetFloat("AngularSpeed", 0.0f);
                }
                if (agent.bIsStar && !OVRManager.isHmdPresent) {
                    //then we want to slave the backview to the dude
                    agent.FullReturnCameraToBackWASD();
                }
            }
        }
    }

    [PunRPC]
    public void NetworkedMecanimPlay(string AvatarName, string stateName, float fTime) {
        GameObject goNetworkedAvatar = GameObject.Find("/Avatars/" + AvatarName);
        if (goNetworkedAvatar != null) {
            Animator myanim = goNetworkedAvatar.GetComponent<Animator>();
            if (myanim != null) {
                myanim.Play(stateName, (int)AnimatorControllerLayers.AUX, fTime);
            }
        }
    }

    [PunRPC]
    public void NetworkedSetActive(string FullyQualifiedName, bool bSetActive) {
        Transform trFullPath = transform.Find(FullyQualifiedName);
        if (trFullPath != null) {
            trFullPath.gameObject.SetActive(bSetActive);
        }
    }
    [PunRPC]
    public void DolphinAndWhaleSpawnPoints(int iDolphinSpawnPoint, int iDolphinSurfacePoint, int iWhaleSpawnPoint, int iWhaleSurfacePoint, float fTimeToSeeDolphins, float fTimeToSeeWhale) {
        DolphinPod dpPod = FindObjectOfType<DolphinPod>();
        if (dpPod != null) {
            dpPod.SetInitialNetworkedSpawnPoints(iDolphinSpawnPoint, iDolphinSurfacePoint, iWhaleSpawnPoint, iWhaleSurfacePoint, fTimeToSeeDolphins, fTimeToSeeWhale);
        }
    }
    [PunRPC]
    public void WhaleMaster() {
        GameObject whaletarget = GameObject.Find("/WhalePod/whale");
        if (whaletarget != null) {
            WhalePacer wp = whaletarget.GetComponent<WhalePacer>();
            wp.StartWhaleJourney();
        }
    }

    [PunRPC]
    public void HornMaster(string sClipName) {
        if (rsps != null) {
            foreach (RandomSoundPlayer rsp in rsps) {
                AudioSource aus = rsp.gameObject.GetComponent<AudioSource>();
                if (aus != null && aus.clip.name == sClipName) {
                    rsp.PlayOurSound();
                }
            }
        }
    }
    [PunRPC]
    public void StringMaster(Hashtable hashSound) {
        if (nbcs != null) {
            foreach (NothingButClubSongs spkr in nbcs) {
                string sName = (string)(hashSound[2]);
                if (sName == null) {
                    Debug.LogError("strange sounds! ");
                    foreach (object o in hashSound.Values) {
                        Debug.LogError("value was " + o);
                    }
                }
                if (sName != null) {
                    if (sName.Contains(spkr.name)) {
                        spkr.StringMaster(hashSound);
                        break;
                    }
                }
                else {
                    spkr.StringMaster(hashSound);
                    break;
                }
            }
        }
    }
    [PunRPC]
    public void RoomPropertiesUpdate(Hashtable hash) {
        if (hash != null) {
        }

    }
    [PunRPC]
    public void LookForNetworkInput(Hashtable hash) {
        string sPlayerName = (string)hash[SurrealNavAgent.SurrealNetworkState[SurrealNavAgent.SurrealNetworkStates.player]];
        if (hash != null && hash.ContainsKey(SurrealNavAgent.SurrealNetworkState[SurrealNavAgent.SurrealNetworkStates.player])) {
            ForwardNetworkInputToPlayer(hash);
        }
    }

    [PunRPC]
    public void UpdateInitialPlayerState(Hashtable hash, PhotonMessageInfo phInfo) {
        string PlayerName = phInfo.sender.name;
        Debug.LogError("Received UpdateInitialPlayerState from " + phInfo.sender+" at "+DateTime.Now);
        if (hash != null) {
            if (PlayerStates != null) {
                PlayerStates[PlayerName] = hash;
                Debug.LogError("Set Update for UpdateInitialPlayerState from " + phInfo.sender + " at " + DateTime.Now);
            }
        }
    }
    #endregion
    /// <summary>
    /// Tags the new room with properties named after the room and the creator, valued with the same
    /// strings.
    /// </summary>
    private void OnCreatedRoom() {
        Debug.Log(PhotonNetwork.playerName + ": created room " + PhotonNetwork.room.name + " at " + System.DateTime.Now);
        Hashtable hashProps = new Hashtable();
        hashProps.Add(Hotspot.SurrealRoomName, Hotspot.SurrealRoomName);
        hashProps.Add(PhotonNetwork.playerName, PhotonNetwork.playerName);
        PhotonNetwork.room.SetCustomProperties(hashProps);
    }
    /// <summary>
    /// On each gameplay scene load, the player name is reset from FBRouter and the sound arrays are
    /// refreshed. The cast state is then reset and a new RoomCastProcessor starts for this scene.
    /// The logo, asset loader and creation scenes are skipped.
    /// </summary>
    void OnLevelWasLoaded() {
        if (Application.loadedLevelName.ToLower() == "logoplayer" ||
            Application.loadedLevelName.ToLower() == "assetloader" ||
            Application.loadedLevelName.ToLower() == "creation")
            return;

        PhotonNetwork.playerName = FBRouter.SuggestedAvatarName;
        Debug.LogWarning(PhotonNetwork.playerName + ": set as Player, Level loaded was " + Application.loadedLevelName + " at " + DateTime.Now);
        if (PhotonNetwork.room != null) {
        }
        nbcs = (NothingButClubSongs[])UnityEngine.Object.FindObjectsOfType(typeof(NothingButClubSongs));
        rsps = (RandomSoundPlayer[])UnityEngine.Object.FindObjectsOfType(typeof(RandomSoundPlayer));

        StopCoroutine("RoomCastProcessor");
        Hotspot.bProcessingCast = false;
        StartCoroutine(RoomCastProcessor(Application.loadedLevelName));

        return;
    }
    /// <summary>
    /// Clears the pending-update flag. Non-master clients then rebuild their NPC set from the room.
    /// Room listeners run next and the local avatar's menu gets the changed keys.
    /// </summary>
    void OnPhotonCustomRoomPropertiesChanged(Hashtable propertiesThatChanged) {
        bUpdatingProperties = false;
        if (!Hotspot.IsMasterClient() && PhotonNetwork.room != null) {
            StartCoroutine(NPCChangeProcessor());
        }

        if (RoomStatusFuncs != null) {
            foreach (OnRoomStatus pStatus in RoomStatusFuncs) {
                if (pStatus != null) {
                    pStatus();
                }
            }
        }
        if (hotSunavi != null && hotSunavi.menu != null) {
            hotSunavi.menu.OnRoomPropertiesChanged(propertiesThatChanged);
        }

        return;
    }
    /// <summary>
    /// Same NPC reconciliation as NPCChangeProcessor, but from a table the caller passes in.
    /// Missing NPCs from the "npcs" list are created, listed NPCs get their own property table as
    /// network input, and NPC avatars not in the list are dismissed.
    /// </summary>
    IEnumerator NPCChangeProcessorByRPC(Hashtable hashRoomProps) {
        while (Hotspot.bProcessingCast) {
            yield return new WaitForSeconds(0.1f);
        }
        if (hashRoomProps != null && hashRoomProps.Count > 0) {
            Dictionary<string, string> lJsons = new Dictionary<string, string>();
            if (hashRoomProps.ContainsKey(SurrealNavAgent.SurrealNetworkState[SurrealNavAgent.SurrealNetworkStates.npcs])) {
                string npcNameString = (string)hashRoomProps[SurrealNavAgent.SurrealNetworkState[SurrealNavAgent.SurrealNetworkStates.npcs]];
                string[] npcNames = npcNameString.Split(',');
                foreach (string npcName in npcNames) {
                    if (transform.Find("/Avatars/" + npcName) == null) {
                        Hashtable hashIt = (Hashtable)hashRoomProps[npcName];
                        string sJson = (string)hashIt[SurrealNavAgent.SurrealNetworkState[SurrealNavAgent.SurrealNetworkStates.avi]];
                        lJsons[npcName] = sJson;
                    }
                }

                if (lJsons != null) {
                    foreach (string npcName in lJsons.Keys) {
                        CreateNewNPCIfNeeded(npcName, (string)lJsons[npcName], "npcchangeprocessor", -1);
                    }

                }
                // Every NPC under the avatar holder whose name is not in the list is dismissed;
                // the rest are fed their property table.
                List<string> lDeadOnes = new List<string>();
                foreach (Transform trChild in Surreal.goAvatarHolder.transform) {
                    bool bDead = true;
                    SurrealNavAgent sunavi = trChild.gameObject.GetComponent<SurrealNavAgent>();
                    if (sunavi.bIsAnNPC) {
                        foreach (string s in npcNames) {
                            if (s == trChild.name) {
                                bDead = false;
                                break;
                            }
                        }
                        if (bDead) {
                            lDeadOnes.Add(trChild.name);
                        }
                        else {
                            Hashtable hashProps = (Hashtable)hashRoomProps[trChild.name];
                            StartCoroutine(sunavi.LookForNetworkInput(hashProps));
                        }
                    }
                }

                foreach (string sDeadOne in lDeadOnes) {
                    StartCoroutine(SafelyDismissActor(sDeadOne));
                }

            }
        }

    }

    /// <summary>
    /// Reconciles local NPCs with the room's "npcs" property after the cast finishes, but only when
    /// the room name contains the scene name. Each listed name must have a nested table with an
    /// "avi" entry, since a missing one makes the cast or index fail.
    /// </summary>
    IEnumerator NPCChangeProcessor() {
        while (Hotspot.bProcessingCast) {
            yield return new WaitForSeconds(0.1f);
        }
        Hashtable hashRoomProps = null;
        if (PhotonNetwork.room != null && PhotonNetwork.room.name.Contains(Application.loadedLevelName)) {
            hashRoomProps = PhotonNetwork.room.customProperties;
        }
        if (hashRoomProps != null && hashRoomProps.Count > 0) {
            Dictionary<string, string> lJsons = new Dictionary<string, string>();
            if (hashRoomProps.ContainsKey(SurrealNavAgent.SurrealNetworkState[SurrealNavAgent.SurrealNetworkStates.npcs])) {
                string npcNameString = (string)hashRoomProps[SurrealNavAgent.SurrealNetworkState[SurrealNavAgent.SurrealNetworkStates.npcs]];
                string[] npcNames = npcNameString.Split(',');
                foreach (string npcName in npcNames) {
                    if (transform.Find("/Avatars/" + npcName) == null) {
                        Hashtable hashIt = (Hashtable)hashRoomProps[npcName];
                        string sJson = (string)hashIt[SurrealNavAgent.SurrealNetworkState[SurrealNavAgent.SurrealNetworkStates.avi]];
                        lJsons[npcName] = sJson;
                    }
                }

                if (lJsons != null) {
                    foreach (string npcName in lJsons.Keys) {
                        CreateNewNPCIfNeeded(npcName, (string)lJsons[npcName], "npcchangeprocessor",-1);
                    }
                    
                }
                List<string> lDeadOnes = new List<string>();
                foreach (Transform trChild in Surreal.goAvatarHolder.transform) {
                    bool bDead = true;
                    SurrealNavAgent sunavi = trChild.gameObject.GetComponent<SurrealNavAgent>();
                    if (sunavi.bIsAnNPC) {
                        foreach (string s in npcNames) {
                            if(s==trChild.name)
                            {
                                bDead = false;
                                break;
                            }
                        }
                        if (bDead) {
                            lDeadOnes.Add(trChild.name);
                        }
                        else
                        {
                            Hashtable hashProps = (Hashtable)hashRoomProps[trChild.name];
                            StartCoroutine(sunavi.LookForNetworkInput(hashProps));
                        }
                    }
                }

                foreach (string sDeadOne in lDeadOnes) {
                    StartCoroutine(SafelyDismissActor(sDeadOne));
                }

            }
        }
    }
    /// <summary>
    /// Handles a changed player after the cast finishes. It creates the player's avatar if needed
    /// and, for a new avatar, jumps its base-layer animation to the state and time in the supplied
    /// properties, adjusted by elapsed network time. The properties are then forwarded as network
    /// input.
    /// </summary>
    IEnumerator PlayerChangeProcessor(PhotonPlayer changedPlayer, Hashtable hashChangedProps) {
        GameObject goNewActor = null;
        while (Hotspot.bProcessingCast) {
            yield return new WaitForSeconds(0.1f);
        }
        goNewActor = CreateNewActorIfNeeded(changedPlayer, "playerchange");
        if (goNewActor != null) {//player has created avatar before and exists in this room, someone doing something
            if (PhotonNetwork.room != null && changedPlayer != null) {
                Debug.LogWarning("Forwarding action for existing actor " + changedPlayer.name + " in " + PhotonNetwork.room.name);
            }
        }
        else {// the player is changing to this room or the avi doesn't exist yet
            if (PhotonNetwork.room != null && changedPlayer != null) {
                Debug.LogWarning("Forwarding action for NEW actor " + changedPlayer.name + " in " + PhotonNetwork.room.name);
            }
        }
        if (changedPlayer != null) {
            if (hashChangedProps != null) {
                Debug.LogError(changedPlayer.name + " forwarding NETWORK with supplied properties at " + DateTime.Now);
                if (goNewActor != null) {
                    int iState = (int)hashChangedProps[SurrealNavAgent.SurrealNetworkState[SurrealNavAgent.SurrealNetworkStates.basegamecontrolstate]];
                    float fTime = (float)hashChangedProps[SurrealNavAgent.SurrealNetworkState[SurrealNavAgent.SurrealNetworkStates.basegamecontroltime]];
                    // e.g. stored time 0.5 written at network time 200.0 and applied at 201.0
                    // gives 1.5 as the normalized time.
                    fTime += (float)(PhotonNetwork.time - (double)hashChangedProps["time"]);
                    SurrealNavAgent sunavi = goNewActor.GetComponent<SurrealNavAgent>();
                    if (sunavi != null && hashChangedProps.ContainsKey("CurrentInteractorPath")) {
                        string FullInteractorPath = (string)hashChangedProps["CurrentInteractorPath"];
                        if (FullInteractorPath != null && FullInteractorPath != string.Empty) {
                            Transform trInteractor = transform.Find(FullInteractorPath);
                            if (trInteractor != null) {
                                sunavi.SetCurrentInteractor(trInteractor);
                            }
                        }
                    }

                    Animator aniNew = goNewActor.GetComponent<Animator>();
                    aniNew.Play(iState, (int)AnimatorControllerLayers.BASE, fTime);
                }
                ForwardNetworkInputToPlayer(hashChangedProps);
            }
            else {
                Debug.LogError(changedPlayer.name + " forwarding NETWORK with Player properties at " + DateTime.Now);
                if (goNewActor != null) {
                    int iState = (int)hashChangedProps[SurrealNavAgent.SurrealNetworkState[SurrealNavAgent.SurrealNetworkStates.basegamecontrolstate]];
                    float fTime = (float)hashChangedProps[SurrealNavAgent.SurrealNetworkState[SurrealNavAgent.SurrealNetworkStates.basegamecontroltime]];
                    fTime += (float)(PhotonNetwork.time - (double)hashChangedProps["time"]);
                    SurrealNavAgent sunavi = goNewActor.GetComponent<SurrealNavAgent>();
                    if (sunavi != null && hashChangedProps.ContainsKey("CurrentInteractorPath")) {
                        string FullInteractorPath = (string)hashChangedProps["CurrentInteractorPath"];
                        if (FullInteractorPath != null && FullInteractorPath != string.Empty) {
                            Transform trInteractor = transform.Find(FullInteractorPath);
                            if (trInteractor != null) {
                                sunavi.SetCurrentInteractor(trInteractor);
                            }
                        }
                    }

                    Animator aniNew = goNewActor.GetComponent<Animator>();
                    aniNew.Play(iState, (int)AnimatorControllerLayers.BASE, fTime);
                }
                ForwardNetworkInputToPlayer(changedPlayer.customProperties);
            }
        }
    }
	
    private void OnPhotonPlayerPropertiesChanged(object[] PlayerChanges) {
        return;
    }

}
