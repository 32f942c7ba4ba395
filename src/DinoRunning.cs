using UnityEngine;

/*
 * Responsible for telling our SimpletonAI when to turn on and off  our run variable
 * so that we can turn off run momentum when we stop running.
 * 
 * If we don't do this, as soon as we start running again the first cycle of the run animation
 * has momentum behind it.
 */
public class DinoRunning : StateMachineBehaviour {

    SimpletonAI myAI;

	// Use this for initialization
	public DinoRunning()
    {
    }

    override public void OnStateEnter(Animator animator, AnimatorStateInfo anistate, int iLayer)
    {
        // Only base layer states change the running flag, so other layers do not toggle it.
        if (iLayer == 0)
        {


            if (myAI == null)
            {
                // Looked up once and cached; a missing SimpletonAI is looked up again on every
                // state change.
                myAI = animator.GetComponent<SimpletonAI>();
            }

            if (myAI != null)
            {
                myAI.IsRunning = true;
            }
        }
    }


    override public void OnStateExit(Animator animator, AnimatorStateInfo anistate, int iLayer)
    {
        if (iLayer == 0)
        {
            if (myAI == null)
            {
                myAI = animator.GetComponent<SimpletonAI>();
            }

            if (myAI != null)
            {
                myAI.IsRunning = false;
            }
        }

    }

}
