/*
 * Animates a loading wheel by swapping the renderer's texture every fTimeBetweenFrames seconds,
 * except in the logoplayer scene.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class VRLoadingWheel : MonoBehaviour
{
    public List<Texture2D> WheelTextures;
    public float fTimeBetweenFrames = 0.075f;

    // Use this for initialization
    void Start ()
    {
        if (Application.loadedLevelName.ToLower() != "logoplayer")
            StartCoroutine(VRWheelLoader());
	}

    IEnumerator VRWheelLoader()
    {
        int i = 0;
        while (true)
        {
            // Cycles through the first five textures only, so the list needs at least five. For
            // example, i = 7 shows index 2.
            int iImageIndex = i % 5;
            i++;
            GetComponent<Renderer>().material.mainTexture = WheelTextures[iImageIndex];
            yield return new WaitForSeconds(fTimeBetweenFrames);
        }
    }
}
