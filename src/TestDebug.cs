/*
 * Static pass-through to UnityEngine.Debug for logging, breaking and drawing debug rays and lines.
 * Only the two-argument LogWarning filters: it forwards a message only if IncludedPrefixes is
 * empty or any entry occurs in the message text.
 */
using UnityEngine;
using System.Collections.Generic;

public static class TestDebug {
	
	/// <summary>
	/// Shared by all callers; matching ignores case and finds an entry anywhere in the text, e.g.
	/// with "table" listed, "distance to craps table was 3" is logged and "got 1craps" is dropped.
	/// </summary>
	public static List<string> IncludedPrefixes = new List<string>();

	public static void Log(object message) {
		Debug.Log(message);
	}

	/// <summary>
	/// Object resolves to UnityEngine.Object, as only UnityEngine is imported.
	/// </summary>
	public static void Log(object message, Object context) {
		Debug.Log(message, context);
	}

	public static void LogError(object message) {
		Debug.LogError(message);
	}

	public static void LogError(object message, Object context) {
		Debug.LogError(message, context);
	}

	/// <summary>
	/// This overload skips the prefix filter.
	/// </summary>
	public static void LogWarning(object message) {
		Debug.LogWarning(message);
	}
	
	public static void LogWarning(object message, Object context) {
		bool passedFilter = false;
		// Non-string messages are filtered by their text; a null message throws
		// at ToLower when prefixes are set.
		var messageStr = message != null ? message.ToString() : null;
		if (IncludedPrefixes.Count == 0) {
			passedFilter = true;
		} else {
			foreach (string prefix in IncludedPrefixes) {
				if (messageStr.ToLower().Contains(prefix.ToLower()) == true) {
					passedFilter = true;
					break;
				}
			}
		}

		if (passedFilter == true) {
			Debug.LogWarning(message, context);
		}
	}

	public static void LogException(System.Exception e) {
		Debug.LogException(e);
	}

	public static void LogException(System.Exception e, Object context) {
		Debug.LogException(e, context);
	}

	public static void Break() {
		Debug.Break();
	}

	public static void DebugBreak() {
		Debug.DebugBreak();
	}


	public static void DrawRay(Vector3 vStart, Vector3 vDir)
	{
		Debug.DrawRay(vStart, vDir);
	}
	public static void DrawRay(Vector3 vStart, Vector3 vDir, Color color)
	{
		Debug.DrawRay(vStart, vDir, color);
	}
	public static void DrawRay(Vector3 vStart, Vector3 vDir, Color color, float fDuration)
	{
		Debug.DrawRay(vStart, vDir, color, fDuration);
	}
	public static void DrawRay(Vector3 vStart, Vector3 vDir, Color color, float fDuration, bool bDepthTest)
	{
		Debug.DrawRay(vStart, vDir, color, fDuration, bDepthTest);
	}

	/// <summary>
	/// The second argument is passed to Debug.DrawLine as the line's end point, not a direction.
	/// </summary>
	public static void DrawLine(Vector3 vStart, Vector3 vDir)
	{
		Debug.DrawLine(vStart, vDir);
	}
	public static void DrawLine(Vector3 vStart, Vector3 vDir, Color color)
	{
		Debug.DrawLine(vStart, vDir, color);
	}
	public static void DrawLine(Vector3 vStart, Vector3 vDir, Color color, float fDuration)
	{
		Debug.DrawLine(vStart, vDir, color, fDuration);
	}
	public static void DrawLine(Vector3 vStart, Vector3 vDir, Color color, float fDuration, bool bDepthTest)
	{
		Debug.DrawLine(vStart, vDir, color, fDuration, bDepthTest);
	}
	
}
