/*
 * On the master client, or a client with no master, asks every player in the Photon room to play
 * this object's clip again and again through the HornMaster RPC. This starts once the local avatar
 * is initialized, the scene transition is gone and initialDelay has passed.
 */
using UnityEngine;
using System.Collections;

public class RandomSoundPlayer : MonoBehaviour 
{
	public float initialDelay;
	AudioSource audioSource;
	
	public float minSecondsBetweenSounds = 3f;
	public float maxSecondsBetweenSounds = 10f;
	
	public void Awake()
	{
		audioSource = GetComponent<AudioSource>();
	}
	
	void Start()
	{
		StartCoroutine( MainRoutine() );
	}
	
	public IEnumerator MainRoutine()
	{
		// The master check runs only once, at Start.
		if (PhotonNetwork.isMasterClient || null == PhotonNetwork.masterClient)
		{
			while (true)
			{
				if (null != Hotspot.hotSunavi && Hotspot.hotSunavi.bInitialized && Surreal.t2dTransitionBackground == null)
				{
					break;
				}
				yield return new WaitForSeconds(0.1f);
			}
			yield return new WaitForSeconds( initialDelay );
		
			while(true)
			{
				if (PhotonNetwork.inRoom)
				{
					Hotspot.Router.RPC("HornMaster",PhotonTargets.All,audioSource.clip.name);
				}
				float timeToWait = audioSource.clip.length + Random.Range(minSecondsBetweenSounds,maxSecondsBetweenSounds);
				
				yield return new WaitForSeconds(timeToWait);
			}
		}
	}
					
	public void PlayOurSound()
	{
			audioSource.Play();
	}
}
