/*
 * Handles clicks on a stateroom door through the Interactor on the same object. The player's own
 * door opens at once. An occupied room's occupant gets a remote message with let-in and refuse
 * buttons, and a let-in answer records whom to visit and opens the door. The Interactor is also
 * given the point where the player stands to interact.
 */
using UnityEngine;

/// <summary>
/// Attached to the DoorWayCode and help switch between invite, or enter room from a Stateroom Door
/// </summary>
public class InviteSwitch : MonoBehaviour
{
    Interactor ic;
	// Use this for initialization
    void Start()
    {
        ic = GetComponent<Interactor>();
        // Without an Interactor nothing is wired, so clicks on this door are not handled.
        if (ic != null)
        {
            ic.ClickHandlerCallback = OnSurrealClick;
            ic.IdealInteractionLocator = StateRoomDoorPositioner;

        }
    }

    // Update is called once per frame
	void Update () {
	
	}

    Vector3 StateRoomDoorPositioner()
    {
        // Example: one unit in front of the door, and down by twice the collider's half-height,
        // which is its full height.
        return transform.position + transform.forward * 1.0f - transform.up * transform.GetComponent<Collider>().bounds.extents.y*2.0f;
    }

    public void RoomKnockInviteResponse(string strKey, int iChoice)
    {
        Debug.LogWarning("got a response to knock:" + iChoice.ToString());
        // Choice 0 is the first button, which lets the visitor in. The key must equal this door's
        // name tag text, so answers keyed to another name are ignored.
        if (iChoice == 0)
        {
            if (Hotspot.hotSunavi != null)
            {
                FBImageSetter f = transform.parent.Find("door_name_tag").gameObject.GetComponent<FBImageSetter>();
                if (f != null)
                {
                    string SurrealName = f.gameObject.GetComponent<TextMesh>().text;
                    if (SurrealName == strKey)
                    {
                        // Records the occupant's FBImageID as the user to visit, then opens the
                        // door.
                        HotelServices.UserToVisit = f.FBImageID;
                        Hotspot.hotSunavi.ProcessDoorRequest(transform, false);
                    }

                }
            }
        }
    }
    

    void OnSurrealClick(GameObject goTarget = null)
    {
        string DoorName = transform.parent.name;
        // Example: a parent named "Door_105" yields "105". The door counts as mine only if that
        // equals my room number and the loaded level matches my deck's type, ignoring case.
        string[] DoorNameParts = DoorName.Split('_');
        bool bMyRoom = false;
        if (DoorNameParts.Length > 1)
        {
            if (HotelServices.myRoom != null && HotelServices.myDeck != null &&
                HotelServices.myDeck.deckDetail.DeckType.ToLower() == Application.loadedLevelName.ToLower() && HotelServices.myRoom.RoomNumber == DoorNameParts[1])
            {
                bMyRoom = true;
            }

        }

        if (!bMyRoom)
        {
            FBImageSetter f = transform.parent.Find("door_name_tag").gameObject.GetComponent<FBImageSetter>();
            if (f != null)
            {
                // Only occupied rooms with a non-empty name tag get a knock. The tag text serves
                // as the key that comes back to RoomKnockInviteResponse.
                if (f.bOccupied)
                {
                    string sTitle = "You Have a Visitor";
                    string sMessage = Hotspot.SurrealPlayerName + " asked to visit your room.";
                    string sButtonChoices = "Let " + Hotspot.SurrealPlayerName + " In,Don't Let Them In";
                    string strKey = f.gameObject.GetComponent<TextMesh>().text;
                    if (strKey != string.Empty)
                    {
                        Hotspot.RemoteMessageBox(strKey, sTitle, sMessage, MessageBox.MessageBoxType.Freeform, MessageBox.MessageBoxLevel.Confirm, MessageBox.MessageBoxIcon.Question, sButtonChoices, new Hotspot.RemoteMessageBoxResponse(RoomKnockInviteResponse));
                    }
                }
            }
        }
        else
        {
            Debug.LogWarning("entering my own room");
            if (Hotspot.hotSunavi != null)
            {
                Hotspot.hotSunavi.ProcessDoorRequest(transform, false);
            }
        }
    }
}
