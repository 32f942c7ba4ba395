/*
 * Makes a small creature follow the player's avatar, or a given target when PetFeatureOn is set,
 * by driving a NavMeshAgent through Locomotion and root motion. Each Update acquires the target
 * and plays a random idle action at most every 5 seconds. After the followed avatar finishes a
 * move, it sets Follow and gives the agent a destination 1 to 5 seconds later. Tracking then feeds
 * the agent's desired speed and heading to Locomotion until close or timed out, followed by an
 * arrival phase and rest. OnAnimatorMove hands the animation's motion back to the agent.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;

public class FollowHumanForSmallDinos : MonoBehaviour {
	public Transform TargetObj;
	
	public Animator avatar;

	public bool PetFeatureOn = false;


	private SurrealNavAgent[] sunavis;
	private SurrealNavAgent mySunavi;
	private Animator mySunaviAnimator;
	
	protected NavMeshAgent agent;
	protected CharacterController controller;
	
	private Locomotion loco;
	
	private float SpeedDampTime = 0.25f;
	private float DirectionDampTime = 0.25f;
	
	private float fTimeSinceRuning;
	private float fTimeSinceLastAction;
	private float fTimeSinceLastFollow;
	
	private bool bPlayerDidSomethingInteresting;
	private bool bFinalTracking;
	private bool bFullyArrived;
	private bool bFirstPlayerMove = true;
	
	void Start ()
	{
		avatar = GetComponent<Animator>();
		controller = GetComponent<CharacterController>();
		// Animator speed ranges from 1.25 to 1.75 per creature, so several creatures play at
		// different rates.
		avatar.speed = 1.25f + UnityEngine.Random.Range(0, 0.5f);
		agent = GetComponent<NavMeshAgent>();
		loco = new Locomotion(avatar);
		fTimeSinceLastAction = Time.time;
        // Reseeds Unity's shared generator from the name hash plus clock ticks.
        UnityEngine.Random.seed = UnityEngine.Animator.StringToHash(name) + (int)DateTime.Now.Ticks;

	}

    /// <summary>
    /// Waits 1 to 5 s, then sends the pet to vDest.
    /// </summary>
    IEnumerator StartFollowingLater(Vector3 vDest) {
        int iSeconds = UnityEngine.Random.Range(1, 6);
        yield return new WaitForSeconds(iSeconds);
        agent.destination = vDest;
    }
	
	void Update ()
	{
		if(avatar == null)
			return;
		
		if(agent == null)
			return;
		
		if(loco == null)
			return;
	
		#region Target acquisition
		
		if (Hotspot.hotSunavi!=null)
		{
			// Without the pet feature, the creature adopts the local player agent once. With it,
			// TargetObj is used, and the creature is warped to within 2 units of it on the first
			// frame it is found.
			if (PetFeatureOn == false)
			{
				if ((Hotspot.hotSunavi != null) && (mySunavi == null))
				{
                    mySunavi = Hotspot.hotSunavi;
                    mySunaviAnimator = Hotspot.hotSunavi.GetComponent<Animator>();
					TargetObj = mySunavi.gameObject.transform;
				}
			}else
				if (TargetObj != null && mySunavi == null)	
			{
				mySunavi = TargetObj.gameObject.GetComponent<SurrealNavAgent>();
				mySunaviAnimator = TargetObj.GetComponent<Animator>();
			
				Vector3 vWarp = UnityEngine.Random.insideUnitSphere * 2.0f + TargetObj.position;
				agent.Warp(vWarp);
			}
				
		}

		#endregion
		
		
		var state = avatar.GetCurrentAnimatorStateInfo(0);
		if (state.IsTag("Idle") == false)
		{
			avatar.SetInteger("IdleAction", 0);
		}else if (state.IsTag("Idle") == true && Time.time - fTimeSinceLastAction > 5)
		{
			// Idle for longer than 5 seconds picks action 1 to 5; actions 2 and 5 play the
			// AudioSource on even clock ticks, about half the time.
			int iRandomIdleAction = UnityEngine.Random.Range(1, 6);
			avatar.SetInteger("IdleAction", iRandomIdleAction);
			if (iRandomIdleAction > 0)
			{
				if (iRandomIdleAction == 2 || iRandomIdleAction == 5)
				{
					if (DateTime.Now.Ticks % 2 == 0)
					{
						AudioSource audio = GetComponent<AudioSource>();
						if (audio!= null)
						{
							audio.Play();
						}
					}
				}
				fTimeSinceLastAction = Time.time;
			}
		}
		
		
		#region Idle Action and Animation Control
		
		if (mySunaviAnimator != null && Hotspot.hotSunavi.bInitialized)
		{
			var sunaviState = mySunaviAnimator.GetCurrentAnimatorStateInfo(0);
			
			if (!SurrealNavAgent.IsLocomotionComplete(mySunaviAnimator))
			{
				bPlayerDidSomethingInteresting = true;
			}
			
			if (SurrealNavAgent.IsLocomotionComplete(mySunaviAnimator))
			{
				// A follow starts on the first completed move, or after the avatar has moved and
				// then stopped, and only if Follow is not already set.
				if (bPlayerDidSomethingInteresting || bFirstPlayerMove)	
				{
					fTimeSinceLastFollow = Time.time;
					
					bFirstPlayerMove = false;
					bPlayerDidSomethingInteresting = false;
					if (!avatar.GetBool("Follow"))
					{
						bFinalTracking = false;
						avatar.SetBool("Follow", true);
						fTimeSinceRuning = Time.time;
						
						// A point 6 to 9 units ahead of the target, then turned by a random
						// whole-degree angle around this creature, so the destination keeps its
						// distance from the creature but not its direction.
						Vector3 vDest = TargetObj.position + TargetObj.forward	* UnityEngine.Random.Range(6f, 9f);
						Vector3 vNewDest = Quaternion.Euler(new Vector3(0,(float)UnityEngine.Random.Range(0,360),0)) * 
							(vDest - transform.position) + transform.position;
						Debug.LogWarning(this.name + " + starting to track to " + vNewDest);
						bFullyArrived = false;
						
						StartCoroutine(StartFollowingLater(vNewDest));
					}
				}
			}
		}
		
		#endregion
		
		
		
		
		#region Dinosaur Tracking Mechanism
		
		
		float fSpeed = agent.desiredVelocity.magnitude;
		float fDistance = agent.remainingDistance;
		Vector3 v3LocalTargetPoint = Quaternion.Inverse(transform.rotation) * agent.desiredVelocity;
		
		// Heading of the desired velocity relative to this creature's facing, in degrees; a
		// velocity straight to its right gives 90.
		float angle = Mathf.Atan2(v3LocalTargetPoint.x, v3LocalTargetPoint.z) * 180f / 3.14159f;
		
		if (mySunavi!=null)
		{
			// Tracking Mode
			if (bFinalTracking == false)
			{
				// Check if it's at the last spot
				if (agent.remainingDistance < 0.2f || Time.time - fTimeSinceRuning > 10f)
				{
					loco.Do(0f, 0f);
					avatar.SetBool("Follow", false);
					
					bFinalTracking = true;
					
					float fAngleToTarget = Vector3.Angle(transform.forward, mySunavi.transform.forward);
					Vector3 to = mySunavi.transform.position - transform.position;
					float fDotAngle = Vector3.Dot(to, transform.forward);
					
				}else{	// Tracking the moving target (to the like r/2 of the player)
					loco.Do(fSpeed, angle);
				}
			}else				// Arrive to surrounding each other mode 
				if (!bFullyArrived)
			{
				// Check if it's at the destination
				if (agent.remainingDistance < UnityEngine.Random.Range(2, 4))
				{
					agent.ResetPath();
					loco.Do(0f, 0f);
					bFinalTracking = false;
					bFullyArrived = true;
				}else{	// Tracking the moving target (to the like r/2 of the player)
					loco.Do(fSpeed, angle);
				}
			}else{				// Rest
				loco.Do(0f, 0f);
			}
			#endregion
		}		
		
	}
	
	void OnAnimatorMove()
	{
		if(agent != null && avatar!=null){
			// Root motion sets the agent's velocity, so the agent follows the animation; 0.05
			// units in a 0.02 s frame gives 2.5 units/s.
			agent.velocity = avatar.deltaPosition / Time.deltaTime;
			transform.rotation = avatar.rootRotation;
		}
	}
}
