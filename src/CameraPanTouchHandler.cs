using UnityEngine;
using System;

/// <summary>
/// This class handles Touches (actually is a TouchHandler), but also other pointers (like mouse).
/// </summary>
public class CameraPanTouchHandler : TouchOrMouseHandler
{   
    private FreeCameraController cameraController;

    public Plane tablePlane;
	private TouchUiUtils.TwoAxes screenAxes;
	
	private Vector3 tableYLevelPosition;

	/// <summary>
	/// The LAST of those positions which are not yet handled.
	/// Touch positions are not handled one to one (because at the first frame, you don't have relative movement.
	/// You have it just for the second). 
	/// So if the delta is in the last position, but the next not has yet arrived, we save the position.
	/// </summary>
	private Nullable<Vector3> lastTouchPosOnTablePlane = null;   
	    
    public CameraPanTouchHandler(CameraController cameraController, Transform trShadowBall)
    {
    	this.cameraController = cameraController.GetFreeCameraController();
    	
    	GameObject goBallShadow;
		// Without a shadow ball the plane falls back to height zero.
		if(trShadowBall==null){
	    	goBallShadow = GameObject.Find("BallShadow");	
		} else {
			goBallShadow = trShadowBall.gameObject;
		}
		if(goBallShadow!=null){
			tableYLevelPosition = goBallShadow.transform.position;
		}			    
        tablePlane = new Plane(Vector3.up, tableYLevelPosition); 
    }
       
    public bool WantsToHandle(Vector2 pointerPosition, bool is2ndPointerHeld){    	
    	if(cameraController.enabled && !is2ndPointerHeld){
    		Ray ray = Camera.main.ScreenPointToRay(pointerPosition);  

    		float distanceToTablePlane;  
    		if (tablePlane.Raycast(ray, out distanceToTablePlane))  
    		{  
    			// Clears any leftover point so a new drag does not jump from the last gesture's
    			// position.
    			lastTouchPosOnTablePlane = null;
    			return true;
    		}  
    		return false;
    	}
    	return false;
    } 
    
	public void OnMoved(Vector2 pointerPosition, Vector2 positionChange2d, float timeDiff, Vector2 secondPointerPosition)
	{
		Ray ray = Camera.main.ScreenPointToRay(pointerPosition);
		
		float distance; 
		if (tablePlane.Raycast(ray, out distance)){
			Vector3 touchPosOnTablePlane = ray.GetPoint (distance);
			
			// Points are used in pairs: one frame stores a point, the next applies the difference
			// and clears it, so only every second move pans the camera.
			if(lastTouchPosOnTablePlane!=null){
				Vector3 changePos = (Vector3)lastTouchPosOnTablePlane - touchPosOnTablePlane;
				
				// The plane difference is doubled and points from touch to old position, so the
				// table follows the finger.
				cameraController.MoveBy(changePos*2);
				
				lastTouchPosOnTablePlane = null;
			}
			else {
				lastTouchPosOnTablePlane = touchPosOnTablePlane;
			}
		}
	}
    
    public bool HasGestureEnded() { return false; }
    
    public void OnGestureEnding() {}
}
