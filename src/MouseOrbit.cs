/*
 * Freezes the attached Rigidbody's rotation at start, if the object has one.
 */
using UnityEngine;

public class MouseOrbit : MonoBehaviour
{
    // Use this for initialization
    private void Start()
    {
        if (GetComponent<Rigidbody>())
        {
            GetComponent<Rigidbody>().freezeRotation = true;
        }
    }
}
