/*
 * Animates a poker dealer and its table props together through Animator integer parameters. Start
 * finds the nearest object tagged with the dealer type and looks up its sibling of the same name
 * with a _props suffix. It then puts both animators in the idle state. While the dealer sits in an
 * idle-tagged state, Update picks a move every five to fourteen seconds, and it pushes both
 * animators back to idle when the next state is idle. MakeDealerMove lets other code set a move
 * directly.
 */
using UnityEngine;
using System;

public class PokerDealer : MonoBehaviour
{
	public enum Dealing
	{
		no_dealing,
		/// <summary>
		/// Enum.GetValues sorts by value, so index 0 is no_dealing and index 1 is this idle state.
		/// </summary>
		poker_dealer_idle = 100,
	}
	
	protected Transform dealerTable;
	protected NavMeshAgent agent;
	protected Animator animator;
	protected Animator dealerpropsanimator;
	protected Transform dealerprops;
	protected float fTimeToDoSomething = 1.0f;
	protected string DealerType = "dealer";
	protected int iIdleState = (int)Dealing.poker_dealer_idle;
	
	bool bFirstMoverAdvantage = true;
	
	void GetDealerIdle()
	{
		iIdleState = (int)Dealing.poker_dealer_idle;
		Array enumdealings = Enum.GetValues(typeof(Dealing));
		foreach (Dealing de in enumdealings)
		{
			string EnumName = de.ToString().ToLower();
			if (EnumName.Contains("_idle"))
			{
				iIdleState = (int)de;
				break;
			}
		}
	}
	
	int GetDealersRandomChoice()
	{
		Array DealingValues = Enum.GetValues(typeof(Dealing));
		int iNumDealings = DealingValues.Length;

		int DealerMove = iIdleState;
		if (iNumDealings > 3)
		{
			// Reached only with four or more members; Range(2, n) gives 2 to n-1, so after the
			// decrement indices 1 to n-2 can be picked.
			int DealerMoveIndex = UnityEngine.Random.Range(2,iNumDealings);
			--DealerMoveIndex;
			DealerMove = (int)DealingValues.GetValue(DealerMoveIndex);
		}
		else
		{
			int r = (int)DateTime.Now.Ticks;
			switch(iNumDealings) 
			{
			case 0: case 1:
				DealerMove = iIdleState;
				break;
			case 2:
				// With this enum's two members this case applies, and both branches yield 100, the
				// idle value, so the dealer only re-enters idle.
				DealerMove = ((r % 2) == 0) ? iIdleState : (int)DealingValues.GetValue(1);
				break;
			case 3:
				if ((r % 3) == 0) 
				{
					DealerMove = (int)DealingValues.GetValue(2);
				}
				else if ((r % 2) == 0) 
				{
					DealerMove = (int)DealingValues.GetValue(1);
				}
				else 
				{
					DealerMove = iIdleState;
				}
				break;
			default:
				DealerMove = iIdleState;
				break;
			}
		}
		return DealerMove;
	}
	
	// Use this for initialization
	void Start ()
	{
		UnityEngine.Random.seed = (int)DateTime.Now.Ticks;

		GetDealerIdle();

		string thisType = this.GetType().Name.ToLower();
		// PokerDealer lowers to pokerdealer, giving poker: the tag searched, the Animator
		// parameter name, and, with dealer_idle appended, the idle state tag.
		DealerType = thisType.Substring(0,thisType.IndexOf("dealer"));
		
		agent = GetComponent<NavMeshAgent>();
		animator = GetComponent<Animator>();
		
		agent.enabled = false;
		
		GameObject[] DealerTables = GameObject.FindGameObjectsWithTag(DealerType);
		Debug.LogWarning("got " + DealerTables.Length + DealerType);
		// Starting at infinity lets the first table win the first comparison; on equal distances
		// the earlier table is kept.
		float nearest = float.PositiveInfinity;
		foreach (GameObject DTable in DealerTables)
		{
			float DistFromDTable = Vector3.Distance(transform.position,DTable.transform.position);
			if (DistFromDTable < nearest)
			{
				Debug.LogWarning("distance to " + DealerType + " table was " + DistFromDTable);
				dealerTable = (Transform)DTable.transform;
				nearest = DistFromDTable;
			}
		}
		if (dealerTable != null)
		{
			string TableName = dealerTable.name + "_props";
			dealerprops = dealerTable.parent.FindChild(TableName);
			
			transform.rotation = dealerTable.rotation;
			dealerpropsanimator = dealerprops.GetComponent<Animator>();
			animator.SetInteger(DealerType,iIdleState);
			if (dealerpropsanimator != null)
			{
				dealerpropsanimator.SetInteger(DealerType,iIdleState);
				
				// The props are placed at the dealer's animated root pose.
				dealerprops.rotation = animator.rootRotation;
				dealerprops.position = animator.rootPosition;
			}
		}
	}
	
	// Update is called once per frame
	void Update ()
	{
		if (null != animator && null != dealerpropsanimator)
		{
			AnimatorStateInfo stateInfo = animator.GetCurrentAnimatorStateInfo(0); //layer Zero
			AnimatorStateInfo stateNextInfo = animator.GetNextAnimatorStateInfo(0); //layer Zero
			if (Time.time > fTimeToDoSomething)
			{
				if (stateInfo.IsTag(DealerType + "dealer_idle"))
				{
					// Range with ints excludes 11, so the next move comes 5 to 14 seconds from
					// now.
					fTimeToDoSomething = Time.time + 4.0f + UnityEngine.Random.Range(1,11);
					
					int DealerMove = GetDealersRandomChoice();
					
					animator.SetInteger(DealerType.ToLower(),DealerMove);
					dealerpropsanimator.SetInteger(DealerType.ToLower(),DealerMove);
				}
			}

			//need this to either arrest or cancel an idle state because the parents will call of a state as the state (animations)
			//expires - without knowing that there is something else going on animation-wise
			//its not necessarily a quick animation but one that lasts more than a frame or two, so
			//in the next frame the parent will drop the state back to idle
			if (stateNextInfo.IsTag(DealerType + "dealer_idle"))
			{
				animator.SetInteger(DealerType.ToLower(),iIdleState);
				dealerpropsanimator.SetInteger(DealerType.ToLower(),iIdleState);
			}
		}
	}
	
	void OnAnimatorMove()
	{
	}
	
	public void MakeDealerMove(Dealing dealerMove)
	{
		animator.SetInteger(DealerType,(int)dealerMove);
		if (dealerpropsanimator != null)
		{
			dealerpropsanimator.SetInteger(DealerType,(int)dealerMove);
		}
	}
}
