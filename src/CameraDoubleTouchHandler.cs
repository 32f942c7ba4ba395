/*
 * Turns a two-pointer gesture into zoom and rotation of the free camera. WantsToHandle claims the
 * gesture only while the camera is enabled and a second pointer is held, recording both start
 * positions and resetting the last applied values. Each move applies the pinch first and then the
 * twist. Both are measured against the starting finger vector and applied as the change since the
 * previous move.
 */
using UnityEngine;

/// <summary>
/// This class handles Touches (actually is a TouchHandler), but also other pointers (like mouse).
/// </summary>
public class CameraDoubleTouchHandler : TouchOrMouseHandler
{   
	private FreeCameraController cameraController;
	
	private Vector2[] initialPointerPosition; 
	private Vector3 initialDirection;

    private float lastAppliedRotation;
    
    private float lastScaleRatio;
    private float initialDistanceBetweenFingers;

    public CameraDoubleTouchHandler(CameraController cameraController)
    {
		this.cameraController = cameraController.GetFreeCameraController();
		initialPointerPosition = new Vector2[2];
    }
    
    public bool WantsToHandle(Vector2 pointerPosition1, Vector2 pointerPosition2, bool is2ndPointerHeld){
		if(cameraController.enabled && is2ndPointerHeld){
			initialPointerPosition[0] = pointerPosition1;
			lastAppliedRotation=0;
			// NaN means no ratio has been seen yet, so the first move after a claim only records a
			// ratio and does not zoom.
			lastScaleRatio = float.NaN;
			SetInitial2ndPointerPos(pointerPosition2);
			return true;
		}
		return false;
    }
	
	public void OnMoved(Vector2 pointerPosition, Vector2 positionChange2d, float timeDiff, Vector2 secondPointerPosition)
	{
		ApplyZoom(pointerPosition, secondPointerPosition);
		ApplyRotation(pointerPosition, secondPointerPosition);
	}
	
	private void ApplyRotation(Vector2 pointerPosition1, Vector2 pointerPosition2)
	{
		Vector2 twoD = pointerPosition2-pointerPosition1; 
		Vector3 currentDirection = new Vector3(twoD.x, twoD.y);
		Quaternion currentRotation = Quaternion.FromToRotation(initialDirection, currentDirection);
		float rotZ = TouchUiUtils.GetEulerZ(currentRotation);
		
		// Zero means no angle has been applied yet, so the first move only records the angle; any
		// frame whose angle is exactly zero also skips the following change.
		if(lastAppliedRotation!=0){
			float rotZChange = rotZ-lastAppliedRotation;
            cameraController.Rotate(new Vector2(rotZChange, 0));
		}

		lastAppliedRotation = rotZ;
	}
	
	private void ApplyZoom(Vector2 pointer1Position, Vector2 pointer2Position)
	{
		float distanceBetweenFingers = Vector2.Distance(pointer1Position, pointer2Position);
        // Relative to the start: fingers that began 100 pixels apart and are now 150 apart give
        // 1.5.
        float scaleRatio = distanceBetweenFingers/initialDistanceBetweenFingers;
		
        if(!float.IsNaN(lastScaleRatio)){
			float scaleRatioChange = scaleRatio - lastScaleRatio;
			// Spreading the fingers gives a negative zoom; a ratio that rises from 1.0 to 1.5
			// gives -0.25.
			float zoomChange = -0.5f*scaleRatioChange;
			
			cameraController.Zoom(zoomChange);
		}
        
        lastScaleRatio = scaleRatio;
	}

	public void SetInitial2ndPointerPos (Vector2 position)
	{
		initialPointerPosition[1] = position;
		Vector2 twoD = initialPointerPosition[1]-initialPointerPosition[0];
		initialDirection = new Vector3(twoD.x, twoD.y);
        initialDistanceBetweenFingers = Vector2.Distance(initialPointerPosition[0], initialPointerPosition[1]);
	}
    
    public bool HasGestureEnded() {
    	// Ends once fewer than two touches remain, or when both of exactly two touches have ended.
    	if(Input.touchCount<2){
    		return true;
    	}
    	if(Input.touchCount == 2){
    		if(Input.GetTouch(0).phase == TouchPhase.Ended){
	    		if(Input.GetTouch(1).phase == TouchPhase.Ended){
	    			return true;
	    		}
    		}
    	}
    	return false;
    }
     
    public void OnGestureEnding() {}
}
