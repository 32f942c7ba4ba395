/*
 * Drives a dealer at the nearest table tagged with its type. Start derives that type from the
 * class name and picks the closest tagged object and its sibling props. It then writes the idle
 * value into the integer parameter of both Animators. Update keeps the two Animators in step:
 * while the dealer is in an idle-tagged state and its timer has passed, it writes a random move.
 * Whenever a transition heads back to idle, it writes the idle value again and passes
 * blackjack_bet to MakeBlackJackMove on each related NPC's nav agent.
 */
using UnityEngine;
using System;

public class BlackJackDealer : MonoBehaviour {

	/// <summary>
	/// Values are Animator parameter values; Enum.GetValues returns them sorted by value, with
	/// no_dealing at index 0, which the index arithmetic in GetDealersRandomChoice relies on.
	/// </summary>
	public enum Dealing {
		no_dealing = 0,
		blackjack_dealer_idle = 100,
		blackjack_dealer_1p = 101,
		blackjack_dealer_3p = 103,
		blackjack_dealer_5p = 105,
		blackjack_dealer_clean_1p = 111,
		blackjack_dealer_clean_3p = 113,
		blackjack_dealer_clean_5p = 115,
	}

	protected Transform dealerTable;
	protected NavMeshAgent agent;
	protected Animator animator;

	protected float fTimeToDoSomething = 1;
	protected string DealerType = "dealer";
	protected int iIdleState = (int)Dealing.blackjack_dealer_idle;
	private bool bFirstMoverAdvantage = true;
	protected Animator dealerpropsanimator;
	protected Transform dealerprops;
	public SurrealNPCRoleSelector surre;
	public SurrealNavAgent sunavi;


	// sets the idle state
	private void GetDealerIdle()
	{
		iIdleState = (int)Dealing.blackjack_dealer_idle;

		// Values are scanned in ascending order and the first name containing "_idle" wins; with
		// these members that is blackjack_dealer_idle (100), so the default above stands.
		foreach (Dealing testMove in Enum.GetValues(typeof(Dealing))) 
		{
			string sMoveToTest = testMove.ToString ().ToLower ();
			if (sMoveToTest.Contains("_idle")) {
				iIdleState = (int) testMove;
				break;
			}
		}
	}

	// returns a random dealing state
	private int GetDealersRandomChoice()
	{
		Dealing[] adealerMoves = (Dealing[])Enum.GetValues(typeof(Dealing));
		int cuDealerMoves = adealerMoves.Length;

		int iRndChoice = iIdleState;

		if (cuDealerMoves > 3) {
			// Range(2, n + 1) yields 2..n, so after subtracting 1 the index is 1..n-1: every move
			// but no_dealing.
			int iRndIdx = UnityEngine.Random.Range(2, cuDealerMoves + 1) - 1;
			iRndChoice = (int)adealerMoves[iRndIdx];
		} else {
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

	void Start()
	{
		// Requires a SurrealNavAgent on the same object; both public fields are overwritten here,
		// whatever the inspector held.
		sunavi = this.GetComponent<SurrealNavAgent> ();
		surre = sunavi.surre;

		UnityEngine.Random.seed = (int)DateTime.Now.Ticks;

		GetDealerIdle();

		// GetType gives the runtime class, so "BlackJackDealer" yields "blackjack": the table tag,
		// the Animator parameter name and, with "dealer_idle" appended, the idle state tag. A
		// class name without "dealer" makes IndexOf return -1 and Substring throw.
		string longName = this.GetType().Name.ToLower();
		DealerType = longName.Substring(0, longName.IndexOf("dealer"));
		
		agent = GetComponent<NavMeshAgent>();
		animator = GetComponent<Animator>();
		agent.enabled = false;
		
		GameObject[] allDealers;
		allDealers = GameObject.FindGameObjectsWithTag(DealerType);
		Debug.LogWarning("got " + allDealers.Length + DealerType);
		
		// Keeps the closest match; with no tagged object dealerTable stays null, the props are
		// never set up and Update does nothing.
		float fNearestDealer = float.PositiveInfinity;
		foreach (GameObject go in allDealers) {
			var dist = Vector3.Distance(transform.position, go.transform.position);
			if (dist < fNearestDealer) {
				Debug.LogWarning("distance to " + DealerType + " table was " + dist);
				dealerTable = go.transform;
				fNearestDealer = dist;
			}
		}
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

	void Update() 
	{
		if (animator != null  &&  dealerpropsanimator != null) {
			AnimatorStateInfo currentBaseState = animator.GetCurrentAnimatorStateInfo(0);
			AnimatorStateInfo nextBaseState = animator.GetNextAnimatorStateInfo(0);

			// Range(1, 11) returns 1..10, so once a move starts the next one can come only 5 to 14
			// seconds later, and only from an idle-tagged state.
			if (Time.time > fTimeToDoSomething  &&  currentBaseState.IsTag(DealerType + "dealer_idle")) {
				fTimeToDoSomething = Time.time + 4 + UnityEngine.Random.Range(1, 11);

				Dealing randomChoice = (Dealing)GetDealersRandomChoice();

				animator.SetInteger(DealerType.ToLower(), (int)randomChoice);
				dealerpropsanimator.SetInteger(DealerType.ToLower(), (int)randomChoice);

				if ((int)randomChoice < 100)
					Debug.LogWarning ("wtf");
			}
			// GetNextAnimatorStateInfo describes the target of a running transition, so the idle
			// value and the companion calls are repeated on every frame of a transition back to
			// idle.
			if (nextBaseState.IsTag(DealerType + "dealer_idle")) {
				animator.SetInteger(DealerType.ToLower(), iIdleState);
				dealerpropsanimator.SetInteger(DealerType.ToLower(), iIdleState);
				if (surre != null && surre.RelatedNPCs != null) {
					foreach (SurrealNPCRoleSelector companion in surre.RelatedNPCs) {
						if (companion.sunavi != null) {
							companion.sunavi.MakeBlackJackMove(SurrealNavAgent.BlackJackMove.blackjack_bet);
						}
					}
				}
			}
		}
	}
	
	void OnAnimatorMove()
	{
	}
	
	/// <summary>
	/// animator is used unchecked, so this must come after Start; the props follow only when their
	/// Animator was found.
	/// </summary>
	public void MakeDealerMove(Dealing dealerMove)
	{
		animator.SetInteger(DealerType, (int)dealerMove);
		if (dealerpropsanimator != null) {
			dealerpropsanimator.SetInteger(DealerType, (int)dealerMove);
		}
	}
}
