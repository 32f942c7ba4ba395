/*
 * A master switch that turns every RoomLightSwitch in the scene on or off together and saves the
 * shared state in the room details. It then reapplies each saved lamp record to its lamp in the
 * scene. Records are matched to lamps by the lamp object's name plus its parent path, the same key
 * RoomLightSwitch writes. The switch list is cached in Start and fetched again only if it is null,
 * so lamps added later are left out.
 */
using UnityEngine;

public class RoomLightSwitches : MonoBehaviour
{
  private Interactor ic;
  private HotelServices.Lodging thisRoom;
  /// <summary>
  /// Starts false, so the first click turns all lamps on.
  /// </summary>
  public bool bLightsOn = false;
  RoomLightSwitch[] switches;
  // Use this for initialization
  private void Start ()
  {
    switches = FindObjectsOfType<RoomLightSwitch> ();
    ic = GetComponent<Interactor> ();
    if (ic != null) {
      ic.ClickHandlerCallback = OnSurrealClick;
    }
  }

  // Update is called once per frame
  private void Update ()
  {
        
  }



    /// <summary>
    /// Root-first slash path, such as "/A/B" for B under root A; it must match the path stored in
    /// lamp records for a lamp to be restored.
    /// </summary>
    public string GetPath(Transform current)
    {
        if (current.parent == null) return "/" + current.name;
        return GetPath(current.parent) + "/" + current.name;
    }

    public void OnSurrealClick(GameObject goTarget = null)
  {
    // find the RoomLightSwitch that are triggered by this switch
    if (switches == null) {
      switches = FindObjectsOfType<RoomLightSwitch> ();
    }

    if (switches != null) {
      // The state flips only when a switch list exists, and every switch is set to the same value.
      bLightsOn = !bLightsOn;
      foreach (RoomLightSwitch aSwitch in switches) {
        aSwitch.SwitchLight (bLightsOn);
      }

      if (HotelServices.myVisitingRoom != null) {
        thisRoom = HotelServices.myVisitingRoom;
      } else {
        thisRoom = HotelServices.myRoom;
      }

      if (thisRoom != null) {
        thisRoom.RoomDetail.RoomLampsLightOn = bLightsOn;
      }

      // whether we figure it for a remote (goTarget!=null) or just for the background load (we're updating interior by all rooms and households)
      if (goTarget != null) {
        StartCoroutine (HotelServices.UpdateRoomDetails (thisRoom));
      }

      // After the blanket switch, each saved lamp gets back its stored position, rotation and on
      // state. A lamp whose record says off therefore ends up off even when bLightsOn is true.
      if (thisRoom != null && thisRoom.RoomDetail.lamps != null) {
        foreach (HotelServices.Lamp l in thisRoom.RoomDetail.lamps) {
          foreach (RoomLightSwitch sw in switches) {
            if (l != null) {
              string sName1 = l.lamp.name;
              string sName2 = sw.transform.parent.name;
              string sParentPath1 = l.lamp.parentpath == null ? string.Empty : l.lamp.parentpath;
              string sParentPath2 = sw.transform.parent.parent == null ? string.Empty : GetPath(sw.transform.parent.parent);
              if (sName1 == sName2 && sParentPath1 == sParentPath2) {

                sw.transform.parent.position = new Vector3 (l.lamp.posX,
                  l.lamp.posY,
                  l.lamp.posZ);

                sw.transform.parent.rotation = Quaternion.Euler (
                  new Vector3 (
                    l.lamp.angleX,
                    l.lamp.angleY,
                    l.lamp.angleZ));
                sw.myLight.enabled = l.LightOn;
              }
            }
          }


        }
      }

    }



  }


}
