/*
 * Runs a craps dealer at the nearest table tagged "craps", a name derived from the class name.
 * Start attaches it to that table and the table's sibling props, and sets both Animators to idle.
 * While the dealer is in an idle-tagged state and its timer has passed, Update chooses a move,
 * writes it to the "craps" parameter of both Animators and re-arms the timer for 5 to 14 seconds.
 * Once a transition heads back to idle, it writes the idle value again.
 */
using UnityEngine;
using System;

public class CrapsDealer : MonoBehaviour {
    /// <summary>
    /// Enum.GetValues returns these in value order, [no_dealing, craps_dealer_idle,
    /// craps_dealer_chips], so the move picker sees three members and takes its switch path.
    /// </summary>
    public enum Dealing {
        no_dealing = 0,
        craps_dealer_idle = 100,
        craps_dealer_chips = 101,
    }

    protected Transform dealerTable;
    protected NavMeshAgent agent;
    protected Animator animator;
    protected Animator dealerpropsanimator;
    protected Transform dealerprops;

    protected float fTimeToDoSomething = 1;
    protected string DealerType = "dealer";
    protected int iIdleState = (int)Dealing.craps_dealer_idle;
    private bool bFirstMoverAdvantage = true;


    // sets the idle state
    private void GetDealerIdle() {
        iIdleState = (int)Dealing.craps_dealer_idle;

        // First member in value order whose name contains "_idle"; here craps_dealer_idle (100),
        // the same as the default.
        foreach (Dealing testMove in Enum.GetValues(typeof(Dealing))) {
            string sMoveToTest = testMove.ToString().ToLower();
            if (sMoveToTest.Contains("_idle")) {
                iIdleState = (int)testMove;
                break;
            }
        }
    }

    // returns a random dealing state
    private int GetDealersRandomChoice() {
        Dealing[] adealerMoves = (Dealing[])Enum.GetValues(typeof(Dealing));
        int cuDealerMoves = adealerMoves.Length;

        int iRndChoice = iIdleState;

        // Only reached with more than three members; Range(2, n) returns 2..n-1, so the index runs
        // 1..n-2.
        if (cuDealerMoves > 3) {
            int iRndIdx = UnityEngine.Random.Range(2, cuDealerMoves) - 1;
            iRndChoice = (int)adealerMoves[iRndIdx];
        }
        else {
            // Ticks are cut to 32 bits and may be negative; C# keeps the sign on %, but the == 0
            // tests only check divisibility, so the sign does not matter.
            int iPopAdvP = (int)DateTime.Now.Ticks;
            switch ((int)cuDealerMoves) {
                case 0:
                case 1:
                    iRndChoice = iIdleState;
                    break;
                case 2:
                    iRndChoice = ((iPopAdvP % 2) == 0 ? iIdleState : (int)adealerMoves[1]);
                    break;
                case 3:
                    // With these members, ticks divisible by 3 give craps_dealer_chips (e.g. 12),
                    // while index 1 and the fallback both give craps_dealer_idle (e.g. 10 or 7),
                    // so chips come up about a third of the time.
                    if ((iPopAdvP % 3) == 0)
                        iRndChoice = (int)adealerMoves[2];
                    else if ((iPopAdvP % 2) == 0)
                        iRndChoice = (int)adealerMoves[1];
                    else
                        iRndChoice = iIdleState;
                    break;
                default:
                    iRndChoice = iIdleState;
                    break;
            }
        }

        return iRndChoice;
    }

    void Start() {
        UnityEngine.Random.seed = (int)DateTime.Now.Ticks;

        GetDealerIdle();

        string longName = this.GetType().Name.ToLower();
        // "CrapsDealer" lowered gives "craps", used as table tag, Animator parameter and, with
        // "dealer_idle", state tag; a class name lacking "dealer" makes Substring throw.
        DealerType = longName.Substring(0, longName.IndexOf("dealer"));

        agent = GetComponent<NavMeshAgent>();
        animator = GetComponent<Animator>();
        agent.enabled = false;

        GameObject[] allDealers;
        allDealers = GameObject.FindGameObjectsWithTag(DealerType);
        Debug.LogWarning("got " + allDealers.Length + DealerType);

        float fNearestDealer = float.PositiveInfinity;
        foreach (GameObject go in allDealers) {
            var dist = Vector3.Distance(transform.position, go.transform.position);
            if (dist < fNearestDealer) {
                Debug.LogWarning("distance to " + DealerType + " table was " + dist);
                dealerTable = go.transform;
                fNearestDealer = dist;
            }
        }
        // With no tagged table, dealerprops and its Animator stay unset, and Update then does
        // nothing.
        if (dealerTable != null) {
            string myPropsName = dealerTable.name + "_props";
            dealerprops = dealerTable.parent.FindChild(myPropsName);
            transform.rotation = dealerTable.rotation;
            dealerpropsanimator = dealerprops.GetComponent<Animator>();
            animator.SetInteger(DealerType, iIdleState);
            if (dealerpropsanimator != null) {
                dealerpropsanimator.SetInteger(DealerType, iIdleState);
                dealerprops.rotation = animator.rootRotation;
                dealerprops.position = animator.rootPosition;
            }
        }
    }

    void Update() {
        if (animator != null && dealerpropsanimator != null) {
            AnimatorStateInfo currentBaseState = animator.GetCurrentAnimatorStateInfo(0);
            AnimatorStateInfo nextBaseState = animator.GetNextAnimatorStateInfo(0);

            if (Time.time > fTimeToDoSomething && currentBaseState.IsTag(DealerType + "dealer_idle")) {
                fTimeToDoSomething = Time.time + 4 + UnityEngine.Random.Range(1, 11);

                Dealing randomChoice = (Dealing)GetDealersRandomChoice();

                animator.SetInteger(DealerType.ToLower(), (int)randomChoice);
                dealerpropsanimator.SetInteger(DealerType.ToLower(), (int)randomChoice);
            }
            // Holds for as long as a transition into an idle-tagged state runs, so the idle value
            // is rewritten on each frame of it.
            if (nextBaseState.IsTag(DealerType + "dealer_idle")) {
                animator.SetInteger(DealerType.ToLower(), iIdleState);
                dealerpropsanimator.SetInteger(DealerType.ToLower(), iIdleState);
            }
        }
    }

    void OnAnimatorMove() {
    }

    /// <summary>
    /// animator is not null-checked, so this must come after Start.
    /// </summary>
    public void MakeDealerMove(Dealing dealerMove) {
        animator.SetInteger(DealerType, (int)dealerMove);
        if (dealerpropsanimator != null) {
            dealerpropsanimator.SetInteger(DealerType, (int)dealerMove);
        }
    }
}
