/*
 * Plays footstep sounds from an object that copies a target's feet transform every frame. Start
 * picks a louder snow clip when the level name contains "snow", and a very quiet regular clip
 * otherwise. While the nav agent flags avatar-root checking and the animator's Speed is nonzero,
 * the clip plays each time the step interval has elapsed.
 */
using UnityEngine;

public class EchoMyFootsteps : MonoBehaviour {

	public Transform myFeet;
	public Animator animator;
	public SurrealNavAgent sunavi;

    public AudioClip regularfootStep;
    public AudioClip snowfootStep;

	float fTimeStartedWalking = 0f;
	float fTimeBetweenSteps;

	AudioSource audioSource;

	// Use this for initialization
	void Start () 
	{
		audioSource = GetComponent<AudioSource>();

        if (Application.loadedLevelName.Contains("snow"))
        {
            audioSource.clip = snowfootStep;
            audioSource.volume = 0.5f;
        }
        else
        {
            audioSource.clip = regularfootStep;
            audioSource.volume = 0.01f;
         }

    }
	
	// Update is called once per frame
	void Update () 
	{
		if (myFeet != null)
		{
			if (animator == null)
			{
				animator = myFeet.gameObject.GetComponent<Animator>();
			}

			if (sunavi == null)
			{
				sunavi = myFeet.gameObject.GetComponent<SurrealNavAgent>();
			}

			//update my position
			this.transform.position = myFeet.position;
			this.transform.rotation = myFeet.rotation;

			if (sunavi.bNeedToBeCheckingAviRoot)
			{
				// Speed is read as an absolute value, so negative speeds also count as moving.
				float f = Mathf.Abs(animator.GetFloat("Speed"));

				if (f > 0f)
				{

					// The interval changes only when Speed exactly equals the walk or run maximum.
					// Any other speed keeps the previous interval, which starts at 0.
					if (f == sunavi.MAX_WALK_SPEED)
					{
						fTimeBetweenSteps = 0.5f;
					}
					else if (f == sunavi.MAX_RUN_SPEED)
					{
						fTimeBetweenSteps = 0.25f;            
					}

					//kick off walking swing thingy
					if (fTimeStartedWalking == 0)
					{
						fTimeStartedWalking = Time.time;
					}
					{
						// Example: at walking speed the interval is 0.5 s, so a step plays on the
						// first frame more than 0.5 s after the previous one.
						if (Time.time - fTimeStartedWalking > fTimeBetweenSteps && audioSource != null)
						{
							fTimeStartedWalking = Time.time;
							audioSource.Play();
						}
					}
				}
			}
		}
		
	}
}
