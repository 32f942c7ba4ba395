/*
 * Holds one billiards player action: shot direction, hit point, action kind, starting step and
 * gender. The factories build placement and post-shot-animation actions with unused fields zeroed,
 * and CopyOf duplicates every field into a new instance.
 */
using UnityEngine;

public class BilliardsPlayerAction
{
    public Vector3 direction;
    public Vector2 hitpoint;
    public ShotType shotType;
    public int fromStep;
    public Gender gender;

    public BilliardsPlayerAction(Vector3 direction, Vector2 hitpoint, ShotType shotType, int fromStep, Gender gender)
    {
        this.hitpoint = hitpoint;
        this.direction = direction;
        this.shotType = shotType;
        this.fromStep = fromStep;
        this.gender = gender;
    }

    public static BilliardsPlayerAction CreateForWhiteballPlacement(int fromStep, Gender gender, Vector3 position)
    {
        // Placement reuses hitpoint for the table position's x and z and drops the height, so (1,
        // 0.5, 2) becomes (1, 2).
        return new BilliardsPlayerAction(Vector3.zero, new Vector2(position.x, position.z), ShotType.whiteballPlacement, fromStep, gender);
    }

    internal static BilliardsPlayerAction CreateForPostTurnAnimation(int fromStep, Gender gender)
    {
        return new BilliardsPlayerAction(Vector3.zero, Vector2.zero, ShotType.postShotAnimation, fromStep, gender);
    }

    public enum ShotType { regularShot, breakShot, whiteballPlacement, postShotAnimation }

    public static BilliardsPlayerAction CopyOf(BilliardsPlayerAction other)
    {
        // A null source gives back null instead of throwing.
        if (other == null)
        {
            return null;
        }
        return new BilliardsPlayerAction(other.direction, other.hitpoint, other.shotType, other.fromStep, other.gender);
    }
}
