// Stand-in for Photon Voice (PUN add-on, early 1.x): PhotonVoiceNetwork, PhotonVoiceRecorder, PhotonVoiceSpeaker, and the
// LoadBalancing ClientState they report. Plain: no sound is recorded or played and no voice arrives; a recorder in transmit mode
// counts as transmitting (no voice detection). Connect() connects to the voice master server at once; from the next frame the
// voice client is in PUN's room whenever PUN is (Joined), and leaves with it.
using ExitGames.Client.Photon.LoadBalancing;
using UnityEngine;

namespace ExitGames.Client.Photon.LoadBalancing
{
    public enum ClientState { Uninitialized, ConnectedToMaster, Joined, Disconnected }
}

public static class PhotonVoiceNetwork
{
    static int connectFrame;

    static PhotonVoiceNetwork()
    {
        Engine.ResetHooks += () => ClientState = ClientState.Uninitialized;
        Engine.PhysicsStep += Step;
    }

    public static ClientState ClientState { get; private set; }

    public static bool Connect()
    {
        ClientState = ClientState.ConnectedToMaster;
        connectFrame = Time.frameCount;
        return true;
    }

    public static void Disconnect() { ClientState = ClientState.Disconnected; }

    static void Step()
    {
        if (ClientState == ClientState.ConnectedToMaster && PhotonNetwork.inRoom && Time.frameCount > connectFrame) ClientState = ClientState.Joined;
        else if (ClientState == ClientState.Joined && !PhotonNetwork.inRoom) ClientState = ClientState.ConnectedToMaster;
    }
}

public class PhotonVoiceRecorder : MonoBehaviour
{
    public bool Transmit;
    /// <summary>Without voice detection the recorder sends whenever transmit mode is on.</summary>
    public bool IsTransmitting { get { return Transmit; } }

    public void Awake() { }
    public void SetTransmitMode(bool transmit) { Transmit = transmit; }
}

public class PhotonVoiceSpeaker : MonoBehaviour
{
    public bool IsPlaying { get { return false; } }
    /// <summary>When voice last arrived (Time.time); 0: never.</summary>
    public float LastRecvTime { get { return 0f; } }
}
