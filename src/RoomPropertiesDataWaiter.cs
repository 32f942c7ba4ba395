/*
 * Checks whether the connected Photon room has custom properties for all four billiard tables and
 * calls the supplied callback once they do. CheckForBilliardDataInRoomProps is polled by the
 * caller, and it fires the callback on every call while all four keys exist, so the caller has to
 * stop polling after the first success.
 */
using System;
using UnityEngine;


/// <summary>
/// waits for all the 4 billardGame properties to appear in the current room .
/// 
/// Ends with an "onRoomPropertiesFound" call.
/// </summary>
public class RoomPropertiesDataWaiter
{
    Action onRoomPropertiesFound;
    float nextCheckTime;

    public RoomPropertiesDataWaiter(Action onRoomPropertiesFound)
    {
        this.onRoomPropertiesFound = onRoomPropertiesFound ;
    }

    public void CheckForBilliardDataInRoomProps()
    {
        if (AllBilliardGameStatesFound()) {
            // go!
            onRoomPropertiesFound();
        }
    }

    private bool AllBilliardGameStatesFound()
    {
        if (PhotonNetwork.connected && PhotonNetwork.room != null)
        {
            ExitGames.Client.Photon.Hashtable hash = PhotonNetwork.room.customProperties;
            // Tables 0 to 3; any one missing key returns false, and no connection or no room also
            // gives false.
            for (int tableIndex = 0; tableIndex < 4; tableIndex++)
            {
                if (!hash.ContainsKey(BilliardHallConstants.GetKeyForBilliardTable(tableIndex)))
                {
                    return false;
                }
            }
            return true;
        }
        else
        {
            return false;
        }
    }

    public void OnGUI()
    {
        GUI.Label(GuiTools.GetRelativeRect(.85f, .4f, .15f, .1f), "Waiting for gamestates..");
    }

}
