/*
 * Runs one bowling lane. It registers callbacks on the lane's Interactor so that a click opens a
 * game-mode prompt and an avatar's arrival at the machine starts a ball pickup or putdown.
 * ActivateLane and DeactivateLane switch the lane's bumpers, cameras, game icons and the input
 * lock on the other lanes. Players are held both as avatar GameObjects and as names, and the
 * current player is looked up again from the pin setter's score card whenever its reference is
 * empty. Multiplayer invitations, seating, game start and game end go out as Photon RPCs through
 * Hotspot.Router. Each turn change walks the current avatar to the machine and starts a two-minute
 * forfeit timer.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Expects to sit on a child named "LaneActivator" under a group named
/// "LaneActivator_&lt;suffix&gt;", whose parent holds every lane group. The text after the last
/// underscore of the group name selects this lane's bumpers and cameras. Seat objects for waiting
/// players are searched among the group's other children.
/// </summary>
public class BowlingAlleyActivator : MonoBehaviour
{

    //command points in scene for controlling an instance of bowling lane
    public Transform trBowlingUIManager;
    public Transform trLaneBall;
    public Transform trLanePinSetter;
    public Transform trBallTrack;
    /// <summary>
    /// 0 means bumpers off and 1 means bumpers on, matching the first two buttons of the game-mode
    /// prompt. The invite-accept path reuses the stored value when it activates the lane for a
    /// network game.
    /// </summary>
    public int iBumperChoice = 0;
    /// <summary>
    /// Set by ActivateLane and cleared by DeactivateLane. Because DeactivateLane returns at once
    /// while this is false, a repeated deactivation does nothing.
    /// </summary>
    public bool bLaneActivated = false;
    public bool ProcessingUserInput = true; //prevents users from stepping into machine during sensitive states such as startup and teardown
    /// <summary>
    /// Set when a game's players are taken from a score card. While it is true, OnSurrealClick
    /// shows "game in progress" prompts instead of the game-mode menu.
    /// </summary>
    public bool bRemoteActivated = false;
    public bool bFinalScoreShown = false; //this will help to trigger posting of a final score when a remote lane is abandoned
    public GameObject goFirstPlayer = null;
    public GameObject goSecondPlayer = null;
    /// <summary>
    /// The local avatar, found under "Avatars" by Hotspot.SurrealPlayerName. Update keeps retrying
    /// the lookup until it succeeds.
    /// </summary>
    GameObject goPlayerInScene = null;
    public GameObject goCurrentPlayer = null;
    private string FirstPlayerName = string.Empty; //this will be used for remote player to let them know if lane is already in a game
    private string SecondPlayerName = string.Empty;
    private BowlingUIManager bowlingUIManager = null;
    private BowlingBallController bbc = null;
    private const string GameInitMessage = "During game play, your avatar will be automatically controlled by Surreal to perform certain common tasks, such as picking up the ball from the machine.  When the avatar is in this mode, you can still interrupt game play by clicking elsewhere in the scene, and the avatar will instead walk there as usual.  The game icon will appear on the left: click it to resume playing.  As usual, you can exit First Person View into regular avatar mode at any time by using the game menu";
    /// <summary>
    /// Makes the game-info message box appear at most once per component instance, on the first
    /// non-cancel game-mode choice.
    /// </summary>
    private bool bSawGameInfo = false;
    private Interactor ic;

    /// <summary>
    /// Resolves lazily. When goCurrentPlayer is null, it looks up the avatar named by the pin
    /// setter score card's CurrentPlayer and caches it in goCurrentPlayer, so calling this method
    /// can change state. It returns null when no avatar is found or the avatar has no
    /// SurrealNavAgent.
    /// </summary>
    public SurrealNavAgent CurrentPlayerSunavi()
    {
        SurrealNavAgent result = null;
        if (goCurrentPlayer == null)
        {
            BowlingPinsSetter bps = trLanePinSetter.gameObject.GetComponent<BowlingPinsSetter>();
            if (bps != null && bps.laneScoreCard != null)
            {
                goCurrentPlayer = GameObject.Find("Avatars/" + bps.laneScoreCard.CurrentPlayer);
            }
        }
        if (goCurrentPlayer != null)
        {
            result = goCurrentPlayer.GetComponent<SurrealNavAgent>();
        }
        return result;
    }

    /// <summary>
    /// When there is no current player, the first player is stored as current. The other slot's
    /// agent is then returned. For example, if the current player is second and a first player
    /// exists, the first player's agent is returned; if the current player is first and there is no
    /// second, the result is null. If both the first and current players are null, they compare
    /// equal, so the second player's agent is returned when one is set.
    /// </summary>
    public SurrealNavAgent OtherPlayerSunavi()
    {
        SurrealNavAgent result = null;
        if (goCurrentPlayer == null)
        {
            goCurrentPlayer = goFirstPlayer;
        }
        if (goCurrentPlayer == goFirstPlayer && goSecondPlayer != null)
        {
            result = goSecondPlayer.GetComponent<SurrealNavAgent>();
        }
        else if (goCurrentPlayer == goSecondPlayer)
        {
            if (goSecondPlayer != null && goFirstPlayer != null)
            {
                result = goFirstPlayer.GetComponent<SurrealNavAgent>();
            }
        }
        return result;
    }

    /// <summary>
    /// Registered as the Interactor's IdealInteractionLocator. It starts from the interactor's
    /// ideal position, or from the origin when there is no Interactor. When the current player
    /// holds something in the right hand, z is moved to the putdown spot that
    /// PositionForBallMachine also uses. For example, a track max z of 10 and a ball depth of 0.25
    /// give z = 10 - 0.5 = 9.5.
    /// </summary>
    public Vector3 LaneInteractionLocation()
    {
        Vector3 v3Location = Vector3.zero;
        if (ic != null)
        {
            v3Location = ic.TransformIdealInteractionLocation.position;
        }

        if (CurrentPlayerSunavi() != null && CurrentPlayerSunavi().UsableObjectInHand(HumanBodyBones.RightHand) != null)
        {
            v3Location.z = trBallTrack.GetComponent<Collider>().bounds.max.z - (2 * trLaneBall.GetComponent<Collider>().bounds.size.z);
        }
        return v3Location;
    }

    /// <summary>
    /// Registered as the Interactor's IdealInteractionRotator. It returns the identity rotation
    /// when this object has no Interactor.
    /// </summary>
    public Quaternion LaneInteractionRotation()
    {
        Quaternion qLocation = Quaternion.identity;
        if (ic != null)
        {
            qLocation = ic.TransformIdealInteractionLocation.rotation;
        }
        return qLocation;
    }

    // Use this for initialization
    void Start()
    {
        // The Interactor must be on the same GameObject. Without it, clicks and arrivals never
        // reach this component, and the location and rotation fall back to their defaults.
        ic = this.gameObject.GetComponent<Interactor>();
        if (ic != null)
        {
            ic.ClickHandlerCallback = OnSurrealClick;
            ic.OnInteractorArrival = OnLaneBowlMachineArrival;
            ic.IdealInteractionLocator = LaneInteractionLocation;
            ic.IdealInteractionRotator = LaneInteractionRotation;
        }

        if (trBowlingUIManager != null)
        {
            bowlingUIManager = trBowlingUIManager.gameObject.GetComponent<BowlingUIManager>();
        }
        // May find nothing when the player name is not known yet or the avatar has not spawned;
        // Update covers that case.
        goPlayerInScene = GameObject.Find("Avatars/" + Hotspot.SurrealPlayerName);

        if (trLaneBall != null)
        {
            bbc = trLaneBall.gameObject.GetComponent<BowlingBallController>();
        }
    }

    // Update is called once per frame
    void Update()
    {
        // The lookup is retried only once a player name exists, so it does not search for the bare
        // "Avatars/" path.
        if (goPlayerInScene == null && Hotspot.SurrealPlayerName != string.Empty)
        {
            goPlayerInScene = GameObject.Find("Avatars/" + Hotspot.SurrealPlayerName);
        }
    }

    /// <summary>
    /// Marks the lane as driven by a remote game and reopens final-score posting. A name field that
    /// is empty on the card keeps the name already stored. Names stay until DeactivateLane clears
    /// both of them or DeactivateRemoteGame clears the first.
    /// </summary>
    public void SetPlayersFromScoreCard(BowlingScoreCard laneScoreCard)
    {
        bRemoteActivated = true;
        bFinalScoreShown = false;
        if (laneScoreCard != null)
        {
            if (laneScoreCard.FirstPlayer != null && laneScoreCard.FirstPlayer != string.Empty)
            {
                FirstPlayerName = laneScoreCard.FirstPlayer;
            }
            if (laneScoreCard.SecondPlayer != null && laneScoreCard.SecondPlayer != string.Empty)
            {
                SecondPlayerName = laneScoreCard.SecondPlayer;
            }
        }
        goFirstPlayer = GameObject.Find("/Avatars/" + FirstPlayerName);
        goSecondPlayer = GameObject.Find("/Avatars/" + SecondPlayerName);

        goCurrentPlayer = GameObject.Find("/Avatars/" + laneScoreCard.CurrentPlayer);
    }

    /// <summary>
    /// The user data passed to Goto is the walking agent itself. OnLaneBowlMachineArrival, which
    /// Start registered as the arrival callback, receives it and decides between pickup and
    /// putdown.
    /// </summary>
    public void WalkToBallPickupSpot()
    {      
        if (CurrentPlayerSunavi() != null && ic != null)
        {
            CurrentPlayerSunavi().Goto(ic.TransformIdealInteractionLocation.position, ic.TransformIdealInteractionLocation.rotation.eulerAngles, false, ic.OnInteractorArrival, CurrentPlayerSunavi());
        }
    }

    /// <summary>
    /// The delay comes from the number after the last underscore of the ball's name, halved. For
    /// example, "Ball_3" waits 1.5 s. That suffix must parse as an int. The ball then slides 0.05
    /// along z per frame until it passes the track collider's max z, and is then hidden.
    /// </summary>
    IEnumerator OldMachineEatsBall(Transform trFalseBall)
    {
        if (trFalseBall != null)
        {
            string[] sNameParts = trFalseBall.name.Split('_');
            yield return new WaitForSeconds(int.Parse(sNameParts[sNameParts.Length - 1]) / 2f);
            while (trFalseBall.position.z < trBallTrack.GetComponent<Collider>().bounds.max.z)
            {
                trFalseBall.position = new Vector3(trFalseBall.position.x, trFalseBall.position.y, trFalseBall.position.z + .05f);
                yield return new WaitForEndOfFrame();
            }
            trFalseBall.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Waits half a second and then slides the ball 0.05 along z per frame until it passes the end
    /// of the track. The ComingBack state is then set on this lane's own ball controller, whichever
    /// transform was moved. A null transform ends the coroutine after the delay with no state
    /// change.
    /// </summary>
    public IEnumerator MachineEatsBall(Transform trBall)
    {
        yield return new WaitForSeconds(.5f);
        if (trBall != null)
        {
            while (trBall.position.z < trBallTrack.GetComponent<Collider>().bounds.max.z)
            {
                trBall.position = new Vector3(trBall.position.x, trBall.position.y, trBall.position.z + .05f);
                yield return new WaitForEndOfFrame();
            }
            bbc.ballState = BowlingBallController.BowlingBallState.ComingBack;
        }
    }

    public IEnumerator MachineEatsBallsAndStartsGame()
    {
        // On a local start the local avatar is the first player, and goSecondPlayer is passed as
        // it stands.
        trLanePinSetter.gameObject.GetComponent<BowlingPinsSetter>().StartGame(goPlayerInScene, goSecondPlayer);
        yield return null;
    }

    /// <summary>
    /// Called only from ActivateLane after its check that bowlingUIManager is not null. With a
    /// group named "LaneActivator_2", the suffix is "2". Bumpers whose names contain "2" are
    /// toggled. A camera whose name ends in "2" becomes the high camera, and one that only contains
    /// "2" elsewhere, such as "Cam_2_low", becomes the low camera.
    /// </summary>
    public void ActivateLaneBumpersAndCameras(int iChoice)
    {
        Debug.LogWarning("Activating bumpers and cameras at " + System.DateTime.Now);
        iBumperChoice = iChoice;
        bLaneActivated = true;
        // Any nonzero choice sets the UI flag, but bumper objects are enabled only when the choice
        // is exactly 1.
        bowlingUIManager.bBumpersOn = (iBumperChoice == 0 ? false : true);

        //reactivate game in progress flag in bowling UI manager
        bowlingUIManager.bGameInProgress = true;
        //give a chance for player to recover ball
        bowlingUIManager.bGameForfeited = false;
        //use bowling lane lowercase number in transform name to enable correct (proper to lane) bumpers and cameras
        string sName = transform.name;
        if (transform.parent != null)
        {
            sName = transform.parent.name;
        }
        string[] sNameParts = sName.Split('_');
        foreach (Transform trBumper in bowlingUIManager.Bumpers)
        {
            if (trBumper.name.Contains(sNameParts[sNameParts.Length - 1]))
            {
                trBumper.gameObject.SetActive((iChoice == 1 ? true : false));
            }
        }
        foreach (Camera cameraInstance in bowlingUIManager.GameModeCameras)
        {
            if (cameraInstance.name.EndsWith(sNameParts[sNameParts.Length - 1]))
            {
                bowlingUIManager.SetGameModeHighCamera(cameraInstance);
            }
            else if (cameraInstance.name.Contains(sNameParts[sNameParts.Length - 1]))
            {
                bowlingUIManager.SetGameModeLowCamera(cameraInstance);
            }
        }
    }

    /// <summary>
    /// Checks only the other lane groups, never this one. It returns true when the avatar is the
    /// first or second player of any sibling activator. The inner break leaves the component loop,
    /// and the check at the top of the outer loop then stops the group scan.
    /// </summary>
    bool IsPlayerPlayingAtAnyLane(GameObject goPlayer)
    {
        bool bResult = false;
        if (transform.parent != null && goPlayer != null)
        {
            Transform trBowlingLanes = transform.parent.parent;
            if (trBowlingLanes != null)
            {
                foreach (Transform trLaneIndex in trBowlingLanes)
                {
                    if (bResult)
                    {
                        break;
                    }
                    if (trLaneIndex != transform.parent)
                    {
                        if (trLaneIndex.name.StartsWith("LaneActivator_"))
                        {
                            foreach (Transform trLaneComponent in trLaneIndex)
                            {
                                if (trLaneComponent.name == "LaneActivator")
                                {
                                    BowlingAlleyActivator baat = trLaneComponent.gameObject.GetComponent<BowlingAlleyActivator>();
                                    if (baat.goFirstPlayer == goPlayer || baat.goSecondPlayer == goPlayer)
                                    {
                                        bResult = true;
                                        break;
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }
        return bResult;
    }

    /// <summary>
    /// When bFromNetwork is false, the local avatar becomes the first and current player. When it
    /// is true, the caller must already have set the player objects, as
    /// QueuedBowlingGameRemoteInviteResponse does before it calls this.
    /// </summary>
    public void ActivateLane(int iChoice, bool bFromNetwork)
    {
        Debug.LogWarning("activating lane at " + System.DateTime.Now);
        iBumperChoice = iChoice;
        bLaneActivated = true;
        bFinalScoreShown = false;
        if (!bFromNetwork)
        {
            goFirstPlayer = goPlayerInScene;
            goCurrentPlayer = goFirstPlayer;
        }
        else
        {
            bowlingUIManager.InitializeUIAccessToLane(this, true);
        }
        // A local start with no local avatar stops here, after the flags above are set and before
        // any bumper, camera or UI change.
        if (goFirstPlayer == null && !bFromNetwork)
        {
            return;
        }
        Animator anim = (goFirstPlayer != null ? goFirstPlayer.GetComponent<Animator>() : null);
        if (anim != null)
        {
            anim.SetBool("not_interruptable", true);
        }

        if (bowlingUIManager != null)
        {
            // The lock set below is lifted by the matching loop in DeactivateLane. While a lane is
            // locked, its OnSurrealClick returns at once.
            ActivateLaneBumpersAndCameras(iChoice);
            //lock other bowling activators from processing user input while in game setup
            if (transform.parent != null)
            {
                Transform trBowlingLanes = transform.parent.parent;
                if (trBowlingLanes != null)
                {
                    foreach (Transform trLaneIndex in trBowlingLanes)
                    {
                        if (trLaneIndex != transform.parent)
                        {
                            if (trLaneIndex.name.StartsWith("LaneActivator_"))
                            {
                                foreach (Transform trLaneComponent in trLaneIndex)
                                {
                                    if (trLaneComponent.name == "LaneActivator")
                                    {
                                        BowlingAlleyActivator baat = trLaneComponent.gameObject.GetComponent<BowlingAlleyActivator>();
                                        baat.ProcessingUserInput = false;
                                    }
                                }
                            }
                        }
                    }
                }
            }
            if (bowlingUIManager != null)
            {
                bowlingUIManager.BowlCameraOption = BowlingUIManager.BowlMenuOptions.HighCamera;
                if (!bFromNetwork)
                {
                    bowlingUIManager.AddGameChatMessage("Game On! Your avatar will pick up the ball and be put in initial bowling position by the game.  Good luck!");
                }
            }

            if (trLanePinSetter != null)
            {
                //need a valid target for game control state
                if (goCurrentPlayer == null)
                {
                    // The game-control target falls back to the second player when there is no
                    // first player.
                    goCurrentPlayer = (goFirstPlayer == null ? goSecondPlayer : goFirstPlayer);
                }
                if (goCurrentPlayer != null)
                {
                    // Gives the current player's agent the bowling icon and the UI manager's exit
                    // handler. DeactivateLane clears both for the current and the other player.
                    goCurrentPlayer.GetComponent<SurrealNavAgent>().CurrentGameIcon = (Texture2D)AssetBundleLoader.Load("bundle0/ui/Bowling/bowling_ui_map");
                    goCurrentPlayer.GetComponent<SurrealNavAgent>().CurrentGameExitHandler = bowlingUIManager.BowlMenuExitChoice;
                }
                // Only a local start tells the pin setter to start the game. A network start only
                // reattaches the icon to whichever slot holds the current player.
                if (!bFromNetwork)
                {
                    StartCoroutine(MachineEatsBallsAndStartsGame());
                }
                else
                {
                    if (goCurrentPlayer == goFirstPlayer)
                    {
                        if (goFirstPlayer != null)
                        {
                            goFirstPlayer.GetComponent<SurrealNavAgent>().CurrentGameIcon = (Texture2D)AssetBundleLoader.Load("bundle0/ui/Bowling/bowling_ui_map");
                            goFirstPlayer.GetComponent<SurrealNavAgent>().CurrentGameExitHandler = bowlingUIManager.BowlMenuExitChoice;
                        }
                    }
                    else if (goCurrentPlayer == goSecondPlayer)
                    {
                        if (goSecondPlayer != null)
                        {
                            goSecondPlayer.GetComponent<SurrealNavAgent>().CurrentGameIcon = (Texture2D)AssetBundleLoader.Load("bundle0/ui/Bowling/bowling_ui_map");
                            goSecondPlayer.GetComponent<SurrealNavAgent>().CurrentGameExitHandler = bowlingUIManager.BowlMenuExitChoice;
                        }
                    }
                }
            }
        }
        Debug.LogWarning("reached end of Activate Lane");
    }

    /// <summary>
    /// Clears only the first player slot and the remote flag. The second and current player
    /// references are left as they are. With the first player gone and the remote flag off, a later
    /// click offers the game-mode menu again.
    /// </summary>
    void DeactivateRemoteGame()
    {
        //this little flag will indicate that a remote client has tossed it in, so that confirm new game check looks only to see if local player hasn't quit
        bRemoteActivated = false;
        FirstPlayerName = string.Empty;
        goFirstPlayer = null;
    }

    /// <summary>
    /// A choice of 0 handles both players: a ball in the current player's hand is walked back to
    /// the machine, otherwise the ball is reset in the machine, and both players leave the game
    /// state. Any other choice resets the ball and changes only the current player. Player
    /// references are cleared last because every earlier step finds the players through them.
    /// </summary>
    public void DeactivateLane(int iChoice)
    {
        Debug.LogWarning("Deactivating lane at " + System.DateTime.Now);

        if (!bLaneActivated)
        {
            return;
        }

        if (CurrentPlayerSunavi() != null)
        {
            CurrentPlayerSunavi().CurrentGameIcon = null;
            CurrentPlayerSunavi().CurrentGameExitHandler = null;
        }
        if (OtherPlayerSunavi() != null)
        {
            OtherPlayerSunavi().CurrentGameIcon = null;
            OtherPlayerSunavi().CurrentGameExitHandler = null;
        }
        bLaneActivated = false;
        trLanePinSetter.gameObject.GetComponent<BowlingPinsSetter>().EndGame();
        if (iChoice == 0)
        {
            UsableObjectHandler uohHandler = (CurrentPlayerSunavi() != null ? CurrentPlayerSunavi().UsableObjectInHand(HumanBodyBones.RightHand) : null);
            if (uohHandler != null)
            {
                // The name test is done on a lowercased name, so any holder whose name contains
                // "ball" in any case counts.
                if (uohHandler.name.ToLower().Contains("ball"))
                {
                    PositionForBallMachine(false, false, false, true);
                }
            }
            else
            {
                bbc.PositionBallInMachine();
            }
            if (CurrentPlayerSunavi() != null)
            {
                CurrentPlayerSunavi().SetGameControlState("notplaying", 0);
            }
            if (OtherPlayerSunavi() != null)
            {
                OtherPlayerSunavi().SetGameControlState("notplaying", 0);
            }
        }
        else
        {
            bbc.PositionBallInMachine();
            if (CurrentPlayerSunavi() != null)
            {
                CurrentPlayerSunavi().SetGameControlState("notplaying", 0);
            }
        }

        if (bowlingUIManager != null)
        {
            string sName = transform.name;
            if (transform.parent != null)
            {
                sName = transform.parent.name;
            }
            string[] sNameParts = sName.Split('_');
            // Hides every bumper in the UI manager's list, not only the ones for this lane.
            foreach (Transform trBumper in bowlingUIManager.Bumpers)
            {
                trBumper.gameObject.SetActive(false);
            }
            //restore camera culling and position
            bowlingUIManager.ResetCameras();
            //unlock other bowling activators from processing user input
            if (transform.parent != null)
            {
                Transform trBowlingLanes = transform.parent.parent;
                if (trBowlingLanes != null)
                {
                    foreach (Transform trLaneIndex in trBowlingLanes)
                    {
                        if (trLaneIndex != transform.parent)
                        {
                            if (trLaneIndex.name.StartsWith("LaneActivator_"))
                            {
                                foreach (Transform trLaneComponent in trLaneIndex)
                                {
                                    if (trLaneComponent.name == "LaneActivator")
                                    {
                                        BowlingAlleyActivator baat = trLaneComponent.gameObject.GetComponent<BowlingAlleyActivator>();
                                        baat.ProcessingUserInput = true;
                                    }
                                }
                            }
                        }
                    }
                }
            }
            bowlingUIManager.bGameInProgress = false;
        }
        goFirstPlayer = null;
        goSecondPlayer = null;
        goCurrentPlayer = null;
        FirstPlayerName = string.Empty;
        SecondPlayerName = string.Empty;
        bRemoteActivated = false;
    }

    void BowlingGeneralInviteCompleted(bool bCompleted, List<string> sIDs)
    {
        Debug.LogWarning("Bowling invite received with " + sIDs);
    }

    /// <summary>
    /// Button 1 of the info box is "Invite Your Friends". It sends an FBRouter invite carrying
    /// level, spawn and data fields, and BowlingGeneralInviteCompleted receives the result and only
    /// logs it.
    /// </summary>
    void BowlingGameModeAck(MessageBox.MessageBoxLevel mbLevel, string strKey, int iChoice, string EnteredText = null)
    {
        Surreal.CloseMessageBox(BowlingGameModeAck, mbLevel);
        if (iChoice == 1)
        {
            FBRouter.FBAppRequestUserData fbData = new FBRouter.FBAppRequestUserData();
            fbData.levelName = "greathall";
            fbData.spawn = "Door_pindrop_greathall";
            fbData.data = "PinDropGeneral";
            FBRouter.FBInviteFriends(false, "I'm having a Bowl on Surreal!", "Can you beat my score in Pin Drop?", (string[])null, fbData, BowlingGeneralInviteCompleted);
        }
    }
    /// <summary>
    /// Handles the game-mode menu from OnSurrealClick, where 0 is Bumpers Off, 1 is Bumpers On and
    /// 2 is Cancel. A non-cancel choice shows the info box the first time and then activates the
    /// lane locally, using the choice as the bumper setting.
    /// </summary>
    void BowlingGameMode(MessageBox.MessageBoxLevel mbLevel, string strKey, int iChoice, string EnteredText = null)
    {
        if (iChoice != 2)
        {
            if (!bSawGameInfo)
            {
                bSawGameInfo = true;
                Surreal.ShowMessageBox(BowlingGameModeAck, "Bowling Game Play Info", GameInitMessage, string.Empty, null, MessageBox.MessageBoxType.Freeform, MessageBox.MessageBoxLevel.System, MessageBox.MessageBoxIcon.Attention, "OK,Invite Your Friends", "#736c40", null);
            }
            ActivateLane(iChoice, false);
        }
        Surreal.CloseMessageBox(BowlingGameMode, mbLevel);
    }

    /// <summary>
    /// The user data is the agent given to Goto. Work is done for the current player, or for any
    /// agent holding something while the lane is inactive. An active lane with an empty hand leads
    /// to "pickupball". An inactive lane, a held object and no game at another lane lead to
    /// "putdownball". For example, after DeactivateLane clears the flag, a player who arrives
    /// holding the ball puts it down.
    /// </summary>
    void OnLaneBowlMachineArrival(object oUserData)
    {
        SurrealNavAgent sunavi = (SurrealNavAgent)oUserData;
        bool bDoWork = (CurrentPlayerSunavi() != null && CurrentPlayerSunavi() == sunavi);
        if (!bDoWork)
        {
            if (sunavi != null && sunavi.UsableObjectInHand(HumanBodyBones.RightHand) != null && !bLaneActivated)
            {
                //racing condition
                bDoWork = true;
            }
        }
        if (bDoWork)
        {
            if (bLaneActivated && sunavi.UsableObjectInHand(HumanBodyBones.RightHand) == null)
            {
                sunavi.SetGameControlState("pickupball",0);
            }
            else if (!bLaneActivated && sunavi.UsableObjectInHand(HumanBodyBones.RightHand) != null && !IsPlayerPlayingAtAnyLane(sunavi.gameObject))
            {
                sunavi.SetGameControlState("putdownball",0);
            }
        }
    }

    void ForfeitConfirmation(MessageBox.MessageBoxLevel mbLevel, string strKey, int iChoice, string EnteredText = null)
    {
        Surreal.CloseMessageBox(ForfeitConfirmation, mbLevel);
    }

    /// <summary>
    /// The key carries the forfeiting player's name, given as the message-box key by
    /// ForcedTwoMinuteForfeit. Closing the box broadcasts a multiplayer game end marked as
    /// forfeited.
    /// </summary>
    void ForfeitConfirmationAndClaim(MessageBox.MessageBoxLevel mbLevel, string strKey, int iChoice, string EnteredText = null)
    {
        Surreal.CloseMessageBox(ForfeitConfirmationAndClaim, mbLevel);
        BowlingMultiPlayerGameEndInitiate(strKey, true);
    }

    /// <summary>
    /// With LocalPlayerMayForfeit true, the local player's turn is timed, and the timer stops
    /// without a forfeit once the current player is someone else. With it false, a remote player's
    /// turn is timed, and the timer stops once the local player's turn begins. A forfeit by the
    /// local player only shows a notice. The opponent's client, timing the same turn, offers the
    /// claim that broadcasts the game end.
    /// </summary>
    IEnumerator ForcedTwoMinuteForfeit(bool LocalPlayerMayForfeit)
    {
        DateTime moveStartTime = System.DateTime.Now;
        TimeSpan tsp;
        BowlingPinsSetter bps = trLanePinSetter.gameObject.GetComponent<BowlingPinsSetter>();
        bool bPlayerForfeited = true;
        if (bps != null)
        {
            // The loop polls once a second for up to 120 seconds. It ends early, with no forfeit,
            // as soon as the turn passes away from the player being timed, or the game's card is cleared.
            do
            {
                tsp = System.DateTime.Now - moveStartTime;
                int iSecs = (int)tsp.TotalSeconds;
                if (LocalPlayerMayForfeit)
                {
                    if (bps.laneScoreCard == null || bps.laneScoreCard.CurrentPlayer != Hotspot.SurrealPlayerName)
                    {
                        bPlayerForfeited = false;
                        break;
                    }
                    else
                    {
                        // Warnings fire on whole-second multiples of 30: 120 s remaining at 0,
                        // then 90 at 30, 60 at 60 and 30 at 90. At 120 the remaining time is 0, so
                        // no warning is shown.
                        if ((iSecs % 30) == 0)
                        {
                            if (120 - iSecs > 0)
                            {
                                bowlingUIManager.AddGameChatMessage("You have " + (120 - iSecs) + " seconds remaining to complete your turn!");
                            }
                        }
                    }
                }
                else
                {
                    if (bps.laneScoreCard == null || bps.laneScoreCard.CurrentPlayer == Hotspot.SurrealPlayerName)
                    {
                        bPlayerForfeited = false;
                        break;
                    }
                }
                yield return new WaitForSeconds(1);
            } while (tsp.TotalSeconds < 120);

            if (bPlayerForfeited)
            {
                if (LocalPlayerMayForfeit)
                {
                    string OtherPlayerName = string.Empty;
                    string MessageBody = "You forfeited your game with ";
                    if (OtherPlayerSunavi() != null)
                    {
                        OtherPlayerName = OtherPlayerSunavi().name;
                        MessageBody += OtherPlayerName;
                    }
                    else
                    {
                        MessageBody = "You forfeited your game";
                    }
                    Surreal.ShowMessageBox(ForfeitConfirmation, "You Forfeited The Game", MessageBody, null, null, MessageBox.MessageBoxType.OK, MessageBox.MessageBoxLevel.Important, MessageBox.MessageBoxIcon.Attention, null, "#736c40", null);
                }
                else
                {
                    // This branch is reached only while the card exists and the turn still belongs
                    // to the remote player, so CurrentPlayer names the player who ran out of time.
                    string Title = bps.laneScoreCard.CurrentPlayer + " Forfeited The Game!";
                    string MessageBody = bps.laneScoreCard.CurrentPlayer + " forfeited the game with you";
                    Surreal.ShowMessageBox(ForfeitConfirmationAndClaim, Title, MessageBody, bps.laneScoreCard.CurrentPlayer, null, MessageBox.MessageBoxType.OK, MessageBox.MessageBoxLevel.Important, MessageBox.MessageBoxIcon.Attention, null, "#736c40", null);
                }
            }
        }
    }

  
    /// <summary>
    /// A pickup walk happens only with an empty right hand, and a putdown walk only when the held
    /// object's name contains "ball". No walk starts while the agent is already picking up. A
    /// "walking" agent is redirected only when a start, turn-switch or end flag is set, and
    /// bStartingGame has no other effect. Arrival goes to OnLaneBowlMachineArrival.
    /// </summary>
    public void PositionForBallMachine(bool bPickup, bool bTurnSwitch, bool bStartingGame, bool bEndingGame)
    {
        bool bDoWork = false;
        SurrealNavAgent sunavi = CurrentPlayerSunavi();
        Debug.LogWarning("positioning for ball, pickup=" + bPickup + " and turnswitch = " + bTurnSwitch + " and working on " + sunavi + " at " + System.DateTime.Now);
        if (sunavi != null)
        {
            if (!sunavi.IsInGameControlState("pickupball"))
            {
                if (!sunavi.IsInGameControlState("walking") || bStartingGame || bTurnSwitch || bEndingGame)
                {
                    if (ic != null)
                    {
                        UsableObjectHandler uohHandler = sunavi.UsableObjectInHand(HumanBodyBones.RightHand);
                        if (uohHandler != null)
                        {
                            if (uohHandler.name.Contains("ball") && !bPickup)
                            {
                                bDoWork = true;
                            }
                        }
                        else if (uohHandler == null && bPickup)
                        {
                            bDoWork = true;
                        }
                        if (bDoWork)
                        {
                            Vector3 destination = ic.TransformIdealInteractionLocation.position;
                            if (!bPickup)
                            {
                                // A putdown targets two ball depths before the track collider's
                                // max z, the same spot LaneInteractionLocation uses while a ball
                                // is held.
                                destination.z = trBallTrack.GetComponent<Collider>().bounds.max.z - (2 * trLaneBall.GetComponent<Collider>().bounds.size.z);
                            }
                            Debug.LogWarning("Sending walk request for ball pickup or putdown for " + sunavi + " to " + destination + " at " + System.DateTime.Now);
                            // On a turn switch, the local avatar is warned and times its own turn.
                            // For any other avatar, the local client times that remote player
                            // instead.
                            if (bTurnSwitch && sunavi == Hotspot.hotSunavi)
                            {
                                bowlingUIManager.AddGameChatMessage("Your turn to bowl! The game is positioning your avatar to pick up the ball.  You will have 2 minutes to complete your turn.");
                                StartCoroutine(ForcedTwoMinuteForfeit(true));
                            }
                            else if (bTurnSwitch)
                            {
                                StartCoroutine(ForcedTwoMinuteForfeit(false));
                            }
                            sunavi.Goto(destination, ic.TransformIdealInteractionLocation.rotation.eulerAngles, false, ic.OnInteractorArrival, sunavi);
                        }
                    }
                }
            }
        }
    }

    void BowlingGameRejectNoRoom(MessageBox.MessageBoxLevel mbLevel, string strKey, int iChoice, string EnteredText = null)
    {
        Surreal.CloseMessageBox(BowlingGameRejectNoRoom, mbLevel);
    }

    /// <summary>
    /// Builds the full hierarchy path by recursing to the root. For example, root "Lanes", group
    /// "LaneActivator_2" and child "LaneActivator" give "/Lanes/LaneActivator_2/LaneActivator".
    /// These paths name lane objects in RPC arguments.
    /// </summary>
    string GetPath(Transform current)
    {
        if (current.parent == null)
        {
            return "/" + current.name;
        }
        return GetPath(current.parent) + "/" + current.name;
    }

    /// <summary>
    /// Collects the layer-11 children of every "sofa" child of the lane group and picks one at
    /// random. The upper bound of Range is exclusive, so the index runs from 0 to Count-1. It
    /// returns an empty string when the group has no such seats.
    /// </summary>
    string GetSeatToWaitTurn()
    {
        string sersult = string.Empty;
        List<Transform> lstValidTargets = new List<Transform>();
        foreach (Transform trChildID in transform.parent)
        {
            if (trChildID.name.StartsWith("sofa"))//prefixing with sofa nomenclature to have complex plane geometry, sofa.25_lane_1, sofa.25_lane_2, etc.
            {
                foreach (Transform trColliderCandidate in trChildID)
                {
                    if (trColliderCandidate.gameObject.layer == 11)//this is surreal Colliders layer, just for the sofa gameobject parents to be tagged
                    {
                        lstValidTargets.Add(trColliderCandidate);
                    }
                }
            }
        }
        if (lstValidTargets.Count > 0)
        {
            // Reseeds the global UnityEngine.Random from the clock's ticks, truncated to int, on
            // each call.
            UnityEngine.Random.seed = (int)System.DateTime.Now.Ticks;
            int iTargetChoice = UnityEngine.Random.Range(0, lstValidTargets.Count);
            sersult = GetPath(lstValidTargets[iTargetChoice]);
        }
        return sersult;
    }

    public void NotifyPlayerGameIsMultiplayer(string OtherPlayer)
    {
        bowlingUIManager.AddGameChatMessage("You are now playing against #PLAYER#.  Good luck!", OtherPlayer);
    }

    /// <summary>
    /// The turn is announced only when a player at turn is named. The seat move goes to all clients
    /// as an RPC with the seat path and the waiting player's name, and nothing is sent when no seat
    /// is found.
    /// </summary>
    public void WalkWaitingPlayerToSeat(string WaitingPlayerName, string AtTurnPlayerName)
    {
        string TargetBody = GetSeatToWaitTurn();
        if (AtTurnPlayerName != string.Empty)
        {
            bowlingUIManager.AddGameChatMessage("#PLAYER#'s turn.  The game will position your avatar in the sitting area.  #PLAYER# has up to 2 minutes to complete their turn.", AtTurnPlayerName);
        }
        if (TargetBody != string.Empty)
        {
            Hotspot.Router.RPC("BroadcastGotoCollider", PhotonTargets.All, new object[] { TargetBody, WaitingPlayerName });
        }
    }

    public void BowlingSingleplayerGameEndInitiate()
    {
        // Sent to all clients, this one included, and carries this activator's path.
        Hotspot.Router.RPC("BowlingSingleplayerGameEndInitiate", PhotonTargets.All, new object[] { GetPath(transform) });
    }

    /// <summary>
    /// A local request lets the UI manager end the game mode. A remote request clears the remote
    /// first player and ends the pin setter's remote game. Either way, the current player is sent
    /// back to put the ball down, and the end flag overrides a "walking" state.
    /// </summary>
    public void BowlingSingleplayerGameEndComplete(bool bLocalRequest)
    {
        BowlingPinsSetter bps = trLanePinSetter.GetComponent<BowlingPinsSetter>();
        if (bps != null)
        {
            if (bLocalRequest)
            {
                if (bowlingUIManager != null)
                {
                    bowlingUIManager.EndGameModeGracefully(false);
                }
            }
            else
            {
                DeactivateRemoteGame();
                bps.EndRemoteGame();
            }
        }
        PositionForBallMachine(false, false, false, true);
    }

    public void BowlingMultiPlayerGameEndInitiate(string TimedOutPlayerName, bool bForfeited)
    {
        // Goes to all clients with this activator's path, the timed-out player and the forfeit
        // flag.
        Hotspot.Router.RPC("BowlingMultiplayerGameEndInitiate", PhotonTargets.All, new object[] { GetPath(transform), TimedOutPlayerName, bForfeited });
    }

    public void BowlingMultiPlayerGameEndComplete()
    {

    }

    /// <summary>
    /// A forfeit by someone else gives the local player a win message. A forfeit by the local
    /// player gives a thank-you message naming the opposite slot: with first A, second B and local
    /// A forfeiting, the name used is B. An empty name gives no chat message and ends the game mode
    /// as not forfeited. The forfeiter's name is written to the score card.
    /// </summary>
    public void BowlingMultiplayerGameEndComplete(string PlayerWhoForfeited)
    {
        if (bowlingUIManager != null)
        {
            if (PlayerWhoForfeited != Hotspot.SurrealPlayerName && PlayerWhoForfeited != string.Empty)
            {
                bowlingUIManager.AddGameChatMessage("#PLAYER# has forfeited the game, so you win!  Check the High Scores Board to see if you've made the list.", PlayerWhoForfeited);
            }
            else if (PlayerWhoForfeited != string.Empty)
            {
                string LocalPlayer = PlayerWhoForfeited;
                if (Hotspot.SurrealPlayerName == goFirstPlayer.name)
                {
                    LocalPlayer = goSecondPlayer.name;
                }
                else
                {
                    LocalPlayer = goFirstPlayer.name;
                }
                bowlingUIManager.AddGameChatMessage("Thank you for playing with #PLAYER#.  Don't forget to check out all the other games on this ship!", LocalPlayer);
            }
            BowlingPinsSetter bps = trLanePinSetter.gameObject.GetComponent<BowlingPinsSetter>();
            if (bps != null && bps.laneScoreCard != null)
            {
                bps.laneScoreCard.ForfeitingPlayer = PlayerWhoForfeited;
            }
            bowlingUIManager.EndGameModeGracefully(PlayerWhoForfeited != string.Empty);            
        }
    }

    IEnumerator QueuedBowlingGameRemoteInviteResponse(string strKey, int iChoice)
    {
        // BowlingGameRemoteInviteResponse starts this coroutine, so the response is handled at the
        // end of the frame rather than inside the callback.
        yield return new WaitForEndOfFrame();
        if (bowlingUIManager != null)
        {
            // The invited player's name arrives as the key. Choices 0 to 2 follow the "Accept,
            // Reject, Ignore" buttons of the remote box, where 0 means accepted.
            if (iChoice == 0)
            {
                bowlingUIManager.AddGameChatMessage("#PLAYER# accepted your challenge!  The game will position your avatar in the sitting area while you wait your turn, and will automatically reposition it to pick up the ball when it is your turn.", strKey);
                // The invitee becomes the first player and the local inviter the second. The lane
                // is activated as a network game with the stored bumper choice, and the start RPC,
                // carrying the pin setter's path, goes only to the invitee.
                foreach (PhotonPlayer playa in PhotonNetwork.playerList)
                {
                    if (playa.name == strKey)
                    {
                        FirstPlayerName = strKey;
                        SecondPlayerName = Hotspot.SurrealPlayerName;
                        goFirstPlayer = GameObject.Find("/Avatars/" + strKey);
                        goSecondPlayer = GameObject.Find("/Avatars/" + SecondPlayerName);
                        ActivateLane(iBumperChoice, true);
                        Hotspot.Router.RPC("BowlingMultiplayerGameStart", playa, new object[] { GetPath(trLanePinSetter) });
                        break;
                    }
                }
                // Runs after the player search whether or not a matching network player was found.
                // An empty at-turn name skips the turn announcement.
                WalkWaitingPlayerToSeat(Hotspot.SurrealPlayerName, string.Empty);
            }
            else if (iChoice == 1 || iChoice == 2)
            {
                bowlingUIManager.AddGameChatMessage("#PLAYER# prefers to finish the game they are playing.  Please play at another lane, or ask #PLAYER# again after their current game is finished.", strKey);
            }
            else if (iChoice == 3)
            {
                bowlingUIManager.AddGameChatMessage("#PLAYER# did not respond yet.  Please wait unti they respond before asking again.", strKey);
            }
            else if (iChoice == 4)
            {
                bowlingUIManager.AddGameChatMessage("#PLAYER# had said that they prefer to finish the game they are playing.  Please do not harass players or you may lose invitation priviliges.", strKey);
            }
        }
    }

    public void BowlingGameRemoteInviteResponse(string strKey, int iChoice)
    {
        StartCoroutine(QueuedBowlingGameRemoteInviteResponse(strKey, iChoice));
    }

    /// <summary>
    /// The key is the lane's first player, passed by OnSurrealClick. Choice 0 sends that player a
    /// remote Accept/Reject/Ignore box, and the answer returns through
    /// BowlingGameRemoteInviteResponse.
    /// </summary>
    void BowlingGameInviteCurrentPlayer(MessageBox.MessageBoxLevel mbLevel, string strKey, int iChoice, string EnteredText = null)
    {
        if (iChoice == 0)
        {
            string strTitle = "Bowl with " + Hotspot.SurrealPlayerName + "?";
            string strBody = Hotspot.SurrealPlayerName + " has invited you to a match.";
            //reject callback is not needed in Pin Drop... ignore and reject will end the same place
            string strCustomChoices = "Accept, Reject, Ignore";
            Hotspot.RemoteMessageBox(strKey, strTitle, strBody, MessageBox.MessageBoxType.Freeform, MessageBox.MessageBoxLevel.Confirm, MessageBox.MessageBoxIcon.Question, strCustomChoices, BowlingGameRemoteInviteResponse);
        }
        Surreal.CloseMessageBox(BowlingGameInviteCurrentPlayer, mbLevel);
    }

    /// <summary>
    /// Does nothing while another lane's setup has locked this one. A free lane shows the game-mode
    /// menu. A local game in progress only sets the first player's animator flag. A remote game
    /// refuses a third player or offers to invite a lone player, and does nothing for either of the
    /// two players.
    /// </summary>
    void OnSurrealClick(GameObject goTarget = null)
    {
        if (!ProcessingUserInput)
        {
            return;
        }
        
        if (goFirstPlayer == null && !bRemoteActivated)
        {
            string strTitle = string.Empty;
            if (goPlayerInScene != null)
            {
                strTitle = goPlayerInScene.name;
            }
            Surreal.ShowMessageBox(BowlingGameMode, "Play Bowl?", "Choose game mode", strTitle, null, MessageBox.MessageBoxType.Freeform, MessageBox.MessageBoxLevel.Normal, MessageBox.MessageBoxIcon.Question, "Bumpers Off, Bumpers On, Cancel", "#736c40", null);
        }
        else if (!bRemoteActivated && bowlingUIManager != null && bbc != null)
        {
            Animator playerAnimator = goFirstPlayer.GetComponent<Animator>();
            if (playerAnimator != null)
            {
                playerAnimator.SetBool("not_interruptable", true);
            }
        }
        else if (bRemoteActivated)
        {
            if (FirstPlayerName != string.Empty && SecondPlayerName != string.Empty && Hotspot.SurrealPlayerName != FirstPlayerName && Hotspot.SurrealPlayerName != SecondPlayerName)
            {
                Surreal.ShowMessageBox(BowlingGameRejectNoRoom, "Game In Progress", "Two players are already playing at this lane.  Please play at another lane or come back later.", Hotspot.SurrealPlayerName, null, MessageBox.MessageBoxType.OK, MessageBox.MessageBoxLevel.System, MessageBox.MessageBoxIcon.Information, null, "#736c40", null);
            }
            else if (FirstPlayerName != string.Empty && SecondPlayerName == string.Empty)
            {
                Surreal.ShowMessageBox(BowlingGameInviteCurrentPlayer, "Game In Progress", FirstPlayerName + " is playing at this lane.  Invite him to a bowling match?", FirstPlayerName, null, MessageBox.MessageBoxType.YesNo, MessageBox.MessageBoxLevel.Confirm, MessageBox.MessageBoxIcon.Question, null, "#736c40", null);
            }
        }
    }
}
