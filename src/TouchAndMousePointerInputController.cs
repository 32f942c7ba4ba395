/*
 * Routes touch and mouse input to one handler per gesture. OnUpdate runs each frame: it lets the
 * mouse wheel act, then classifies the frame as a gesture start, end or move. On a start it picks
 * a handler by asking each candidate in a fixed priority order; later movement is forwarded as
 * position deltas with elapsed time, and the handler is told when the gesture ends.
 * SetGameControlsGui and SetCueController must be called before the first gesture, because handler
 * selection and the handlers they feed read those objects.
 */
using UnityEngine;

public class TouchAndMousePointerInputController
{
    /// <summary>
    /// The handler owning the current gesture. It is null between gestures, so moves arriving then
    /// are dropped.
    /// </summary>
    private TouchOrMouseHandler touchHandler;
    public bool bGestureEnded;
    private CueTouchHandler cueTouchHandler;
    private MouseWheelInputController mouseWheelInputController;
    private CameraTouchHandler cameraTouchHandler;
    private CameraPanTouchHandler cameraPanTouchHandler;
    private FreeCameraSecondaryMouseHeldHandler freeCameraSecondaryMouseHeldHandler;
    private CameraDoubleTouchHandler cameraDoubleTouchHandler;
    private CameraTripleTouchHandler cameraTripleTouchHandler;
    private NullTouchOrMouseHandler nullTouchOrMouseHandler;
    private BallInHandTouchHandler ballInHandTouchHandler;
    private TopCameraCueRotationTouchHandler topCameraCueRotationTouchHandler;
    private HitPointPickerTouchHandler hitPointPickerTouchHandler;
    private ShootOrWhiteballButton shootOrWhiteBallHandler;
    private HudTouchHandler hudTouchHandler;

    private Vector2 lastPointerPosition;
    private float lastTouchTime;
    /// <summary>
    /// False right after a start, so the first move only refreshes lastPointerPosition and
    /// lastTouchTime without reaching the handler.
    /// </summary>
    private bool firstEventIgnored;
    private GameControlsGui gameControlsGui;
    private CameraController cameraController;
    private BallInHandController ballInHandController;
    private AnimationCurve mouseInputCurve;
    private ChatManager chatManager;

    public TouchAndMousePointerInputController(CameraController cameraController, BallInHandController ballInHandController, 
        AnimationCurve curve, ChatManager chatManager, BillardCornerMenu cornerMenu, Transform trShadowBall)
    {
        this.cueTouchHandler = new CueTouchHandler();
        this.cameraTouchHandler = new CameraTouchHandler(cameraController, curve);
        this.cameraPanTouchHandler = new CameraPanTouchHandler(cameraController, trShadowBall);
        this.freeCameraSecondaryMouseHeldHandler = new FreeCameraSecondaryMouseHeldHandler(cameraController, curve, trShadowBall);
        this.cameraDoubleTouchHandler = new CameraDoubleTouchHandler(cameraController);
        this.cameraTripleTouchHandler = new CameraTripleTouchHandler(cameraController, curve);
        this.ballInHandTouchHandler = new BallInHandTouchHandler(ballInHandController);
        this.hitPointPickerTouchHandler = new HitPointPickerTouchHandler();
        this.nullTouchOrMouseHandler = new NullTouchOrMouseHandler();
        this.topCameraCueRotationTouchHandler = new TopCameraCueRotationTouchHandler(cameraController, trShadowBall);
        this.hudTouchHandler = new HudTouchHandler(chatManager, cornerMenu);

        this.mouseWheelInputController = new MouseWheelInputController(cameraController);
    }

    /// <summary>
    /// Hands the cue controller to every handler that needs it, including the hit point picker's
    /// controller.
    /// </summary>
    public void SetCueController(CueController cueController)
    {
        this.cueTouchHandler.SetCueController(cueController);
        this.topCameraCueRotationTouchHandler.SetCueController(cueController);
        this.hitPointPickerTouchHandler.SetController(cueController.GetHitPointPickerController());
        this.mouseWheelInputController.SetCueController(cueController);
    }

    public void OnUpdate()
    {
        // Touch input counts only when the first touch is finger 0. Both mouse flags are false
        // whenever that holds.
        bool isPointer0Active = Input.touchCount > 0 && Input.GetTouch(0).fingerId == 0;
        bool isLastPressedActiveEvenIfActiveTouchAPinchEnd = !isPointer0Active &&
                (Input.GetMouseButton(0) || Input.GetMouseButtonDown(0) || Input.GetMouseButtonUp(0));
        bool is2ndMouseInputActive = !isPointer0Active &&
                (Input.GetMouseButton(1) || Input.GetMouseButtonDown(1) || Input.GetMouseButtonUp(1));

        // The wheel is handled before the early return, so scrolling works with no button or touch
        // down.
        if (this.mouseWheelInputController != null)
        {
            this.mouseWheelInputController.OnUpdate();
        }

        if (!isPointer0Active && !isLastPressedActiveEvenIfActiveTouchAPinchEnd && !is2ndMouseInputActive)
        {
            return;
        }

        // True for a two-finger touch where either finger has id 1, or whenever the right mouse
        // button is held.
        var is2ndPointerHeld = Input.touchCount == 2 && (Input.GetTouch(0).fingerId == 1 || Input.GetTouch(1).fingerId == 1)
                || Input.GetMouseButton(1);

        // Mouse input uses an empty Touch. Its phase enum defaults to Began, which is why the
        // start test also requires an active touch.
        Touch touch = isPointer0Active ? Input.GetTouch(0) : new Touch();
        bool isPointer1Active = is2ndMouseInputActive || (Input.touchCount == 2 && Input.GetTouch(1).fingerId == 1);
        Vector2 secondPointerPosition = Vector2.zero;
        if (isPointer1Active)
        {
            secondPointerPosition = is2ndMouseInputActive
                ? new Vector2(Input.mousePosition.x, Input.mousePosition.y)
                : Input.GetTouch(1).position;
        }

        // Start is tested first, so a second finger landing mid-gesture re-runs handler selection.
        // It replaces the current handler without calling that handler's OnGestureEnding.
        if (isGestureBeingStarted(isPointer0Active, is2ndMouseInputActive, touch, isPointer1Active))
        {
            this.bGestureEnded = false;
            OnTouchStart(isPointer0Active, is2ndMouseInputActive, is2ndPointerHeld, touch, secondPointerPosition);
        }
        else if (hasGestureEnded(this.touchHandler, touch))
        {
            if (this.touchHandler != null)
            {
                // bGestureEnded stays true until the next start.
                this.bGestureEnded = true;
                this.touchHandler.OnGestureEnding();
                this.touchHandler = null;
            }
        }
        else if (isDuringGesture(touch))
        {
            OnTouchMoved(isPointer0Active, touch, secondPointerPosition);
        }
    }

    /// <summary>
    /// A gesture ends on a lifted or cancelled first touch, a left button release, or when the
    /// current handler reports itself done.
    /// </summary>
    private static bool hasGestureEnded(TouchOrMouseHandler touchHandler, Touch touch)
    {
        return touch.phase == TouchPhase.Canceled
               || touch.phase == TouchPhase.Ended
               || Input.GetMouseButtonUp(0)
               || (touchHandler != null && touchHandler.HasGestureEnded());
    }

    private static bool isDuringGesture(Touch touch)
    {
        return touch.phase == TouchPhase.Moved
               || touch.phase == TouchPhase.Stationary
               || Input.GetMouseButton(0)
               || Input.GetMouseButton(1);
    }

    /// <summary>
    /// The GetTouch(1) read is reached only when two touches exist, because a second pointer
    /// without right-mouse input requires touchCount == 2.
    /// </summary>
    private static bool isGestureBeingStarted(bool isTouchActive, bool is2ndMouseInputActive, Touch touch, 
        bool secondPointerIsDown)
    {
        return isTouchActive && touch.phase == TouchPhase.Began
               || Input.GetMouseButtonDown(0) || Input.GetMouseButtonDown(1)
               || (secondPointerIsDown && !is2ndMouseInputActive && Input.GetTouch(1).phase == TouchPhase.Began);
    }

    private void OnTouchMoved(bool isTouchActive, Touch touch, Vector2 secondPointerPosition)
    {
        if (this.touchHandler == null)
        {
            return;
        }

        Vector2 pointerPosition = GetCurrentPointerPosition(isTouchActive, touch, Input.mousePosition);

        if (!this.firstEventIgnored)
        {
            this.firstEventIgnored = true;
        }
        else
        {
            // Delta and elapsed time are measured from the previous frame's pointer. A pointer at
            // (110, 50) after (100, 50) one 0.016 s frame earlier gives (10, 0) and 0.016.
            Vector2 positionChange = pointerPosition - this.lastPointerPosition;
            float timeDiff = Time.time - this.lastTouchTime;

            this.touchHandler.OnMoved(pointerPosition, positionChange, timeDiff, secondPointerPosition);
        }

        this.lastPointerPosition = pointerPosition;
        this.lastTouchTime = Time.time;
    }

    private void OnTouchStart(bool isTouchActive, bool is2ndMouseInputActive, bool is2ndPointerHeld, Touch touch, Vector2 secondPointerPosition)
    {
        Vector2 pointerPosition = GetCurrentPointerPosition(isTouchActive, touch, Input.mousePosition);

        if (is2ndMouseInputActive)
        {
            pointerPosition = secondPointerPosition;
        }

        this.touchHandler = PickATouchHandler(pointerPosition, is2ndPointerHeld, secondPointerPosition, 
                touch, is2ndMouseInputActive);

        this.lastPointerPosition = pointerPosition;
        this.lastTouchTime = Time.time;
        this.firstEventIgnored = false;
    }

    private Vector2 GetCurrentPointerPosition(bool isTouchActive, Touch touch, Vector3 mousePosition)
    {
        return isTouchActive ? touch.position : new Vector2(mousePosition.x, mousePosition.y);
    }

    /// <summary>
    /// The first handler whose WantsToHandle returns true wins, so the order sets priority: HUD and
    /// game controls come before the table, and generic camera rotation is last before the
    /// do-nothing handler. Several WantsToHandle calls change state (the chat input flag, the hit
    /// point outline, the cue rotation reference), so reordering also changes which of those
    /// updates run.
    /// </summary>
    private TouchOrMouseHandler PickATouchHandler(Vector2 pointerPosition1, bool is2ndPointerHeld,
            Vector2 pointerPosition2, Touch touch, bool is2ndMouseInputActive)
    {
        // More than two touches selects the three-finger camera handler, unless an earlier handler
        // claims the press.
        bool threeGesture = Input.touchCount > 2;

        if (this.hudTouchHandler.WantsToHandle(pointerPosition1))
        {
            return this.hudTouchHandler;
        }

        if (this.gameControlsGui.WantsToHandle(pointerPosition1))
        {
            return this.gameControlsGui;
        }

        if (this.hitPointPickerTouchHandler.WantsToHandle(pointerPosition1))
        {
            return this.hitPointPickerTouchHandler;
        }

        if (this.cueTouchHandler.WantsToHandle(pointerPosition1))
        {
            return this.cueTouchHandler;
        }

        if (this.ballInHandTouchHandler.WantsToHandle(pointerPosition1))
        {
            return this.ballInHandTouchHandler;
        }

        if (this.topCameraCueRotationTouchHandler.WantsToHandle(is2ndPointerHeld))
        {
            return this.topCameraCueRotationTouchHandler;
        }

        if (this.cameraTripleTouchHandler.WantsToHandle(threeGesture))
        {
            return this.cameraTripleTouchHandler;
        }

        // Right-button drags reach this handler only if nothing above claims them. In birdsEye
        // mode the top camera handler does not claim while the right button is held.
        if (this.freeCameraSecondaryMouseHeldHandler.WantsToHandle(is2ndMouseInputActive))
        {
            return this.freeCameraSecondaryMouseHeldHandler;
        }

        if (this.cameraDoubleTouchHandler.WantsToHandle(pointerPosition1, pointerPosition2,
                is2ndPointerHeld))
        {
            return this.cameraDoubleTouchHandler;
        }

        if (this.cameraPanTouchHandler.WantsToHandle(pointerPosition1, is2ndPointerHeld))
        {
            return this.cameraPanTouchHandler;
        }

        if (this.cameraTouchHandler.WantsToHandle())
        {
            return this.cameraTouchHandler;
        }

        return this.nullTouchOrMouseHandler;
    }

    internal void OnDrawGizmos()
    {
    }

    internal void SetGameControlsGui(GameControlsGui gameControlsGui)
    {
        this.gameControlsGui = gameControlsGui;
    }
}
