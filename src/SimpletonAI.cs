/*
 * Moves a character over the NavMesh as either a leader or a follower. A leader, which has no
 * Leader assigned, walks toward random points near randomly chosen WayPoints and pauses now and
 * then, publishing bLeaderMoving while it does. A follower reads its leader's
 * SimpletonAI.bLeaderMoving and NavMeshAgent destination and heads to random navmesh points near
 * that destination. Both motions wait for IsRunning before the agent moves; this class only reads
 * that flag. Start seeds the random generator, caches components and starts the matching coroutine
 * after three seconds.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class SimpletonAI : MonoBehaviour {
	
	public Transform Leader;
	public List<Transform> WayPoints;
	public SimpletonAI leaderAI;
	public bool bLeaderMoving = true;
	private int iNextWayPoint = -1;
	private bool bFirst = true;
	public bool bStopRequestSent = false;
	private float fTimeStartedWalking;
	public bool IsRunning = false;
	
	NavMeshAgent agent;
	Animator animator;
	NavMeshAgent leaderAgent;
	Animator leaderAnimator;
	
	// Use this for initialization
	void Start () {
		// Mixing a hash of the object name into the clock ticks gives characters seeded in the
		// same tick different seeds. The seed is global, so every other UnityEngine.Random user is
		// affected too.
		Random.seed = Animator.StringToHash(this.name)
			+ (int)System.DateTime.Now.Ticks;
		agent = GetComponent<NavMeshAgent>();
		animator = GetComponent<Animator>();
		// Only a leader has its agent drive position and rotation here; followers keep the agent's
		// existing settings.
		if((agent != null) && (Leader == null))
		{
			agent.updatePosition = true;
	        agent.updateRotation = true;			
		}
		if(Leader != null)
		{
			leaderAgent = Leader.gameObject.GetComponent<NavMeshAgent>();
			leaderAnimator = Leader.gameObject.GetComponent<Animator>();
			leaderAI = Leader.gameObject.GetComponent<SimpletonAI>();
		}
		else
		{
			if((WayPoints != null) && (WayPoints.Count > 0))
			{
				// Range's integer maximum is exclusive, so any index is valid. A null or empty
				// list leaves iNextWayPoint at -1.
				iNextWayPoint = Random.Range(0,WayPoints.Count);				
			}
		}
		StartCoroutine(StartMyProcessors());
	}
	
	private IEnumerator StartMyProcessors()
	{
		yield return new WaitForSeconds(3.0f);
		if(Leader == null)
			StartCoroutine(ProcessMyMotion());
		else
			StartCoroutine(ProcessLeaderMotion());
	}
		
	private IEnumerator OldProcessLeaderMotion()
	{
		animator.speed = Random.Range(0.85f * animator.speed, animator.speed);
		agent.speed = Random.Range(0.85f * agent.speed, agent.speed);
		while((leaderAgent != null) && (leaderAnimator != null))
		{
			yield return 0;
			// This inner wait ends only when the leader's agent is disabled and its velocity is
			// nonzero.
			while(leaderAgent.enabled || (leaderAgent.velocity.sqrMagnitude == 0))
			{
				yield return new WaitForSeconds(0.1f);
			}
			yield return new WaitForSeconds(Random.Range(1.0f,3.0f));
			agent.Resume();
			NavMeshHit hit = new NavMeshHit();
			Vector3 vFinalPosition = Vector3.zero;
			do
			{
				yield return 0;
				NavMesh.SamplePosition(leaderAgent.destination,out hit,13.0f,-1);
				vFinalPosition = hit.position;
			}while(vFinalPosition.x == Mathf.Infinity);
			vFinalPosition = hit.position;
			agent.SetDestination(vFinalPosition);
			while(leaderAgent.enabled)
			{
				yield return new WaitForSeconds(0.1f);					
			}
			yield return new WaitForSeconds(Random.Range(1.0f,3.0f));
			agent.Stop();
		}	
	}
	
	private IEnumerator ProcessLeaderMotion()
	{
		// Slows this follower by up to 15% in both animation and agent speed. For example, an
		// agent speed of 3.5 becomes a value between 2.975 and 3.5.
		animator.speed = Random.Range(0.85f * animator.speed, animator.speed);
		agent.speed = Random.Range(0.85f * agent.speed, agent.speed);
		Vector3 vPreviousDestination = Vector3.zero;
		// Starting as stopped means the first leader movement makes the follower wait 3–6 s, set
		// Moving and wait for IsRunning before the agent resumes.
		bool bStopped = true;
		while((leaderAgent != null) && (leaderAnimator != null))
		{
			yield return 0;
			if(leaderAI.bLeaderMoving)
			{
				if(bStopped == true)
				{
					float fWait = Random.Range(3.0f,6.0f);
					yield return new WaitForSeconds(fWait);
					animator.SetBool("Moving",true);
					do
					{
						yield return 0;						
					}while(!IsRunning);
					agent.Resume();
					bStopped = false;
				}
				
				// A new target is sampled on the first pass, when vPreviousDestination is still
				// zero, and whenever the leader's destination changes.
				if((vPreviousDestination == Vector3.zero) || (vPreviousDestination != leaderAgent.destination))
				{
					NavMeshHit hit = new NavMeshHit();
					Vector3 vFinalPosition = Vector3.zero;
					do
					{
						yield return 0;
						// Picks a point within 13 units of the leader's destination and snaps it
						// to the navmesh within 13 more. The loop treats an infinite x as a failed
						// sample and retries on the next frame.
						Vector3 vTestPosition = leaderAgent.destination + Random.insideUnitSphere * 13.0f;
						NavMesh.SamplePosition(vTestPosition,out hit,13.0f,-1);
						vFinalPosition = hit.position;
					}while(vFinalPosition.x == Mathf.Infinity);
					vFinalPosition = hit.position;
					agent.destination = vFinalPosition;
					vPreviousDestination = leaderAgent.destination;
				}
			}
			else
			{
				// After the leader stops, the follower keeps going for another 5–10 s before
				// stopping its animation and agent.
				yield return new WaitForSeconds(Random.Range(5.0f,10.0f));
				animator.SetBool("Moving",false);
				agent.Stop();
				bStopped = true;
			}
		}	
	}
	
	
	private IEnumerator ProcessMyMotion()
	{
		int iNewWayPoint = -1;
		
		while((agent != null) 
		      && (animator != null) 
		      && (WayPoints != null))
		{
			yield return 0;
		
			// Each leg gets a walking budget of 5–30 s before a pause, and the pause lasts 5–15 s.
			float fTimeTillNextStep = Random.Range(5.0f,30.0f);
			float fTimeAtStop = Random.Range(5.0f,15.0f);			
			do
			{
				// Draws until a different waypoint comes up. With exactly one waypoint that one is
				// reused.
				iNewWayPoint = Random.Range(0,WayPoints.Count);
				yield return 0;
			}while((iNewWayPoint == iNextWayPoint) && (WayPoints.Count > 1));
			iNextWayPoint = iNewWayPoint;
			// The target is a random point within 2 units of the chosen waypoint, snapped to the
			// navmesh below.
			Vector3 randomDirection = Random.insideUnitSphere * 2.0f;
			Vector3 vFinalPosition = Vector3.zero;
			if(iNextWayPoint > -1)
			{
				randomDirection += WayPoints[iNextWayPoint].position;
			}		
			do
			{
				yield return 0;
				NavMeshHit hit;
				NavMesh.SamplePosition(randomDirection,out hit,13.0f,-1);
				vFinalPosition = hit.position;
			}while(vFinalPosition.x == Mathf.Infinity);

			// Clears the old path, then sets Moving and waits for IsRunning before giving the
			// agent its new destination.
			agent.ResetPath();
			yield return new WaitForSeconds(0.1f);
			animator.SetBool("Moving",true);
			do
			{
				yield return 0;						
			}while(!IsRunning);
			agent.destination = vFinalPosition;
			yield return new WaitForSeconds(1.0f);
			float fTimeAtStartOfWalk = Time.time;
			while(true) // wait as long as we needed to get where we go
			{
				yield return new WaitForSeconds(0.1f);
				float fRemainingDistance = agent.remainingDistance;
				// A leg ends once the agent is within 13 units of the target, but never before 5
				// s. For example, a target reached after 3 s still holds the loop until 5 s.
				if((fRemainingDistance < 13.0f)
				   &&((Time.time - fTimeAtStartOfWalk) > 5.0f))
					break;				
				
				// When the budget runs out, the leader walks 1–3 s more and then stops. It clears
				// bLeaderMoving so that followers stop too, and waits fTimeAtStop plus 1–3 s. It
				// then resumes the same destination with fresh timings and a restarted clock.
				if((Time.time - fTimeAtStartOfWalk) > fTimeTillNextStep)
				{
					yield return new WaitForSeconds(Random.Range(1.0f,3.0f));
					agent.Stop();
					animator.SetBool("Moving",false);
					bLeaderMoving = false;
					yield return new WaitForSeconds(fTimeAtStop);
					yield return new WaitForSeconds(Random.Range(1.0f,3.0f));
					bLeaderMoving = true;
					animator.SetBool("Moving",true);
					do
					{
						yield return 0;						
					}while(!IsRunning);
					agent.Resume();
					fTimeAtStartOfWalk = Time.time;
					fTimeTillNextStep = Random.Range(5.0f,30.0f);
					fTimeAtStop = Random.Range(5.0f,15.0f);							
				}
			}
			
			
		}
	}
	
	
	// Update is called once per frame
	void Update () 
	{
	}
}
