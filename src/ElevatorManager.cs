/*
 * Shuttles this object between y = 0 and y = 6, pausing 15 to 45 seconds between trips; the first
 * trip starts at once because fNextTrip begins at 0.
 */
using UnityEngine;

public class ElevatorManager : MonoBehaviour
{
	const float cfMinInterval = 15f;
	const float cfRndInterval = 30f;
	const float cfTopFloorY = 6f;
	const float cfBottomFloorY = 0f;

	bool bInMotion;
	float fDestination;
	float fNextTrip;
	float fTravelDamping = 0.4f;


    void Update()
    { 
		if(bInMotion) {
			float fNewPos = transform.position.y;
			// Each frame closes about 0.4 × deltaTime of the remaining gap, snapping to the floor
			// once within 0.01.
			fNewPos = Mathf.LerpAngle(fNewPos, fDestination, fTravelDamping * Time.deltaTime);
			if(Mathf.Abs(fDestination - fNewPos) < 0.01f) {
				fNewPos = fDestination;
				fNextTrip = Time.time + cfMinInterval + Random.Range(0, cfRndInterval);
				bInMotion = false;
			}
			transform.position = new Vector3(transform.position.x, fNewPos, transform.position.z);
		} else {
			if(Time.time > fNextTrip) {
				if(transform.position.y < 3) {
					fDestination = cfTopFloorY;
				} else {
					fDestination = cfBottomFloorY;
				}
				bInMotion = true;
			}
		}
	}


}
