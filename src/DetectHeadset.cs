/// <summary>
/// Whether a VR headset is connected.
/// </summary>
public static class DetectHeadset
{
	public static bool Detect()
	{
		return OVRManager.isHmdPresent;
	}
}
