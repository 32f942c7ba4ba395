using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Top-down camera. While it is enabled, the listed obstructing objects are hidden.
/// </summary>
public class TopCameraController : AbstractCameraController {
	List<GameObject> obstructingObjects;

	/// <summary>
	/// Holds the camera's pose from construction; it stays at the origin and identity when
	/// "TopCamera" is not found.
	/// </summary>
	public Vector3 vCameraLandingPosition = (new Vector3(0.0f, 0.0f, 0.0f));
	public Quaternion qCameraLandingRotation = (Quaternion.identity);

	/**
	  * Constructor
	 */
	public TopCameraController() {
		cameraGameObject = GameObject.Find ("TopCamera");
		obstructingObjects = new List<GameObject>();
        // If this path is not found, null goes into the list and the enabled setter throws when it
        // loops.
        obstructingObjects.Add(GameObject.Find("BilliardGameTable/ActiveGameMarker"));
		
		if (cameraGameObject != null)
		{
			vCameraLandingPosition = cameraGameObject.transform.position;
			qCameraLandingRotation = cameraGameObject.transform.rotation;
		}
	}

	/** 
	  * Enables or disables the Camera
	  * @param TopCamera is shown or should be shown
	 */
	public override bool enabled {
		get {
			return base.enabled;
		}
		set {
			// Object visibility is set before the base flag changes, so both switch within the
			// same assignment.
			SetVisibilityOfObstructingObjects(value);
			base.enabled = value;
		}
	}
	
	/**
	  * Sets the obstructing objects enabled or disabled depending on the state of the top camera.
	 */
	private void SetVisibilityOfObstructingObjects(bool isTopCameraActive) {
		foreach (GameObject gameObject in obstructingObjects) {
			gameObject.SetActive(!isTopCameraActive);
		}
	}

    public override void OnUpdate()
    {
        // Eases from where the switch left it to its landing pose, as the orbitting cameras ease
        // their rotation.
        position = Vector3.Lerp(position, vCameraLandingPosition, Time.deltaTime * 17f);
        rotation = Quaternion.Slerp(rotation, qCameraLandingRotation, Time.deltaTime * 17f);
    }
}
