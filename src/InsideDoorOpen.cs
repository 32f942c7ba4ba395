/*
 * Swings a door 90 degrees open or closed on click and records its angles in the current room's
 * saved door list. The click uses the visited room in preference to the player's own room, and
 * finds or creates the door entry by name and parent path. It then starts RotateDoor, which eases
 * the door toward its target and flips Open when it arrives. For real clicks, RotateDoor also
 * sends the room details through HotelServices.
 */
using System.Collections;
using System.Collections.Generic;
using System.Xml.Serialization;

using UnityEngine;

public class InsideDoorOpen : MonoBehaviour {
public bool ClockWise;
public bool Open;
bool bRotating;
Coroutine coRotateDoor;
float fOriginalRotation;
Interactor ic;
HotelServices.Lodging thisRoom;
	// Use this for initialization
	void Start () {
		fOriginalRotation=transform.eulerAngles.y;
		ic=GetComponent<Interactor>();
		if(ic!=null) {
			ic.ClickHandlerCallback=OnSurrealClick;
		}
	}
	
	private IEnumerator RotateDoor (float fAngle,HotelServices.Door door,bool bFromClick) {
		bool bDoneRotating=false;
		while(!bDoneRotating) {
		Quaternion qRot=Quaternion.Euler(transform.rotation.x,fOriginalRotation+fAngle,transform.rotation.z);
		if(Open) {
			// While the door is open the target is the original yaw; the loop ends once the yaw is
			// within 1 degree of its target.
			bDoneRotating=Mathf.Abs(Mathf.DeltaAngle(transform.rotation.eulerAngles.y,fOriginalRotation))<1.0f;
			qRot=Quaternion.Euler(transform.rotation.x,fOriginalRotation,transform.rotation.z);
		}
		else {
			bDoneRotating=Mathf.Abs(Mathf.DeltaAngle(transform.rotation.eulerAngles.y,fOriginalRotation+fAngle))<1.0f;
		}
		// Each frame Slerp covers a share of Time.deltaTime*2 of the remaining angle, about 3% at
		// 60 frames per second, so the door slows as it nears the target.
		transform.rotation=Quaternion.Slerp(transform.rotation,qRot,Time.deltaTime*2.0f);
		yield return 0;
		}
		Open=!Open;
		if(door !=null) {
			door.open=Open;
			door.angleX=transform.rotation.eulerAngles.x;
			door.angleY=transform.rotation.eulerAngles.y;
			door.angleZ=transform.rotation.eulerAngles.z;
		}
		if(bFromClick) {
			StartCoroutine(HotelServices.UpdateRoomDetails(thisRoom));
		}
	}
	
	// Update is called once per frame
	void Update () {
	}

public string GetPath (Transform current) {
   if (current.parent == null)
      return "/" + current.name;
   // Builds the full hierarchy path recursively, e.g. a root "Ship" with a child "Cabin" gives
   // "/Ship/Cabin".
   return GetPath (current.parent) + "/" + current.name;
}

public void OnSurrealClick(GameObject goTarget=null) {
	bool bAddNew=false;
	if(HotelServices.myVisitingRoom!=null) {
		thisRoom=HotelServices.myVisitingRoom;
	}
	else {
		thisRoom=HotelServices.myRoom;
	}
	HotelServices.Door door=null;
	if(thisRoom!=null) {
		if(thisRoom.RoomDetail.doors == null) {
			thisRoom.RoomDetail.doors=new List<HotelServices.Door>();
		}
	// The saved entry of this door (same name and parent path) is brought up to date.
	foreach(HotelServices.Door d in thisRoom.RoomDetail.doors) {
		if(d!=null && d.name==transform.name && d.parentpath==GetPath(transform.parent)) {
			d.angleX=transform.rotation.eulerAngles.x;
			d.angleY=transform.rotation.eulerAngles.y;
			d.angleZ=transform.rotation.eulerAngles.z;
			d.name=transform.name;
			d.parentpath=GetPath(transform.parent);
			door=d;
			bAddNew=true;
		}
	}
	if(!bAddNew) {
		HotelServices.Door d=new HotelServices.Door();
		d.name=transform.name;
		d.parentpath=GetPath(transform.parent);
		d.angleX=transform.rotation.eulerAngles.x;
		d.angleY=transform.rotation.eulerAngles.y;
		d.angleZ=transform.rotation.eulerAngles.z;
		door=d;
		thisRoom.RoomDetail.doors.Add(d);
	}
// The sign follows direction and state: ClockWise true with Open false gives 90, and ClockWise
// true with Open true gives -90.
float fSign=(ClockWise==Open)?-90:90;
		if(coRotateDoor!=null) StopCoroutine(coRotateDoor);
		if(Mathf.Abs(Mathf.DeltaAngle(transform.rotation.eulerAngles.y,fOriginalRotation))>1.0f) { //make sure we're reorienting the door if it's in transition
			Open=true;
		}
// goTarget is null when this is called without an argument, and then the room details are not
// sent.
coRotateDoor=StartCoroutine(RotateDoor(fSign,door,goTarget!=null));

}

}
}
