/*
 * Recenters the VR pose once after the scene starts. It recenters immediately when no position
 * tracker is present; otherwise it waits until the main camera has settled near its parent.
 * bRecentred blocks further recentering from Update after the first.
 */
using UnityEngine;
using VR = UnityEngine.VR;

public class ManageOVRCameraPose : MonoBehaviour
{
    public bool bRecentred = false;
	void Start()
	{
        if (OVRManager.display != null && !OVRManager.tracker.isPresent)
        {
            OVRManager.display.RecenterPose();
        }
	}

    void Update()
    {
        if (!bRecentred && OVRManager.display != null)
        {
            if (OVRManager.tracker.isPresent)
            {
                RecenterCameraWhenTracked();
            }
            else
            {
                bRecentred = true;
                OVRManager.display.RecenterPose();
            }
        }
    }

    void RecenterCameraWhenTracked()
    {
        Transform visibleTr = Camera.main.transform;
        if (visibleTr != null)
        {
            float fHeadRotDeltas = Quaternion.Angle(visibleTr.rotation, visibleTr.parent.rotation);
            float fHeadDistFromBase = Vector3.Distance(visibleTr.parent.position, visibleTr.position);

            // Example: a head turned 25 degrees, or 0.4 units from the rig parent, keeps waiting;
            // within 20 degrees and 0.3 units it recenters.
            if (fHeadRotDeltas <= 20f && fHeadDistFromBase <= 0.3f)
            {
                bRecentred = true;
                OVRManager.display.RecenterPose();
            }
        }
    }
}
