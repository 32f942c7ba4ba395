/*
 * Once OVR positional tracking first reports, waits just over one second. Then, a single time, it
 * hands the follow provider to HeadFollow if the facial morph component reports being fully
 * positioned.
 */
using UnityEngine;
using PelriRa.Bones;
using PelriRa.Head;

public class EnableFllowAndHands : MonoBehaviour {

    public HandAnimator handAnimator;
    public OculusFollowProvider followProvider;
    public RandomizeFacialMorphs randomizeMorphs;

    bool bDone = false;
    float fStartTime = -1f;

	// Use this for initialization
	void Start () {
		
	}
	
	// Update is called once per frame
	void Update () {

        if (OVRManager.tracker.isPositionTracked && fStartTime < 0f)
        {
            fStartTime = Time.time;
        }

        // bDone is set whether or not the assignment happened, so a morph that is not yet
        // positioned gets no retry.
        if (!bDone && fStartTime > 0 && Time.time - fStartTime > 1f)
        {



            if (followProvider != null && randomizeMorphs.bFullyPositioned)
            {
                this.GetComponent<HeadFollow>().FollowProvider = followProvider;
            }

            bDone = true;
        }

	}
}
