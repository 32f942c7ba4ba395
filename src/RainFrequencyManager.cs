/*
 * Schedules shared rain. Once the local avatar is ready and both room flags are set, the master
 * client rolls 1 to 100 against OddsOfRain every 5 minutes. On a hit it waits a random whole
 * number of minutes, up to MinutesUntilRainStarts, then calls MakeItRain on every client through
 * the router. StartRain fades particles and volume in and holds them. StopRain fades them out,
 * waits, and restarts the scheduler.
 */
using System.Collections;
using UnityEngine;

public class RainFrequencyManager : MonoBehaviour
{
	public int OddsOfRain;
	public int MinutesUntilRainStarts;
	public float SecondsItRainsPlusThirty;
	public ParticleSystem rainrain;
	public AudioSource rainsound;
	// Use this for initialization
	void Start () 
	{
		StartCoroutine(RainManager());
	}

	private IEnumerator RainManager()
	{
		while(Hotspot.hotSunavi == null)
		{
			yield return new WaitForSeconds(0.1f);
		}
		while(!Hotspot.hotSunavi.bInitialized)
		{
			yield return new WaitForSeconds(0.1f);
		}
		while(!Hotspot.bInRoom)
		{
			yield return new WaitForSeconds(0.1f);
		}
		while(!PhotonNetwork.inRoom)
		{
			yield return new WaitForSeconds(0.1f);
		}
		if(PhotonNetwork.isMasterClient && rainrain!=null && rainsound != null && OddsOfRain > 0)
		{
			UnityEngine.Random.seed = (int)(Animator.StringToHash(Hotspot.hotSunavi.name) + System.DateTime.Now.Ticks);
			
			while(OddsOfRain > 0)
			{
				int iOddsOfRain = UnityEngine.Random.Range(1, 101);
				// Example: OddsOfRain 30 rains on rolls 1 to 30, a 30% chance per try; a value of
				// 100 or more always rains.
				if(OddsOfRain >= iOddsOfRain)
				{
					Debug.LogWarning("got my rain at " + System.DateTime.Now);
					int TimetillRains = 0;
					if(MinutesUntilRainStarts > 0)
					{
						TimetillRains = UnityEngine.Random.Range(0, MinutesUntilRainStarts + 1);
					}
					
					if(TimetillRains > 0)
					{
						Debug.LogWarning("sleeping " + (TimetillRains*60f) + " seconds until it rains at " + System.DateTime.Now);
						yield return new WaitForSeconds((TimetillRains*60f));
					}
					else
					{
						Debug.LogWarning("starting rain routine immediately at " + System.DateTime.Now);
					}
					
					if(!rainrain.transform.parent.gameObject.activeSelf)
					{
						rainrain.transform.parent.gameObject.SetActive(true);
					}
					// Rain lasts a random 30 to SecondsItRainsPlusThirty seconds. The fixed 60 is
					// the pause before the scheduler runs again.
					float fRainForSeconds = UnityEngine.Random.Range(30f, SecondsItRainsPlusThirty);
					float fStopRainingForSeconds = 60f;
					Hotspot.Router.RPC("MakeItRain", PhotonTargets.All, fRainForSeconds, fStopRainingForSeconds);
					break;
				}
				else
				{
					Debug.LogWarning("entering long sleep between rains at " + System.DateTime.Now);
					yield return new WaitForSeconds(5*60f);
				}
			}
		}
	}
	
	public IEnumerator StartRain(float fRainForSeconds, float fSecondsUntilItRainsAgain)
	{
		if(OddsOfRain > 0)
		{
			rainrain.maxParticles = 0;
			rainsound.volume = 0.0f;
			float fRainVolumeDelta = 0.005f;
			
			// Ramps up in 0.1 s steps, adding 100 particles and 0.005 volume per step. Reaching
			// 20000 particles takes 200 steps, about 20 s, and reaching 0.1 volume takes about 20
			// steps.
			while(rainrain.maxParticles < 20000 || rainsound.volume < 0.1f)
			{
				if(rainrain.maxParticles < 20000)
				{
					rainrain.maxParticles += 100;
				}
				if(rainsound.volume < 0.1f)
				{
					rainsound.volume += fRainVolumeDelta;
				}
				yield return new WaitForSeconds(0.1f);
			}
			yield return new WaitForSeconds(fRainForSeconds);
			
			StartCoroutine(StopRain(fSecondsUntilItRainsAgain));
		}
	}
	
	public IEnumerator StopRain(float fSecondsUntilItRainsAgain)
	{
		float fRainVolumeDelta = 0.005f;
		while(rainrain.maxParticles > 0 || rainsound.volume > 0f)
		{
			if(rainrain.maxParticles >= 100)
			{
				rainrain.maxParticles -= 100;
			}
			
			if(rainsound.volume > fRainVolumeDelta)
			{
				rainsound.volume -= fRainVolumeDelta;
			}
			yield return new WaitForSeconds(0.1f);
			
			// The loop stops as soon as either value empties; the lines after it force both to
			// zero and hide the rain object.
			if(rainrain.maxParticles <= 0 ||  rainsound.volume <= 0f)
			{
				break;
			}
		}
		
		rainrain.maxParticles = 0;
		rainsound.volume = 0.0f;
		rainrain.transform.parent.gameObject.SetActive(false);
		yield return new WaitForSeconds(fSecondsUntilItRainsAgain);
		
		// Restarting RainManager repeats the readiness waits and the master-client check, so only
		// the master schedules the next rain.
		StartCoroutine(RainManager());
	}

	// Update is called once per frame
	void Update () 
	{
	}

}
