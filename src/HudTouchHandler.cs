/*
 * Claims a press for the HUD when chat is active, the press's y is below the closed chat UI
 * height, or the corner menu is open or touched. It mirrors that choice into the chat manager's
 * IsHandlingInput flag.
 */
using UnityEngine;

class HudTouchHandler : TouchOrMouseHandler
{
    private ChatManager chatManager;
    private BillardCornerMenu cornerMenu;

    public HudTouchHandler(ChatManager chatManager, BillardCornerMenu cornerMenu)
    {
        this.chatManager = chatManager;
        this.cornerMenu = cornerMenu;
    }

    public bool WantsToHandle(Vector2 pointerPosition)
    {
        bool isPointerInTopLeftCorner = pointerPosition.y < this.chatManager.GetChatUiClosedHeight();
        if (this.chatManager.IsChatUiActive() ||
                isPointerInTopLeftCorner ||
                this.cornerMenu.IsOpen() ||
                this.cornerMenu.IsTouchInCorner(pointerPosition))
        {
            this.chatManager.IsHandlingInput = true;
            return true;
        }

        this.chatManager.IsHandlingInput = false;
        return false;
    }

    public void OnMoved(Vector2 pointerPosition, Vector2 positionChange, float timeDiff, Vector2 secondPointerPosition)
    {
    }

    public bool HasGestureEnded()
    {
        return false;
    }

    public void OnGestureEnding()
    {
        // Clears the flag that WantsToHandle set once the gesture ends.
        this.chatManager.IsHandlingInput = false;
    }
}
