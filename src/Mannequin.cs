/*
 * Shows a posed character that plays an animation on a timer. Start builds an Actor from strJSON,
 * places it at this object's position and rotation, parents it here, turns off its NavMeshAgent
 * and sets the idle animation. The first Update schedules the next play; after that, AnimationName
 * is triggered every fSecondsBetweenAnimation seconds.
 */
using UnityEngine;

public class Mannequin : MonoBehaviour {

	public string strJSON;
	public string AnimationPackage;
	public string AnimationIdle;
	public string AnimationName;
	public float fSecondsBetweenAnimation;
	public float fNextTimeToPlay;
	GameObject goAvatar;
	bool bInitialized;
	bool bActionInitialized;
	
	Animator animator;
	NavMeshAgent navi;
	SurrealNavAgent sunavi;

	void Start () {
		Actor actor = new Actor(null,(string)strJSON,false);
		animator = actor.go.GetComponent<Animator>();
		navi = actor.go.GetComponent<NavMeshAgent>();
		// The agent is disabled so navigation does not move the character away from the
		// mannequin's spot.
		if( navi != null ) navi.enabled = false;
		Debug.Log("Pos:" +transform.position);
		actor.go.transform.position = transform.position;
		actor.go.transform.localRotation = transform.localRotation;
		actor.go.transform.parent = transform;

		goAvatar = actor.go;
		sunavi = actor.go.GetComponent<SurrealNavAgent>();
		sunavi.SetAnyStateTransition(AnimationIdle);
		// The idle name is added to the object name, which tells mannequins apart in the
		// hierarchy.
		actor.go.name = actor.go.name + "-" +AnimationIdle;
	}
	
	public static void AnimationInstalled(GameObject go, string strAnimationName, bool bLoaded)
	{
	}
	
	// Update is called once per frame
	void Update () 
	{	    
		if( !bInitialized )
		{
			Debug.Log("Initialized " +AnimationIdle);
			bActionInitialized = true;

			// For example, with 5 s between plays AnimationName first plays about 5 s after the
			// first frame, and again every 5 s after that.
			fNextTimeToPlay = Time.time + fSecondsBetweenAnimation;
			bInitialized = true;
		}
		else if( bActionInitialized )
		{
			if( Time.time > fNextTimeToPlay )
			{
				sunavi.SetAnyStateTransition(AnimationName);
				fNextTimeToPlay = Time.time + fSecondsBetweenAnimation;
			}
		}
	}
}
