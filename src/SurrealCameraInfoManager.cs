/*
 * Tracks this VR camera rig and, while in a room, broadcasts its poses to the other Photon
 * players. Each frame, Update compares the rig, its tracking-space child and the eye anchor
 * against the last recorded positions and Euler rotations. It records any that moved more than
 * 0.05 and, if any did, queues an OculusMotionData snapshot. The RouteOculusUpdate coroutine
 * started in Start drains that static queue, sending each snapshot as an UpdateOculusCameraClone
 * RPC. Update also places a cursor in front of the Cardboard head, enables the Cardboard
 * post-render camera once Hotspot.hotSunavi is initialized and not loading, and shuts down a
 * disconnected hand controller.
 */
using UnityEngine;
using UnityEngine.VR;
using System;
using System.Collections;
using System.Collections.Generic;
using PelriRa.Head;

public class SurrealCameraInfoManager : MonoBehaviour
{
	/// <summary>
	/// This queue is shared by every instance. Update fills it and RouteOculusUpdate empties it,
	/// and both run on Unity's main thread.
	/// </summary>
	private static Queue<OculusMotionData> OculusMotionQueue = new Queue<OculusMotionData>();
	
	public static bool bPostRenderCamEnabled = false;
	public Transform trCursor;
	public static bool bShowCursor = false;
	public static bool InCardboardMode = false;
	public static string CamStringLocation = string.Empty;
	public static Transform CurrentCameraTransform = null;
	public static CardboardHead cardboardHead = null;
	private float fNearClipPlane = 0.3f;
	/// <summary>
	/// Holds one frame's recorded values, with rotations as Euler degrees, plus the head adjustment
	/// and hand-controller state. The fields are sent in the order RouteOculusUpdate lists them.
	/// </summary>
	public class OculusMotionData
	{
		public Vector3 PreviousOuterPosition = new Vector3();
		public Vector3 PreviousOuterRotation = new Vector3();
		public Vector3 PreviousInnerPosition = new Vector3();
		public Vector3 PreviousInnerRotation = new Vector3();
		public Vector3 PreviousTrackspacePosition = new Vector3();
		public Vector3 PreviousTrackspaceRotation = new Vector3();
		public Vector3 FollowerRotationFromCenter = new Vector3();
		public Vector3 vAdjustment = new Vector3();
		public bool bHandyActive = false;
	};

	void OnDestroy()
	{
		// Clearing the static reference leaves null, rather than a destroyed transform, for later
		// readers.
		CurrentCameraTransform = null;
	}
	
	void Awake () 
	{
		PreviousOuterPosition = this.transform.position;
		PreviousOuterRotation = this.transform.rotation.eulerAngles;
		// Picks the eye-anchor path under this object. It is the tracking-space center eye
		// normally and the Cardboard head camera when bCardboardMode is set.
		if(bCardboardMode == false)
 			anchor = this.gameObject.name + "/TrackingSpace/CenterEyeAnchor";
		else
			anchor = this.gameObject.name + "/CardboardMain/Head/Main Camera";
		
		CamStringLocation = anchor;
        if(centerEye == null)
			centerEye = GameObject.Find(anchor).transform;
		Follower = this.GetComponent<OculusFollowProvider>();
 		// cardboardHead is fetched only once a Cardboard mode index above -1 has been chosen.
 		// Otherwise it stays null, and Start uses the tracking space as the current camera.
 		if(MonoOrStereoCardboard.iCardboardModeChosen > -1)
			cardboardHead = Cardboard.Controller.Head;
		
        // Keeps the rig across scene loads, so its recorded poses and the queue survive level
        // changes.
        GameObject.DontDestroyOnLoad(this.gameObject);
	}
	private Vector3 PreviousOuterPosition;
	private Vector3 PreviousInnerPosition;
	private Vector3 PreviousTrackspacePosition;
	private Vector3 PreviousTrackspaceRotation;
	private Vector3 PreviousOuterRotation;
	private Vector3 PreviousInnerRotation;
	private Transform centerEye;
	private Transform TrackingSpace;
	private HandController handy;
	private OculusFollowProvider Follower;
	private bool bHandyActive = true;
	private string anchor = string.Empty;
	public bool bCardboardMode = false;

	public static UnityEngine.Quaternion CardboardCameraRotation()
	{
		Quaternion vToReturn = Quaternion.identity;
		vToReturn = Cardboard.SDK.HeadPose.Orientation;
		return vToReturn;
	}
	
	public static UnityEngine.Vector3 CardboardCameraPosition()
	{
		Vector3 vToReturn = Vector3.zero;
		// Always returns the zero vector.
		return vToReturn;
	}
	
	void Start () 
	{
        if (Application.isWebPlayer)
        {
            // Deactivating the object does not stop this call, so the rest of Start still runs.
            this.gameObject.SetActive(false);//effectively disable
        }		
		PreviousOuterPosition = this.transform.position;
		PreviousOuterRotation = this.transform.rotation.eulerAngles;
        if(centerEye == null)
			centerEye = GameObject.Find(anchor).transform;
		
		string strTrackingSpaceString = "TrackingSpace";
		// The static InCardboardMode chooses the CardboardMain child. It is separate from the
		// per-instance bCardboardMode that Awake uses for the anchor path.
		if(InCardboardMode == true)
		{
			strTrackingSpaceString = "CardboardMain";
		}
		TrackingSpace = this.transform.Find(strTrackingSpaceString);
		// CurrentCameraTransform becomes the Cardboard head if Awake fetched one, otherwise the
		// tracking space. If no such child exists, it is left as it was.
		if(TrackingSpace != null)
		{
			if(cardboardHead == null)
				CurrentCameraTransform = TrackingSpace;
			else
				CurrentCameraTransform = cardboardHead.transform;
					
		}
		this.StartCoroutine(RouteOculusUpdate());
		// The cursor distance in Update uses the Cardboard camera's near clip plane; otherwise the
		// default 0.3 stays.
		if(bCardboardMode)
			fNearClipPlane = Cardboard.Controller.Head.GetComponentInChildren<Camera>().nearClipPlane;
			
	}

	/// <summary>
	/// Turns off the post-render camera under the current camera's parent and clears
	/// bPostRenderCamEnabled. Update turns the camera back on, and recenters the head, once its
	/// hotspot conditions hold again.
	/// </summary>
	public static void CardboardGoDark()
	{
		if(InCardboardMode == true && MonoOrStereoCardboard.UserChoseCardboard())
		{
			CurrentCameraTransform.parent.GetComponentInChildren<CardboardPostRender>().GetComponent<Camera>().enabled = false;
			Debug.LogWarning("Cardboard Post Render Disabled! at "+ DateTime.Now);
			bPostRenderCamEnabled = false;
		}
	}
	
	// Update is called once per frame
	void Update () 
	{
		// A shown cursor in Cardboard mode sits in front of the head at twice the near clip
		// distance, facing back at the viewer. For example, a near plane of 0.3 puts it 0.6 units
		// ahead. A hidden cursor is only turned to face along the head's forward.
		if(bShowCursor == true)
		{
			if((InCardboardMode == true) && 
			   (trCursor != null) && 
			   (cardboardHead != null))
			{
				trCursor.rotation = Quaternion.LookRotation(-cardboardHead.transform.forward);
				trCursor.position = cardboardHead.transform.position + cardboardHead.transform.forward * (fNearClipPlane * 2.0f);
			}
		}
		else
		{
			if((trCursor != null) && 
			   (cardboardHead != null))
			{
				trCursor.rotation = Quaternion.LookRotation(cardboardHead.transform.forward);
			}			
		}
		if(bPostRenderCamEnabled == false)
		{
			if((Hotspot.hotSunavi != null) && (Hotspot.hotSunavi.bInitialized == true) && (Hotspot.hotSunavi.bLevelLoading == false) && (MonoOrStereoCardboard.UserChoseCardboard() == true))
			{
				CurrentCameraTransform.parent.GetComponentInChildren<CardboardPostRender>().GetComponent<Camera>().enabled = true;
				Debug.LogWarning("Cardboard Post Render ENABLED! at "+ DateTime.Now);
				Cardboard.SDK.Recenter();
				if(!MonoOrStereoCardboard.UserChoseCardboard())
				{
					CurrentCameraTransform.GetComponentInChildren<AudioListener>().GetComponent<Camera>().enabled = true;
				}
				bPostRenderCamEnabled = true;
			}
		}
		// The hand-controller check runs each frame while a connected HandController is found. The
		// first time none is found, or it is disconnected, bHandyActive becomes false for good. In
		// that case the controller object is deactivated and the Leap alignment and image
		// retrievers under this rig are disabled.
		if(bHandyActive == true)
		{
			if(handy == null)
				handy = this.GetComponentInChildren<HandController>();
			if(handy == null)
				bHandyActive = false;
			else if((handy != null) && (!handy.IsConnected()))
				bHandyActive = false;
			if((bHandyActive == false) && (handy != null))
			{
				handy.gameObject.SetActive(false);
				
				LeapCameraAlignment alignment = this.GetComponentInChildren<LeapCameraAlignment>();
				if(alignment != null)
					alignment.enabled = false;

				LeapImageRetriever[] irs = this.GetComponentsInChildren<LeapImageRetriever>();
				if(irs != null)
				{
					foreach(LeapImageRetriever ir in irs)
						ir.enabled = false;
				}

			}
		}
		if(centerEye == null)				
			centerEye = GameObject.Find(anchor).transform;
		
		
		// Euler distances compare raw degrees, so a turn from 359 to 1 counts as a change of about
		// 358.
		float fDistFromPreviousOuterPosition = Vector3.Distance(this.transform.position,PreviousOuterPosition);
		float fDistFromPreviousOuterRotation = Vector3.Distance(this.transform.rotation.eulerAngles, PreviousOuterRotation);
		float fDistFromPreviousTrackspacePosition = Vector3.Distance(TrackingSpace.position,PreviousTrackspacePosition);
		float fDistFromPreviousTrackspaceRotation= Vector3.Distance(TrackingSpace.rotation.eulerAngles, PreviousTrackspaceRotation);
		// A recorded value is replaced only when the current one differs from it by more than
		// 0.05. Jitter is therefore ignored, while slow drift is caught once it accumulates past
		// that amount.
		if(fDistFromPreviousOuterPosition > 0.05f)
		{
			PreviousOuterPosition = this.transform.position;
		}
		if(fDistFromPreviousOuterRotation > 0.05f)
		{
			PreviousOuterRotation = this.transform.rotation.eulerAngles;
		}
		if(fDistFromPreviousTrackspacePosition > 0.05f)
		{
			PreviousTrackspacePosition = TrackingSpace.position;
		}
		if(fDistFromPreviousTrackspaceRotation > 0.05f)
		{
			PreviousTrackspaceRotation = TrackingSpace.rotation.eulerAngles;
		}
		// These stay 0 when there is no eye anchor, so only rig and tracking-space changes can
		// trigger a send.
		float fDistFromPreviousInnerPosition = 0;
		float fDistFromPreviousInnerRotation = 0;
		
		if(centerEye != null)
		{
			fDistFromPreviousInnerPosition = Vector3.Distance(centerEye.position,PreviousInnerPosition);
			if(fDistFromPreviousInnerPosition > 0.05f)
			{
				PreviousInnerPosition = centerEye.position;
			}
			fDistFromPreviousInnerRotation  = Vector3.Distance(centerEye.rotation.eulerAngles,PreviousInnerRotation);
			if(fDistFromPreviousInnerRotation  > 0.05f)
			{
				PreviousInnerRotation = centerEye.rotation.eulerAngles;
			}
		}
		if(Hotspot.hotSunavi != null)
		{
			
			if((fDistFromPreviousInnerRotation > 0.05f) || (fDistFromPreviousInnerPosition > 0.05f) ||
			   (fDistFromPreviousOuterRotation > 0.05f) || (fDistFromPreviousOuterPosition > 0.05f) ||
			   (fDistFromPreviousTrackspacePosition > 0.05f) || (fDistFromPreviousTrackspaceRotation > 0.05f))
			{
				// Any of the six changes above the threshold queues a snapshot, but only while
				// Hotspot.bInRoom is set.
				if(Hotspot.bInRoom)
				{
					Vector3 vAdjustment = Vector3.zero;
					if(OVRManager.display != null)
					{
						// With an Oculus display present, the adjustment is the head's tracked
						// local position. With an active hand controller, y is negated and then
						// the whole vector is, so only x and z end up flipped: (1, 2, 3) becomes
						// (-1, 2, -3).
						vAdjustment = InputTracking.GetLocalPosition(VRNode.Head);
						Vector3 vUpDown = InputTracking.GetLocalRotation(VRNode.Head).eulerAngles;
							
						if(handy != null)
						{
							if(bHandyActive == true)
							{
								// A head pitch, read as Euler x, of 40 or more removes all hands
								// and disables the controller. Below that, a disabled controller
								// is re-enabled.
								if(vUpDown.x >= 40)
								{
									handy.DestroyAllHands();
									handy.enabled = false;
								}
								else if(handy.isActiveAndEnabled == false)
								{
									handy.enabled = true;
								}
								vAdjustment.y = -vAdjustment.y;
								vAdjustment = vAdjustment * -1;
							}
						}
					}
					
					// The snapshot carries the recorded values, so an axis still under the
					// threshold keeps reporting its earlier pose.
					OculusMotionData oculusData = new OculusMotionData();
					oculusData.PreviousInnerPosition = PreviousInnerPosition;
					oculusData.PreviousInnerRotation = PreviousInnerRotation;
					oculusData.PreviousOuterPosition = PreviousOuterPosition;
					oculusData.PreviousOuterRotation = PreviousOuterRotation;
					oculusData.PreviousTrackspacePosition = PreviousTrackspacePosition;
					oculusData.PreviousTrackspaceRotation = PreviousTrackspaceRotation;
					oculusData.FollowerRotationFromCenter = Follower.RotationFromCenter().eulerAngles;
					oculusData.vAdjustment = vAdjustment;
					oculusData.bHandyActive = bHandyActive;
					OculusMotionQueue.Enqueue(oculusData);
					
				}
			}
		}
	}
	
	
	/// <summary>
	/// Sends queued snapshots to the other players in queue order. It yields after each send, so a
	/// backlog is spread over several frames.
	/// </summary>
	private IEnumerator RouteOculusUpdate()
	{
		while(true)
		{
			yield return 0;
			while(OculusMotionQueue.Count > 0)
			{
				OculusMotionData ocudata = OculusMotionQueue.Dequeue();
				// Photon passes this array to the receiving method by position, so the order must
				// match that method's parameters.
				Hotspot.Router.RPC("UpdateOculusCameraClone", PhotonTargets.Others,new object[] { ocudata.PreviousOuterPosition,
								ocudata.PreviousOuterRotation,
								ocudata.PreviousInnerPosition,
								ocudata.PreviousInnerRotation,
								ocudata.PreviousTrackspacePosition,
								ocudata.PreviousTrackspaceRotation,
								ocudata.FollowerRotationFromCenter,
						        ocudata.vAdjustment, ocudata.bHandyActive});
				yield return 0.1f;
			}
		}
	}



}
