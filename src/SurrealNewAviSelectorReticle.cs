/*
 * Lets a VR user pick an avatar by gazing at it. Each frame the reticle is placed where the
 * headset cameras' forward sphere casts meet a collider, and the avatar under the gaze grows while
 * every other avatar shrinks back toward scale 10. Start gathers the avatars, the cameras and
 * twelve reticle frames. Update does this work only while no avatar is selected and at least two
 * cameras exist. Once the gazed avatar's x scale passes 19, its name and a gender read from that
 * name go into static fields and the LogoPlayer level loads.
 */
using UnityEngine;
using System.Collections.Generic;


public class SurrealNewAviSelectorReticle : MonoBehaviour {

	/// <summary>
	/// Filled in Start from every OVRScreenFade's Camera; index 0 drives the reticle's position and
	/// facing, and index 1 is a fallback cast.
	/// </summary>
	public List<Camera> CamerasFacing = new List<Camera>();
	public List<Transform> AllAvatars = new List<Transform>();
	public bool bAvatarSelected = false;
	public Vector3 originalScale;
	float fTimeStarted;
	/// <summary>
	/// Not written by the code shown here.
	/// </summary>
	public Transform trPreviousSelectedAvatar;
	/// <summary>
	/// Loaded in Start as frames reticle_00 to reticle_11; they are picked by how far the gazed
	/// avatar has grown.
	/// </summary>
	public List<Texture2D> ReticleTextures = new List<Texture2D>();
	// Use this for initialization
	void Start () {
		
		// Recorded but not read elsewhere in this class.
		fTimeStarted = Time.time;
		originalScale = this.transform.localScale;
		
		OVRScreenFade[] FadeComponents = GameObject.FindObjectsOfType<OVRScreenFade>() as OVRScreenFade[];
		GameObject[] GameObjectsInScene = GameObject.FindGameObjectsWithTag("Player");
		foreach(GameObject go in GameObjectsInScene)
			AllAvatars.Add(go.transform);
		
		CamerasFacing.Clear();
		if ((FadeComponents!=null)&&(FadeComponents.Length>0))
		{
			foreach (OVRScreenFade fc in FadeComponents)
				CamerasFacing.Add(fc.GetComponent<Camera>());
		}
		
		// The "d2" format pads the index to two digits, so i = 3 loads reticle_03.
		for (int i = 0; i < 12; i++)
		{
			string animIndex = i.ToString("d2");
			ReticleTextures.Add((Texture2D)Resources.Load("bundle0/ui/oculus/reticle_" + animIndex));
		}
	}

	/// <summary>
	/// Builds a ray from the first camera's position along its forward axis, the same ray Update
	/// casts first.
	/// </summary>
	public Ray ReticleRay()
	{
		return new Ray(CamerasFacing[0].transform.position,  CamerasFacing[0].transform.rotation*Vector3.forward);
	}
	// Update is called once per frame
	void Update () {
		
		if (OVRManager.isHSWDisplayed)
		{
			OVRManager.DismissHSWDisplay();
			return; // while we have the health and safety dialog, we don't render
		}
		
		// Once an avatar is selected, or with fewer than two cameras, the reticle stops moving and
		// avatars stop scaling.
		if ((!bAvatarSelected) && (CamerasFacing!=null)&&(CamerasFacing.Count > 1))
		{
			RaycastHit rch;
			rch= new RaycastHit();
			RaycastHit rch2;
			rch2 = new RaycastHit();
			bool bValidHit = false;
			float distToCheck;
			int mask = 27375616;
			Ray ray1 = new Ray(CamerasFacing[0].transform.position,                                         CamerasFacing[0].transform.rotation*Vector3.forward);
			Ray ray2 = new Ray(CamerasFacing[1].transform.position,                                         CamerasFacing[1].transform.rotation*Vector3.forward);
			
			// The second camera is cast only when the first misses, so rch2 is left empty whenever
			// rch is set.
			if (Physics.SphereCast(ray1, 1.0f, out rch, 50.0f, mask))
			{
				distToCheck = rch.distance;
				bValidHit=true;
			}
			else if (Physics.SphereCast(ray2, 1.0f, out rch2,50.0f, mask))
			{
				distToCheck = rch2.distance;
				bValidHit=true;
			}
			else
			{
				// On a miss the reticle sits just inside the far clip plane so it stays rendered.
				distToCheck = CamerasFacing[0].farClipPlane*0.95f;
			}
	
			this.transform.position = CamerasFacing[0].transform.position + (CamerasFacing[0].transform.rotation*Vector3.forward)* distToCheck;
			this.transform.LookAt(CamerasFacing[0].transform.position);
			// LookAt points the reticle's forward axis at the camera; turning it 180 degrees makes
			// its front face the viewer.
			this.transform.Rotate(0, 180, 0);
			
			if (distToCheck < 10.0f)
			{
				// Enlarges near distances so a close reticle does not become tiny. For example, d
				// = 2 gives 2 × (1 + 5 × 0.135) ≈ 3.35, while at d = 10 the factor is about
				// 1.0002.
				distToCheck *= 1 + 5.0f*Mathf.Exp(-distToCheck);
			}
			// scale away from object
			if (bValidHit)
			{
				// Scaling with distance keeps the reticle's apparent size roughly constant on
				// screen.
				this.transform.localScale = originalScale*distToCheck;
			}
			else
			{
				this.transform.localScale = Vector3.one/10.0f;
			}
			
			Vector3 possp =CamerasFacing[0].WorldToScreenPoint(this.transform.position);
	
			if (!bValidHit)
			{
				// zero all down
				if (AllAvatars!=null)
				{
					foreach (Transform av in AllAvatars)
					{
						if (av != null)
						{
							if (av.localScale.x > 10.0f)
							{
								// With no hit, every enlarged avatar shrinks by 0.02 per frame
								// until it reaches 10.
								av.localScale -= new Vector3(0.02f, 0.02f, 0.02f);
							}
						}
					}
				}
			}
			else if (rch.collider != null)
			{
				// raycast 1 hit, so magnify AVI here			
				if (rch.collider.transform.localScale.x == 10.0f)
				{
					// The expression is set to 2 only while the scale is still exactly 10, before
					// growth begins, and is reset to 0 on every later frame.
					rch.collider.gameObject.GetComponent<Animator> ().SetInteger("idleexpressions", 2);
				}
				else
				{
					rch.collider.gameObject.GetComponent<Animator>().SetInteger("idleexpressions", 0);
				}
				
				if (rch.collider.transform.localScale.x < 20.0f)
				{
					if (rch.collider.transform.localScale.x == 10.0f)
					{
						Debug.LogWarning ("starting to scale " + rch.collider.transform.name + " at " + System.DateTime.Now);
					}
					// At 0.02 per frame, growing from 10 to past 19 takes about 450 frames.
					rch.collider.transform.localScale += new Vector3(0.02f, 0.02f, 0.02f);
					if (ReticleTextures.Count > 0)
					{
						// Maps growth onto the twelve frames. Scale 10.02 gives index 0 and scale
						// 14.5 gives 6; scale 19 would give 12, which the bounds check below
						// skips.
						int index = Mathf.FloorToInt((rch.collider.transform.localScale.x - 10.0f)/9.0f * 12.0f);
						
						if (index < ReticleTextures.Count)
						{
							Texture2D t2d = ReticleTextures[index];
							if (t2d != null)
								this.transform.GetComponent<Renderer>().material.mainTexture = t2d;
						}
					}
				}
				// Crossing 19 commits the selection. The gender is "female" only when the name
				// contains "_female".
				if (rch.collider.transform.localScale.x > 19.0f)
				{
					Debug.LogWarning ("ending scaling " + rch.collider.transform.name + " at " + System.DateTime.Now);
					
					// pre-selected VRAvi string set
					Actor.PreselectedVRAvi = rch.collider.transform.name;
					AssetLoaderOptions.TestUserGenderStatic = Actor.PreselectedVRAvi.ToLower().Contains("_female") ? "female" : "male";
					bAvatarSelected = true;					
					
					Application.LoadLevel("LogoPlayer");
				}
				
            	foreach (Transform av in AllAvatars)
				{
					if (av!=rch.collider.transform)
					{
						if (av.localScale.x > 10.0f)
						{
							av.localScale -= new Vector3(0.02f, 0.02f, 0.02f);
						}
					}
				}
			}
			else if (rch2.collider != null)
			{
				// raycast 2 hit, so magnify AVI here
				if (rch2.collider.transform.localScale.x == 10.0f)
				{
					rch2.collider.gameObject.GetComponent<Animator>().SetInteger("idleexpressions", 2);
				}
				else
				{
					rch2.collider.gameObject.GetComponent<Animator>().SetInteger("idleexpressions", 0);
				}
				
				if (rch2.collider.transform.localScale.x < 20.0f)
				{
					// The fallback camera grows its target at half the rate, 0.01 per frame, and
					// does not change the reticle texture.
					rch2.collider.transform.localScale += new Vector3(0.01f, 0.01f, 0.01f);
				}
				if (rch2.collider.transform.localScale.x > 19.0f)
				{
					// pre-selected VRAvi string set
					Actor.PreselectedVRAvi = rch2.collider.transform.name;
					AssetLoaderOptions.TestUserGenderStatic = Actor.PreselectedVRAvi.ToLower().Contains("_female") ? "female" : "male";
					bAvatarSelected = true;					
					
					Application.LoadLevel("LogoPlayer");
				}
				
				Transform aviOfInterest = null;
				if (rch.collider != null)
				{
					aviOfInterest = rch.collider.transform;
				}
				else if (rch2.collider != null)
				{
					aviOfInterest = rch2.collider.transform;
				}
				
				if (aviOfInterest != null)
				{
					foreach (Transform av in AllAvatars)
					{
						if (av!=aviOfInterest)
						{
							if (av.localScale.x > 10.0f)
							{
								av.localScale -= new Vector3(0.02f, 0.02f, 0.02f);
							}
						}
					}
				}
			}
		}
	}
}
