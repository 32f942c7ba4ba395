/*
 * Places a gaze reticle in front of the first eye camera each frame and uses it to pick an avatar
 * by staring at it. Start collects the Player-tagged avatars, the cameras of the scene's
 * OVRScreenFade components and twelve reticle textures. Update sphere-casts along the eyes, parks
 * the reticle at the hit distance, grows the avatar being looked at and shrinks the others. Once
 * one avatar passes a size threshold, Update records its name and gender and loads the next level;
 * bAvatarSelected then stops all of this.
 */
using UnityEngine;
using System.Collections.Generic;

public class SurrealAviSelectorReticle : MonoBehaviour {

	/// <summary>
	/// Index 0 drives the reticle's position, facing and ReticleRay; index 1 is used only as the
	/// fallback cast.
	/// </summary>
	public List<Camera> CamerasFacing = new List<Camera>();

	/// <summary>
	/// Set before the level load starts, so Update stops acting and the load is requested once.
	/// </summary>
	public bool bAvatarSelected;
	public Vector3 originalScale;
	public List<Transform> AllAvatars= new List<Transform>();
	public List<Texture2D> ReticleTextures = new List<Texture2D>();
	public Transform trPreviousSelectedAvatar;

	private float fTimeStarted;

	void Start () {
        fTimeStarted = Time.time;

		originalScale = transform.localScale;

        OVRScreenFade[] fadescrap = FindObjectsOfType(typeof(OVRScreenFade)) as OVRScreenFade[];

		GameObject[] pAllPlayers; 
		pAllPlayers = GameObject.FindGameObjectsWithTag("Player");
		foreach (GameObject ao in pAllPlayers)
			AllAvatars.Add (ao.transform);

		// Cleared after its inspector values are read, then filled with the eyes' cameras.
		CamerasFacing.Clear();
		foreach (OVRScreenFade fade in fadescrap)
			CamerasFacing.Add (fade.GetComponent<Camera>());

		// Loads reticle_00 to reticle_11 in order; the list index is the growth stage chosen in
		// Update, and a missing resource adds null, which Update skips.
		for (int i = 0; i < 12; i++)
		{
			string idx = string.Format ("{0:d2}", i);
			ReticleTextures.Add((Texture2D)Resources.Load ("bundle0/ui/oculus/reticle_" + idx));
		}
	}

	public Ray ReticleRay()
	{
		return new Ray (CamerasFacing[0].transform.position, CamerasFacing[0].transform.rotation * Vector3.forward);
	}

	void Update () {
	
		// While the HSW display is up, it is dismissed and this frame selects nothing.
		if (OVRManager.isHSWDisplayed)
		{
			OVRManager.DismissHSWDisplay (); 
			return;
		}

		// Both eye cameras are needed because index 1 is read below.
		if((bAvatarSelected == false) && (CamerasFacing != null) && (CamerasFacing.Count > 1))
		{
			RaycastHit Timothy, Jerry;
			Timothy = new RaycastHit();
			Jerry = new RaycastHit();

 			bool bHit = false;
			float fDist;
            int iMask = 27375616;

			Ray myRay1 = new Ray(CamerasFacing[0].transform.position, CamerasFacing[0].transform.rotation * Vector3.forward); 
			Ray myRay2 = new Ray(CamerasFacing[1].transform.position, CamerasFacing[1].transform.rotation * Vector3.forward); 

			// Radius 1, range 50, limited to the layers in iMask; the second eye is tried only
			// when the first misses, so Timothy and Jerry never both hold a hit.
			if (Physics.SphereCast(myRay1, 1.0f, out Timothy, 50.0f, iMask))
            {
				fDist = Timothy.distance;
				bHit = true;
			}
			else if (Physics.SphereCast(myRay2, 1.0f, out Jerry, 50.0f, iMask))
            {
				fDist = Jerry.distance;
				bHit = true;
			}
			else
            {
				// No hit: the reticle is parked just inside the far clip plane so it stays
				// visible.
				fDist = CamerasFacing[0].farClipPlane * 0.95f;
			}
			transform.position = CamerasFacing[0].transform.position + (CamerasFacing[0].transform.rotation * Vector3.forward) * fDist;

			// LookAt points the reticle's forward axis at the eye; the 180-degree turn reverses it
			// to point away.
			transform.LookAt(CamerasFacing[0].transform.position);
			transform.Rotate(0.0f, 180.0f, 0.0f);

			// Below 10 units the scaling distance is inflated, more so the closer it is: 2 becomes
			// 2 × (1 + 5e^-2) ≈ 3.35, and 0.5 becomes about 2.02. The position above already used
			// the raw distance.
			if (fDist < 10.0f)
            {
				fDist *= (1.0f + 5.0f * Mathf.Exp(-fDist));
			}
			if (bHit)
            {
				transform.localScale = originalScale * fDist;
			}
			else
            {
				transform.localScale = Vector3.one/10.0f;
			}

			Vector3 _screenpos = CamerasFacing[0].WorldToScreenPoint(transform.position);

			// Looking at nothing lets each enlarged avatar shrink by 0.02 per frame until its x
			// scale is no longer above 10.
			if (bHit == false)
            {
				if (AllAvatars != null)
                {
					foreach (Transform _t in AllAvatars)
                    {
						if (_t != null)
                        {
							if (_t.localScale.x > 10.0f)  
                            {
								_t.localScale -= new Vector3(0.02f, 0.02f, 0.02f );							
							}
						}
					}
				}
			}
			else
            {
				if (Timothy.collider != null)
                {
					// Expression 2 is set only while the x scale is exactly 10; any other scale
					// sets 0.
					if (Timothy.collider.transform.localScale.x == 10.0f)
                    {
						Timothy.collider.gameObject.GetComponent<Animator>().SetInteger("idleexpressions",2);
					}
					else
                    {
						Timothy.collider.gameObject.GetComponent<Animator>().SetInteger("idleexpressions",0);
					}
					if (Timothy.collider.transform.localScale.x  < 20.0f)
                    {
						if (Timothy.collider.transform.localScale.x == 10.0f)
							Debug.LogWarning("starting to scale " + (Timothy.collider.transform.name) + " at " + System.DateTime.Now);

						// Grows 0.02 per frame, so going from 10 to past 19 takes about 450 frames
						// of steady gaze.
						Timothy.collider.transform.localScale += new Vector3(0.02f, 0.02f, 0.02f );

						if (ReticleTextures.Count > 0)
                        {
							// Maps growth 10..19 onto texture 0..12: x = 14.5 gives floor(4.5 / 9
							// × 12) = 6. At 19 the index is 12, which fails the bound check and
							// leaves the last texture in place.
							int i = (int)Mathf.Floor(((Timothy.collider.transform.localScale.x - 10.0f) / 9.0f) * 12.0f);
							if (i < ReticleTextures.Count)
                            {
								Texture2D _t = ReticleTextures[(int)i]; 
								if (_t != null)
									transform.GetComponent<Renderer>().material.mainTexture = _t;
							}
						}
					}

					if (Timothy.collider.transform.localScale.x  > 19.0f)
                    {
						Debug.LogWarning("ending scaling " + (Timothy.collider.transform.name) + " at " + System.DateTime.Now);

						Actor.PreselectedVRAvi = Timothy.collider.transform.name  ;
						// An object name containing _female in any case counts as female; every
						// other name counts as male.
						AssetLoaderOptions.TestUserGenderStatic = Actor.PreselectedVRAvi.ToLower().Contains("_female") ? "female" : "male";
						bAvatarSelected = true;
						Application.LoadLevel ("LogoPlayer");
					}

                    // Every other enlarged avatar shrinks while the watched one grows, so looking
                    // away loses progress gradually.
                    foreach (Transform _t2 in AllAvatars)
                    {
						if  (_t2 != Timothy.collider.transform)
                        {
							if (_t2.localScale.x > 10.0f)
                            {
								_t2.localScale -= new Vector3(0.02f, 0.02f, 0.02f);
							}
						}
					}
				}

				else if (Jerry.collider != null)
                {
					if (Jerry.collider.transform.localScale.x == 10.0f)
                    {
						Jerry.collider.gameObject.GetComponent<Animator>().SetInteger("idleexpressions",2);
					}
					else
                    {
						Jerry.collider.gameObject.GetComponent<Animator>().SetInteger("idleexpressions",0);
					}
					if (Jerry.collider.transform.localScale.x  < 20.0f)
                    {
						// The second-eye path grows at half the rate, about 900 frames from 10 to
						// past 19, and never changes the reticle texture.
						Jerry.collider.transform.localScale += new Vector3(0.01f, 0.01f, 0.01f );
					}

					if (Jerry.collider.transform.localScale.x  > 19.0f)
                    {
						Actor.PreselectedVRAvi = Jerry.collider.transform.name  ;
						AssetLoaderOptions.TestUserGenderStatic = Actor.PreselectedVRAvi.ToLower().Contains("_female") ? "female" : "male";
						bAvatarSelected = true;
						Application.LoadLevel ("LogoPlayer");
					}

					// Timothy's collider is null on this path, so _t resolves to Jerry's
					// transform.
					Transform _t = null;
					if (Timothy.collider != null)
                    {
						_t = Timothy.collider.transform;
					}
					else if (Jerry.collider != null)
                    {
						_t = Jerry.collider.transform;
					}

					if (_t != null)
                    {
						foreach (Transform _t2 in AllAvatars)
                        {
							if (_t2 != _t)
                            {
								if (_t2.localScale.x > 10.0f)
                                {
									_t2.localScale -= new Vector3(0.02f, 0.02f, 0.02f );
								}
							}
						}
					}
				}
			}
		}
	}
}
