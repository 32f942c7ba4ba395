/*
 * Runs a billiard hall of four tables shared over Photon. Awake creates the game master and picks
 * up a pending challenge. Start waits until Hotspot reports the client is in a room, then creates
 * the RPC wrapper and registers OnJoinedOrCreatedRoom. That handler, also called from Update until
 * it marks the client connected, has the master client load room data. Once all four table keys
 * exist in the room's custom properties, StartBilliardHall deserializes each table's JSON state
 * and builds BilliardTables. After that, property changes and incoming RPCs flow into
 * billiardGameMaster or billiardTables, and the Unity frame callbacks are forwarded to them.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using JsonFx.Json;

public class GameBoss :  Photon.MonoBehaviour
{
    /// <summary>
    /// PUN delivers RPCs by method name, so each of these strings must equal the name of its
    /// [PunRPC] method in the RPCs region; renaming only one side stops delivery.
    /// </summary>
    public const string RPC_SendActorDestination = "OnRPC_SendActorDestination";
	public const string RPC_SendBilliardClientOp = "OnRPC_SendBilliardClientOp";
	public const string RPC_SendBilliardClientOpWithStringParam = "OnRPC_SendBilliardClientOpWithStringParam";
	public const string RPC_CreateChallengeResponseGame = "OnRPC_CreateChallengeResponseGame";
    public const string RPC_StartSinglePlayerGame = "OnRPC_StartSinglePlayerGame";

	public Transform maleBilliardProps;
	public Transform femaleBilliardProps;
    public BilliardGameMaster billiardGameMaster;
	public AnimationCurve mouseInputCurve;
    public AudioClip cueHitAudioClip;
    public AudioClip ballCollisionAudioClip;
    public AudioClip ballSunkAudioClip;

    public Transform trShadowBall;

    /// <summary>
    /// Found by path in Start and stays null when neither camera exists; Update runs input handling
    /// only while this camera is enabled.
    /// </summary>
    private Camera firstPersonCamera;
    private GameSceneInputController gameSceneInputController;
	private BilliardTables billiardTables;
    public BilliardRpcs rpc;
    /// <summary>
    /// Stays false until OnJoinedOrCreatedRoom runs with true; while it is false, Update skips all
    /// game, table and input work and calls the join handler instead, and a Photon disconnect sets
    /// it back to false.
    /// </summary>
    private bool wasAlreadyConnected;
    private ChatManager chatManager = new ChatManager();

	public static ThreeballChallenge challengeData; // static because we want it to survive between the multiple instances of GameBoss

    public string GetNickname()
    {
        return PhotonNetwork.playerName;
    }

    public void Awake()
    {
        // Created in Awake so the master exists before Start's coroutine, Update and the RPC
        // handlers reach it.
        billiardGameMaster = new BilliardGameMaster(this);
		challengeData = null; // we need to reset it when loading the game, because challenge might be actual after searching the challenge that could be not acted
		// A friend's challenge sent from this hall (the app request FBRouter took in at sign-in) is handed on once.
		if (FBRouter.sourceAppRequest != null && FBRouter.sourceAppRequest.levelName == Application.loadedLevelName)
		{
			// The level-name test leaves a request meant for another hall untouched, so it stays
			// pending until that hall's scene is loaded.
			challengeData = ThreeballChallenge.FromJson(FBRouter.sourceAppRequest.data);
			FBRouter.sourceAppRequest = null;
		}
        Scores.overriddenAvatarName =  "Anna"; // this is needed so the PRice does not go through the scores way.
    }

    private IEnumerator Start()
    {
		BilliardBoss.FindGameObjectAndDisableIt();

        // The director camera takes precedence; the first-person controller's camera is only the
        // fallback.
        GameObject mainCam = GameObject.Find("Director/Main Camera");
        if (mainCam == null)
        {
            mainCam = GameObject.Find("FirstPersonController/FirstPersonCamera");
        }

        wasAlreadyConnected = false;
        if(mainCam!=null)
        {
            firstPersonCamera = mainCam.GetComponent<Camera>();
            firstPersonCamera.enabled = true;
        }

        // Start suspends here in 0.1 s steps, so rpc stays null and no network notification is
        // registered until the client is in a room; Update checks rpc for null for that window.
        while(!Hotspot.bInRoom)
        { yield return new WaitForSeconds(0.1f); }

        rpc = new BilliardRpcs(photonView);

		Hotspot.AddOnNetworkNotification(OnJoinedOrCreatedRoom);

        StartCoroutine(HotelServices.UpdateAvatarSessionActivity(Application.loadedLevelName, "InHall", string.Empty));
    }

	public void GiveCuesTONPC(SurrealNavAgent sunavi)
	{
		// The prop name joins the agent's name and a gendered suffix, e.g. an agent named NPC1
		// that is not female gives "NPC1_billiards_male_props". An existing prop only has its
		// local pose reset; otherwise the gender's template is copied, activated and parented to
		// the agent at zero local offset.
		string strCueWithSurfix = sunavi.bIsFemale ? "billiards_female_props" : "billiards_male_props";
		string nameToSearch = sunavi.name +"_"+ strCueWithSurfix;

		GameObject prop = GameObject.Find(nameToSearch);
		if (prop != null) 
		{
			prop.transform.localPosition = Vector3.zero;
			prop.transform.localRotation = new Quaternion (0, 0, 0, 0);
		} 
		else 
		{
			Transform transformToSearch = sunavi.bIsFemale ? femaleBilliardProps : maleBilliardProps;

			prop = (GameObject)GameObject.Instantiate (transformToSearch.gameObject);
			if (prop != null) 
			{
				prop.SetActive (true);

				Transform tr = prop.transform;
				if (tr != null) {
					bool b = true;

					if (b) {
						tr.position = sunavi.gameObject.transform.position;
						tr.rotation = sunavi.gameObject.transform.rotation;

						// World pose is copied before parenting, and local pose is zeroed
						// afterwards, so the copy ends up on the agent's origin whatever its
						// template's pose was.
						tr.parent = sunavi.gameObject.transform;

						tr.localPosition = Vector3.zero;
						tr.localRotation = new Quaternion (0, 0, 0, 0);
					}
				}
			}
		}
	}

    /// <summary>
    /// Waits while the queued set still holds the step that leads to this state, with a 10 s limit
    /// on game time. It then starts the actor's queued animations for the previous step, stores the
    /// state under its step, applies it, starts the animations for the new step and clears the
    /// playback action.
    /// </summary>
    public IEnumerator WaitForGameStateAction(HashSet<int> queuedPlayerActionsForGameSteps, int fromStepToReachThisGameState, BilliardGameState gameState, BilliardBoss bBoss)
	{
        // Deadline example: started at Time.time 42.0 gives 52.0; on the first frame after that,
        // the step is removed from the set so the wait cannot hang.
        float ftime = Time.time + 10f;
        while (queuedPlayerActionsForGameSteps.Contains(fromStepToReachThisGameState))
        {
            yield return new WaitForEndOfFrame();

            if (Time.time > ftime)
            {
                Debug.Log("apparently we didn't get ball stop for " + fromStepToReachThisGameState);
                queuedPlayerActionsForGameSteps.Remove(fromStepToReachThisGameState);
                break;
            }
        }

        if (bBoss.actorController!=null)
        {
            bBoss.actorController.StartAnyQueuedAnimationsForTheNewTurn(gameState.step - 1); // -1 because actor will be positioned away from the table (assumes that we went fro X to (X+1) game state)
        }

        bBoss.gameStates[gameState.step] = gameState; // register the new game state

        BilliardGameState targetGameState;
        if (bBoss.gameStates.TryGetValue(gameState.step, out targetGameState))
        {
            bBoss.ApplyGameState(targetGameState);

            if (bBoss.actorController != null)
            {
                bBoss.actorController.StartAnyQueuedAnimationsForTheNewTurn(gameState.step);
            }
            bBoss.playerActionCurrentlyInPlayback = null;
        }
    }

	public void OnBilliardDataFoundInProps()
	{
		StartBilliardHall ();
	}

    public void UpdateSessionActivity(string ActivityType, string ParticipatingPlayers)
    {
        StartCoroutine(HotelServices.UpdateAvatarSessionActivity(Application.loadedLevelName, ActivityType, ParticipatingPlayers));
    }

    /// <summary>
    /// Ignored until StartBilliardHall has built billiardTables. After that, an update is applied
    /// only when "billiardcount" is at least the counter already seen. Example: with counter 7, a
    /// value of 6 is dropped, while 7 or 8 is accepted and stored as the new counter.
    /// </summary>
    public void OnPhotonCustomRoomPropertiesChanged()
    {
        // this happens if the master marks that a new set up is updated to the room properties
        if(billiardTables!=null)
        {
            ExitGames.Client.Photon.Hashtable roomProperties = PhotonNetwork.room.customProperties;

            if (roomProperties.ContainsKey("billiardcount"))
            {
                // The property must be stored as a boxed int; any other type makes this unboxing
                // cast throw.
                int iBilliardCount = (int)roomProperties["billiardcount"];
                if (iBilliardCount >= billiardGameMaster.iCurrentUpdateCounter)
                {
                    // some clients might be updated before the master updates the last "updatecounter",
                    // if so we want to wait until we receive the updated counter properly
                    billiardGameMaster.iCurrentUpdateCounter = iBilliardCount;
                    // Tables are updated only once all four keys exist; each present key's JSON is
                    // deserialized afresh from the room properties.
                    if (AllBilliardGameStatesFound())
                    {
                        ExitGames.Client.Photon.Hashtable properties = PhotonNetwork.room.customProperties;
                        for(int i=0; i<4; i++)
                        {
                            string sKey = BilliardHallConstants.GetKeyForBilliardTable(i);
                            if (properties.ContainsKey(sKey))
                            {
                                JsonReader roomJsonReader = new JsonReader((string)properties[sKey]);
                                BilliardGameState billiardGameState = roomJsonReader.Deserialize<BilliardGameState>();
                                bool bAllowedToShot = true;
                                BilliardGameState.Player playerAtTurn = billiardGameState.GetPlayerAtTurn();
                                if (i == 0)
                                {

                                }
                                if (playerAtTurn != null)
                                {
                                   string strName = playerAtTurn.name;
                                   if (billiardGameState.status != BilliardGameState.Status._1breakshot)
                                   {
                                        // we allow the first ball to release another shot, while the others just unlock next shot after balls stop and when the game state is real (because rpcs might be distorted)
                                        bAllowedToShot = false;
                                   }
                                }

                                // One coroutine per table, so moving balls on one table delay only
                                // that table's new state.
                                StartCoroutine(UpdateStateWhenPhysicsReady(i, billiardGameState));
                            }
                        }
                    }
                }
            }
        }
    }

    // This coroutine updates the state of the a table and its corresponding, ball and player setups
    // This is done this way because we do not want to risk updating the ball and player setups unless balls have fully stopped
    // If we updated ball position while the balls weren't fully completed withs its translation and rotation, it could
    // lead to shots from historical positions (probably physics engine is still rendering the last movement events)
    private IEnumerator UpdateStateWhenPhysicsReady(int iTable, BilliardGameState billiardGameState)
    {
        // Start time for the 10 s limit on waiting for the balls to stop.
        float fTime = Time.time;
        if (billiardTables != null)
        {
            while (billiardTables.tables[iTable].billiardsPhysics.fBallsAreInMotion)
            {
                yield return new WaitForEndOfFrame();
                // Example: started at 100.0 s with balls still moving at 110.02 s, the loop breaks
                // and the state is applied anyway.
                if (Time.time - fTime > 10f)
                {
                    Debug.LogWarning("WTF balls didnt stop!");
                    break;
                }
            }
        }

        if (iTable == 0)
        {
            Debug.LogWarning("TABLE " + iTable + " setting balls up AFTER stop " + System.DateTime.Now);
        }

        // Reached after the balls stopped or after the 10 s limit, so a state is applied in both
        // cases.
        billiardTables.SetTableGameState(iTable, billiardGameState);
    }

	/// <summary>
	/// Reads all four table keys without checking for them; it is reached from
	/// OnJoinedOrCreatedRoom only after AllBilliardGameStatesFound returned true. The challenge
	/// prompt runs against these fresh states before the tables exist. The master's update event is
	/// then wired to the tables, and each table gets its initial state once.
	/// </summary>
	private void StartBilliardHall() // once billiard models are loaded
	{
		BilliardGameState[] gameStates = new BilliardGameState[4];
		ExitGames.Client.Photon.Hashtable properties = PhotonNetwork.room.customProperties;
		for(int iTable = 0; iTable < 4; iTable++)
		{
			string key = BilliardHallConstants.GetKeyForBilliardTable(iTable);
            // A missing key would give null here, which is why the caller first checks that all
            // four keys are present.
            string sValue = (string)properties[key];
            JsonReader roomJsonReader = new JsonReader(sValue);
			gameStates[iTable] = roomJsonReader.Deserialize<BilliardGameState>();
		}

        MaybeCreateChallengeGame(gameStates);

        billiardTables = new BilliardTables(this, gameStates);
        // From here on, state changes reported by the game master reach the tables through this
        // event, besides the room-property path.
        billiardGameMaster.onGameStateWasUpdated += billiardTables.SetTableGameState;

		for(int iTable = 0; iTable < 4; iTable++)
		{
			billiardTables.SetTableGameState(iTable, gameStates[iTable]);
		}

        if (PhotonNetwork.connected)
        {
            Room room = PhotonNetwork.room;
        }

        // Built last, so Update handles input only after the tables exist; clicks on table
        // colliders go to OnBilliardTableColliderClicked.
        gameSceneInputController = new GameSceneInputController(firstPersonCamera, OnBilliardTableColliderClicked);
    }

    /// <summary>
    /// Only choice 0 sends the stored challenge to create the response game; every choice closes
    /// the box.
    /// </summary>
    void ChallengeResponseChoice(MessageBox.MessageBoxLevel mbLevel, string strKey, int iChoice, string EnteredText = null)
    {
        if (iChoice == 0)
        {
            rpc.CallRPC_CreateChallengeResponseGame(strKey, challengeData);
        }
        Surreal.CloseMessageBox(ChallengeResponseChoice, mbLevel);
    }

    /// <summary>
    /// The prompt appears only when a stored challenge names this player's nickname as invitee and
    /// the player takes part in none of the four table states.
    /// </summary>
    void MaybeCreateChallengeGame(BilliardGameState[] gameStates)
    {
        string nickname = GetNickname();

        if(GameBoss.challengeData!=null)
        {
            if (GameBoss.challengeData.inviteeId == nickname)
            {
                if (!ThereIsAnActiveGameForThisPlayer(nickname, gameStates))
                {
                    string sMessage = "@ challenged you for a game of threeball.  Do you accept?".F(GameBoss.challengeData.challengerId);
                    Surreal.ShowMessageBox(ChallengeResponseChoice, sMessage, string.Empty, nickname, null, MessageBox.MessageBoxType.YesNo, MessageBox.MessageBoxLevel.Important, MessageBox.MessageBoxIcon.Question, string.Empty, "#736c40");
                }
            }
        }
    }

    /// <summary>
    /// Checks the four table states in order and stops at the first one listing the nickname; every
    /// entry must be non-null.
    /// </summary>
    bool ThereIsAnActiveGameForThisPlayer(string nickname, BilliardGameState[] gameStates)
    {
        for (int i = 0; i < 4; i++)
        {
            if (gameStates[i].IsParticipant(nickname))
                return true;
        }
        return false;
    }

    /// <summary>
    /// Returns false when not connected or not in a room, so callers treat being offline the same
    /// as data not yet written; all four table keys must be present for true.
    /// </summary>
    bool AllBilliardGameStatesFound()
    {
        if (PhotonNetwork.connected && PhotonNetwork.room != null)
        {
            ExitGames.Client.Photon.Hashtable roomProperties = PhotonNetwork.room.customProperties;
            for (int i = 0; i < 4; i++)
            {
                string key = BilliardHallConstants.GetKeyForBilliardTable(i);
                if (!roomProperties.ContainsKey(key))
                {
                    return false;
                }
            }
            return true;
        }

        return false;
    }

    public void Update()
	{
        if (!Hotspot.bInRoom)
        { return; }

        if (wasAlreadyConnected)
        {
            if (billiardGameMaster != null)
            {
                billiardGameMaster.Update();
            }

            if (billiardTables != null)
            {
                billiardTables.OnUpdate();
            }

            // Input is processed only while the avatar camera is enabled, which
            // SetAvatarCameraEnabledNess switches.
            if (firstPersonCamera.enabled)
            {
                if(gameSceneInputController!=null)
                {
                    gameSceneInputController.OnUpdate();
                }
            }

            if (rpc!=null)
            {
                // Old buffered messages are pruned every connected frame.
                rpc.RemoveOldBufferedMessages();
            }
        }
        else
        {
            // Only reached while in a room, so the handler gets true, sets wasAlreadyConnected and
            // the next frame takes the branch above.
            OnJoinedOrCreatedRoom (Hotspot.bInRoom);
        }
	}

    /// <summary>
    /// LateUpdate, OnGUI and FixedUpdate only forward to the tables and do nothing before
    /// StartBilliardHall has built them.
    /// </summary>
    public void LateUpdate()
    {
        if (billiardTables != null)
        {
            billiardTables.LateUpdate();
        }
    }

    public void OnGUI()
	{
		if (billiardTables != null) 
        {
            billiardTables.OnGUI();
        }
    }

	private void FixedUpdate()
	{
		if (billiardTables != null)
		{
			billiardTables.FixedUpdate();
		}
	}

	private void OnDisconnectedFromPhoton()
	{
		// Clearing the flag makes Update rerun the join handler once the client is in a room
		// again, which repeats the master data load and, when the keys exist, the hall setup.
		wasAlreadyConnected = false;
	}

	private void OnLeftRoom()
	{
	}

	void OnPhotonPlayerDisconnected(PhotonPlayer otherPlayer)
	{
	}

    /// <summary>
    /// Master duties are taken over only if this client is now master and had already finished the
    /// join path; every client that gets this callback resends its recent buffered RPCs to the new
    /// master.
    /// </summary>
    public void OnMasterClientSwitched(PhotonPlayer newMaster)
    {
        L.i("OnMasterClientSwitched. New masterclient: @", newMaster.name);

        if (PhotonNetwork.player.isMasterClient && wasAlreadyConnected)
        {
            L.i("@ became the new masterClient", GetNickname());
            billiardGameMaster.OnThisClientHasBecomeMaster();
        }

        rpc.ResendRecentBufferedRpcsToNewMasterClient();
    }

    internal ChatManager GetChatManager()
    {
        return chatManager;
    }

    internal void ShowLocalGameMessage(R.String message)
    {
        chatManager.AddLine("[GAME]"+ R.GetString(message));
    }

    public enum BilliardsSoundClip
    {
        playerAction,
        ballCollision,
        ballSunk
    }
	public enum BilliardsSoundClips
	{
		cueHit,
		ballCollision,
		ballSunk
	}

    // ---------------------------------------

	#region CLICKED TABLE

    public void OnBilliardTableColliderClicked(GameObject colliderGameObject)
    {
        billiardTables.OnTableColliderClicked(colliderGameObject);
    }

	#endregion

    // -------------------------------------

    public void OnDrawGizmos()
    {
    }

    public void SetAvatarCameraEnabledNess(bool isEnabled)
    {
        firstPersonCamera.enabled = isEnabled;
    }

    public delegate void SetGameStateOnMasterDelegate(int tableIndex, BilliardGameState gameState);

    private void OnJoinedOrCreatedRoom(bool bPlay)
    {
        if (bPlay)
        {
            wasAlreadyConnected = true;
            if (PhotonNetwork.isMasterClient)
            {
                billiardGameMaster.LoadRoomData();
            }

            if (AllBilliardGameStatesFound())
            {
                OnBilliardDataFoundInProps();
            }
        }
    }

    /// <summary>
    /// Maps the sound enum to the inspector clips, with playerAction using the cue-hit clip; an
    /// unknown value returns without playing, which also keeps clip assigned before use.
    /// </summary>
    public void PlaySound(BilliardsSoundClip billiardsSoundClip, Vector3 position, float volume = 1)
    {
        AudioClip clip;
        switch (billiardsSoundClip)
        {
            case BilliardsSoundClip.ballCollision:
                clip = ballCollisionAudioClip;
                break;
            case BilliardsSoundClip.ballSunk:
                clip = ballSunkAudioClip;
                break;
            case BilliardsSoundClip.playerAction:
                clip = cueHitAudioClip;
                break;
            default:
                return;
        }
        AudioSource.PlayClipAtPoint(clip, position, volume);
    }

    /// <summary>
    /// DelayedShot and DelayedPlacement wait the given seconds and then finish the shot or
    /// placement on the tables' billiard boss.
    /// </summary>
    private IEnumerator DelayedShot(float fDelay, BilliardsPlayerAction playerAction)
    {
        yield return new WaitForSeconds(fDelay);
        billiardTables.billiardBoss.CompleteShoot(playerAction);
    }

    private IEnumerator DelayedPlacement(float fDelay, int fromStep)
    {
        yield return new WaitForSeconds(fDelay);
        billiardTables.billiardBoss.CompletePlacement(fromStep);
    }

    #region RPCs

    /// <summary>
    /// A player value of 1 selects slot 1; any other byte, e.g. 0 or 2, selects slot 2. A null shot
    /// type means a move without a shot, so no player action is built and fromStep is set directly
    /// on the destination. Otherwise fromStep travels inside the player action, and only then is
    /// genderString parsed.
    /// </summary>
    [PunRPC]
    public void OnRPC_SendActorDestination(
        int tableId,
        byte player,
        Vector3 position,
        Vector3 forward,
        string billiardAnimationSequence,
        string playerAction_shotType,
        int fromStep,
        Vector3 cueHit_direction,
        Vector2 cueHit_hitpoint,
        string genderString,
        PhotonMessageInfo phInfo)
    {
        BilliardActorAnimation billiardAnimation = BilliardActorAnimation.Decode(billiardAnimationSequence);
        
        BilliardGameState.Slot slot = (player == 1) ? BilliardGameState.Slot._1 : BilliardGameState.Slot._2;
        L.i("OnRPC_SendActorDestination =>  fromStep=@ tableId=@ player=@ animation=@ shotType=@",
            fromStep,
            tableId,
            player,
            billiardAnimationSequence,
            playerAction_shotType);

        BilliardsPlayerAction playerAction;
        if(playerAction_shotType!=null)
        {
            playerAction = new BilliardsPlayerAction(cueHit_direction, cueHit_hitpoint, playerAction_shotType.ToEnum<BilliardsPlayerAction.ShotType>(), fromStep, genderString.ToEnum<Gender>());
        }
        else
        {
            playerAction = null;
        }

        BilliardActorDestination destination = new BilliardActorDestination(position, forward, billiardAnimation, playerAction);
        
        if(playerAction==null)
        {
            destination.fromStep = fromStep;
        }

        billiardTables.OnActorDestinationReceived(tableId, slot, destination);
    }

	/// <summary>
	/// The sender's nickname and table index are passed along with the parsed operation so the game
	/// master can handle the request.
	/// </summary>
	[PunRPC]
	public void OnRPC_SendBilliardClientOp(int tableIndex, string nicknameOfSender, string operationCode)
	{
		L.i("RPC =>> OnRPC_SendBilliardClientOp: op=@", operationCode);
		BilliardClientOperation op = operationCode.ToEnum<BilliardClientOperation>();
		billiardGameMaster.OnBilliardClientOp (nicknameOfSender, tableIndex, op);
	}

	[PunRPC]
	public void OnRPC_SendBilliardClientOpWithStringParam (int tableIndex, string nicknameOfSender, string operationCode, string stringParam)
	{
		L.i("RPC =>> OnRPC_SendBilliardClientOp: op=@. opponent=@", operationCode, stringParam);
		BilliardClientOperation op = operationCode.ToEnum<BilliardClientOperation>();
		billiardGameMaster.OnBilliardClientOp (nicknameOfSender, tableIndex, op, stringParam);
	}

	/// <summary>
	/// This local challengeData hides the static field of the same name; the stored challenge is
	/// not changed here.
	/// </summary>
	[PunRPC]
	public void OnRPC_CreateChallengeResponseGame(string nicknameOfSender, string challenge)
	{
		L.i("RPC =>> OnRPC_CreateChallengeResponseGame:");
		ThreeballChallenge challengeData = ThreeballChallenge.FromJson(challenge);
		billiardGameMaster.CreateChallengeResponseGame (nicknameOfSender, challengeData);
	}

    /// <summary>
    /// The game type arrives as its enum name and the challenge as JSON; both are parsed before the
    /// game master creates the game.
    /// </summary>
    [PunRPC]
    public void OnRPC_StartSinglePlayerGame(int tableIndex, string nicknameOfSender, string gameTypeString, string challengeData)
    {
        L.i("RPC =>> OnRPC_StartSinglePlayerGame:");
        BilliardGameState.GameType gameType = gameTypeString.ToEnum<BilliardGameState.GameType>();
        ThreeballChallenge challenge = ThreeballChallenge.FromJson(challengeData);
        billiardGameMaster.CreateSinglePlayerGame(tableIndex, nicknameOfSender, gameType, challenge);
    }

    #endregion
}
