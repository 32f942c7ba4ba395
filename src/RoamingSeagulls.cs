/*
 * Every two seconds, finds the child of this object nearest the player and places two waypoints
 * from it. closeWaypoint goes on that child, and farWaypoint goes further out along the horizontal
 * line from the player through that child.
 */
using UnityEngine;
using System.Collections;

public class RoamingSeagulls : MonoBehaviour {
	
	public Transform playerTransform;

	public Transform closeWaypoint;
	public Transform farWaypoint;
	
	// Use this for initialization
	void Start () {
		StartCoroutine(MainRoutine());
	}
	
	public IEnumerator MainRoutine(){
		while(true){
			if(playerTransform!=null){
				UpdateDestinations();
			}
			
			yield return new WaitForSeconds(2.0f);
		}
	}
	
	void UpdateDestinations(){
		if(playerTransform!=null){
			Transform childTransformClosestToPlayer = GetTheChildThatIsClosestToPlayer();
			
			Vector3 offset = childTransformClosestToPlayer.position - playerTransform.position;
			offset.y = 0;
			closeWaypoint.position = childTransformClosestToPlayer.position;
			// For example, a child at (10,5,0) and the player at (4,0,0) give an offset of
			// (6,0,0), so farWaypoint goes to (16,5,0).
			farWaypoint.position = childTransformClosestToPlayer.position+offset;
		}
	}
	
	Transform GetTheChildThatIsClosestToPlayer(){
		
		Transform theChildTransformClosestToPlayer;
		float minDistanceToPlayer = float.MaxValue;
		
		
		// Requires at least one child; squared distances below give the same ordering as true
		// distances without a square root.
		theChildTransformClosestToPlayer = transform.GetChild(0);//set to the first child;
		
		for(int i=0;i<transform.childCount;i++){
			Transform childTransform = transform.GetChild(i);
			float distanceToPlayer = (playerTransform.position-childTransform.position).sqrMagnitude;
			if(distanceToPlayer<minDistanceToPlayer){
				minDistanceToPlayer = distanceToPlayer;
				theChildTransformClosestToPlayer = childTransform;
			}
		}
		
		return theChildTransformClosestToPlayer;
	}
}
