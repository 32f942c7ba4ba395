using UnityEngine;
using PelriRa;
using PelriRa.Head;
using RootMotion.FinalIK;
using PhatRobit;
using System;
using System.Linq;

using System.Collections;
using System.Collections.Generic;
using System.Security.Cryptography;
using ExitGames.Client.Photon;

public partial class SurrealNavAgent : MonoBehaviour {

	public IEnumerator SurrealStart() {

		// make sure we have this control to react to
		OVRTouchpad.Create();
		OVRTouchpad.TouchHandler += HandleTouchHandler;

		if (MonoOrStereoCardboard.iCardboardModeChosen > -1)
			Cardboard.SDK.OnTrigger += SDK_OnTrigger;

		// keep up with our tracking acquired and lost to make sure we have the right animation playing - i.e. we should never see the neck move when we are moving the body around through walking or running into the corner with the touchpad controller
		OVRManager.TrackingAcquired += OVRManager_TrackingAcquired1;
		OVRManager.TrackingLost += OVRManager_TrackingLost;

		// background audio is playing?
		if (PlayerPrefs.HasKey(name + ".BackgroundAudioState"))
			iBackgroundAudioOffset = PlayerPrefs.GetInt(name + ".BackgroundAudioState");

		// user can flip chair space movements to fit brain better
		if (PlayerPrefs.HasKey(name + ".ControlsSchemeFlipped"))
			iFlipControlsOffset = PlayerPrefs.GetInt(name + ".ControlsSchemeFlipped");

		bool bFromCreation = false;
		if (Application.loadedLevelName == "Creation") {
			bFromCreation = true;
		}

		if (!OVRManager.isHmdPresent) {
			ourStalkingCam = GameObject.FindObjectOfType<PhatRobit.SimpleRpgCamera>();
		}

		// only start navigating once we are in the room - no-op if creating
		if (Application.loadedLevelName != "Creation") {
			while (!Hotspot.bInRoom) {
				yield return 0;
			}
		} else if (Application.loadedLevelName == "Creation") {
			// we can't navigate until all objects are loaded
			bIsAnNPC = false; // not an NPC as well
			if (!Application.isEditor)
				bIsNavigatable = false;
		}

		// the avatar can navigate navigation requests from here
		destTarget = Hotspot.destiny;

		if (bIsAnNPC) {
			// set speed values for transition and navigation
			MaxAgentWalkSpeed = MAX_WALK_SPEED;
		}

		// outside of creation mode wait until the avatar holder is available
		if (Application.loadedLevelName.ToLower() != "creation") {
			while (Surreal.goAvatarHolder == null) {
				yield return 0;
			}
		}

		// the location manager is the central repository of all data elements needed by the avatar
		monoLocationManager = (transform.Find("/LocationManager").gameObject).GetComponent<SurrealLocationManager>();

		while (monoLocationManager == null) {
			yield return 0;
		}

		// we can't do anything until the locations are loaded
		while (!monoLocationManager.bLocationsLoaded) {
			yield return 0;
		}

		particleClone = null;
		
		animator = GetComponent<Animator>(); // for animating the avatar's movements and applying the root body and heel IK goals to the avatar

		// store head height offset
		fHeadHeight = (animator.GetBoneTransform(HumanBodyBones.Head).position.y) - transform.position.y;

		// calculate character's collider position data for physics collisions with feet and seats and other colliders in the world
		UpdateMasterColliderData();

		Vector3 spawnPoint = new Vector3(0f, 0f, 0f);
		Quaternion qRotNetworked = Quaternion.identity;

		// let's see if we're going to get network set or random spawn
		bool bPositionByNetwork = false; // false means we're going to position by a random point in the world
		if (PhotonNetwork.isMasterClient) {
			// are we an player?
			bPositionByNetwork = (!bIsStar && !IsNPCController());
		} else {
			// A client that is not master also takes the network position when this avatar is an
			// NPC controller; on the master client only non-star players do.
			bPositionByNetwork = IsNPCController() || (!bIsStar && !IsNPCController());
		}
		
		// a spawn collider requested by the launching app
		if (FBRouter.sourceAppRequest != null && FBRouter.sourceAppRequest.spawn != null && FBRouter.sourceAppRequest.spawn != string.Empty) {
			Transform trSpawn = FindColliderByName(ColliderTreeTransform, FBRouter.sourceAppRequest.spawn);
			if (trSpawn != null) {
				// Placed 2 units in front of the named collider rather than on it, so the avatar
				// does not start inside the collider.
				spawnPoint = trSpawn.position + (trSpawn.forward * 2.0f);
			}
		}
		bool bPlayerToPositionLater = false;
		// The star waits, polling every 0.1 s, until every other avatar has been placed before its
		// own spawn is chosen.
		if (bIsStar) {
			// wait for everyone else to be positioned
			while (!Hotspot.bPlacedEveryoneElse) {
				yield return new WaitForSeconds(0.1f);
			}
		}

		// Vector3.zero means "no spawn chosen yet"; a launch-link spawn that lands exactly on the
		// origin is treated as unset and replaced here.
		if (spawnPoint == Vector3.zero) {
			// new connection or create mode
			if (bFromCreation) {
				// for time efficiency, generate a spawn point right here - might be bulky, but memory fast
				spawnPoint = GenerateRandomSpawnPoint(this.gameObject);
			}
			else if (!bPositionByNetwork) {
				// also use random selection for NPC players as well - let them randomly go around the building
				spawnPoint = GenerateRandomSpawnPoint(this.gameObject);
			}
			else if (bIsAnNPC) {
				// networked NPCs take their position from the network
				spawnPoint = PositionNetworkedNPC(null, this.gameObject);
			}
			else {

				bool bReadyToPositionInitialNetworkedPlayer = false;
				int iCountPlayerStates = 0;
				while (!bReadyToPositionInitialNetworkedPlayer) {

					yield return new WaitForSeconds(0.5f);

					if (Hotspot.PlayerStates == null) {
						iCountPlayerStates++;
					} else if (!Hotspot.PlayerStates.ContainsKey(name)) {
						iCountPlayerStates++;
					} else {
						// if we are not Star, then go to where this person is already at if they're networked - we're going to send our position when we're done so everyone sees us where we want to be
						spawnPoint = PositionNetworkedPlayer(Hotspot.PlayerStates[name], this.gameObject, out qRotNetworked);

						// match the networked animation state
						SyncMecanimStates(animator, Hotspot.PlayerStates[name]);
						// Set on both exits of the poll loop so the navmesh sampling fallback
						// below is skipped for a player the network was expected to place.
						bPlayerToPositionLater = true;
						bReadyToPositionInitialNetworkedPlayer = true;
						break;
					}

					// The counter rises on each 0.5 s poll that finds no state for this name, so
					// after 11 misses (about 5.5 s) the avatar gives up on the network and spawns
					// randomly.
					if (iCountPlayerStates > 10) {
						// just go random
						spawnPoint = GenerateRandomSpawnPoint(this.gameObject);
						bPlayerToPositionLater = true;
						bReadyToPositionInitialNetworkedPlayer = true;
						break;
					}
				}
			}
		}
		
		
		
		if (spawnPoint != Vector3.zero) {
			transform.position = spawnPoint;

			// The aura is shown for the star always, and for others only when no cast is being
			// processed.
			if (!Hotspot.bProcessingCast || bIsStar) {
				StartCoroutine(ShowMyAura(true));
			}
		} else {
			// no spawn point found - fall back to the emergency spawn point or a point on the baked navmesh
			GameObject goSpawn = GameObject.Find("/LocationManager/SurrealSpawnPoint");
			if (goSpawn != null) {
				spawnPoint = goSpawn.transform.position;
				transform.position = goSpawn.transform.position;
			} else {
				if (!bPlayerToPositionLater) {
					Vector3 randomDirection = UnityEngine.Random.insideUnitSphere * 0.5f;
					randomDirection += Vector3.zero;
					NavMeshHit hit;
					// The return value is ignored; if sampling fails, hit.position is used as it
					// stands and the transform is not moved here.
					NavMesh.SamplePosition (randomDirection, out hit, 0.5f, 1);
					spawnPoint = hit.position;
				}
			}
		}

		if (bIsNavigatable) {

			if (agent == null) {

				if (bPositionByNetwork) {
					// An identity rotation is read as "no rotation came over the network", so the
					// current facing is kept.
					if (qRotNetworked != Quaternion.identity) {
						transform.rotation = qRotNetworked;
					}
				} else {
					// set the avatar facing direction to the same as the Interactor
					if (surre != null) {
						if (surre.gameObject.layer == SurrealNavAgent.ciLayerInteractor) {
							transform.rotation = surre.transform.rotation;
						}
						bInVehicle = surre.IsVehicle;
					}
				}

				try {
					agent = SetAgentProperties();
					if (agent == null) {
						// If that doesn't work, revert to consistant void
						GameObject goSpawn = GameObject.Find("/LocationManager/SurrealSpawnPoint");
						if (goSpawn != null) {
							spawnPoint = goSpawn.transform.position;
							transform.position = goSpawn.transform.position;
							// Turns the avatar 180 degrees from the spawn point's facing.
							transform.rotation = Quaternion.Euler(goSpawn.transform.rotation.eulerAngles + new Vector3(0f, 180f, 0f));
							agent = SetAgentProperties();
						} else {
							NavMeshHit hit;
							// Searches up to 100 units for the nearest navmesh point on area mask
							// 1 before trying the agent again.
							if (NavMesh.SamplePosition(transform.position, out hit, 100.0f, 1)) {
								transform.position = hit.position;
								agent = SetAgentProperties();
							}
						}
					}
					if (agent != null) {
						// put the avatar in either mode of walking (normal) or navigating (mobile target is 3D text)
						if (!agent.isOnNavMesh) {
							bIsNavigatingMode = false;
						}
					}
				} catch {
					if (agent == null) {
						if (Application.loadedLevelName.ToLower() == "ticketlostisland") {
							// Final Catch
							GameObject goSpawn = GameObject.Find("/LocationManager/SurrealSpawnPoint");
							if (goSpawn != null) {
								spawnPoint = goSpawn.transform.position;
								transform.position = goSpawn.transform.position;
								transform.rotation = Quaternion.Euler(goSpawn.transform.rotation.eulerAngles + new Vector3(0f, 180f, 0f));
								agent = SetAgentProperties();
							} else {
								NavMeshHit hit;
								if (NavMesh.SamplePosition(transform.position, out hit, 100.0f, 1)) {
									transform.position = hit.position;
									transform.rotation = Quaternion.Euler(transform.rotation.eulerAngles + new Vector3(0f, 180f, 0f));
									agent = SetAgentProperties();
									if (agent != null) {
										// put the avatar in either mode of walking (normal) or navigating (mobile target is 3D text)
										if (!agent.isOnNavMesh) {
											bIsNavigatingMode = false;
										}
									}
								}
							}
						}
					}
				}
			} else {  // if agent
				// this is being spawned from re-enabled from being turned off in an event, reset all calcs, etc.
				if (surre != null) {
					bInVehicle = surre.IsVehicle;
				}
				// An avatar that already has an agent is being re-enabled: it is warped to the new
				// spawn only when one was found, and resumed either way.
				agent.enabled = true;
				if (spawnPoint != Vector3.zero) {
					agent.Warp(spawnPoint);
				}
				agent.Resume();
				if (!agent.isOnNavMesh) {
					bIsNavigatingMode = false;
				}
			}
		}

		// spawn initial position and sit if this character location file requires it
		if (surre != null) {

			if (surre.SpawnCollider == null) {
				// With no spawn collider set, the role selector's own transform becomes the spawn
				// object, so it is also what gets tested for seat or interactor layers below.
				surre.SpawnCollider = surre.transform;
			}

			// spawn point set
			Transform relevantObject = surre.SpawnCollider;

			if (relevantObject == null) {
				relevantObject = surre.transform;
			}
			
			if (relevantObject != null) {
				
				if (relevantObject.gameObject != null) {
					
					if (relevantObject.gameObject.layer == SurrealNavAgent.ciLayerSeat || relevantObject.gameObject.layer == SurrealNavAgent.ciLayerBarStool || relevantObject.gameObject.layer == SurrealNavAgent.ciLayerChaiseLounge) {
						
						// chair layer - go to chair
						if (relevantObject.parent != null) {
							// disable the chairs NavigationObstacle for pathing - required to find a path thru vertexes to the targeted corner of the chair
							NavMeshObstacle naviObstacle = relevantObject.parent.gameObject.GetComponent<NavMeshObstacle>();
							if (naviObstacle != null) {
								naviObstacle.enabled = false;
								// Waits 0.1 s after disabling the chair's obstacle so the seat
								// path is not computed while the obstacle is still carved.
								yield return new WaitForSeconds(0.1f);
							}
						}

						GotoSeatNetworked(GetPath(relevantObject), new Vector3(0f, 0f, 0f)); // networked posing - don't send to everyone, full path will send to everyone after completion
					} else if (relevantObject.gameObject.layer == SurrealNavAgent.ciLayerInteractor) {
						
						// interactor layer
						bInitialPositionIsSitting = false;

						SetCurrentInteractor(relevantObject.transform);

						// Make direction face the same wauy as the interactor - don't take a path
						if (agent != null)
							agent.Stop();
						transform.rotation = relevantObject.rotation;
						if (agent != null)
							agent.Resume();
					} else {
						// a dealer or out of the union (i.e. NPC)
						bInitialPositionIsSitting = false;
					}
				} else {
					// no spawn object - not sitting
					bInitialPositionIsSitting = false;
				}
			}
		} else {
			// no role selector - not sitting
			bInitialPositionIsSitting = false;
		}

		if (IsNPCController() && surre != null) {
			// start walking the NPC's waypoints
			if (surre.NPCWayPoints != null && surre.NPCWayPoints.Count > 0) {
				GotoNPCWayPoint(true, false, -1);
			}

			surre.sunavi = this;
		}

		// start the role engine if we are have role selections in creation mode
		if (strRole != "Player" && strRole != "NPCPlayer" && strRole != string.Empty) {
			StartCoroutine(AddPlayerComponent(this.gameObject, strRole));
		} else if (strRole == "NPCPlayer" || strRole == "Player") {
			// start the NPC Listener
			StartCoroutine(NPCActionController());
		}

		// position ourselves
		if (Application.loadedLevelName.ToLower() != "creation") {
			// In Creation the scene's own "Avatars" object is used because Surreal.goAvatarHolder
			// was never waited for there.
			goAvatarHolder = Surreal.goAvatarHolder; // we finished loading.. we have the global version
		} else {
			goAvatarHolder = GameObject.Find("Avatars"); // only version of Avatars in this scene
		}
		if (!bPositionByNetwork) {
			// wait until we are connected and in the room before checking where everyone else is
			while (!PhotonNetwork.connected) {
				yield return new WaitForSeconds(0.1f);
			}
			while (!Hotspot.bInRoom) {
				yield return 0;
			}
			// waitamin 2 secs for everyone to enter before randomly spacing out everyone to prevent player/NPC on player collisions
			float fTime = Time.timeSinceLevelLoad;
			// preset a boolean for everyone at the launch location check
			bool bEveryoneTookTheirPlace = true;
			bool bAdjustmentToLaunchPobitionNeeded = false;
			if (goAvatarHolder != null) {
				// Repeats each frame until every other initialized avatar is idle and positioned,
				// but never longer than 2 s after fTime.
				do {
					foreach (Transform trAvatar in goAvatarHolder.transform) {
						if (trAvatar.name != this.gameObject.name) {
							// adjust launch position to be in a better direction in "People Don't Listen" style
							if (agent != null && Vector3.Distance(trAvatar.position, transform.position) < agent.radius) {
								bAdjustmentToLaunchPobitionNeeded = true; // readjust to a better position, because if people teleport on top of each other this world is unstable
							}
							if (trAvatar.name == this.name) {
								continue; // the character is me.
							}
							SurrealNavAgent sunavi = trAvatar.GetComponent<SurrealNavAgent>();
							Animator animactor = trAvatar.GetComponent<Animator>();
							if (sunavi == null || animactor == null) {
								continue;
							}
							// Any avatar still initializing or running a network command ends this
							// pass early and forces another frame of waiting.
							if (!sunavi.bInitialized || sunavi.bProcessingNetworkCommand) {
								// not in Idle yet or initial animation state or whatever has not completed - let's wait until this turns over - lets' scoot over once everyone is in position
								bEveryoneTookTheirPlace = false;
								break; // come back here until all avatars are in place or have made it here
							}
							// synching up across players for arms and feet placements, etc.
							if (animactor.IsInTransition(0)) {
								// not in Idle yet or in transition state - let's wait until this turns over - lets' scoot over once everyone is in position
								bEveryoneTookTheirPlace = false;
								break; // come back here until all avatars are in place or have made it here
							}
							// synching up across players for arms and feet placements, etc.
							if (IsLocomotionComplete(animactor)) {
								// not in Idle yet or don't doing anything - let's wait until this turns over - lets' scoot over once everyone is in position
								bEveryoneTookTheirPlace = false;
								break; // come back here until all avatars are in place or have made it here
							} else {
								// all good, early break because I don't want to check all the loops
								bEveryoneTookTheirPlace = IsNetworkedPlayerPositioned(null, animactor.gameObject);
								if (!bEveryoneTookTheirPlace) {
									break;
								}
                            }
                        }
                    }
                    if (Time.timeSinceLevelLoad - fTime > 2f) {
                        break;
                    }
                    yield return 0;
				} while (!bEveryoneTookTheirPlace);
			}

			if (bAdjustmentToLaunchPobitionNeeded) {
				// don't shift too much, because these positions intentionally opened up to make it easier for them to talk in open areas rather than at chairs and bars next to each other with people behind each other backs
				Vector3 randomDirection = UnityEngine.Random.insideUnitSphere * 5.0f;
				randomDirection += transform.position; // this lifts the avatar to his position from default of 0,0 coordinates
				NavMeshHit hit;
				NavMesh.SamplePosition (randomDirection, out hit, 5.0f, 1);
				// agent can be null here even though the overlap test required one, because the
				// flag is set only when agent was non-null.
				agent.Warp(hit.position);
            }
		}

		if (bIsStar) {

			// adjust initial settings of controls flip based on user's settings
			if (ourStalkingCam != null) {
				ProcessFlipControls(iFlipControlsOffset);
			}

		}

		// mark Level Load as complete
		bLevelLoading = false;

		if (bIsStar) {
			if (agent != null && agent.enabled) {
				if (agent.isOnNavMesh) {
					agent.ResetPath();
				}
			}
			// The star is forced into a still Idle with all locomotion parameters zeroed so it
			// starts without residual motion.
			Animator anime = this.gameObject.GetComponent<Animator>();
			anime.SetFloat ("Direction", 0.0f);
			anime.SetFloat ("Speed", 0.0f);
			anime.SetFloat ("AngularSpeed", 0.0f);
			anime.SetFloat ("distance", 0.0f);
			anime.Play ("Idle");
			if (ourStalkingCam != null) {
				// otherwise we will get a hiccup on the way down - not sure why, but this completely resolves this error.
				ourStalkingCam.stayBehindTarget = false;
			}
		}

		// broadcast our initial position unless we were positioned by the network
		if (!bPositionByNetwork) {
			// On initial position if we are sitting, don't broadcast to other players before sitting position is completed and we're in the idle position
			if (bInitialPositionIsSitting) {
				// When the initial position is sitting sit at the same time as everyone else - to sell the conversation as players not noticing the movement
				bool bReadyToBroadcast = false;
				float fTimeToEndInitialization = Time.time;
				// Broadcasting waits for the sit to reach the "LocomotionComplete.sit" tag, capped
				// at 10 s so a slow chair cannot block it.
				while (!bReadyToBroadcast && Time.time - fTimeToEndInitialization < 10.0f) { // don't let the avatar sit too long, it has a pretty slow chair one it's syncing to it
					yield return 0;
					if (bSitting) {
						AnimatorStateInfo astate = animator.GetCurrentAnimatorStateInfo(0);
						if (astate.IsTag("LocomotionComplete.sit")) {
							break;
						}
					}
				}
				// Both branches mark the initial position satisfied, so a sit that times out still
				// proceeds to broadcast.
				bInitialPositionIsSatisfied = true;
			} else {
				bInitialPositionIsSatisfied = true; 
			}
			if (bIsAnNPC) {
				UpdateNetworkedStatus(true, true, new ExitGames.Client.Photon.Hashtable(), null); // don't create a masterpiece from people's original states for characters who happen board when the application is already in play, only for the initial settings of the application
            } else {
				// Players announce their full state to the other clients, then pause 1 s before
				// continuing.
				Hotspot.Router.RPC("UpdateInitialPlayerState", PhotonTargets.Others, new object[] { this.CurrentState() } );
				yield return new WaitForSeconds(1.0f); // so NPCs can see us before continuing
			}
		}

		if (OVRManager.display != null && bIsStar) {

			// Falls back to the avatar root when no RealEye bone is found under the head effector.
			Vector3 putCam = transform.position; //by default if there is no real eye bone for some reason (because of script ordering of execution as Surreal starts, there is a 1 frame disconnect - so for that 1 frame use the avatar as the headset position       
			FBBIKHeadEffector heady = transform.GetComponentInChildren<FBBIKHeadEffector>();

			if (heady != null) {
				Transform realeye = heady.transform.Find("RealEye");
				if (realeye != null) {
					putCam = realeye.position; // put the OVR camera here from the start
				}
			}

			// advance initial position to avatar's IK driven head position only (no rotation to the head - because it could be playing animations on body only with mecanim and with random starts (or an animation file coming from network and took over by our Idle or current animation, so we can't use the head to pic the direction we are facing - unless we normalize the animation file to all start at 0/t and play from there as a linear sub-animation
			monoLocationManager.GoOvrPlayer.transform.position = putCam;
			string TrackingSpaceName = "TrackingSpace";
			if (SurrealCameraInfoManager.InCardboardMode) {
				TrackingSpaceName = "CardboardMain";
			}
			// The Cardboard rig uses a different child name; Find returns null if neither exists,
			// and the next line would then throw.
			Transform CamToMove = monoLocationManager.GoOvrPlayer.transform.Find (TrackingSpaceName);
			CamToMove.position = putCam;
			CamToMove.rotation = base.transform.rotation;
			if (!SurrealCameraInfoManager.InCardboardMode) {
				// Recentering makes the headset's current pose the new origin, so the camera
				// starts at the placed eye; Cardboard mode skips it.
				OVRManager.display.RecenterPose(); // this is your new existing pose as far as the OVR is concerned
			}
		}

		// Skins are shown only after placement finishes, so the avatar is not seen at its
		// pre-spawn position.
		foreach (SkinnedMeshRenderer skin in myskins) {
			skin.enabled = true;
		}
		// Other avatars check this flag while waiting for everyone to take their place; it is set
		// last.
		bInitialized = true;
	}

	void OVRManager_TrackingLost() {
		TrackerAcquired = false;
	}

	void OVRManager_TrackingAcquired1() {
		TrackerAcquired = true;
	}

	/// <summary>
	/// Clears animator parameters once the next state or transition shows a non-reentrant action
	/// has started, so the same action does not fire again.
	/// </summary>
	void SetupBooleanStates() {

		AnimatorTransitionInfo astransition = animator.GetAnimatorTransitionInfo (0);
		AnimatorStateInfo asnext = animator.GetNextAnimatorStateInfo (0);
		// Layer 4 is read as well as layer 0, for the idle-expression and appearance-check tags.
		AnimatorStateInfo asnextnext = animator.GetNextAnimatorStateInfo (4);
		AnimatorTransitionInfo atransitionnext = animator.GetAnimatorTransitionInfo (4);

		// all states are updateable once the avatar goes into Idle, feet ground, other animations stop - the animation stack is build upon, so we don't reverse a state change when it is changed from MonoBehaviours - it has difficult if not impossible without this logic to go back to a non locomotion state without a lot of hard coded issues, must consider entire up/down/not-change sequence when this is being developed	
		if (astransition.IsUserName ("poolmode") || astransition.IsUserName ("idlepoolmode") || astransition.IsUserName ("idlewalkpoolmode") || astransition.IsUserName ("pool_turn_to_swim") || astransition.IsUserName ("pool_walk_to_swim")) {
			bPoolMode = true;
		} else if (asnext.IsTag ("walk")) {
			bPoolMode = false;
		} else if (asnext.IsTag ("swim")) {
			bPoolMode = true;
		} else if (astransition.IsUserName ("locomotionmode") || astransition.IsUserName ("pool_swim_to_walk")) {
			bPoolMode = false;
		}
        // all un-animated states are set to zero to go back to idle now
        if (asnext.IsTag("idleexpressions_nonreentrant") || asnextnext.IsTag("idleexpressions_nonreentrant") || atransitionnext.IsUserName("idleexpression") || atransitionnext.IsUserName("fromidleexpression")) {
            animator.SetInteger("idleexpressions", 0);
        } else if (asnext.IsTag("checkappearance_nonreentrant") || asnextnext.IsTag("checkappearance_nonreentrant")) {
            animator.SetInteger("checkappearance", 0);
        } else if (asnext.IsTag("twoperson_nonreentrant") || asnext.IsTag("twoperson_sit_nonreentrant")) {
            animator.SetInteger("twoperson", 0);
            animator.SetBool("samegender", false);
		} else if (asnext.IsTag("dance_nonreentrant")) {
			// Dance resets to 99 rather than 0.
			animator.SetInteger("dance", 99);
		} else if (asnext.IsTag("billiards_nonreentrant") || asnext.IsTag("billiardshot")) { // same values for male or female animations 
			string SubstringName = (bIsFemale ? "billiards_female_props" : "billiards_male_props"); // only props have different sets
			string ServiceObjectName = name + "_" + SubstringName; // service value
			// The prop is found by the name "<avatar>_billiards_female_props" or "_male_props"; if
			// it is missing, .transform throws.
			GameObject goBilliardsProp = GameObject.Find(ServiceObjectName); // find this service
			MakeBilliardMove(BilliardMoves.blrd_idle, goBilliardsProp.transform, null, null, 0f, null);  //reset the ball in this case
		} else if (asnext.IsTag("bowling_nonreentrant")) {
			animator.SetInteger("bowling", (int)1);
		} else if (asnext.IsTag("bartender_nonreentrant")) { // we are in  the animation file as far as the synch logic is concerned
			Debug.LogWarning("setting bartender to idle 1 at " + System.DateTime.Now);
			Bartender bartender = GetComponent<Bartender>();
			if (bartender != null) {
				bartender.PerformBartenderAndPropsAnimation(Bartender.Bartending.bar_idle1);
            }
        }
    }

	public void UpdateAllTrackingObjectColliders(bool bTurnOn) {
		// kinematric rigidbody tracking object IK goals with colliders
		if (goLeftKneeIKHandle != null)
			goLeftKneeIKHandle.GetComponent<Collider>().enabled = bTurnOn;
		if (goRightKneeIKHandle != null)
			goRightKneeIKHandle.GetComponent<Collider>().enabled = bTurnOn;
		// Only the left ankle check tests animator, although the ankle and knee handles are all
		// handled the same way.
		if (animator != null && goLeftAnkleIKHandle != null)
			goLeftAnkleIKHandle.GetComponent<Collider>().enabled = bTurnOn;
		if (goRightAnkleIKHandle != null)
			goRightAnkleIKHandle.GetComponent<Collider>().enabled = bTurnOn;
	}
	
	void LateUpdate() {
		if (animator != null) {
			// Head height is measured from the animator root each frame, while x is fixed at 0.2
			// and z at 0.
			vHeadOffset.y = (animator.GetBoneTransform(HumanBodyBones.Head).position - animator.rootPosition).y;
			vHeadOffset.z = 0f;
			vHeadOffset.x = 0.2f; // this was the pivot point of the animation - full body transform data
		}

		ProcessFPSCameraLocationAndRotation();

		if (!bIsStar) {
			// Remote avatars also get their camera pose processed; the star's own camera is
			// handled by the line above.
			ProcessRemoteFPSCameraLocationAndRotation();
		}
	}


	void UpdateAllTrackingObjects() {

		if (FrontShield != null) {
			// Shields sit one multiplier distance out on each of the four sides; with a multiplier
			// of 1 the front shield is 1 unit ahead of the root.
			FrontShield.transform.position = transform.position + (transform.forward * cfAuraHeightMultiplier);
		}
		if (BackShield != null) {
			BackShield.transform.position = transform.position - (transform.forward * cfAuraHeightMultiplier);
		}
		if (LeftShield != null) {
			LeftShield.transform.position = transform.position + (transform.right * cfAuraHeightMultiplier);
		}
		if (RightShield != null) {
			RightShield.transform.position = transform.position - (transform.right * cfAuraHeightMultiplier);
		}
		
		if (goLeftKneeIKHandle != null) {
			goLeftKneeIKHandle.transform.position = leftknee_joint.position;
			goLeftKneeIKHandle.transform.rotation = animator.bodyRotation; // left hip works with the left knee to change direction of the left knee when in 90 degree cross legged position
		}
		if (goRightKneeIKHandle != null) {
			// bodyRotation was misleading and jumped when only seated
			goRightKneeIKHandle.transform.position = rightknee_joint.position;
			// The right knee handle takes the right hand IK rotation because bodyRotation jumped
			// while seated; the left knee still uses bodyRotation.
			goRightKneeIKHandle.transform.rotation = animator.GetIKRotation(AvatarIKGoal.RightHand);
        }

        if (animator != null && goLeftAnkleIKHandle != null) {
            goLeftAnkleIKHandle.transform.position = leftankle_joint.position;
            // With heels on, the ankle handles follow position only and keep their current
            // rotation.
            if (!animator.GetBool("heels")) {
                goLeftAnkleIKHandle.transform.rotation = leftankle_joint.rotation; // left hip works with the left knee to change direction of the left knee when in 90 degree cross legged position            
            }
        }
        if (goRightAnkleIKHandle != null) {
            goRightAnkleIKHandle.transform.position = rightankle_joint.position;
            if (!animator.GetBool("heels")) {
                goRightAnkleIKHandle.transform.rotation = rightankle_joint.rotation; // right hip works with the right knee to change direction of the left knee when in 90 degree cross legged position            
            }
        }
    }

    void UpdateMatchTargets() {
        // Matching runs only while the curve "righthandmatchstart" is positive and a target has
        // been set; a zero vector means no target.
        if (animator.GetFloat("righthandmatchstart") > 0f && vRightHandMatchTarget != Vector3.zero) {
            // set up just once at the start of the rightfmatchstart, but better safe than sorry
            MatchOurTarget(AvatarTarget.RightHand, vRightHandMatchTarget, qRightHandMatchTarget, new MatchTargetWeightMask(Vector3.one, 0f));
        }
    }

    void StepToArrow(System.Object ouData) {
		locomotion.Do(0.6f, 0.0f);
	}

	void OnOffBipedIK(int iEffect) {
	}

	void PhoneIsRinging(string sReturn, string sArgs) {
        if ((sReturn != string.Empty) && (menu != null && menu.trPhoneRinger != null)) {
            menu.HandleRingingPhone();
        }
    }

    public void AnswerThePhone() { // local only - for touch interaction
        // The head effector name must contain '_'; otherwise LastIndexOf returns -1 and Substring
        // throws.
        string strHeadEffectorName = headFollow.headEffector.name.Substring(0, headFollow.headEffector.name.LastIndexOf("_"));
        StartCoroutine (HotelServices.UpdateCharacterPhoneCallStatus(strHeadEffectorName, "pickup", string.Empty));
	}
	
}
