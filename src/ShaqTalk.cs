/*
 * Runs a one-time talking sequence. More than ten seconds after Start, Update launches
 * StartShaqTalking, which fires the Animator's "starttalking" trigger and plays asrc fDelay
 * seconds later. While OVRManager reports its HSW display, Update dismisses it and skips the timer
 * for that frame.
 */
using UnityEngine;
using System.Collections;

public class ShaqTalk : MonoBehaviour {
	private bool bTimeToStartTalking = false;	
	public AudioSource asrc;
	public float fDelay = 0;
	float fTimeToStart;
	// Use this for initialization
	void Start () 
	{
		fTimeToStart = Time.time;
	}
	
	public void TalkingSoundOn()
	{
	}
	
	
	
	private IEnumerator StartShaqTalking()
	{
		this.GetComponent<Animator>().SetTrigger("starttalking");
		yield return new WaitForSeconds(fDelay);
		asrc.Play();
	}
	// Update is called once per frame
	void Update () {
		if(OVRManager.isHSWDisplayed)
		{
			OVRManager.DismissHSWDisplay();
			return;
		}
		if(!bTimeToStartTalking)
		{
			if(Time.time - fTimeToStart > 10.0f)
			{
				// Setting the flag first ensures the coroutine is started only once.
				bTimeToStartTalking = true;
				StartCoroutine(StartShaqTalking());
			}
		}
	}
}
