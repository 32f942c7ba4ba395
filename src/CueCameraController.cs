/*
 * Orbit camera centered on the white ball at a fixed distance of one unit. Each update it backs
 * off by the cue controller's distance factor and snaps straight to its target rotation.
 */
using UnityEngine;

public class CueCameraController : AbstractCameraController
{
		private const float DISTANCE = -1f;

		private Transform whiteballTransform;

		private Transform cueCameraTransform;
		private CameraOrbittingHelper orbittingHelper;

		private CueController cueController;

		public CueCameraController(CueController cueController)
		{
				cameraGameObject = GameObject.Find("CueCamera");
				cueCameraTransform = cameraGameObject.transform;
				whiteballTransform = cueController.GetWhiteballTransform();
				orbittingHelper = new CameraOrbittingHelper(whiteballTransform, cueCameraTransform);
				this.cueController = cueController;
		}

		public override void OnUpdate()
		{
				// Passing true makes CameraOrbittingHelper skip smoothing and apply the back-off
				// offset on every frame.
				orbittingHelper.UpdatePosition(DISTANCE, cueController.GetCamDistanceFactor(), true);
		}

		public void MoveToCue()
		{
				orbittingHelper.SetOrbittingCenter(whiteballTransform);
				// Yaw 90 and pitch 30; this pitch lies inside the 20 to 70 clamp.
				orbittingHelper.SetEulerRotation(new Vector2(90f, 30f));
		}

		public void Rotate(Vector2 additionalRotation)
		{
				// When the cue controller asks for it, yaw changes are limited as described in
				// CameraOrbittingHelper.Rotate.
				bool clampToKitchenDirection = cueController.ShouldConstrainRotationToKitchenDirection();
				orbittingHelper.Rotate(additionalRotation, clampToKitchenDirection);
		}

		public void SetOrbittingCenterTransform(Transform transform)
		{
				this.orbittingHelper.SetOrbittingCenter(transform);
		}

		public void SetWhiteballAsOrbittingCenter()
		{
				this.orbittingHelper.SetOrbittingCenter(this.whiteballTransform);
		}

		public void SetOrbittingAngle(Quaternion rotation)
		{
				this.orbittingHelper.SetRotationAngle(rotation);
		}

}
