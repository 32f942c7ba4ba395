/*
 * Drives an avatar from a networked keyboard proxy whose transform carries the input. localScale
 * x, y and z hold the sideways, forward and head-turn values, and a proxy y more than 50 above the
 * avatar signals running. Update forwards each transform change to SetWASD. Unless the avatar is
 * the local one, SetWASD moves it to the proxy position, 100 lower when running. It always sets
 * the animator's WASD, speed and turning parameters. OnPhotonInstantiate binds the proxy to the
 * avatar under /Avatars named after the sending player.
 */
using Photon;
using UnityEngine;

public class PhotonKeyboardManager : Photon.MonoBehaviour
{
	public Animator OurAnimator;
	public SurrealNavAgent sunavi;
	public Transform trOurAnimator;

	private Vector3 vPreviousPosition = Vector3.zero;
	private Quaternion qPreviousRotation = Quaternion.identity;
	private Vector3 vPreviousScale = Vector3.zero;
	// Use this for initialization
	void Start()
    {
	}
	
	// Update is called once per frame
	void Update () 
	{
		if(trOurAnimator != null)
		{
			if(vPreviousPosition != transform.position || 
			   qPreviousRotation != transform.rotation ||
			   vPreviousScale != transform.localScale)
			{
				vPreviousScale = transform.localScale;
				vPreviousPosition = transform.position;
				qPreviousRotation = transform.rotation;
				
				SetWASD(vPreviousScale.x, vPreviousScale.y, vPreviousScale.z, 
				        (transform.position.y - trOurAnimator.position.y > 50f));
			}
		}
	}

	public void SetWASD(float Xvalue, float YValue, float fHeadDelta, bool bRun)
	{
        if(OurAnimator != null && sunavi != null)
        {
    		Vector3 vPosition = trOurAnimator.position;
    		
    		Vector3 newPos = new Vector3(transform.position.x, bRun ? transform.position.y-100 : transform.position.y, transform.position.z);
    		if(Hotspot.hotSunavi != sunavi)
    		{
    			if(Vector3.Distance(newPos, vPosition) > 0.1f)
    			{
    				trOurAnimator.position =  newPos;
    			}
    			
    			
    			if(Quaternion.Angle(trOurAnimator.rotation, transform.rotation) > 2f)
    			{
    				trOurAnimator.rotation = transform.rotation;
    			}
    		}
    		
    		// Sideways input becomes a fixed step: any nonzero X maps to plus or minus 0.4, so
    		// inputs of 3 and 0.2 both give 0.4.
    		float fOurXValueBLAH = Mathf.Approximately(Xvalue, 0.0f) ? 0 : (Mathf.Sign(Xvalue) * 0.4f);
    		OurAnimator.SetFloat("WASDX", fOurXValueBLAH);
    		OurAnimator.SetFloat("WASDY", Mathf.Approximately(YValue, 0.0f) ? 0 : Mathf.Sign(YValue));
    		OurAnimator.SetFloat("WASDADD", fHeadDelta);
    		if(Mathf.Abs(YValue) > 0.01f)
    		{
    			OurAnimator.SetFloat("Speed", (bRun ? sunavi.MAX_RUN_SPEED : sunavi.MaxAgentWalkSpeed) * Mathf.Sign(YValue));
    			
    			if(OurAnimator.GetBool("sit"))
    			{
    				OurAnimator.SetBool("sit", false);
    				
    			}
    		}
    		else
    		{
    			OurAnimator.SetFloat("Speed", 0.0f);
    		}
    		
    		if(Mathf.Abs(YValue) > 0.01f)
    		{
    			// While moving forward or back, the head delta is scaled up 10% when X turns the
    			// same way and down 10% otherwise. Example: a delta of 20 gives 22 with positive X
    			// and 18 with negative X.
    			float fWasdAngል = fHeadDelta;
    			if(Mathf.Abs(Xvalue) > 0f)
    			{
    				if(Mathf.Sign(Xvalue) == Mathf.Sign(fHeadDelta))
    				{
    					fWasdAngል = fHeadDelta * 1.1f;
    				}
    				else
    				{
    					fWasdAngል = fHeadDelta * 0.9f;
    				}
    			}
    			
    			///if we are WASDing and the camera has to go somewhere else, make sure he goes their faster...
    			if(Mathf.Abs(fHeadDelta) < 5f && Mathf.Abs(Xvalue) > 0f)
    			{
    				fWasdAngል = Mathf.Sign(Xvalue) * 10f;
    			}
    			
    			OurAnimator.SetFloat("AngularSpeed", fWasdAngል);
    			
    		}
    		else
    		{
    			OurAnimator.SetFloat("Direction", 200.0f * Xvalue);
    			OurAnimator.SetFloat("AngularSpeed", 0);
    		}
    		
    		if(sunavi.bIsStar && !OVRManager.isHmdPresent)
    		{
    			sunavi.FullReturnCameraToBackWASD();
    		}
        }
	}
	
	
	void OnPhotonInstantiate(PhotonMessageInfo phinfo)
	{
		if(phinfo != null)
		{
			name = phinfo.sender.name + "-keyboard";
			
			GameObject goAvatar = GameObject.Find("/Avatars/" + phinfo.sender.name);
			
			OurAnimator = goAvatar.GetComponent<Animator>();
			sunavi = goAvatar.GetComponent<SurrealNavAgent>();
			trOurAnimator = goAvatar.transform;
		}
	}
}
