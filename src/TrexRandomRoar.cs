/*
 * Fires the animator's TriggerRoar at random intervals, first after 10 to 29 seconds and then
 * every 30 to 44, and plays the audio when TrexScreamOutLoud is invoked.
 */
using UnityEngine;

public class TrexRandomRoar : MonoBehaviour
{
    public Transform trLookAt;
    AudioSource asource;
    bool bRoarIsPlaying;
    float fLastTimeWeRoared;
    float fLastRoarStopped;
    int iNextTimeToRoar = 20;

	// Use this for initialization
	void Start ()
    {
        asource = GetComponent<AudioSource>();
        // The seed mixes the object's name hash with the current tick count, truncated to int.
        Random.seed = Animator.StringToHash(name) + (int)System.DateTime.Now.Ticks;
        iNextTimeToRoar = Random.Range(10, 30);
        fLastTimeWeRoared = Time.time;
	}
	
	// Update is called once per frame
	void Update ()
    {
        if (Time.time - fLastTimeWeRoared > iNextTimeToRoar)
        {
            GetComponent<Animator>().SetTrigger("TriggerRoar");
            fLastTimeWeRoared = Time.time;
            iNextTimeToRoar = Random.Range(30, 45);
        }
        else
        {
            if (asource != null && !asource.isPlaying)
            {
                
            }
        }
	}

    void TrexScreamOutLoud()
    {
        if (asource != null)
            asource.Play();
    }
}
