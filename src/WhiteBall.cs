/*
 * Cue-ball behaviour for a networked table. ApplyForce stores the shot. OnFixedUpdate raycasts
 * along the shot to find where the cue met the ball and turns the height of that point into a spin
 * torque and a speed factor. AddTorque applies them once, at the next collision. A collision with
 * another ball plays an impact sound and reports that ball's number. Trigger contacts with the
 * drop area, the walls or a pocket play a sound, stop the ball, or report a scratch through the
 * callbacks from SetCallbacks.
 */
using UnityEngine;

public class WhiteBall : Photon.MonoBehaviour
{
    public AudioClip impactAudioClip;

	public AudioClip pocketAudioClip;
	
    private float preventGameStateChangeUntil;

    private BilliardsPlayerAction playerAction;

    private System.Action<int> onWhiteHitBall;

    private System.Action<GameObject> onScratched;
  
    private Vector3? torqueAtHit;

    private float backWardsForceBecauseOfHitPosMagnitude;



    public void OnCollisionEnter(Collision other)
    {
        var go = other.gameObject;
       
        var isBallCollision = go.tag == "ball";

        if (isBallCollision)
        {
            // Volume is the larger of the x and z velocity components times 0.01. Example: 50
            // along x gives a volume of 0.5.
            var velocity = Mathf.Max(this.GetComponent<Rigidbody>().velocity.x, this.GetComponent<Rigidbody>().velocity.z);
            
            GetComponent<AudioSource>().PlayOneShot(
                impactAudioClip,
                velocity*0.01f
            );

            // The ball number is parsed from the object name, so "BilliardBall7" reports 7.
            var number = int.Parse(go.name.Replace("BilliardBall", string.Empty));

            onWhiteHitBall(number);
        }

        // Runs on every collision, not only ball hits, so the stored spin acts at the first
        // contact after the shot.
        AddTorque();
       
    }

    private void AddTorque()
    {
        if (torqueAtHit != null)
        {
            var glideDirection = GetComponent<Rigidbody>().velocity;

            GetComponent<Rigidbody>().AddTorque(torqueAtHit.GetValueOrDefault(), ForceMode.Impulse);
            // Together with the AddForce below, velocity v becomes v·(1 + 0.84·factor). Example: a
            // factor of 0.5 from a hit above centre gives 1.42 times v, and -0.5 gives 0.58 times
            // v.
            GetComponent<Rigidbody>().velocity = GetComponent<Rigidbody>().velocity + backWardsForceBecauseOfHitPosMagnitude * GetComponent<Rigidbody>().velocity;


            // Uses the velocity read before the line above, scaled by -0.16 times the factor.
            GetComponent<Rigidbody>().AddForce(glideDirection * backWardsForceBecauseOfHitPosMagnitude * -0.16f, ForceMode.VelocityChange);


            // Cleared so the spin acts at only one contact per shot.
            torqueAtHit = null;
        }
    }

    public void OnTriggerEnter(Collider other)
    {
        var go = other.gameObject;
        if (go.name == "ballsDroppedCollider")
        {
			GetComponent<AudioSource>().PlayOneShot(pocketAudioClip);

			GetComponent<Rigidbody>().angularVelocity = new Vector3(0, 0, 0);
			GetComponent<Rigidbody>().Sleep();
			GetComponent<Rigidbody>().angularVelocity = Vector3.zero;
			GetComponent<Rigidbody>().velocity = Vector3.zero;
            // The pocketed ball is stopped and hidden rather than destroyed.
            GetComponent<Renderer>().enabled = false;
        }
        else if (go.name == "walls")
        {
            GetComponent<Rigidbody>().angularVelocity = new Vector3(0, 0, 0);
            onScratched(go);


        }
        else if (go.name.StartsWith("Pocket"))
        {
            onScratched(go);
              GetComponent<Rigidbody>().mass = 1f;
            // A downward force of 100 drives the ball into the pocket after the scratch is
            // reported.
            GetComponent<Rigidbody>().AddForce(new Vector3(0, -100f, 0));
        }
    }

    public void OnFixedUpdate()
    {

        if (playerAction != null)
        {
            // The action's hitpoint is the ray origin. Casting against this ball's own collider
            // finds where the cue meets its surface within 100 units.
            var forward = (Vector3) playerAction.hitpoint;

            RaycastHit hit;
            bool hitSomething = GetComponent<Collider>().Raycast(new Ray(forward, playerAction.direction), out hit,
                                   100);
            if (hitSomething) {
                var hitPoint = hit.point;

                var size = GetComponent<Collider>().bounds.size;

                var radius = size.y / 2;

                var vCenterToHitPos = hitPoint - transform.position;

                // The contact height as a fraction of the radius, from -1 at the bottom to 1 at
                // the top. Example: a hit half a radius above centre gives 0.5.
                var torqueFractionOfRadiusFactor = (vCenterToHitPos).y / radius;

                // A horizontal axis at right angles to the shot, so the torque spins the ball
                // forward or backward along its path.
                var torqueVector = Vector3.Cross(Vector3.up, playerAction.direction);

                // Example: a factor of 0.5 gives a power of 2.5.
                var torquePower = torqueFractionOfRadiusFactor * 5;

                torqueAtHit = torqueVector * torquePower;
                backWardsForceBecauseOfHitPosMagnitude = torqueFractionOfRadiusFactor;


                // Cleared only after a hit, so a missed raycast is tried again on the next call.
                playerAction = null;
            }
            else
            {
                Debug.LogError("Cue hit did not hit the whiteball!");
            }
        }


            
    }

    public void ApplyForce(BilliardsPlayerAction playerAction)
    {
        this.playerAction = playerAction;
    }

    internal void SetCallbacks(System.Action<int> onWhiteHitBall, System.Action<GameObject> onScratched)
    {
        this.onWhiteHitBall = onWhiteHitBall;
        this.onScratched = onScratched;
    }
}
