/*
 * On click, debits a fixed test SKU variant through Billing.DebitUserBySKU, and DebitSkuStatus
 * reacts to the reply.
 */
using UnityEngine;

public class SamplePurchaseScript : MonoBehaviour {

	// Use this for initialization
	void Start () {
	}
	
	// Update is called once per frame
	void Update () {
	}
	
	void FBPurchaseStatus(FBRouter.FBStatusResponse fbCallStatus, FBRouter.FBErrorResponse fbErrorStatus)
	{
		Debug.LogWarning("response was " + fbCallStatus + " and " + fbErrorStatus);
	}
	
	/// <summary>
	/// An INSUFFICIENT_BALANCE reply starts BuyReals for the "FBReals100" offer with no result
	/// callback; BALANCE_UPDATED is only logged, and any other reply is ignored. sArgs is the SKU
	/// name echoed back.
	/// </summary>
	void DebitSkuStatus(string sReturn, string sArgs)
	{
		if (sReturn == Billing.INSUFFICIENT_BALANCE)
		{
			Debug.LogWarning("DebitUserBySKU failed!  Trying to get more Reals");
			StartCoroutine(Billing.BuyReals(this, "FBReals100", sArgs, null));
		}
		else if (sReturn == Billing.BALANCE_UPDATED)
		{
			Debug.LogWarning("purchase succeeded");
		}
	}


	void OnMouseDown()
	{
		Debug.LogWarning("in sample purchase " + System.DateTime.Now);

		string sShader = string.Empty;
		string sColor = "#FFFFFF";
		string sPattern = "cloth3";
		string sSKUName = string.Empty;

		StartCoroutine(Billing.DebitUserBySKU(sSKUName, sColor, sPattern, sShader, new Hotspot.ServerRequestCompleted(DebitSkuStatus), string.Empty));
	}
	
}
