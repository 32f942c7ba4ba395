/*
 * Drives a FullBodyBipedIK character's hands, elbows and fingers from two HandCoordinator objects,
 * one per hand. Until a HandController and a coordinator are known, LateUpdate keeps searching: it
 * takes the controller from the player object and the coordinators from root objects named after
 * this one. Once they are found, each frame UpdateHandTarget blends the hand effector weight
 * toward 1 or 0 and copies the coordinator's pose into the effector and finger target rotations.
 * It then slerps the bones toward that pose by the same weight. The finger lists can be filled
 * from the hand bone hierarchy through a context-menu command.
 */
using UnityEngine;
using UnityEngine.Serialization;
using System.Collections.Generic;
using RootMotion.FinalIK;
using Leap;

namespace RootMotion.Demos {
	/// <summary>
	/// Setting up arms to be controlled by Leap Motion Controller.
	/// </summary>
	public class FBBIKLeapMotion : MonoBehaviour {

		/// <summary>
		/// One character finger: bones run from base to tip, and targetRotations holds one world
		/// rotation per bone, sized in Start and written by UpdateHandTarget.
		/// </summary>
		[System.Serializable]
		public class Finger {
			public List<Transform> bones = new List<Transform>(0);
			public Quaternion[] targetRotations = new Quaternion[0];
		}

		public FullBodyBipedIK ik; // Reference to the FBBIK component
		public HandController handController;
		public HandCoordinator leftHandy;
		public HandCoordinator rightHandy;

		[Tooltip("Position offset of the hand relative to the Leap hand")]
		public Vector3 handPositionOffset;
		[Tooltip("Bone orientation conversion for the hands")]
		public Vector3 handRotationOffset;

		[Header("Fingers")]
		[Tooltip("Bone orientation conversion for the fingers")]
		public Vector3 fingerRotationOffset;
		[Tooltip("Left hand fingers from thumb to pinky")]
		public List<Finger> leftFingers;
		[Tooltip("Right hand fingers from thumb to pinky")]
		public List<Finger> rightFingers;

		[Header("Hands")]
		[Tooltip("How fast will IK weights be blended in/out when the hand is found/lost")]
		public float weightSpeed = 3f;
		[Tooltip("Leap fingers bone count - character finger bone count")]
		public int fingerIndexOffset = 1;

		/// <summary>
		/// Maximum elbow bend-goal weight; it is scaled by the hand weight, so 0.1 at half hand
		/// weight gives 0.05.
		/// </summary>
		[Range(0, 1)]
		[Header("Elbows")]
		public float bendGoalWeight = 0.1f;

		/// <summary>
		/// Set once the player object is reachable and the HandController lookup has been tried.
		/// </summary>
		private bool bHandsChecked = false;

		[ContextMenu("Assign Fingers Automatically")]
		private void AutoAssignFingers() {
			leftFingers = FindFingers (ik.references.leftHand);
			rightFingers = FindFingers (ik.references.rightHand);
		}

		/// <summary>
		/// Reads the first five children of the hand in the order 4, 0, 1, 3, 2 to build a
		/// thumb-to-pinky list, so the hand needs at least five children in that layout.
		/// </summary>
		private List<Finger> FindFingers(Transform hand) {
			List<Finger> fingers = new List<Finger>(0);

			// Assuming Leap HandModel FingerModel order
			var newFinger = new Finger();
			AddFingerBonesRecursive(hand.GetChild(4), ref newFinger);
			fingers.Add(newFinger);
			
			newFinger = new Finger();
			AddFingerBonesRecursive(hand.GetChild(0), ref newFinger);
			fingers.Add(newFinger);
			
			newFinger = new Finger();
			AddFingerBonesRecursive(hand.GetChild(1), ref newFinger);
			fingers.Add(newFinger);
			
			newFinger = new Finger();
			AddFingerBonesRecursive(hand.GetChild(3), ref newFinger);
			fingers.Add(newFinger);
			
			newFinger = new Finger();
			AddFingerBonesRecursive(hand.GetChild(2), ref newFinger);
			fingers.Add(newFinger);

			return fingers;
		}

		/// <summary>
		/// Follows the chain while each bone has exactly one child; the bone where it stops, with
		/// none or several children, is still added as the tip.
		/// </summary>
		private void AddFingerBonesRecursive(Transform transform, ref Finger finger) {
			finger.bones.Add(transform);

			if (transform.childCount != 1) return;
			
			AddFingerBonesRecursive(transform.GetChild(0), ref finger);
		}

		/// <summary>
		/// targetRotations must match the bone counts, because UpdateHandTarget indexes both arrays
		/// with the same loop, so the finger lists have to be filled before Start.
		/// </summary>
		void Start() {
			ik.solver.leftArmMapping.maintainRotationWeight = 1f;
			ik.solver.rightArmMapping.maintainRotationWeight = 1f;
			
			foreach (Finger finger in leftFingers) {
				finger.targetRotations = new Quaternion[finger.bones.Count];
			}
			
			foreach (Finger finger in rightFingers) {
				finger.targetRotations = new Quaternion[finger.bones.Count];
			}
		}

		private void LateUpdate() {
			if (handController != null && (leftHandy != null || rightHandy != null)) {
				// Both sides run even when one coordinator is missing; that side's weight simply
				// fades to zero.
				UpdateHandTarget(ik.solver.leftHandEffector, leftHandy, leftFingers, ik.solver.leftArmChain);
				UpdateHandTarget(ik.solver.rightHandEffector, rightHandy, rightFingers, ik.solver.rightArmChain);
			} else if (!bHandsChecked || null == leftHandy || null == rightHandy) {
				// bHandsChecked is set only once the player object is reachable. Until then, and
				// while no coordinator is found, this branch, including the name searches below,
				// runs every frame. With no
				// HandController under the player, the component disables itself.
				if (null == handController && null != global::Hotspot.hotSunavi && null != global::Hotspot.hotSunavi.monoLocationManager && null != global::Hotspot.hotSunavi.monoLocationManager.GoOvrPlayer) {
					bHandsChecked = true;
					handController = global::Hotspot.hotSunavi.monoLocationManager.GoOvrPlayer.GetComponentInChildren<HandController>();
					if (null == handController) {
						this.enabled = false;
					}
				}
				if (null == leftHandy || null == rightHandy) {
					// The leading slash limits GameObject.Find to root objects, named after this
					// object plus a side suffix.
					GameObject goLHand = GameObject.Find("/" + name + "-leaper-left");
					if (null != goLHand) {
						leftHandy = goLHand.GetComponent<HandCoordinator>();
					}
					GameObject goRHand = GameObject.Find("/" + name + "-leaper-right");
					if (null != goRHand) {
						rightHandy = goRHand.GetComponent<HandCoordinator>();
					}
				}
			}
		}

		/// <summary>
		/// These helpers return the first entry matching the side in list order, or null when none
		/// does.
		/// </summary>
		private Leap.Hand GetLeftHand(HandList handList) {
			foreach (Leap.Hand hand in handList) {
				if (hand.IsLeft) {
					return hand;
				}
			}
			return null;
		}

		private Leap.Hand GetRightHand(HandList handList) {
			foreach (Leap.Hand hand in handList) {
				if (hand.IsRight) {
					return hand;
				}
			}
			return null;
		}

		private HandModel GetLeftHand(HandModel[] handModels) {
			foreach (HandModel handModel in handModels) {
				if (handModel.GetLeapHand().IsLeft) {
					return handModel;
				}
			}
			return null;
		}

		private HandModel GetRightHand(HandModel[] handModels) {
			foreach (HandModel handModel in handModels) {
				if (handModel.GetLeapHand().IsRight) {
					return handModel;
				}
			}
			return null;
		}
		
		/// <summary>
		/// The target weight is 1 only when the coordinator exists and its scale is nonzero.
		/// MoveTowards caps each step at deltaTime * weightSpeed, so with speed 3 at 0.02 s per
		/// frame the weight rises by 0.06 a frame and reaches 1 in about 17 frames.
		/// </summary>
		private void UpdateHandTarget(IKEffector effector, HandCoordinator handy, List<Finger> fingers, FBIKChain chain) {
			float w = null == handy? 0f: 1f;
			if (handy != null && handy.transform.localScale == Vector3.zero) {
				w = 0f;
			}
			effector.positionWeight = Mathf.MoveTowards (effector.positionWeight, w, Time.deltaTime * weightSpeed);

			// While the hand is hidden, the effector keeps its last pose and only the weight
			// fades.
			if (handy != null && handy.transform.localScale != Vector3.zero) {
				effector.rotation = handy.transform.rotation;
				effector.position = handy.transform.position + effector.rotation * handPositionOffset;

				// i runs thumb to pinky in the same order as the fingers list. j takes the four
				// joint rotations the coordinator supplies, as many as the finger has bones.
				for (int i = 0; i < 5; i++) {
					// Needs five entries in fingers; the j < Length check skips joints beyond the
					// finger's bone count.
					for (int j = 0; j < 4; j++) {
						if (j < fingers[i].targetRotations.Length) {
							Quaternion quat = Quaternion.identity;
							switch (i) {
							case 0:
								quat = handy.Thumb[j];
								break;
							case 1:
								quat = handy.Index[j];
								break;
							case 2:
								quat = handy.Middle[j];
								break;
							case 3:
								quat = handy.Ring[j];
								break;
							case 4:
								quat = handy.Pinky[j];
								break;
							}
							fingers[i].targetRotations[j] = quat;
						}
					}
				}

				// Points the elbow bend toward the back of the tracked hand.
				chain.bendConstraint.direction = handy.transform.rotation * Vector3.back;
			}
			
			
			// Update hand bone
			effector.bone.localRotation = Quaternion.Slerp(effector.bone.localRotation, Quaternion.Inverse(effector.bone.parent.rotation) * (effector.rotation * Quaternion.Euler(handRotationOffset)), effector.positionWeight);
			
			// Update finger bones
			foreach (Finger finger in fingers) {								
				for (int i = 0; i < finger.bones.Count; i++) {
					// Multiplying by the inverse parent rotation turns the world target into a
					// local rotation. At weight 0 the animated pose is kept, and at 1 the tracked
					// pose replaces it.
					finger.bones[i].localRotation = Quaternion.Slerp(finger.bones[i].localRotation, Quaternion.Inverse(finger.bones[i].parent.rotation) * (finger.targetRotations[i] * Quaternion.Euler(fingerRotationOffset)), effector.positionWeight);
				}
			}
			
			// Ties the bend goal to the hand blend, so a lost hand also stops bending the elbow.
			chain.bendConstraint.weight = effector.positionWeight * bendGoalWeight;
		}
	}
}
