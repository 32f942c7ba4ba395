/*
 * Shows the target-practice tutorial panel once per device. It polls every 0.1 s until
 * Hotspot.hotSunavi exists and is initialized. If the "TutorialSeenTarget" preference is missing,
 * it sets it, places this renderer in front of the player and shows it for 10 seconds.
 */
using UnityEngine;
using System.Collections;

public class CheckTargetPracticeTutorialRequirement : MonoBehaviour
{
    public PelriRa.Menu menu;

	// Use this for initialization
	void Start () {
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
        if (!PlayerPrefs.HasKey("TutorialSeenTarget"))
        {
            PlayerPrefs.SetString("TutorialSeenTarget", "true");
            // The panel sits 2.4 units ahead when mode 0 was chosen and 4 units ahead otherwise.
            float fForwardDistance = (MonoOrStereoCardboard.iCardboardModeChosen == 0) ? 2.4f : 4f;
            this.transform.position = Hotspot.hotSunavi.transform.position + (Hotspot.hotSunavi.transform.forward * fForwardDistance) + (Hotspot.hotSunavi.transform.up * 1.9f);
            // Faces the panel back toward the player.
            this.transform.rotation = Quaternion.LookRotation(-Hotspot.hotSunavi.transform.forward);
            GetComponent<Renderer>().enabled = true;
            yield return new WaitForSeconds(10f);
            GetComponent<Renderer>().enabled = false;
        }
    }
	// Update is called once per frame
	void Update () {
	}
}
