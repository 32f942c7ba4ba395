/*
 * Owns one controller per camera mode and keeps exactly one scene camera active at a time.
 * SwitchToCameraMode selects a controller, carries the previous camera's position over to it and
 * disables every other camera. It also remembers whether the player last chose the cue-style or
 * the top view, so later switches can return to it. InitializeCameras must run before OnUpdate,
 * because no controller is current until the first switch.
 */
using UnityEngine;
using System.Collections.Generic;

public class CameraController
{
	private float lerpStartTime;

	public enum CameraMode { cue, free, birdsEye, hitpoint, shotview };
	private CameraMode cameraMode;

	private Vector3 newTargetLocalPosition;

	private AbstractCameraController PreviousCameraController;
	private Vector3 eventualCameraPosition;
	private Quaternion eventualCameraRotation;

	private Dictionary<CameraMode, AbstractCameraController> cameras;
	private AbstractCameraController currentCameraController;
	/// <summary>
	/// Holds only cue or birdsEye; a player choice of free is recorded as cue.
	/// </summary>
	private CameraMode currentPlayersControlCameraMode;
	private BilliardBoss bBoss;

	/// <summary>
	/// Each controller looks up its scene camera object by name while it is constructed, so those
	/// objects must already exist.
	/// </summary>
	public CameraController(BilliardBoss billiardBoss, CueController cueController)
	{
		bBoss = billiardBoss;
		cameras = new Dictionary<CameraMode, AbstractCameraController>();
		cameras[CameraMode.cue] = new CueCameraController(cueController);
		cameras[CameraMode.free] = new FreeCameraController(billiardBoss);
		cameras[CameraMode.birdsEye] = new TopCameraController();
		cameras[CameraMode.hitpoint] = new HitpointCameraController();
		cameras[CameraMode.shotview] = new ShotViewCameraController(billiardBoss);

		currentPlayersControlCameraMode = CameraMode.cue;
	}

	public void SwitchToCameraMode(CameraMode mode, bool originatedFromPlayerInput = false)
	{
		PreviousCameraController = currentCameraController;
		eventualCameraPosition = cameras[mode].position;
		eventualCameraRotation = cameras[mode].rotation;

		cameraMode = mode;
		currentCameraController = cameras[mode];

		if (PreviousCameraController != null)
		{
			// Only position carries over, and the new controller keeps its own rotation. On the
			// first switch there is no previous controller, so nothing is copied.
			currentCameraController.position = PreviousCameraController.position;
		}

		EnableActiveCamera();

	 	// Requests for hitpoint and shotview leave the remembered player mode unchanged.
	 	if (originatedFromPlayerInput)
	 	{
 			if (mode == CameraController.CameraMode.cue || mode == CameraController.CameraMode.free)
 			{
 				currentPlayersControlCameraMode = CameraController.CameraMode.cue;
 			}
 			else if (mode == CameraController.CameraMode.birdsEye)
 			{
 				currentPlayersControlCameraMode = CameraController.CameraMode.birdsEye;
 			}
 		}
	}

	private void EnableActiveCamera()
	{
		cameras[cameraMode].enabled = true;

		foreach (var pair in cameras)
		{
			if (pair.Key != cameraMode) pair.Value.enabled = false;
		}
	}

	public void OnUpdate()
	{
		currentCameraController.OnUpdate();
		// The cue camera is advanced every frame even while another mode is showing, so it keeps
		// following the white ball.
		cameras[CameraMode.cue].OnUpdate();
	}

	public FreeCameraController GetFreeCameraController()
	{
		return (FreeCameraController)(cameras[CameraMode.free]);
	}

	public CueCameraController GetCueCameraController()
	{
		return (CueCameraController)(cameras[CameraMode.cue]);
	}

	public HitpointCameraController GetHitpointCameraController()
	{
		return (HitpointCameraController)(cameras[CameraMode.hitpoint]);
	}

	public void InitializeCameras()
	{
		DisableAllCameras();

		SwitchToCameraMode(CameraMode.cue);

		GetCueCameraController().MoveToCue();
	}

	public void SetCueCameraRotationToBreakingDirection()
	{
		// Euler(20, 270, 0) is 20 degrees of pitch and 270 degrees of yaw. It is set directly as
		// the orbit target and skips the 20 to 70 pitch clamp.
		Quaternion angle = Quaternion.Euler(new Vector3(20f, 270f, 0f));
		GetCueCameraController().SetOrbittingAngle(angle);
	}

	public void SetFreeCameraRotationToBreakingDirection()
	{ 
		Quaternion angle = Quaternion.Euler(new Vector3(20f, 270f, 0f));
		GetFreeCameraController().SetOrbittingAngle(angle);
	}




	public void DisableAllCameras()
	{
		foreach (var camera in cameras.Values) camera.enabled = false;
	}

	internal void SwitchToCurrentPlayingCameraMode()
	{
	 	SwitchToCameraMode(currentPlayersControlCameraMode);
 	}

	internal bool IsInMode(CameraMode modeToCheckFor)
	{
			return cameraMode == modeToCheckFor;
	}

 	/// <summary>
 	/// Ball in hand uses the top view if the player last chose it, and the free camera otherwise.
 	/// </summary>
 	internal void SwitchToBallInHandCameraMode()
 	{
 		if (currentPlayersControlCameraMode == CameraController.CameraMode.birdsEye)
 		{
 			this.SwitchToCameraMode(CameraController.CameraMode.birdsEye);
 		}
 		else
 		{
 			this.SwitchToCameraMode(CameraController.CameraMode.free);
 		}
	}
}
