using UnityEngine;

/// <summary>
/// An actioner to hook up any IK Leap Hand Controller behaviours / enums
/// It communicates via messages (can just be sent via inspector throw messages), so you can add other functions within the IK Leap Hand Controller monoBehaviour.
/// A generic SetHandIKAction function is already set up to set an IK weight.
/// </summary>
public class IKActioner : MonoBehaviour {
	//The IKLeapHand controller is set on a child object of this gameobject.
	public IKLeapHandController ikLeapHandController;
	
	void Awake() {
		//First check if you have already assigned the ik component manually.
		if (ikLeapHandController == null) {
			//If not, try find an IKLeapHandController behaviour which is within the children of this transform.
			ikLeapHandController = gameObject.GetComponentInChildren<IKLeapHandController>();
		}
		
		//If we still can't find it, show an error.
		if (ikLeapHandController == null) {
			// This only logs; the component stays enabled.
			Debug.LogError ("IKActioner:: No IK Leap Hand Controller found. You must set this behaviour up first.");
		}
	}

	//Just fire the message in OnAnimatorIK. This should be enough to handle everything.
	void OnAnimatorIK() {
		// Unity calls OnAnimatorIK only on the object that holds the Animator, so SendMessage
		// relays it by name to the child controller. That controller therefore needs a method with
		// this exact name.
		ikLeapHandController.SendMessage ("OnAnimatorIK");
	}
}
