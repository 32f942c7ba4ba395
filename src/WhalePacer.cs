/*
 * Keeps a whale's jump in step across networked players. Once the Hotspot agent is initialized,
 * only the master client starts a loop that sends the WhaleMaster RPC to all clients every
 * StartTime seconds; other clients just mark themselves started. StartWhaleJourney resets the
 * whale to its captured pose and restarts the animation, and SplashPlay plays its audio.
 */
using UnityEngine;
using System.Collections;

public class WhalePacer : MonoBehaviour
{
    public float StartTime;
    AudioSource asource;
    bool bMasterOrStarted;
    Animator myanim;

    public Vector3 OriginalPosition;
    public Quaternion OriginalRotation;

	// Use this for initialization
    IEnumerator Start()
    {
        // Components and the starting pose are read one frame after start, so StartWhaleJourney
        // resets to that later pose.
        yield return 0;
        myanim = GetComponent<Animator>();
        asource = GetComponent<AudioSource>();
        myanim.enabled = true;

        OriginalPosition = transform.position;
        OriginalRotation = transform.rotation;
	}
	
	// Update is called once per frame
	void Update ()
    {
        if (!bMasterOrStarted && Hotspot.hotSunavi != null && Hotspot.hotSunavi.bInitialized)
        {
            if (!PhotonNetwork.isMasterClient)
            {
                bMasterOrStarted = true;
            }
            else
            {
                StartCoroutine(MoveWhale());
                bMasterOrStarted = true;
            }
        }
	}

    public void StartWhaleJourney()
    {
        myanim.PlayInFixedTime(0);
        myanim.enabled = false;
        GetComponentInChildren<SkinnedMeshRenderer>().enabled = false;

        // try to fix it, the whale disappearing
        myanim.PlayInFixedTime(0);
        transform.position = OriginalPosition;
        transform.rotation = OriginalRotation;

        myanim.enabled = true; 
        GetComponentInChildren<SkinnedMeshRenderer>().enabled = true;
    }

    IEnumerator MoveWhale()
    {
        while(true)
        {
            // Checked on every pass, so a loop running on a client that is no longer master stops
            // sending.
            if (PhotonNetwork.inRoom && PhotonNetwork.isMasterClient)
            {
                Hotspot.Router.RPC("WhaleMaster", PhotonTargets.All);
            }
              
            yield return new WaitForSeconds(StartTime);
        }
    }

    public void SplashPlay()
    {
        if(asource != null)
        {
            if(asource != null)
                asource.Play();
        }
    }
}
