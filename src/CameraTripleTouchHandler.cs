using UnityEngine;

/// <summary>
/// This class handles Touches (actually is a TouchHandler), but also other pointers (like mouse).
/// </summary>
public class CameraTripleTouchHandler : TouchOrMouseHandler
{   
    private FreeCameraController cameraController;
    public AnimationCurve curve;

    // in the table's plane
    public Plane tablePlane;  
    
	/// <summary>
	/// Initial pos of the tap which is on the plane.
	/// </summary>
	private Vector3 startPosOnTablePlane;	
	/// <summary>
	/// Initial pos of camera
	/// </summary>
	private Vector3 startPosOfCam;	
		
	private Vector2[] inititialPointerPositions; 
	private float initialDistanceScale;
	
	private float lastRotation;
	private float lastAngle;
	
	private Vector3 lastPos;
	    
    public CameraTripleTouchHandler(CameraController cameraController, AnimationCurve curve)
    {
    	this.cameraController = cameraController.GetFreeCameraController();
        this.curve = curve;
   }
       
    /// <summary>
    /// Answers whether he wants to handle the gesture
    /// </summary>
    /// <returns><c>true</c>, if the gesture should be handled, <c>false</c> otherwise.</returns>
    /// <param name="is3rdPointerHeld">If set to <c>true</c> a third pointer is held.</param>
    public bool WantsToHandle(bool is3rdPointerHeld){    	
    	return cameraController.enabled && is3rdPointerHeld; 
    }
    
	public void OnMoved(Vector2 pointerPosition, Vector2 positionChange2d, float timeDiff, Vector2 secondPointerPosition)
	{
		HandleRotation(positionChange2d, timeDiff);
	}
   
    private void HandleRotation(Vector2 positionChange2d, float timeDiff){
    	// A zero timeDiff divides to infinity or NaN before the curve is evaluated.
    	Vector2 normalizedSpeed = new Vector2(positionChange2d.x/(timeDiff*Screen.width), positionChange2d.y/(timeDiff*Screen.height));
    	normalizedSpeed.x = curve.Evaluate(normalizedSpeed.x);
    	normalizedSpeed.y = curve.Evaluate(normalizedSpeed.y);
   		
        // An unknown dpi counts as 160 so the speed does not drop to zero.
        float dpi = Screen.dpi==0 ? 160 : Screen.dpi; 
    	float baseSpeed = 0.3f * (Screen.width/800f) * (dpi/160f);
		
		Vector2 screenRotation = positionChange2d * baseSpeed;
		screenRotation.y = -0.7f * screenRotation.y;
		
		screenRotation = new Vector2(screenRotation.x * normalizedSpeed.x, screenRotation.y*normalizedSpeed.y);
		
        cameraController.Rotate(screenRotation);
    }
    
    public bool HasGestureEnded() {    	
		// The gesture ends as soon as two or fewer touches remain.
		return Input.touchCount<=2;
    }
     
    public void OnGestureEnding() {}
}
