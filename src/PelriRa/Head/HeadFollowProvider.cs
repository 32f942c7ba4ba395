/*
 * Abstract source of a head offset and rotation relative to a center, read by HeadFollow.
 */
using UnityEngine;

namespace PelriRa.Head
{
  public abstract class HeadFollowProvider : MonoBehaviour
  {
    public bool bDontFollow = false;
    public abstract Vector3 MovementFromCenter();
    public abstract Quaternion RotationFromCenter();
    public abstract void UpdateCenter(Quaternion qUpdate);
  }
}
