/*
 * Turns right-mouse drags into free-camera rotation. The constructor places a horizontal plane at
 * the ball shadow's height. OnMoved scales each pixel delta by screen width, pixel density and a
 * curve of drag speed, then rotates the camera.
 */
using UnityEngine;

public class FreeCameraSecondaryMouseHeldHandler : TouchOrMouseHandler
{
    private FreeCameraController cameraController;
    public Plane tablePlane;
    private TouchUiUtils.TwoAxes screenAxes;
    private Vector3 tableYLevelPosition;
    private AnimationCurve curve;

    public FreeCameraSecondaryMouseHeldHandler(CameraController cameraController, AnimationCurve curve, Transform trShadowBall)
    {
        this.curve = curve;
        this.cameraController = cameraController.GetFreeCameraController();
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
        // If no shadow object is found, tableYLevelPosition keeps its zero default and the plane
        // lies at y = 0.
        tablePlane = new Plane(Vector3.up, tableYLevelPosition);
    }

    public bool WantsToHandle(bool is2ndMouseInputActiveis2ndPointerHeld)
    {
        if (this.cameraController.enabled && is2ndMouseInputActiveis2ndPointerHeld)
        {
            return true;
        }
        return false;
    }

    public void OnMoved(Vector2 pointerPosition, Vector2 positionChange, float timeDiff, Vector2 secondPointerPosition)
    {
        // Speed is measured in screen fractions per second: 16 px over 0.02 s on a 1600 px wide
        // screen is 16 / (0.02 * 1600) = 0.5.
        var speed = new Vector2(
                positionChange.x / (timeDiff * Screen.width),
                positionChange.y / (timeDiff * Screen.height));
        speed.x = curve.Evaluate(speed.x);
        speed.y = curve.Evaluate(speed.y);

        var dpi = Screen.dpi == 0 ? 160 : Screen.dpi;

        // A 1600 px wide, 320 dpi screen gives 0.3 * 2 * 2 = 1.2, and a reported dpi of 0 is read
        // as 160.
        var maximumChange = 0.3f * (Screen.width / 800f) * (dpi / 160f);

        var change = positionChange * maximumChange;
        // Vertical motion is inverted and damped to 70 %.
        change.y *= -0.7f;
        change = new Vector2(change.x * speed.x, change.y * speed.y);

        this.cameraController.Rotate(change);
    }

    public bool HasGestureEnded()
    {
        return false;
    }

    public void OnGestureEnding()
    {
    }
}
