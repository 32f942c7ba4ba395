/*
 * Draws a green 10-unit vertical gizmo line at the attached NavMeshAgent's current destination.
 */
using UnityEngine;

public class DebugNavTarget : MonoBehaviour {

	NavMeshAgent agent;
	
	// Use this for initialization
	void Start () {
		agent = GetComponent<NavMeshAgent>();
	}

	void OnDrawGizmos(){
		Vector3 pos = agent.destination;
		Gizmos.color = Color.green;
		Gizmos.DrawLine(pos, pos+10*Vector3.up);
	}

}
