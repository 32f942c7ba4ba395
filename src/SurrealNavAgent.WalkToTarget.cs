/*
 * Drives an avatar's NavMeshAgent and Animator together: WalkToTarget runs forever as a coroutine,
 * taking one NavigationRequest at a time from the NavRequests queue, planning a path, steering and
 * throttling speed each frame through locomotion.Do(speed, angle), then waiting for the animator
 * to settle before calling the request's ArrivalFunc. AdjustAvatarAnglePriorToInteraction is the
 * matching turn-in-place coroutine; it picks a facing from the target's layer or an explicit Euler
 * rotation and then invokes the client callback. Both coroutines share NavRequests,
 * bResetNavigation, bLevelLoading, the agent's updatePosition/updateRotation flags and the
 * animator floats, and any newly queued request makes their loops give up on the current move. The
 * remaining helpers sample random points on a plane's bounds or a mesh's triangles, map interactor
 * layers to animator booleans, and reset camera or locomotion state.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.SceneManagement;
using PhatRobit;
using ExitGames.Client.Photon;
using Leap;

public partial class SurrealNavAgent : MonoBehaviour {

	/// <summary>
	/// Tests only x and z against the renderer's world bounds, inclusive at the edges, so height is
	/// ignored; any exception thrown by the lookups is swallowed and yields false.
	/// </summary>
	public bool IsPointOnPlane(Transform trPlane, Vector3 point)
	{
		bool bReturn = false;
		try
		{
			if (point.x <= trPlane.GetComponent<Renderer>().bounds.max.x)
			{
				if (point.x >= trPlane.GetComponent<Renderer>().bounds.min.x)
				{
					if (point.z <= trPlane.GetComponent<Renderer>().bounds.max.z)
					{
						if (point.z >= trPlane.GetComponent<Renderer>().bounds.min.z)
						{
							bReturn = true;
						}
					}
				}
			}
		}
		catch {}

		return bReturn;
	}

	/// <summary>
	/// Keeps the plane's own y and draws up to five random x/z samples inside the renderer bounds,
	/// stopping at the first one monoLocationManager.SpawnLocationOpen accepts; if all five are
	/// rejected, the fifth sample is returned anyway.
	/// </summary>
	public Vector3 GetRandomPointOnPlane(Transform trPlane)
	{
		Vector3 randomPoint = trPlane.transform.position;

		int i = 0;
		while (i++ < 5)
		{
			randomPoint.x = UnityEngine.Random.Range(trPlane.GetComponent<Renderer>().bounds.min.x, trPlane.GetComponent<Renderer>().bounds.max.x);
			randomPoint.z = UnityEngine.Random.Range(trPlane.GetComponent<Renderer>().bounds.min.z, trPlane.GetComponent<Renderer>().bounds.max.z);

			if (monoLocationManager.SpawnLocationOpen(randomPoint))
			{
				break;
			}
		}

		return randomPoint;
	}

	/// <summary>
	/// Fills a RaycastHit by hand rather than by casting, so only barycentricCoordinate, point and
	/// normal are set.
	/// </summary>
	public RaycastHit GetRandomPointOnMesh(Transform trObject, Mesh mesh)
	{
		RaycastHit randomHit = new RaycastHit();
		
		// Choose a random triangle from the mesh
		int randomTriangleIndex = UnityEngine.Random.Range(0, mesh.triangles.Length / 3) * 3;
		
		// Get random position of triangle
		Vector3 randomBarycentricCoords = new Vector3(UnityEngine.Random.Range(0f, 1f), 0, 0);
		// Drawing y from [0, 1 - x] keeps x + y at most 1, and z takes the remainder so the three
		// weights sum to 1 and the point stays inside the triangle; for example x = 0.6, y = 0.3
		// gives z = 0.1.
		randomBarycentricCoords.y = UnityEngine.Random.Range(0f, 1f - randomBarycentricCoords.x);
		randomBarycentricCoords.z = 1f - randomBarycentricCoords.x - randomBarycentricCoords.y;
		randomHit.barycentricCoordinate = randomBarycentricCoords;
		
		// Get corresponding triangle vertices from mesh
		Vector3 A = mesh.vertices[mesh.triangles[randomTriangleIndex]];
		Vector3 B = mesh.vertices[mesh.triangles[randomTriangleIndex + 1]];
		Vector3 C = mesh.vertices[mesh.triangles[randomTriangleIndex + 2]];
		
		// Select random point on the triangle
		randomHit.point = trObject.TransformPoint((A * randomBarycentricCoords.x) + (B * randomBarycentricCoords.y) + (C * randomBarycentricCoords.z));
		
		// Get corresponding normals from mesh
		Vector3 A_N = mesh.normals[mesh.triangles[randomTriangleIndex]];
		Vector3 B_N = mesh.normals[mesh.triangles[randomTriangleIndex + 1]];
		Vector3 C_N = mesh.normals[mesh.triangles[randomTriangleIndex + 2]];
		
		// Select normal corresponding to random point
		randomHit.normal = A_N * randomBarycentricCoords.x + B_N * randomBarycentricCoords.y + C_N * randomBarycentricCoords.z;
		
		// The point is moved into world space by TransformPoint, while the interpolated normal is
		// left in the mesh's local space and is not renormalised.
		return randomHit;
	}

	/// <summary>
	/// Casts from the main camera through the mouse position; on a hit it destroys any existing
	/// particleClone and sends the agent straight to the hit point, bypassing the NavRequests
	/// queue.
	/// </summary>
	private void OldSetDestination()
	{
		Ray ray = Camera.main.ScreenPointToRay(Input.mousePosition);

		RaycastHit hit = new RaycastHit();

		if (Physics.Raycast(ray, out hit))
		{
			if (particleClone != null)
			{
				Destroy(particleClone);
				particleClone = null;
			}
			
			Quaternion rot = new Quaternion();
			rot.SetLookRotation(hit.normal, Vector3.forward);
			
			agent.destination = hit.point;
		}
	}

	/// <summary>
	/// Builds the comma-separated animator boolean list later handed to ExecuteStepAfterStep.
	/// Seat-like layers give "sit", or "sit_car" when the object's name contains "car" in any case;
	/// an avatar of the same bIsFemale gives "samegender"; chaise lounges and bar stools add a
	/// suffix, so a chaise named "CarLounger" yields "sit_car,lounge". A null target or any other
	/// layer yields an empty string.
	/// </summary>
	private string AnimBooleansBasedOnInteractor(Transform futureInteractor)
	{
		string sAnimBooleans = string.Empty;

		if (futureInteractor != null)
		{
			switch (futureInteractor.gameObject.layer)
			{
			case ciLayerChaiseLounge:
			case ciLayerPoolSidewalls:
			case ciLayerBarStool:
			case ciLayerSeat:
				if (futureInteractor.name.ToLower().Contains("car") )
				{
					sAnimBooleans = "sit_car";
				}
				else
				{
					sAnimBooleans = "sit";
				}
				break;
				
			case ciLayerAvatar:
				SurrealNavAgent agentNav = futureInteractor.gameObject.GetComponent<SurrealNavAgent>();
				if (bIsFemale == agentNav.bIsFemale)
				{
					sAnimBooleans = "samegender";
				}
				break;
				
			default:
				break;
			}

			if (futureInteractor.gameObject.layer == ciLayerChaiseLounge)
			{
				sAnimBooleans += ",lounge";
			}
			else if (futureInteractor.gameObject.layer == ciLayerBarStool)
			{
				sAnimBooleans += ",stool";
			}

		} // not null

		return sAnimBooleans;
	}

	/// <summary>
	/// Layers for which the avatar ends up facing away from the target's own rotation (see
	/// GetDesiredAngle and AdjustAvatarAnglePriorToInteraction).
	/// </summary>
	private bool IsStayFacingLayer(int iTargetColliderLayer)
	{
		return (iTargetColliderLayer == ciLayerPoolSidewalls || iTargetColliderLayer == ciLayerAvatar || iTargetColliderLayer == ciLayerInteractor || iTargetColliderLayer == ciLayerDoor);
	}

	private bool IsReverseApproachLayer(int iTargetColliderLayer)
	{
		return (iTargetColliderLayer == ciLayerBarStool || iTargetColliderLayer == ciLayerInteractor);
	}

	/// <summary>
	/// Layers whose approach gets a faux target computed in AdjustAvatarAnglePriorToInteraction.
	/// </summary>
	private bool IsLayerForAdjustment(int iTargetColliderLayer)
	{
		return (iTargetColliderLayer == ciLayerInteractor || iTargetColliderLayer == ciLayerSeat || iTargetColliderLayer == ciLayerChaiseLounge || iTargetColliderLayer ==  ciLayerPoolSidewalls || iTargetColliderLayer == ciLayerAvatar || iTargetColliderLayer == ciLayerBarStool);
	}
	
	/// <summary>
	/// For stay-facing layers it returns the opposite heading, wrapped into [0, 360): 30 becomes
	/// 210 and 270 becomes 90. When the target is an avatar whose strRole is "Bartender" and that
	/// has a Bartender component with a bar, the result is instead the yaw of the direction from
	/// animator.bodyPosition to the bar. Every other layer gets targetangle back unchanged.
	/// </summary>
	private float GetDesiredAngle(float targetangle, Transform interactingColliderTransform, int iTargetColliderLayer)
	{
		float fDesiredAngle = targetangle;
		
		if (IsStayFacingLayer(iTargetColliderLayer))
		{
			fDesiredAngle = (targetangle + 180) % 360;
			if (iTargetColliderLayer == ciLayerAvatar && interactingColliderTransform != null)
			{
				SurrealNavAgent objNextTo = interactingColliderTransform.GetComponent<SurrealNavAgent>();
				if (objNextTo != null)
				{
					if (objNextTo.strRole != "Bartender")
					{
						fDesiredAngle = (targetangle + 180) % 360;
					}
					else
					{
						Bartender bartender = interactingColliderTransform.GetComponent<Bartender>();
						if (bartender != null && bartender.bar != null)
						{
							Vector3 v3LookDir = (bartender.bar.position - animator.bodyPosition).normalized;
							Quaternion qTargetRotation = Quaternion.LookRotation(v3LookDir);
							fDesiredAngle = qTargetRotation.eulerAngles.y;
						}
					}
				}
			}
		}
		
		return fDesiredAngle;
	}

	/// <summary>
	/// Turns the avatar to its final facing before an interaction. When the interactor is null and
	/// the rotation is zero, it does nothing and leaves bTurningToTarget false.
	/// </summary>
	public IEnumerator AdjustAvatarAnglePriorToInteraction(bool bUseLocomotion, Transform interactingColliderTransform, Vector3 vDestinationRotation, ClientArrivalNotification clientArrivalFunc, object oUserData)
	{
		// Mirrors the condition tested next, so the flag is raised only when a turn will actually
		// run; it is cleared again once the turn ends.
		bTurningToTarget = (interactingColliderTransform != null || vDestinationRotation != Vector3.zero);

		if (interactingColliderTransform != null || vDestinationRotation != Vector3.zero)
		{
			animator.SetBool("adjusting_angle", true);
			
			bool bEnoughTurning = false;
			float fTimeStartedTurning = Time.time;
			Quaternion qRot = new Quaternion(0f, 0f, 0f, 0f);
			
			int iTargetColliderLayer = 10;
			string AwaitState = "Locomotion.Idle";
			
			string sAnimBooleans = string.Empty;
			bool bSettingRotationByAgent = true;
			
			// An explicit non-zero vDestinationRotation takes precedence; the interactor's layer
			// and rotation are used only when no rotation was supplied.
			if (interactingColliderTransform != null && vDestinationRotation == Vector3.zero)
			{
				iTargetColliderLayer = interactingColliderTransform.gameObject.layer; 
				
				sAnimBooleans = AnimBooleansBasedOnInteractor(interactingColliderTransform);
				
				// Need to determine what to do based on where we are headed
				
				if (iTargetColliderLayer == ciLayerPoolSidewalls)
				{
					AwaitState = "pool.pool_idle";
				}
				
				Vector3 vFauxTarget = Vector3.zero;
				
				if (IsLayerForAdjustment(iTargetColliderLayer))
				{
					if (!IsStayFacingLayer(iTargetColliderLayer))
					{
						float fRadius = (agent == null) ? .16f : agent.radius;
						if (interactingColliderTransform.GetComponent<Collider>() != null)
						{
							vFauxTarget = interactingColliderTransform.position + (interactingColliderTransform.forward * (interactingColliderTransform.GetComponent<Collider>().bounds.extents.z + (fRadius * 6f)));
						}
						else
						{
							vFauxTarget = interactingColliderTransform.position + (interactingColliderTransform.forward * fRadius * 6f);
						}	
					}
					else
					{
						float fRadius = (agent == null) ? .16f : agent.radius;
						if (interactingColliderTransform.GetComponent<Collider>() != null)
						{
							vFauxTarget = interactingColliderTransform.position - (interactingColliderTransform.forward * (interactingColliderTransform.GetComponent<Collider>().bounds.extents.z + (fRadius * 6f)));
						}
						else
						{
							vFauxTarget = interactingColliderTransform.position - (interactingColliderTransform.forward * fRadius * 6f);
						}
					}
				}
				
				// For pool sidewalls, interactors and doors the yaw from
				// TransformAdjustedDestinationRotation is flipped by 180 degrees, e.g. 90 becomes
				// 270; avatars keep the unflipped rotation.
				qRot = TransformAdjustedDestinationRotation(interactingColliderTransform);

				float fOppositeAngle = (qRot.eulerAngles.y + 180) % 360;
				
				if (IsStayFacingLayer(iTargetColliderLayer) && iTargetColliderLayer != ciLayerAvatar)
				{
					qRot = Quaternion.Euler(transform.rotation.x, fOppositeAngle, transform.rotation.z);
				}
			}
			else
			{
				// we already have a vector rotation that we're going to rotate to.,.
				// because we're standing next to something we need to face
				qRot = Quaternion.Euler(vDestinationRotation);
			}

			// The agent stops driving position and rotation so that the rotation written below is
			// not overwritten; both flags are restored after the turn according to
			// IsOculusPresentForCamPurposes.
			bHaveDestination = false;
			bSettingRotationByAgent = false;
			
			if (agent != null)
			{
				agent.updatePosition = false;
				agent.updateRotation = false;
			}
			
			bool bStateChangesInitiated = false;
			// The signed yaw difference comes from Atan2 of both forward vectors and DeltaAngle,
			// so facing 350 with a target of 10 gives +20 rather than -340; it is fed to
			// locomotion.Do as a turn in place with zero speed.
			if (bUseLocomotion)
			{
				Vector3 ForwardA = transform.forward;
				Vector3 ForwardB = qRot * Vector3.forward;
				
				float AngleA = Mathf.Atan2(ForwardA.x, ForwardA.z) * Mathf.Rad2Deg;
				float AngleB = Mathf.Atan2(ForwardB.x, ForwardB.z) * Mathf.Rad2Deg;
				
				float fAngle = Mathf.DeltaAngle(AngleA, AngleB);
				
				locomotion.Do(0f, fAngle);
				
				// Each frame, after the first yield, ExecuteStepAfterStep is started once, and
				// MatchTarget pulls the body's rotation toward qRot by normalized time 0.9. The
				// loop ends within 15 degrees, when the yaws differ by under 1 degree, when a new
				// request arrives or when a level loads.
				while (NavRequests.Count == 0 && !bLevelLoading)
				{
					yield return 0;

					if (!bStateChangesInitiated)
					{
						bStateChangesInitiated = true;
						StartCoroutine(ExecuteStepAfterStep(string.Empty, sAnimBooleans));
					}

					float fRemnantAngle = Quaternion.Angle(transform.rotation, qRot);
					
					if (Quaternion.Angle(transform.rotation, qRot) < 15f)
					{
						animator.SetFloat("Direction", 0f);
						break;
					}
					
					if (Mathf.Abs( (transform.rotation.eulerAngles.y % 360f) - (qRot.eulerAngles.y % 360f) ) < 1f)
					{
						animator.SetFloat("Direction", 0f);
						break;
					}
					
					MatchTargetWeightMask mMask = new MatchTargetWeightMask(new Vector3(1.0f,1.0f,1.0f), 1f);
					
					animator.MatchTarget(animator.rootPosition, qRot, AvatarTarget.Body, mMask, .9f);
					
					AnimatorStateInfo astate = animator.GetCurrentAnimatorStateInfo(0);
				}
			}

			// Finishes the turn by lerping at 2 * deltaTime per frame until within 1 degree. This
			// loop is skipped entirely when the callback is this agent's own StepToArrow, since
			// delegate equality compares target and method; in that case, without locomotion,
			// ExecuteStepAfterStep is never started.
			while (NavRequests.Count == 0 && !bLevelLoading && clientArrivalFunc != new ClientArrivalNotification(StepToArrow))
			{
				transform.rotation = Quaternion.Lerp(transform.rotation, qRot, Time.deltaTime * 2f);

				if (!bUseLocomotion && !bStateChangesInitiated)
				{
					bStateChangesInitiated = true;
					StartCoroutine(ExecuteStepAfterStep(string.Empty, sAnimBooleans));
				}

				yield return 0;
				
				if (Quaternion.Angle(transform.rotation, qRot) < 1f) { break; }
				if (Mathf.Abs( (transform.rotation.eulerAngles.y % 360f) - (qRot.eulerAngles.y % 360f) ) < 1f) { break; }
			}
			
			// Zeroes the turning inputs so the animator does not keep rotating after the coroutine
			// ends.
			locomotion.Do(0f, 0f);
			animator.SetFloat("Direction", 0f);
			animator.SetFloat("AngularSpeed", 0f);
			
			if (agent != null)
			{
				agent.updatePosition = !SurrealLocationManager.IsOculusPresentForCamPurposes();
				agent.updateRotation = !SurrealLocationManager.IsOculusPresentForCamPurposes();
			}

			animator.SetBool("adjusting_angle", false);

			// The callback runs even if the loops ended because of a new request or a level load.
			if (clientArrivalFunc != null)
			{
				clientArrivalFunc.Invoke(oUserData);
			}

			bTurningToTarget = false;
			// Only an avatar interactor is cleared here; other interactors stay set for whatever
			// the callback starts.
			if (FutureInteractor != null && FutureInteractor.gameObject.layer == SurrealNavAgent.ciLayerAvatar)
			{
				FutureInteractor = null;
			}
		} // we have interactingColliderTransform
	}

	/// <summary>
	/// In the editor, draws a red line from the agent's next position to the end of its path while
	/// bIsNavigatingMode is on.
	/// </summary>
	void OnDrawGizmos()
	{
		Gizmos.color = Color.red;
		if (agent != null && agent.enabled && bIsNavigatingMode)
		{
			Gizmos.DrawLine(agent.nextPosition, agent.pathEndPosition);
		}
	}

	/// <summary>
	/// Clears the agent's path and zeroes every animator float that drives locomotion, optionally
	/// wrapping this in Stop/Resume. Clearing bResetNavigation at the end acknowledges a pending
	/// reset request so WalkToTarget does not act on it again.
	/// </summary>
	private void ResetNavAgentAndLocoParams(bool bStopAndResume)
	{
		agent.ResetPath();
		if (bStopAndResume) { agent.Stop(); }
		animator.SetFloat("distance", 0f);
		animator.SetFloat("Speed", 0f);
		animator.SetFloat("Direction", 0f);
		animator.SetFloat("AngularSpeed", 0f);
		animator.SetFloat("WASDX", 0f);
		animator.SetFloat("WASDY", 0f);
		if (bStopAndResume) { agent.Resume(); }

		// For the star, releasing joystick button 4 in this frame also forces the Idle state.
		if (Input.GetKeyUp(KeyCode.JoystickButton4) && bIsStar)
		{
			animator.Play("Idle");
		}

		bResetNavigation = false;
	}
	
	/// <summary>
	/// Only when a stalking camera exists and is not joystick-driven: restores its default values
	/// and restarts the WASD return coroutine.
	/// </summary>
	public void FullReturnCameraToBackWASD()
	{
		if (ourStalkingCam != null && !ourStalkingCam.useJoystick)
		{
			StopCoroutine("ReturnCameraToBackWASD");
			DefaultStalkingCamValues(ourStalkingCam);
			StartCoroutine(ReturnCameraToBackWASD(ourStalkingCam));
		}
	}
	
	public void FullReturnCameraToBack()
	{
		if (ourStalkingCam != null && !ourStalkingCam.useJoystick)
		{
			// Each call takes a fresh number from iStalkingAdjustmentRequest and hands it to
			// ReturnCameraToBack along with the camera.
			int iLocalRequest = ++iStalkingAdjustmentRequest;
			
			StopCoroutine("ReturnCameraToBack");
			DefaultStalkingCamValues(ourStalkingCam);
			StartCoroutine(ReturnCameraToBack(ourStalkingCam, iLocalRequest));
		}
		
		return;
	}
	
	/// <summary>
	/// Endless navigation coroutine; every path that restarts the loop passes through the yield at
	/// its top, so each iteration spans at least one frame.
	/// </summary>
	IEnumerator WalkToTarget()
	{
		// Survives across iterations: set when a walk is interrupted by a newer request, so the
		// next walk starts at half MAX_WALK_SPEED and keeps fPreviousRemainingDistance.
		bool bReTargeted = false;

		while (true)
		{
			bool bCircular = false;

			yield return 0;

			if (!bInitialized)
			{
				yield return 0;
				continue;
			}

			if (!bIsNavigatable)
			{
				yield return 0;
				continue;
			}

			// A reset flushes the whole queue before any request is looked at.
			if (bResetNavigation)
			{
				NavRequests.Clear();
				locomotion.Do(0f, 0f);
				ResetNavAgentAndLocoParams(false);
			}

			if (NavRequests.Count == 0)
			{
				// While idle, the hotspot's own agent hides the destination marker once its path
				// is complete.
				if (this == Hotspot.hotSunavi && agent != null && agent.pathStatus == NavMeshPathStatus.PathComplete && destTarget != null)
				{
					destTarget.ShowTarget(Vector3.zero, false);
				}
				
				yield return 0;
				continue;
			}

			// Requests are served in FIFO order, one per iteration; a null request, or any request
			// taken while a level is loading, is dropped.
			NavigationRequest navRequest = NavRequests.Dequeue();

			if (navRequest == null)
			{
				yield return 0;
				continue;
			}

			if (bLevelLoading)
			{
				yield return 0;
				continue;
			}

			agent.speed = MAX_WALK_SPEED;

			Vector3 vDest = navRequest.vDestination;
			Vector3 vStartEndingPosition = animator.rootPosition;
			Transform interactingColliderTransform = navRequest.interactingColliderTransform;
			Vector3 vDestinationRotation = navRequest.vDestinationRotation;
			Collider interactingCollider = null;
			if (interactingColliderTransform != null && interactingColliderTransform.gameObject != null)
			{
				interactingCollider = interactingColliderTransform.gameObject.GetComponent<Collider>();
			}

			ArrivalNotification ArrivalFunc = navRequest.ArrivalFunc;

			// A retargeted walk starts at half speed; with MAX_WALK_SPEED at 4 it would begin at 2
			// and accelerate back up in the steering loop.
			if (bReTargeted)
			{
				agent.speed = MAX_WALK_SPEED / 2f;
			}

			// MaxAgentWalkSpeed is the ceiling for acceleration and the divisor for the slow-down
			// ratio below.
			if (navRequest.bRun)
			{
				MaxAgentWalkSpeed = MAX_RUN_SPEED;
			}
			else
			{
				MaxAgentWalkSpeed = MAX_WALK_SPEED;
			}

			bWalkingToTarget = true;
			bool bArrivedWithRemainingDistance = false;

			if (!bReTargeted)
			{
				fPreviousRemainingDistance = Mathf.Infinity;
			}

			if (agent == null)
			{
				agent = GetComponent<NavMeshAgent>();
			}

			// A request that arrives while the agent is disabled is discarded, not re-queued.
			if (!agent.enabled)
			{
				yield return 0;
				continue;
			}

			if (agent != null && animator != null)
			{
				agent.updateRotation = !SurrealLocationManager.IsOculusPresentForCamPurposes();

				// Planar distance only. Within cfAuraHeightMultiplier times the stopping distance,
				// the whole walk is skipped and ArrivalFunc is called with a moved distance of
				// about zero, because vStartEndingPosition was read in this same frame.
				float v2fDistanceFromRootToDest = Vector2.Distance(new Vector2(vDest.x, vDest.z), new Vector2(animator.rootPosition.x, animator.rootPosition.z));
				
				if (v2fDistanceFromRootToDest <= cfAuraHeightMultiplier * agent.stoppingDistance)
				{
				}
				else
				{
					NavMeshPath navpath = new NavMeshPath();
					
					// When no path is found, targetless requests and NPCs retry toward the nearest
					// navmesh edge (or, if FindClosestEdge returns an infinite position, the
					// original point at the root's height). The star with an interactor disables
					// the NavMeshObstacle on the interactor's parent, waits one frame and retries.
					// Failing the retry in either case abandons the request.
					if (!agent.CalculatePath(vDest, navpath))
					{
						if (navRequest.interactingColliderTransform == null || bIsAnNPC)
						{					
							NavMeshHit nmh;
							NavMesh.FindClosestEdge(vDest, out nmh, NavMesh.AllAreas);
							
							if (nmh.position.x != Mathf.Infinity) 
							{
								vDest = nmh.position;
							}
							else
							{
								vDest.y = animator.rootPosition.y;
							}
							
							if (!agent.CalculatePath(vDest, navpath))
							{
								ResetNavAgentAndLocoParams(true);
								continue;
							}
						}
						else if (bIsStar)
						{
							bool bCouldntGoAfterAll = true;

							if (navRequest.interactingColliderTransform.parent != null)
							{
								NavMeshObstacle naviObstacle = navRequest.interactingColliderTransform.parent.gameObject.GetComponent<NavMeshObstacle>();
								if (naviObstacle != null)
								{
									naviObstacle.enabled = false;

									yield return 0;

									if (agent.CalculatePath(vDest, navpath))
									{
										bCouldntGoAfterAll = false;
									}
								}
							}

							// WE CAN't REACH THE TARGET, ABANDON THIS ACTIVITY
							if (bCouldntGoAfterAll)
							{
								ResetNavAgentAndLocoParams(true);
								continue;
							}
						}
					}

					// The star refuses partial paths when heading to an interactor.
					if (bIsStar && navpath.status == NavMeshPathStatus.PathPartial && interactingColliderTransform != null)
					{
						ResetNavAgentAndLocoParams(true);
						continue;
					}

					// The hotspot's agent shows the destination marker; the star also swings its
					// camera back behind it.
					if (this == Hotspot.hotSunavi)
					{
						if (bIsStar)
						{
							FullReturnCameraToBack();
						}
						
						destTarget.ShowTarget(vDest, true);
					}
					
					float fTimeStartingToGo = Time.time;
					AnimatorStateInfo astate = animator.GetCurrentAnimatorStateInfo(0);

					// Waits until the agent reports a destination or a complete path. An invalid
					// path is reset, and a reset request abandons the walk with bCircular set so
					// that ArrivalFunc is skipped.
					agent.SetPath(navpath);

					while (!AgentHasDestination(0f) && NavRequests.Count == 0)
					{
						yield return 0;

						if (agent.pathStatus == NavMeshPathStatus.PathInvalid)
						{
							agent.ResetPath();
						}
						else if (bLevelLoading)
						{
							continue;
						}
						else if (agent.pathStatus == NavMeshPathStatus.PathComplete)
						{
							break;
						}
						else if (bResetNavigation)
						{
							bCircular = true;
							NavRequests.Clear();
							locomotion.Do(0f, 0f);
							ResetNavAgentAndLocoParams(false);
							break;
						}
					}

					if (NavRequests.Count > 0)
					{
						continue;
					}

					// Positive WASD input means manual control has taken over, so the walk is
					// abandoned.
					if (animator.GetFloat("WASDX") > 0f || animator.GetFloat("WASDY") > 0f)
					{
						continue;
					}

					int iCirclingBehaviorCount = 0;
					float fTimeStarted = Time.time;
					float fRemainingDistance = Vector3.Distance(agent.destination, new Vector3(animator.rootPosition.x, 0f, animator.rootPosition.z));

					if (fRemainingDistance > 0f)
					{
						// Seeds the animator's distance and then waits for it to read back
						// non-zero before steering starts.
						animator.SetFloat("distance", fRemainingDistance);

						// waiting for remaining distance to get set
						while (animator.GetFloat("distance") == 0f && NavRequests.Count == 0)
						{
							yield return 0;
						}

						if (NavRequests.Count > 0)
						{
							continue;
						}

						if (animator.GetFloat("WASDX") > 0f || animator.GetFloat("WASDY") > 0f)
						{
							continue;
						}
					}

					float fStoppingDistance = locomotion.stoppingdistance(agent);
					// bStartedWalking is true only when the agent's speed was zero at this point.
					bool bStartedWalking = (agent.speed == 0f);
					TurnOffLocomotionImpeders();

					// For an interactor, the final facing used to steer the last part of the
					// approach; identity otherwise.
					Quaternion qTest = (interactingColliderTransform == null) ? Quaternion.identity : TransformAdjustedDestinationRotation(interactingColliderTransform);

					float SpeedingUpStartTime = Time.time;
					float SlowingDowntime = -1f;
					float WalkingStartTime = -1f;

					while (NavRequests.Count == 0)
					{
						if (bResetNavigation)
						{
							bCircular = true;
							NavRequests.Clear();
							locomotion.Do(0f, 0f);
							ResetNavAgentAndLocoParams(false);
							break;
						}

						// agent.remainingDistance is copied only when finite, so the last known
						// value is kept while the agent reports Infinity.
						float speed = agent.desiredVelocity.magnitude;
						if (agent.remainingDistance != Mathf.Infinity)
						{
							fRemainingDistance = agent.remainingDistance;
						}

						bool bDoubleCheckRemainingDistance = Mathf.Abs(vDest.y - animator.rootPosition.y) > 2f;

						fStoppingDistance = locomotion.stoppingdistance(agent);

						animator.SetFloat("distance", fRemainingDistance);
						// The desired velocity is brought into local space, so Atan2 gives a
						// signed heading in degrees with 0 straight ahead: local (1, 0, 1) gives
						// 45.
						Vector3 velocity = Quaternion.Inverse(transform.rotation) * agent.desiredVelocity;

						float angle = 0f;

						// Near the end, slow and inside the stopping distance, with an interactor,
						// the heading instead turns toward qTest so the avatar arrives already
						// facing its final direction.
						if (qTest == Quaternion.identity || speed > .2f || fRemainingDistance >= agent.stoppingDistance)
						{
							angle = Mathf.Atan2(velocity.x, velocity.z) * 180.0f / 3.14159f;
						}
						else
						{
							Vector3 ForwardA = transform.forward;
							Vector3 ForwardB = qTest * Vector3.forward;
							float AngleA = Mathf.Atan2(ForwardA.x, ForwardA.z) * Mathf.Rad2Deg;
							float AngleB = Mathf.Atan2(ForwardB.x, ForwardB.z) * Mathf.Rad2Deg;
							angle = Mathf.DeltaAngle(AngleA, AngleB);
						}

						// Below 1 the remaining distance is less than one second of travel at the
						// maximum speed, e.g. 1.5 m at 3 m/s gives 0.5.
						float fDistanceRatio = fRemainingDistance / MaxAgentWalkSpeed;
						float fOriginalDistanceRatio = fRemainingDistance / v2fDistanceFromRootToDest;

						// The slow-down factor ramps from 0 to 1/30 over three seconds, so each
						// frame moves speed at most a thirtieth of the way toward 3.3: from 5
						// after 1.5 s, t is about 0.0167 and speed becomes about 4.97. Otherwise,
						// with the heading within 15 degrees, speed lerps toward the maximum by
						// elapsed time / 30, which Lerp clamps at 1 after 30 s.
						if (fDistanceRatio < 1f)
						{
							if (SlowingDowntime == -1f)
							{
								SlowingDowntime = Time.time;
							}

							// only need to generate a force based on the distance slower.,.
							// and we should only be able to slow down to 3.3m/s before we start turning around
							// and changing directions, and once we get to this point, we double the rate of slowdown OR start speeding back up.,.

							float fSlowingDownRatio = Mathf.Min(1f, (Time.time - SlowingDowntime) / 3f) / 30f;
							float fStartingSpeed = agent.speed;
							float fNewSpeed = Mathf.Lerp(fStartingSpeed, 3.3f, fSlowingDownRatio);
							agent.speed = fNewSpeed;
						}
						else if (Mathf.Abs(angle) < 15f)
						{
							agent.speed = Mathf.Lerp(agent.speed, MaxAgentWalkSpeed, (Time.time - SpeedingUpStartTime) / 30f);
						}

						// Counts as arrival when nearly stopped within 0.2 of the destination.
						if (speed < 0.5f && fRemainingDistance < .2f)
						{
							locomotion.Do(0f, 0f);
							vStartEndingPosition = animator.rootPosition;
							bStartedWalking = false;
							ResetNavAgentAndLocoParams(false);
							break;
						}
						else
						{
							locomotion.Do(speed, angle);

							// Once the animator reports locomotion complete or a level is loading,
							// the loop ends if walking had begun, if remaining and stopping
							// distance match, or if the avatar is still and within 0.2 of the
							// stopping distance; otherwise it keeps steering.
							if (IsAnimatorLocomotionComplete() || bLevelLoading)
							{
								if (bStartedWalking)
								{
									bStartedWalking = false;
									break;
								}

								float fActualDistanceFromTarget = Mathf.Abs(agent.remainingDistance - agent.stoppingDistance);

								if (Mathf.Approximately(agent.remainingDistance, agent.stoppingDistance))
								{
									break;
								}

								if (Mathf.Approximately(speed, 0f) && Mathf.Approximately(angle, 0f) && fActualDistanceFromTarget <= .2f)
								{
									break;
								}

							}
							else
							{
								if (animator.GetCurrentAnimatorStateInfo(0).IsName("Locomotion.WalkRun"))
								{
									bStartedWalking = true;
								}
							}

							// A complete path with an infinite remaining distance resets the agent
							// and animator, but the loop still continues.
							if (agent.pathStatus == NavMeshPathStatus.PathComplete && fRemainingDistance == Mathf.Infinity)
							{
								locomotion.Do(0f, 0f);
								vStartEndingPosition = animator.rootPosition;
								bStartedWalking = false;
								ResetNavAgentAndLocoParams(false);
							}

							yield return 0;
						}
					}

					// An interruption by a newer request marks the next walk as retargeted.
					if (NavRequests.Count > 0)
					{
						bReTargeted = true;
						continue;
					}

					if (animator.GetFloat("WASDX") > 0f || animator.GetFloat("WASDY") > 0f)
					{
						continue;
					}

					if (bLevelLoading)
					{
						yield return 0;
						continue;
					}

					// Stops the path, then keeps calling Do(0, 0) until Speed, AngularSpeed and
					// Direction have decayed to zero, so arrival is reported only once the avatar
					// has settled.
					bReTargeted = false;

					locomotion.Do(0f, 0f);
					agent.ResetPath();
					vStartEndingPosition = animator.rootPosition;

					while((animator.GetFloat("Speed") > 0f || animator.GetFloat("AngularSpeed") != 0f || animator.GetFloat("Direction") !=0f) && NavRequests.Count == 0)
					{
						locomotion.Do(0f, 0f);
						fPreviousRemainingDistance = agent.remainingDistance;
						yield return 0;

						if (bResetNavigation)
						{
							NavRequests.Clear();
							locomotion.Do(0f, 0f);
							ResetNavAgentAndLocoParams(false);
							break;
						}
					}

					if (NavRequests.Count > 0)
					{
						continue;
					}

					if (animator.GetFloat("WASDX") > 0f || animator.GetFloat("WASDY") > 0f)
					{
						continue;
					}

					if (bLevelLoading)
					{
						yield return 0;
						continue;
					}
				}

				// Skipped after a reset. For the star on a partial path, seats, bar stools and
				// chaise lounges get no callback. The distance passed is how far the root moved
				// during the settle phase, measured from vStartEndingPosition.
				if (ArrivalFunc != null && !bCircular)
				{
					bool bCallArrivalFunc = true;

					if (bIsStar && interactingColliderTransform != null && agent.pathStatus == NavMeshPathStatus.PathPartial)
					{
						bCallArrivalFunc = !(interactingColliderTransform.gameObject.layer == ciLayerSeat || interactingColliderTransform.gameObject.layer == ciLayerBarStool || interactingColliderTransform.gameObject.layer == ciLayerChaiseLounge);
					}
					
					if (bCallArrivalFunc)
					{
						ArrivalFunc(agent, Vector3.Distance(vStartEndingPosition, animator.rootPosition), interactingColliderTransform, vDestinationRotation, navRequest.ClientArrivalFunc, navRequest.oUserData);
					}
				}

				// Reached only when the iteration runs to the end; iterations that restart earlier
				// leave the flag set.
				bWalkingToTarget = false;
			}
		}
	}
	
	// patterned off Mecanim tutorial by Unity
	// http://docs.unity3d.com/Manual/nav-CouplingAnimationAndNavigation.html
	
	private void SetupAgentLocomotion()
	{

		// Per-frame coupling of agent and animator. Once AgentDoneAndReady is true and no
		// interactor is pending, it clears the path and idles; when Speed and AngularSpeed fall
		// below 0.1, the star broadcasts its status over Photon and bHaveDestination is cleared.
		// Otherwise, unless IsGetUpIK holds, desired velocity becomes speed and heading exactly as
		// in WalkToTarget.
		float angle = 0f;

		AnimatorStateInfo astate = animator.GetCurrentAnimatorStateInfo(0);

		if (AgentDoneAndReady())
		{
			if (FutureInteractor != null)
			{
			}
			else
			{
				agent.ResetPath();
				locomotion.Do(0f, 0f);
				
				if (animator.GetFloat("Speed") < 0.1f && animator.GetFloat("AngularSpeed") < 0.1f)
				{
					if (bIsStar && AgentHasDestination(0f))
					{
						UpdateNetworkedStatus(true, true, new ExitGames.Client.Photon.Hashtable(), null);
					}
					
					if (animator.name.ToLower().StartsWith("barry1"))
					{
						Debug.LogWarning ("here with barry");
					}

					bHaveDestination = false;
				}
			}
		}
		else if (!IsGetUpIK())
		{
			float speed = agent.desiredVelocity.magnitude;
			Vector3 velocity = Quaternion.Inverse(transform.rotation) * agent.desiredVelocity;
			angle = Mathf.Atan2(velocity.x, velocity.z) * 180.0f / 3.14159f;
			
			locomotion.Do(speed, angle);
		}
	}

	/// <summary>
	/// Clears the field and the animator's CurrentInteractor integer together, so the two stay in
	/// step.
	/// </summary>
	private void ResetCurrentInteractor()
	{
		CurrentInteractor = null;
		animator.SetInteger("CurrentInteractor", 0);
	}
}
