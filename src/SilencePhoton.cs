using UnityEngine;

public class SilencePhoton : MonoBehaviour {

	// Use this for initialization
	void Start () {
		
	}
	
	// Update is called once per frame
	void Update () {
		// Checked every frame, so both Photon and voice connections are dropped repeatedly for as
		// long as a level whose name contains "dragon" is loaded.
		if(Application.loadedLevelName.ToLower().Contains("dragon"))
		{
			PhotonNetwork.Disconnect();
			PhotonVoiceNetwork.Disconnect();
		}
	}
}
