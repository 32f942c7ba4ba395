/*
 * Camera orbiting a movable center point over the table, with zoom and panning. Zoom sets a target
 * scale, OnUpdate turns that scale into the orbit distance, and MoveBy keeps the center inside the
 * table bounds through BilliardBoss.
 */
using UnityEngine;

public class FreeCameraController : AbstractCameraController
{
		private const float DISTANCE_BETWEEN_CENTER_AND_CAM = 1f;

		private Transform freeCamCenterTransform;
		private float distanceScale;
		private float targetDistanceScale;
		private Vector3 translationSpeed;

		private CameraOrbittingHelper orbittingHelper;

		private BilliardBoss billiardBoss;


		public FreeCameraController(BilliardBoss billiardBoss)
		{
				this.billiardBoss = billiardBoss;

				cameraGameObject = GameObject.Find("FreeCamera");
				freeCamCenterTransform = GameObject.Find("FreeCamCenter").transform;
				GameObject localCoodinatesPanaromaCenter = GameObject.Find("BilliardGameTable/FreeCamInitialCenter");

				distanceScale = 1.0f;
				targetDistanceScale = distanceScale;
				translationSpeed = Vector3.zero;

				this.orbittingHelper = new CameraOrbittingHelper(freeCamCenterTransform, cameraGameObject.transform);

				SetToPanoramaPosition(localCoodinatesPanaromaCenter.transform.position);
		}

		public override void OnUpdate()
		{
				// Mathf.Lerp clamps t to 1, so distanceScale takes targetDistanceScale on each
				// update. Example: a scale of 1.5 gives distance -1.5, one and a half units behind
				// the center.
				distanceScale = Mathf.Lerp(distanceScale, targetDistanceScale, 1.5f);
				float distance = -1f * distanceScale * DISTANCE_BETWEEN_CENTER_AND_CAM;

				this.orbittingHelper.UpdatePosition(distance, 0f, false);
		}

		public void Zoom(float ratioDifference)
		{
				// The new target is measured from the current scale, not from the previous target,
				// and is held to 0.8 to 3.3.
				targetDistanceScale = Mathf.Clamp(distanceScale + ratioDifference, 0.8f, 3.3f);
		}

		public void Brake()
		{
				// Each call keeps 30% of translationSpeed.
				translationSpeed *= 0.3f;
		}

		public void Rotate(Vector2 additionalRotation)
		{
				this.orbittingHelper.Rotate(additionalRotation, false);
		}

		public void MoveBy(Vector3 moveBy)
		{
				var enforceKitchenBoundaries = false;

  			// Kitchen boundaries are off, so the center may go anywhere ClampPositionToTable
  			// allows.
  			freeCamCenterTransform.position = billiardBoss.ClampPositionToTable(freeCamCenterTransform.position + moveBy, enforceKitchenBoundaries);
		}

		internal void SetToPanoramaPosition(Vector3 centerPosition)
		{
				freeCamCenterTransform.position = centerPosition;
				// This sets distanceScale but not targetDistanceScale, so the next OnUpdate
				// replaces it with the target.
				distanceScale = 1.5f;

				this.orbittingHelper.SetEulerRotation(new Vector2(90f, 30f));
		}

		internal Quaternion GetOrbittingAngle()
		{
				return this.orbittingHelper.GetRotation();
	  }

		internal void SetOrbittingAngle(Quaternion rotation)
		{
				this.orbittingHelper.SetRotationAngle(rotation);
		}
}
