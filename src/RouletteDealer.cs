using UnityEngine;
using System;

/// <summary>
/// Same idle logic as the poker dealer, for the roulette table.
/// </summary>
public class RouletteDealer : MonoBehaviour
{
	public enum Dealing
	{
		no_dealing,
		roulette_dealer_idle = 100,
		roulette_dealer_spin,
		roulette_dealer_pindrop,
		roulette_dealer_chips,
	}
	
	protected Transform dealerTable;
	protected NavMeshAgent agent;
	protected Animator animator;
	protected Animator dealerpropsanimator;
	protected Transform dealerprops;
	protected float fTimeToDoSomething = 1.0f;
	protected string DealerType = "dealer";
	protected int iIdleState = (int)Dealing.roulette_dealer_idle;
	
	bool bFirstMoverAdvantage = true;
	
	void GetDealerIdle()
	{
		iIdleState = (int)Dealing.roulette_dealer_idle;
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
			// With five members this picks index 1 to 4: idle, spin, pindrop or chips.
			int DealerMoveIndex = UnityEngine.Random.Range(2,iNumDealings + 1);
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
		// The name hash is added to the seed so dealers started in the same tick still differ.
		UnityEngine.Random.seed = Animator.StringToHash(name) + (int)DateTime.Now.Ticks; 

		GetDealerIdle();

		string thisType = this.GetType().Name.ToLower();
		// Gives "roulette", used as the tag for finding tables and as the animator parameter.
		DealerType = thisType.Substring(0,thisType.IndexOf("dealer"));
		
		agent = GetComponent<NavMeshAgent>();
		animator = GetComponent<Animator>();
		
		agent.enabled = false;
		
		GameObject[] DealerTables = GameObject.FindGameObjectsWithTag(DealerType);
		Debug.LogWarning("got " + DealerTables.Length + DealerType);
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
			// Needs a sibling named after the table plus "_props"; if it is missing, the next
			// lines throw.
			dealerprops = dealerTable.parent.FindChild(TableName);
			transform.rotation = dealerTable.rotation;
			dealerpropsanimator = dealerprops.GetComponent<Animator>();
			animator.SetInteger(DealerType,iIdleState);
			if (dealerpropsanimator != null)
			{
				dealerpropsanimator.SetInteger(DealerType,iIdleState);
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
					// The next move is due 5 to 14 seconds later.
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
				// Puts the parameter back to idle while a move blends out, so it does not start
				// again.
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
		// Called from outside; the props are driven only when their animator was found in Start.
		animator.SetInteger(DealerType,(int)dealerMove);
		if (dealerpropsanimator != null)
		{
			dealerpropsanimator.SetInteger(DealerType,(int)dealerMove);
		}
	}
}
