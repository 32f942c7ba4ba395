using UnityEngine;

/// <summary>
/// Setting SimulatePhonePickup in the inspector fires one pickup and clears itself.
/// </summary>
public class AnswerThePhone : MonoBehaviour {
    public bool SimulatePhonePickup = false;
	// Use this for initialization
	void Start () {
	}
	// Update is called once per frame
	void Update () {
        if (SimulatePhonePickup)
        {
            SimulatePhonePickup = false;
            PickupPhone();
        }
	}

    public void PickupPhone()
    {
        // No-op until the local avatar exists.
        if (Hotspot.hotSunavi != null)
        {
            Hotspot.hotSunavi.AnswerThePhone();
        }
    }
}
