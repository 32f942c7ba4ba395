// Stand-in for Photon PUN classic 1.7x's PhotonNetwork, PhotonPlayer, RoomInfo/Room, RoomOptions, TypedLobby, the enums
// PhotonTargets, PhotonLogLevel, PeerState, DisconnectCause, and PUN's global Extensions class. A game server on this
// machine only: connecting, the lobby and rooms succeed at once (the callbacks come on the next frame, or at once in
// offlineMode), the player who made a room is its master client until it leaves (then the one who joined first), and PUN's
// callbacks are sent to every MonoBehaviour. The stand-in's own controls (not PUN API): PhotonNetwork.AddRemoteRoom /
// AddRemotePlayer / RemoveRemotePlayer / SentRpcs (what the local client sent: RPCs and network instantiations),
// PhotonView.ReceiveRpc.
using System;
using System.Collections.Generic;
using System.Linq;
using ExitGames.Client.Photon;
using UnityEngine;

public enum PhotonTargets { All, Others, MasterClient, AllBuffered, OthersBuffered, AllViaServer, AllBufferedViaServer }

public enum PhotonLogLevel { ErrorsOnly, Informational, Full }

public enum PeerState
{
    PeerCreated, ConnectingToMasterserver, ConnectedToMaster, JoinedLobby, Joining, Joined, Leaving, Disconnecting, Disconnected
}

public enum DisconnectCause { ExceptionOnConnect, TimeoutDisconnect, DisconnectByServer, Exception }

/// <summary>A lobby to create a room in (src passes null: the default lobby).</summary>
public class TypedLobby { }

public class RoomOptions
{
    public byte maxPlayers;
    public Hashtable customRoomProperties;
    public string[] customRoomPropertiesForLobby = new string[0];
}

public class RoomInfo
{
    internal readonly List<PhotonPlayer> players = new List<PhotonPlayer>();
    internal readonly Hashtable properties = new Hashtable();
    internal int lastActorNumber;
    internal PhotonPlayer master;

    internal RoomInfo(string name, int maxPlayers) { this.name = name; this.maxPlayers = maxPlayers; }

    public string name { get; private set; }
    /// <summary>0: no limit.</summary>
    public int maxPlayers { get; private set; }
    public int playerCount { get { return players.Count; } }
    public Hashtable customProperties { get { return properties; } }

    public override string ToString() { return "Room: '" + name + "' " + playerCount + "/" + maxPlayers + " players"; }
}

public class Room : RoomInfo
{
    internal Room(string name, RoomOptions options) : base(name, options == null ? 0 : options.maxPlayers)
    {
        propertiesListedInLobby = options?.customRoomPropertiesForLobby ?? new string[0];
        if (options?.customRoomProperties != null) Merge(properties, options.customRoomProperties);
    }

    public string[] propertiesListedInLobby { get; private set; }
    public void SetPropertiesListedInLobby(string[] propsListedInLobby) { propertiesListedInLobby = propsListedInLobby ?? new string[0]; }

    /// <summary>Merges the string-keyed entries (a null value removes the key) and raises OnPhotonCustomRoomPropertiesChanged.</summary>
    public void SetCustomProperties(Hashtable propertiesToSet)
    {
        if (propertiesToSet == null) return;
        Hashtable changed = Merge(properties, propertiesToSet);
        if (PhotonNetwork.room == this) Engine.Broadcast("OnPhotonCustomRoomPropertiesChanged", changed);
    }

    /// <summary>Photon keeps only string keys of custom properties; a null value deletes the key. Returns what was set.</summary>
    internal static Hashtable Merge(Hashtable target, Hashtable source)
    {
        var changed = new Hashtable();
        foreach (KeyValuePair<object, object> pair in source)
            if (pair.Key is string) changed[pair.Key] = pair.Value;
        foreach (KeyValuePair<object, object> pair in changed)
            if (pair.Value == null) target.Remove(pair.Key); else target[pair.Key] = pair.Value;
        return changed;
    }
}

public class PhotonPlayer
{
    readonly Hashtable properties = new Hashtable();

    internal PhotonPlayer(bool isLocal, int id, string name) { this.isLocal = isLocal; ID = id; this.name = name; }

    public string name { get; set; }
    public int ID { get; internal set; }
    public bool isLocal { get; private set; }
    public bool isMasterClient { get { return PhotonNetwork.masterClient == this; } }
    public Hashtable customProperties { get { return properties; } }

    /// <summary>Merges (a null value removes the key); in a room, raises OnPhotonPlayerPropertiesChanged(object[] { player, changed }).</summary>
    public void SetCustomProperties(Hashtable propertiesToSet)
    {
        if (propertiesToSet == null) return;
        Hashtable changed = Room.Merge(properties, propertiesToSet);
        if (PhotonNetwork.inRoom) Engine.Broadcast("OnPhotonPlayerPropertiesChanged", (object)new object[] { this, changed });
    }

    public override string ToString() { return "#" + ID + " '" + name + "'"; }
}

public static class PhotonNetwork
{
    class Pending { public int frame; public Action action; }

    static readonly List<Pending> pending = new List<Pending>();
    static readonly List<Room> rooms = new List<Room>();
    static readonly List<GameObject> instantiated = new List<GameObject>();
    static ConnectionState state;
    static PeerState detailed;
    static Room current;
    static bool offline;
    static int lastViewId;

    public static PhotonLogLevel logLevel;
    public static int MaxResendsBeforeDisconnect;
    /// <summary>While false, incoming messages (the callbacks of connecting, joining, leaving) wait.</summary>
    public static bool isMessageQueueRunning;
    public static PhotonPlayer player { get; private set; }

    static PhotonNetwork()
    {
        Engine.ResetHooks += Clear;
        Engine.PhysicsStep += Step;
        Clear();
    }

    static void Clear()
    {
        pending.Clear(); rooms.Clear(); instantiated.Clear(); SentRpcs.Clear();
        state = ConnectionState.Disconnected; detailed = PeerState.PeerCreated;
        current = null; offline = false; lastViewId = 0;
        logLevel = PhotonLogLevel.ErrorsOnly; MaxResendsBeforeDisconnect = 5; isMessageQueueRunning = true;
        player = new PhotonPlayer(true, -1, "");
    }

    static void Step()
    {
        if (!isMessageQueueRunning) return;
        foreach (Pending p in pending.ToArray())
        {
            if (p.frame >= Time.frameCount || !pending.Remove(p)) continue;
            p.action();
        }
    }

    /// <summary>What the server answers comes on the next frame.</summary>
    static void Later(Action action) { pending.Add(new Pending { frame = Time.frameCount, action = action }); }

    static void Warn(string message) { if (logLevel != PhotonLogLevel.ErrorsOnly) Debug.LogWarning(message); }

    // ---- connection ----
    public static bool connected { get { return offline || state == ConnectionState.Connected; } }
    public static ConnectionState connectionState { get { return offline ? ConnectionState.Connected : state; } }
    public static PeerState connectionStateDetailed
    {
        get { return offline ? (current != null ? PeerState.Joined : PeerState.ConnectedToMaster) : detailed; }
    }

    public static bool offlineMode
    {
        get { return offline; }
        set
        {
            if (value == offline) return;
            if (value && state != ConnectionState.Disconnected) { Debug.LogError("Can't start offline mode while connected."); return; }
            offline = value;
            if (value) { Engine.Broadcast("OnConnectedToMaster"); return; }
            if (current != null) { LeaveLocally(); Engine.Broadcast("OnLeftRoom"); }
            Engine.Broadcast("OnDisconnectedFromPhoton");
        }
    }

    /// <summary>The region is all the same on this machine.</summary>
    public static bool OverrideBestCloudServer(CloudRegionCode region) { return true; }

    public static bool ConnectToBestCloudServer(string gameVersion)
    {
        if (offline || state != ConnectionState.Disconnected)
        {
            Warn("ConnectToBestCloudServer() failed: can only connect while disconnected. State: " + connectionStateDetailed);
            return false;
        }
        state = ConnectionState.Connecting;
        detailed = PeerState.ConnectingToMasterserver;
        Later(() =>
        {
            state = ConnectionState.Connected;
            detailed = PeerState.ConnectedToMaster;
            Engine.Broadcast("OnConnectedToPhoton");
            if (state == ConnectionState.Connected && detailed == PeerState.ConnectedToMaster) JoinLobby();
        });
        return true;
    }

    /// <summary>autoJoinLobby (PUN's default): on the master server the client enters the lobby and gets the room list.</summary>
    static void JoinLobby()
    {
        detailed = PeerState.JoinedLobby;
        Engine.Broadcast("OnJoinedLobby");
        Engine.Broadcast("OnReceivedRoomListUpdate");
    }

    public static void Disconnect()
    {
        if (offline) { offlineMode = false; return; }
        if (state == ConnectionState.Disconnected || state == ConnectionState.Disconnecting) return;
        pending.Clear();
        state = ConnectionState.Disconnecting;
        detailed = PeerState.Disconnecting;
        Later(() =>
        {
            if (current != null) { LeaveLocally(); Engine.Broadcast("OnLeftRoom"); }
            state = ConnectionState.Disconnected;
            detailed = PeerState.Disconnected;
            Engine.Broadcast("OnDisconnectedFromPhoton");
        });
    }

    // ---- rooms ----
    public static Room room { get { return current; } }
    public static bool inRoom { get { return current != null && connectionStateDetailed == PeerState.Joined; } }
    public static PhotonPlayer masterClient { get { return offline ? player : current?.master; } }
    public static bool isMasterClient { get { return offline || (current != null && current.master == player); } }
    public static PhotonPlayer[] playerList { get { return current != null ? current.players.ToArray() : new PhotonPlayer[0]; } }
    public static PhotonPlayer[] otherPlayers { get { return current != null ? current.players.Where(p => !p.isLocal).ToArray() : new PhotonPlayer[0]; } }
    public static string playerName { get { return player.name; } set { player.name = value; } }
    /// <summary>The game time in seconds.</summary>
    public static double time { get { return Time.time; } }

    public static RoomInfo[] GetRoomList() { return rooms.ToArray(); }

    static bool ReadyForRoom(string operation)
    {
        if (current != null) { Debug.LogError(operation + " failed: already in a room."); return false; }
        if (offline || detailed == PeerState.ConnectedToMaster || detailed == PeerState.JoinedLobby) return true;
        Debug.LogError(operation + " failed: the client is not on the master server. Wait for OnJoinedLobby or OnConnectedToMaster.");
        return false;
    }

    public static bool CreateRoom(string roomName, RoomOptions roomOptions, TypedLobby typedLobby)
    {
        if (!ReadyForRoom("CreateRoom")) return false;
        string name = roomName ?? Guid.NewGuid().ToString();
        if (offline) { Enter(new Room(name, roomOptions), true); return true; }
        PeerState before = detailed;
        detailed = PeerState.Joining;
        Later(() =>
        {
            if (rooms.Any(r => r.name == name)) { detailed = before; Fail("OnPhotonCreateRoomFailed", 32766, "A game with the specified id already exist."); return; }
            Room created = new Room(name, roomOptions);
            rooms.Add(created);
            Enter(created, true);
        });
        return true;
    }

    public static bool JoinRoom(string roomName)
    {
        if (!ReadyForRoom("JoinRoom")) return false;
        if (offline) { Enter(new Room(roomName, null), false); return true; }
        PeerState before = detailed;
        detailed = PeerState.Joining;
        Later(() =>
        {
            Room found = rooms.FirstOrDefault(r => r.name == roomName);
            if (found == null) { detailed = before; Fail("OnPhotonJoinRoomFailed", 32758, "Game does not exist"); return; }
            if (found.maxPlayers > 0 && found.playerCount >= found.maxPlayers) { detailed = before; Fail("OnPhotonJoinRoomFailed", 32765, "Game full"); return; }
            Enter(found, false);
        });
        return true;
    }

    static void Fail(string callback, short code, string message) { Engine.Broadcast(callback, (object)new object[] { code, message }); }

    static void Enter(Room target, bool created)
    {
        player.ID = ++target.lastActorNumber;
        target.players.Add(player);
        if (target.master == null) target.master = player;
        current = target;
        detailed = PeerState.Joined;
        if (created) Engine.Broadcast("OnCreatedRoom");
        Engine.Broadcast("OnJoinedRoom");
    }

    public static bool LeaveRoom()
    {
        if (current == null) { Warn("PhotonNetwork.room is null: LeaveRoom() is not needed outside a room."); return false; }
        if (offline) { LeaveLocally(); Engine.Broadcast("OnLeftRoom"); return true; }
        if (detailed == PeerState.Leaving) return false;
        detailed = PeerState.Leaving;
        Later(() =>
        {
            LeaveLocally();
            Engine.Broadcast("OnLeftRoom");
            JoinLobby();
        });
        return true;
    }

    /// <summary>Leaving cleans up the objects instantiated over the network; an empty room closes.</summary>
    static void LeaveLocally()
    {
        foreach (GameObject go in instantiated) if (go != null) UnityEngine.Object.Destroy(go);
        instantiated.Clear();
        current.players.Remove(player);
        if (current.playerCount == 0) rooms.Remove(current);
        if (current.master == player) current.master = current.players.OrderBy(p => p.ID).FirstOrDefault();
        current = null;
        player.ID = -1;
        if (!offline) detailed = PeerState.ConnectedToMaster;
    }

    public static void SetPlayerCustomProperties(Hashtable customProperties) { player.SetCustomProperties(customProperties); }

    // ---- network objects ----
    public static GameObject Instantiate(string prefabName, Vector3 position, Quaternion rotation, int group)
    {
        return Spawn(prefabName, position, rotation, null, false);
    }
    public static GameObject Instantiate(string prefabName, Vector3 position, Quaternion rotation, int group, object[] data)
    {
        return Spawn(prefabName, position, rotation, data, false);
    }
    /// <summary>Only the master client creates scene objects; they belong to the room, not to a player.</summary>
    public static GameObject InstantiateSceneObject(string prefabName, Vector3 position, Quaternion rotation, int group, object[] data)
    {
        if (!isMasterClient) { Debug.LogError("InstantiateSceneObject(" + prefabName + ") failed: only the master client may call it."); return null; }
        return Spawn(prefabName, position, rotation, data, true);
    }

    static GameObject Spawn(string prefabName, Vector3 position, Quaternion rotation, object[] data, bool sceneObject)
    {
        if (!inRoom) { Debug.LogError("Failed to instantiate '" + prefabName + "': the client must be in a room. State: " + connectionStateDetailed); return null; }
        var prefab = Resources.Load(prefabName) as GameObject;
        if (prefab == null) { Debug.LogError("Failed to instantiate '" + prefabName + "': no prefab of that name in Resources."); return null; }
        GameObject go = null;
        PhotonView[] views = null;
        Engine.Build(() =>
        {
            go = (GameObject)UnityEngine.Object.Instantiate(prefab, position, rotation);
            views = go.GetComponentsInChildren<PhotonView>(true);
            if (views.Length == 0) views = new[] { go.AddComponent<PhotonView>() };
            foreach (PhotonView view in views)
            {
                view.viewID = ++lastViewId;
                view.ownerId = sceneObject ? 0 : player.ID;
                view.instantiationData = data;
            }
        });
        instantiated.Add(go);
        SentRpcs.Add(new SentRpc(views[0], "Instantiate", null, new object[] { prefabName, position, rotation, data }));
        go.SendMessage("OnPhotonInstantiate", new PhotonMessageInfo(player, time, views[0]), SendMessageOptions.DontRequireReceiver);
        return go;
    }

    public static void Destroy(GameObject targetGo)
    {
        if (targetGo == null) return;
        instantiated.Remove(targetGo);
        UnityEngine.Object.Destroy(targetGo);
    }

    // ---- the stand-in's own controls (not PUN API) ----
    /// <summary>Stand-in control: an RPC that went to other players (to = null: to every other player in the room).</summary>
    public class SentRpc
    {
        public readonly PhotonView view; public readonly string method; public readonly PhotonPlayer to; public readonly object[] args;
        internal SentRpc(PhotonView view, string method, PhotonPlayer to, object[] args) { this.view = view; this.method = method; this.to = to; this.args = args ?? new object[0]; }
    }
    /// <summary>Stand-in control: the RPCs sent to other players, oldest first, with the network instantiations (method
    /// "Instantiate", arguments: prefab name, position, rotation, instantiation data).</summary>
    public static readonly List<SentRpc> SentRpcs = new List<SentRpc>();

    /// <summary>Stand-in control: a remote player joins the local player's room; raises OnPhotonPlayerConnected.</summary>
    public static PhotonPlayer AddRemotePlayer(string name)
    {
        if (current == null) throw new InvalidOperationException("AddRemotePlayer: the local player is not in a room.");
        var remote = new PhotonPlayer(false, ++current.lastActorNumber, name);
        current.players.Add(remote);
        Engine.Broadcast("OnPhotonPlayerConnected", remote);
        return remote;
    }

    /// <summary>Stand-in control: a remote player leaves the room; raises OnPhotonPlayerDisconnected. As in PUN, when the master
    /// client leaves, the one who joined first after it is made master (OnMasterClientSwitched) before that.</summary>
    public static void RemoveRemotePlayer(PhotonPlayer remote)
    {
        if (current == null || remote == null || remote.isLocal || !current.players.Contains(remote)) return;
        if (current.master == remote)
        {
            current.master = current.players.Where(p => p != remote).OrderBy(p => p.ID).First();
            Engine.Broadcast("OnMasterClientSwitched", current.master);
        }
        current.players.Remove(remote);
        Engine.Broadcast("OnPhotonPlayerDisconnected", remote);
    }

    /// <summary>Stand-in control: a room that other players made, listed in the lobby; the first of them is its master client.</summary>
    public static Room AddRemoteRoom(string name, int maxPlayers, params string[] playerNames)
    {
        var made = new Room(name, new RoomOptions { maxPlayers = (byte)maxPlayers });
        foreach (string playerName in playerNames) made.players.Add(new PhotonPlayer(false, ++made.lastActorNumber, playerName));
        made.master = made.players.FirstOrDefault();
        rooms.Add(made);
        return made;
    }
}

/// <summary>PUN's extension methods in the global namespace.</summary>
public static class Extensions
{
    /// <summary>True when the squared distance between the two is below sqrMagnitudePrecision.</summary>
    public static bool AlmostEquals(this Vector3 target, Vector3 second, float sqrMagnitudePrecision)
    {
        return (target - second).sqrMagnitude < sqrMagnitudePrecision;
    }

    /// <summary>True when the angle between the two (degrees) is below maxAngle.</summary>
    public static bool AlmostEquals(this Quaternion target, Quaternion second, float maxAngle)
    {
        return Quaternion.Angle(target, second) < maxAngle;
    }

    public static PhotonView GetPhotonView(this GameObject go) { return go.GetComponent<PhotonView>(); }
}
