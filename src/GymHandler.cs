using System;
using System.Collections;
using System.Collections.Generic;

using UnityEngine;

/// <summary>
/// Gym equipment interactor; a click sends a gym move to all clients over the network, and a move
/// of 0 means stop.
/// </summary>
public class GymHandler : MonoBehaviour {
public SurrealNavAgent.GymMove gymMove;
public SurrealNavAgent mySunavi; //if there is a Sunavi as part of this gym set, NPC interactions should be suppressed if he's around
Interactor ic;
Animator myAnimator;
public Animator mySunavisAnimator;
bool bNPCMoveInProgress;

	// Use this for initialization
	void Start () {
UnityEngine.Random.seed=UnityEngine.Animator.StringToHash(name)+(int)DateTime.Now.Ticks; //don't have every gym action happen at the same frame
myAnimator=transform.parent.gameObject.GetComponent<Animator>();
ic=GetComponent<Interactor>();
if(ic!=null) {
	ic.ClickHandlerCallback=OnSurrealClick;
}
	}
	
	// Update is called once per frame
	void Update () {
if(mySunavi != null) {
	mySunavisAnimator=mySunavi.gameObject.GetComponent<Animator>();
}
else {
	mySunavisAnimator=null;
}
// Only reset our own animation once the user has left or stopped, so the equipment keeps moving in
// step with whoever is using it.
if(myAnimator!=null && myAnimator.GetInteger("gym")!=0) { //self animation can be set when gym is used
	if(mySunavi == null) { //check if I'm alone
		myAnimator.SetInteger("gym",0);
	}
	else if(mySunavisAnimator!=null && mySunavisAnimator.GetInteger("gym")==0) { //check if Sunavi has stopped
		myAnimator.SetInteger("gym",0);
	}
}
	}

 private IEnumerator PseudoClick()
    {
        yield return new WaitForSeconds(UnityEngine.Random.Range(0.0f,0.3f));
        OnSurrealClick();
    }

public void OnSurrealClick(GameObject goTarget=null) {
	int iGymMoveToUse=(int)gymMove;
	if(Hotspot.hotSunavi != null) { //only if there's a SUnavi active, restrict the action to him
	// Gym mats carry the handler themselves; other equipment has it on a child, so the parent is
	// the node that gets identified.
	Transform trGym=transform.name.StartsWith("gymmat")?transform:transform.parent;
	if(Hotspot.hotSunavi.IsInGymMove(trGym)) { //stop current action before starting a new one
		iGymMoveToUse=0;
		// The full hierarchy path lets every client find the same equipment object, since names
		// alone may repeat across the scene.
		string sParameters=GetPath(trGym);
		Hotspot.Router.RPC("GymMoveBroadcast",PhotonTargets.All,sParameters,iGymMoveToUse);
	}
	else {
float fProximity=Vector3.Distance(Hotspot.hotSunavi.transform.position,ic.TransformIdealInteractionLocation.position);
float fRotation=Quaternion.Angle(Hotspot.hotSunavi.transform.rotation,ic.TransformIdealInteractionLocation.rotation);
// The move only starts when the player stands within 0.2 units and 5 degrees of the interaction
// spot.
if(fProximity<0.2f && fRotation<5f) {
// Between 0.05 and 0.2 units the player is snapped onto the exact spot so the animation lines up
// with the equipment.
if(fProximity>0.05f) {
Hotspot.hotSunavi.gameObject.GetComponent<NavMeshAgent>().Warp(ic.TransformIdealInteractionLocation.position);
}
if(mySunavi == null || mySunavi == Hotspot.hotSunavi) { //check if I'm alone
if(Hotspot.hotSunavi.IsInGymMove(trGym)) { //second check to stop current action before starting a new one, after warping
iGymMoveToUse=0;
}
		string sParameters=GetPath(trGym);
Hotspot.Router.RPC("GymMoveBroadcast",PhotonTargets.All,sParameters,iGymMoveToUse);
}
}
	}
	}
}

/// <summary>
/// Builds a path like "/Deck/Gym/gymmat1" by walking up to the root.
/// </summary>
public string GetPath (Transform current) {
   if (current.parent == null)
      return "/" + current.name;
   return GetPath (current.parent) + "/" + current.name;
}

}
