/*
 * Marks a navigation destination with this object's child renderers and survives scene loads.
 * While the marker is shown, it turns to face the main camera around the vertical axis only.
 */
using UnityEngine;

public class DestinationTarget : MonoBehaviour {

    bool bTracking = false;

	// Use this for initialization
	void Start () 
	{

        DontDestroyOnLoad(this);

	}
	
	// Update is called once per frame
	void Update()
	{
        if (bTracking && transform != null && Camera.main != null)
        {
            // The object's own y is kept in the look target, so it only yaws.
            transform.LookAt(new Vector3(Camera.main.transform.position.x, transform.position.y, Camera.main.transform.position.z));
        }
	}

    /// <summary>
    /// Every direct child must have a Renderer. When shown, the marker casts down from 2 units
    /// above vDest against the layer mask and sits 0.02 units above the hit. On a miss, or when
    /// hidden, it is placed at vDest.
    /// </summary>
    public void ShowTarget(Vector3 vDest, bool bShow)
    {
        bTracking = bShow;

        Vector3 vPlacement = vDest;
        foreach (Transform child in transform)
        {
            child.gameObject.GetComponent<Renderer>().enabled = bShow;
        }

        if (bShow)
        {
            //handle floating islands?
            vPlacement = new Vector3(vDest.x, vDest.y + 2f, vDest.z); //start a lil above so we raycast successfully.
            RaycastHit hit;

            int layerMask = 263168;
            if (Physics.Raycast(vPlacement, Vector3.down, out hit, float.PositiveInfinity, layerMask))
            {
                vPlacement = new Vector3(hit.point.x, hit.point.y + 0.02f, hit.point.z);
            }
        }

        transform.position = vPlacement;
    }
}
