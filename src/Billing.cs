/*
 * Wraps calls to a remote billing web service as static Unity coroutines that callers run with
 * StartCoroutine. Each request method reads the access token and user ID from
 * FBRouter.fbAuth.authResponse. It skips the request when there is no auth response or the user ID
 * is empty, otherwise waits on a WWW request and logs any error, and most then hand the response
 * text to a Hotspot.ServerRequestCompleted callback. Each request method raises
 * Hotspot.bServerTalkInProgress while it runs and lowers it when done. BuyReals chains the steps:
 * GetPurchaseToken reports to SetLocalPurchaseToken, which stores the parsed token in
 * pPurchaseToken, and BuyReals then hands that token to FBRouter.FBBuy.
 */
using UnityEngine;
using System.Collections;
using JsonFx.Json;
using System.Collections.Generic;

public class Billing : MonoBehaviour {
	/// <summary>
	/// ServiceDomainURL and ServiceName are joined with "/" and an operation name to form every
	/// request URL below, so changing either redirects all billing calls.
	/// </summary>
	public static string ServiceDomainURL = "https://store-service.example/Billing";
	public static string ServiceName = "Billing.asmx";
	public static string INSUFFICIENT_FUNDS_TITLE = "Let's Get Reals";
	public static string INSUFFICIENT_FUNDS_MESSAGE = "You need more Reals to complete this purchase";
	public static string INSUFFICIENT_FUNDS_BUTTON_TEXT = "Buy More Reals,Cancel";
	public static string INSUFFICIENT_FUNDS_CANT_GET_BALANCE = "Unable to confirm your balance at this point, please try again later";
	public static string LEVEL_UPGRADE_REQUIRED = "Upgrade Required";
	public static string LEVEL_UPGRADE_REQUIRED_DETAIL = "Access to this level requires an upgrade.  Would you like to upgrade now?";
	/// <summary>
	/// Response codes compared with the raw response text of a debit call; SamplePurchaseScript
	/// treats INSUFFICIENT_BALANCE as the cue to buy more Reals and BALANCE_UPDATED as success.
	/// </summary>
	public static string INSUFFICIENT_BALANCE = "-1";
	public static string UNKNOWN_BILLING_ERROR = string.Empty;
	public static string BALANCE_UPDATED = "1";
	public static string CHARGE_SUCCEEDED = "0";
	/// <summary>
	/// Shape that SetLocalPurchaseToken deserializes the GetPurchaseToken response into; BuyReals
	/// sends Token on to the purchase call and, when Token is empty, reports Status back to its
	/// caller instead.
	/// </summary>
	public class PurchaseTokenClass
	{
		public string Status {get; set;}
		public string Token {get; set;}
		public string nonce {get; set;}
		public string AvatarName {get; set;}
		public string OfferName {get; set;}
		public string MerchantID {get; set;}
		public string BillingMethod {get; set;}
		public string PurchaseRequestDate {get; set;}
	}
	/// <summary>
	/// Shared static state written by SetLocalPurchaseToken and read by BuyReals, which clears it
	/// before each request so a token left from an earlier call is not read.
	/// </summary>
	public static PurchaseTokenClass pPurchaseToken;
	
	/// <summary>
	/// ActivitySummary pairs the current Balance with a list of ActivityDetail journal entries;
	/// every field starts non-null, so a summary with no entries has an empty list and zero
	/// balances.
	/// </summary>
	public class Statements
	{
		public class ActivityDetail
		{
			public string AvatarName = string.Empty;
			public int JournalEntryTransactionID;
			public string JournalEntryDate = string.Empty;
			public string JournalEntryType = string.Empty;
			public int JournalEntryAmount;
			public int PaymentTransactionID;
			public int SKUID;
			public string SKUName = string.Empty;
			public string ReasonCode = string.Empty;
		}
		public class Balance
		{
			public int RealsBalance;
			public int RewardPointsBalance;
			public string BalanceDate = string.Empty;
		}
		public class ActivitySummary
		{
			public Balance CurrentBalance = new Balance();
			public List<ActivityDetail>	ActivityDetails = new List<ActivityDetail>();
		}
	}

	// Use this for initialization
	void Start () {
	}
	
	// Update is called once per frame
	void Update () {
	}

	/// <summary>
	/// Logs the error code and message first, then the status and order ID of the purchase result.
	/// </summary>
	static void OurFBBuyCompleted(FBRouter.FBStatusResponse fbStatus, FBRouter.FBErrorResponse fbError)
	{
		Debug.LogWarning("FBStatus for buy error was " + fbError.error_code + " and " + fbError.error_message);
		Debug.LogWarning("FBStatus from buy was " + fbStatus.status + " for order " + fbStatus.order_id);
	}
	
	/// <summary>
	/// Callback for GetPurchaseToken that parses the response text into pPurchaseToken; an empty
	/// response leaves the field unchanged, which after BuyReals has cleared it means null.
	/// </summary>
	public static void SetLocalPurchaseToken(string sTokenValue, string sArgs)
	{
		if (sTokenValue != string.Empty)
		{
			JsonReader reader = new JsonReader(sTokenValue);
			pPurchaseToken = reader.Deserialize<PurchaseTokenClass>();
		}
	}

	/// <summary>
	/// Waiting on the nested coroutine lets GetPurchaseToken and its callback finish before the
	/// checks below. A token goes to FBRouter.FBBuy, which then reports to RequestResults. An empty
	/// token gives RequestResults(empty, Status). No token at all gives RequestResults(empty,
	/// "Unable to get purchase token").
	/// </summary>
	public static IEnumerator BuyReals(MonoBehaviour meme, string sOfferName, string SKUID, Hotspot.ServerRequestCompleted RequestResults)
	{
		// Cleared first so that an empty response, which SetLocalPurchaseToken leaves untouched,
		// is seen below as no token rather than a stale one.
		pPurchaseToken = null;
		yield return meme.StartCoroutine(GetPurchaseToken(sOfferName, SetLocalPurchaseToken));
		if (pPurchaseToken != null)
		{
			if (pPurchaseToken.Token != string.Empty)
			{

				Debug.LogWarning("Calling FBBuy for " + sOfferName + " at " + System.DateTime.Now);
				
				FBRouter.FBBuy(RequestResults,  sOfferName,  pPurchaseToken.Token);
			}
			else
			{
				if (RequestResults != null)
				{
					Debug.LogWarning("Empty Purchase Token for " + sOfferName + " at " + System.DateTime.Now);
					RequestResults(string.Empty, pPurchaseToken.Status);
				}

			}
		}
		else
		{
			if (RequestResults != null)
			{
				Debug.LogWarning("Unable to get purchase token for " + sOfferName + " at " + System.DateTime.Now);
				RequestResults(string.Empty, "Unable to get purchase token");
			}
		}
	}
	/// <summary>
	/// Sends both tokens to ProcessFBPayment along with the user's access token and ID; the
	/// response text is only logged, and there is no callback parameter.
	/// </summary>
	public static IEnumerator PostFBRealsPurchase(string SurrealPurchaseToken, string FBToken)
	{
		string sReturn = string.Empty;
		// Raised for the whole request and lowered at the end on every path, including when no
		// request is made because no user is signed in.
		Hotspot.bServerTalkInProgress = true;
		if (FBRouter.fbAuth.authResponse != null)
		{
			if (FBRouter.fbAuth.authResponse.userID != string.Empty)
			{
				string sURL = ServiceDomainURL + "/" + ServiceName + "/ProcessFBPayment?AuthToken=" + FBRouter.fbAuth.authResponse.accessToken + "&AvatarName=" + FBRouter.fbAuth.authResponse.userID;
				sURL += "&SurrealPurchaseToken=" + SurrealPurchaseToken + "&FBToken=" + FBToken;
				// Only the part before "?" is logged, which keeps the access token and the other
				// query values out of the log.
				Debug.LogWarning("URL1: " + sURL.Split('?')[0]);
				WWW w = new WWW(sURL);
				
				yield return w;
				
				if (w.error != null)
				{
					Debug.LogWarning("Error on PostFBRealsPurchase " + w.error);
				}
				
				if (w.text != string.Empty)
				{
					sReturn = w.text;
					Debug.LogWarning("PostFBRealsPurchase " + sReturn);
				}
			}
		}
		Hotspot.bServerTalkInProgress = false;
	}
	/// <summary>
	/// Requests a purchase token for OfferName with a fixed merchant ID and billing method. A
	/// non-null callback always runs, receiving OfferName and the response text, which is empty
	/// when there is no auth response, no user ID or no reply.
	/// </summary>
	public static IEnumerator GetPurchaseToken(string OfferName, Hotspot.ServerRequestCompleted RequestResults)
	{
		string sReturn = string.Empty;
		Hotspot.bServerTalkInProgress = true;

		if (FBRouter.fbAuth.authResponse != null)
		{
			if (FBRouter.fbAuth.authResponse.userID != string.Empty)
			{

				string sURL = ServiceDomainURL + "/" + ServiceName + "/GetPurchaseToken?AuthToken=" + FBRouter.fbAuth.authResponse.accessToken + "&AvatarName=" + FBRouter.fbAuth.authResponse.userID;
				sURL += "&OfferName="+OfferName+"&MerchantID=DemoMerchant&BillingMethod=FacebookCredits";

				Debug.LogWarning("URL1: " + sURL.Split('?')[0]);
				WWW w = new WWW(sURL);
				
				yield return w;
				
				if (w.error != null)
				{
					Debug.LogWarning("Error on GetPurchaseToken " + w.error);
				}
				
				if (w.text != string.Empty)
				{
					sReturn = w.text;
					Debug.LogWarning("GetPurchaseToken " + sReturn);
				}
			}
		}
		Hotspot.bServerTalkInProgress = false;
		
		if (RequestResults != null)
		{
			RequestResults(sReturn, OfferName);
		}

	}
	/// <summary>
	/// Returns ".null" for a null or empty part, otherwise the part itself. Example: SKUName "hat",
	/// color "#FFF", an empty pattern and a null shader build the key "hat.#FFF..null..null" in
	/// DebitUserBySKU.
	/// </summary>
	static string sKeyPart(string sPart)
	{
		string sReturn = string.Empty;
		
		if (sPart == null)
			sReturn += ".null";
		else if (sPart == string.Empty)
			sReturn += ".null";
		else
			sReturn += sPart;
		return sReturn;
	}
	
	/// <summary>
	/// Fetches the account activity summary; the callback gets the raw response text and an empty
	/// second argument, and gets empty text as well when no user is signed in.
	/// </summary>
	public static IEnumerator GetActivitySummary(Hotspot.ServerRequestCompleted RequestResults)
	{
		string sReturn = string.Empty;
		Hotspot.bServerTalkInProgress = true;
		
		if (FBRouter.fbAuth.authResponse != null)
		{
			if (FBRouter.fbAuth.authResponse.userID != string.Empty)
			{
				
				string sURL = ServiceDomainURL + "/" + ServiceName + "/GetActivitySummary?AuthToken=" + FBRouter.fbAuth.authResponse.accessToken + "&AvatarName=" + FBRouter.fbAuth.authResponse.userID;
				Debug.LogWarning("URL1: " + sURL.Split('?')[0]);
				WWW w = new WWW(sURL);
				
				yield return w;
				
				if (w.error != null)
				{
					Debug.LogWarning("Error on GetActivitySummary " + w.error);
				}
				
				if (w.text != string.Empty)
				{
					sReturn = w.text;
					Debug.Log("GetActivitySummary " + sReturn);
				}
			}
		}
		Hotspot.bServerTalkInProgress = false;
		
		if (RequestResults != null)
		{
			RequestResults(sReturn, string.Empty);
		}
		
	}
	/// <summary>
	/// Posts the debit for one SKU variant as form fields rather than a query string. SKUName and
	/// Color are URL-escaped before being added, while Pattern and Shader go in as given. The
	/// callback receives SKUName and the response text, which callers compare with
	/// INSUFFICIENT_BALANCE and BALANCE_UPDATED.
	/// </summary>
	public static IEnumerator DebitUserBySKU(string SKUName, string OurColor, string PatternName, string ShaderName, Hotspot.ServerRequestCompleted RequestResults, string SKUJson = "")
	{
		string sReturn = string.Empty;
		Hotspot.bServerTalkInProgress = true;
		
		if (FBRouter.fbAuth.authResponse != null)
		{
			if (FBRouter.fbAuth.authResponse.userID != string.Empty)
			{
				string SKUKey = SKUName + "." + sKeyPart(OurColor) + "." + sKeyPart(PatternName) + "." + sKeyPart(ShaderName);
				string sURL = ServiceDomainURL + "/" + ServiceName + "/DebitUserBySKU";
				
				// An empty SKUJson, the default, is replaced by the name of the loaded scene.
				if (SKUJson == string.Empty)
				{
					SKUJson = Application.loadedLevelName;
				}
				
				WWWForm form = new WWWForm();
				form.AddField("AuthToken", FBRouter.fbAuth.authResponse.accessToken);
				form.AddField("AvatarName", FBRouter.fbAuth.authResponse.userID);
				form.AddField("SKUName", WWW.EscapeURL(SKUName));
				form.AddField("Color", WWW.EscapeURL(OurColor));
				form.AddField("Pattern", PatternName);
				form.AddField("Shader", ShaderName);
				form.AddField("SKUJson", SKUJson);
				
				WWW w = new WWW(sURL,form);
				
				yield return w;
				
				if (w.error != null)
				{
					Debug.LogWarning("Error on DebitUserBySKU " + w.error);
				}
				
				if (w.text != string.Empty)
				{
					sReturn = w.text;
					Debug.Log("DebitUserBySKU " + sReturn);
				}
			}
		}
		Hotspot.bServerTalkInProgress = false;
		
		if (RequestResults != null)
		{
			RequestResults(sReturn, SKUName);
		}
		
	}
	/// <summary>
	/// Debits Reals with the reward-points debit fixed at 0. Example: iAmount 25 and sReason "tip"
	/// append "&amp;sRealsDebit=25&amp;sRewardPointsDebit=0&amp;sReason=tip". The callback gets the
	/// response text and sReason.
	/// </summary>
	public static IEnumerator DebitUserByAmount(int iAmount, string sReason, Hotspot.ServerRequestCompleted RequestResults)
	{
		string sReturn = string.Empty;
		Hotspot.bServerTalkInProgress = true;
		
		if (FBRouter.fbAuth.authResponse != null)
		{
			if (FBRouter.fbAuth.authResponse.userID != string.Empty)
			{
				string sURL = ServiceDomainURL + "/" + ServiceName + "/DebitUserByAmount?AuthToken=" + FBRouter.fbAuth.authResponse.accessToken + "&AvatarName=" + FBRouter.fbAuth.authResponse.userID;
				sURL += "&sRealsDebit="+iAmount.ToString()+"&sRewardPointsDebit=0" + "&sReason=" + sReason;
				
				Debug.LogWarning("URL1: " + sURL.Split('?')[0]);
				WWW w = new WWW(sURL);
				
				yield return w;
				
				if (w.error != null)
				{
					Debug.LogWarning("Error on DebitUserByAmount " + w.error);
				}
				
				if (w.text != string.Empty)
				{
					sReturn = w.text;
					Debug.Log("DebitUserByAmount " + sReturn);
				}
			}
		}
		Hotspot.bServerTalkInProgress = false;
		
		if (RequestResults != null)
		{
			RequestResults(sReturn, sReason);
		}
		
	}

}
