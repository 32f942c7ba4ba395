/*
 * A Photon MonoBehaviour that creates an OutsideSceneGui in Awake and hands each OnGUI call to it.
 * That GUI reads and sets the player name through this component. GetRoomInfo searches the current
 * Photon room list for an exact name and logs every name it saw when none matches.
 */
using UnityEngine;

public class ConnectionMenu : Photon.MonoBehaviour
{
 
    public OutsideSceneGui outsideSceneGui;

    public void Awake()
    {
        this.outsideSceneGui = new OutsideSceneGui(this);
    }

    public void OnGUI()
    {
        if (this.outsideSceneGui != null) { 
            this.outsideSceneGui.OnGUI();
        }
    }

    public string GetPlayerName()
    {
        // Returns null while disconnected, which the GUI treats as having no name yet, so it keeps
        // drawing the connect menu.
        return PhotonNetwork.connected ? PhotonNetwork.playerName : null;
    }

    public void SetPlayerName(string name)
    {
    }

    public void OnConnectedToPhoton()
    {
    }

    public void OnReceivedRoomList()
    {
    }

    RoomInfo GetRoomInfo(string roomName)
    {
        var roomNames = new System.Collections.Generic.List<string>();
        foreach (RoomInfo roomInfo in PhotonNetwork.GetRoomList())
        {
            roomNames.Add(roomInfo.name);
            // The comparison is exact and case-sensitive, and the first room with that name is
            // returned.
            if (roomName == roomInfo.name)
            {
                return roomInfo;
            }
        }

        L.i("Existing rooms:" + string.Join(",", roomNames.ToArray()));
        return null;
    }


    void CreateRoom(string roomName)
    {
        var emptyRoomPropsInLobby = new System.Collections.Generic.List<string>();

        var ops = new ExitGames.Client.Photon.Hashtable();

        L.i("Calling 'PhotonNetwork.CreateRoom' ...");

        int ui;
    }
}
