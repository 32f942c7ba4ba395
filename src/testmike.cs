using UnityEngine;

public class testmike : MonoBehaviour
{
    public Transform voiceController;
    bool bDone;
	// Use this for initialization
	void Awake ()
    {
	    
	}

	// Update is called once per frame
	void Update ()
    {
	    // Runs once on the first frame and keeps this object alive across scene loads.
	    if(!bDone)
        {
            bDone = true;
            DontDestroyOnLoad(this);
        }
	}
}
