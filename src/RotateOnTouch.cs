using UnityEngine;

public class RotateOnTouch : MonoBehaviour
{

    // Use this for initialization
    void Start()
    {

    }

    // Update is called once per frame
    void Update()
    {

    }

    /// <summary>
    /// Each trigger entry turns the object half a turn about world up, so two entries bring it
    /// back.
    /// </summary>
    void OnTriggerEnter(Collider other)
    {
        Debug.LogWarning("collider " + other + " entered our space at " + System.DateTime.Now);
        this.transform.Rotate(Vector3.up, 180);
    }
}
