/*
 * Lets a pointer drag the ball-in-hand marker. A gesture is claimed only while the controller is
 * enabled and a ray from the pointer hits the marker's collider. Each move then casts the pointer
 * onto a horizontal plane and hands the hit point to the controller's SetPosition.
 */
using UnityEngine;

public class BallInHandTouchHandler : TouchOrMouseHandler
{    
	private Vector3 movementOrigin;

	BallInHandController ballInHandController;
	Plane movementPlane;
	Collider ballInHandMarkerCollider;

	public BallInHandTouchHandler(BallInHandController ballInHandController)
	{
	    this.ballInHandController = ballInHandController;
		// The plane's height is taken once, from the marker's position at construction, so every
		// dragged position keeps that height.
		this.movementPlane = new Plane(Vector3.up, ballInHandController.markerGameObject.transform.position);
		this.ballInHandMarkerCollider = GameObject.Find("BallInHandMarker").GetComponent<Collider>();       
	}

	public bool WantsToHandle (Vector2 pointerPosition)
	{
		var handle = false;
		if(ballInHandController.IsEnabled()){
			Vector3 worldPosition = new Vector3(pointerPosition.x, pointerPosition.y, 0);
			Ray ray = Camera.main.ScreenPointToRay(worldPosition);
			RaycastHit hit;
			if(ballInHandMarkerCollider.Raycast(ray, out hit, Mathf.Infinity)){
				handle = hit.collider.gameObject==ballInHandController.markerGameObject;
			}
		}
		return handle;
	}
	
	public void OnMoved (Vector2 pointerPosition, Vector2 positionChange2d, float timeDiff, Vector2 secondPointerPosition)
	{
		HandleMovePlacementMarker(pointerPosition);
	}

	private void HandleMovePlacementMarker(Vector2 pointerPosition){
		Ray ray = Camera.main.ScreenPointToRay(pointerPosition);
		float distance;
		if(movementPlane.Raycast(ray, out distance)){
			Vector3 hitPoint = ray.GetPoint(distance);
			ballInHandController.SetPosition(hitPoint);
		}
	}
	
	/// <summary>
	/// Always false, so this handler never ends its own gesture.
	/// </summary>
	public bool HasGestureEnded() { return false; }
	
	public void OnGestureEnding() {}
}
