using UnityEngine;

/// <summary>
/// Moves a character the way Movement asks: desiredMovementDirection is local (forward is Z, a
/// length over 1 counts as 1) and scales maxForwardSpeed; the character turns to
/// desiredFacingDirection (world), or to the way it moves when that is zero. Gravity is held for
/// the character's fall.
/// </summary>
public class LocomotionCharacterMotor : MonoBehaviour
{
	public Vector3 desiredMovementDirection;
	public Vector3 desiredFacingDirection;
	public float maxForwardSpeed = 1.5f;
	public float gravity = 10f;

	void FixedUpdate()
	{
		Vector3 vLocal = Vector3.ClampMagnitude(desiredMovementDirection, 1f);
		Vector3 vWorld = transform.rotation * vLocal;
		vWorld.y = 0f;
		transform.position += vWorld * maxForwardSpeed * Time.deltaTime;

		Vector3 vFacing = (desiredFacingDirection != Vector3.zero) ? desiredFacingDirection : vWorld;
		vFacing.y = 0f;
		if (vFacing != Vector3.zero)
		{
			transform.rotation = Quaternion.LookRotation(vFacing);
		}
	}
}
