/*
 * Drives an avatar's Mecanim animator for held objects and expressions: picking up, putting down
 * and releasing a bowling ball, billiard, dance, lie-down and two-person moves, gaze targets,
 * chat-driven facial and idle expressions, and a timed aura around a costume change. Most methods
 * write an animator parameter and then call UpdateNetworkedStatus, and many act only when bIsStar
 * or IsNPCController() holds. Pickup runs in two stages: the object is first snapped to the hand,
 * then the PickupObject coroutine sets hand-hold parameters, waits for the hand layers and a
 * holding pose, and reparents only if the object is still off the hand and hip bones.
 * MakeBilliardMove stores callbacks that the billiardshot and billiardshotended animation events
 * each consume once.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Photon;
using UnityEngine;
using ExitGames.Client.Photon;

public partial class SurrealNavAgent : UnityEngine.MonoBehaviour
{
	/// <summary>
	/// Marks the held interactor's ball as Thrown, detaches it and clears the interactor; the
	/// bowling move is reset to no_bowling even when nothing is held.
	/// </summary>
	public void ReleaseBowlingBall()
	{
		if (CurrentInteractor != null)
		{
			BowlingBallController ball = CurrentInteractor.gameObject.GetComponent<BowlingBallController>();
			ball.ballState = BowlingBallController.BowlingBallState.Thrown;
			CurrentInteractor.parent = null;
			SetCurrentInteractor(null);

		}
		MakeBowlingMove(BowlingMove.no_bowling, null);
	}
	/// <summary>
	/// Acts only when the animator is set and this agent is Hotspot.hotSunavi. Status is pushed
	/// with an empty table first, then the NetworkedMecanimPlay RPC goes to PhotonTargets.All with
	/// this object's name so receivers can find the avatar, plus the state name and fTime.
	/// </summary>
	public void SetGameControlState(string stateName, float fTime)
	{

		if (animator != null && this == Hotspot.hotSunavi)
		{
			UpdateNetworkedStatus(false, true, new ExitGames.Client.Photon.Hashtable(), null);
			Hotspot.Router.RPC("NetworkedMecanimPlay",  PhotonTargets.All, name, stateName, fTime);
		}
	}
	public bool IsInGameControlState(string stateTag)
	{
		bool bResult = false;
		if (animator != null)
		{
			// Only layer index 5 is tested, so a matching tag on any other layer still gives
			// false.
			bResult = animator.GetCurrentAnimatorStateInfo(5).IsTag(stateTag);
		}
		return bResult;
	}
	public void StepSideways(int iStepDistance)
	{
		if (animator != null)
		{
			int iStepping = animator.GetInteger("sidestep");
			// The new distance goes out as a SetInteger RPC keyed by this transform's hierarchy
			// path; the animator is not written directly here.
			Hotspot.Router.RPC("SetInteger", PhotonTargets.All, GetPath(transform), "sidestep", iStepDistance);
		}
	}
	public void SideStepCounter(int iStep)
	{
		// Adds to the current value rather than replacing it, e.g. sidestep 2 with iStep -1
		// becomes 1; animator must be non-null.
		animator.SetInteger("sidestep", animator.GetInteger("sidestep") + iStep);
	}
	public void PutDownBowlingBall(GameObject goBall)
	{
		if (animator != null)
		{
			// The ball is taken from whatever usable object is in the right hand.
			UsableObjectHandler pickedUp = UsableObjectInHand(HumanBodyBones.RightHand);
			if (pickedUp != null)
			{
				BowlingBallController ball = pickedUp.gameObject.GetComponent<BowlingBallController>();
				pickedUp.transform.parent = null;
				// After unparenting, the ball returns itself to the machine; its lane then decides
				// the state: betweenrolls on an activated lane, notplaying otherwise.
				ball.PositionBallInMachine();
				BowlingAlleyActivator lane = ball.trMyLane.gameObject.GetComponent<BowlingAlleyActivator>();
				if (lane.bLaneActivated)
				{
					SetGameControlState("betweenrolls", 0.0f); // if we're in a bowling lane when we put this down
					// we return to "betweenrolls" state
				}
				else
				{
					SetGameControlState("notplaying", 0.0f);
				}
			
			}
			// Cleared whenever the animator exists, even if the right hand held nothing.
			MakeBowlingMove(BowlingMove.no_bowling, null);
		}
	}
	public void PickupBowlingBall(GameObject goBall)
	{
		Debug.LogWarning("got my pickup event at " + DateTime.Now + " anim layer was ");
		// if goBall is null, then we assume that we already have a game ball assigned
		if( goBall != null && goBall != this.gameObject) 
		{
			// A null goBall or this avatar's own object keeps the current CurrentInteractor; any
			// other object becomes the interactor.
			SetCurrentInteractor(goBall.transform);
		}
		if (CurrentInteractor != null)
		{
			Renderer rend = CurrentInteractor.gameObject.GetComponent<Renderer>();
			// A hidden ball renderer is switched back on before it is placed in the hand.
			if( rend != null && !rend.enabled)
			{
				rend.enabled = true;
			}
	
			GameObject goPickup = CurrentInteractor.gameObject;
	
			// Snaps the ball to the right hand at once; the last argument is true only when no new
			// ball was supplied, and it reaches the ball's ObjectPickedUp callback.
			ParentAndPositionPickedUpObject(PickupObjectMode.RightHand, goPickup, new Vector3 (26.7f, 10f, 290.29f),false,false,
					goBall == null || goBall == this.gameObject);

			
			// When the finger transforms exist, the call above has already parented the ball to
			// the right hand bone, so this coroutine only sets the hold parameters, waits for the
			// layers and pose, and clears not_interruptable without moving the ball again.
			StartCoroutine(PickupObject(PickupObjectMode.RightHand, goPickup, false,false, new Vector3 (26.7f, 10f, 290.29f)));
		}
	
	}
	/// <summary>
	/// Does nothing unless the thumb and ring finger transforms are set. Right or left hand mode
	/// places the object at that hand's thumb–ring finger midpoint and parents it to the hand bone;
	/// any other mode averages both hand midpoints and parents to the hips.
	/// </summary>
	public void ParentAndPositionPickedUpObject(PickupObjectMode pickupMode, GameObject goObjectToBePickedUp, 
	                                            Vector3 vDesiredEulerRotation, bool bUseGraspingPose, bool bDestroyZombieParent, bool bWalkToBowlingSpot)
	{
		Vector3 treallynewPos;
		Transform trGlove;
		
		float deltamag = 0f;
		Vector3 deltaglove = Vector3.zero;
		if( trRightThumb != null && trLeftThumb != null && trRightRingFinger != null && trRightRingFinger != null)
		{

			if( !bUseGraspingPose)
			{
				// Without the grasping pose the right-hand position is pushed along the thumb's up
				// axis by three quarters of the renderer's x half-extent, e.g. extents.x 0.1 gives
				// 0.075 units; the object then needs a Renderer. The left-hand and both-hands
				// positions never use this offset.
				deltamag = goObjectToBePickedUp.GetComponent<Renderer>().bounds.extents.x * 3.0f/4.0f;
				deltaglove = trRightThumb.up;
			}
			if (pickupMode == PickupObjectMode.LeftHand)
			{
				treallynewPos = (trLeftThumb.position + trLeftRingFinger.position)/2.0f;
				trGlove = animator.GetBoneTransform(HumanBodyBones.LeftHand);
			}
			else if (pickupMode == PickupObjectMode.RightHand)
			{
				treallynewPos = (trRightThumb.position + trRightRingFinger.position)/2.0f + deltaglove*deltamag;	
				trGlove = animator.GetBoneTransform(HumanBodyBones.RightHand);
			}
			else
			{
				treallynewPos = 
					((trLeftThumb.position + trLeftRingFinger.position)/2.0f + 
					 (trRightThumb.position + trRightRingFinger.position)/2.0f) / 2.0f;
				trGlove = animator.GetBoneTransform(HumanBodyBones.Hips);
			}

			goObjectToBePickedUp.transform.position = treallynewPos;
			// The old parent is captured before reparenting so it can be destroyed afterwards;
			// destroying it while still the parent would destroy the object with it.
			Transform trParent = goObjectToBePickedUp.transform.parent;
			goObjectToBePickedUp.transform.parent = trGlove;
			
			UsableObjectHandler uoh = 
				goObjectToBePickedUp.GetComponent<UsableObjectHandler>();
			if (uoh != null) uoh.goObjectOwner = animator.gameObject;
				
			
			if (trParent != null && bDestroyZombieParent) Destroy(trParent.gameObject);
			
			// A zero vector means keep the current local rotation, so an exact (0,0,0) rotation
			// cannot be requested.
			if (vDesiredEulerRotation != Vector3.zero)
			{
				goObjectToBePickedUp.transform.localRotation = 
						Quaternion.Euler(vDesiredEulerRotation);
			}
			// The callback runs last, once position, parent, owner and rotation are final.
			if (uoh != null && uoh.ObjectPickedUp != null)
				uoh.ObjectPickedUp(bWalkToBowlingSpot);

		}
	}

	
	/// <summary>
	/// Coroutine for the animated grasp; NoHands mode and a missing animator or object make it end
	/// at once.
	/// </summary>
	public IEnumerator PickupObject(PickupObjectMode pickupMode, GameObject goObjectToBePickedUp, 
	                                bool bDestroyZombieParent, bool bUseGraspingPose, 
									Vector3 vDesiredEulerRotation)
	{
		if (animator != null && goObjectToBePickedUp != null)
		{
			
			UsableObjectHandler usi = goObjectToBePickedUp.GetComponent<UsableObjectHandler>();
			if (pickupMode != PickupObjectMode.NoHands)
			{
				// The hold parameters carry Animator.StringToHash of the object's hierarchy path,
				// so two objects with the same path give the same value.
				int iHandObjHash = Animator.StringToHash(GetPath(goObjectToBePickedUp.transform));
				
				if (pickupMode == PickupObjectMode.LeftHand || pickupMode == PickupObjectMode.BothHands)
				{
					animator.SetInteger("lefthandhold", iHandObjHash);
				}
				
				if (pickupMode == PickupObjectMode.RightHand || pickupMode == PickupObjectMode.BothHands)
				{
					animator.SetInteger("righthandhold", iHandObjHash);
				}
				
				bool bLeftLayerDone = false;
				bool bRightLayerDone = false;
				float fWeight = 0f;
				// Checks every fixed update until each required hand's layer (3 for left, 2 for
				// right) is in a state tagged with that hand's hold tag at full weight; a hand
				// outside the mode counts as done at once. There is no time limit, so it keeps
				// waiting while a layer never reaches weight 1.
				while (true)
				{	// we should wait until the hands are close to the object before messing with the object
					// that way we know the grasping pose can find the object
					
					AnimatorStateInfo astateinfo;
					if (pickupMode == PickupObjectMode.BothHands || pickupMode == PickupObjectMode.LeftHand)
					{
						astateinfo = animator.GetCurrentAnimatorStateInfo(3);
						fWeight = animator.GetLayerWeight(3);
						// Mathf.Approximately only accepts weights within a tiny epsilon of 1, so
						// a blend still at 0.99 keeps the loop waiting.
						if (astateinfo.IsTag("lefthandhold") && Mathf.Approximately(fWeight, 1.0f))
						{
							bLeftLayerDone = true;
						}
					}
					else
						bLeftLayerDone = true;
					
					if (pickupMode == PickupObjectMode.BothHands || pickupMode == PickupObjectMode.RightHand)
					{
						astateinfo = animator.GetCurrentAnimatorStateInfo(2);
						fWeight = animator.GetLayerWeight(2);
						if (astateinfo.IsTag("righthandhold") && Mathf.Approximately(fWeight, 1.0f))
						{
							bRightLayerDone = true;
						}
					}
					else
						bRightLayerDone  = true;
					
					if (bLeftLayerDone && bRightLayerDone)
						break;
					
					yield return new WaitForFixedUpdate();
					
				}
				
				// A second wait, until HoldingPoseState leaves no_pose.
				while (HoldingPoseState == HoldingPoseStates.no_pose)
				{
					yield return new WaitForFixedUpdate();
				}
				
				// Reparents only when the object is not already under the right hand, left hand or
				// hips bone, so an object placed earlier is not moved twice; the walk flag is
				// always true here.
				if (trRightThumb != null && trLeftThumb != null && trRightRingFinger != null && trRightRingFinger != null &&
				    goObjectToBePickedUp.transform.parent != 
				    animator.GetBoneTransform(HumanBodyBones.RightHand) && goObjectToBePickedUp.transform.parent != 
					animator.GetBoneTransform(HumanBodyBones.LeftHand) && goObjectToBePickedUp.transform.parent != 
				    animator.GetBoneTransform(HumanBodyBones.Hips))
				{
					ParentAndPositionPickedUpObject(pickupMode,goObjectToBePickedUp, vDesiredEulerRotation,
							bUseGraspingPose, bDestroyZombieParent,true);
				}
				// Cleared only after a hand pickup has finished both waits.
				animator.SetBool("not_interruptable",false);
			}
		}
	}
	/// <summary>
	/// Case-insensitive substring matching; each expression is added at most once and several can
	/// match, in the fixed order smile, sad, angry. Most keywords start with '*', but "mad" matches
	/// as a bare substring anywhere.
	/// </summary>
	public List<CommonFacialExpressions> CFEThroughChat(string chatMessage)
	{
		List <CommonFacialExpressions> efres = new List<CommonFacialExpressions>();
		
		string lms = chatMessage.ToLower();
		if (lms.Contains(":)") || lms.Contains("*smile"))
		{
			efres.Add(CommonFacialExpressions.smile);
		}
		if (lms.Contains(":(") || lms.Contains("*sad"))
		{
			efres.Add(CommonFacialExpressions.sad);
		}
		if (lms.Contains("*angry") || lms.Contains("mad"))
		{
			efres.Add(CommonFacialExpressions.angry);
		}
		return efres;
	}
	public List<IdleExpressions>  IdleExpressionsThroughChat(string chatMessage)
	{
		// Same scheme for idle gestures; output follows the check order, not the message order,
		// e.g. "*yawn *clap" gives clapping then yawn.
		List <IdleExpressions> res = new List<IdleExpressions>();
		string lms = chatMessage.ToLower();
		
		if (lms.Contains("*blow kiss") || lms.Contains("*blowkiss"))
		{
			res.Add(IdleExpressions.blowkiss);
		}
		if (lms.Contains("*clap"))
		{
			res.Add(IdleExpressions.clapping);
		}
		if (lms.Contains("*hello") || lms.Contains("*wave") || lms.Contains("*waving") || lms.Contains("hi"))
		{
			res.Add(IdleExpressions.hello);
		}
		if (lms.Contains("*wait") || lms.Contains("*impatient"))
		{
			res.Add(IdleExpressions.idle_longwait);
		}
		if (lms.Contains("*thumbsup") || lms.Contains("*thumbs up"))
		{
			res.Add(IdleExpressions.thumbsup);
		}
		if (lms.Contains("*yawn"))
		{
			res.Add(IdleExpressions.yawn);
		}
		if (lms.Contains("*lol") || lms.Contains("*rofl") || lms.Contains("*lmao") || lms.Contains("*lmfao") || lms.Contains("*laugh"))
		{
			res.Add(IdleExpressions.laugh);
		}
		if (lms.Contains("*curse") || lms.Contains("*cursing") || lms.Contains("*fuckyou") || lms.Contains("*fuck you"))
		{
			res.Add(IdleExpressions.cursing);
		}
		if (lms.Contains("*cry") || lms.Contains("*tear"))
		{
			res.Add(IdleExpressions.crying);
		}
		if (lms.Contains("*no thanks"))
		{
			res.Add(IdleExpressions.no_thanks);
		}
		return res;
	}

	public string ProcessChatKeywords(string chatMessage)
	{
		string res = string.Empty;
		char [] delimiters = {' ', ',', '.', '!', '?'};
		// Split keeps empty entries between adjacent delimiters, and the length test below counts
		// them: "ok... sure" gives five entries, "ok", three empties and "sure".
		string [] msgwords = chatMessage.Split(delimiters);
		List<CommonFacialExpressions> efres;

		// by counting words, we have a handle on whether the user is still talking
		if (msgwords.Length > 5)
		{
			// The conversation idle starts only if the base layer is neither in conversation nor
			// in a non-reentrant idle expression, and the message is not a surreal: command.
			AnimatorStateInfo asi = animator.GetCurrentAnimatorStateInfo(0); // base layer
			if (!asi.IsName("conversation") && !asi.IsTag("idleexpressions_nonreentrant") && !chatMessage.ToLower().Contains("surreal:"))
			{
				MakeIdleExpression(IdleExpressions.conversation);
			}
		}
		// Only messages containing "surreal:" in any case trigger face and idle expressions; faces
		// play at full strength for one second and revert.
		if (chatMessage.ToLower().Contains("surreal:"))
		{
			efres = CFEThroughChat(chatMessage);
			foreach (CommonFacialExpressions cfe in efres)
			{
				MakeCommonFacialExpression(cfe, 1.0f, 1.0f, true);
			}
			List <IdleExpressions> ies = IdleExpressionsThroughChat(chatMessage);
			foreach(IdleExpressions iex in ies)
			{
				MakeIdleExpression(iex);
			}
		}
	
		// A '*' starts skipping characters and the next space ends it, with the space kept; "hi
		// *wave there" becomes "hi  there" with two spaces. Other delimiters do not end skipping,
		// so "*wave, ok" becomes " ok".
		bool bEnhancing = false;
		foreach (char wc in chatMessage)
		{
			if (wc == '*')
				bEnhancing = true;
			else if (wc == ' ')
				bEnhancing = false;
			
			if (!bEnhancing)
				res += wc;
		}
		return res;
	}
	/// <summary>
	/// Emotion, strength, time and revert are networked only for the star or an NPC controller, but
	/// the local face coroutine runs for any agent with an animator.
	/// </summary>
	public void MakeCommonFacialExpression(CommonFacialExpressions commonFacialExpression, float fStrength, float fTime, bool bRevert)
	{
		if (animator != null)
		{
			
			if (bIsStar || IsNPCController())
			{
				ExitGames.Client.Photon.Hashtable netstatus = new ExitGames.Client.Photon.Hashtable();
				netstatus.Add(SurrealNetworkState[SurrealNetworkStates.emotion], commonFacialExpression);
				netstatus.Add(SurrealNetworkState[SurrealNetworkStates.emotionstrength], fStrength);
				netstatus.Add(SurrealNetworkState[SurrealNetworkStates.emotiontime], fTime);
				netstatus.Add(SurrealNetworkState[SurrealNetworkStates.emotionrevert], bRevert);
				
				UpdateNetworkedStatus(false, true, netstatus, null);
			}
			StartCoroutine(ExpressFaceOverTime(commonFacialExpression, fStrength, fTime, bRevert));
		}
	}
	/// <summary>
	/// Position overload: body part -1 selects the gaze controller, and fTimeToGetThere feeds both
	/// motion time and rate. Unlike the named overload, it pushes networked status.
	/// </summary>
	void SetLookAtParameters(Animator anime, Vector3 vLookAtPos, float fTimeToGetThere, float fTimeToStayThere)
	{
		if (anime != null)
		{
			anime.SetFloat("lookat_motion_time", fTimeToGetThere);
			anime.SetFloat("lookat_rate", fTimeToGetThere);
			anime.SetFloat("lookat_duration", fTimeToStayThere);
			anime.SetInteger("lookat_bodypart", -1); // THIS IS THE GAZE CONTROLLER
			anime.SetVector("lookat_target", vLookAtPos); // this is the where we want the gaze controller to rotate to
			
			UpdateNetworkedStatus(true, true, new ExitGames.Client.Photon.Hashtable(), null);
		}
	}
	void SetLookAtParameters(Animator anime, string sTargetName, HumanBodyBones bodyPart, float fTimeToGetThere, float fTimeToStayThere)
	{
		if (anime != null)
		{
			anime.SetFloat("lookat_motion_time", fTimeToGetThere);
			anime.SetFloat("lookat_rate", fTimeToGetThere);
			anime.SetFloat("lookat_duration", fTimeToStayThere);
			
			anime.SetInteger("lookat_bodypart", (int)bodyPart); // THIS IS THE GAZE CONTROLLER
			// The target travels as a hash of the object's name, so objects sharing a name give
			// the same target value; this overload sends no network update.
			anime.SetInteger("lookat_player", Animator.StringToHash(sTargetName)); // this is the where we want the gaze controller to rotate to
			
		}
		
	}
	public void LookAt(GameObject goWhatToLookAt, HumanBodyBones bodyPart, float fTimeToGetThere, float fTimeToStayThere)
	{
		// Null animator or target makes this a no-op.
		if (animator != null && goWhatToLookAt != null)
		{
			string sTargetName = goWhatToLookAt.name;
			SetLookAtParameters(animator, sTargetName, bodyPart, fTimeToGetThere, fTimeToStayThere);
		}
	}
	
	/// <summary>
	/// Resets gaze to the zero position with zero times, only for the star or an NPC controller;
	/// status is sent twice, first by the overload with flags true, true, then here with false,
	/// true.
	/// </summary>
	public void StopLookAt()
	{
		if (animator != null)
		{
			if (bIsStar || IsNPCController())
			{
				SetLookAtParameters(animator,Vector3.zero,0f, 0f);
				UpdateNetworkedStatus(false, true, new ExitGames.Client.Photon.Hashtable(), null);
			}
		}
	}
	public void MakeLookAtExpression(GameObject goWhatToLookAt, HumanBodyBones bodyPart, float fTimeToGetThere, float fTimeToStayThere)
	{
		if (animator != null)
		{
			// The target's name is read directly, so goWhatToLookAt must be non-null.
			string sTargetName = goWhatToLookAt.name;

			SetLookAtParameters(animator, sTargetName, bodyPart, fTimeToGetThere, fTimeToStayThere);
		}
	}
	public void MakeIdleExpression(IdleExpressions idleExpression)
	{
		if (animator != null)
		{
			if (bIsStar || IsNPCController())
			{
				// Applied and networked only for the star or an NPC controller.
				animator.SetInteger("idleexpressions", (int)idleExpression);
				UpdateNetworkedStatus(true, true, new ExitGames.Client.Photon.Hashtable(), null);
				
			}
		}
	}
	/// <summary>
	/// Coroutine that grows and shrinks an aura prefab under this avatar over fKeepAuraOnTime
	/// seconds, destroying it once that time has passed. Halfway through, Surreal.Star is dressed
	/// with DressCode once, guarded by bChanged.
	/// </summary>
	public IEnumerator AddChangingAura(string sColor, float fKeepAuraOnTime, string DressCode)
	{
	
		GameObject goChangingBooth = Instantiate(Surreal.ResourcesLoad("bundle0/ui/selection/auraprefab")) as GameObject;
		goChangingBooth.transform.localScale = new Vector3(1.0f,0,1.0f);
		goChangingBooth.transform.parent = transform;
		goChangingBooth.transform.localPosition = Vector3.zero;
		float fStartTime = Time.time;
		float fParentScale = transform.localScale.y;
		bool bChanged = false;
		while (true)
		{
			float fDuration = Time.time - fStartTime;
			if (fDuration > fKeepAuraOnTime) 
			{
				Destroy(goChangingBooth);
				break;;
			}
			if (fDuration > fKeepAuraOnTime / 2 && !bChanged)
			{
				bChanged = true;
				Surreal.Star.DressAvatar(Surreal.Star.go, DressCode, false);
			}
			// Triangle curve peaking at the midpoint: with fKeepAuraOnTime 4 at 1 second, fScale =
			// 1 - |0.5 - 1| = 0.5, so height 0.5 × 4 = 2 times the parent's y scale; it peaks at 4
			// after 2 seconds.
			float fScale = 1.0f - Mathf.Abs(fDuration*2/fKeepAuraOnTime-1);
			goChangingBooth.transform.localScale = new Vector3(1.0f, fScale*fKeepAuraOnTime, 1.0f)*fParentScale;
			yield return 0;
		}

	}
	/// <summary>
	/// Waits until the end of the frame, then writes each integer, so a trigger set earlier in the
	/// frame is seen by the animator first.
	/// </summary>
	public IEnumerator SetAnimatorPostTrigger(Animator anim, Dictionary<string, int> dictValues)
	{
		yield return new WaitForEndOfFrame();
		foreach(string sKey in dictValues.Keys)
		{
			anim.SetInteger(sKey, dictValues[sKey]);
		}
	}
	/// <summary>
	/// Each side-and-variant group cycles idle_to → hotkiss → spooning → idle_to; any other stage,
	/// including no_liedown, maps to no_liedown.
	/// </summary>
	LieDownStages NextLieDownStage(LieDownStages lStage)
	{
		LieDownStages lNextStage = LieDownStages.no_liedown;

		switch(lStage)
		{
			case LieDownStages.liedown_left_idle_to_masculine:
				lNextStage = LieDownStages.liedown_left_hotkiss_masculine;
				break;
			case LieDownStages.liedown_left_hotkiss_masculine:
				lNextStage = LieDownStages.liedown_left_spooning_masculine;
				break;
			case LieDownStages.liedown_left_spooning_masculine:
				lNextStage = LieDownStages.liedown_left_idle_to_masculine;
				break;
			case LieDownStages.liedown_right_idle_to_masculine:
				lNextStage = LieDownStages.liedown_right_hotkiss_masculine;
				break;
			case LieDownStages.liedown_right_hotkiss_masculine:
				lNextStage = LieDownStages.liedown_right_spooning_masculine;
				break;
			case LieDownStages.liedown_right_spooning_masculine:
				lNextStage = LieDownStages.liedown_right_idle_to_masculine;
				break;
			case LieDownStages.liedown_left_idle_to_feminine:
				lNextStage = LieDownStages.liedown_left_hotkiss_feminine;
				break;
			case LieDownStages.liedown_left_hotkiss_feminine:
				lNextStage = LieDownStages.liedown_left_spooning_feminine;
				break;
			case LieDownStages.liedown_left_spooning_feminine:
				lNextStage = LieDownStages.liedown_left_idle_to_feminine;
				break;
			case LieDownStages.liedown_right_idle_to_feminine:
				lNextStage = LieDownStages.liedown_right_hotkiss_feminine;
				break;
			case LieDownStages.liedown_right_hotkiss_feminine:
				lNextStage = LieDownStages.liedown_right_spooning_feminine;
				break;
			case LieDownStages.liedown_right_spooning_feminine:
				lNextStage = LieDownStages.liedown_right_idle_to_feminine;
				break;	
			default:
				lNextStage = LieDownStages.no_liedown;
				break;
		}
		return lNextStage;
	}
	/// <summary>
	/// Drives a paired animation on this agent and secondPerson, networks the partner's name and
	/// Mecanim state under otherplayer, and clears the configured two-person selection.
	/// </summary>
	public void MakeTwoPersonExpression(TwoPersonExpressions twoPerson, Animator secondPerson)
	{
		if (secondPerson != null && animator != null)
		{
			TwoPersonExpressions tpePartnerProc = twoPerson;
			LieDownStages lThisNext = LieDownStages.no_liedown;
			LieDownStages lOtherNext = LieDownStages.no_liedown;
			bool bMiddle = false;
			if (twoPerson == TwoPersonExpressions.french_kiss)
			{
				// Lying down means both liedown integers are above zero.
				bMiddle = animator.GetInteger("liedown") > 0  && secondPerson.GetInteger("liedown") > 0;
				Vector3 localPos = transform.InverseTransformPoint(secondPerson.transform.position);
				
				if (bSitting)
				{
					// Negative local x puts the partner on this avatar's left, so this side plays
					// sit_french_kiss_left and the partner the mirrored right variant.
					if (localPos.x < 0)
					{
						twoPerson = TwoPersonExpressions.sit_french_kiss_left;
						tpePartnerProc = TwoPersonExpressions.sit_french_kiss_right;
					}
					else
					{
						twoPerson = TwoPersonExpressions.sit_french_kiss_right;
						tpePartnerProc = TwoPersonExpressions.sit_french_kiss_left;
					}
				}
				else if (bMiddle)
				{
					LieDownStages lThis = (LieDownStages)animator.GetInteger("liedown");
					LieDownStages lOther = (LieDownStages)secondPerson.GetInteger("liedown");
					lThisNext = NextLieDownStage(lThis);
					lOtherNext = NextLieDownStage(lOther);
				}
					
			}
				
			// Outside the both-lying case, twoperson is written to both animators directly.
			if (!bMiddle)
			{
				animator.SetInteger("twoperson", (int)twoPerson); // local animator
				secondPerson.SetInteger("twoperson", (int)tpePartnerProc);
			}
			else // this should only happen for french kiss
			{
				// U can't set animator stuff immediately here because this 
				// will put the animator into the same layer and state it's already in, which makes the animator hang
				animator.SetTrigger("liedownkiss");
				secondPerson.SetTrigger("liedownkiss");				
				Dictionary<string, int> dictThisChange = new Dictionary<string, int>();
				dictThisChange["liedown"] = (int)lThisNext;
				Dictionary<string, int> dictOtherChange = new Dictionary<string, int>();
				dictOtherChange["liedown"] = (int)lOtherNext;
				
				
				// Each avatar's next stage is written only after the liedownkiss trigger, through
				// the end-of-frame coroutine.
				StartCoroutine(SetAnimatorPostTrigger(animator, dictThisChange));
				StartCoroutine(SetAnimatorPostTrigger(secondPerson, dictOtherChange));
				
			}
			ExitGames.Client.Photon.Hashtable hOtherPlayer = new ExitGames.Client.Photon.Hashtable();
			hOtherPlayer[SurrealNetworkState[SurrealNetworkStates.status]] = secondPerson.name;
			hOtherPlayer = AddMecanimStates(secondPerson, hOtherPlayer);
			
			ExitGames.Client.Photon.Hashtable netstatus = new ExitGames.Client.Photon.Hashtable();
			netstatus.Add(SurrealNetworkState[SurrealNetworkStates.otherplayer], hOtherPlayer);
			// Flags here are true, false, unlike the false, true used by most single-avatar moves.
			UpdateNetworkedStatus(true, false, netstatus, null);
			
			// any two person expression clears out the configured player
			iCurrentTwoPersonExpression = -1;
			sCurrentTwoPersonActorName = String.Empty;
		}
	}
	public void MakeDanceMove(DanceMoves danceMove)
	{
		if (animator != null)
		{
			if (bIsStar || IsNPCController())
			{
				// Applied and networked only for the star or an NPC controller.
				animator.SetInteger("dance", (int)danceMove);
				UpdateNetworkedStatus(false, true, new ExitGames.Client.Photon.Hashtable(), null);
			}
		}
	}
	public void MakeBedMove(LieDownStages lieDownStage)
	{
		if (animator != null)
		{            
            if (bIsStar || IsNPCController())
			{
				// The four plain lie-down stages are not written as an integer; they go to all
				// clients as a liedownkiss trigger RPC keyed by this transform's path.
				if (lieDownStage != LieDownStages.liedown_left_feminine && lieDownStage != LieDownStages.liedown_left_masculine &&
				    lieDownStage != LieDownStages.liedown_right_feminine && 
				    lieDownStage != LieDownStages.liedown_right_masculine)
				{	
					
					animator.SetInteger("liedown", (int)lieDownStage);
					UpdateNetworkedStatus(false, true, new ExitGames.Client.Photon.Hashtable(), null);
				}
				else
				{
					
					Hotspot.Router.RPC("SetTrigger", PhotonTargets.All, GetPath(transform), "liedownkiss");
					
				}
			}
		}
	}
	/// <summary>
	/// Waits in two phases, one frame per check: first while IsLocomotionComplete(animator) returns
	/// true, then while it returns false, logging at each boundary.
	/// </summary>
	IEnumerator WaitForAnimatorIntegerParamChange(string paramname, 
		System.Action<string> onAnimationEnded, System.Action onAnimationEvent, float fEventPct, string sAnimID)
	{
		if( animator != null)
		{
			bool bAnimationRunning = true;
			bool bEventFired = false;
			AnimatorStateInfo state = animator.GetCurrentAnimatorStateInfo(0);
			
			Debug.LogWarning("At start of billiard transition " + sAnimID + DateTime.Now);

			while (IsLocomotionComplete(animator))
			{
				yield return 0;
			}
			Debug.LogWarning("Starting to execute billiard animation " + sAnimID + " with " + SurrealAnimationEvents.Count + 
				" at " + DateTime.Now);
			while (!IsLocomotionComplete(animator))
			{
				yield return 0;
			}
			Debug.LogWarning("Ended billiard animation " + sAnimID + " with " + SurrealAnimationEvents.Count + 
				" at " + DateTime.Now);

		}
	}
	void billiardshot(int iShot)
	{
		// Fires the stored event callback once and clears it, so later animation events do nothing
		// until MakeBilliardMove stores a new one.
		if (onBilliardAnimationEvent != null)
		{
			onBilliardAnimationEvent();
			onBilliardAnimationEvent = null;
		}
	}
	void billiardshotended(int iShot)
	{
		if (onBilliardAnimationEnded != null)
		{
			// Passes the stored animation ID to the end callback, then clears the callback and the
			// ID.
			onBilliardAnimationEnded(BilliardAnimID);
			onBilliardAnimationEnded = null;
			BilliardAnimID = string.Empty;
		}
		
	}

	public void MakeBilliardMove(BilliardMoves billiardMove, Transform trCue, System.Action<string> onAnimationEnded = null, System.Action onAnimationEvent = null, float fEventPct = 0f, string sAnimID = null)
	{
		if (animator != null)
		{
			int iData = (int)billiardMove;
			
			// Callbacks are stored only with an ID that does not contain "null" in any case;
			// otherwise previously stored callbacks stay in place.
			if (onAnimationEnded != null && sAnimID != null && sAnimID.ToLower().Contains("null")==false)
			{
				onBilliardAnimationEnded = onAnimationEnded;
				onBilliardAnimationEvent = onAnimationEvent;
				BilliardAnimID = sAnimID;
			}
			
			int iPreviousData = animator.GetInteger("billiards");
			animator.SetInteger("billiards", iData);
			
			if (trCue == null)
			{
				// Without a cue, a child named after this avatar plus the gender-specific props
				// suffix is searched for.
				string sCueName = bIsFemale?"billiards_female_props":"billiards_male_props";
				string sCuePath = name + "_" + sCueName;
				
				trCue = transform.Find(sCuePath);
			}
		  
			if (trCue != null)
			{
				
					if (billiardMove == BilliardMoves.no_billiard)
					{
						// no_billiard destroys the cue at once; other moves copy the billiards
						// value to the cue's own animator, if it has one.
						DestroyImmediate(trCue.gameObject);
					}
					else
					{
						Animator anime = trCue.GetComponent<Animator>();
						if (anime != null)
							anime.SetInteger("billiards", iData);
					}	
				
				
			}	
			
		}
	}
	public bool IsWalkingOrStanding()
	{
		bool bResult = false;
		if (animator != null)
		{
			// True when the base layer state is tagged walk or LocomotionComplete; false without
			// an animator.
			AnimatorStateInfo asti = animator.GetCurrentAnimatorStateInfo(0);
			if (asti.IsTag("walk") || asti.IsTag("LocomotionComplete"))
			{
				bResult = true;
			}
		}
		return bResult; 
	}
}
