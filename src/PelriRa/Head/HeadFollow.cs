/*
 * Bends a character's spine and head toward a tracked head position and rotation supplied by a
 * HeadFollowProvider. Start is a coroutine that waits until the scene, the nav agent and the
 * provider are ready, then records the rest distances between the hips, spine, neck and head bones
 * and sets bFullyInitialized. LateUpdate runs after animation and has two modes. With no head
 * effector, it spreads the bones along the hips-to-head line in proportion to their rest lengths
 * and rotates them to match. With a head effector, it only clamps the provider's rotation and
 * writes it to the effector.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using RootMotion.Demos;
using RootMotion.FinalIK;
using PelriRa.Bones;
using UnityEngine;

namespace PelriRa.Head
{
  public class HeadFollow : MonoBehaviour
  {
    public SurrealNavAgent mySunavi;
    public FBBIKHeadEffector headEffector;
    public FullBodyBipedIK fbb;
    public FBBIKLeapMotion fbleap;

    public HeadFollowProvider FollowProvider;

    public Transform Hips;
    public Transform Spine;
    public Transform Spine1;
    public Transform Spine2;
    public Transform Neck;
    public Transform Head; //not const!!

    public float NeckShortenAmount = 0.07f;
    public float HeadForwardAmount = 0.08f;

    private enum BoneType
    {
      Hips, Spine, Spine1, Spine2, Neck, Head
    }

    /// <summary>
    /// Connects one bone to the next in the chain, keyed in vBoneLinkMap by its From bone.
    /// PosDistPerc is this link's share of the whole rest length, and FromPosPerc is where its From
    /// bone sits along the hips-to-head line, from 0 to 1.
    /// </summary>
    class BoneLink
    {
      public BoneType From;
      public BoneType To;
      public Vector3 PosDiff;
      public float PosDist;
      public float PosDistPerc;
      public float FromPosPerc;
    }

    class BoneChange
    {
      public Vector3 NewPos;
    }

    private BoneType[] vBones;
    private IDictionary<BoneType, Transform> vBoneTxMap;
    private IDictionary<BoneType, BoneChange> vBoneChangeMap;
    private IDictionary<BoneType, BoneLink> vBoneLinkMap;

    private Quaternion vOrigHeadRot;
    private Quaternion vMaxLeftRot;
    private Quaternion vMaxRightRot;

    public float fMaxHeadEffectorHeight;
    public float fActualHeadEffectorHeight;
    public float fHeadHeight = 1.6f;
    private float vFullBonePosDist;

    public bool bFullyInitialized = false;

    public Vector3 CurrentClampedRotation = Vector3.zero;

    public void Awake()
    {
      vBones = new[] {
        BoneType.Hips, BoneType.Spine, BoneType.Spine1, BoneType.Spine2, BoneType.Neck, BoneType.Head
      };
      vBoneTxMap = new Dictionary<BoneType, Transform> {
        { BoneType.Hips, Hips },
        { BoneType.Spine, Spine },
        { BoneType.Spine1, Spine1 },
        { BoneType.Spine2, Spine2 },
        { BoneType.Neck, Neck },
        { BoneType.Head, Head },
      };
      vBoneChangeMap = new Dictionary<BoneType, BoneChange>();

      vBoneLinkMap = new Dictionary<BoneType, BoneLink>();
      var vAllBones = vBoneTxMap.Keys.ToArray();
      // Stops one short of the end, so Head gets neither a link nor a change entry.
      // SetBoneTransforms relies on this by breaking before it would read the entry for Head.
      for (var i = 0; i < vAllBones.Length - 1; ++i) {
        vBoneLinkMap.Add(vAllBones[i], new BoneLink {
          From = vAllBones[i],
          To = vAllBones[i + 1],
        });

        vBoneChangeMap.Add(vAllBones[i], new BoneChange());
      }
    }

    public void OnDisable()
    {
    }

    public IEnumerator Start()
    {
      // Each wait polls every 0.1 seconds and does not time out, so initialization stays pending
      // until every condition holds.
      while (Head == null)
        yield return new WaitForSeconds(.1f);
      while (Hotspot.hotSunavi == null)
        yield return new WaitForSeconds(.1f);
      while (Hotspot.hotSunavi.bInitialized == false)
        yield return new WaitForSeconds(.1f);
      while (Hotspot.hotSunavi.monoLocationManager == null)
        yield return new WaitForSeconds(.1f);
      while (Hotspot.hotSunavi.monoLocationManager.bLocationsLoaded == false)
        yield return new WaitForSeconds(.1f);
      while (Hotspot.hotSunavi.monoLocationManager.GoOvrPlayer == null)
        yield return new WaitForSeconds(.1f);

      mySunavi = GetComponent<SurrealNavAgent>();

      while (mySunavi == null)
        yield return new WaitForSeconds(.1f);

      while (mySunavi.bInitialized == false)
        yield return new WaitForSeconds(.1f);

      fHeadHeight = Head.position.y - transform.position.y;

      while (FollowProvider == null) {
        yield return new WaitForSeconds(0.1f);
      }

      // Requires the provider to be an OculusFollowProvider. Any other subclass throws here, which
      // ends the coroutine with bFullyInitialized still false.
      var vProvider = (OculusFollowProvider)FollowProvider;
      vProvider.Awake();

      //HEAD CLAMP
      vOrigHeadRot = Head.rotation;
      // Yaw limits 60 degrees either side of the starting head yaw.
      vMaxLeftRot = Quaternion.Euler(new Vector3(vOrigHeadRot.eulerAngles.x, vOrigHeadRot.eulerAngles.y - 60.0f, vOrigHeadRot.z));
      vMaxRightRot = Quaternion.Euler(new Vector3(vOrigHeadRot.eulerAngles.x, vOrigHeadRot.eulerAngles.y + 60.0f, vOrigHeadRot.z));

      //BODY POSITION + CLAMPING
      vFullBonePosDist = 0;
      if (headEffector != null)
        fMaxHeadEffectorHeight = headEffector.transform.position.y - transform.position.y;
      // Measured from the current pose, so this total is the rest length of the chain that
      // CalcBoneLinkPercentages divides by.
      foreach (var vBoneLink in vBoneLinkMap.Values) {
        vBoneLink.PosDiff = vBoneTxMap[vBoneLink.To].position - vBoneTxMap[vBoneLink.From].position;
        vBoneLink.PosDist = vBoneLink.PosDiff.magnitude;
        vFullBonePosDist += vBoneLink.PosDist;
      }

      bFullyInitialized = true;
    }

    public void LateUpdate()
    {
      if (fbb.enabled) {

        var vCanFollow = FollowProvider != null
          && bFullyInitialized;

        // Without a provider, following is still allowed when an OVR display exists but no tracker
        // is present.
        if (vCanFollow == false) {

          vCanFollow = OVRManager.display != null
            && OVRManager.tracker.isPresent == false
            && bFullyInitialized;

        }

        if (vBoneTxMap != null && Head != null && vCanFollow) {
          if (headEffector == null) {
            var vHipsPos = vBoneTxMap[BoneType.Hips].position;
            var vHeadPos = Head.position;
            if (FollowProvider != null) {
              // The target head position is the animated head plus the provider's offset, pushed
              // HeadForwardAmount along the head's forward axis.
              vHeadPos = Head.position + FollowProvider.MovementFromCenter() + (Head.forward * HeadForwardAmount);
            }

            // Order matters: percentages first, then positions along the hips-to-head line, then
            // the transforms written from those positions.
            CalcBoneLinkPercentages((vHeadPos - vHipsPos).magnitude);
            CalcBonePositions(vHipsPos, vHeadPos);
            SetBoneTransforms(vHeadPos);
          }
          else {

            var vHeadPosition = Head.position;

            if (FollowProvider != null)
              vHeadPosition = transform.position + (transform.up * fHeadHeight) + FollowProvider.MovementFromCenter();

            fActualHeadEffectorHeight = Vector3.Distance( transform.position, vHeadPosition);

            var vRotation = Quaternion.identity;
            if (FollowProvider != null)
              vRotation = FollowProvider.RotationFromCenter();
            // While the agent's locomotion animation is still running, head rotation is suppressed
            // entirely.
            if (mySunavi != null && !mySunavi.IsAnimatorLocomotionComplete())
              vRotation = Quaternion.identity;

            var v = vRotation.eulerAngles;

            var vOverRotated = false;

            var vXOverRotatedUp = false;
            var vXOverRotatedDown = false;
            var vZOverRotated = false;

            YExtension = 0;
            // Euler angles are in 0 to 360, so yaw beyond 60 degrees either way counts as
            // over-rotated. For example, y=90 gives YExtension 30, and y=250 gives 70.
            if (v.y > 60 && v.y < 180) {
              YExtension = v.y - 60;
              vOverRotated = true;
            } else if (v.y < 300 && v.y > 180) {
              YExtension = v.y - 180;
              vOverRotated = true;
            }

            if (v.x > 45 && v.x < 180) {
              vXOverRotatedUp = true;
            } else if (v.x < 315 && v.x > 180) {
              vXOverRotatedDown = true;
            }

            if (v.z > 60 && v.z < 180) {
              vZOverRotated = true;
            } else if (v.z < 300 && v.z > 180) {
              vZOverRotated = true;
            }

            // Yaw and roll are remembered only while pitch is within its limits, so an
            // out-of-range pitch can fall back to the last in-range values.
            if (!vXOverRotatedUp && !vXOverRotatedDown) {
              fLastGoodYValue = v.y;
              fLastGoodZValue = v.z;
            }

            if (vXOverRotatedDown) {
              // Clamps toward the nearest limit: a pitch of 300 becomes 315, and 50 becomes 45.
              v.x = Mathf.Clamp(v.x, 315.0f, 360);
            } else if (vXOverRotatedUp) {
              v.x = Mathf.Clamp(v.x, 0 , 45);
            }

            if (vXOverRotatedDown || (vXOverRotatedUp && fLastGoodYValue != 0)) {
              v.y = fLastGoodYValue;
              v.z = fLastGoodZValue;
            }

            CurrentClampedRotation = v;

            var vNewRotation = Quaternion.Euler(v);

            var vStupidOldRotation = Head.rotation;
            // The clamped rotation is local to the character, so it is combined with the body
            // rotation before being written to the effector.
            headEffector.transform.rotation = transform.rotation * vNewRotation;

            bXOverExtended = vXOverRotatedUp || vXOverRotatedDown;

            if (bXOverExtended) {
              var vHeadEndposVec = headEffector.transform.rotation.eulerAngles;

              vHeadEndposVec.y = transform.rotation.eulerAngles.y;
            }

            bYOverExtended = vOverRotated;
          }
        }
      }
    }



    public bool bXOverExtended = false;
    public bool bYOverExtended = false;

    public float YExtension = 0;
    public float XExtension = 0;

    private float fLastGoodYValue = 0;
    private float fLastGoodZValue = 0;

    //Determines what percentage amount each bone will move back to the original position as the head nears the body. 0-! = 0-100%
    private void CalcBoneLinkPercentages( float pHipsToHeadDist)
    {
      //WORK OUT PERCENTAGES FOR BONE POSITION CHANGES
      var vCurrent = 0f;
      // Cumulative layout: five links of 0.1 each give a total of 0.5, a share of 0.2 each, and
      // FromPosPerc values of 0, 0.2, 0.4, 0.6 and 0.8.
      for (var i = 0; i < (vBones.Length - 1); ++i) {
        var vBoneType = vBones[i];
        var vBoneLink = vBoneLinkMap[vBoneType];
        vBoneLink.FromPosPerc = vCurrent;
        vBoneLink.PosDistPerc = vBoneLink.PosDist / vFullBonePosDist;
        vCurrent += vBoneLink.PosDistPerc;
      }

      // When the head target is farther away than the rest chain length, Spine2 and Spine1 slide
      // toward the head. Full shift is reached once the head is 0.1 beyond rest. For example, 0.05
      // beyond rest gives 0.5, so Spine2 gains 0.035 and Spine1 gains 0.0175 with the 0.07
      // default.
      if (pHipsToHeadDist > vFullBonePosDist) {
        var vPercDist = System.Math.Min(1, ((pHipsToHeadDist - vFullBonePosDist) / 0.1f));
        vBoneLinkMap[BoneType.Spine2].FromPosPerc += NeckShortenAmount * vPercDist;
        vBoneLinkMap[BoneType.Spine1].FromPosPerc += NeckShortenAmount * vPercDist * 0.5f;
      }
    }

    private void CalcBonePositions(Vector3 pHipsPos, Vector3 pHeadPos)
    {
      for (var i = 0; i < (vBones.Length - 1); ++i) {
        var vBoneType = vBones[i];
        var vBoneLink = vBoneLinkMap[vBoneType];
        var vBoneChange = vBoneChangeMap[vBoneType];
        // Hips has FromPosPerc 0 and so lands exactly on pHipsPos.
        vBoneChange.NewPos = Vector3.Lerp(pHipsPos, pHeadPos, vBoneLink.FromPosPerc);
      }
    }

    private void SetBoneTransforms(Vector3 pHeadPos)
    {
      // Hips is never moved. Spine through Spine2 are moved and turned, while Neck is only moved.
      for (var i = 1; i < (vBones.Length - 1); ++i) { //skip hips
        var vBoneType = vBones[i];
        var vBoneLink = vBoneLinkMap[vBoneType];
        var vFromBone = vBoneTxMap[vBoneLink.From];
        var vFromBoneChange = vBoneChangeMap[vBoneLink.From];
        vFromBone.position = vFromBoneChange.NewPos;

        if (i == (vBones.Length - 2)) {
          break;// dont rotate head
        }

        var vToBoneChange = vBoneChangeMap[vBoneLink.To];
        var vNewDirVec = (vToBoneChange.NewPos - vFromBoneChange.NewPos).normalized;
        var vLocalNewDirVec = vFromBone.InverseTransformDirection(vNewDirVec);
        // Turns the bone so its local up axis points at the next bone's new position, which
        // assumes each bone's up axis runs along the bone.
        vFromBone.rotation *= Quaternion.FromToRotation(Vector3.up, vLocalNewDirVec);
      }

      if (FollowProvider != null) {
        var vHeadAnim = FollowProvider.RotationFromCenter();
        var vTwistAnim = MathUtil.GetTwist(vHeadAnim, Vector3.up, Vector3.forward);

        // The result of MathUtil.GetTwist on the provider rotation is added to Spine2 and Neck
        // through MathUtil.ScaleRotation, at 0.25 and 0.4.
        vBoneTxMap[BoneType.Spine2].rotation *= MathUtil.ScaleRotation(vTwistAnim, 0.25f);
        vBoneTxMap[BoneType.Neck].rotation *= MathUtil.ScaleRotation(vTwistAnim, 0.4f);
        Head.position = pHeadPos;
        // The head takes the rotation it had when Start ran, combined with the provider rotation,
        // which replaces whatever the animation set.
        Head.rotation = vOrigHeadRot * vHeadAnim;
      }
    }
  }
}
