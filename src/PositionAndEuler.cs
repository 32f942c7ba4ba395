using UnityEngine;

/// <summary>
/// One ball's local position and local euler angles, as carried inside a BallHit.
/// </summary>
public class PositionAndEuler
{
    public Vector3 position;
    public Vector3 eulerAngles;

    public PositionAndEuler()
    {
    }

    public PositionAndEuler(Vector3 position, Vector3 eulerAngles)
    {
        this.position = position;
        this.eulerAngles = eulerAngles;
    }
}
