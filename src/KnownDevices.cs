using UnityEngine;

public class KnownDevices : MonoBehaviour
{
    // Use this for initialization
    void Start()
    {
        // Logs every microphone name Unity reports; nothing is logged when there are none.
        foreach (string device in Microphone.devices)
        {
            Debug.Log("Name: " + device);
        }
    }

    // Update is called once per frame
    void Update()
    {

    }
}
