/*
 * Shows whether a headset is connected, checking once at start and again each time the on-screen
 * Detect button is pressed.
 */
using UnityEngine;
using JsonFx.Json;

public class Test : MonoBehaviour
{
	bool headsetConnected;

	// Use this for initialization
	void Start ()
    {
        headsetConnected = DetectHeadset.Detect();
	}

    void OnGUI()
    {
        GUI.Label(new Rect(10, Screen.height - 40, 500, 50), "headset connected: " + headsetConnected.ToString());
        if (GUI.Button(new Rect(Screen.width - 150, 150, 150, 50), "Detect"))
            headsetConnected = DetectHeadset.Detect();
    }
}
