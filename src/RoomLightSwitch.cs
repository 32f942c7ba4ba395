/*
 * Toggles one lamp's Light on click and saves that lamp in the current room's lamp list. A record
 * holds the name of the switch's parent object, that parent's own parent path, its world position
 * and rotation, and the on state. The switch must therefore sit as a child of the lamp object.
 * SwitchLight lets a master switch set the light without touching the saved records.
 */
using UnityEngine;
using System.Collections.Generic;

public class RoomLightSwitch : MonoBehaviour
{
  public Light myLight;
  private Interactor ic;
  private HotelServices.Lodging thisRoom;

  // Use this for initialization
  private void Start ()
  {
    ic = GetComponent<Interactor> ();
    if (ic != null) {
      ic.ClickHandlerCallback = OnSurrealClick;
    }
  }

  // Update is called once per frame
  private void Update ()
  {
        
  }



  private void OnSurrealClick (GameObject goTarget = null)
  {
    // The light flips before the guard below, so the scene changes even when nothing can be
    // recorded.
    myLight.enabled = !(myLight.enabled);

    // null when waiting for hotSunavi to be set, like over at OnServerCreatedRoom
    if (Hotspot.hotSunavi == null) return;
        
    bool bFoundLightData = false;
    if (HotelServices.myVisitingRoom != null) {
      thisRoom = HotelServices.myVisitingRoom;

    } else {
      thisRoom = HotelServices.myRoom;
    }

    if (thisRoom != null) {
      if (thisRoom.RoomDetail.lamps == null && thisRoom.RoomDetail.lamps == null) {
        thisRoom.RoomDetail.lamps = new List<HotelServices.Lamp> ();
      }

      if (thisRoom.RoomDetail.pieces == null) {
        thisRoom.RoomDetail.pieces = new List<HotelServices.Furniture> ();
      }

      // A matching record gets the lamp's current world position and Euler angles as well as the
      // light state, so a lamp that was moved has its new placement saved on the next click.
      foreach (HotelServices.Lamp l in thisRoom.RoomDetail.lamps) {
        if (l != null) {
          string sName1 = l.lamp.name;
          string sName2 = transform.parent.name;
          string sParentPath1 = l.lamp.parentpath == null ? string.Empty : l.lamp.parentpath;
          // Paths here come from hotSunavi's GetPath, which must give the same form
          // RoomLightSwitches uses to match records.
          string sParentPath2 = transform.parent.parent == null ? string.Empty : Hotspot.hotSunavi.GetPath (transform.parent.parent);
          if (sName1 == sName2 && sParentPath1 == sParentPath2) {

            l.lamp.posX = transform.parent.position.x;
            l.lamp.posY = transform.parent.position.y;
            l.lamp.posZ = transform.parent.position.z;
            l.lamp.angleX = transform.parent.rotation.eulerAngles.x;
            l.lamp.angleY = transform.parent.rotation.eulerAngles.y;
            l.lamp.angleZ = transform.parent.rotation.eulerAngles.z;
            l.LightOn = myLight.enabled;
            bFoundLightData = true;
          }
        }
      }

      // A new record stores the same fields a matched one would receive.
      if (!bFoundLightData) {
        HotelServices.Lamp blah = new HotelServices.Lamp ();
        blah.lamp = new HotelServices.Furniture ();
        blah.LightOn = myLight.enabled;
        blah.lamp.name = transform.parent.name;
        blah.lamp.parentpath = transform.parent.parent == null ? string.Empty : Hotspot.hotSunavi.GetPath (transform.parent.parent);
        blah.lamp.posX = transform.parent.position.x;
        blah.lamp.posY = transform.parent.position.y;
        blah.lamp.posZ = transform.parent.position.z;
        blah.lamp.angleX = transform.parent.rotation.eulerAngles.x;
        blah.lamp.angleY = transform.parent.rotation.eulerAngles.y;
        blah.lamp.angleZ = transform.parent.rotation.eulerAngles.z;


        // have no record, but have bulb state set to same as what we have now.
        thisRoom.RoomDetail.lamps.Add (blah);
      }


      // Only clicks that carry a target object send the room details to the server.
      if (goTarget != null) {
        StartCoroutine (HotelServices.UpdateRoomDetails (thisRoom));
      }
    }
  }

  /// <summary>
  /// Sets the light only; lamp records are left as they are.
  /// </summary>
  public void SwitchLight(bool bOn)
  {

      myLight.enabled = bOn;

  }


}
