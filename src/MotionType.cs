/// <summary>
/// Serializable choice between walk-cycle motion and grounded motion.
/// </summary>
[System.Serializable]
public enum MotionType
{
    WalkCycle = 0,
    Grounded = 1,
}
