using UnityEngine;

/// <summary>
/// A Leap hand controller on a child of the avatar that pulls the avatar's hands to the tracked
/// Leap hands. IKActioner relays the Animator's OnAnimatorIK to it by message.
/// </summary>
public class IKLeapHandController : HandController
{
	void OnAnimatorIK()
	{
		Animator animator = GetComponentInParent<Animator>();
		if (animator == null)
			return;
		foreach (HandModel hand in GetAllGraphicsHands())
		{
			AvatarIKGoal goal = hand.GetLeapHand().IsLeft ? AvatarIKGoal.LeftHand : AvatarIKGoal.RightHand;
			animator.SetIKPositionWeight(goal, 1f);
			animator.SetIKRotationWeight(goal, 1f);
			animator.SetIKPosition(goal, hand.GetPalmPosition());
			animator.SetIKRotation(goal, hand.GetPalmRotation());
		}
	}
}
