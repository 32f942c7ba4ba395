using UnityEngine;

/// <summary>
/// This class handles Touches (actually is a TouchHandler), but also other pointers (like mouse).
/// </summary>
public class CameraTouchHandler : TouchOrMouseHandler
{   
	private CueCameraController cameraController;
    public AnimationCurve curve;
    
    public CameraTouchHandler(CameraController cameraController, AnimationCurve curve)
    {
        this.cameraController = cameraController.GetCueCameraController();
        this.curve = curve;
    }
       
    public bool WantsToHandle(){    	
    	return cameraController.enabled; 
    }
    
    /// <summary>
    /// The camera will be rotated to the direction of the movement made.
    /// The sensivity is a bit non-linear: the more straight the swipe, the least rotation.
    /// The more diagonal the swipe, the more rotation.
    /// The rotation is in camera planes (no messy movements. not parallel to table top).
    /// </summary>
    /// <param name="pointerPosition">Pointer position.</param>
    /// <param name="positionChange">Position change.</param>
    /// <param name="timeDiff">Time diff.</param>
    public void OnMoved(Vector2 pointerPosition, Vector2 positionChange, float timeDiff, Vector2 secondPointerPosition)
	{
		// Speed is in screen widths or heights per second, and the curve maps it to a gain.
		Vector2 normalizedSpeed = new Vector2(positionChange.x/(timeDiff*Screen.width), positionChange.y/(timeDiff*Screen.height));
		normalizedSpeed.x = curve.Evaluate(normalizedSpeed.x);
		normalizedSpeed.y = curve.Evaluate(normalizedSpeed.y);
		
        // A Screen.dpi of zero means unknown; 160 is used, so the factor is 1.
        float dpi = Screen.dpi==0 ? 160 : Screen.dpi; 
		// At 800 px wide and 160 dpi the base speed is 0.3; at 1600 px and 320 dpi it is 1.2.
		float baseSpeed = 0.3f * (Screen.width/800f) * (dpi/160f);
		
		Vector2 screenRotation = positionChange * baseSpeed;
		// Vertical rotation is inverted and reduced to 70% of the horizontal rate.
		screenRotation.y = -0.7f * screenRotation.y;
		
		screenRotation = new Vector2(screenRotation.x * normalizedSpeed.x, screenRotation.y*normalizedSpeed.y);
		
        cameraController.Rotate(screenRotation);
    }
    
    public bool HasGestureEnded() { return false; }
    
    public void OnGestureEnding() {}
}
