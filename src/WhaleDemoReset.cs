/*
 * Every ResetTimeDelay seconds, snaps the whale back to its starting pose and replays whalejump;
 * the delay is 30 if unset or non-positive.
 */
using UnityEngine;
using System.Collections;

public class WhaleDemoReset : MonoBehaviour
{
    public float ResetTimeDelay;
    public Transform animatedWhale;
    
    public Vector3 OriginalPosition;
    public Vector3 OriginalRotation;
    
    private Animator myanim;

	// Use this for initialization
	void Start ()
    {
        OriginalPosition = transform.position;
        OriginalRotation = transform.rotation.eulerAngles;

        if (ResetTimeDelay <= 0.0f)
            ResetTimeDelay = 30.0f;

        myanim = GetComponent<Animator>();

        StartCoroutine(ResetWhalePosition());
    }

    IEnumerator ResetWhalePosition()
    {
        while (true)
        {
            yield return new WaitForSeconds(ResetTimeDelay);

            // The animator is switched off during the reset and back on before Play, so whalejump
            // restarts from the restored pose; the child whale's rotation is also zeroed.
            myanim.enabled = false;

            transform.position = OriginalPosition;
            transform.rotation = Quaternion.Euler(OriginalRotation);
                                 
            animatedWhale.rotation = Quaternion.Euler(Vector3.zero);
            myanim.enabled = true;
            myanim.Play("whalejump");
        }
    }
	
	// Update is called once per frame
	void Update ()
    {
       
	}
}
