/*
 * Shows the webcam feed as this object's material texture once webcam permission is granted, and
 * stops the camera when the object is destroyed.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class RecursiveMovie : MonoBehaviour
{
    WebCamTexture webcamTexture;
    bool bWebCamPlaying;

    // Use this for initialization
    void Start()
    {

    }

    // Update is called once per frame
    void Update()
    {

    }

    void OnDestroy()
    {
        if (bWebCamPlaying)
        {
            bWebCamPlaying = false;
            webcamTexture.Stop();
        }

    }

    IEnumerator StartWebcamMovie()
    {
        yield return Application.RequestUserAuthorization(UserAuthorization.WebCam);

        // A denied request leaves bWebCamPlaying false, so OnDestroy has nothing to stop.
        if (Application.HasUserAuthorization(UserAuthorization.WebCam))
        {
            bWebCamPlaying = true;
            webcamTexture = new WebCamTexture();
            GetComponent<Renderer>().material.mainTexture = webcamTexture;
            webcamTexture.Play();
        }
    }

}
