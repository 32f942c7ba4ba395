using UnityEngine;

/// <summary>
/// A receiver of one touch or mouse gesture, picked by TouchAndMousePointerInputController when
/// the gesture starts and kept until it ends.
/// </summary>
public interface TouchOrMouseHandler
{
    void OnMoved(Vector2 pointerPosition, Vector2 positionChange, float timeDiff, Vector2 secondPointerPosition);

    bool HasGestureEnded();

    void OnGestureEnding();
}
