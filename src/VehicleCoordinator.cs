/*
 * Ties a networked vehicle to the SurrealNavAgent whose name appears in the vehicle's name. Each
 * frame it pins that agent to the spawn point, unless the agent is the Hotspot agent. The
 * vehicle's name comes from the first item of the Photon instantiation data, so the name match in
 * Update relies on OnPhotonInstantiate. Copies owned by other clients have FlyingDroneScript
 * disabled.
 */
using UnityEngine;
using Photon;

public class VehicleCoordinator : Photon.MonoBehaviour
{
    public Transform spawnPoint;
    public SurrealNavAgent sunavi;

    // Use this for initialization
    void Awake ()
    {
        if (photonView.isMine)
        {

        }
        else
        {
            FlyingDroneScript fScript = GetComponent<FlyingDroneScript>();
            if (fScript != null)
                fScript.enabled = false;
        }
	}

    void Start()
    {
    }

	// Update is called once per frame
	void Update ()
    {
        // Nothing happens until the Hotspot agent exists and reports itself initialized.
        if (Hotspot.hotSunavi == null)
            return;

        if (!Hotspot.hotSunavi.bInitialized)
            return;

        if (sunavi == null)
        {
            SurrealNavAgent[] snt = FindObjectsOfType<SurrealNavAgent>();
            foreach (SurrealNavAgent saingle in snt)
            {
                if (name.Contains(saingle.name))
                {
                    sunavi = saingle;
                    sunavi.bInVehicle = true;
                    break;
                }
            }
        }
        else
        {
            if (spawnPoint != null)
            {
                if (sunavi.bInVehicle && sunavi != Hotspot.hotSunavi)
                {
                    sunavi.transform.position = spawnPoint.position;
                    sunavi.transform.rotation = spawnPoint.rotation;
                }
            }
        }
	}

    void OnPhotonInstantiate(PhotonMessageInfo phinfo)
    {
        if (phinfo != null)
        {
            object[] datoles = gameObject.GetPhotonView().instantiationData;
            if (datoles != null)
            {
                if (datoles.Length > 0)
                {
                    name = (string)datoles[0];
                }
            }
        }
    }
}
