using UnityEngine;

/// <summary>
/// Turns the agent's root-checking flag on while a base-layer state runs and off when it ends.
/// </summary>
public class AdjustRootToNavmesh : StateMachineBehaviour
{

    SurrealNavAgent sunavi = null;
    NavMeshAgent agent = null;

	// OnStateEnter is called when a transition starts and the state machine starts to evaluate this state
	override public void OnStateEnter(Animator animator, AnimatorStateInfo anistate, int iLayer) {
        // Only layer 0 counts, so states on other layers never toggle the flag.
        if (iLayer == 0)
        {
            if (sunavi == null)
            {
                sunavi = animator.GetComponent<SurrealNavAgent>();
            }
            if (sunavi != null)
            {
                sunavi.bNeedToBeCheckingAviRoot = true;
            }

            if (agent == null)
            {
                agent = animator.GetComponent<NavMeshAgent>();
            }
        }
	}

	// OnStateExit is called when a transition ends and the state machine finishes evaluating this state
	override public void OnStateExit(Animator animator, AnimatorStateInfo anistate, int iLayer) {
        if (iLayer == 0)
        {
            if (sunavi == null)
            {
                sunavi = animator.GetComponent<SurrealNavAgent>();
            }
            if (sunavi != null)
            {
                sunavi.bNeedToBeCheckingAviRoot = false;
            }
        }
    }
}
