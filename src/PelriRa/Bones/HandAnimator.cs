/*
 * Poses an avatar's two arms and hands from Leap frames, either from the local device or from
 * frames received from other players. Awake collects the HandAnimatorBone markers below this
 * object into a type-and-side map, caches the shoulder, arm, elbow and wrist bones, and measures
 * segment lengths. With myLeap set, LateUpdate only reads the local device and periodically sends
 * the serialized frame to other players; otherwise it drains frames queued by RemoteFrameUpdate.
 * Each accepted hand becomes an ArmState target through UpdateWithLeapHand, and UpdateWithStates
 * pulls the bones toward it with a strength that fades as the target ages.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using Debug = UnityEngine.Debug;
using Leap;
using UnityEngine;

namespace PelriRa.Bones
{
    public class HandAnimator : MonoBehaviour
    {
        // Fields.
        private Frame PreviousFrame;
        /// <summary>
        /// The last remote frame drawn and the Time.time at which it was dequeued; it is drawn
        /// again while no newer frame arrives.
        /// </summary>
        private float PreviousFrameTimestamp;
        /// <summary>
        /// Frames from other players, filled by RemoteFrameUpdate and drained one per LateUpdate on
        /// the remote path.
        /// </summary>
        public Queue<Frame> RemoteHandFrames = new Queue<Frame>();

        /// <summary>
        /// When true, LateUpdate sends local frames and does not animate from the queue.
        /// </summary>
        public bool myLeap;

        // Properties.

        public HandController HandController;

        public int ArmDropMilliseconds = 800;
        public float ArmDropMotionExponent = 4f;

        // Private.

        private Transform vLeftShoulder;
        private Transform vRightShoulder;
        private Transform vLeftArm;
        private Transform vRightArm;
        private Transform vLeftElbow;
        private Transform vRightElbow;

        private RiggedHand vLeftHand;
        private RiggedHand vRightHand;

        /// <summary>
        /// Every type and side pair exists from construction and holds null until Awake finds a
        /// matching bone.
        /// </summary>
        private readonly IDictionary<HandAnimatorBone.BoneType, IDictionary<HandAnimatorBone.BoneSide, HandAnimatorBone>> vBoneMap;

        private float vShoulderToArmBaseDist;
        private float vArmToElbowDist;
        private float vElbowToHandDist;

        private ArmState vLastStateLeft;
        private ArmState vLastStateRight;

        // Constructor.

        public HandAnimator()
        {
            vBoneMap = new Dictionary<HandAnimatorBone.BoneType, IDictionary<HandAnimatorBone.BoneSide, HandAnimatorBone>>();
            var boneTypes = (HandAnimatorBone.BoneType[])Enum.GetValues(typeof(HandAnimatorBone.BoneType));
            var boneSides = (HandAnimatorBone.BoneSide[])Enum.GetValues(typeof(HandAnimatorBone.BoneSide));
            foreach (var boneType in boneTypes)
            {
                vBoneMap.Add(boneType, new Dictionary<HandAnimatorBone.BoneSide, HandAnimatorBone>());
                foreach (var boneSide in boneSides)
                {
                    vBoneMap[boneType].Add(boneSide, null);
                }
            }
        }
        
        public void Awake()
        {
            // Without an assigned controller, the first HandController whose name contains this
            // object's name is taken.
            if (HandController == null)
            {
                var controllers = FindObjectsOfType<HandController>();
                if (controllers != null && controllers.Length > 0)
                {
                    foreach (var controller in controllers)
                    {
                        if (controller.name.Contains(name))
                        {
                            HandController = controller;
                            break;
                        }
                    }
                }
            }

            var bones = FindObjectsOfType<HandAnimatorBone>();
            var parentTransform = gameObject.transform;
            foreach (var bone in bones)
            {
                // Only bones below this object count, so each avatar keeps its own; a later bone
                // with the same type and side replaces an earlier one.
                if (!bone.gameObject.transform.IsChildOf(parentTransform))
                {
                    continue;
                }

                vBoneMap[bone.Type][bone.Side] = bone;
            }

            // A shoulder, arm, elbow and wrist bone must exist on both sides below this object,
            // and each wrist must carry a RiggedHand.
            vLeftShoulder = vBoneMap[HandAnimatorBone.BoneType.Shoulder][HandAnimatorBone.BoneSide.Left].transform;
            vRightShoulder = vBoneMap[HandAnimatorBone.BoneType.Shoulder][HandAnimatorBone.BoneSide.Right].transform;
            vLeftArm = vBoneMap[HandAnimatorBone.BoneType.Arm][HandAnimatorBone.BoneSide.Left].transform;
            vRightArm = vBoneMap[HandAnimatorBone.BoneType.Arm][HandAnimatorBone.BoneSide.Right].transform;
            vLeftElbow = vBoneMap[HandAnimatorBone.BoneType.Elbow][HandAnimatorBone.BoneSide.Left].transform;
            vRightElbow = vBoneMap[HandAnimatorBone.BoneType.Elbow][HandAnimatorBone.BoneSide.Right].transform;
            vLeftHand = vBoneMap[HandAnimatorBone.BoneType.Wrist][HandAnimatorBone.BoneSide.Left].GetComponent<RiggedHand>();
            vRightHand = vBoneMap[HandAnimatorBone.BoneType.Wrist][HandAnimatorBone.BoneSide.Right].GetComponent<RiggedHand>();

            vLeftHand.SetController(HandController);
            vRightHand.SetController(HandController);

            // The lengths come from the left side's pose at Awake and serve both arms.
            vShoulderToArmBaseDist = (vLeftArm.position - vLeftShoulder.position).magnitude;
            vArmToElbowDist = (vLeftElbow.position - vLeftArm.position).magnitude;
            vElbowToHandDist = (vLeftHand.gameObject.transform.position - vLeftElbow.position).magnitude;
        }

        /// <summary>
        /// Frames that arrive while no controller is set are dropped.
        /// </summary>
        public void RemoteFrameUpdate(Frame remoteFrame)
        {
            if (HandController != null)
            {
                // If the controller's grandparent name contains "fuse" in any case, the first
                // other HandController found takes over and both hands are rebound to it before
                // the frame is queued.
                if (HandController.transform.parent.parent.name.ToLower().Contains("fuse"))
                {
                    Debug.LogWarning("resetting hand controller to remote at " + DateTime.Now);
                    var controllers = FindObjectsOfType<HandController>();
                    foreach (var controller in controllers)
                    {
                        if (controller == HandController)
                        {
                            continue;
                        }
                        HandController = controller;
                        vLeftHand.SetController(HandController);
                        vRightHand.SetController(HandController);
                        break;
                    }
                }
                RemoteHandFrames.Enqueue(remoteFrame);
            }
        }

        public void LateUpdate()
        {
            // The component disables itself in levels whose name starts with this prefix.
            if (Application.loadedLevelName.ToLower().StartsWith("ticket"))
            {
                enabled = false;
                return;
            }
            if (HandController == null)
            {
                HandController = FindObjectOfType<HandController>();
            }
            if (HandController != null && myLeap)
            {
                // Local frames are read only while Hotspot.hotSunavi is set or in a "bathroom"
                // level; this path moves no bones.
                if (Hotspot.hotSunavi != null || Application.loadedLevelName.StartsWith("bathroom"))
                {
                    bool hadHands = false;
                    var frame = HandController.GetFrame();
                    if (frame != null && frame.IsValid)
                    {
                        foreach (var leapHand in frame.Hands)
                        {
                            if (!HandUtil.AllowHand(leapHand))
                            {
                                continue;
                            }
                            hadHands = true;
                        }
                    }

                    // A frame is sent only inside a Photon room, with at least one allowed hand,
                    // on every tenth rendered frame; at 60 frames per second that is six sends a
                    // second.
                    if (hadHands && PhotonNetwork.room != null &&
                        !Application.loadedLevelName.ToLower().StartsWith("ticket") && Time.frameCount % 10 == 0)
                    {
                        Hotspot.Router.RPC("UpdateLeapHands", PhotonTargets.Others, frame.Serialize);
                    }
                }
            }
            if (HandController != null && !myLeap)
            {
                bool hadHands = false;
                Frame frame = PreviousFrame;
                // After more than two seconds without a new frame the held one is dropped, so the
                // arms stop being driven.
                if (Time.time - PreviousFrameTimestamp > 2f)
                {
                    frame = null; // Prevent stutters of hand being visible.
                    PreviousFrame = null;
                }
                // One queued frame is used per LateUpdate; with an empty queue the previous frame
                // keeps the arm posed between arrivals.
                if (RemoteHandFrames != null && RemoteHandFrames.Count > 0)
                {
                    frame = RemoteHandFrames.Dequeue();
                    PreviousFrame = frame;
                    PreviousFrameTimestamp = Time.time;
                }
                if (frame != null)
                {
                    foreach (var leapHand in frame.Hands)
                    {
                        if (!HandUtil.AllowHand(leapHand, true))
                        {
                            continue;
                        }

                        hadHands = true;
                        UpdateWithLeapHand(leapHand);
                    }
                }
                if (hadHands)
                {
                    UpdateWithStates(true);
                    UpdateWithStates(false);
                }
            }
        }

        /// <summary>
        /// Wrist and elbow positions go through ToUnityScaled and the controller's transform into
        /// world space, and the rigged hand is updated so its resulting rotation can be stored.
        /// </summary>
        private void UpdateWithLeapHand(Hand pLeapHand)
        {
            Transform mainControlTx = HandController.gameObject.transform;

            Arm leapArm = pLeapHand.Arm;
            bool isLeftArm = pLeapHand.IsLeft;

            var armTx = isLeftArm ? vLeftArm : vRightArm;
            var handObject = isLeftArm ? vLeftHand : vRightHand;
            var handTx = handObject.gameObject.transform;

            Vector3 handPos = mainControlTx.TransformPoint(pLeapHand.WristPosition.ToUnityScaled());
            Quaternion handRot = handTx.rotation;

            Vector3 leapElbowPos = mainControlTx.TransformPoint(leapArm.ElbowPosition.ToUnityScaled());
            Vector3 elbowDelta = leapElbowPos - armTx.position;

            // Only the elbow's direction comes from Leap: with the arm joint at the origin, a Leap
            // elbow at (0, -0.5, 0) and a length of 0.3, the target is (0, -0.3, 0).
            Vector3 elbowPos = armTx.position + elbowDelta.normalized * vArmToElbowDist;

            if (handObject.GetLeapHand() != pLeapHand)
            {
                handObject.SetLeapHand(pLeapHand);
                handObject.InitHand();
            }
            handObject.UpdateHand();

            ArmState state = new ArmState();
            state.ElbowPos = elbowPos;
            state.HandPos = handPos;
            state.HandRot = handTx.rotation;
            state.Watch = Stopwatch.StartNew();
            if (isLeftArm)
            {
                vLastStateLeft = state;
            }
            else
            {
                vLastStateRight = state;
            }
        }

        private class ArmState
        {
            public Vector3 HandPos;
            public Vector3 ElbowPos;
            public Quaternion HandRot;

            public Stopwatch Watch;
        }

        private void UpdateWithStates(bool pIsLeft)
        {
            var state = pIsLeft ? vLastStateLeft : vLastStateRight;
            if (state == null || state.Watch == null)
            {
                return;
            }
            // Strength falls from 1 to 0 over ArmDropMilliseconds and is raised to
            // ArmDropMotionExponent: with 800 ms and exponent 4, a 400 ms old target gives 0.5^4 =
            // 0.0625, while a fresh one gives 1 and snaps the bones onto it.
            var delta = Math.Max(0,1f - (state.Watch.ElapsedMilliseconds / (float)ArmDropMilliseconds));
            delta = (float)Math.Pow(delta, ArmDropMotionExponent);
            var sideFactor = pIsLeft ? 1 : -1;
            var armTx = pIsLeft ? vLeftArm : vRightArm;
            var elbowTx = pIsLeft ? vLeftElbow : vRightElbow;
            var handObject = pIsLeft ? vLeftHand : vRightHand;
            var handTx = handObject.gameObject.transform;

            Vector3 elbowPos = Vector3.Lerp(elbowTx.position, state.ElbowPos, delta);
            Vector3 handPos = Vector3.Lerp(handTx.position, state.HandPos, delta);
            
            Vector3 armDelta = elbowPos - armTx.position;
            Vector3 elbowDelta = handPos - elbowPos;

            // Actual rotations.
            Quaternion armRot = Quaternion.FromToRotation(Vector3.up, armDelta);
            // Each bone's local up axis is turned along its segment: the upper arm toward the
            // elbow, the forearm toward the hand.
            Quaternion elbowRot = Quaternion.FromToRotation(Vector3.up, elbowDelta);
            // The hand rotation is taken relative to the forearm, and only its twist about the
            // forearm axis is kept, plus a quarter turn mirrored per side.
            Quaternion handRotScaled = Quaternion.Inverse(elbowRot) * state.HandRot;
            Quaternion handRotScaledTwist = handRotScaled.GetTwist(Vector3.up, Vector3.right) * Quaternion.AngleAxis(90 * sideFactor, Vector3.up);
            
            // The wrist twist is spread along the limb, 20 percent on the upper arm and 60 percent
            // on the forearm, over fixed side-mirrored offsets of 180 and 120 degrees.
            armTx.rotation = armRot * Quaternion.AngleAxis(-180 * sideFactor, Vector3.up) * Quaternion.Slerp(Quaternion.identity, handRotScaledTwist, 0.2f);

            elbowTx.position = elbowPos;
            elbowTx.rotation = elbowRot * Quaternion.AngleAxis(-120 * sideFactor, Vector3.up) * Quaternion.Slerp(Quaternion.identity, handRotScaledTwist, 0.6f);

            handTx.position = handPos;
            handTx.rotation = Quaternion.Slerp(handTx.rotation, state.HandRot, delta);

            // At zero strength the side is left alone until UpdateWithLeapHand stores a new
            // target.
            if (delta <= 0)
            {
                state.Watch = null; // Stop updating the arm.
            }
        }
    }
}
