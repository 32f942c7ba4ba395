/*
 * Makes a drink that its owner can take into a free hand by clicking it, and that can be set down
 * on a surface. The owner set through goObjectOwner is mirrored to the other UsableObjectHandler
 * on the same GameObject. Update keeps the ideal pickup position at the drink's current position.
 */
using System;
using UnityEngine;

public class DrinkObject : UsableObjectHandler {

	UsableObjectHandler usi=null;

	// Use this for initialization
	void Start () {
		UsableObjectHandler osi=GetComponent<UsableObjectHandler>();
	}

	public new GameObject goObjectOwner {
		get {
return base.goObjectOwner;
}
set {
		base.goObjectOwner=value;
	if(usi==null) {
		// Array.Find skips this component, so the owner is copied to a different handler and the
		// setter does not call itself.
		usi=System.Array.Find(GetComponents<UsableObjectHandler>(), handler => handler != this);
	}
	if(usi!=null) {
		usi.goObjectOwner=value;
	}
		}
}
	
	// Update is called once per frame
	void Update () {
vIdealPickupPosition=transform.position;
	}

    public void PutDrinkObjectDown(Transform trFound,Vector3 hitPoint)
    {
		gameObject.transform.parent=null;
		Vector3 vPosition=hitPoint;
		// Height comes from the top of the surface's renderer bounds rather than from the hit
		// point, plus half the drink's own height; x and z still come from the hit point.
		vPosition.y=trFound.gameObject.GetComponent<Renderer>().bounds.max.y;
		vPosition.y=vPosition.y+gameObject.GetComponent<Renderer>().bounds.extents.y;
        gameObject.transform.position=vPosition;
	gameObject.transform.rotation=trFound.rotation;
	}

public bool IsDrinkInHand(GameObject goPlayer) {

return IsDrinkInLeftHand(goPlayer) || IsDrinkInRightHand(goPlayer);
}

public bool IsDrinkInLeftHand(GameObject goPlayer) {
		return IsObjectInPlayerLeftHand(goPlayer);
}

public bool IsDrinkInRightHand(GameObject goPlayer) {
		return IsObjectInPlayerRightHand(goPlayer);
}

public void OnSurrealClick(GameObject goTarget) {
	Debug.LogWarning("target was "+goTarget.name);

if(goTarget==goObjectOwner) { //owner picks up the object
	SurrealNavAgent playernav=goTarget.GetComponent<SurrealNavAgent>();
	if(playernav != null) {
		bool bObjectInLeftHand=IsDrinkInLeftHand(goTarget);
		bool bObjectInRightHand=IsDrinkInRightHand(goTarget);
		if(!bObjectInRightHand) { //right preferred over left
		bool bObjectCanBePickedUpFrom=true;
		if(gameObject.transform.parent != null) {
			// Pickup is refused while the parent's name contains "right" or "left" in any letter
			// case, e.g. a parent named "RightGrip".
			bObjectCanBePickedUpFrom=(!(gameObject.transform.parent.name.ToLower().Contains("right")) && !(gameObject.transform.parent.name.ToLower().Contains("left")));
		}
		if(bObjectCanBePickedUpFrom) {
		StartCoroutine(playernav.PickupObject(SurrealNavAgent.PickupObjectMode.RightHand,gameObject,true,true,Vector3.zero));
}
}
else if(!bObjectInLeftHand) {
		// Reached only when the right hand is taken; if the left hand is taken too, the click does
		// nothing.
		bool bObjectCanBePickedUpFrom=true;
		if(gameObject.transform.parent != null) {
			bObjectCanBePickedUpFrom=(!(gameObject.transform.parent.name.ToLower().Contains("right")) && !(gameObject.transform.parent.name.ToLower().Contains("left")));
		}
		if(bObjectCanBePickedUpFrom) {
		StartCoroutine(playernav.PickupObject(SurrealNavAgent.PickupObjectMode.LeftHand,gameObject,true,true,Vector3.zero));
	}
}
	}
}
}

}
