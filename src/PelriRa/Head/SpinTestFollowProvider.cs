/*
 * Feeds HeadFollow from a child named SpinTest: its local offset converted to a world-space vector
 * and its local rotation. UpdateCenter is ignored.
 */
using UnityEngine;

namespace PelriRa.Head
{
  public class SpinTestFollowProvider : HeadFollowProvider
  {
    private Transform vSpinTest;

    public void Awake() {
      vSpinTest =   GameObject.Find(gameObject.name + "/SpinTest").transform;
    }

    public override Vector3 MovementFromCenter()
    {
      // TransformVector applies this object's rotation and scale but not its position.
      return gameObject.transform.TransformVector(vSpinTest.localPosition);
    }

    public override Quaternion RotationFromCenter()
    {
      return vSpinTest.localRotation;
    }

    public override void UpdateCenter(Quaternion qUpdate) {
      
    }
  }
}
