/*
 * Picks the camera rig among this object's children on Awake. It uses the same rule as the
 * avatar-selection setup: native VR or no mode chosen (-1) keeps OVRCameraRig, and anything else
 * keeps CardboardMain. Choosing Cardboard sets the static bCardboard, which the logo scene reads.
 */
using UnityEngine;

public class CardboardDecide : MonoBehaviour {
	// Use this for initialization
    void Awake()
    {
        if ((UnityEngine.VR.VRSettings.enabled) || (MonoOrStereoCardboard.iCardboardModeChosen == -1))
        {
            transform.Find("CardboardMain").gameObject.SetActive(false);
        }
        else
        {
            transform.Find("OVRCameraRig").gameObject.SetActive(false);
            bCardboard = true;
            transform.Find("CardboardMain").GetComponent<Cardboard>().VRModeEnabled = MonoOrStereoCardboard.UserChoseCardboard();
            // If the Cardboard rig is used without the user choosing Cardboard, head view is
            // recentered and head position and rotation tracking are turned off.
            if (!MonoOrStereoCardboard.UserChoseCardboard())
            {
                Cardboard.SDK.Recenter();
                transform.Find("CardboardMain").GetComponentInChildren<CardboardHead>().trackPosition = false;
                transform.Find("CardboardMain").GetComponentInChildren<CardboardHead>().trackRotation = false;
            }
        }
    }
    void Start () {
	}
	
	// Update is called once per frame
	void Update () {
	
	}
    /// <summary>
    /// Shared by all scenes. It is only ever set to true here.
    /// </summary>
    public static bool bCardboard = false;
}
