/*
 * Sends a NavMesh agent toward OurCurrentTarget and lets the agent move and turn the transform
 * itself.
 */
using UnityEngine;

public class TestNavMotion : MonoBehaviour
{
    public Transform OurCurrentTarget;
    Transform OurPreviousTarget;

	// Use this for initialization
	void Start ()
    {
        GetComponent<NavMeshAgent>().updatePosition = true;
        GetComponent<NavMeshAgent>().updateRotation = true;
	}

	// Update is called once per frame
	void Update ()
    {
        // SetDestination runs only when the target object changes, so a target that moves later is
        // not followed.
        if (OurCurrentTarget != null && OurCurrentTarget != OurPreviousTarget)
        {
            OurPreviousTarget = OurCurrentTarget;
            GetComponent<NavMeshAgent>().SetDestination(OurCurrentTarget.position);
        }
	}
}
