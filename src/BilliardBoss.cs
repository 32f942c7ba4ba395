/*
 * Links one billiard table to the local player's cue, cameras, input, avatar animation and
 * networked game state. A state change from the table's callback goes through OnGameStateChanged
 * and ApplyGameState. That stores a displayed copy and switches the view between observer,
 * ball-in-hand and aiming modes. A local shot starts in Shoot, which creates a TurnEventsRecorder
 * and passes the action to the actor recorder. When the actor controller raises onBilliardShot,
 * StartBallAnimation runs the table physics. The physics callbacks then feed the recorder until
 * OnAllBallsStopped sends the applyShot operation. FindGameObjectAndDisableIt must run before the
 * constructor, the host must drive Update, LateUpdate and OnGUI, and isPlayerInsideTable gates
 * nearly all input and camera work.
 */
using UnityEngine;
using System;
using Photon;
using System.Collections.Generic;

public class BilliardBoss
{
    public delegate Vector3 ClampToTableFunction(Vector3 position);
    public delegate void SendActorDestinationDelegate(BilliardActorDestination actorDestination);
    public delegate void StartBallAnimationAction(BilliardsPlayerAction playerAction);
    public const float SCALE_FACTOR = 1.0f;


    GameBoss gameBoss;
    BilliardTable billiardTable;
    public AnimationCurve mouseInputCurve;

    public GameObject[] ballGameObjects;
    public CameraController cameraController;
    public CueController cueController { get; private set; }
    TurnEventsRecorder turnEventsRecorder;
    public TouchAndMousePointerInputController touchOrMousePointerInputController;
    BallShadowManager ballShadowManager;
    BallInHandController ballInHandController;
    /// <summary>
    /// Corners of the playable area, read from the TableMinHelper and TableMaxHelper scene objects
    /// in the constructor. ClampPositionToTable clamps x and z between them.
    /// </summary>
    Vector3 TABLE_MIN;
    Vector3 TABLE_MAX;
    /// <summary>
    /// Set by EnterGame and cleared by Disable. While false, Update skips input, cue, camera and
    /// actor work, and UpdateCameraAndGameObjects leaves the cameras and ball-in-hand UI alone.
    /// </summary>
    bool isPlayerInsideTable;
    GameControlsGui gameControlsGui;
    GameTextOutput gameTextOutput;
    /// <summary>
    /// Static, so every BilliardBoss instance shares one table root. It is filled once by
    /// FindGameObjectAndDisableIt and reactivated by each constructor.
    /// </summary>
    static GameObject billiardTableRootGameObject;
    OutsideIndicatorBoss outsideIndicatorBoss;
    TimeoutController timeoutController;
    DialogsController dialogsController;
    ActorPositionsCalculator actorRecorder;
    public BilliardsActorController actorController;
    public Dictionary<int, BilliardGameState> gameStates;
    /// <summary>
    /// The state this client shows and reasons about. GetGameState, IsLocalPlayersTurn,
    /// IsBallInHand and most turn checks read this field, not the table's own state.
    /// </summary>
    BilliardGameState displayedGameState;
    BillardCornerMenu cornerMenu;
    public GameObject[] pockets;



    /// <summary>
    /// Construction order matters. The cue controller exists before the camera controller that
    /// takes it, and the pockets array is filled before BallInHandController receives it. The
    /// ballInHandController field is assigned before ActorPositionsCalculator reads it. The
    /// queued-actions set exists before the physics callbacks that can reach it are registered.
    /// </summary>
    public BilliardBoss(GameBoss gameBoss, 
                        BilliardTable billiardTable,
                        BilliardGameState gameState)
    {
        // The static root must already be cached by FindGameObjectAndDisableIt. Debug.Break only
        // pauses the editor, and the next line dereferences the root either way.
        if (billiardTableRootGameObject == null) {
            Debug.Break();
        }

        billiardTableRootGameObject.SetActive(true);
        billiardTableRootGameObject.transform.position = billiardTable.GetPosition();
        this.billiardTable = billiardTable;
        this.gameBoss = gameBoss;

        mouseInputCurve = gameBoss.mouseInputCurve;

        isPlayerInsideTable = false;
        TABLE_MIN = GameObject.Find("TableMinHelper").transform.position;
        TABLE_MAX = GameObject.Find("TableMaxHelper").transform.position;


        // The ball array is indexed by BilliardsBall values, so the white ball's object is
        // ballGameObjects[(int)BilliardsBall.white].
        ballGameObjects = billiardTable.GetBallGameObjects();
        CueController cueController_ = new CueController(ballGameObjects[(int)BilliardsBall.white]);
        cameraController = new CameraController(this, cueController_);
        cueController = cueController_;
        ChatManager chatManager = this.gameBoss.GetChatManager();

        outsideIndicatorBoss = new OutsideIndicatorBoss(billiardTableRootGameObject, this.gameBoss.GetNickname());
        GetPocketGameObjects();
        BallInHandController ballInHandController_ = new BallInHandController(this, pockets);
        cornerMenu = new BillardCornerMenu();
        touchOrMousePointerInputController = new TouchAndMousePointerInputController(
            cameraController,
            ballInHandController_,
            mouseInputCurve,
            chatManager,
            cornerMenu,
            this.gameBoss.trShadowBall);

        this.ballInHandController = ballInHandController_;

        // When the turn timer expires, the callback sends endTurnForTimeout for this table and
        // nickname.
        TimeoutController timeoutController_ = new TimeoutController(() => { SendBilliardOp(BilliardClientOperation.endTurnForTimeout); });
        this.timeoutController = timeoutController_;
        // The lambda is evaluated on each call, so the single-player check always reflects the
        // state at that moment rather than at construction.
        this.gameTextOutput = new GameTextOutput(chatManager, () => IsSinglePlayer());
        gameControlsGui = new GameControlsGui(chatManager, this, ballInHandController_, timeoutController_);
        ballShadowManager = new BallShadowManager(ballGameObjects, this.gameBoss.trShadowBall);

        cameraController.InitializeCameras();

        cueController.SetBilliardBoss(this, this.gameBoss.trShadowBall);
        touchOrMousePointerInputController.SetCueController(cueController);
        touchOrMousePointerInputController.SetGameControlsGui(gameControlsGui);
        gameControlsGui.SetCueController(cueController);

        if (billiardTable.tableIndex == 0)
            Debug.Log("desired table");
        // From here on, every state change the table reports is routed into OnGameStateChanged.
        billiardTable.onGameStateWasChangedOnMaster = OnGameStateChanged;
        billiardTable.DisableSimpleTable();

        dialogsController = new DialogsController(
            GetNickname(),
            AcceptOpponent,
            RejectOpponent,
            RequestRematch,
            RejectRematch,
            RestartSinglePlayerGame,
            EndSinglePlayerGame,
            SendThreeballChallengeInvitation);

        Transform billiardTableOriginTransform = this.billiardTable.GetRootGameObject().transform;

        // Uses this.ballInHandController, which was assigned a few lines above. It reports actor
        // destinations back through SendActorDestination.
        actorRecorder = new ActorPositionsCalculator(cueController, ballInHandController, SendActorDestination, billiardTableOriginTransform);
        SetActorController(billiardTableOriginTransform, gameState);

        gameStates = new Dictionary<int, BilliardGameState>();
        displayedGameState = billiardTable.GetBilliardGameState();
        cornerMenu.SetCameraSwitchAction(cameraController.SwitchToCameraMode);
        cornerMenu.SetWalkAwayAction(billiardTable.WalkAwayFromTable);
        cornerMenu.SetHitpointPickerController(cueController.GetHitPointPickerController());
        cornerMenu.SetResignAction(ExitGame);
        cornerMenu.SetBroadCastShotReaction(SendActorReactionShot);

        queuedPlayerActionsForGameSteps = new HashSet<int>();
        billiardTable.SetPhysicsCallbacks(OnAllBallsStopped, OnBallSunk, OnBallPocketingStart, OnBallCollision);
    }

    /// <summary>
    /// GameObject.Find does not return inactive objects. The root is therefore looked up once while
    /// still active, cached in the static field and then deactivated, so later constructors can
    /// reach it again.
    /// </summary>
    public static void FindGameObjectAndDisableIt()
    {
        if (billiardTableRootGameObject == null) {
            billiardTableRootGameObject = GameObject.Find("BilliardGameTable");
            billiardTableRootGameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Picks the avatar of the player whose turn it is, falling back to the local Photon player
    /// name when the state has no such nickname. Each call builds a new actor controller,
    /// subscribes its onBilliardShot event to StartBallAnimation, and replaces the field.
    /// </summary>
    private void SetActorController(Transform billiardTableOriginTransform, BilliardGameState gameState)
    {
        string nickname = gameState.GetNickNameAtTurn();
        if (nickname == null || nickname == string.Empty) {            
            L.i("gamestate does not contain players @", gameState.players.Count);
            nickname = PhotonNetwork.player.name;
        }

        GameObject avatarsParentGameObject = GameObject.Find("Avatars/" + nickname);
        actorController = new BilliardsActorController(billiardTableOriginTransform, avatarsParentGameObject, GetGameState, this); 
        actorController.onBilliardShot += StartBallAnimation;
    }

    /// <summary>
    /// Returns the male props object for "m" or "male" and the female one for any other value. It
    /// returns null when no GameBoss is set.
    /// </summary>
    public GameObject CueClone(string gender)
    {
        GameObject cues = null;

        if (gameBoss != null) {
            if (gender == "m" || gender == "male")
                cues = gameBoss.maleBilliardProps.gameObject;
            else
                cues = gameBoss.femaleBilliardProps.gameObject;
        }

        return cues;
    }

    /// <summary>
    /// The array order fixes the pocket indices. OnBallPocketingStart looks up
    /// pockets[iPocketIndex] with the index the physics reports, so the order must match it.
    /// </summary>
    private void GetPocketGameObjects()
    {
        pockets = new GameObject[6];
        pockets[0] = GameObject.Find("PocketRightFar");
        pockets[1] = GameObject.Find("PocketLeftFar");
        pockets[2] = GameObject.Find("PocketRightClose");
        pockets[3] = GameObject.Find("PocketLeftClose");
        pockets[4] = GameObject.Find("PocketRightCenter");
        pockets[5] = GameObject.Find("PocketLeftCenter");
    }

    public void AcceptOpponent(string nicknameOfApplicant)
    {
        SendBilliardOpWithStringParam(BilliardClientOperation.acceptOpponent, nicknameOfApplicant);
    }

    public void RejectOpponent(string nicknameOfApplicant)
    {
        SendBilliardOpWithStringParam(BilliardClientOperation.rejectOpponent, nicknameOfApplicant);
    }

    /// <summary>
    /// A ThreeballChallenge is built only when an invitee is given. With a null invitee, the start
    /// RPC gets a null challenge. The session activity is "Billiards.3ball" for threeball and
    /// "Billiards.8ball" for every other game type.
    /// </summary>
    public void StartGame(BilliardGameState.GameType gameType, string invitee)
    {
        string challengerId = GetNickname();
        ThreeballChallenge threeballChallenge = null;
        if (invitee != null) { 
            threeballChallenge = new ThreeballChallenge(); 
            threeballChallenge.inviteeId = invitee;
            threeballChallenge.challengerId = challengerId;
        }


        int tableIndex = billiardTable.tableIndex;
        gameBoss.rpc.CallRPC_StartSinglePlayerGame(tableIndex, challengerId, gameType, threeballChallenge);

        string gameActivityType = "Billiards.8ball";
        if (gameType == BilliardGameState.GameType.threeball)
            gameActivityType = "Billiards.3ball";
        gameBoss.UpdateSessionActivity(gameActivityType, invitee);
    }

    public void EndSinglePlayerGame()
    {
        SendBilliardOp(BilliardClientOperation.endSinglePlayerGame);
        gameBoss.UpdateSessionActivity(string.Empty, string.Empty);
    }

    /// <summary>
    /// Re-applies the current displayed state through the normal state-change path, refreshing view
    /// and dialogs without a network change.
    /// </summary>
    public void ContinueGame()
    {
        BilliardGameState gameState = GetGameState();
        OnGameStateChanged(gameState);
    }

    /// <summary>
    /// Plays the sunk sound at the ball's position. When the white ball is sunk, the cue camera
    /// starts orbiting that pocket instead of the ball.
    /// </summary>
    void OnBallPocketingStart(int iBall, int iPocketIndex)
    {
        Vector3 positionOfBall = ballGameObjects[iBall].transform.position;
        gameBoss.PlaySound(GameBoss.BilliardsSoundClip.ballSunk, positionOfBall, 1f);
        if (iBall == (int)BilliardsBall.white) {
            Transform pocketTransform = pockets[iPocketIndex].transform;
            this.cameraController.GetCueCameraController().SetOrbittingCenterTransform(pocketTransform);
        }
              
    }

    /// <summary>
    /// The white ball hitting another ball is forwarded with the other ball's index. Two object
    /// balls only produce the sound. A ball paired with itself is logged as an error. The sound
    /// plays at ball A with the collision strength as its volume factor.
    /// </summary>
    public void OnBallCollision(int ballIndexA, int ballIndexB, float normalizedCollisionStrength)
    {
        if (ballIndexA == (int)BilliardsBall.white && ballIndexB!=(int)BilliardsBall.white) {
            OnWhiteHitBall(ballIndexB);
        } else if (ballIndexB == (int)BilliardsBall.white && ballIndexA != (int)BilliardsBall.white) {
            OnWhiteHitBall(ballIndexA);
        } else if (ballIndexA == ballIndexB) {
            Debug.LogError("ball hit itself?");
        }

        Vector3 positionOfBall = ballGameObjects[ballIndexA].transform.position;
        gameBoss.PlaySound(GameBoss.BilliardsSoundClip.ballCollision, positionOfBall, normalizedCollisionStrength);
    }

    /// <summary>
    /// Choice 0 ends the single-player game. Any other choice shows the cue again, since EndSpGame
    /// hid it before asking. The box is closed in both cases.
    /// </summary>
    private void ResignationSinglePlayerChoice(MessageBox.MessageBoxLevel mbLevel, string strKey, int iChoice, string EnteredText = null)
    {
        if (iChoice == 0)
        {
            EndSinglePlayerGame();
        }
        else
        {
            cueController.ShowCueModels();
        }
        Surreal.CloseMessageBox(ResignationSinglePlayerChoice, mbLevel);
    }
    /// <summary>
    /// Only choice 0 resigns. Any other choice just closes the box.
    /// </summary>
    private void ResignationChoice(MessageBox.MessageBoxLevel mbLevel, string strKey, int iChoice, string EnteredText = null)
    {
        if (iChoice == 0)
        {
            Resign();
        }

        Surreal.CloseMessageBox(ResignationChoice, mbLevel);
    }

    /// <summary>
    /// Single-player games get an "End this game?" confirmation. All other modes ask whether to
    /// resign, which leads to Resign.
    /// </summary>
    public void ExitGame()
    {
        if (GetGameState().mode == BilliardGameState.Mode.singlePlayer)
        {
            EndSpGame();
        }
        else
        {
            Surreal.ShowMessageBox(
               ResignationChoice,
               "Do you want to resign?",
                string.Empty,
                Hotspot.SurrealPlayerName,
                null,
               MessageBox.MessageBoxType.YesNo,
               MessageBox.MessageBoxLevel.Important,
               MessageBox.MessageBoxIcon.Attention,
               string.Empty,
                "#736c40"
            );
        }
    }

    private void EndSpGame()
    {
        cueController.HideCueModels();
        Surreal.ShowMessageBox(
                ResignationSinglePlayerChoice,
                "End this game?",
                string.Empty,
                Hotspot.SurrealPlayerName,
                null,
                 MessageBox.MessageBoxType.YesNo,
                 MessageBox.MessageBoxLevel.Important,
                 MessageBox.MessageBoxIcon.Attention,
                 string.Empty,
                "#736c40"
            );
    }

    /// <summary>
    /// Reads the table's own state, not the displayed copy. When the local nickname is not among
    /// its players, it logs an error and falls back to slot _1.
    /// </summary>
    public BilliardGameState.Slot GetPlayersSlot()
    {
        BilliardGameState.Player p = GetBilliardTable().GetBilliardGameState().GetPlayer(GetNickname());
        if (p==null)
        {
            Debug.LogError("player is null");
            return BilliardGameState.Slot._1;
        }
        return p.slot;
    }


    //======================================
    // ACTOR ANIMATION CONTROLLER
    //
    //  (=controller used for animating avatars using billiardsplayeraction)
    //======================================

    void StartBallAnimation(BilliardsPlayerAction playerAction)
    {
        if (playerAction.shotType == BilliardsPlayerAction.ShotType.whiteballPlacement)
        {
            ShowWhiteBallBasedOnActorAnimation(playerAction);
        }
        else if (playerAction.shotType == BilliardsPlayerAction.ShotType.regularShot || 
                 playerAction.shotType == BilliardsPlayerAction.ShotType.breakShot)
        {
            if (playerAction.fromStep == 0)
            {
                billiardTable.Rack(displayedGameState.gameType);
            }

            // Remembered so that OnAllBallsStopped can later drop this action's step from the
            // queued set.
            playerActionCurrentlyInPlayback = playerAction;
            billiardTable.Shoot(playerAction);
            PlayCueShotSound();
        }
    }

    /// <summary>
    /// The action's 2D hitpoint is used as the ball's table-plane position, with x staying x, y
    /// becoming z and height set to 0. The position is then read back from the table and converted
    /// into the table root's local space. It is sent with the table's current step as a
    /// whiteballPlacement operation.
    /// </summary>
    private void ShowWhiteBallBasedOnActorAnimation(BilliardsPlayerAction playerAction)
    {
        billiardTable.PlaceBall((int)BilliardsBall.white, new Vector3(playerAction.hitpoint.x, 0, playerAction.hitpoint.y));
        Vector3 worldPos = billiardTable.GetBallPosition((int)BilliardsBall.white);
        Vector3 relativePos = billiardTable.GetRootGameObject().transform.InverseTransformPoint(worldPos);
        int iStep    = billiardTable.GetBilliardGameState().step;
        BilliardsWhiteballPlacement bwbPlacement = new BilliardsWhiteballPlacement(iStep, relativePos);

        SendBilliardOpWithStringParam(BilliardClientOperation.whiteballPlacement, bwbPlacement.Encode());
    }

    bool IsSinglePlayer()
    {
        return GetBilliardTable().GetBilliardGameState().mode == BilliardGameState.Mode.singlePlayer;
    }

    public void OnDrawGizmos()
    {
    }

    //=========================================
    // Aiming
    //=========================================
    private void StartAiming(bool shouldResetCueCameraToInitialDirection, bool wasBallInHandLastRound, bool isPlayersTurn)
    {
        cameraController.GetCueCameraController().SetWhiteballAsOrbittingCenter();
        if (isPlayerInsideTable) {
            cueController.ResetCueAndHitpoint();
        }

        if (shouldResetCueCameraToInitialDirection) {
            cameraController.GetCueCameraController().MoveToCue();
        }

        if (wasBallInHandLastRound && isPlayersTurn) 
        {
            cameraController.SetCueCameraRotationToBreakingDirection();
            cameraController.SetFreeCameraRotationToBreakingDirection();
        }
    }


    //==============================================
    // UPDATES
    //==============================================


    public void Update()
    {
        if (isPlayerInsideTable)
        {
            if (gameControlsGui != null)
            {
                gameControlsGui.OnUpdate();
            }
            if (touchOrMousePointerInputController != null)
            {
                touchOrMousePointerInputController.OnUpdate();
            }
            if (cueController != null)
            {
                cueController.OnUpdate();
            }
            if (cameraController != null)
            {
                cameraController.OnUpdate();
            }
            if (ballInHandController != null)
            {
                ballInHandController.OnUpdate();
            }
        }
        // Computed every frame, even outside the table, though only the actor recorder below uses
        // it.
        Gender gender = GetGenderFromNickname( GetNickname());

        if (isPlayerInsideTable)
        {
            bool gestureEnded = false;
            if (touchOrMousePointerInputController != null)
                gestureEnded = touchOrMousePointerInputController.bGestureEnded; //  when player attemts to shoot by swiping cue
            // The actor recorder gets the displayed step and whether a swipe gesture just ended,
            // which is how a cue swipe counts as a shot attempt.
            if (actorRecorder != null)
                actorRecorder.OnUpdate(GetGameState().step, gender, gestureEnded);
            if (actorController != null)
                actorController.OnUpdate();

            if (timeoutController != null)
                timeoutController.CheckIfTimedOut();

            
        }
    }

    
    public string GetNickname()
    {
        return gameBoss.GetNickname();
    }

    /// <summary>
    /// The cue's late update runs only at the table. Ball shadows follow the balls even when the
    /// player is away.
    /// </summary>
    public void LateUpdate()
    {
        if (isPlayerInsideTable)
        {
            if (cueController != null)
                cueController.OnLateUpdate();
        }
        if (ballShadowManager != null)
            ballShadowManager.OnLateUpdate();
    }


    //======================================
    //  GUI
    //======================================

    public void OnGUI()
    {
        if (gameControlsGui != null)
        {
            gameControlsGui.OnGUI(isPlayerInsideTable);
        }
    }

    //Called when game state is changed and photon sends RPC to each client
    void OnGameStateChanged(BilliardGameState gameState)
    {
        int iGameSenderStep = gameState.step - 1;
        ApplyGameState(gameState);
        if (gameState.status == BilliardGameState.Status.emptyTable || gameState.status == BilliardGameState.Status.deadGame) 
        {
            billiardTable.EndKickPlayerOutOfGame();
        }
        else if (actorController != null) // if computer movements are defined for this current turn step then do them 
            actorController.StartAnyQueuedAnimationsForTheNewTurn(gameState.step);
        
	}
    

	/// <summary>
	/// Stores a new BilliardGameState built from the incoming one as the displayed state before
	/// anything else. IsLocalPlayersTurn() below reads that stored state. The turn timer starts
	/// only on the local player's turn, and the dialog controller decides whether the new state
	/// needs a dialog.
	/// </summary>
	public void ApplyGameState(BilliardGameState gameState )
    {
        displayedGameState = new BilliardGameState(gameState);
        UpdateCameraAndGameObjects(gameState);
        billiardTable.UpdateBallPositions(gameState);

        if (outsideIndicatorBoss!=null)
            outsideIndicatorBoss.OnUpdate(gameState);
        if (IsLocalPlayersTurn())
        {
            timeoutController.OnTurnStarted(gameState.mode);
        }
        dialogsController.MaybeShowDialog(gameState, cueController);
    }

    
	/// <summary>
	/// There are three cases. If it is not the local player's turn, the view switches to observing
	/// with the free camera. On the local turn with ball in hand, or a dead or finished game, the
	/// white ball is disabled for manual placement. On any other local turn, the white ball is
	/// placed where its object stands and aiming starts. Camera and menu changes happen only while
	/// the player is at the table.
	/// </summary>
	void UpdateCameraAndGameObjects(BilliardGameState gameState)
	{

		if (!IsLocalPlayersTurn(gameState))
		{ 
			Transform billiardsRootTransform = billiardTable.GetRootGameObject().transform;
            // Rebuilds the actor controller so the animated avatar is the player now at turn.
            SetActorController(billiardsRootTransform, gameState);
            
			cueController.HideCueModels();
			cornerMenu.SwitchToObserverMode();
			ballInHandController.Hide();
			// The opponent ball-in-hand message is printed only when the state says the local
			// player is waiting on the opponent.
			if (gameState.IsWaitingForOpponentToMakeHisTurn(GetNickname()) && gameState.isBallInHand)
			    gameTextOutput.PrintLocalMessage(R.String.LOCAL_OPPONENTS_TURN_WITH_BALL_IN_HAND);
			cameraController.SwitchToCameraMode(CameraController.CameraMode.free, false);
		}
		else
		{
			if (gameState.isBallInHand || gameState.status == BilliardGameState.Status.deadGame || gameState.status == BilliardGameState.Status.gameOver)
			{
				billiardTable.DisableBall((int)BilliardsBall.white);
				if (isPlayerInsideTable)
				{
					cornerMenu.SwitchToBallInHandMode();
					ballInHandController.ShowAtInitialPosition();
					cameraController.SwitchToBallInHandCameraMode();
					cameraController.GetFreeCameraController().SetToPanoramaPosition(ballInHandController.GetWhiteBallPosition());
					cameraController.SetFreeCameraRotationToBreakingDirection();
				}
				if (isPlayerInsideTable)
					gameTextOutput.PrintLocalMessage(R.String.LOCAL_YOUR_TURN_WITH_BALL_IN_HAND);
			}
			else
			{
				// Re-places the white ball at its scene object's current position, ending any
				// disabled ball-in-hand state from a previous turn.
				billiardTable.PlaceBall((int)BilliardsBall.white, ballGameObjects[(int)BilliardsBall.white].transform.position);
				if (isPlayerInsideTable)
					ballInHandController.Hide();
				if (isPlayerInsideTable)
				{
					cornerMenu.SwitchToPlayerMode();
					cameraController.SwitchToCurrentPlayingCameraMode();

					BilliardGameState.Player playerAtTurn = gameState.GetPlayerAtTurn();
					bool isPlayerAtTurn = playerAtTurn != null && playerAtTurn.name == GetNickname();
					// The cue camera is reset to its initial direction only for the break shot.
					StartAiming(gameState.status == BilliardGameState.Status._1breakshot, gameState.WasBallInHandLastRound()
						, isPlayerAtTurn);
				}
				if (isPlayerInsideTable)
					gameTextOutput.PrintLocalMessage(R.String.LOCAL_YOUR_TURN_STANDARD);
			}
		}
	}


    /// <summary>
    /// A non-null turnEventsRecorder means Shoot ran on this client, so this client reports the
    /// shot. Otherwise the stopped balls belonged to a replayed remote shot. Then only the replayed
    /// action's step is removed from the queued set.
    /// </summary>
    void OnAllBallsStopped()
    { 
        Debug.Log("ALL BALLS STOPPED for " + GetGameState().step + " at " + DateTime.Now );
        
        if (turnEventsRecorder != null) //Now, these are my actions!    can ignore when we are viewing someone else's actions
        {
            Debug.LogWarning("NOT echoed  -- sending OP, at " + DateTime.Now );

            TurnEventsRecorder.TurnRating turnRating;

            BilliardGameState gameStateFromLocalBilliardTable = GetBilliardTable().GetBilliardGameState();
            BilliardGameState gameStateFromGameBoss = GetGameState();
            int iStepNumOfSender = gameStateFromGameBoss.step;

            // GetGameState returns the displayed state itself, so this writes the scene's ball
            // positions and rotations into the displayed state before they are encoded.
            gameStateFromGameBoss.ReadPositionAndRotationFromScene(ballGameObjects, billiardTable.GetRootGameObject().transform);

            // The shot carries the step it started from, the ball positions just read, and the
            // events recorded during the shot.
            BilliardsShot billiardsShot = new BilliardsShot(iStepNumOfSender,
                                                            gameStateFromGameBoss.balls,
                                                            turnEventsRecorder.turnEvents);

            SendBilliardOpWithStringParam(BilliardClientOperation.applyShot, billiardsShot.Encode());

            // The events are applied to a separate copy only to compute the turn rating. The
            // displayed state stays as received until the next state change arrives.
            BilliardGameState stateOfTheGameAfterThisShot = new BilliardGameState(gameStateFromGameBoss);

            turnEventsRecorder.ApplyToGameState(stateOfTheGameAfterThisShot, out turnRating, null); // Copy our shot result to copied gameState

            Gender finalPredictionGender = GetGenderFromNickname(GetNickname());
            // The post-turn avatar destination is tagged with the next step, the step the state
            // will have once the shot is applied.
            actorRecorder.SendPostTurnActorDestination(turnRating, iStepNumOfSender + 1, finalPredictionGender); // Build actorDestination points (for my actor) and send to others
            // Clearing the recorder makes a later all-stopped callback, for example from a replay,
            // take the non-sending branch.
            turnEventsRecorder = null; /// Since ALL BALLS STOPPED and we're done
        }
        else // Means all balls just stopped on remote-player's shot that had already applied to the gamestate = can ignore
        {
            Debug.LogWarning("Echoed -- dont send op, at " + DateTime.Now );
            if (playerActionCurrentlyInPlayback != null)
            {
                var playerActionID = playerActionCurrentlyInPlayback.fromStep;
                int predictionStep = playerActionID + 1;
                
                //To avoid possible future echo from this playerAction
                queuedPlayerActionsForGameSteps.Remove(playerActionID);
            }
        }
    }

    public BilliardGameState GetGameState()
    {

        return displayedGameState;
    }

    /// <summary>
    /// For a finished game, it lists every winner joined by commas. Two winners p1 and p2 give
    /// "Game over! p1,p2 won", and no winners leave an empty name list. Otherwise the suit text
    /// comes first, then the turn text. If it is the local player's turn in status _1turn with suit
    /// S assigned, the result is "(S) Your turn. (_1turn)".
    /// </summary>
    public string GetTurnMessageText()
    {
        BilliardGameState game = GetGameState();

        if (game.status == BilliardGameState.Status.gameOver)
        {
            List<string> winners = new List<string>();
            foreach (var player in game.players)
            {
                if (player.gameResult == BilliardGameState.Player.GameResult.win)
                    winners.Add(player.name);
            }
            string[] winnerArray = winners.ToArray();
            string winnerList = string.Join(",", winnerArray);
            return "Game over! " + winnerList + " won";
        }
        string nicknameAtTurn = game.GetNickNameAtTurn();
        string statusText = game.status.ToString();
        string turnText;
        if (IsLocalPlayersTurn(game))
        {
            turnText = string.Format("Your turn. ({0})", statusText);
        }
        else
        {
            turnText = string.Format("{0}'s turn. ({1})", nicknameAtTurn, statusText);
        }
        // GetPlayer can return null (see GetPlayersSlot); the suit then counts as not assigned.
        BilliardGameState.Player playerAtTurn = game.GetPlayer(nicknameAtTurn);
        BilliardGameState.Suit? suit = null;
        if (playerAtTurn != null)
            suit = playerAtTurn.suit;
        // A nullable enum prints its underlying enum name through ToString.
        string suitText = suit.HasValue ? "(" + suit.ToString() + ")" : "notAssigned";
        return string.Format("{0} {1}", suitText, turnText);
    }



    /// <summary>
    /// Sunk balls count toward the recorded turn only on the local player's turn and while a shot
    /// is being recorded.
    /// </summary>
    void OnBallSunk(int iBall)
    {
        BilliardGameState gameState = GetGameState();
        if (IsLocalPlayersTurn(gameState))
        {
            if (turnEventsRecorder != null)
            {
                turnEventsRecorder.OnBallSunk(gameState, iBall);
            }
        }
    }


    private bool IsLocalPlayersTurn(BilliardGameState gameState)
    {
        return gameState.IsPlayersTurn(GetNickname());
    }


    /// <summary>
    /// Records which object ball the white ball struck first or at all. The recorder decides which.
    /// Nothing is recorded without an active local shot.
    /// </summary>
    public void OnWhiteHitBall(int ballIndex)
    {
        if (turnEventsRecorder==null) return;
        BilliardGameState gameState = GetGameState();
        if (!IsLocalPlayersTurn(gameState)) return;

        turnEventsRecorder.OnWhiteballHitObjectball(gameState, ballIndex);
    }

    /// <summary>
    /// Acts only while the local avatar is standing. It stops the turn timer, moves the white ball
    /// locally and hands a placement action for the current step to the actor recorder. The
    /// placement operation itself is sent from ShowWhiteBallBasedOnActorAnimation or
    /// CompletePlacement, not here.
    /// </summary>
    public void OnWhiteballPlaced(Vector3 position)
    {
        if (Hotspot.hotSunavi.IsStanding())
        {
            timeoutController.OnTurnEnded();

            Vector3 relativePos = billiardTable.GetRootGameObject().transform.InverseTransformPoint(position);
            billiardTable.PlaceBall((int)BilliardsBall.white, position);

            BilliardGameState gameState = GetGameState();
            int stateOfTheGameWhenThisShotStarts = gameState.step;

            Gender gender = GetGenderFromNickname(GetNickname());
            BilliardsPlayerAction playerAction = BilliardsPlayerAction.CreateForWhiteballPlacement(stateOfTheGameWhenThisShotStarts, gender, position);

            actorRecorder.SendActorActionDestination(playerAction);
        }
    }

    /// <summary>
    /// Sends the white ball's current table-local position as the placement for the given step.
    /// </summary>
    public void CompletePlacement(int fromStep)
    {
        Vector3 posInGameScene = billiardTable.GetBallPosition((int)BilliardsBall.white);
        Vector3 relativePos = billiardTable.GetRootGameObject().transform.InverseTransformPoint(posInGameScene);

        BilliardsWhiteballPlacement bwbPlacement = new BilliardsWhiteballPlacement(fromStep, relativePos);
        SendBilliardOpWithStringParam(BilliardClientOperation.whiteballPlacement, bwbPlacement.Encode());
    }

    /// <summary>
    /// A zero shot force only prints a hint. Otherwise the shot needs both the cue's permission and
    /// a standing avatar. The ball physics does not start here. The action goes to the actor
    /// recorder, and the balls are struck later through StartBallAnimation or CompleteShoot.
    /// </summary>
    public void Shoot()
    {
        if (cueController.IsShotForceZero())
        { 
            gameTextOutput.PrintLocalMessage(R.String.PLEASE_ADJUST_FORCE_BY_TOUCHING_CUE_STICK);
        }
        else if (cueController.CanShoot() && Hotspot.hotSunavi.IsStanding())
        {
            BilliardGameState gameState = GetGameState();
            Gender gender = GetGenderFromNickname(GetNickname());
            BilliardsPlayerAction playerAction = cueController.GetPlayerActionAndHideTheCue(gameState, gender);

            timeoutController.OnTurnEnded();

            // Creating the recorder marks this client as the shooter. OnBallSunk, OnWhiteHitBall
            // and OnAllBallsStopped all depend on it being non-null.
            turnEventsRecorder = new TurnEventsRecorder(gameState, gameTextOutput.CreateEvent);

            actorRecorder.SendActorActionDestination(playerAction);
        }
    }


    /// <summary>
    /// Runs the physics and cue sound for an action directly, without racking or tracking it as the
    /// action in playback, unlike StartBallAnimation.
    /// </summary>
    public void CompleteShoot(BilliardsPlayerAction playerAction )
    {
        billiardTable.Shoot(playerAction);
        PlayCueShotSound();
        
    }

    /// <summary>
    /// Looks up the avatar under "/Avatars/" for PhotonNetwork.playerName and reads its nav agent's
    /// female flag. It returns female when the avatar or agent is missing.
    /// </summary>
    private static Gender GetGenderFromNickname(string nickname)
    {
        Gender gender = Gender.female;
        GameObject unityAvatar = GameObject.Find("/Avatars/" + PhotonNetwork.playerName);
        if (unityAvatar != null)
        {
            SurrealNavAgent sna = unityAvatar.GetComponent<SurrealNavAgent>();
            if (sna != null)
            {
                gender = sna.bIsFemale ? Gender.female : Gender.male;
            }
        }
        return gender;
    }




    /// <summary>
    /// Sends an invitation with the displayed state's threeball challenge, then ends the
    /// single-player game.
    /// </summary>
    void SendThreeballChallengeInvitation()
    {
        ThreeballChallenge threeballChallenge = GetGameState().threeballChallenge;
        ThreeballFacebookChallenges.InviteToChallenge(threeballChallenge);
        EndSinglePlayerGame();
    }

    private void PlayCueShotSound()
    {
        Vector3 positionOfWhiteBall = ballGameObjects[(int)BilliardsBall.white].transform.position;
        gameBoss.PlaySound(GameBoss.BilliardsSoundClip.playerAction, positionOfWhiteBall, 1f);
    }

    /// <summary>
    /// The slot comes from the table's status. _1turn and _1breakshot map to slot _1, and _2turn
    /// maps to slot _2. Any other status, such as a finished game, drops the destination without
    /// sending.
    /// </summary>
    void SendActorDestination(BilliardActorDestination actorDestination)
    {
        BilliardGameState gameState = billiardTable.GetBilliardGameState();
        BilliardGameState.Slot slot; 
        if (gameState.status == BilliardGameState.Status._1turn || gameState.status == BilliardGameState.Status._1breakshot)
        {
            slot = BilliardGameState.Slot._1;
        }
        else if (gameState.status == BilliardGameState.Status._2turn)
        {
            slot = BilliardGameState.Slot._2;
        }
        else
        {
            return;
        }

        gameBoss.rpc.CallRPC_SendActorDestination(billiardTable.tableIndex, slot, actorDestination);
    }

    void SendActorReactionShot(BillardCornerMenu.Button button)
    {
    }
    
    /// <summary>
    /// The requester of the timeout is the winner. If that nickname is the local one, the win
    /// message prints, otherwise the loss message.
    /// </summary>
    private void ShowTimeoutMessages(string nicknameOfRequester, string nicknameOfLoser)
    {
        R.String messageResId;
        if (nicknameOfRequester == GetNickname())
            messageResId = R.String.LOCAL_YOU_WON_BECAUSE_OF_TIMEOUT;
        else
            messageResId = R.String.LOCAL_YOU_LOST_BECAUSE_OF_TIMEOUT;

        gameTextOutput.PrintLocalMessage(messageResId);
    }

    private void ShowResignationMessages(string nicknameOfResigner, string nicknameOfWinner)
    {
    }

    /// <summary>
    /// The kitchen is the 26% of the table's x range nearest TABLE_MAX.x. For example, with
    /// TABLE_MIN.x = -1 and TABLE_MAX.x = 1, min_x becomes 1 - 0.26 * 2 = 0.48, so x = 0 clamps to
    /// 0.48. The y value is passed through unchanged.
    /// </summary>
    public Vector3 ClampPositionToTable(Vector3 position, bool clampToKitchen)
    {
        float min_x = TABLE_MIN.x;

        if (clampToKitchen)
        {
            min_x = TABLE_MAX.x - 0.26f * (TABLE_MAX.x - TABLE_MIN.x);
        }

        float x = Mathf.Clamp(position.x, min_x, TABLE_MAX.x);
        float y = position.y;
        float z = Mathf.Clamp(position.z, TABLE_MIN.z, TABLE_MAX.z);
        return new Vector3(x, y, z);
    }

    public void LogPrintGameState()
    {
        L.i("==============[LogPrintGameState]================");
        L.i(GetGameState().ToString());
        L.i("=================================================");
    }

    /// <summary>
    /// Disables cameras, menu and cue first, then removes the ball shadows and deactivates the
    /// shared table root. A new BilliardBoss can reactivate the root later.
    /// </summary>
    public void QuitGame()
    {
        Disable();
        ballShadowManager.DestroyAllBallShadowObjects();
        BilliardBoss.billiardTableRootGameObject.SetActive(false);
    }

    public BilliardTable GetBilliardTable() { 
        return this.billiardTable; 
    }

    /// <summary>
    /// Setting the flag first lets UpdateCameraAndGameObjects apply the camera and menu changes it
    /// skips while the player is away. The local avatar's exit handler is set to ExitGame, so
    /// leaving goes through the resign or end prompt.
    /// </summary>
    public void EnterGame()
    {
        isPlayerInsideTable = true;
        BilliardGameState gameState = GetGameState();
        if (isPlayerInsideTable)
        {
            SetActorController(billiardTable.GetRootGameObject().transform, gameState);
            cornerMenu.Show();
            UpdateCameraAndGameObjects(gameState);

            GameObject avatarsParentGameObject = GameObject.Find("Avatars/" + Hotspot.SurrealPlayerName);
            SurrealNavAgent surrealNavAgent = avatarsParentGameObject.GetComponent<SurrealNavAgent>();
            if (surrealNavAgent != null)
            {
                surrealNavAgent.CurrentGameExitHandler = ExitGame;
            }
        }
    }

    public bool ContainsThisColliderObject(GameObject colliderGameObject)
    {
        // Compares against the table's outside collider child under TableGroup in the shared root.
        return billiardTableRootGameObject.transform.Find("TableGroup/outsideCollider").gameObject == colliderGameObject;
    }

    public void Disable()
    {
        cameraController.DisableAllCameras();
		cornerMenu.Hide();
		cueController.HideCueModels();
		isPlayerInsideTable = false;
    }

    /// <summary>
    /// Sends resign only when the displayed state allows it, and then clears the session activity.
    /// Otherwise it just logs.
    /// </summary>
    public void Resign()
    {
        BilliardGameState gameState = GetGameState();
        if (gameState.CanResign())
        {
            SendBilliardOp(BilliardClientOperation.resign);
            gameBoss.UpdateSessionActivity(string.Empty, string.Empty);
        }
        else
        {
            L.i("Tried to resign but can't..");
        }
    }

    /// <summary>
    /// Sends the rematch request and also tells the opponent by chat, with the local nickname
    /// filled into the text.
    /// </summary>
    public void RequestRematch()
    {
        SendBilliardOp(BilliardClientOperation.requestRematch);
        SendChatMessageToOpponent("[Billiards] @ wants rematch.".F(GetNickname()));
    }

    /// <summary>
    /// Finds the opponent of the local player in the displayed state and sends the chat to that
    /// nickname.
    /// </summary>
    private void SendChatMessageToOpponent(string message)
    {
        BilliardGameState gameState = GetGameState();
        BilliardGameState.Player player = gameState.GetPlayer(GetNickname());
        string opponentNickname = gameState.GetOpponent(player).name;
        Hotspot.SendChatMessage(opponentNickname, message);
    }

    /// <summary>
    /// Restarts with the game type of the displayed state. gameType.Value throws if that nullable
    /// type has no value. No challenge is passed, and the activity string follows the same 8ball or
    /// 3ball rule as StartGame.
    /// </summary>
    public void RestartSinglePlayerGame()
    {
        cueController.HideCueModels();
        gameBoss.rpc.CallRPC_StartSinglePlayerGame(billiardTable.tableIndex, GetNickname(), displayedGameState.gameType.Value, null);

        string gameActivityType = "Billiards.8ball";
        if (displayedGameState.gameType.Value == BilliardGameState.GameType.threeball)
            gameActivityType = "Billiards.3ball";
        gameBoss.UpdateSessionActivity(gameActivityType, string.Empty);
    }

    /// <summary>
    /// The reject operation is sent only when the state allows it, but the chat message to the
    /// opponent is sent in every case.
    /// </summary>
    public void RejectRematch()
    {
        if (GetGameState().CanRequestOrRejectRematch(GetNickname()))
        {
            SendBilliardOp(BilliardClientOperation.rejectRematch);
        }
        SendChatMessageToOpponent("[Billiards] @ does not want a rematch.".F(GetNickname()));
    }

	/// <summary>
	/// Every client operation is addressed by this table's index and the local nickname.
	/// </summary>
	private void SendBilliardOp(BilliardClientOperation operation)
	{
		gameBoss.rpc.CallRPC_SendBilliardClientOp(billiardTable.tableIndex, GetNickname(), operation);
	}

	private void SendBilliardOpWithStringParam(BilliardClientOperation operation, string theStringParam)
	{
		gameBoss.rpc.CallRPC_SendBilliardClientOpWithStringParam(billiardTable.tableIndex, GetNickname(), operation, theStringParam);
	}

    public bool IsBallInHand()
    {
        return displayedGameState.isBallInHand;
    }

    public bool IsLocalPlayersTurn()
    {
        return IsLocalPlayersTurn(displayedGameState);
    }

    public bool CanPlaceWhiteball()
    {
        return ballInHandController.CanPlaceBallHere();
    }

    /// <summary>
    /// True only for an active or finished game, based on the table's status, and only when the
    /// local player is in the displayed state's player list.
    /// </summary>
    public bool ShouldPlayerBoardTheGameInstantly()
    {
        BilliardGameState gameState = GetBilliardTable().GetBilliardGameState();
        bool isTurnStatus = (gameState.status == BilliardGameState.Status._1breakshot ||
                            gameState.status == BilliardGameState.Status._1turn ||
                            gameState.status == BilliardGameState.Status._2turn || 
                            gameState.status == BilliardGameState.Status.gameOver);
        if (isTurnStatus) {
            isTurnStatus = GetGameState().IsNicknameInPlayersList(Hotspot.SurrealPlayerName);
        }
        return isTurnStatus;
    }

    public bool IsHitpointPickerActive()
    {
        return cueController.GetHitPointPickerController().enabled;
    }

    public void LeaveHitpointPicker()
    {
        cueController.GetHitPointPickerController().TryToExitHitpointPickingMode();
    }

    /// <summary>
    /// Set by StartBallAnimation for regular and break shots. OnAllBallsStopped reads its fromStep.
    /// </summary>
    public BilliardsPlayerAction playerActionCurrentlyInPlayback;
    /// <summary>
    /// Steps of shot actions received from the network. OnActorDestinationReceived adds them, and
    /// OnAllBallsStopped removes the step of the action that just finished replaying. Adding a step
    /// twice leaves one entry.
    /// </summary>
    private HashSet<int> queuedPlayerActionsForGameSteps;

    internal void OnActorDestinationReceived(BilliardGameState.Slot playerEnum, BilliardActorDestination actorDestination)
    {
        L.i("OnActorDestinationReceived: playerEnum=@ for destionation-step @ and step @", playerEnum, actorDestination.fromStep, GetGameState().step);
        // A missing controller is rebuilt here; when one exists, it is rebuilt only when the
        // animated actor or its avatar is gone (its player left) or belongs to someone other than
        // the player now at turn.
        if (actorController == null)
        {
            Debug.LogWarning("why is actorcontroller null here???");
            SetActorController(billiardTable.GetRootGameObject().transform, GetGameState());
        }
        else 
        {
            var actor = actorController.CurrentActor();
            if (actor == null)
            { 
                Debug.LogWarning("BillardActor is null!");
            }
            else
            {
                var gameState = GetGameState();
                if (gameState == null)
                {
                    Debug.LogWarning("Game state is null!");
                }
                else
                {
                    var player = gameState.GetPlayerAtTurn();
                    if (player == null)
                    {
                        Debug.LogWarning("player is null!");
                    }
                    else
                    {
                        var reactionActor = actor.CurrentActor();
                        if (reactionActor == null)
                        {
                            Debug.LogWarning("Actor is null!");
                            SetActorController(billiardTable.GetRootGameObject().transform, GetGameState());
                        }
                        else if ( reactionActor.scriptMovement == null || reactionActor.scriptMovement.name != player.name)
                        {
                            SetActorController(billiardTable.GetRootGameObject().transform, GetGameState());
                        }
                    }
                }
            }
        }

        // The destination is queued with the displayed step. OnGameStateChanged later starts
        // queued animations for each new step.
        actorController.AddActorDestination(actorDestination, GetGameState().step);
        BilliardsPlayerAction playerAction = actorDestination.GetPlayerAction();
            // Post-shot animations carry no ball physics, so only real shot or placement actions
            // are tracked by step.
            if (playerAction != null && playerAction.shotType != BilliardsPlayerAction.ShotType.postShotAnimation)
            {
                queuedPlayerActionsForGameSteps.Add(playerAction.fromStep);
            }
    }

    /// <summary>
    /// A ball-in-hand placement in the previous round means the shot must start from the kitchen,
    /// the area ClampPositionToTable limits with clampToKitchen.
    /// </summary>
    internal bool IsPlayerRequiredToShootOutOfKitchen()
    {
        return displayedGameState.WasBallInHandLastRound();
    }
}
