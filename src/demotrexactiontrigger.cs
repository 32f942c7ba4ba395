using UnityEngine;

public class demotrexactiontrigger : MonoBehaviour
{
    public Animator myTRex;

	// Use this for initialization
	void Start ()
    {
	    
	}

	// Update is called once per frame
	void Update ()
    {
	   
	}

    public void OnTriggerEnter(Collider other)
    {
        // Only colliders on layer 12 start the walk. myTRex may be left unset.
        if(other != null && other.gameObject.layer == 12)
        {
            if(myTRex != null)
            {
                myTRex.SetInteger("Walk_Start", 1);
            }
        }
    }
}
