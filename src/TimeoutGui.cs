/*
 * Draws the turn-timer badge: a background slice chosen by timeout state and, while the local
 * player's countdown runs, the remaining time. The two 88×88 badge images come from the
 * modalDialog atlas, side by side at x 1 and 91.
 */
using UnityEngine;

public class TimeoutGui
{
    private Rect textLabelRect;
    private Slice timeoutSelfSlice;
    private Slice timeoutOpponentSlice;

    private Vector2 backgroundPosition;

    private GUIStyle textStyle;
	
	public TimeoutGui()
    {
        textLabelRect = GuiTools.GetRelativeRect(0.028f, 0.047f, 0.1f, 0.1f);
        backgroundPosition = GuiTools.GetRelativePosition(0.01f, 0.01f);
        
        textStyle = new GUIStyle();
        textStyle.normal.textColor = DesignConstants.DARK_TEXT_COLOR;
        
        SliceBuilder sliceBuilder = new SliceBuilder(AssetBundleLoader.Load("bundle0/UI/modalDialog") as Texture2D);
        timeoutSelfSlice = sliceBuilder.MakeSlice(1, 167, 88, 88);
        timeoutOpponentSlice = sliceBuilder.MakeSlice(1+90, 167, 88, 88);
    }

    /// <summary>
    /// Negative input is counted by its magnitude and fractions are cut off: 125.7 gives 2 minutes
    /// and 5 seconds, and the pattern pads the seconds to two digits.
    /// </summary>
    public static string FormatCountdownString(float secondsLeftInCountdown)
    {
        int seconds = (int) Mathf.Abs(secondsLeftInCountdown);
        int minutes = seconds / 60;
        int restSeconds = seconds - minutes * 60;
        return SuiteExtensions.F("{0}:{1:00}", new object[] { minutes, restSeconds });
    }
	
	public void DrawTimeoutGui(TimeoutController.TimeoutState timeoutState, float secondsLeftInCountdown)
    {
        DrawBackground(timeoutState);

		// TIMED_OUT draws its text with the default label style; states other than the two listed
		// draw no text.
		switch (timeoutState)
		{
		case TimeoutController.TimeoutState.COUNTING_DOWN_OWN_TURN:
            GUI.Label(textLabelRect, FormatCountdownString(secondsLeftInCountdown), textStyle);
			break;
		case TimeoutController.TimeoutState.TIMED_OUT:
            GUI.Label(textLabelRect, "Timed out!");
			break;
		}
	}

    private void DrawBackground(TimeoutController.TimeoutState timeoutState)
    {
        // Only the counting-down and inactive states have a background, so TIMED_OUT shows its
        // text alone.
        switch (timeoutState)
        {
            case TimeoutController.TimeoutState.COUNTING_DOWN_OWN_TURN:
                timeoutSelfSlice.DrawAt(backgroundPosition);
                break;
            case TimeoutController.TimeoutState.TIMEOUT_INACTIVE:
                timeoutOpponentSlice.DrawAt(backgroundPosition);
                break;
        }
    }
}
