/*
 * Base for the table's cameras: each subclass points cameraGameObject at a scene object in its
 * constructor, and these properties read and write that object's Camera component and transform
 * directly.
 */
using UnityEngine;

public abstract class AbstractCameraController
{
	protected GameObject cameraGameObject;

	public abstract void OnUpdate();

	protected AbstractCameraController()
	{
	}

	public virtual bool enabled
	{
		get
		{
			return cameraGameObject.GetComponent<Camera>().enabled;
		}
		set
		{
			cameraGameObject.GetComponent<Camera>().enabled = value;
		}
	}

	public Vector3 position
	{
		get
		{
			return cameraGameObject.transform.position;
		}
		set
		{
			cameraGameObject.transform.position = value;
		}
	}

	public Quaternion rotation
	{
		get
		{
			return cameraGameObject.transform.rotation;
		}
		set
		{
			cameraGameObject.transform.rotation = value;
		}
	}
}
