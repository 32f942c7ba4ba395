/*
 * Wraps the HitPointPickingCamera scene object and never moves it.
 */
using UnityEngine;

public class HitpointCameraController : AbstractCameraController
{

	public HitpointCameraController()
	{
		cameraGameObject = GameObject.Find("HitPointPickingCamera");
	}

	public override void OnUpdate()
	{
	}

}
