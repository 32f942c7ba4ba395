/*
 * Disables this object's AudioSource, polling each frame until the component exists.
 */
using UnityEngine;

public class MovieSilencer : MonoBehaviour
{
	AudioSource asource;
	bool bSoundOn = true;
    // Use this for initialization
    void Start()
    {
    }

	void Update()
	{
		if (bSoundOn && asource == null)
		{
			asource = GetComponent<AudioSource>();
			if(asource!=null)
			{
				asource.enabled = false;
			}
		}
	}
}
