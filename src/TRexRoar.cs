/*
 * Plays the roar sound when TrexScreamOutLoud is invoked and watches for the audio to end; ten
 * seconds after it stops, unused assets are freed and the demoend scene loads, unless the current
 * scene name contains "dragons".
 */
using UnityEngine;

public class TRexRoar : MonoBehaviour
{
    AudioSource asource;
    bool bRoarIsPlaying;
    float fTimeRoarStopped;

	// Use this for initialization
	void Start ()
    {
        asource = GetComponent<AudioSource>();
	}
	
	// Update is called once per frame
	void Update ()
    {
        if (bRoarIsPlaying)
        {
            if (!asource.isPlaying)
            {
                Debug.LogWarning("roaring stopped at " + System.DateTime.Now);
                bRoarIsPlaying = false;
                fTimeRoarStopped = Time.time;
            }
        }
        else
        {
            // fTimeRoarStopped stays 0 until a roar has finished, so the countdown cannot start
            // before the first roar.
            if (fTimeRoarStopped != 0 && Time.time - fTimeRoarStopped > 10 && !Application.loadedLevelName.ToLower().Contains("dragons"))
            {
                Resources.UnloadUnusedAssets();
                Application.LoadLevel("demoend");
            }
        }
	}

    void TrexScreamOutLoud()
    {
        if (asource != null)
        {
            asource.Play();
            bRoarIsPlaying = true;
            GetComponent<Animator>().SetInteger("Random_Roar", 0);
        }       

    }
}
