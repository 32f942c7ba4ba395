/*
 * Attached to a billiard ball, plays an impact sound when it hits another ball and handles
 * pockets. Entering the drop collider plays the pocket sound, reports the ball's number to the
 * registered listener, and stops and hides the ball. Entering a pocket trigger pushes it down. The
 * listener is invoked without a null check, so SetOnObjectBallSunkListener must run before any
 * ball is sunk.
 */
using UnityEngine;
using System;

public class OtherBalls : MonoBehaviour
{
    public AudioClip impact;
    public AudioClip pocket;

    private Action<int> onSunkObjectBall ;

    void OnCollisionEnter(Collision other)
    {
        GameObject other2 = other.gameObject;
        //in case it is a ball...
        if (other2.tag == "ball")
        {
            // Volume uses the larger of the x and z velocity components rather than the speed,
            // scaled by 0.01, so 50 units gives 0.5.
            float velocity = Mathf.Max(GetComponent<Rigidbody>().velocity.x, GetComponent<Rigidbody>().velocity.z);
            // the soft sound is multiplied with the velocity of this ball  
            GetComponent<AudioSource>().PlayOneShot(impact, velocity * 0.01f);
        }
    }


    public void OnTriggerEnter(Collider other)
    {
        if (other.gameObject.name == "ballsDroppedCollider")
        {
            GetComponent<AudioSource>().PlayOneShot(pocket);
            // The object's name must be "BilliardBall" followed by digits, e.g. "BilliardBall7"
            // gives 7; anything else makes int.Parse throw.
            var ballIndex = int.Parse(gameObject.name.Replace("BilliardBall", string.Empty)) ;
            onSunkObjectBall(ballIndex) ;

            GetComponent<Rigidbody>().Sleep();
            GetComponent<Rigidbody>().angularVelocity = Vector3.zero;
            GetComponent<Rigidbody>().velocity = Vector3.zero;
            enabled = false;
            GetComponent<Renderer>().enabled = false;
        }
        //for pockets with friction collider, to catch balls falling towards it
        else if(other.gameObject.name.StartsWith("Pocket")) {
            // Back pockets get a heavier mass and a stronger downward push (3 and 2200) than other
            // pockets (1 and 1200).
            if (other.gameObject.name.StartsWith("PocketBack")) {
                GetComponent<Rigidbody>().mass = 3;
                GetComponent<Rigidbody>().AddForce(0, -2200f, 0);
            } else {
                GetComponent<Rigidbody>().mass = 1;
                GetComponent<Rigidbody>().AddForce(0, -1200f, 0);
            }
        }
    }

    public void SetOnObjectBallSunkListener(Action<int> onSunkObjectBall) {
        this.onSunkObjectBall = onSunkObjectBall ;
    }
}
