/*
 * Makes this object flicker like a projector beam by switching its renderer on and off after short
 * random delays; each time it turns on, it shows one of the four assigned textures picked at
 * random.
 */
using UnityEngine;
using System.Collections.Generic;

public class MovieProjectorFlicker : MonoBehaviour {

    private float timeOn;

    public Texture2D LightFade1;
    public Texture2D LightFade2;
    public Texture2D LightFade3;
    public Texture2D LightFade4;

    private List<Texture2D> myLightFlickers;

   

    bool bEnabled = false;

    void Awake() {
        timeOn = Time.time;
    }

    void Start() {
        myLightFlickers = new List<Texture2D>();
        myLightFlickers.Add(LightFade1);
        myLightFlickers.Add(LightFade2);
        myLightFlickers.Add(LightFade3);
        myLightFlickers.Add(LightFade4);
    }
	
    
	// Update is called once per frame
	void Update ()
    {
        // The delay is 1–10 frames' worth of deltaTime, re-rolled every frame, counted from the last
        // toggle.
        float flickerDelay = (UnityEngine.Random.Range(1f, 10f)) * Time.deltaTime;
        
        if (Time.time > timeOn + flickerDelay)
        {
            gameObject.GetComponent<Renderer>().enabled = bEnabled;

            // bEnabled was just applied, so a new texture is chosen only on the toggle that shows
            // the renderer.
            if (bEnabled)
            {
                int rand = UnityEngine.Random.Range(0, myLightFlickers.Count);
                gameObject.GetComponent<Renderer>().material.mainTexture = myLightFlickers[rand];
            }

            bEnabled = !bEnabled;
            timeOn = Time.time;

        }

	}
}
