/*
 * Adjusts balls that collide with this object so they seem to float on or sink into it. The ball
 * type is chosen by name: each type is nudged along this object's up axis, frozen on world Y and
 * given more drag, while snow and emoji balls become kinematic. DelayedDestroy waits one second,
 * lowers a ball 1 unit over ten 0.1-second steps, then asks its BallThrower to make it disappear.
 */
using UnityEngine;
using System.Collections;

public class DrowningBall : MonoBehaviour 
{

	// Use this for initialization
	void Start () 
	{
	
	}
	
	// Update is called once per frame
	void Update () 
	{
	
	}

	IEnumerator DelayedDestroy(GameObject goAwayBall)
	{
		yield return new WaitForSeconds(1f); //wait for ball to enter ballpit

		for (int i = 0; i < 10; i++)
		{
			goAwayBall.transform.position -= this.transform.up*0.1f;
			yield return new WaitForSeconds(0.1f);
		}


		goAwayBall.GetComponent<BallThrower>().DissapearBall();

	}

	void OnCollisionEnter(Collision other)
	{
		GameObject g1 = other.gameObject;

        // Name matching is case-sensitive substring matching. An object must contain "ball" to be
        // handled, so emoji balls also need "ball" in their name.
        if (g1.name.Contains("ball"))
        {
            Rigidbody r1 = g1.GetComponent<Rigidbody>();

            // Tennis balls and baseballs rise 0.141 units, beach balls and balloons rise 0.05,
            // basketballs drop 0.05 and soccer balls drop 0.015. The offsets are relative to this
            // object's up direction.
            if (r1.name.Contains("beach") || r1.name.Contains("balloon"))
            {
                r1.transform.position += this.transform.up * 0.05f;
            }
            else if (r1.name.Contains("tennis"))
            {
                r1.transform.position += this.transform.up * 0.141f;
            }
            else if (r1.name.Contains("baseball"))
            {
                r1.transform.position += this.transform.up * 0.141f;
            }
            else if (r1.name.Contains("basketball"))
            {
                r1.transform.position -= this.transform.up * 0.05f;
            }
            else if (r1.name.Contains("soccer"))
            {
                r1.transform.position -= this.transform.up * 0.015f;
            }

            // Snowballs skip the Y freeze. Their name contains "snow", so they fall to the
            // kinematic branch below.
            if (!r1.name.Contains("snowball"))
            {
                r1.constraints = RigidbodyConstraints.FreezePositionY;
            }

            if (r1.name.Contains("beach"))
            {
                // The multipliers compound on every collision. For example, a tennis ball's
                // angular drag grows 10 times per hit, so two hits make it 100 times the original.
                r1.angularDrag *= 1.5f;
            }
            else if (r1.name.Contains("tennis") || r1.name.Contains("baseball"))
            {
                r1.angularDrag *= 10f;
                r1.drag = 5f;
            }
            else if (r1.name.Contains("basketball"))
            {
                r1.angularDrag = 5f;
                r1.drag = 2f;
            }
            else if (r1.name.Contains("soccer"))
            {
                r1.angularDrag = 5f;
                r1.drag = 3f;
            }
            else if (r1.name.Contains("snow") || r1.name.Contains("emoji"))
            {
                r1.isKinematic = true;
            }

        }
	}
}
