using UnityEngine;

/// <summary>
/// This class handles Touches (actually is a TouchHandler), but also other pointers (like mouse).
/// </summary>
public class CueTouchHandler : TouchOrMouseHandler
{   
    private Transform cueTipHelper;
    private Transform cueEndHelper;
    Vector3 tip;
    Vector3 end;
    Vector3 tipToEnd;

	private CueController cueController;
	private Collider cueCollider;

	public CueTouchHandler()
	{
		cueTipHelper = GameObject.Find("cueTipHelper").transform;
		cueEndHelper = GameObject.Find("cueEndHelper").transform;
		cueCollider = GameObject.Find("cue").GetComponent<Collider>();
	}
	
	public bool WantsToHandle(Vector2 pointerPosition)
	{
		// SetCueController must run first; cueController is assigned only there.
		if(!cueController.isPlayerControllingCue){
			return false;
		}
		
		Vector3 worldPosition = new Vector3(pointerPosition.x, pointerPosition.y, 0);
		
		Ray ray = Camera.main.ScreenPointToRay(worldPosition);
		RaycastHit hit;
		if(cueCollider.Raycast(ray, out hit, Mathf.Infinity)){
			// we need to calculate the pos of the pointer relative to cueEnd and cueTip
			
			// tip
			tip = Camera.main.WorldToScreenPoint(cueTipHelper.position);
			end = Camera.main.WorldToScreenPoint(cueEndHelper.position);
			tip.z = 0;
			end.z = 0;

			// The cue's screen axis is captured once at grab time; pulling is measured along it
			// for the rest of the drag.
			tipToEnd = end-tip;
			
			cueController.HiLiteBecauseBeingHeld = true;
			
			return true;
		}

		return false;
	}   
	
	public void OnMoved(Vector2 pointerPosition, Vector2 positionChange, float timeDiff, Vector2 secondPointerPosition)
	{
		Vector3 touchPositionChange = new Vector3(positionChange.x, positionChange.y, 0);
		
		//calc the projection of this change onto the cue vector in the screen
		Vector3 projection = Vector3.Project( touchPositionChange, tipToEnd );
		
		float tipToEndLength = tipToEnd.magnitude;
		// A zero-length screen axis is set to 1 so the division cannot fail.
		if(tipToEndLength==0){
			tipToEndLength=1;
		}
		
		float movePercentage = projection.magnitude / tipToEndLength;
		// The sign says the movement points from tip toward end; that is negative, e.g. a 50 px
		// pull on a 200 px cue gives -0.25.
		if((tipToEnd + projection).magnitude < (tipToEnd - projection).magnitude){
			movePercentage *= -1;
		}
		cueController.ChangeCueForce(movePercentage);
        
	}
	
	internal void SetCueController (CueController cueController)
	{
		this.cueController = cueController;
		// Links both ways so the controller can reach this handler.
		cueController.cueTouchHandler = this;
	}
    
    public bool HasGestureEnded() { return false; }
    
    public void OnGestureEnding() {
    	// Clears the highlight set when the cue was grabbed.
    	cueController.HiLiteBecauseBeingHeld = false;
    }
}
