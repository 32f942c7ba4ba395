using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Places the reticle along the gaze of the first camera that has an OVRScreenFade, scaling it with
/// hit distance so it stays readable.
/// </summary>
public class SurrealReticle : MonoBehaviour
{
	public Vector3 originalScale;
	
	//Reticle has one in charge (Left eye), many can have this as a child to show reticle.
	public List<Camera> CamerasFacing = new List<Camera>();
	
	// Use this for initialization
	void Start ()
	{
		originalScale = transform.localScale;
		
		//Find all the eyes facing us.
		OVRScreenFade[] ofFaceOnMe = FindObjectsOfType(typeof(OVRScreenFade)) as OVRScreenFade[] ;
		// Cleared first so a second Start call cannot leave stale cameras from an earlier scene.
		CamerasFacing.Clear();
		if( ofFaceOnMe != null && ofFaceOnMe.Length > 0 )
		{
			foreach( OVRScreenFade ovrsf in ofFaceOnMe )
			{
				CamerasFacing.Add( ovrsf.GetComponent<Camera>() );
			}
		}
	}

	public Ray ReticleRay( )
	{
		// Uses only the first camera, so it throws if Start found no cameras.
		return new Ray( CamerasFacing [0].transform.position, CamerasFacing [0].transform.rotation * Vector3.forward ); 
	}

	// Update is called once per frame
	void Update ()
	{
		// Needs two cameras because the second eye's ray is the fallback when the first misses.
		if( CamerasFacing != null  &&  CamerasFacing.Count > 1 ) 
		{	
			RaycastHit hitLeft, hitRight;
			bool bFound = false;
			float fDistance;
			int LayerBitMask = (1<<11)|(1<<12)|(1<<13)|(1<<15)|(1<<16)|(1<<21)|(1<<23)|(1<<24) ;
			
			Ray ray = new Ray( CamerasFacing [0].transform.position, CamerasFacing [0].transform.rotation * Vector3.forward ); 
			Ray ray1 = new Ray( CamerasFacing [1].transform.position, CamerasFacing [1].transform.rotation * Vector3.forward ); 
			if(Physics.Raycast(ray, out hitLeft, 15.0f, LayerBitMask)) //15 meters as far as we check
			{
				fDistance = hitLeft.distance;
				bFound = true;
			}
			else if(Physics.Raycast(ray1, out hitRight, 15.0f, LayerBitMask)) //15 meters as far as we check
			{
				fDistance = hitRight.distance;
				bFound = true;
			}
			else
			{
				// With no hit, the reticle is parked just inside the far clip plane so it is not
				// clipped away.
				fDistance = CamerasFacing[0].farClipPlane*0.95f;
			}
				
			//Put the graphic reticle in view
			transform.position = CamerasFacing[0].transform.position + CamerasFacing[0].transform.rotation*Vector3.forward * fDistance;
			transform.LookAt(CamerasFacing[0].transform.position);
			// LookAt aims the forward axis at the camera; the half turn makes the front face the
			// viewer.
			transform.Rotate(0.0f, 180.0f, 0.0f);
			// Grows near scale, e.g. at 1 m the distance becomes 1*(1+5*e^-1) = about 2.84, while
			// at 10 m the factor is almost 1.
			if(fDistance < 10.0f)
			{
				//We need to make the reticle size grow if its closer than 10 so that it stays visible
				fDistance *= (1.0f + 5.0f * Mathf.Exp(-fDistance));
			}
			
			if(bFound)
			{
				transform.localScale = originalScale * fDistance;	
			}
			else
			{
				transform.localScale = Vector3.one/10.0f;
			}
			
			Vector3 vecMouse0 = CamerasFacing[0].WorldToScreenPoint( transform.position );
			// Screen position is zero whenever nothing was hit, so readers must check
			// ReticleActionWarranted.
			Surreal.ReticleMousePosition = (bFound)?new Vector2(vecMouse0.x, vecMouse0.y):Vector2.zero;
			Surreal.ReticleActionWarranted = bFound;

		}
	}
}
