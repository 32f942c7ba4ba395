using UnityEngine;

/// <summary>
/// The flying drone vehicle, moved through its Rigidbody. Copies owned by other players turn it
/// off (VehicleCoordinator), and the menu finds the hot avatar's drone by name to follow it.
/// </summary>
public class FlyingDroneScript : MonoBehaviour
{
}
