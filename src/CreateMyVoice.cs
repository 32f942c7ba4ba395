/*
 * Once the Photon connection is up and the voice client has joined, it instantiates the network
 * object "VoiceTalkerTest" at the origin and names it MyName. Update checks this every frame until
 * it happens.
 */
using UnityEngine;

public class CreateMyVoice : MonoBehaviour {
    // Use this for initialization
    public string MyName;
    /// <summary>
    /// Makes the voice object get instantiated only once.
    /// </summary>
    private bool bInstantiated = false;
	void Start ()
    {
	    }

	// Update is called once per frame
	void Update () {
        if ((PhotonNetwork.connectionState == ConnectionState.Connected) && (PhotonVoiceNetwork.ClientState == ExitGames.Client.Photon.LoadBalancing.ClientState.Joined))
        {
            if (!bInstantiated)
            {
                bInstantiated = true;
                GameObject ourmic = PhotonNetwork.Instantiate("VoiceTalkerTest", Vector3.zero, Quaternion.identity, 0);
                ourmic.name = MyName;
            }
        }
	}
}
