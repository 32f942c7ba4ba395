/*
 * Positions a camera behind and above a target each frame, orbiting by yaw and keeping out of
 * level geometry. SetTarget sizes height and distance from the target's renderer bounds and
 * creates a child helper that is used for obstacle raycasts. Update, which Unity runs before
 * LateUpdate, refreshes the target height, applies scroll-wheel zoom and decays the user yaw.
 * LateUpdate then clamps under ceilings on layer 9, pulls in before walls on layer 24, and damps
 * growth of height and distance. Once goTarget is set, LateUpdate calls SetTarget by itself.
 */
using UnityEngine;

public class StalkingCamera : MonoBehaviour
{
    /// <summary>
    /// The helper sits at this fraction of the target's height, e.g. 1.32 above the target's origin
    /// for a height of 2.
    /// </summary>
    private const float fFocalHeightOnTarget = 0.66f;
    private const float cfHeightMultiplerDefault = 1.25f;
    private const float cfDistanceMultiplerDefault = 1.7f;

	private Transform tfTarget = null;
	private float fDistance;
	private float fCurrentDistance;
	private float fHeight;
	private float fHeightDamping;
	private float fPreferredDistance;
	private float fTargetHeight;
	private float fRotationDamping;
	public GameObject goTarget;
	private bool bChangeUserAngleToZero;
	private float fAngleWantedByUser;
	private GameObject goRearView;
	private Vector3 v3;

	/// <summary>
	/// Both scale the bounds height; a height of 2 gives a camera height of 2.5 and a distance of
	/// 3.4 by default.
	/// </summary>
	public float fHeightMultipler = cfHeightMultiplerDefault;
	public float fDistanceMultipler = cfDistanceMultiplerDefault;
	public bool bBypassStalking;

	public void SetTarget(Transform tfNewTarget)
	{
		if (tfNewTarget != null)
        {
			// The new target must have a Renderer.
			fTargetHeight = tfNewTarget.gameObject.GetComponent<Renderer>().bounds.size.y;
			fHeight = fTargetHeight * fHeightMultipler;
			fPreferredDistance = fTargetHeight * fDistanceMultipler;
			fCurrentDistance = fPreferredDistance;

			fHeightDamping = 2.0f;
			fRotationDamping = 3.0f;
		}

		tfTarget = tfNewTarget;
		// The helper is made only once, so a later target reuses it.
		if (goRearView == null)
		{
			goRearView = new GameObject();
			goRearView.name = "CameraLooker";
			goRearView.transform.parent = transform;
		}
		GetComponent<Camera>().nearClipPlane = 0.03f;
		GetComponent<Camera>().backgroundColor = Color.white;
	}

	public void DecayUserAngle()
	{
		bChangeUserAngleToZero = true;
	}

	public void AddToUserAngle(float fDeltaAngle)
	{
		bChangeUserAngleToZero = false;
		fAngleWantedByUser += fDeltaAngle;
	}

	public void Update()
	{
		if (tfTarget != null)
		{
			// Update uses the size of the bounds, as SetTarget does.
			fTargetHeight = tfTarget.gameObject.GetComponent<Renderer>().bounds.size.y;
		}

		float fScrollWheel = Input.GetAxis("Mouse ScrollWheel");
		if (fScrollWheel != 0)
        {
			// Scrolling up zooms in; at 1.7, a scroll of 0.5 gives 1.2, held within 0.4 to 3. The
			// height never drops below one target height.
			fDistanceMultipler = Mathf.Clamp(fDistanceMultipler - fScrollWheel, 0.4f, 3.0f);
            fHeight = fTargetHeight * Mathf.Max(fDistanceMultipler, 1.0f);
			fPreferredDistance = fTargetHeight * fDistanceMultipler;
		}

        if (bChangeUserAngleToZero)
        {
			if (fAngleWantedByUser != 0)
			{
				// The step is the remaining angle per second, but at least 1 degree, so the angle
				// eases toward 0 and then reaches it.
				fAngleWantedByUser = Mathf.MoveTowardsAngle(fAngleWantedByUser, 0, Mathf.Max(Mathf.Abs(Mathf.DeltaAngle(fAngleWantedByUser, 0)), 1f) * Time.deltaTime);
            }
			else
			{
				bChangeUserAngleToZero = false;
			}
        }
		
	}

	public void LateUpdate()
	{
        if (bBypassStalking)
        {
			return;
        }
		if (tfTarget != null)
		{
			float fYAngle;
			// The user angle is an absolute yaw; exactly 0 means follow the target's own heading.
			if (fAngleWantedByUser != 0)
            {
				fYAngle = fAngleWantedByUser;
            }
			else
			{
				fYAngle = tfTarget.eulerAngles.y;
			}
			float d = tfTarget.position.y + fHeight;
			fDistance = fPreferredDistance;

			// -1 stands for no ceiling hit on layer 9.
			float fYValueToLandOn = -1;

			v3 = tfTarget.position;
			v3.y += fTargetHeight;
			Ray ray = new Ray(v3, tfTarget.up);
			RaycastHit hit;
			// This casts up from the top of the target to find a ceiling.
			if (Physics.Raycast(ray, out hit))
			{
				if (hit.collider.gameObject.layer == 9)
                {
					if (fYValueToLandOn == -1)
                    {
						fYValueToLandOn = hit.point.y;
					}
					if (transform.position.y >= hit.point.y)
                    {
						transform.position = new Vector3(transform.position.x, hit.point.y, transform.position.z);
					}
				}
			}


			//define position of camera orientation and look up.
			float yRotationWanted = Mathf.LerpAngle(transform.eulerAngles.y, fYAngle, fRotationDamping * Time.deltaTime);
			// Adding 540 turns the angle around; a yaw of 30 gives 210, the point behind the
			// target.
			float yRotationWantedActual = (yRotationWanted + 540f) % 360;

			float fX = v3.x + fPreferredDistance * Mathf.Sin(yRotationWantedActual * Mathf.Deg2Rad);
			float fZ = v3.z + fPreferredDistance * Mathf.Cos(yRotationWantedActual * Mathf.Deg2Rad);
			// This lowers v3 from the top of the target to the focal height.
			v3.y -= fTargetHeight * (1f - fFocalHeightOnTarget);
			goRearView.transform.position = v3;

			Vector3 rotationLookAtPos = new Vector3(fX, transform.position.y, fZ);
			goRearView.transform.LookAt(rotationLookAtPos);
			ray = new Ray(goRearView.transform.position, goRearView.transform.forward);

			RaycastHit hitForward;
			// Only obstacles closer than the preferred distance count.
			if (Physics.Raycast(ray, out hitForward, fPreferredDistance)) 
            {
				if (hitForward.collider.transform != tfTarget && hitForward.collider.transform != tfTarget.parent)
                {
					if (hitForward.collider.gameObject.layer >= 24
						&& hitForward.collider.gameObject.layer <= 24)
                    {
						fDistance = hitForward.distance * 0.9f;
						if (fYValueToLandOn == -1 && hit.collider != null)
                        {
							fYValueToLandOn = hit.point.y;
						}
						transform.position = new Vector3(hitForward.point.x, fYValueToLandOn, hitForward.point.z);
						v3.y = transform.position.y;
						// The new distance is horizontal only, from the focal point to the wall
						// hit.
						fDistance = (v3 - hitForward.point).magnitude;
						Vector3 v = v3 - hitForward.point;
						v.y = 0f;
						fDistance = v.magnitude;
					}
                }
            }

			// With no ceiling, the height eases toward its goal; under a ceiling, it is capped at
			// once.
			if (fYValueToLandOn == -1)
			{
				d = Mathf.Lerp(transform.position.y, d, fHeightDamping * Time.deltaTime);
			}
            else
            {
				if (fYValueToLandOn < d)
				{
					d = fYValueToLandOn;
				}
			}

			// Distance shrinks at once, so walls are not clipped, and grows back with damping.
			if (fCurrentDistance > fDistance)
            {
				fCurrentDistance = fDistance;
			}
			else if (fDistance > fCurrentDistance)
			{
				fCurrentDistance = Mathf.Lerp(fCurrentDistance, fDistance, fHeightDamping * Time.deltaTime);
			}

			Quaternion rotation = Quaternion.Euler(0f, yRotationWanted, 0f);
			transform.position = tfTarget.position;
			// The camera is placed behind the damped yaw at the current distance.
			transform.position -= rotation * Vector3.forward * fCurrentDistance;
			
			Vector3 pos = transform.position;
			pos.y = d;
			transform.position = pos;

			v3.x = tfTarget.position.x;
			v3.y = tfTarget.position.y + 1.32f;
			v3.z = tfTarget.position.z;
			transform.LookAt(v3);
        }
        else if (goTarget != null && tfTarget == null)
        {
			// The camera starts following on the next frame after this call.
			SetTarget(goTarget.transform);
        }

	}
}
