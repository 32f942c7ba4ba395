using UnityEngine;

/// <summary>
/// The flying drone vehicle, moved through its Rigidbody. Copies owned by other players turn it
/// off (VehicleCoordinator), and the menu finds the hot avatar's drone by name to follow it.
/// </summary>
public class FlyingDroneScript : MonoBehaviour
{
	public float fSpeed = 4.0f;		// metres a second at full input

	private Rigidbody rb;

	void Start()
	{
		rb = GetComponent<Rigidbody>();
	}

	// The input axes (arrow keys or WASD) fly the owner's drone ahead and back, left and right.
	void FixedUpdate()
	{
		if (rb != null)
			rb.velocity = (transform.forward * Input.GetAxis("Vertical") + transform.right * Input.GetAxis("Horizontal")) * fSpeed;
	}
}
