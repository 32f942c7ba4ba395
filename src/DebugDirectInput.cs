using UnityEngine;

/// <summary>
/// Live tuning offsets set in the inspector while playing; BilliardActorAnimation adds y to the
/// shooter's stand-off distance and x to the female perpendicular correction.
/// </summary>
public class DebugDirectInput : MonoBehaviour
{
	public float x;
	public float y;

	public static DebugDirectInput theOne;

	void Awake()
	{
		theOne = this;
	}
}
