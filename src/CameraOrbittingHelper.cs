/*
 * Keeps a camera on an orbit around a center transform. Callers set a target rotation, and each
 * UpdatePosition eases or snaps toward it, then places the camera a given distance along its
 * forward axis from the center.
 */
using UnityEngine;

public class CameraOrbittingHelper
{
		private Transform centerTransform;
		private Transform cameraTransform;
		private Quaternion targetRotation;
		private Vector3 targetTransform;

		private float lerpMoveCamBackFactor;

		public CameraOrbittingHelper(Transform centerTransform, Transform cameraTransform)
		{
				this.centerTransform = centerTransform;
				this.cameraTransform = cameraTransform;
				lerpMoveCamBackFactor = 0f;
		}

		public void UpdatePosition(float distance, float moveCamBackFactor, bool moveCamBackForUnreachableWhiteball)
		{
				if (!moveCamBackForUnreachableWhiteball)
				{
						cameraTransform.rotation = Quaternion.Slerp(cameraTransform.rotation, targetRotation, Time.deltaTime * 17f);
				}
				else
				{
						cameraTransform.rotation = targetRotation;
				}

				// Despite the name this is the camera's forward vector. The negative distance both
				// callers pass puts the camera behind the center, looking at it; distance -1 gives
				// the center minus one unit of forward.
				Vector3 negDistance = cameraTransform.rotation * new Vector3(0f, 0f, 1f);

				float lerp = Mathf.Lerp(lerpMoveCamBackFactor, moveCamBackFactor, Time.deltaTime / 1.5f);

				Vector3 position = centerTransform.position + negDistance * distance;
				if (moveCamBackForUnreachableWhiteball)
				{
					Vector3 forward = negDistance;
					forward.y = 0;
					forward.Normalize();

		    	// The back-off factor eases toward its target by deltaTime / 1.5 each frame and
		    	// moves the camera 5 × lerp units back along its view and 5 × lerp units back
		    	// horizontally; lerp 0.2 gives one unit each way.
		    	position = position + negDistance * ((float)lerp * -5f) + forward * ((float)lerp * -5f);
				}
				cameraTransform.position = position;
				lerpMoveCamBackFactor = lerp;
		}

		public void Rotate(Vector2 additionalRotation, bool clampToKitchenDirection=false)
		{
				var angles = cameraTransform.eulerAngles;
				var currentRotation = new Vector2(angles.y, angles.x);

				float currentX = currentRotation.x;

				currentRotation += additionalRotation;

				if (clampToKitchenDirection)
				{
						// Yaw from eulerAngles lies from 0 to 360. A new yaw inside (0, 180) or
						// past 360 is refused and the old yaw kept: 350 + 15 = 365 is refused, so
						// yaw stays at 350.
						if ((currentRotation.x > 0f && currentRotation.x < 180f) || (currentRotation.x > 360f))
						{
								currentRotation.x = currentX;
						}
				}
				SetEulerRotation(currentRotation);
		}


		public void SetEulerRotation(Vector2 rotation)
		{
				// Pitch is clamped to 20 to 70 degrees; SetRotationAngle skips this clamp.
				rotation.y = ClampAngle(rotation.y, 20f, 70f);
				this.targetRotation = Quaternion.Euler(rotation.y, rotation.x, 0f);
		}

		public Quaternion GetRotation()
		{
			return targetRotation;
		}

		private static float ClampAngle(float angle, float min, float max)
		{
			if (angle < -360f)
			{
				angle += 360f;
			}
			if (angle > 360f)
			{
				angle -= 360f;
			}
			return Mathf.Clamp(angle, min, max);
		}

		public void SetOrbittingCenter(Transform transform)
		{
			this.centerTransform = transform;
		}

		internal void SetRotationAngle(Quaternion rotation)
		{
				this.targetRotation = rotation;
		}
}
