/*
 * Keeps this object just behind and beside its owner's head, matching the head's rotation and
 * snapping x and z to the nearest NavMesh point. It moves only on frames when the owner's position
 * has changed.
 */
using UnityEngine;

public class DragonFollowOwner : MonoBehaviour
{
	/*
		This is my quick and dirty dragon follow script I wrote to attach
		to the dragon.
	*/
	public GameObject goOwner;
	Animator ownerAnimator = null;
	Transform trHead = null;
	Vector3 vOldPos = Vector3.zero;

	// Use this for initialization
	void Start ()
	{
	}
	
	// Update is called once per frame
	void Update ()
	{
        // The Animator and head bone are looked up once goOwner is set; without a head bone
        // nothing moves.
        if (ownerAnimator == null && goOwner != null) {
            ownerAnimator = goOwner.GetComponent<Animator>();
            if (ownerAnimator != null) {
                trHead = ownerAnimator.GetBoneTransform(HumanBodyBones.Head); 
            }
        }

	}


    void LateUpdate() {
        if (trHead != null) {
            if (goOwner.transform.position != vOldPos) {

                vOldPos = goOwner.transform.position;

                transform.rotation = trHead.rotation;
                // Two units behind the head along its forward direction, 0.3 up and 0.3 right.
                Vector3 destination = trHead.position - (trHead.forward * 2.0f) + (trHead.up * 0.3f) + (trHead.right * 0.3f);

                NavMeshHit hit;

                // Nearest NavMesh point within 2 units over all areas (-1). Only x and z are taken
                // and y keeps the offset value; with no hit, the raw offset is used.
                if (NavMesh.SamplePosition(destination, out hit, 2.0f, -1)) {
                    if (destination.x != hit.position.x) {
                        destination.x = hit.position.x;
                    }

                    if (destination.z != hit.position.z) {
                        destination.z = hit.position.z;
                    }
                }

                transform.position = destination;
            }
        }

    }
}
