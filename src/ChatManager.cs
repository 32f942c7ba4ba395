/// <summary>
/// Forwards text to a chat window and reports whether it is open and its closed height. Each method
/// fetches the window from Surreal.chat again whenever the cached reference is null.
/// </summary>
public class ChatManager
{
	private SurrealChat chatWindow;

    private bool canMoveIt;

    public bool IsHandlingInput;

    public ChatManager()
    {
		chatWindow = Surreal.chat;
    }

    public void AddLine(string text)
    {
		if (chatWindow == null) { chatWindow = Surreal.chat; }
		chatWindow.AddSystemMessage(text);
    }

    public bool IsChatUiActive()
    {
		if (chatWindow == null)  {  chatWindow = Surreal.chat; }
		return chatWindow.IsOpen();
    }

	public int GetChatUiClosedHeight()
	{
		if (chatWindow == null) {  chatWindow = Surreal.chat; }

		// Falls back to a height of 80 when no chat window can be found yet.
		if (chatWindow != null) return chatWindow.GetClosedHeight();
		else return 80;
	}
}
