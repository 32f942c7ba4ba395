/*
 * Rotates the cue in birdsEye mode as one pointer is dragged around the white ball. Each move is
 * raycast onto a horizontal plane at the ball shadow's height. The angle swept around the ball
 * since the previous move is doubled and rotates the cue camera. SetCueController must run before
 * the first move.
 */
using UnityEngine;

public class TopCameraCueRotationTouchHandler : TouchOrMouseHandler
{
    private CameraController cameraController;
    public Plane tablePlane;
    private TouchUiUtils.TwoAxes screenAxes;
    private Vector3 tableYLevelPosition;

    /// <summary>
    /// This is null at gesture start, so the first move only records a position.
    /// </summary>
    private Vector3? lastTouchPosOnTablePlane;

    public TopCameraCueRotationTouchHandler(CameraController cameraController, Transform trShadowBall)
    {
        this.cameraController = cameraController;
        GameObject shadowBall;
        if (trShadowBall == null)
        {
            shadowBall = GameObject.Find("BallShadow");
        }
        else
        {
            shadowBall = trShadowBall.gameObject;
        }
        if (shadowBall != null)
        {
            tableYLevelPosition = shadowBall.transform.position;
        }
        // Without a shadow object the plane sits at y = 0.
        tablePlane = new Plane(Vector3.up, tableYLevelPosition);
    }

    public bool WantsToHandle(bool is2ndPointerHeld)
    {
        if (this.cameraController.IsInMode(CameraController.CameraMode.birdsEye) && !is2ndPointerHeld)
        {
            this.lastTouchPosOnTablePlane = null;
            return true;
        }

        return false;
    }

    public void OnMoved(Vector2 pointerPosition, Vector2 positionChange2d, float timeDiff, Vector2 secondPointerPosition)
    {
        float enter;
        Ray ray = Camera.main.ScreenPointToRay(pointerPosition);
        if (this.tablePlane.Raycast(ray, out enter))
        {
            Vector3 touchPosOnTablePlane = ray.GetPoint(enter);
            // Both points are flattened to y = 0 so the rotation between them is around the
            // vertical axis only.
            touchPosOnTablePlane.y = 0;
            if (this.lastTouchPosOnTablePlane != null)
            {
                Vector3 lastTouchPos = this.lastTouchPosOnTablePlane.Value;
                Vector3 centerOfWhiteball = this.cueController.GetWhiteballTransform().position;
                centerOfWhiteball.y = 0;
                Vector3 lastPosRelativeToBall = lastTouchPos - centerOfWhiteball;
                Vector3 thisPosRelativeToBall = touchPosOnTablePlane - centerOfWhiteball;
                Quaternion rotationToMakeLastTouchPointToThisOne =
                        Quaternion.FromToRotation(lastPosRelativeToBall, thisPosRelativeToBall);
                // GetEulerY maps the swept angle into -180..180. Doubling it makes a 10 degree
                // sweep around the ball turn the cue by 20 degrees.
                float change = 2f * TouchUiUtils.GetEulerY(rotationToMakeLastTouchPointToThisOne);
                this.cameraController.GetCueCameraController().Rotate(new Vector2(change, 0f));
            }

            // Updated only when the ray meets the plane; a miss keeps the older position as the
            // reference.
            this.lastTouchPosOnTablePlane = touchPosOnTablePlane;
        }
    }

    public bool HasGestureEnded()
    {
        return false;
    }

    private CueController cueController;

    public void SetCueController(CueController cueController)
    {
        this.cueController = cueController;
    }

    public void OnGestureEnding()
    {
    }
}
