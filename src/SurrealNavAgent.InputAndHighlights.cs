/*
 * Handles a clicking or pointing avatar's input: it resolves what was hit, walks the agent there
 * or triggers an interaction, and opens or hides the radial menu. Picking starts in
 * HighlightAwareRaycastHit, which casts the pointer or reticle ray, caches a headshot of a hit
 * avatar and briefly outlines the hit object. The hit name then reaches ProcessInput, which turns
 * it into a layer number and picks a response for each layer. Both paths share t2dCurrentHeadshot,
 * camFaces and goSelectionTarget. The highlight coroutines swap renderer shaders and later restore
 * them, and the camera coroutines tune a SimpleRpgCamera over a few seconds.
 */
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System;
using PelriRa;
using PhatRobit;
using UnityEngine;


public partial class SurrealNavAgent : MonoBehaviour
{
	/// <summary>
	/// Coroutine that outlines the given parts in green, pulses the outline wider, shrinks it back
	/// over half of fTimeHighlighted, fades it out over the other half, and then puts back the
	/// shaders it saved at the start. Parts are treated three ways: "body" (only its materials
	/// whose names start with "skin"), children whose parent is on the avatar layer (their main
	/// material), and everything else (every material).
	/// </summary>
	public IEnumerator OldHighlightSelectedObjects(List<Transform> HighlightedParts, float fTimeHighlighted)
	{
		// Saved shaders, keyed by "body", by the avatar part's name, or by material name. The
		// final loop reads them back with the same keys, so each key must still be present when
		// that loop runs.
		Dictionary<string,Shader> OldMats = new Dictionary<string,Shader>();
		Shader highlighter = Shader.Find("SurrealOutlineShader");

		foreach (Transform trChild in HighlightedParts)
		{
			if (trChild.name == "body")
			{
				foreach(Material matt in trChild.GetComponent<Renderer>().materials)
				{
					if (matt.name.StartsWith("skin"))
					{
						OldMats.Add("body",matt.shader);
						matt.shader = highlighter;
						matt.SetFloat("_SpecAmount",0);
						matt.SetFloat("_GlossAmount",5);
						matt.SetFloat("_LightCoefficient",1);
						matt.SetFloat("_Fresnel",1);
						matt.SetFloat("_FresnelCutoff",1);
						matt.SetColor("_OutlineColor",new Color(0,1,0));
						matt.SetFloat("_Outline",0.003f);
					}
				}
			}
			else if (trChild.parent.gameObject.layer == ciLayerAvatar)
			{
				// Dictionary.Add throws on a duplicate key, so each avatar part name may appear
				// only once in HighlightedParts.
				OldMats.Add(trChild.name,trChild.GetComponent<Renderer>().material.shader);
				trChild.GetComponent<Renderer>().material.shader = highlighter;
				trChild.GetComponent<Renderer>().material.shader = highlighter;
				trChild.GetComponent<Renderer>().material.SetFloat("_SpecAmount",0);
				trChild.GetComponent<Renderer>().material.SetFloat("_GlossAmount",5);
				// Hair and clothing pieces get a light coefficient of 1, while other avatar parts
				// such as heads get 3.
				if (trChild.name.Contains("hair") || trChild.parent.name.Contains("clothing"))
				{
					trChild.GetComponent<Renderer>().material.SetFloat("_LightCoefficient",1);
				}
				else
				{
					trChild.GetComponent<Renderer>().material.SetFloat("_LightCoefficient",3.0f);
				}
				trChild.GetComponent<Renderer>().material.SetFloat("_Fresnel",1);
				trChild.GetComponent<Renderer>().material.SetFloat("_FresnelCutoff",1);
				trChild.GetComponent<Renderer>().material.SetColor("_OutlineColor",new Color(0,1,0));
				trChild.GetComponent<Renderer>().material.SetFloat("_Outline",0.003f);
			}
			else
			{
				// non-skinned mesh
				foreach(Material matty in trChild.GetComponent<Renderer>().materials)
				{
					// Uses the indexer rather than Add, so materials with the same name from
					// different objects overwrite one another and all get back the last shader
					// stored.
					OldMats[matty.name] = matty.shader;
					matty.shader = highlighter;
					matty.SetFloat("_SpecAmount",0);
					matty.SetFloat("_GlossAmount",5);
					matty.SetFloat("_LightCoefficient",3.0f);
					matty.SetFloat("_Fresnel",1);
					matty.SetFloat("_FresnelCutoff",1);
					matty.SetColor("_OutlineColor",new Color(0,1,0));
					matty.SetFloat("_Outline",0.003f);
				}
			}
		}

		// Pulse: the outline starts at 0.003, widens to 0.005 after 0.2 s, and then holds for 0.1
		// s.
		yield return new WaitForSeconds(0.2f);

		foreach (Transform trChild in HighlightedParts)
		{
			if (trChild.name == "body")
			{
				foreach(Material matt in trChild.GetComponent<Renderer>().materials)
				{
					if (matt.name.StartsWith("skin"))
					{
						matt.SetFloat("_Outline",0.005f);
					}
				}
			}
			else if (trChild.parent.gameObject.layer == ciLayerAvatar)
			{
				trChild.GetComponent<Renderer>().material.SetFloat("_Outline",0.005f);
			}
			else
			{
				foreach(Material matty in trChild.GetComponent<Renderer>().materials)
				{
					matty.SetFloat("_Outline",0.005f);
				}
			}
		}

		yield return new WaitForSeconds(0.1f);

		float fTimeNow = Time.time;
		float fNewOutlineWidth = 0.005f;
		while (Time.time < fTimeNow + fTimeHighlighted / 2)
		{
			yield return 0;
			// The fraction is elapsed time divided by fTimeHighlighted and then halved. With
			// fTimeHighlighted = 5 and 1 s elapsed it is 0.1, and it reaches at most 0.25 when the
			// phase ends.
			float fLerpFraction = (Time.time - fTimeNow) / fTimeHighlighted / 2;
			// Lerps from the current width rather than a fixed start, so the width eases toward
			// 0.003. For example, 0.005 with fraction 0.1 gives 0.0048, and the next frame starts
			// from there.
			fNewOutlineWidth = Mathf.Lerp(fNewOutlineWidth,0.003f,fLerpFraction);
			foreach (Transform trChild in HighlightedParts)
			{
				if (trChild.name == "body")
				{
					foreach(Material matt in trChild.GetComponent<Renderer>().materials)
					{
						if (matt.name.StartsWith("skin"))
						{
							matt.SetFloat("_Outline",fNewOutlineWidth);
						}
					}
				}
				else if (trChild.parent.gameObject.layer == ciLayerAvatar)
				{
					trChild.GetComponent<Renderer>().material.SetFloat("_Outline",fNewOutlineWidth);
				}
				else
				{
					foreach(Material matty in trChild.GetComponent<Renderer>().materials)
					{
						matty.SetFloat("_Outline",fNewOutlineWidth);
					}
				}
			}
		}
		yield return 0;

		fTimeNow = Time.time;
		// Second half: restarts at 0.003 and eases toward zero in the same way.
		fNewOutlineWidth = 0.003f;
		while (Time.time < fTimeNow + fTimeHighlighted / 2)
		{
			yield return 0;
			float fLerpFraction = (Time.time - fTimeNow) / fTimeHighlighted / 2;
			fNewOutlineWidth = Mathf.Lerp(fNewOutlineWidth,0,fLerpFraction);
			foreach (Transform trChild in HighlightedParts)
			{
				if (trChild.name == "body")
				{
					foreach(Material matt in trChild.GetComponent<Renderer>().materials)
					{
						if (matt.name.StartsWith("skin"))
						{
							matt.SetFloat("_Outline",fNewOutlineWidth);
						}
					}
				}
				else if (trChild.parent.gameObject.layer == ciLayerAvatar)
				{
					trChild.GetComponent<Renderer>().material.SetFloat("_Outline",fNewOutlineWidth);
				}
				else
				{
					foreach(Material matty in trChild.GetComponent<Renderer>().materials)
					{
						matty.SetFloat("_Outline",fNewOutlineWidth);
					}
				}
			}
		}
		yield return 0;

		// Restores the saved shaders, using the same three-way split and keys as the first loop.
		// Values set with SetFloat are left on the materials.
		foreach (Transform trChild in HighlightedParts)
		{
			if (trChild.name == "body")
			{
				foreach(Material matt in trChild.GetComponent<Renderer>().materials)
				{
					if (matt.name.StartsWith("skin"))
					{
						matt.shader = OldMats["body"];
					}
				}
			}
			else if (trChild.parent.gameObject.layer == ciLayerAvatar)
			{
				trChild.GetComponent<Renderer>().material.shader = OldMats[trChild.name];
			}
			else
			{
				// non-skinned mesh
				foreach(Material matty in trChild.GetComponent<Renderer>().materials)
				{
					matty.shader = OldMats[matty.name];
				}
			}
		}
	}

	/// <summary>
	/// Wraps one transform in a list and starts HighlightSelectedObjects on it for 5 seconds. The
	/// hover path in HighlightAwareRaycastHit uses this.
	/// </summary>
	private void HighlightSelectedObject(Transform trObject)
	{
		List<Transform> nutsyList = new List<Transform>();
		nutsyList.Add(trObject);
		StartCoroutine(HighlightSelectedObjects(nutsyList,5f));
	}
	
	/// <summary>
	/// Only the component equal to Hotspot.hotSunavi highlights, unless an IncomingAvatar material
	/// is passed. A null avatar is ignored.
	/// </summary>
	public void HighlightSelectedAvatar(Transform trAvatar,Material IncomingAvatar=null)
	{
		if (trAvatar != null)
		{
			if (this == Hotspot.hotSunavi || IncomingAvatar != null)
			{
				List<Transform> HighlightedParts = new List<Transform>();
				// Picks the renderable pieces among the avatar's direct children. "body" is added
				// itself, "hair" and "clothing" contribute their children, and "head" is added
				// only with IncomingAvatar. These three names are compared in lowercase, while
				// "Tops" and "Bottoms" must match exactly.
				foreach (Transform trChild in trAvatar)
				{
					if (trChild.name.ToLower() == "body")
					{
						HighlightedParts.Add(trChild);
					}
					else if (trChild.name.ToLower() == "hair" || trChild.name.ToLower() == "clothing")
					{
						foreach(Transform trGChild in trChild)
						{
							HighlightedParts.Add(trGChild);
						}
					}
					else if (IncomingAvatar != null && trChild.name.ToLower() == "head")
					{
						HighlightedParts.Add(trChild);
					}
					else if (trChild.name == "Tops" || trChild.name == "Bottoms")
					{
						HighlightedParts.Add(trChild);
					}
				}
				StartCoroutine(HighlightSelectedObjects(HighlightedParts,5f,IncomingAvatar));
			}
		}
	}
	
	// dance test ------------------------------------------------------------------------
	public void ProcessInput(string sFullyQualifiedHitName,Vector3 hitPoint,Vector3 hitNormal,float hitDistance,PointingInput opi,SimpleRpgCamera scam,bool bDoubleClick)
	{
		// A double click sets the run flag, which the Goto calls below can pick up.
		bTryToRun = bDoubleClick;
		// Interactions and menus happen only when this agent is the star or is named after the
		// local Photon player.
		bool bReflectAvatarContainsCurrentPlayer = bIsStar || name == PhotonNetwork.player.name;
		
		// The name is first resolved under this agent's transform. If that fails, it is looked up
		// scene-wide without its first character. If neither finds anything, the click is dropped.
		Transform hitTransform = transform.Find(sFullyQualifiedHitName);
		if (hitTransform == null)
		{
			// Lobby had a level instance of Kale, but now the Kale avatar
			// comes in as a child of the NetworkedPlayer_Default prefab.
			GameObject go = GameObject.Find(sFullyQualifiedHitName.Substring(1));
			if (go != null)
			{
				hitTransform = go.transform;
			}
			else
			{
				return;
			}
		}
									
		// Defaults to layer 10, which the switch treats as plain ground movement.
		int hitLayer = 10;
		Collider hitCollider = null;
		if (hitTransform != null)
		{
			if (hitTransform.gameObject.layer == ciLayerAvatar)
			{
				hitCollider = hitTransform.GetComponent<Collider>();
				hitLayer = ciLayerAvatar;
				// A click on an avatar collider is redirected to the avatar root, so the cases
				// below work on the whole avatar rather than the collider piece.
				hitTransform = GetAvatarFromCollider(hitTransform.name).transform;
			}
			else
			{
				hitCollider = hitTransform.GetComponent<Collider>();
				hitLayer = hitCollider.gameObject.layer;
			}
		}
		
		Debug.Log(name + ": Clicked on a layer " + hitLayer + " named " + hitCollider.gameObject.name + " at " + DateTime.Now);
		
		GameObject incidentalTarget = null;
		switch (hitLayer)
		{
		case 24: // table (see Mesa prefab)
			// Within 5 units, a table click sets down the held drink at the hit point. From
			// farther away, it walks to the table.
			if (hitDistance < 5)
			{
				// screen touch to cancel emote and set drink down
				// may be quasi-deprecated now that we are using the
				// keyboard shortcut instead.
				
				DrinkObject tempDrink = DrinkInHand(true);
				if (tempDrink != null)
				{
					tempDrink.PutDrinkObjectDown(hitTransform,hitPoint);
				}				
			}
			else
			{
				GotoTable(hitCollider,hitPoint);
			}
			break;
		case ciLayerAvatar:
			if (hitTransform.gameObject != null)
			{
				// Every avatar click outlines that avatar, but this only shows when this component
				// is Hotspot.hotSunavi.
				HighlightSelectedAvatar(hitTransform);
				
				// The agent clicked itself. If the current interactor passes selfie clicks
				// through, the click goes to that interactor and no menu target is set. Otherwise
				// the agent becomes the target for its own selfie menu.
				if (hitTransform.gameObject.name == gameObject.name)
				{
					bool bKeepMenu = false;
					Interactor csSelfInteractor = null;
					if (CurrentInteractor != null)
					{
						csSelfInteractor = CurrentInteractor.GetComponent<Interactor>();
						if (csSelfInteractor != null)
						{
							if (csSelfInteractor.PassThruSelfieAvatarClicks == true)
							{
								bKeepMenu = true;								
							}
						}
					}
					if (bKeepMenu == false)
					{
						incidentalTarget = hitTransform.gameObject;						
					}
					else
					{
						csSelfInteractor.OnClick(null);						
					}
				}
				else
				{
					// With an Oculus, no walking happens. The clicked player is recorded and menu
					// animation 37 is played on them, unless they are the bartender or sitting.
					if (SurrealLocationManager.IsOculusPresent() == true)
					{
						// hack in the oculus
						SurrealNavAgent sna = hitTransform.gameObject.GetComponent<SurrealNavAgent>();
						if (sna != null)
						{
							CurrentInteractingPlayer = hitTransform.gameObject;
							
							if (sna.strRole != "Bartender" && hitTransform.gameObject.GetComponent<Animator>().GetBool("sit") == false)
							{								
								PlayMenuDrivenAnimation(hitTransform.gameObject,37);
							}
						}
					}
					else
					{
						// GotoAvatar decides through its out parameter whether a menu target is
						// set.
						GotoAvatar(hitDistance,hitTransform.gameObject,out incidentalTarget);
					}
					
				}
			}
			break;
		case 16: // Interactor
			Interactor csInteractor = hitCollider.GetComponent("Interactor") as Interactor;
			bool bInteractRegardlessOfDistance = false;
			// A plain object on this layer with no Interactor: the agent walks to a point one
			// normal-length off the object's origin unless it is already close.
			if (csInteractor == null)
			{
				if (hitDistance <= 5 && Vector3.Distance(transform.position,hitNormal) <= 5)
				{
					// close enough, what's the hurry?
				}
				else
				{
					Goto(hitTransform.position + hitNormal);
				}
			}
			else
			{
				// The approach target is chosen in this order: the interactor's locator delegate,
				// then its transform, then the object origin plus the hit normal. Rotation is
				// chosen the same way, with identity as the default.
				Vector3 vIdealLocation = hitTransform.position + hitNormal;
				Quaternion qIdealRotation = Quaternion.identity;
				
				if (csInteractor.IdealInteractionLocator != null)
				{
					vIdealLocation = csInteractor.IdealInteractionLocator();
				}
				else if (csInteractor.TransformIdealInteractionLocation != null)
				{
					vIdealLocation = csInteractor.TransformIdealInteractionLocation.position;
				}
				
				if (csInteractor.IdealInteractionRotator != null)
				{
					qIdealRotation = csInteractor.IdealInteractionRotator();
				}
				else if (csInteractor.TransformIdealInteractionLocation != null)
				{
					qIdealRotation = csInteractor.TransformIdealInteractionLocation.rotation;
				}
				
				// A zero location means no approach. Within 0.2 units the agent stays put.
				// InteractWithoutApproaching also suppresses the walk. Arrival is reported to
				// OnInteractorArrival.
				if (vIdealLocation != Vector3.zero)
				{
					if (Vector3.Distance(transform.position,vIdealLocation) > 0.2f)
					{
						if (csInteractor.InteractWithoutApproaching == false)
						{
							Goto(vIdealLocation,qIdealRotation.eulerAngles,!bReflectAvatarContainsCurrentPlayer,csInteractor.OnInteractorArrival,this);
						}
					}
				}
				bInteractRegardlessOfDistance = csInteractor.InteractRegardlessOfDistance;
			}
			// The interaction fires now if the click was within 5 units, the interactor allows any
			// distance, or the animator root is within 5 units of the hit point. Otherwise only
			// the walk above happens.
			if (hitDistance < 5 || bInteractRegardlessOfDistance == true || Vector3.Distance(animator.rootPosition,hitPoint) < 5)
			{
				// close enough to actually hit object
				// don't bother hitting buttons if they are not logged in
					
				if (bReflectAvatarContainsCurrentPlayer)
				{
					// close enough? Interaction not mediated by QCS logic in OnInteractorArrival
					if (csInteractor != null)
					{
						incidentalTarget = gameObject; // don't let clicks propagate to other NavMeshAgents
						csInteractor.hitPoint = hitPoint;
						csInteractor.OnClick(incidentalTarget);
					}
					else
					{
						// go blindly interact, leaving out game-specific cruft
						hitCollider.gameObject.SendMessage("OnSurrealClick",hitCollider.gameObject,SendMessageOptions.DontRequireReceiver);
					}
				}
			}
			break;
		case ciLayerUsableObject:
			if (hitDistance < 5)
			{
				// Usable objects react only within 5 units. An Interactor takes precedence over a
				// UsableObjectHandler.
				Interactor SurrealCheesePuff2 = hitCollider.GetComponent("Interactor") as Interactor;
				if (SurrealCheesePuff2 != null)
				{
					incidentalTarget = gameObject;						
					SurrealCheesePuff2.OnClick(incidentalTarget);
				}
				else
				{
					// send it as a usable object.
					UsableObjectHandler csPotentialOwner = hitCollider.gameObject.GetComponent<UsableObjectHandler>();
					GameObject goOwner = null;
					if (csPotentialOwner == null)
					{
						Debug.LogWarning("no interactor and no usable object handler?");
					}
					else
					{
						goOwner = csPotentialOwner.goObjectOwner;
					}
					
					bool bSeparateOwner = false;
					if (goOwner != null)
					{
						// True when the handler's owner has this agent's name. In that case the
						// object gets the click with this agent as sender.
						bSeparateOwner = goOwner.name == gameObject.name;
					}
					
					
					if (bSeparateOwner)
					{
						hitCollider.gameObject.SendMessage("OnSurrealClick", gameObject,SendMessageOptions.DontRequireReceiver);
					}
					else
					{
						// engage!  head over to the usable object
						// ...the usable object will manage it from here..
						incidentalTarget = gameObject;
						// Retargeting hitTransform to this agent makes the menu step below build
						// the selfie menu for the usable object.
						hitTransform = transform;
					}
				}
			}
			else
			{
				// engage! head over to the usable object
				// ...the usable object will manage it from here..
				Goto(hitPoint);
			}
			break;

		// these seats have seat rotation. I had to add extra collision plates to these 
		// to make it work with nav mesh geometry, so the second layers have 23 as well.
		case 11:
		case 19:
		case 21:
			// Normal seats: the agent walks there and the seat's hit name is recorded against this
			// agent's name. An existing entry is kept, so the first agent to claim a seat stays
			// recorded. Beds instead forward the click to the first Interactor under the
			// collider's parent.
			if (!BedCheck(hitCollider.transform))
			{
				string strPath = GetPath(hitCollider.transform);

				// automatically sit there?
				GotoSeat(hitCollider,hitPoint);
				if (!monoLocationManager.SeatDestinations.ContainsKey(sFullyQualifiedHitName))
					monoLocationManager.SeatDestinations.Add(sFullyQualifiedHitName, agent.name);
			}
			else
			{
				Interactor[] aris = hitCollider.transform.parent.gameObject.GetComponentsInChildren<Interactor>();
				if (aris != null)
				{
					if (aris.Length > 0)
					{
						if (aris[0] != null)
						{
							aris[0].OnClick(hitCollider.gameObject);
						}
					}
				}
			}
			break;
		case 9:
			// only to work with spherical triggers..!  (we want to have the avatars walking
			// closer than to ensure that they walk close to the object)
			Goto(hitPoint + hitNormal);
			break;
		case 20:
			// the regular non-raycast collider
			if (bPoolMode == true)
			{
				GotoSeat(hitCollider,hitPoint);
			}
			else
			{
				// Stops short of the hit point along the object's backward direction by three
				// agent radii. For example, radius 0.5 gives 1.5 units.
				Goto(hitPoint - hitTransform.forward*agent.radius * 3);
			}
			break;
		case 18:
		case 8:
			// On pool water, the target keeps the hit's x and z but takes the height of the
			// collider object's bottom face: position minus half its y-scale along its up axis.
			// With position y = 0, scale y = 2 and an upright object, the target y is -1.
			if (hitLayer == ciLayerPoolWater)
			{
				Vector3 v = hitPoint;
				Vector3 offset = hitCollider.transform.position - hitCollider.transform.up*hitCollider.transform.localScale.y/2;
				v.y = offset.y;

				Goto(v);
			}
			else
			{
				Goto(hitPoint);
			}
			break;

		// ohh this is a bit dangerous.  It really would be nice if we could wait for the button to be pressed before we enable
		// this.. but then again, we do not have a way to let the euphoria logic wait for an appreciable amount of time and then
		// enable navmesh logic again.  I'll keep it like this for now.  (provided that the ending destination will always be 
		// outside the playing field's navmesh)
		case 10: 
		case 22:
			// just to make the avatar move.
			if (hitLayer == 10 && animator.GetInteger("dance") != (int)DanceMoves.no_dance)
			{
				MakeDanceMove(DanceMoves.no_dance);
			}
			Goto(hitPoint);
			break;
		case 13:
			// Doors are approached at a point 1.2 units in front of the door.
			Vector3 vTargetInFrontOfDoor = hitTransform.position + hitTransform.forward*1.2f;
			// Distant clicks and NPC agents just walk to the door. Otherwise only the star or an
			// NPC controller highlights and opens it, after the pointing event is cancelled so the
			// click goes no further.
			if (hitDistance > INCIDENTAL_DOOR_TARGET_DISTANCE || bIsAnNPC == true)
			{
				Goto(vTargetInFrontOfDoor);
			}
			else
			{
				if (bIsStar || IsNPCController())
				{
					StartCoroutine(HighlightDoor(hitTransform,string.Empty));
					incidentalTarget = hitTransform.gameObject;
					if (opi == null)
					{
						opi = new PointingInput();
					}
					if (opi != null)
					{
						opi.CancelEvent();
					}
					ProcessDoorRequest(hitTransform,false);
				}
			}
			break;
		}
				
		if (incidentalTarget != null)
		{
			// Only avatar and usable-object clicks get a menu. Other layers that set a target,
			// such as doors and interactors, keep goSelectionTarget but leave the menu as it is.
			goSelectionTarget = incidentalTarget;
			
			// ok, then show the menu near by.
			if (hitLayer == ciLayerAvatar || hitLayer == ciLayerUsableObject)
			{
				// okay, do different things with the menu here
				
				if (camFaces == null)
				{
					camFaces = GameObject.Find("FaceCam");
				}
				FaceCamMgr thismonofcm = camFaces.GetComponent("FaceCamMgr") as FaceCamMgr;
				
				// The headshot cached on hover is reused. A new one is taken from the face camera
				// only when none is cached, and it is then kept.
				Texture2D t2dAvatarMenuFace = t2dCurrentHeadshot;
				if (t2dCurrentHeadshot == null)
                {
					t2dCurrentHeadshot = thismonofcm.Headshot(incidentalTarget);
                    t2dAvatarMenuFace = t2dCurrentHeadshot;
                }
				int[] intFullMenu = new int[0];
				// Clicking yourself, or a usable object that retargeted hitTransform, gives the
				// selfie menu. Anything else gives the menu for the target.
				if (hitTransform.gameObject == gameObject)
				{
					intFullMenu = SelfieMenuGenerator();
				}
				else
				{
					intFullMenu = InteractionMenuGenerator(incidentalTarget);
				}


		// create the submenus
				
				if (intFullMenu.Length > 0)
				{
					// The menu opens only when it has entries and this agent is the local or star
					// player. Chosen entries go to PlayMenuDrivenAnimation.
					if (bReflectAvatarContainsCurrentPlayer)
					{
						Surreal.menu.OpenMenu(hitTransform.gameObject,t2dAvatarMenuFace,AvatarMenuAtlas(),intFullMenu,PlayMenuDrivenAnimation,incidentalTarget.name);						
					}
				}
			}
		}
		
				
		// Any click that chose no target closes an open menu.
		if (incidentalTarget == null)
		{
			Surreal.menu.HideMenu();
		}
	}

	// code to test if the icon works..
	private void SaveTexture(Texture2D t2d,string strSaveName)
	{
		byte[] byTexBytes = t2d.EncodeToPNG();
		string filename = Application.dataPath + "/" + strSaveName + ".png";
		System.IO.File.WriteAllBytes(filename, byTexBytes);
	}
	
	/// <summary>
	/// Builds a fresh copy of the animations icon atlas on each call. When a current game icon
	/// exists, its top-left 64x64 block, merged with the "nogameicon" overlay, is written into the
	/// atlas cell at x 64 of the top 64-pixel row.
	/// </summary>
	public Texture2D AvatarMenuAtlas()
	{
		Texture2D menucons = (Texture2D)AssetBundleLoader.Load("bundle0/UI/Menu/AnimationsAtlas");
		Texture2D newicon = (Texture2D)AssetBundleLoader.Load("bundle0/UI/Menu/nogameicon");
		
		Texture2D newatlas = new Texture2D(menucons.width,menucons.height);
		
		if (menucons != null)
		{
			Color[] manyPix = menucons.GetPixels(0,0,menucons.width,menucons.height);
			newatlas.SetPixels(manyPix);
			newatlas.Apply();
		   
		    if (CurrentGameIcon != null && newicon != null)
		    {
				// GetPixels uses a bottom-left origin, so y = height-64 selects the icon's top 64
				// rows.
				Color[] p = CurrentGameIcon.GetPixels( 0, (CurrentGameIcon.height-64), 64, 64);
		        	
		        Color[] p2 = newicon.GetPixels();
		        int minLength = Mathf.Min(p.Length,p2.Length);
		        for (int icounter=0; icounter < minLength; icounter++)
		        {
		            // Per pixel, the result keeps the higher of the two alphas, and it takes the
		            // overlay's colour wherever the overlay alpha is nonzero. Only the shorter
		            // array's length is blended.
		            p[icounter].a = Math.Max(p2[icounter].a,p[icounter].a);
		            
		            p[icounter].r = (p2[icounter].a == 0) ? p[icounter].r : p2[icounter].r;
		            p[icounter].g = (p2[icounter].a == 0) ? p[icounter].g : p2[icounter].g;
		            p[icounter].b = (p2[icounter].a == 0) ? p[icounter].b : p2[icounter].b;
		        }
		        
		        newatlas.SetPixels
		        (
		            64, menucons.height-64, 
		            64, 64, 
		            p
		        );
		        newatlas.Apply();        
		    }
		}
		return (newatlas);
	}


	/// <summary>
	/// Casts the pick ray and fills hit, trying in order: avatars, then usable-object probes on
	/// layer 28, then every layer in layermaskrest. Hits on avatars and probes are also highlighted
	/// for 5 seconds. Returns whether anything was hit.
	/// </summary>
	private bool HighlightAwareRaycastHit(SimpleRpgCamera scam,SurrealReticle sureticle,out RaycastHit hit)
	{
		Camera finalVRCamera;
		Vector2 halp = Vector2.zero;
		Ray ray = new Ray();
		// The VR reticle ray is used only with an Oculus present, a non-zero reticle position and
		// a reticle given. Otherwise the ray goes through the mouse position on the RPG camera.
		if (SurrealLocationManager.IsOculusPresent() && Surreal.ReticleMousePosition != Vector2.zero && sureticle != null)
		{
			finalVRCamera = sureticle.GetComponent<Camera>();
			halp = Surreal.ReticleMousePosition;
			ray = sureticle.ReticleRay();
		}
		else
		{
			finalVRCamera = scam.GetComponent<Camera>();
			halp = Input.mousePosition;
			ray = finalVRCamera.ScreenPointToRay(halp);
		}

		bool bSomethingHit = false;

		int layermaskusable = 0;
		int layermaskrest = 0;



			// ground should be ignored for these
			layermaskusable = (1 << 11) | (1 << 13) | (1 << 16) | (1 << 19) | (1 << 21) |
			(1 << ciLayerUsableObject) | (1 << 24);

			// (from 8 - 24)
			for (int i=8; i < SurrealNavAgent.ciLayerBilliardLights; i++)
			{
				// Sets one bit for each layer from 8 up to one below ciLayerBilliardLights. For
				// example, 8 through 10 would give 256+512+1024 = 1792.
				layermaskrest += (int)(Mathf.Pow(2,i));
			}

		if (Physics.Raycast(ray, out hit, Mathf.Infinity, 1 << ciLayerAvatar))
		{
			bSomethingHit = true;
			if (camFaces == null)
			{
				camFaces = GameObject.Find("FaceCam");
			}
			FaceCamMgr thismonofcm = camFaces.GetComponent("FaceCamMgr") as FaceCamMgr;
			// Hovering an avatar caches its headshot, which ProcessInput reuses when opening the
			// menu.
			t2dCurrentHeadshot = thismonofcm.Headshot(hit.collider.gameObject);
			HighlightSelectedObject(hit.transform);
		}
		else
		{
			RaycastHit usablehit;
			// look for these things first. if they look like a ground, and we should try to avoid misclicks.
			if (Physics.Raycast(ray, out usablehit, Mathf.Infinity, 1 << 28))
			{
				// A probe hit sets up two casts against the usable mask: one straight down from 2
				// units above the probe's origin, and one along the pick ray.
				Vector3 vStart = usablehit.collider.transform.position;
				vStart.y += 2;
				Ray bottomsup = new Ray(vStart, Vector3.down);
				
				RaycastHit firstpos;
				RaycastHit secondpos;
				bool workBottomsUp = Physics.Raycast(bottomsup,out firstpos,Mathf.Infinity,layermaskusable);
				bool workTopsDown = Physics.Raycast(ray,out secondpos,Mathf.Infinity,layermaskusable);
				RaycastHit[] showme = Physics.RaycastAll(ray);
				
				// Reports a hit when either cast found something. The ray hit is preferred, and
				// the downward hit is the fallback.
				bSomethingHit = (workTopsDown || workBottomsUp);

				// if top hit, use it, except if the topdown place has terrain 
				// instead of usable object that collides with the chosen point.
				if (secondpos.collider == firstpos.collider || workTopsDown == true)
				{
					hit = secondpos;
				}
				else
				{
					if (workBottomsUp == true)
					{
						hit = firstpos;
					}
				}
				HighlightSelectedObject(usablehit.transform);
			}
			else if (Physics.Raycast(ray, out hit, Mathf.Infinity, layermaskrest))
			{
				bSomethingHit = true;
			}
		}

		return (bSomethingHit);
	}
	// HighlightAwareRaycastHit end ..................................
	
	// mouse must be over the game the whole time..!
	public void DefaultStalkingCamValues(SimpleRpgCamera scam)
	{
		// we don't want to be too slow when they are running,
		// so these are slightly faster just by gut.
		scam.stayBehindTarget = false;
		scam.rotationSmoothing = 50.0f;
	}
	
	/// <summary>
	/// Snaps the camera behind the avatar after 1 s and releases it after another second. It then
	/// ramps smoothing from 1 to 50 over 2 s, for example 25.5 at the 1 s mark.
	/// </summary>
	public IEnumerator ReturnCameraToBackWASD(SimpleRpgCamera scam)
	{
		yield return new WaitForSeconds(1);
		scam.rotationSmoothing = 1.0f;
		scam.stayBehindTarget = true;
		yield return new WaitForSeconds(1);
		scam.stayBehindTarget = false;
		
		float fTimeStartedSmoothing = Time.time;
		while (Time.time - fTimeStartedSmoothing < 2f)
		{
			scam.rotationSmoothing = Mathf.Lerp(1f,50f,(Time.time-fTimeStartedSmoothing)/(2f));
			yield return 0;
		}
	}
	
	// dirty global control..! makes over it to not do another coroutine
	// for the agent, regardless of it's state now..  iStalkingAdjustmentRequest
	public IEnumerator ReturnCameraToBack(SimpleRpgCamera scam,int iRequestLevel)
	{
		// make sure avatar is initialized
		while (agent == null && iRequestLevel == iStalkingAdjustmentRequest)
		{
			yield return 0;
		}
		
		// in the middle of speeding up
		if (iRequestLevel == iStalkingAdjustmentRequest)
		{
			while (agent.speed < 3.3f && iRequestLevel == iStalkingAdjustmentRequest)
			{
				yield return 0;
			}

			// now we are fast..?
			if (iRequestLevel == iStalkingAdjustmentRequest)
			{
				// After the speed-up, waits a further second before turning the camera.
				yield return new WaitForSeconds(1);
				
				if (iRequestLevel == iStalkingAdjustmentRequest)
				{
					scam.rotationSmoothing = 1.0f;
					scam.stayBehindTarget = true;
					
					float fTimeStartedToWaitForStayBehind = Time.time;
					while (Time.time - fTimeStartedToWaitForStayBehind < 1f && iRequestLevel == iStalkingAdjustmentRequest)
					{
						// we need to change stayBehindTarget back to false once
						// we push the joystick direction again..          [cancel requests]
						yield return 0;
					}
					
					if (iRequestLevel == iStalkingAdjustmentRequest)
					{
						// Releases the behind-target lock once the one-second hold ends, as long
						// as no newer request has arrived.
						scam.stayBehindTarget = false;
					
						float fTimeStartedSmoothing = Time.time;
						while (Time.time - fTimeStartedSmoothing < 2f && iRequestLevel == iStalkingAdjustmentRequest)
						{
							scam.rotationSmoothing = Mathf.Lerp(1f,50f,(Time.time-fTimeStartedSmoothing)/(2f));
							yield return 0;
						}	
					}
				}
			}
		}
	}
}
