using UnityEngine;

/// <summary>
/// A short on-screen alert: Show puts the message at the top of the screen for a few seconds; a
/// newer message replaces the one shown.
/// </summary>
public class GuiAlert : MonoBehaviour
{
    private const float cfDisplaySeconds = 3.0f;

    private static GuiAlert instance;
    private string strMessage = string.Empty;
    private float fHideTime;

    public static void Show(string message)
    {
        Debug.Log("Alert: " + message);
        if (instance == null)
        {
            GameObject go = new GameObject("GuiAlert");
            DontDestroyOnLoad(go);
            instance = go.AddComponent<GuiAlert>();
        }
        instance.strMessage = message;
        instance.fHideTime = Time.realtimeSinceStartup + cfDisplaySeconds;
    }

    private void OnGUI()
    {
        if (Time.realtimeSinceStartup < fHideTime)
        {
            GUI.Box(GuiTools.GetRelativeRect(0.25f, 0.05f, 0.5f, 0.08f), strMessage);
        }
    }
}
