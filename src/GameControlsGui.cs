/*
 * Draws and drives the in-game billiard controls: a ball display for each player, a combined shoot
 * or place-white-ball button and, outside a game, a timeout countdown. The constructor cuts every
 * display's images from one texture atlas through a shared SliceBuilder and wires the button's
 * click handlers to the boss and the ball-in-hand controller. Each frame, OnUpdate pushes the
 * current shot and turn conditions into the button, and OnGUI draws from the game state and
 * timeout state it reads. Pointer input goes to the button first, and moves outside it go to the
 * cue's touch handler. SetCueController must run before OnUpdate or an in-game OnGUI, because both
 * read cueController.
 */
using UnityEngine;

public class GameControlsGui : TouchOrMouseHandler {

    public static bool isLogVisible = false;

    private const string IMAGES_PATH = "Billiard/Textures/GUI/";
    private const string ICON_IMAGE_PREFIX = "billiard_icon_texture";

    GUISkin skin;

    Texture2D backgroundTexture;

    CueController cueController;

    BilliardBoss billiardBoss;

    Texture2D GRAY_TEXTURE;
    Texture2D BILLIARD_GUI_ATLAS;

    Slice[] iconSlices;

    SliceBuilder sliceBuilder;

    BallDisplay ballDisplaySelf;
    BallDisplay ballDisplayOpponent;
    ShootOrWhiteballButton shootOrWhiteballButton;

    TimeoutGui timeoutGui;
    TimeoutController timeoutController;

    /// <summary>
    /// The cueController field is still unset when the button is built here, so the button gets no
    /// cue controller until SetCueController assigns cueControllerForMoving.
    /// </summary>
    public GameControlsGui(ChatManager chatManager, BilliardBoss billiardBoss, BallInHandController ballInHandController,
                    TimeoutController timeoutController) {

        this.timeoutController = timeoutController;

        // LOG GUI STYLE
        this.skin = (GUISkin)Resources.Load("LogGuiSkin");
        this.backgroundTexture = (Texture2D)Resources.Load("darkGrey");
        this.billiardBoss = billiardBoss;

        // GUI STYLE
        this.skin = (GUISkin)Resources.Load("PoolGuiSkin");

        this.GRAY_TEXTURE = (Texture2D)Resources.Load("darkGrey");

        // Every slice below is cut from this one atlas texture, so both ball displays and the
        // button draw from the same image.
        this.sliceBuilder = new SliceBuilder((Texture2D)AssetBundleLoader.Load("bundle0/ui/Billiard/Textures/billiard_gui"));

        this.iconSlices = LoadIconSlices();

        this.backgroundTexture = GRAY_TEXTURE;
        // Self and opponent each get their own ball and name slices, while the outline and top-bar
        // slices are shared by both displays.
        Slice ballSelfSlice = sliceBuilder.MakeSlice(0, 0, 326, 64);
        Slice ballOpponentSlice = sliceBuilder.MakeSlice(0, 64, 326, 64);
        Slice picOutlineSlice = sliceBuilder.MakeSlice(0, 128, 326, 64);
        Slice userNameSelfSlice = sliceBuilder.MakeSlice(258, 198, 216, 60);
        Slice userNameOpponentSlice = sliceBuilder.MakeSlice(258, 260, 216, 60);
        Slice pitchTopBarSlice = sliceBuilder.MakeSlice(258, 322, 216, 60);

        ballDisplaySelf = new BallDisplay(BilliardGameState.PlayerPerspective.self, ballSelfSlice, picOutlineSlice,
                                            userNameSelfSlice, pitchTopBarSlice, iconSlices);
        ballDisplayOpponent = new BallDisplay(BilliardGameState.PlayerPerspective.opponent, ballOpponentSlice, picOutlineSlice,
                                            userNameOpponentSlice, pitchTopBarSlice, iconSlices);
        shootOrWhiteballButton = new ShootOrWhiteballButton(sliceBuilder, chatManager, cueController, billiardBoss);
        // The three handlers are passed in this order: shoot, place the white ball, leave the
        // hitpoint picker.
        shootOrWhiteballButton.SetClickDelegates(this.billiardBoss.Shoot, ballInHandController.PlaceTheWhiteBall,
                billiardBoss.LeaveHitpointPicker);
        timeoutGui = new TimeoutGui();
    }

    public void SetCueController(CueController cueController) {
        this.cueController = cueController;
        shootOrWhiteballButton.cueControllerForMoving = cueController;
    }

    public void OnGUI(bool isInsideTheGame) {
        // GUI.skin is global state, so it is set again at the start of each OnGUI pass, before any
        // control is drawn.
        GUI.skin = skin;

        BilliardGameState state = billiardBoss.GetGameState();
        float secondsLeftInCountdown;
        // GetState returns the timeout state and fills secondsLeftInCountdown through the out
        // parameter, and both go to whichever drawing branch runs.
        TimeoutController.TimeoutState timeoutState = this.timeoutController.GetState(out secondsLeftInCountdown);

        if (isInsideTheGame) {
            DrawBilliardGameControls(state, timeoutState, secondsLeftInCountdown);
        } else {
            // Outside a game, the countdown is drawn only if some player has the name
            // Hotspot.SurrealPlayerName, and the loop stops at the first match so it is drawn at
            // most once.
            foreach (BilliardGameState.Player player in state.players) {
                if (player.name == Hotspot.SurrealPlayerName) {
                    timeoutGui.DrawTimeoutGui(timeoutState, secondsLeftInCountdown);
                    break;
                }
            }
        }
    }

    void DrawBilliardGameControls(BilliardGameState state, TimeoutController.TimeoutState timeoutState,
                    float secondsLeftInCountdown) {
        // The local player is found by nickname, and the opponent is derived from that player.
        string nickname = billiardBoss.GetNickname();
        BilliardGameState.Player player = state.GetPlayer(nickname);
        BilliardGameState.Player opponent = state.GetOpponent(player);

        ballDisplaySelf.Draw(player, state, timeoutState, secondsLeftInCountdown);
        // The opponent's display always gets an inactive timeout and -1 seconds, so the countdown
        // appears only on the local player's display.
        ballDisplayOpponent.Draw(opponent, state, TimeoutController.TimeoutState.TIMEOUT_INACTIVE, -1);
        float percentageOfMaximumForce = Mathf.Clamp(cueController.percentageOfMaximumForce, 0.1f, 1f);

        shootOrWhiteballButton.Draw(cueController.percentageOfMaximumForce);
    }

    void RenderEndSinglePlayerGameButton() {
        GUILayout.BeginArea(GuiTools.GetRelativeRect(0.62f, 0.2f, 0.22f, 0.14f));
        Texture2D textureBeforeStyleChange = GUI.skin.label.normal.background;
        
        GUI.skin.box.normal.background = backgroundTexture;
        GUIStyle style = new GUIStyle(GUI.skin.label) {
            padding = new RectOffset(4, 4, 4, 4)
        };
        GUI.skin.label.normal.background = textureBeforeStyleChange;
        GUILayout.EndArea();
    }

    void RenderHitpointPickerButton() {
        GUILayout.BeginArea(GuiTools.GetRelativeRect(0.0f, 0.54f, 0.12f, 0.40f));
        Texture2D textureBeforeStyleChange = GUI.skin.label.normal.background;
        GUI.skin.label.normal.background = backgroundTexture;
        GUIStyle style = new GUIStyle(GUI.skin.label) {
            padding = new RectOffset(4, 4, 4, 4)
        };
        GUI.skin.label.normal.background = textureBeforeStyleChange;
        GUILayout.EndArea();
    }
    
    /// <summary>
    /// Builds the icon table handed to both ball displays: index 0 holds null and indices 1 to 15
    /// hold slices that all use the same 44 by 44 size, with a first row of three placed by
    /// multiples of 44 and then three rows of four.
    /// </summary>
    Slice[] LoadIconSlices() {
        Slice[] slices = {
            null,
            sliceBuilder.MakeSlice(378 + (0 * 44), (0 * 44), 44, 44),
            sliceBuilder.MakeSlice(378 + (1 * 44), (0 * 44), 44, 44),
            sliceBuilder.MakeSlice(378 + (2 * 44), (0 * 44), 44, 44),
            sliceBuilder.MakeSlice(334, 46, 44, 44),
            sliceBuilder.MakeSlice(378, 46, 44, 44),
            sliceBuilder.MakeSlice(424, 46, 44, 44),
            sliceBuilder.MakeSlice(466, 46, 44, 44),
            sliceBuilder.MakeSlice(334, 90, 44, 44),
            sliceBuilder.MakeSlice(378, 90, 44, 44),
            sliceBuilder.MakeSlice(422, 90, 44, 44),
            sliceBuilder.MakeSlice(466, 90, 44, 44),
            sliceBuilder.MakeSlice(334, 134, 44, 44),
            sliceBuilder.MakeSlice(378, 134, 44, 44),
            sliceBuilder.MakeSlice(422, 134, 44, 44),
            sliceBuilder.MakeSlice(466, 134, 44, 44)
        };
        return slices;
    }

    /// <summary>
    /// Sends the button four flags each frame. They say whether a shot is possible (the player
    /// holds the cue, the hitpoint picker is off, the force is non-zero and the cue controller
    /// allows it), whether the local player has ball in hand on their turn, whether the white ball
    /// can be placed, and whether the hitpoint picker is active.
    /// </summary>
    public void OnUpdate() {
        shootOrWhiteballButton.OnUpdate(
            cueController.isPlayerControllingCue &&
            !cueController.GetHitPointPickerController().enabled &&
            !cueController.IsShotForceZero() &&
            cueController.CanShoot(),
            billiardBoss.IsBallInHand() && billiardBoss.IsLocalPlayersTurn(),
            billiardBoss.CanPlaceWhiteball(),
            billiardBoss.IsHitpointPickerActive());
    }

    /// <summary>
    /// True when the pointer is over the button or over its power bar area; the power bar is tested
    /// only when the button area misses.
    /// </summary>
    internal bool WantsToHandle(Vector2 pointerPosition) {
        bool isTouchDownInsideArea = shootOrWhiteballButton.IsTouchDownInsideArea(pointerPosition);
        if (!isTouchDownInsideArea) {
            isTouchDownInsideArea = shootOrWhiteballButton.IsTouchDownInsidePowerBarArea(pointerPosition);
        }
        return isTouchDownInsideArea;
    }

    /// <summary>
    /// Moves over the button go to the button. Any other move goes to the cue's touch handler with
    /// positionChange negated, and is dropped when no cue controller or touch handler is set.
    /// </summary>
    public void OnMoved(Vector2 pointerPosition, Vector2 positionChange, float timeDiff, Vector2 secondPointerPosition) {
        if (shootOrWhiteballButton.IsTouchDownInsideArea(pointerPosition)) {
            shootOrWhiteballButton.OnMoved(pointerPosition);
        } else if (cueController != null && cueController.cueTouchHandler != null) {
            cueController.cueTouchHandler.OnMoved(pointerPosition, -positionChange, timeDiff, secondPointerPosition);
        }
    }

    /// <summary>
    /// Always returns false; the end of a gesture reaches the button only through OnGestureEnding.
    /// </summary>
    public bool HasGestureEnded() {
        return false;
    }

    public void OnGestureEnding() {
        // The button is told at gesture end whether ball in hand is active.
        shootOrWhiteballButton.OnGestureEnding(billiardBoss.IsBallInHand());
    }
}
