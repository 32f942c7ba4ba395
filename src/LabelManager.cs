using UnityEngine;

/// <summary>
/// Keeps an avatar's name label (a GUIText) over the avatar: each frame the label moves to the
/// target's screen position raised by offset, and hides while the target is behind the camera.
/// </summary>
public class LabelManager : MonoBehaviour
{
	public Transform target;
	public Vector3 offset = Vector3.zero;
	public GUIText gt;

	void LateUpdate()
	{
		Camera cam = Camera.main;
		if (target == null || cam == null)
			return;
		Vector3 v3Screen = cam.WorldToScreenPoint(target.position + offset);
		// A GUIText is placed in viewport units, 0 to 1 across the screen.
		transform.position = new Vector3(v3Screen.x / Screen.width, v3Screen.y / Screen.height, 0.0f);
		if (gt != null)
			gt.enabled = v3Screen.z > 0.0f;
	}
}
