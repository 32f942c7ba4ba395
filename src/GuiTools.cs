using UnityEngine;

/// <summary>
/// IMGUI helpers that place controls by fractions of the screen, so layouts keep their
/// proportions at any resolution.
/// </summary>
public static class GuiTools
{
    /// <summary>
    /// Fractions of the screen to a pixel rect: (0.5, 0.5, 0.25, 0.1) on a 1280x800 screen is
    /// (640, 400, 320, 80).
    /// </summary>
    public static Rect GetRelativeRect(float x, float y, float width, float height)
    {
        return new Rect(x * Screen.width, y * Screen.height, width * Screen.width, height * Screen.height);
    }

    public static Vector2 GetRelativePosition(float x, float y)
    {
        return new Vector2(x * Screen.width, y * Screen.height);
    }

    /// <summary>
    /// A layout button; true in the frame it is clicked.
    /// </summary>
    public static bool Button(string label)
    {
        return GUILayout.Button(label);
    }
}
