/*
 * Alternates a light between dark phases and strobing phases of random length, toggling it at most
 * every fBlinkDuration seconds while strobing.
 */
using UnityEngine;

public class DiscoLight : MonoBehaviour {

	public float fBlinkDuration = 0.03f;
	public float fOnMinDuration = 5.0f;
	public float fOnMaxDuration = 5.0f;
	public float fOffMinDuration = 5.0f;
	public float fOffMaxDuration = 5.0f;

	private float fNextStrobeEvent;
	private float fNextOnOffEvent;
	private bool bStrobing = false;
	private bool bLightOn = false;

	void Start()
	{
		// Begins in a dark phase but leaves the Light's enabled state as it is until the first
		// toggle.
		fNextOnOffEvent = Time.time + Random.Range(fOffMinDuration, fOffMaxDuration);
	}

	void Update()
	{
		if (Time.time >= fNextOnOffEvent)
		{
			bStrobing = !bStrobing;
			if (bStrobing)
			{
				Debug.Log("Strobing on...");
				
				fNextOnOffEvent = Time.time + Random.Range(fOnMinDuration, fOnMaxDuration);
				// Zero makes the first blink happen on this same frame.
				fNextStrobeEvent = 0;
			}
			else
			{
				Debug.Log("Strobing off...");
				
				fNextOnOffEvent = Time.time + Random.Range(fOffMinDuration, fOffMaxDuration);

				bLightOn = false;
				gameObject.GetComponent<Light>().enabled = bLightOn;
			}
		}
		
		if (bStrobing  &&  Time.time >= fNextStrobeEvent)
		{
			bLightOn = !bLightOn;

			gameObject.GetComponent<Light>().enabled = bLightOn;
			// Checked once per frame, so at frame times longer than 0.03 s the blink rate follows
			// the frame rate.
			fNextStrobeEvent = Time.time + fBlinkDuration;
		}

	}
}
