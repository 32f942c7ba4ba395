/*
 * Switches the room's ambient light object and the scene-wide ambient colour together on each
 * click. It also stores the on or off flag in the current room's details. Only clicks that carry a
 * target object send the update to the server.
 */
using UnityEngine;

public class RoomAmbientLightSwitches : MonoBehaviour
{
    public Transform AmbientLights;
    public bool LightsOn = true;
    /// <summary>
    /// Index 0 is the dark colour used when lights are off and index 1 the warm colour used when
    /// on, chosen by LightsOn.
    /// </summary>
    Color32[] ambientcolors = new Color32[2];
    private Interactor ic;
    private HotelServices.Lodging thisRoom;

    // Use this for initialization
    private void Start()
    {
        ic = GetComponent<Interactor>();
        if (ic != null)
        {
            ic.ClickHandlerCallback = OnSurrealClick;
        }
        // The ambient light object may be assigned in the inspector; otherwise it is looked up by
        // name, and again on click if still missing.
        if (AmbientLights == null)
        {
            AmbientLights = transform.Find("/ambient lights");
        }
        ambientcolors[0] = new Color32(35, 36, 39, 255);
        ambientcolors[1] = new Color32(174, 157, 140, 255);
    }

    // Update is called once per frame
    private void Update()
    {
    }



    public void OnSurrealClick(GameObject goTarget = null)
    {
        LightsOn = !LightsOn;
        ambientcolors[0] = new Color32(35, 36, 39, 255);
        ambientcolors[1] = new Color32(174, 157, 140, 255);
        if (AmbientLights == null)
        {
            AmbientLights = transform.Find("/ambient lights");
        }
        // Without the ambient light object nothing is shown or saved, though LightsOn has already
        // flipped.
        if (AmbientLights != null)
        {
            AmbientLights.gameObject.SetActive(LightsOn);
            RenderSettings.ambientLight = ambientcolors[LightsOn ? 1 : 0];
            if (HotelServices.myVisitingRoom != null)
            {
                thisRoom = HotelServices.myVisitingRoom;

            }
            else
            {
                thisRoom = HotelServices.myRoom;
            }

            if (thisRoom != null)
            {
                thisRoom.RoomDetail.AmbientLightOn = LightsOn;

            }

            // whether we figure it for a remote (goTarget!=null) or just for the background load (we're updating interior by all rooms and households)
            if (goTarget != null)
            {
                StartCoroutine(HotelServices.UpdateRoomDetails(thisRoom));
            }
        }

    }




}
