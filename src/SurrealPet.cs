/*
 * Makes a pet animator follow the player's avatar. Update adopts Hotspot.hotSunavi as leader the
 * first time it exists, then copies the leader's Direction and Speed animator floats each frame so
 * the pet's locomotion mirrors the leader's. SaveUpdate holds a fuller scheme. It plays idle
 * actions after five quiet seconds, walks after a delay to a spot six units from the leader once
 * the leader stops, then makes a final approach to the leader itself. OnAnimatorMove feeds the
 * animator's root motion back into the NavMeshAgent.
 */
using UnityEngine;
using System.Collections;
using static Surreal;

public class SurrealPet : MonoBehaviour {
	
	public bool IsNavigatable;
	public Transform LeaderOfThePack;
	/// <summary>
	/// Set together with LeaderOfThePack; Update copies locomotion floats from it only when it is
	/// not null.
	/// </summary>
	Animator myLeaderAnimator; // was NULL, cached animator for target
	public Animator myAvatar; // cach the animator for myself
	protected NavMeshAgent myAgent;
	SurrealNavAgent[] sunavis;
	SurrealNavAgent mySunavi;
	Animator mySunaviAnimator;
	Locomotion loco;
	
	float SpeedDampTime = 0.25f;
	float DirectionDampTime = 0.25f;
	
	bool bFirstPlayerMove = true;


	/// <summary>
	/// Time the current follow walk began; SaveUpdate ends that walk after 10 seconds even if the
	/// spot was not reached.
	/// </summary>
	float fTimeSinceRuning;
	/// <summary>
	/// Time of the last random idle action; another is chosen only after 5 idle seconds.
	/// </summary>
	float fTimeSinceLastAction ;
	/// <summary>
	/// Set while the leader is in locomotion, so the pet starts a new follow only after the leader
	/// has moved and stopped again.
	/// </summary>
	bool bPlayerDidSomethingInteresting = false;
	
	/// <summary>
	/// The approach runs in phases: walk to the offset spot (both false), walk toward the leader
	/// (bFinalTracking true), then stand still (bFullyArrived true).
	/// </summary>
	bool bFinalTracking = false;
	bool bFullyArrived = false;
	// Use this for initialization
	void Start () {
		// Seeding from the name's hash gives each pet a repeatable random sequence, so pets with
		// different names differ in speed and delays.
		UnityEngine.Random.seed = Animator.StringToHash (this.name);
		myAvatar = this.GetComponent<Animator>();
		// The playback speed lands between 1.25 and 1.75.
		myAvatar.speed = 1.25f + UnityEngine.Random.Range(0.0f, 0.5f);
		myAgent = this.GetComponent<NavMeshAgent>();
		loco  = new Locomotion(myAvatar);
		
		fTimeSinceLastAction = Time.time;
		
		
		if (IsNavigatable)
		{
			// Only navigatable pets get an added agent, which replaces the one fetched above.
			myAgent = this.gameObject.AddComponent<NavMeshAgent>();
		}
	}

	// inject a second's delay, because flocking is hard.
	IEnumerator StartFollowingLater(Vector3 vDest)
	{
		// The integer overload of Random.Range excludes its upper bound, so the wait is 1 to 5
		// whole seconds.
		float fSeconds = UnityEngine.Random.Range (1, 6);
	    yield return new WaitForSeconds(fSeconds);
        myAgent.destination = vDest;
	}

    void Update()
    {
        // The leader is adopted once; later changes to Hotspot.hotSunavi are not picked up while
        // mySunavi is set.
        if (Hotspot.hotSunavi != null && this.mySunavi == null)
        {
            // set target from Sunavi
            this.mySunavi = Hotspot.hotSunavi;
            this.mySunaviAnimator = Hotspot.hotSunavi.GetComponent<Animator>();
            this.LeaderOfThePack = this.mySunavi.gameObject.transform;
            this.myLeaderAnimator = this.LeaderOfThePack.GetComponent<Animator>();
        }

        if (this.myLeaderAnimator != null)
        {
            this.myAvatar.SetFloat("Direction", this.myLeaderAnimator.GetFloat("Direction"));
            this.myAvatar.SetFloat("Speed", this.myLeaderAnimator.GetFloat("Speed"));
        }
    }

    void SaveUpdate () {
		
        // are we idle?
	    if (Hotspot.hotSunavi != null && mySunavi == null)
		{
			// set target from Sunavi
            this.mySunavi = Hotspot.hotSunavi;
            this.mySunaviAnimator = Hotspot.hotSunavi.GetComponent<Animator>();
            this.LeaderOfThePack = mySunavi.gameObject.transform;
            this.myLeaderAnimator = this.LeaderOfThePack.GetComponent<Animator>();
		}
		
		AnimatorStateInfo info = myAvatar.GetCurrentAnimatorStateInfo(0);
		
		// NOTE the tags aren't set up in the right way for anything but idle right now.

		if (info.IsTag ("Idle") == false)
		{
			// stop doing anything but Locomotion
			myAvatar.SetInteger("IdleAction", 0);
		}
		else if (info.IsTag ("Idle") == true && Time.time - fTimeSinceLastAction > 5.0f)
		{
			// if Surreal hasn't moved in 5 seconds, try to do something cool!
			int idleAction = UnityEngine.Random.Range(1,6); // pick random action!
			// Random.Range(1,6) returns 1 to 5, so the check below always passes and resets the
			// idle timer.
			myAvatar.SetInteger("IdleAction", idleAction); // dooit
			if (idleAction > 0)
			{
				// if we want audio when one of them moves
				if (idleAction == 2 || idleAction == 5)
				{
					// Even tick counts play the sound, so actions 2 and 5 make noise roughly half
					// the time.
					if (((System.DateTime.Now).Ticks % 2 ) == 0)
					{
						AudioSource oPetCrying = this.GetComponent<AudioSource>();
						oPetCrying.Play();
					}
				}
				
				fTimeSinceLastAction = Time.time;
			}
		}
		
		if (this.mySunaviAnimator!=null)
		{
			AnimatorStateInfo surreal_info = mySunaviAnimator.GetCurrentAnimatorStateInfo(0);
			if (SurrealNavAgent.IsLocomotionComplete(mySunaviAnimator) == false)
			{
				bPlayerDidSomethingInteresting = true;
			}
			if (SurrealNavAgent.IsLocomotionComplete(mySunaviAnimator) == true)
			{
				if (bPlayerDidSomethingInteresting || bFirstPlayerMove)
				{
					bFirstPlayerMove = false;
					bPlayerDidSomethingInteresting = false;
					
					if (myAvatar.GetBool("Follow") == false)
					{
						// pick a random spot, and only the leader does the following (flocking behavior via NavAgent faciliates the rest)
						bFinalTracking = false;
						myAvatar.SetBool("Follow", true);
						fTimeSinceRuning = Time.time;
						// Normalizing the random point and scaling it by 6 puts the destination on
						// a circle of radius 6 around the leader, in a random direction.
						Vector2 vOffset = (UnityEngine.Random.insideUnitCircle*6.0f).normalized*6.0f;
						Vector3 vDest = LeaderOfThePack.position+new Vector3(vOffset.x, 0, vOffset.y);
						UnityEngine.Debug.LogWarning (this.name + " + starting to track to " + vDest);
						bFullyArrived = false;

                        StartCoroutine(StartFollowingLater(vDest));
						}
				}
			}
		}
		
		
		float vel = myAgent.desiredVelocity.magnitude;
		float dist = myAgent.remainingDistance;
		float stop = loco.stoppingdistance(myAgent);
		Vector3 velocity = (Quaternion.Inverse(transform.rotation) * myAgent.desiredVelocity);
		// Converts the local desired velocity to a signed heading in degrees. For example,
		// velocity (1, 0, 1) gives 45, and straight behind gives 180.
		float angle = (Mathf.Atan2(velocity.x, velocity.z) * 180.0f)/3.14159f;
		

		if (mySunavi!=null)
		{
			if (bFinalTracking == false)
			{
				// Either reaching the spot within 0.2 or walking for more than 10 seconds switches
				// the pet to heading for the leader's current position.
				if (myAgent.remainingDistance < 0.2f || (Time.time - fTimeSinceRuning) > 10.0f) 
				{
					UnityEngine.Debug.LogWarning (gameObject.name + " at destination " + transform.position + " starting final tracking to " + this.LeaderOfThePack.position);
					loco.Do(0.0f, 0.0f); // stop wherever I am and restart
	                myAvatar.SetBool("Follow", false);
					myAgent.destination = this.LeaderOfThePack.position;
					bFinalTracking = true;

					float angleToSurrealForward = Vector3.Angle(this.transform.forward, mySunavi.transform.forward);
					Vector3 targetToMe = mySunavi.transform.position - this.transform.position;
					float dotZtargetToMe = Vector3.Dot(targetToMe, this.transform.forward);
					UnityEngine.Debug.LogWarning ("for " + this.name + " we are " + dotZtargetToMe);

				}
				else
				{
                    loco.Do(vel, angle);
                }
			}
			else if (bFullyArrived == false)
			{
				// The stop radius is redrawn each frame as 2 or 3, so pets halt at slightly
				// different distances from the leader.
				if (myAgent.remainingDistance < UnityEngine.Random.Range(2, 4  )) 
				{
					// close enough to LEAD now, so turn off locomotion, and walk exactly there
					UnityEngine.Debug.LogWarning (this.gameObject.name + " stooped at " + transform.position + " during final tracking to " + this.LeaderOfThePack.position);
					myAgent.ResetPath();
					loco.Do(0.0f, 0.0f);
					bFinalTracking = false;
					bFullyArrived = true;
				}
				else
				{
					UnityEngine.Debug.LogWarning (this.gameObject.name + "is at " + transform.position + "  walking to " + this.LeaderOfThePack.position + " with distance " + Vector3.Distance(transform.position, this.LeaderOfThePack.position));
                    loco.Do(vel, angle);
				}
			}
			else
			{
				loco.Do(0.0f, 0.0f);
			}
		}
	}
	
    void OnAnimatorMove()
    {
        // update position
        if (myAgent!=null)
            myAgent.velocity = myAvatar.deltaPosition / Time.deltaTime;
        // Root motion becomes the agent's velocity, so the animation sets the agent's movement.
        // For example, 0.02 units over a 0.016 second frame is 1.25 units per second. The rotation
        // is taken directly from the animator.
        transform.rotation = myAvatar.rootRotation;
    }
}
