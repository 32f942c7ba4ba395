/*
 * Supplies head offset and rotation from a VR camera rig found by hierarchy path under this
 * object's name. Awake chooses between an Oculus path and a cardboard path and caches the
 * center-eye transforms. HeadFollow also calls Awake directly, so these lookups may run twice. The
 * offset comes from the center eye's world position, or from vRemoteHeadOffset for remote players
 * or when there is no OVR display. The rotation prefers a value pushed in through UpdateCenter.
 */
using PelriRa.Bones;
using UnityEngine;
using UnityEngine.VR;

namespace PelriRa.Head
{
  public class OculusFollowProvider : HeadFollowProvider
  {
    public Vector3 vRemoteHeadOffset = Vector3.zero;

    private Transform vCenterEye;
    private Transform vCenterEyeHeadBone;
    public Vector3 vHeadBoneRestWorldPos;

    private float fLastTimePositionStrobed = 0;
    private string anchor;
    private bool bRemote;
    private bool bCheckedName;

    public Quaternion MovingRotation = Quaternion.identity;

    public bool bCardboardMode = false;

    public void Awake() {

      //Look for remote, if player is not remote and it's not enabled, set cardboard if chosen, we dont want to use cardboard mode for remote.
        //ovrcamerarig stops the remote working as the oculus sdk does not seem to be active for it
      if (!name.ToLower().Contains("remote")) {
        // Cardboard mode is chosen only for objects whose name does not contain "remote", ignoring
        // case, and only when VR is disabled and a cardboard mode index is set.
        if (!VRSettings.enabled && MonoOrStereoCardboard.iCardboardModeChosen > -1) {
          bCardboardMode = true;
        }
      } else {

      }

      if (!bCardboardMode) {
        anchor = gameObject.name + "/TrackingSpace/CenterEyeAnchor";
      }
      else {
        anchor = gameObject.name + "/CardboardMain/Head/Main Camera";
      }

      // Find takes a path under this object's name. Reading .transform throws if nothing is found
      // there.
      vCenterEye = GameObject.Find(anchor).transform;

      if (!bCardboardMode) {
        vCenterEyeHeadBone = GameObject.Find(anchor + "/CenterEyeHeadBone").transform;
      }
      else {
        vCenterEyeHeadBone = GameObject.Find(gameObject.name + "/CardboardMain/Head").transform;
      }

      vHeadBoneRestWorldPos = vCenterEyeHeadBone.position;
    }

    public void Update()
    {

    }

    private void Start()
    {

      // Always resets the anchor to the Oculus path, but looks up only transforms that Awake left
      // null.
      anchor = gameObject.name + "/TrackingSpace/CenterEyeAnchor";

      if (vCenterEye == null) {
        vCenterEye = GameObject.Find(anchor).transform;
      }

      if (vCenterEyeHeadBone == null) {
        vCenterEyeHeadBone = GameObject.Find(anchor + "/CenterEyeHeadBone").transform;
      }

      vHeadBoneRestWorldPos = vCenterEyeHeadBone.position;


      fLastTimePositionStrobed = Time.time;
    }

    public override Vector3 MovementFromCenter()
    {
      if (vCenterEyeHeadBone == null) {
        return Vector3.zero;
      }

      if (bDontFollow) {
        return Vector3.zero;
      }

      var vMoveVec = Vector3.zero;

      // The remote check is cached on first use, so renaming the object later does not change it.
      if (!bCheckedName) {
        bRemote = name.ToLower().Contains( "remote" ) ;
        bCheckedName = true;
      }

      if (bRemote || OVRManager.display == null) {
        vMoveVec = vRemoteHeadOffset;
      }
      else {
        // A world-space vector from this object to the center eye.
        vMoveVec = vCenterEye.position - transform.position;
      }

      return vMoveVec;
    }

    public override Quaternion RotationFromCenter()
    {
      //Hack for the Remote so it rotates with Wii later on
      if (MovingRotation != Quaternion.identity) {
        return MovingRotation;
      }


      if (vCenterEye != null) {
        return vCenterEye.localRotation;
      }

      // Reached only when no center eye was found.
      if (bDontFollow) {
        return Quaternion.identity;
      } else {
        return transform.localRotation;
      }
    }


    public override void UpdateCenter(Quaternion qUpdate) {
      MovingRotation = qUpdate;
    }

    }
}
