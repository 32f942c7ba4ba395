/*
 * Shows a start-up tutorial panel whose texture depends on the viewing mode, once per mode and
 * device. Start picks the texture and preference key, and ShowTutorial waits for an initialized
 * player agent. If the key is unset, ShowTutorial saves it and shows the panel in front of the
 * player for 10 seconds.
 */
using UnityEngine;
using System.Collections;

public class CheckTutorialRequirement : MonoBehaviour
{
    public Texture2D gear_tutorial;
    public Texture2D android_tutorial;
    public Texture2D cardboard_tutorial;
    /// <summary>
    /// The key becomes "TutorialSeenCardboard" or "TutorialSeenAndroid", or stays "TutorialSeen"
    /// for the Gear path, so each mode keeps its own seen flag.
    /// </summary>
    private string stutorialName = "TutorialSeen";
	// Use this for initialization
	void Start () {
        // The order matters: Cardboard is checked first, then mode 0, then the Android platform.
        // Other platforms keep the material's texture and the plain key.
        if (MonoOrStereoCardboard.UserChoseCardboard())
        {
            GetComponent<Renderer>().material.mainTexture = cardboard_tutorial;
            stutorialName += "Cardboard";
        }
        else if (MonoOrStereoCardboard.iCardboardModeChosen == 0)
        {
            GetComponent<Renderer>().material.mainTexture = android_tutorial;
            stutorialName += "Android";
        }
        else if (Application.platform == RuntimePlatform.Android)
        {
            GetComponent<Renderer>().material.mainTexture = gear_tutorial;
        }
        StartCoroutine(ShowTutorial());
	}
    IEnumerator ShowTutorial()
    {
        yield return 0;
        while (Hotspot.hotSunavi == null)
        {
            yield return new WaitForSeconds(0.1f);
        }
        while (!Hotspot.hotSunavi.bInitialized)
        {
            yield return new WaitForSeconds(0.1f);
        }
        float fForwardDistance = (MonoOrStereoCardboard.iCardboardModeChosen == 0) ? 2.4f : 4f;
        // The flag is checked only after the agent is ready, and it is saved before the panel
        // appears.
        if (PlayerPrefs.HasKey(stutorialName)) yield break;
        PlayerPrefs.SetString(stutorialName, "true");
        this.transform.position = Hotspot.hotSunavi.transform.position + (Hotspot.hotSunavi.transform.forward * fForwardDistance) + (Hotspot.hotSunavi.transform.up * 1.9f);
        this.transform.rotation = Quaternion.LookRotation(-Hotspot.hotSunavi.transform.forward);
        GetComponent<Renderer>().enabled = true;
        yield return new WaitForSeconds(10f);
        GetComponent<Renderer>().enabled = false;
    }
	// Update is called once per frame
	void Update () {
	}
}
