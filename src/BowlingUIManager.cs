/*
 * Runs the on-screen controls and camera transitions for a bowling lane game, and posts game
 * messages to chat. Start waits for the scene, registers network callbacks and cuts sprite slices
 * from one atlas texture. Update finds the local avatar and routes its pointer input to
 * OnInputEvent. It also flies the active game camera toward its stored spot, or back to the main
 * camera, while blending the field of view. Once the camera arrives, Update lays the controls out
 * around the ball, and OnGUI draws them from that layout. BowlCameraOption, bShowGameUI,
 * bReadyToDrawUI and the captured ball position are the shared state that ties these steps
 * together.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

public class BowlingUIManager : MonoBehaviour
    {
    /// <summary>
    /// Prefixed to every line that AddGameChatMessage(string) sends to chat.
    /// </summary>
    public const string GAME_TITLE = "[Pin Drop] ";
    /// <summary>
    /// Message texts may hold #TAPORCLICK#, which becomes TapOrClick, and #PLAYER#, which the
    /// two-argument AddGameChatMessage replaces with a name.
    /// </summary>
    public const string BOWL_WALK_ON_MESSAGE = "To start a game, #TAPORCLICK# on one of the bowl machines.";
    public const string BOWL_GAME_ON = "Game On! Your avatar will pick up the ball and be put in initial bowling position by the game.  Good luck!";
    public const string BOWL_INSTRUCTIONS = "Drag the ball or use the green arrows to adjust ball position. Drag over the dials to right and left of BOWL button to adjust spin and #TAPORCLICK# the BOWL button to take your shot.  Use the menu to switch camera views or to step away or end the game at any time.";
    public const string BOWL_STEPAWAY_SINGLEPLAYER = "You can now walk around Pin Drop as usual.  To resume the game, #TAPORCLICK# the Pin Drop icon on the left and your avatar will be repositioned to resume play.  You can end the game by selecting that option from the avatar menu.";
    public const string BOWL_STEPAWAY_MULTIPLAYER = "You can now walk around Pin Drop as usual, but your opponent may demand a forfeit after 2 minutes.  To resume playing, #TAPORCLICK# the Pin Drop icon on the left and your avatar will be repositioned to resume play.  You can resign by selecting that option from the avatar menu.";

    public const string BOWL_CHALLENGE_ACCEPTED = "#PLAYER# accepted your challenge!  The game will position your avatar in the sitting area while you wait your turn, and will automatically reposition it to pick up the ball when it is your turn.";
    public const string BOWL_CHALLENGE_REJECTED = "#PLAYER# prefers to finish the game they are playing.  Please play at another lane, or ask #PLAYER# again after their current game is finished.";
    public const string BOWL_CHALLENGE_IGNORED_DUPLICATE = "#PLAYER# did not respond yet.  Please wait unti they respond before asking again.";
    public const string BOWL_CHALLENGE_IGNORED_HARASSMENT = "#PLAYER# had said that they prefer to finish the game they are playing.  Please do not harass players or you may lose invitation priviliges.";
    public const string BOWL_CHALLENGE_IGNORED_FREQUENCY = "Invitations are not available at this point.  Please play at any available lane.";

    public const string BOWL_CHALLENGE_STARTED = "You are now playing against #PLAYER#.  Good luck!";
    public const string BOWL_YOUR_TURN = "Your turn to bowl! The game is positioning your avatar to pick up the ball.  You will have 2 minutes to complete your turn.";
    public const string BOWL_OTHERS_TURN = "#PLAYER#'s turn.  The game will position your avatar in the sitting area.  #PLAYER# has up to 2 minutes to complete their turn.";

    public const string BOWL_ENDGAME_SINGLEPLAYER = "Thank you for playing, #PLAYER#.  Don't forget to check out all the other games on this ship!";
    public const string BOWL_ENDGAME_MULTIPLAYER_FORFEIT = "Thank you for playing with #PLAYER#.  Don't forget to check out all the other games on this ship!";
    public const string BOWL_GAMEOVER_SINGLEPLAER = "Thank you for playing, #PLAYER#.  Don't forget to check out all the other games on this ship!";
    public const string BOWL_GAMEOVER_MULTIPLAYER_WIN = "Congrats on beating #PLAYER#!  Check the High Scores Board to see if you've made the list.";
    public const string BOWL_GAMEOVER_MULTIPLAYER_LOSS = "You lost to #PLAYER#, better luck next time!";
    public const string BOWL_GAMEOVER_MULTIPLAYER_TIE = "You tied with #PLAYER#.  Check the High Scores Board to see if you've made the list.";
    public const string BOWL_GAMEROVER_MULTIPLAYER_WIN_FORFEIT = "#PLAYER# has forfeited the game, so you win!  Check the High Scores Board to see if you've made the list.";


        public List<Camera> GameModeCameras;
        /// <summary>
        /// The two game cameras are stored by SetGameModeHighCamera and SetGameModeLowCamera and
        /// cleared to null by ResetCameras; CurrentCamera chooses between them.
        /// </summary>
        public Camera GameModeHighCamera;
        public Camera GameModeLowCamera;
        /// <summary>
        /// Cached by CurrentCamera and returned while BowlCameraOption is not a camera view
        /// (StepAway, EndGame, ShowScore), so the exit animation keeps using the camera that was on
        /// screen.
        /// </summary>
        Camera LastUsedCamera;
        public List<Transform> Bumpers;
        /// <summary>
        /// Pixel gap kept between the hook dial and the bottom-right screen corner.
        /// </summary>
        Vector2 buttonMargin = new Vector2(10, 10);
        Vector2 BowlButtonPosition;
        SliceBuilder sliceBuilder;
        SliceBuilder uiBall;
        ChatManager chatManager;
        /// <summary>
        /// Set to 1 when switching to the high view and 0 for the low view.
        /// </summary>
        int iCurrentUIBall = 0;
        Slice bowlingMenu;
        Slice bowlingIcon;
        Vector2 bowlingBallPosition = Vector2.zero;
        /// <summary>
        /// Eleven direction slices filled in Start; the per-entry comments there give the order.
        /// </summary>
        Slice[] Direction = null;
        Vector2 DirectionPosition = Vector2.zero;
        /// <summary>
        /// Eleven hook dial images: index 0 is neutral, 1-5 and 6-10 come from two atlas rows.
        /// GetHookIndex returns an index into this array.
        /// </summary>
        Slice[] HookLevel = null;
        Vector2 HookSelectionPosition = Vector2.zero;
        Slice bowlEnabled;
        Slice bowlDisabled;
        Slice MoveLeft;
        Slice MoveLeftHighlighted;
        Slice MoveLeftDown;
        Vector2 MoveLeftPosition = Vector2.zero;
        Slice MoveRight;
        Slice MoveRightHighlighted;
        Slice MoveRightDown;
        Vector2 MoveRightPosition = Vector2.zero;
        /// <summary>
        /// Point 150 pixels above the ball centre, in GUI coordinates, recomputed each Update.
        /// </summary>
        Vector2 DirectionDisplayPosition = Vector2.zero;

        /// <summary>
        /// Top-left of the BOWL button, placed 20 and 10 pixels inside the hook dial.
        /// HandleHookLevel also uses it to split the dial into left and right quarters.
        /// </summary>
        Vector2 buttonPosition;
        Vector2 powerbarPosition;

        /// <summary>
        /// Serves as both camera choice and transition state. HighCamera and LowCamera mean the
        /// play view. StepAway and EndGame make Update fly the camera back to the main camera and
        /// then leave the game view.
        /// </summary>
        public BowlMenuOptions BowlCameraOption = BowlMenuOptions.HighCamera;

        /// <summary>
        /// On-screen width of the ball in pixels. 0 means not yet measured: Update measures it from
        /// the renderer bounds, and camera switches reset it to 0 so it is measured again for the
        /// new view.
        /// </summary>
        float BallWidthToCamera = 0;

        /// <summary>
        /// Recomputed each Update from the ball's x against the bumper positions, so at most one
        /// arrow is disabled at a time.
        /// </summary>
        bool bMoveRightEnabled = true;
        bool bMoveLeftEnabled = true;

        /// <summary>
        /// Ball position captured the first time the ball is BeingAimed; Vector3.zero means not
        /// captured yet. Arrow moves and drags clamp x to within 0.625 of it and pin y and z to it.
        /// ActuallyEndGameAndDeactivateLane clears it.
        /// </summary>
        Vector3 vOriginalBallPosition = Vector3.zero;
        /// <summary>
        /// Bumper positions captured once per game; zero again after
        /// ActuallyEndGameAndDeactivateLane.
        /// </summary>
        Vector3 vMaxRightBallPosition = Vector3.zero;
        Vector3 vMaxLeftBallPosition = Vector3.zero;
        /// <summary>
        /// Home positions Update moves each game camera toward, and ResetCameras restores.
        /// </summary>
        Vector3 vGameModeHighCameraPosition = Vector3.zero;
        Vector3 vGameModeLowCameraPosition = Vector3.zero;
        Vector3 vMainCameraPosition = Vector3.zero;
        Quaternion qGameModeHighCameraRotation;
        Quaternion qGameModeLowCameraRotation;

    
        /// <summary>
        /// Menu item ids, in order, passed to Surreal.menu.OpenMenu; the chosen id comes back to
        /// BowlMenuChoices and matches a BowlMenuOptions value.
        /// </summary>
        int[] aiMenuBowl = new int[] {
            (int)SurrealMenu.MenuIndex.StepAwayFromGame,
            (int)SurrealMenu.MenuIndex.EndGame,
            (int)SurrealMenu.MenuIndex.Invalid,
    (int)SurrealMenu.MenuIndex.BowlingHighCameraView,
    (int)SurrealMenu.MenuIndex.BowlingLowCameraView,
    (int)SurrealMenu.MenuIndex.BowlingScoreboard,
            };


        public bool bGameForfeited = false;
        /// <summary>
        /// True while the game view is wanted; Update clears it when a StepAway or EndGame camera
        /// flight finishes.
        /// </summary>
        public bool bShowGameUI = false;
        public bool bGameInProgress = false;

        /// <summary>
        /// True only when the game camera has reached its target spot and field of view; control
        /// layout in Update and control drawing in OnGUI wait for it.
        /// </summary>
        bool bReadyToDrawUI = false;

        /// <summary>
        /// While set, the next pointer event is cancelled, clears this flag and goes no further.
        /// </summary>
        public bool bShowingScores = false;

        /// <summary>
        /// Lets BOWL_INSTRUCTIONS be posted once per component lifetime.
        /// </summary>
        bool bShowedInstructions = false;

        /// <summary>
        /// Marks that this component opened the shared menu, so Update can close it if the game
        /// view drops without going through the normal exit.
        /// </summary>
        bool bShowingGameMenu = false;


        /// <summary>
        /// Lanes registered through InitializeUIAccessToLane; playersLane searches it.
        /// </summary>
        List<BowlingAlleyActivator> LaneList;
        Camera mainCamera;
        /// <summary>
        /// Local avatar found by name under "Avatars/"; lanes are matched by comparing their player
        /// objects to it.
        /// </summary>
        GameObject goPlayerInScene = null;
        /// <summary>
        /// Nav agent on the local avatar; its guiCallback is set to OnInputEvent, which is how
        /// pointer events reach this class.
        /// </summary>
        SurrealNavAgent sunavi = null;

        public bool bBumpersOn = false; // Use false if bumpers/scoping is broken
        /// <summary>
        /// Arrow, bowl and hook press flags are set on DOWN and cleared on UP. The last lines of
        /// OnInputEvent clear them all on any UP. A pressed arrow keeps receiving drag events after
        /// the pointer leaves it.
        /// </summary>
        bool bMoveRightHighlighted = false;
        bool bMoveRightPressed = false;

        bool bMoveLeftHighlighted = false;
        bool bMoveLeftPressed = false;

        bool bBowlPressed = false;

        bool bHookPressed = false;

        /// <summary>
        /// Replaces #TAPORCLICK#; Start changes it to "TAP" on handheld devices.
        /// </summary>
        public string TapOrClick = "CLICK";


        /// <summary>
        /// Culling masks captured when each camera is registered, restored by ResetCameras.
        /// </summary>
        int iLowCameraCullingMask;
        int iHighCameraCullingMask;
        /// <summary>
        /// Starting value of the field-of-view blend in Update. It is set whenever a camera switch
        /// begins, from the field of view the view had just before.
        /// </summary>
        float fInitialFieldOfView;

        /// <summary>
        /// Replaces every #PLAYER# with OtherPlayerName before sending. An empty or null message
        /// skips replacement and is then dropped by the single-argument overload. A null name
        /// removes the placeholder, since string.Replace treats a null new value as empty.
        /// </summary>
        public void AddGameChatMessage(string sMessage, string OtherPlayerName)
            {
            if(sMessage != string.Empty && sMessage != null)
                {
                while(sMessage.Contains("#PLAYER#"))
                    {
                    sMessage = sMessage.Replace("#PLAYER#", OtherPlayerName);
                    }
                }

            AddGameChatMessage(sMessage);
            }

        /// <summary>
        /// Sends nothing until Start has created chatManager, so messages posted earlier are lost.
        /// Adds GAME_TITLE and swaps #TAPORCLICK# for TapOrClick.
        /// </summary>
        public void AddGameChatMessage(string sMessage)
            {
            if(chatManager != null && sMessage != string.Empty && sMessage != null)
                {
                string sModMessage = GAME_TITLE + sMessage;

                while(sModMessage.Contains("#TAPORCLICK#"))
                    {
                    sModMessage = sModMessage.Replace("#TAPORCLICK#", TapOrClick);
                    }

                chatManager.AddLine(sModMessage);
                }
            }

        /// <summary>
        /// Registered in Start as the network notification; it only logs.
        /// </summary>
        void OnJoinedOrCreatedRoom(bool bPlay)
            {

            Debug.LogWarning("notified that we're in Bowling");
            }

        /// <summary>
        /// Registered in Start as the room status notification; visits the current room's custom
        /// property keys that begin with the room name.
        /// </summary>
        void OnRoomPropertiesChanged()
            {
            ExitGames.Client.Photon.Hashtable ht = PhotonNetwork.room.customProperties;

            foreach(string key in ht.Keys)
                {
                if(key.StartsWith(PhotonNetwork.room.name))
                    {
                    }
                }
            }

        /// <summary>
        /// Records the home position only when vGameModeLowCameraPosition is still zero or a
        /// different camera is passed. Re-registering the same camera later, after Update has moved
        /// it, therefore keeps the stored spot. Rotation and culling mask are captured on every
        /// call.
        /// </summary>
        public void SetGameModeHighCamera(Camera camera)
            {
            if(vGameModeLowCameraPosition == Vector3.zero || GameModeHighCamera != camera)
                {
                vGameModeHighCameraPosition = camera.transform.position;
                }

            GameModeHighCamera = camera;
            qGameModeHighCameraRotation = camera.transform.rotation;
            iHighCameraCullingMask = GameModeHighCamera.cullingMask;
            }
        /// <summary>
        /// Same pattern as SetGameModeHighCamera: the position is recorded only on the first
        /// registration or for a different camera, so a camera Update has already moved does not
        /// overwrite its home spot.
        /// </summary>
        public void SetGameModeLowCamera(Camera camera)
            {
            if(vGameModeLowCameraPosition == Vector3.zero || GameModeLowCamera != camera)
                {
                vGameModeLowCameraPosition = camera.transform.position;
                }

            GameModeLowCamera = camera;
            qGameModeLowCameraRotation = camera.transform.rotation;
            iLowCameraCullingMask = GameModeLowCamera.cullingMask;

            }

        /// <summary>
        /// Both cameras must be set, or this throws. The field of view values 40 and 50 equal the
        /// targets Update blends toward. Nulling both makes CurrentCamera return null, which stops
        /// the camera animation in Update.
        /// </summary>
        public void ResetCameras()
            {
            GameModeHighCamera.transform.position = vGameModeHighCameraPosition;
            GameModeLowCamera.transform.position = vGameModeLowCameraPosition;
            GameModeLowCamera.cullingMask = iLowCameraCullingMask;
            GameModeHighCamera.cullingMask = iHighCameraCullingMask;
            GameModeHighCamera.fieldOfView = 40;
            GameModeLowCamera.fieldOfView = 50;
            GameModeHighCamera = GameModeLowCamera = null;
            }
        /// <summary>
        /// Runs as a coroutine, polling every 0.1 s until the avatar's nav agent exists and the
        /// transition background is gone. Only then does it register callbacks and build the
        /// slices.
        /// </summary>
        IEnumerator Start()
            {
            // in case something else is awaiting on the main camera to initialize
            while(Hotspot.hotSunavi == null || Surreal.t2dTransitionBackground != null)
                yield return new WaitForSeconds(0.1f);

            Hotspot.AddOnNetworkNotification(OnJoinedOrCreatedRoom);
            Hotspot.AddOnRoomStatusNotification(OnRoomPropertiesChanged);
            mainCamera = Camera.main;
            LaneList = new List<BowlingAlleyActivator>();

            // Every slice below is cut from this one atlas texture.
            sliceBuilder = new SliceBuilder(AssetBundleLoader.Load("bundle0/ui/Bowling/bowling_ui_map") as Texture2D);

            bowlingMenu = sliceBuilder.MakeSlice(0, 0, 192, 64);
            bowlingIcon = sliceBuilder.MakeSlice(0, 0, 64, 64);

            // Both arrays hold 11 entries, matching the 0-10 results of GetHookIndex and
            // GetDirectionIndex.
            HookLevel = new Slice[11];
            Direction = new Slice[11];

            // first row
            Direction[0] = sliceBuilder.MakeSlice(0, 64, 23, 109);  //6 right
            Direction[6] = sliceBuilder.MakeSlice(23, 64, 31, 109); //4 right
            Direction[7] = sliceBuilder.MakeSlice(54, 64, 40, 109); //3 right
            Direction[8] = sliceBuilder.MakeSlice(94, 64, 48, 109); //2 right
            Direction[9] = sliceBuilder.MakeSlice(142, 64, 54, 109);//1 right
            Direction[10] = sliceBuilder.MakeSlice(196, 64, 60, 109);//0
            Direction[1] = sliceBuilder.MakeSlice(256, 64, 31, 109);//4 left
            Direction[2] = sliceBuilder.MakeSlice(287, 64, 40, 109);//3 left
            Direction[3] = sliceBuilder.MakeSlice(327, 64, 48, 109);//2 left
            Direction[4] = sliceBuilder.MakeSlice(375, 64, 54, 109);//1 left
            Direction[5] = sliceBuilder.MakeSlice(429, 64, 60, 109);//6 left

            // first column
            HookLevel[0] = sliceBuilder.MakeSlice(0, 173, 200, 194);//0

            // left arrows
            for(int i = 1; i < 6; i++)
                {
                // Five slices per row, stepping 200 along the first coordinate: the row at 561
                // fills indices 1-5 and the row at 367 fills 6-10.
                HookLevel[i] = sliceBuilder.MakeSlice((i - 1) * 200, 561, 200, 194);
                }

            // right arrows
            for(int i = 1; i < 6; i++)
                {
                HookLevel[i + 5] = sliceBuilder.MakeSlice((i - 1) * 200, 367, 200, 194);
                }

            // Bowl
            bowlDisabled = sliceBuilder.MakeSlice(133, 755, 133, 133);
            bowlEnabled = sliceBuilder.MakeSlice(0, 755, 133, 133);

            MoveLeft = sliceBuilder.MakeSlice(492, 64, 95, 81);
            MoveLeftDown = sliceBuilder.MakeSlice(587, 64, 95, 81);
            MoveLeftHighlighted = sliceBuilder.MakeSlice(492, 145, 95, 81);
            MoveRight = sliceBuilder.MakeSlice(676, 64, 95, 81);
            MoveRightDown = sliceBuilder.MakeSlice(773, 64, 95, 81);
            MoveRightHighlighted = sliceBuilder.MakeSlice(676, 145, 95, 81);

            // Created after the slices, so earlier AddGameChatMessage calls have no chat to write
            // to.
            chatManager = new ChatManager();
            // Set before the first message so the walk-on text already reads TAP on handheld
            // devices.
            if (SystemInfo.deviceType == DeviceType.Handheld) { TapOrClick = "TAP"; }

            AddGameChatMessage(BOWL_WALK_ON_MESSAGE); 
            }

        /// <summary>
        /// With both cameras null it clears and returns null. LowCamera and HighCamera options
        /// return that camera directly. Any other option (StepAway, EndGame, ShowScore) keeps the
        /// cached camera, falling back to the high one when nothing is cached. For example,
        /// stepping away from the low view sets StepAway, and this keeps returning the low camera
        /// while it flies back.
        /// </summary>
        public Camera CurrentCamera()
            {
            if(GameModeLowCamera == null && GameModeHighCamera == null)
                {
                // we got kicked off or something
                LastUsedCamera = null;

                }
            else if(BowlCameraOption == BowlMenuOptions.LowCamera)
                {
                LastUsedCamera = GameModeLowCamera;
                }
            else if(BowlCameraOption == BowlMenuOptions.HighCamera)
                {
                LastUsedCamera = GameModeHighCamera;
                }
            else if(GameModeLowCamera != null && GameModeHighCamera != null && LastUsedCamera == null)
                {
                LastUsedCamera = GameModeHighCamera;
                }

            return LastUsedCamera;
            }
        /// <summary>
        /// Runs each frame in this order: find the avatar, hook its input, handle the camera while
        /// hidden or in transition, then lay out the controls.
        /// </summary>
        void Update()
            {
            // Searched for again each frame until the player name is known and the avatar exists.
            if(goPlayerInScene == null && Hotspot.SurrealPlayerName != string.Empty)
                goPlayerInScene = GameObject.Find("Avatars/" + Hotspot.SurrealPlayerName);

            // Hooks input once; sunavi stays set afterwards, so this runs only until a nav agent
            // is found.
            if(goPlayerInScene != null && sunavi == null)
                {
                sunavi = goPlayerInScene.GetComponent<SurrealNavAgent>();
                if(sunavi != null)
                    {
                    sunavi.guiCallback = OnInputEvent;
                    }
                }
            // While the game view is hidden, the game camera follows the main camera. The next
            // switch into play mode then starts its flight from the player's current view.
            if(!bShowGameUI && CurrentCamera() != null)
                CurrentCamera().transform.position = mainCamera.transform.position;


            // in case we die or get kicked off or something so we can come back and bowl again
            if(!bShowGameUI && Surreal.menu != null && bShowingGameMenu)
                {
                bShowingGameMenu = false;
                if(Surreal.menu.IsOpen())
                    Surreal.menu.CloseMenu();
                Surreal.menu.HideMenu();
                }
            // Camera flight: moves at 6 units per second toward the camera's home spot, or toward
            // the main camera when leaving.
            if(bShowGameUI && CurrentCamera() != null)
                {
                // handles animation out of bowling mode / camera swapping
                vMainCameraPosition = mainCamera.transform.position;
                Vector3 targetPos = CurrentCamera() == GameModeHighCamera ? vGameModeHighCameraPosition : vGameModeLowCameraPosition;

                if(BowlCameraOption == BowlMenuOptions.StepAway || BowlCameraOption == BowlMenuOptions.EndGame)
                    targetPos = mainCamera.transform.position;

                CurrentCamera().transform.position = Vector3.MoveTowards(CurrentCamera().transform.position, targetPos, 6 * Time.deltaTime);
                float initialFieldOfView = CurrentCamera() == GameModeHighCamera ? 40 : 50;

                // fieldOfView is already set to main camera's value when you walk in, so no need to make any adjustments
                if(BowlCameraOption == BowlMenuOptions.StepAway || BowlCameraOption == BowlMenuOptions.EndGame)
                    initialFieldOfView = mainCamera.fieldOfView;

                // The field of view is blended by how far the flight has gone. Entering, distToGo
                // (main to game camera) grows from 0 to distance (main to home), so value runs 0
                // to 1. Example: home 10 units from main, camera 4 units along, main FOV 60, high
                // target 40, so value is 0.4 and FOV is 52. Leaving, value is 1 minus the
                // remaining fraction, so it also runs 0 to 1 toward the main camera's FOV.
                float distToGo = Vector3.Distance(mainCamera.transform.position, CurrentCamera().transform.position);

                if(BowlCameraOption == BowlMenuOptions.StepAway || BowlCameraOption == BowlMenuOptions.EndGame)
                    {
                    distToGo = Vector3.Distance(CurrentCamera().transform.position, targetPos);
                    }

                float distance = Vector3.Distance(mainCamera.transform.position, targetPos);
                if(BowlCameraOption == BowlMenuOptions.StepAway || BowlCameraOption == BowlMenuOptions.EndGame)
                    {
                    if(CurrentCamera() == GameModeHighCamera)
                        distance = Vector3.Distance(mainCamera.transform.position, vGameModeHighCameraPosition);
                    else
                        distance = Vector3.Distance(mainCamera.transform.position, vGameModeLowCameraPosition);
                    }

                float value = distToGo / distance;
                if(BowlCameraOption == BowlMenuOptions.StepAway || BowlCameraOption == BowlMenuOptions.EndGame)
                    value = 1f - value;

                // Mathf.Lerp clamps value to 0..1, so overshoot cannot push the field of view past
                // either end.
                float fieldOfView = Mathf.Lerp(fInitialFieldOfView, initialFieldOfView, value);
                CurrentCamera().fieldOfView = fieldOfView;
                // Ready only when the field of view has reached its target and the camera is
                // within 0.05 units of its target.
                bReadyToDrawUI = Mathf.Approximately(fieldOfView, initialFieldOfView) && Vector3.Distance(CurrentCamera().transform.position, targetPos) <= 0.05f;
                // When leaving and the flight is done, the game view is turned off and the main
                // camera takes over. On EndGame this is where the lane is actually ended, then the
                // menu is closed.
                if(BowlCameraOption == BowlMenuOptions.StepAway || BowlCameraOption == BowlMenuOptions.EndGame)
                    {
                    if(bReadyToDrawUI)
                        {
                        bShowGameUI = false;
                        CurrentCamera().gameObject.SetActive(false);
                        mainCamera.gameObject.SetActive(true);
                        if(BowlCameraOption == BowlMenuOptions.EndGame)
                            {
                            ActuallyEndGameAndDeactivateLane(playersLane());
                            }
                        if(Surreal.menu != null)
                            {
                            if(Surreal.menu.IsOpen())
                                Surreal.menu.CloseMenu();
                            Surreal.menu.HideMenu();
                            }
                        }
                    }
                // wait til camera position has changed to draw UI, same with closing and opening UI
                if(!bReadyToDrawUI)
                    return;

                // adjust by chatbox size
                Vector2 screen = new Vector2(Screen.width, Screen.height);
                Vector2 chatSize = Vector2.zero;
                if(chatManager != null)
                    chatSize = new Vector2(0, chatManager.GetChatUiClosedHeight());
                
                // Puts the hook dial in the bottom-right corner above the closed chat box.
                // Example: a 1920x1080 screen, chat 100 high, margin 10 and a 200x194 dial give
                // (1710, 776).
                HookSelectionPosition = screen - chatSize - buttonMargin - HookLevel[0].GetSize();

                if(Surreal.menu == null)
                    {
                    Surreal.menu = new SurrealMenu();
                    }

                // Reopens the game menu on any frame where it is closed while the game view is
                // shown.
                if(bShowGameUI && Surreal.menu != null && !Surreal.menu.IsOpen())
                    {
                    bShowingGameMenu = true;
                    Surreal.menu.OpenMenu(gameObject, null, bowlingMenu.texture, aiMenuBowl, BowlMenuChoices, string.Empty);
                    }

                BowlingAlleyActivator baa = playersLane();
                if(baa != null)
                    {
                    BowlingBallController bbc = baa.trLaneBall.gameObject.GetComponent<BowlingBallController>();
                    if(bbc != null)
                        {
                        // The aim origin is captured only once the ball is being aimed, so a ball
                        // still travelling or in hands is not taken as the origin.
                        if(vOriginalBallPosition == Vector3.zero && bbc.ballState == BowlingBallController.BowlingBallState.BeingAimed)
                            {
                            vOriginalBallPosition = baa.trLaneBall.position;
                            }
                        // Both bumper positions are taken together, the first time this is reached
                        // each game.
                        if(vMaxRightBallPosition == Vector3.zero)
                            {
                            vMaxRightBallPosition = bbc.trMyRightBumper.position;
                            vMaxLeftBallPosition = bbc.trMyLeftBumper.position;
                            }

                        // Disables the right arrow once the ball is within twice its extent, one
                        // ball width, of the right bumper. Example: bumper x 2 and extent 0.11
                        // disable it at x 1.78 or more. The left test adds another 0.125 of room.
                        if(baa.trLaneBall.position.x >= vMaxRightBallPosition.x - baa.trLaneBall.GetComponent<Renderer>().bounds.extents.x * 2)
                            {
                            bMoveRightEnabled = false;
                            bMoveLeftEnabled = true;

                            }
                        else if(baa.trLaneBall.position.x <= vMaxLeftBallPosition.x + baa.trLaneBall.GetComponent<Renderer>().bounds.extents.x * 2 + 0.125f)
                            {
                            bMoveLeftEnabled = false;
                            bMoveRightEnabled = true;
                            }
                        else
                            bMoveLeftEnabled = bMoveRightEnabled = true;


                        Vector3 bowlingBallPosector = CurrentCamera().WorldToScreenPoint(baa.trLaneBall.position);
                        Vector3 right = Vector3.zero;
                        Vector3 left = Vector3.zero;
                        // A width outside 0..Screen.width is treated as unmeasured and measured
                        // again.
                        if(BallWidthToCamera > Screen.width)
                            {
                            BallWidthToCamera = 0;
                            }

                        else if(BallWidthToCamera < 0)
                            {
                            BallWidthToCamera = 0;
                            }
                        // Measuring projects the ball's bounds corners to screen. Later frames
                        // reuse the width around the ball centre; only the x values of right and
                        // left are used afterwards.
                        if(BallWidthToCamera == 0)
                            {
                            right = CurrentCamera().WorldToScreenPoint(baa.trLaneBall.GetComponent<Renderer>().bounds.max);
                            left = CurrentCamera().WorldToScreenPoint(baa.trLaneBall.GetComponent<Renderer>().bounds.min);
                            BallWidthToCamera = right.x - left.x;
                            }
                        else
                            {
                            right = new Vector3(bowlingBallPosector.x + BallWidthToCamera / 2, right.y, right.z);
                            left = new Vector3(bowlingBallPosector.x - BallWidthToCamera / 2, left.y, left.z);
                            }
                        bowlingBallPosition = new Vector2(bowlingBallPosector.x, bowlingBallPosector.y);
                        // WorldToScreenPoint counts y from the bottom and GUI counts from the top,
                        // hence Screen.height minus y. The arrows sit 25 pixels above the ball
                        // centre, with the left arrow's right edge at the ball's left edge.
                        MoveRightPosition = new Vector2(right.x, Screen.height - bowlingBallPosition.y - 25);
                        MoveLeftPosition = new Vector2(left.x - MoveLeft.GetSize().x, Screen.height - bowlingBallPosition.y - 25);
                        bbc.StepAvatarIfNeeded();
                        buttonPosition = new Vector2(HookSelectionPosition.x + 20f, HookSelectionPosition.y + 10f);

                        DirectionDisplayPosition = new Vector2(bowlingBallPosition.x, Screen.height - bowlingBallPosition.y - 150);
                        }
                    }
                }
            }

        /// <summary>
        /// Ignored while the right arrow is disabled or the ball is being dragged. UP nudges the
        /// ball 0.125 right and UPDATE drags it. Both clamp x to within 0.625 of the origin and
        /// keep the origin's y and z.
        /// </summary>
        void HandleMoveRightArrow(PointingInput opi, BowlingAlleyActivator baa, BowlingBallController bbc)
            {
            if(!bMoveRightEnabled)
                return;

            if(bbc.BeingDragged)
                return;

            if(opi.iEventType == PointingInput.iDOWN)
                {
                bMoveRightPressed = true;
                }
            else if(opi.iEventType == PointingInput.iUP)
                {
                bMoveRightPressed = false;
                // Example: origin x 0 and ball at 0.55 give clamp(0.675) = 0.625, the right limit.
                float limit = Mathf.Clamp(baa.trLaneBall.position.x + 0.125f, vOriginalBallPosition.x - 0.625f, vOriginalBallPosition.x + 0.625f);
                // The Lerp factor reaches 1 whenever a frame takes at least a millisecond, and
                // Vector3.Lerp clamps at 1, so the ball lands on the target.
                Vector3 currentLocation = Vector3.Lerp(baa.trLaneBall.position, new Vector3(limit, vOriginalBallPosition.y, vOriginalBallPosition.z), Time.deltaTime * 1000);
                baa.trLaneBall.position = currentLocation;
                }
            else if(opi.iEventType == PointingInput.iUPDATE)
                {
                Vector3 ballScreenPosition = CurrentCamera().WorldToScreenPoint(baa.trLaneBall.position);

                // Subtracts the ball's screen width because the right arrow sits right of the
                // ball, then maps back to world space at the ball's depth.
                Vector3 convertNewDrag = CurrentCamera().ScreenToWorldPoint(new Vector3(opi.v2Current.x - BallWidthToCamera, opi.v2Current.y, ballScreenPosition.z));
                float limit = Mathf.Clamp(convertNewDrag.x, vOriginalBallPosition.x - 0.625f, vOriginalBallPosition.x + 0.625f);
                baa.trLaneBall.position = new Vector3(limit, vOriginalBallPosition.y, vOriginalBallPosition.z);

                Vector3 p1 = baa.trLaneBall.position - bbc.trMyDirectionPointer.forward * bbc.trMyDirectionPointer.GetComponent<Renderer>().bounds.extents.z * 2;    // figure out the end point of the pointer arrow
                }
        }

        /// <summary>
        /// Mirror of HandleMoveRightArrow: UP nudges 0.125 left, and drags add the ball's screen
        /// width because this arrow sits left of the ball.
        /// </summary>
        void HandleMoveLeftArrow(PointingInput opi, BowlingAlleyActivator baa, BowlingBallController bbc)
            {
            if(!bMoveLeftEnabled)
                return;
            
            if(bbc.BeingDragged)
                return;

            if(opi.iEventType == PointingInput.iDOWN)
                {
                bMoveLeftPressed = true;
                }
            else if(opi.iEventType == PointingInput.iUP)
                {
                bMoveLeftPressed = false;
                float limit = Mathf.Clamp(baa.trLaneBall.position.x - 0.125f, vOriginalBallPosition.x - 0.625f, vOriginalBallPosition.x + 0.625f);

                Vector3 currentLocation = Vector3.Lerp(baa.trLaneBall.position, new Vector3(limit, vOriginalBallPosition.y, vOriginalBallPosition.z), Time.deltaTime * 1000);
                baa.trLaneBall.position = currentLocation;
                }
            else if(opi.iEventType == PointingInput.iUPDATE && bMoveLeftEnabled)
                {

                Vector3 ballScreenPosition = CurrentCamera().WorldToScreenPoint(baa.trLaneBall.position);

                Vector3 convertNewDrag = CurrentCamera().ScreenToWorldPoint(new Vector3(opi.v2Current.x + BallWidthToCamera, opi.v2Current.y, ballScreenPosition.z));

                float limit = Mathf.Clamp(convertNewDrag.x, vOriginalBallPosition.x - 0.625f, vOriginalBallPosition.x + 0.625f);
                baa.trLaneBall.position = new Vector3(limit, vOriginalBallPosition.y, vOriginalBallPosition.z);
                Vector3 p1 = baa.trLaneBall.position - bbc.trMyDirectionPointer.forward * bbc.trMyDirectionPointer.GetComponent<Renderer>().bounds.extents.z * 2;    // figure out the end point of the pointer arrow

                }
            }

        /// <summary>
        /// Aims the ball: casts a ray from the pointer, with y flipped to screen coordinates,
        /// against layer 10 only. The hit point, raised to the ball's height, goes to RotateMyBall.
        /// </summary>
        void HandleDirectionArrow(PointingInput opi, BowlingAlleyActivator baa, BowlingBallController bbc)
            {
            if(bbc.BeingDragged)
                return;

            Vector3 p1 = bbc.trMyDirectionPointer.position - bbc.trMyDirectionPointer.forward * bbc.trMyDirectionPointer.GetComponent<Renderer>().bounds.extents.z;    // figure out the end point of the pointer arrow
            Ray ray = CurrentCamera().ScreenPointToRay(new Vector3(opi.v2Current.x, Screen.height - opi.v2Current.y, 0));
            RaycastHit hit;
            int sightlineLayerMask = (1 << 10);

            if(Physics.Raycast(ray, out hit, Mathf.Infinity, sightlineLayerMask))
                {
                bbc.RotateMyBall(new Vector3(hit.point.x, baa.trLaneBall.position.y, hit.point.z));
                }
            else
                {
                Debug.LogWarning("no hit");
                }
            }

        /// <summary>
        /// Ignored while dragging the ball or holding an arrow. Touching the dial clears
        /// bBowlPressed, so a press that slides onto the dial cannot bowl on release.
        /// </summary>
        void HandleHookLevel(PointingInput opi, BowlingAlleyActivator baa, BowlingBallController bbc)
            {
            if(bbc.BeingDragged || bMoveLeftPressed || bMoveRightPressed)
                {
                return;
                }
            if(opi.iEventType == PointingInput.iUP)
                {
                bHookPressed = false;
                }
            else
                {
                bHookPressed = true;
                }
            bBowlPressed = false;
            // Position down the dial as a fraction of its height; the top gives level 5. Example:
            // 30% down gives 0.3 / 0.2 = 1.5. Mathf.RoundToInt rounds that half to even, 2, so the
            // level is 3.
            float value = (opi.v2Current.y - HookSelectionPosition.y) / HookLevel[0].GetSize().y;
            int levelVal = Mathf.Clamp((5 - Mathf.RoundToInt(value /0.2f)), 0, 5);//mouse dow starts as all way to right

            // Only the outer quarters of the button's width set Drift. With a 133 wide button the
            // thresholds are 33.25 and 99.75 from its left edge. Level 3 gives -8 on the left and
            // +8 on the right; levels 1-5 give magnitudes 4, 6, 8, 10, 12. The middle half leaves
            // Drift as it was.
            if(levelVal > 0)
                {
                if(opi.v2Current.x < buttonPosition.x + bowlEnabled.GetSize().x / 2 - (bowlEnabled.GetSize().x / 2 / 2))
                    {
                    bbc.Drift = ((-2 * (levelVal - 1)) - 4);
                    }

                else if(opi.v2Current.x > buttonPosition.x + bowlEnabled.GetSize().x / 2 + (bowlEnabled.GetSize().x / 2 / 2))
                    {
                    bbc.Drift = ((2 * (levelVal - 1)) + 4);
                    }
                }

            else if(levelVal == 0)
                {
                bbc.Drift = 0;
                }
            }

        /// <summary>
        /// DOWN arms the shot. A release bowls only if it was armed, so a release that began
        /// elsewhere, or one cancelled by the hook dial, does nothing.
        /// </summary>
        void HandleBowlRequest(PointingInput opi, BowlingAlleyActivator baa, BowlingBallController bbc)
            {
            if(bbc.BeingDragged)
                {
                return;
                }
            if(opi.iEventType == PointingInput.iDOWN)
                {
                bBowlPressed = true;
                }
            else if(bBowlPressed == true && opi.iEventType == PointingInput.iUP)
                {
                bBowlPressed = false;
                // The camera leaves play mode before the shot is broadcast to every client with
                // the player name, the Bowl action, the ball's path and its parameters.
                if(sunavi != null)
                    {
                    SwitchPlayModeCameras(false);
                    ExitGames.Client.Photon.Hashtable ht = bbc.GetBallParameters();
                    int index = (int)BallUIOptions.Bowl;
                    string sPath = sunavi.GetPath(bbc.transform);
                    Hotspot.Router.RPC("BowlingMoveBroadcast", PhotonTargets.All, Hotspot.SurrealPlayerName, index, sPath, ht);
                    }
                }
        }

        /// <summary>
        /// Returns true where the event is handled here, false otherwise. With the game view
        /// hidden, only the resume icon is checked. With it shown, events go to the dial, button,
        /// arrows or aiming, in that order of priority.
        /// </summary>
        bool OnInputEvent(PointingInput opi)
            {
            if(bShowingScores)
                {
                bShowingScores = false;
                opi.CancelEvent();
                return true;
                }
            if(opi.iEventType != PointingInput.iNOEVENT && !bShowGameUI)
                {

                if(sunavi != null)
                    {
                    if(bowlingIcon.HandleInput(opi.v2Current))
                        {
                        // pick up ball, etc
                        if(CurrentCamera() == GameModeHighCamera)
                            {
                            BowlCameraOption = BowlMenuOptions.HighCamera;
                            }
                        else
                            {
                            BowlCameraOption = BowlMenuOptions.LowCamera;
                            }
                        BowlingAlleyActivator baa = playersLane();
                        if(baa != null)
                            {
                            if(baa.goCurrentPlayer == goPlayerInScene)
                                {
                                BowlingBallController bbc = baa.trLaneBall.gameObject.GetComponent<BowlingBallController>();
                                if(bbc != null)
                                    {
                                    // if the ball is not in use for whatever reason, reset it to the beginning
                                    if(bbc.ballState != BowlingBallController.BowlingBallState.InHands)
                                        {
                                        baa.WalkToBallPickupSpot();
                                        }

                                    else if(!sunavi.IsInGameControlState("bowl"))    // not where they belong
                                        {
                                        // send an rpc to everyone telling them to swtich this guy
                                        Hotspot.Router.RPC("WalkToBowlingSpotBroadcast", PhotonTargets.All, sunavi.name, bbc.GetPath(bbc.transform));
                                        }
                                    else
                                        {
                                        bbc.ArrivedAtBowlingLocation(sunavi); // just in case
                                        }
                                    }
                                }
                            }
                        opi.ResetNewEventFlag();
                        return true;
                        }
                    else
                        {
                        return false;
                        }
                    }
                return false;
                }
            else 
                {
                // In the game view the resume icon only logs.
                if(bowlingIcon.HandleInput(opi.v2Current))
                    {
                    Debug.LogWarning("are we sending keys " + opi.NewEvent + " and " + opi.bNewEvent + " at " + DateTime.Now);
                    }
                }
            if(opi.iEventType != PointingInput.iNOEVENT && bShowGameUI && CurrentCamera() != null)
                {
                BowlingAlleyActivator baa = playersLane();
                if(baa != null)
                    {
                    BowlingBallController bbc = baa.trLaneBall.gameObject.GetComponent<BowlingBallController>();
                    if(bbc != null)
                        {
                        // The dial test excludes the button, which sits inside the dial's area.
                        if(HookLevel[0].HandleInput(opi.v2Current) && !bowlEnabled.HandleInput(opi.v2Current))
                            {
                                HandleHookLevel(opi, baa, bbc);
                            }


                        else if(bowlEnabled.HandleInput(opi.v2Current))
                            {
                                HandleBowlRequest(opi, baa, bbc);
                            }

                        else if(MoveRight.HandleInput(opi.v2Current) || (bMoveRightEnabled && bMoveRightPressed))


                            {
                                HandleMoveRightArrow(opi, baa, bbc);
                                if(opi.iEventType == PointingInput.iUP)
                                    bbc.OnMouseUp();
                            }

                        else if(MoveLeft.HandleInput(opi.v2Current) || (bMoveLeftEnabled && bMoveLeftPressed))

                            {
                                HandleMoveLeftArrow(opi, baa, bbc);
                                if(opi.iEventType == PointingInput.iUP)
                                    bbc.OnMouseUp();
                            }

                        else if((opi.iEventType == PointingInput.iUPDATE 
                            || opi.iEventType == PointingInput.iDOWN))
                        {
                            Camera cam = CurrentCamera();
                            Vector3 ballScreenPosition;
                            {
                                Vector3 max = cam.WorldToScreenPoint(baa.trLaneBall.GetComponent<Renderer>().bounds.max);
                                ballScreenPosition = max;
                            }
                                // Aiming happens only when the pointer is higher on screen than
                                // the top of the ball's bounds and left of the dial.
                                if (Screen.height - opi.v2Current.y > ballScreenPosition.y
                                    && opi.v2Current.x < HookSelectionPosition.x)
                                {
                                    HandleDirectionArrow(opi, baa, bbc);
                                }
                            }
                        
                        }
                    }
                }
            // Any release clears every press flag, whatever handled it.
            if(opi.iEventType == PointingInput.iUP)
                {
                bMoveRightPressed = bMoveLeftPressed = bBowlPressed = bHookPressed = false;
                }

            return false;
            }

        /// <summary>
        /// Values equal the menu ids, so BowlMenuChoices compares the chosen id directly and
        /// BowlCameraOption can hold a menu id.
        /// </summary>
        public enum BowlMenuOptions
            {
            StepAway = (int)SurrealMenu.MenuIndex.StepAwayFromGame,
            EndGame = (int)SurrealMenu.MenuIndex.EndGame,
            HighCamera = (int)SurrealMenu.MenuIndex.BowlingHighCameraView,
            LowCamera = (int)SurrealMenu.MenuIndex.BowlingLowCameraView,
            ShowScore = (int)SurrealMenu.MenuIndex.BowlingScoreboard,
            }

        /// <summary>
        /// Maps the Drift and Hook pair to a HookLevel index: positive drift gives 1-5, negative
        /// gives 6-10, and a pair that matches no case gives -1, which OnGUI skips. Example: Drift
        /// -8 with Hook 1.5 gives 8. OnGUI runs NormalizeHookAndDrift first so values set by
        /// HandleHookLevel match.
        /// </summary>
        int GetHookIndex(BowlingBallController bbc)
            {
            int iCheckIndex = -1;
                if (bbc.Drift < 4 && bbc.Hook < 2 && bbc.Drift >= 0)  // Purposely use the original value instead of the asigned value. 
                {
                iCheckIndex = 0;
                }
            else if(bbc.Drift == 4 && bbc.Hook == 2)
                {
                iCheckIndex = 1;
                }
            else if(bbc.Drift == 6 && bbc.Hook == 2)
                {
                iCheckIndex = 2;
                }
            else if(bbc.Drift == 8 && bbc.Hook == 1.5)
                {
                iCheckIndex = 3;
                }
            else if(bbc.Drift == 10 && bbc.Hook == 1.5)
                {
                iCheckIndex = 4;
                }
            else if(bbc.Drift >= 12 && bbc.Hook >= 1.75)
                {
                iCheckIndex = 5;
                }

            // Left arrows.
            else if(bbc.Drift == -4  && bbc.Hook == 2)
                {
                iCheckIndex = 6;
                }
            else if(bbc.Drift == -6 && bbc.Hook == 2)
                {
                iCheckIndex = 7;
                }
            else if(bbc.Drift == -8 && bbc.Hook == 1.5)
                {
                iCheckIndex = 8;
                }
            else if(bbc.Drift == -10 && bbc.Hook == 1.5)
                {
                iCheckIndex = 9;
                }
            else if(bbc.Drift <= -12 && bbc.Hook >= 1.75)
                {
                iCheckIndex = 10;
                }
                
        return iCheckIndex;
            }

        /// <summary>
        /// Snaps Drift 0-3 to 0, then sets Hook from the size of Drift: 0 gives 0, 4 or 6 give 2, 8
        /// or 10 give 1.5, and 12 gives 1.75. Other drift values leave Hook unchanged. Example:
        /// Drift 10 sets Hook 1.5, which GetHookIndex maps to 4.
        /// </summary>
        void NormalizeHookAndDrift(BowlingBallController bbc)
            {
            if(bbc.Drift < 4 && bbc.Drift >= 0)
                {
                bbc.Drift = 0;
                }
            
            // should never equal zero when the hook is not zero, but better safe than sorry
            if(bbc.Drift == 0)
                {
                bbc.Hook = 0;
                }
            else if(Mathf.Abs(bbc.Drift) == 4)
                {
                bbc.Hook = 2;
                }
            else if(Mathf.Abs(bbc.Drift) == 6)
                {
                bbc.Hook = 2;
                }
            else if(Mathf.Abs(bbc.Drift) == 8)
                {
                bbc.Hook = 1.5f;
                }
            else if(Mathf.Abs(bbc.Drift) == 10)
                {
                bbc.Hook = 1.5f;
                }
            else if(Mathf.Abs(bbc.Drift) == 12)
                {
                bbc.Hook = 1.75f;
                }
            }

        /// <summary>
        /// Counts 0.125 steps from the aim origin. A ball left of the origin (smaller x) gives 0-5;
        /// a ball to the right gives 6-10. Example: 0.25 left gives 2, while 0.375 right gives -3,
        /// mapped to 3 + 5 = 8. The ±0.625 clamp keeps steps within ±5.
        /// </summary>
        int GetDirectionIndex(BowlingAlleyActivator baa)
            {


            float f = (vOriginalBallPosition.x - baa.trLaneBall.position.x);
         
            int ibbcValue = Mathf.RoundToInt(f / 0.125f);
            
            if (ibbcValue < 0)
                {
                return Mathf.Clamp(-ibbcValue + 5, 0, 10);
                }
            else
                {
                return Mathf.Clamp(ibbcValue, 0, 10);
                }
            }

        void OnGUI()
            {
            // Sets this component's GUI draw depth to 2.
            GUI.depth = 2;

            // While the game view is off or still animating during a game, only the resume icon is
            // drawn at (6, 6). It is drawn just for the lane's current player when the ball is in
            // hands or ready for pickup.
            if((!bShowGameUI || !bReadyToDrawUI) && bGameInProgress)
                {
                BowlingAlleyActivator baa = playersLane();
                if(baa != null)
                    {
                    if(baa.goCurrentPlayer == goPlayerInScene)
                        {
                        BowlingBallController bbc = baa.trLaneBall.gameObject.GetComponent<BowlingBallController>();
                        if(bbc != null)
                            {
                            if(bbc.ballState == BowlingBallController.BowlingBallState.InHands || bbc.ballState == BowlingBallController.BowlingBallState.ReadyForPickup)
                                {
                                bowlingIcon.DrawAt(new Vector2(6, 6));
                                }
                            }
                        }
                    }
                }
            else
                {
                    if (CurrentCamera() != null)
                    {
                    //drawing UI
                    BowlingAlleyActivator baa = playersLane();

                    if (baa != null)
                        {
                        BowlingBallController bbc = baa.trLaneBall.gameObject.GetComponent<BowlingBallController>();
                        if (bbc != null)
                            {
                            // The BOWL button is drawn enabled only when the ball's z velocity,
                            // truncated to an int, is above 0 and the button is not held.
                            int currentVelocityZ = (int)bbc.Velocity.z;

                            if (currentVelocityZ > 0)
                                {

                                if (bBowlPressed)
                                    {
                                    bowlDisabled.DrawAt(buttonPosition);
                                    }
                                else
                                    {
                                    bowlEnabled.DrawAt(buttonPosition);
                                    }
                                }
                            else
                                {
                                bowlDisabled.DrawAt(buttonPosition);
                                }


                            if (bMoveRightEnabled)
                                {
                                if (bMoveRightPressed)
                                    {
                                    MoveRightDown.DrawAt(MoveRightPosition);
                                    }
                                else if (MoveRight.HandleInput(new Vector2(Input.mousePosition.x, Screen.height - Input.mousePosition.y)))
                                    {
                                    MoveRightHighlighted.DrawAt(MoveRightPosition);
                                    }
                                else
                                    {
                                    MoveRight.DrawAt(MoveRightPosition);
                                    }
                                }
                            if (bMoveLeftEnabled)
                                {
                                if (bMoveLeftPressed)
                                    {
                                    MoveLeftDown.DrawAt(MoveLeftPosition);
                                    }
                                else if (MoveLeft.HandleInput(new Vector2(Input.mousePosition.x, Screen.height - Input.mousePosition.y)))
                                    {
                                    MoveLeftHighlighted.DrawAt(MoveLeftPosition);
                                    }
                                else
                                    {
                                    MoveLeft.DrawAt(MoveLeftPosition);
                                    }
                                }

                            // Normalizing before the lookup makes the Drift values that
                            // HandleHookLevel sets map to a dial image.
                            NormalizeHookAndDrift(bbc);

                            int ihookIndex = GetHookIndex(bbc);
                            int idirectionIndex = GetDirectionIndex(baa);

                            if (ihookIndex > -1)
                                {
                                HookLevel[ihookIndex].DrawAt(HookSelectionPosition);
                                }


                            // Turns the direction pointer back on whenever the ball is being aimed
                            // and the pointer is hidden.
                            if (bbc.trMyDirectionPointer != null && !bbc.trMyDirectionPointer.gameObject.activeSelf && bbc.ballState == BowlingBallController.BowlingBallState.BeingAimed)
                            bbc.trMyDirectionPointer.gameObject.SetActive(true);
                            }
                        }
                    }
                }
            }

#region public methods

        /// <summary>
        /// Returns null before Start has created the list, or when no lane has the local avatar as
        /// its first or second player.
        /// </summary>
        public BowlingAlleyActivator playersLane()
            {
            if(LaneList == null)
                    return null;
            return LaneList.Find(delegate(BowlingAlleyActivator baa)
                {
                return (baa.goFirstPlayer == goPlayerInScene || baa.goSecondPlayer == goPlayerInScene);
                } );
            }

        /// <summary>
        /// Clears the captured origin and bumper positions so the next game captures them again,
        /// then deactivates the lane.
        /// </summary>
        public void ActuallyEndGameAndDeactivateLane(BowlingAlleyActivator baa)
            {
            // the original slow-leave end
            if(baa != null)
                {
                // reset for next game

                vOriginalBallPosition = Vector3.zero;
                vMaxLeftBallPosition = Vector3.zero;
                vMaxRightBallPosition = Vector3.zero;
                baa.DeactivateLane(0);
                }
            }
        /// <summary>
        /// With the game view up, the camera flies out first: SwitchPlayModeCameras sets StepAway,
        /// then EndGame replaces it. Update ends the lane when the flight finishes. Without the
        /// game view, the lane ends at once.
        /// </summary>
        public void EndGameModeGracefully(bool bForfeited)
            {
            bGameForfeited = bForfeited;

            // called by playCameraView when we click the LaneActivator, by TriggerExit, or by certain other preconditions that cause us to swap cameras before ending
            // i.e. walking away fromn the lane should do a nice cameraSwap, 
            BowlingAlleyActivator baa = playersLane();
            if(baa != null)
                {
                if(bShowGameUI)
                    {
                    SwitchPlayModeCameras(false);
                    BowlCameraOption = BowlMenuOptions.EndGame;

                    }
                else
                    {
                    // i.e. position change, etc
                    ActuallyEndGameAndDeactivateLane(baa);

                    }
                }
            }

        /// <summary>
        /// With no second player it posts the single-player goodbye using the local name and starts
        /// the single-player end. Otherwise it starts the multiplayer end with the forfeit flag.
        /// </summary>
        public void ExitGameProcessing(bool bForfeit = false)
            {
            BowlingAlleyActivator baa = playersLane();
            if(baa != null)
                {
                if(baa.goSecondPlayer == null)
                    {
                    AddGameChatMessage(BOWL_ENDGAME_SINGLEPLAYER, Hotspot.SurrealPlayerName);
                    // it's just me, bowling alone

                    baa.BowlingSingleplayerGameEndInitiate();
                    }
                else
                    {
                    // tell everyone I forfeited
                    baa.BowlingMultiPlayerGameEndInitiate(Hotspot.SurrealPlayerName, bForfeit);
                    }
                }
            }

        /// <summary>
        /// Choice 0 ends the game as a forfeit; the box is closed for every choice.
        /// </summary>
        void ExitBowlingGameChoice(MessageBox.MessageBoxLevel mbLevel, string strKey, int iChoice, string EnteredText = null)
            {
            if(iChoice == 0)
                {
                ExitGameProcessing(true);
                }
            Surreal.CloseMessageBox(ExitBowlingGameChoice, mbLevel);
            }

        /// <summary>
        /// Does nothing unless a game is in progress. Single player: the name is the local one.
        /// Multiplayer: it uses the other player's name when it is the local player's turn, else
        /// the current player's, and the text becomes a resign-and-forfeit question.
        /// </summary>
        public void BowlMenuExitChoice()
            {

            if(bGameInProgress)
                {
                BowlingAlleyActivator baa = playersLane();
                string sOthername = String.Empty;
                string sMyname = String.Empty;
                string sMessage = "Are you sure you want to end this game?";
                if(baa != null)
                    {
                    if(baa.CurrentPlayerSunavi() != null)
                        {
                        sMyname = baa.CurrentPlayerSunavi().name;
                        }

                    if(baa.goSecondPlayer == null)
                        {
                        sOthername = sMyname;
                        }
                    else
                        {
                        if(Hotspot.hotSunavi == baa.CurrentPlayerSunavi())
                            {
                            if(baa.OtherPlayerSunavi() != null)
                                {
                                sOthername = baa.OtherPlayerSunavi().name;
                                sMessage = "Are you sure you want to resign and forfeit this game with " + sOthername + "?";
                                }
                            }
                        else
                            {
                            sOthername = sMyname;
                            sMessage = "Are you sure you want to resign and forfeit this game with " + sOthername + "?";
                            }

                        }
                    }

                Surreal.ShowMessageBox(ExitBowlingGameChoice, "End this game?",
                    sMessage, sOthername, null, MessageBox.MessageBoxType.YesNo,
                    MessageBox.MessageBoxLevel.Important, MessageBox.MessageBoxIcon.Question, null, "#736c40", null);
                }
            }

        /// <summary>
        /// StepAway posts the single or multiplayer step-away text by whether a second player
        /// exists, then leaves play mode.
        /// </summary>
        public void BowlMenuChoices(GameObject go, int iAtlasIndex)
            {
            if(iAtlasIndex == (int)BowlMenuOptions.StepAway)                 // Goodbye menu option
                {
                BowlingAlleyActivator baa = playersLane();
                if(baa != null)
                    {
                    if(baa.goSecondPlayer == null)
                        {
                        AddGameChatMessage(BOWL_STEPAWAY_SINGLEPLAYER);
                        }
                    else
                        {
                        AddGameChatMessage(BOWL_STEPAWAY_MULTIPLAYER);
                        }
                    }
                SwitchPlayModeCameras(false);
                }
            else if(iAtlasIndex == (int)BowlMenuOptions.EndGame)            // Goodbye menu option
                {
                BowlMenuExitChoice();
                }
            else if(iAtlasIndex == (int)BowlMenuOptions.HighCamera)
                {
                // Camera swap: the new camera starts at the old camera's position and field of
                // view, so Update flies it from there to its own home spot. The width is reset so
                // it is measured again for this view.
                BallWidthToCamera = 0;
                GameModeLowCamera.gameObject.SetActive(false);
                fInitialFieldOfView = GameModeLowCamera.fieldOfView;
                GameModeHighCamera.fieldOfView = fInitialFieldOfView;
                GameModeHighCamera.transform.position = GameModeLowCamera.transform.position;
                GameModeHighCamera.gameObject.SetActive(true);
                BowlCameraOption = BowlMenuOptions.HighCamera;
                iCurrentUIBall = 1;
                // Outside the game view the avatar is put back at the bowling spot.
                if(!bShowGameUI)
                    {
                    BowlingAlleyActivator baa = playersLane();
                    if(baa != null)
                        {
                        BowlingBallController bbc = baa.trLaneBall.gameObject.GetComponent<BowlingBallController>();
                        bbc.ArrivedAtBowlingLocation(baa.CurrentPlayerSunavi());// put us in the right spot if we are changing when it's not bowlable
                        }
                    }
                }

            else if(iAtlasIndex == (int)BowlMenuOptions.LowCamera)
                {
                BallWidthToCamera = 0;
                GameModeHighCamera.gameObject.SetActive(false);
                fInitialFieldOfView = GameModeHighCamera.fieldOfView;

                GameModeLowCamera.fieldOfView = fInitialFieldOfView;
                GameModeLowCamera.transform.position = GameModeHighCamera.transform.position;
                GameModeLowCamera.gameObject.SetActive(true);
                BowlCameraOption = BowlMenuOptions.LowCamera;
                iCurrentUIBall = 0;
                if(!bShowGameUI)
                    {
                    BowlingAlleyActivator baa = playersLane();
                    if(baa != null)
                        {
                        BowlingBallController bbc = baa.trLaneBall.gameObject.GetComponent<BowlingBallController>();
                        bbc.ArrivedAtBowlingLocation(baa.CurrentPlayerSunavi());// put us in the right spot if we are changing when it's not bowlable
                        }

                    }
                }

            else if(iAtlasIndex == (int)BowlMenuOptions.ShowScore)
                {
                    ((this.playersLane().trLanePinSetter.gameObject.GetComponent<BowlingPinsSetter>().MyScoreDisplay.gameObject).
                        GetComponent<BowlingScoreDisplay>()).bShowScore = true;
                }
            }

#endregion public methods

        /// <summary>
        /// Needs LaneList from Start. Adds the lane unless it is already listed or a listed lane
        /// has the local avatar as first player, so duplicates are not added. A false bAdd removes
        /// it.
        /// </summary>
        public void InitializeUIAccessToLane(BowlingAlleyActivator ourLane, bool bAdd)
            {
            if(bAdd && ourLane != null)
                {
                BowlingAlleyActivator baa = LaneList.Find(delegate(BowlingAlleyActivator check)
                {
                    return (check == ourLane ||
                    check.goFirstPlayer == goPlayerInScene);
                } );
                if(baa == null)
                    {
                    LaneList.Add(ourLane);
                    }
                }
            else
                {
                if(ourLane != null)
                    {
                    LaneList.Remove(ourLane);
                    }
                }
            }

        public void SwitchPlayModeCameras(bool bShowPlayMode)
            {
            // Entering play mode. The game camera has been following the main camera while hidden,
            // so it starts there with the main camera's field of view. Either camera gets the high
            // camera's culling mask. Instructions post only the first time.
            if(bShowPlayMode)
                {
                if(CurrentCamera() != null)
                    {
                    mainCamera.gameObject.SetActive(false);

                    if(CurrentCamera() == GameModeHighCamera)
                        {
                        BowlCameraOption = BowlMenuOptions.HighCamera;
                        }
                    else
                        {
                        BowlCameraOption = BowlMenuOptions.LowCamera;
                        }

                    fInitialFieldOfView = mainCamera.fieldOfView;
                    CurrentCamera().fieldOfView = fInitialFieldOfView;
                    CurrentCamera().gameObject.SetActive(true);

                    CurrentCamera().cullingMask = iHighCameraCullingMask;

                    if(!bShowedInstructions)
                        {
                        AddGameChatMessage(BOWL_INSTRUCTIONS);
                        bShowedInstructions = true;
                        }
                    }

                Surreal.menu.OpenMenu(gameObject, null, bowlingMenu.texture, aiMenuBowl, BowlMenuChoices, string.Empty);

                }
            else
                {
                // Leaving play mode starts the StepAway flight that Update finishes. The ball goes
                // back into the avatar's hands, which needs sunavi.
                BowlCameraOption = BowlMenuOptions.StepAway;
                BallWidthToCamera = 0;


                // exiting gui, restarting playmode
                BowlingAlleyActivator baa = playersLane();
                if(baa != null)
                    {
                    BowlingBallController bbc = baa.trLaneBall.gameObject.GetComponent<BowlingBallController>();
                    bbc.ballState = BowlingBallController.BowlingBallState.InHands;
                    sunavi.PickupBowlingBall(bbc.gameObject);

                    }

                if(mainCamera != null && CurrentCamera() != null)
                    {
                    // The game camera takes the main camera's culling mask for the flight back.
                    // The blend starts from its current field of view.
                    CurrentCamera().cullingMask = mainCamera.cullingMask;
                    fInitialFieldOfView = CurrentCamera().fieldOfView;
                    }

                Surreal.menu.CloseMenu();
                Surreal.menu.HideMenu();
                }
            }


        }
