using UnityEngine;

/// <summary>
/// The character motor that Movement steers (its host is in no scene).
/// </summary>
public class LocomotionCharacterMotor : MonoBehaviour
{
	public Vector3 desiredMovementDirection;
	public Vector3 desiredFacingDirection;
	public float maxForwardSpeed;
	public float gravity;
}
