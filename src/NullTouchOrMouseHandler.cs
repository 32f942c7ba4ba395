/*
 * Does nothing on every call; the input controller returns it when no other handler claims the
 * press.
 */
using UnityEngine;

public class NullTouchOrMouseHandler : TouchOrMouseHandler
{
    public void OnMoved(Vector2 pointerPosition, Vector2 positionChange, float timeDiff, Vector2 secondPointerPosition)
    {
    }

    public bool HasGestureEnded()
    {
        return false;
    }

    public void OnGestureEnding()
    {
    }
}
