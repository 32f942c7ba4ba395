/*
 * An NPC hairdresser first registers with the scene's GetServingPerson and waits for inventory
 * prices. After that it runs its service loop on the Photon master client. Every few seconds
 * Update checks for an assigned customer. While that customer stays seated and the hairdresser
 * stays on a serving point, it broadcasts cut or talk interactions over RPC; otherwise it moves to
 * another seat. When a seated customer of matching gender is the local player's avatar,
 * ProcessSittingCustomer opens the hair dialog and wires its callbacks, which send charges through
 * Billing into ChargeResults. bPromptingForHaircut and bProcessingCustomer mark an active session;
 * FullStopServingCustomer clears them and StopServingCustomer releases the customer.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class Hairdresser : MonoBehaviour
{
	/// <summary>
	/// Coroutine that polls each frame until the scene's GetServingPerson and its hairdressers list
	/// exist, then registers this hairdresser. It then waits for Inventory prices before building
	/// LocalSKUList. Registration happens once, because the outer loop ends as soon as
	/// getServingPerson is non-null; bInitialized is set only at the very end.
	/// </summary>
	IEnumerator Start()
	{
		UnityEngine.Random.seed = Animator.StringToHash(this.name) + (int)System.DateTime.Now.Ticks;
		sClassName = this.GetType().Name.ToLower();
		sunavi = this.GetComponent<SurrealNavAgent>();
		chatManager = new ChatManager();
		
		agent = this.GetComponent<NavMeshAgent>();
		animator = this.GetComponent<Animator>();
		
		// Sets the word that replaces #TAPORCLICK# in chat lines.
		if(SystemInfo.deviceType == DeviceType.Handheld)
			TapOrClick = "TAP";
		
		if(sunavi.bIsFemale == false)
			GAME_TITLE = "[Barber] ";

		while(getServingPerson == null)
		{
			getServingPerson = GetServingPerson.FindObjectOfType<GetServingPerson>();
			if(getServingPerson != null)
			{
				while(getServingPerson.hairdressers == null) yield return 0;
			}
			if(getServingPerson != null && getServingPerson.hairdressers != null)
				getServingPerson.hairdressers.Add(this);
			yield return 0;
		}

		while(Inventory.bPricesLoaded == false) yield return 0;
			
		foreach(Inventory.SKU sku in Inventory.skuHolder.skulist)
		{
			string SKUToUse = sku.SKUName;
			// Strips every ".null" segment, e.g. "hair.null.bob" becomes "hair.bob"; LocalSKUList
			// keeps skulist order so a list box choice index maps to the same SKU.
			while(SKUToUse.Contains(".null"))
				SKUToUse = SKUToUse.Replace(".null", string.Empty);
			LocalSKUList.Add(SKUToUse);
		}
		bInitialized = true;
	}
	
	/// <summary>
	/// Runs every frame but acts only on the Photon master client, after initialization, and once
	/// game time passes fTimeToDoSomething, so a single client drives the hairdresser's RPCs.
	/// </summary>
	private	void Update()
	{
		float t = Time.time;

		// The hairdresser counts as talking while its base-layer animator state is tagged
		// "hairdresser"; that flag picks both the next RPC action and its delay.
		AnimatorStateInfo info = animator.GetCurrentAnimatorStateInfo(0);
		bool isTalking = info.IsTag("hairdresser");

		if(t > fTimeToDoSomething && PhotonNetwork.isMasterClient && bInitialized)
		{
			// GetCustomer is asked only while no customer is held; a held customer stays until
			// StopServingCustomer clears it.
			if(sunaviCustomer == null)
				sunaviCustomer = getServingPerson.GetCustomer(sunavi);
			
			if(sunaviCustomer != null)
			{
				// An active dialog session or an NPC customer is serviced here; an idle player
				// customer takes the else branch.
				if(bProcessingCustomer || sunaviCustomer.bIsAnNPC)
				{
					// Serving stops if the customer's animator "sit" flag is false or if
					// IsOnServicePoint reports the hairdresser is off its point.
					if(sunaviCustomer.gameObject.GetComponent<Animator>().GetBool("sit") == false)
						StopServingCustomer();
					else if(IsOnServicePoint() == false)
						StopServingCustomer();
					else
					{
						string s = "Cut";
						if(isTalking == true)
							s = "Talk";
						Hotspot.Router.RPC("RequestNPCInteraction", PhotonTargets.All, new object[] { this.name, s, 0 });

						// Integer Random.Range excludes its upper bound, so talking waits 2 to 6
						// seconds and cutting 6 to 10; e.g. a roll of 4 while talking schedules
						// the next action at Time.time + 4.
						int iRand;
						if(isTalking == true)
							iRand = UnityEngine.Random.Range(2, 7);
						else
							iRand = UnityEngine.Random.Range(6, 11);	
						fTimeToDoSomething = Time.time + iRand;
					}
				}
				else
				{
					// Idle player customer who stood up while the hairdresser is in place releases
					// the hairdresser (one still walking to his chair is not released); either way
					// recheck in 5 seconds.
					if(bProcessingCustomer == false
					&& sunaviCustomer != null
					&& sunaviCustomer.gameObject.GetComponent<Animator>().GetBool("sit") == false
					&& sunaviCustomer.IsStanding()
					&& IsOnServicePoint())
						StopServingCustomer();
					fTimeToDoSomething = Time.time + 5;
				}
			}
		}
	}

	/// <summary>
	/// Returns a casual form of address drawn from MALE_GENDER or FEMALE_GENDER, used to fill
	/// #GENDER# in chat templates.
	/// </summary>
	private string RandomGenderWord(bool bIsFemale)
	{
		string sGender = bIsFemale ? "Miss" : "Mister";
		int iMaterial;
		if (bIsFemale == false)
		{
			iMaterial = UnityEngine.Random.Range(0, MALE_GENDER.Length - 1);
			sGender = MALE_GENDER[iMaterial];
		}
		else
		{
			iMaterial = UnityEngine.Random.Range(0, FEMALE_GENDER.Length - 1);
			sGender = FEMALE_GENDER[iMaterial];
		}
		return sGender;
	}
	
	/// <summary>
	/// Fills #PLAYER#, #GENDER# and #STORE# from the given avatar and the current level, then hands
	/// the text to the one-argument overload, which adds the title and #TAPORCLICK#. playerSunavi
	/// is read only when its tokens occur.
	/// </summary>
	public void AddGameChatMessage(string sMessage, SurrealNavAgent playerSunavi)
	{
		if(string.IsNullOrEmpty(sMessage) == false)
		{
			while(sMessage.Contains("#PLAYER#"))
				sMessage = sMessage.Replace("#PLAYER#", playerSunavi.name);
			
			// Replace swaps every occurrence at once, so all #GENDER# tokens in one message get
			// the same word.
			while(sMessage.Contains("#GENDER#"))
				sMessage = sMessage.Replace("#GENDER#", RandomGenderWord(playerSunavi.bIsFemale));
			
			while(sMessage.Contains("#STORE#"))
			{
				// Drops the first five characters of the level name and capitalizes the rest, e.g.
				// "storecutaways" becomes "Cutaways".
				string sStoreName = Application.loadedLevelName.Substring("store".Length);
				sStoreName = sStoreName.Substring(0, 1).ToUpper() + sStoreName.Substring(1);
				sMessage = sMessage.Replace("#STORE#", sStoreName);
			}
		}
		AddGameChatMessage(sMessage);
	}

	/// <summary>
	/// Prefixes GAME_TITLE, replaces #TAPORCLICK# with TapOrClick and adds the line to chatManager.
	/// Null or empty messages are ignored, as is any message sent before Start creates chatManager.
	/// </summary>
	public void AddGameChatMessage(string sMessage)
	{
		if(chatManager != null)
		{
			if(string.IsNullOrEmpty(sMessage) == false)
			{
				string sFinal = GAME_TITLE + sMessage;
				while (sFinal.Contains("#TAPORCLICK#"))
					sFinal = sFinal.Replace("#TAPORCLICK#", TapOrClick);
				chatManager.AddLine(sFinal);
			}
		}
	}
	
	/// <summary>
	/// Closes the hair dialog if one was opened and drops the customer, so Update asks GetCustomer
	/// again. It then broadcasts a move to the next free seat by its full hierarchy path, which
	/// every client can resolve. The session flags stay as they are; FullStopServingCustomer resets
	/// them.
	/// </summary>
	private void StopServingCustomer()
	{
		if(surrealHairDialog != null)
			surrealHairDialog.CloseTheRack();

		sunaviCustomer = null;
		Transform trNextSeat = getServingPerson.GetAvailableServingPersonSeat(sunavi);
		if(trNextSeat != null)
			Hotspot.Router.RPC("BroadcastGotoCollider", PhotonTargets.All, new object[] { GetPath(trNextSeat), sunavi.name });
	}
	
	/// <summary>
	/// Checks at each frame end until the prompt flag drops, then releases any customer still held.
	/// </summary>
	private IEnumerator HandleInitialHaircutRequest()
	{
		while(bPromptingForHaircut == true)
			yield return new WaitForEndOfFrame();
		
		if(sunaviCustomer != null)
			StopServingCustomer();
	}

	/// <summary>
	/// Message box callback for the gender mismatch notice; it only closes the box.
	/// </summary>
	private void CantGetServiceHereChoice(MessageBox.MessageBoxLevel mbLevel, string strKey, int iChoice, string EnteredText = null)
	{
		Surreal.CloseMessageBox(CantGetServiceHereChoice, mbLevel);
	}

	/// <summary>
	/// Builds an absolute path from the root, e.g. "Chair" under "Seats" under root "Salon" gives
	/// "/Salon/Seats/Chair".
	/// </summary>
	public string GetPath(Transform current)
	{
		if (current.parent == null)
			return "/" + current.name;
		return GetPath(current.parent) + "/" + current.name;
	}

	/// <summary>
	/// List box callback. Null choices mean cancel: a cancel line goes to the local player's avatar
	/// and the customer is released. Otherwise the first chosen index picks the SKU in LocalSKUList
	/// to charge. The list box closes in both cases.
	/// </summary>
	private void SelectedHaircut(string sKey, int iItemCount, int[] aiChoices)
	{
		if(aiChoices == null)
		{
			GameObject goBoss = GameObject.Find("Avatars/" + PhotonNetwork.player.name);
			if(goBoss != null)
				AddGameChatMessage(RandomOrderCanceledSentence(), goBoss.GetComponent<SurrealNavAgent>());
			StopServingCustomer();
		}
		else
			ChargeUser(LocalSKUList[aiChoices[0]]);
		Surreal.CloseListbox(SelectedHaircut);
	}

	/// <summary>
	/// Called for a sitting customer. An empty store gender serves everyone. Otherwise a customer
	/// of the other gender is refused: the message box appears only on that customer's own client,
	/// and the hairdresser moves to another seat.
	/// </summary>
	public void ProcessSittingCustomer(SurrealHairDialog surrealHair)
	{
		if(sunaviCustomer != null)
		{
			string sCustomerGender = sunaviCustomer.bIsFemale == true ? "f" : "m";
			string sStoreGender = Inventory.LoadedStoreGender();
			if(sStoreGender != string.Empty && sCustomerGender != sStoreGender)
			{
				if(sunaviCustomer == Hotspot.hotSunavi)
				{
					string sMessage = Application.loadedLevelName.Contains("rapunzel") 
						? HAIRDRESSER_RAPUNZEL_GENDER_MISMATCH_MESSAGEBOX_BODY 
						: HAIRDRESSER_CUTAWAYS_GENDER_MISMATCH_MESSAGEBOX_BODY;
					Surreal.ShowMessageBox(CantGetServiceHereChoice, HAIRDRESSER_GENDER_MISMATCH_MESSAGEBOX_TITLE, sMessage, sunaviCustomer.name, null, MessageBox.MessageBoxType.OK, MessageBox.MessageBoxLevel.Normal, MessageBox.MessageBoxIcon.Attention, null, "#736c40");
				}
				Transform trNextSeat = getServingPerson.GetAvailableServingPersonSeat(sunavi);
				if(trNextSeat != null)
					Hotspot.Router.RPC("BroadcastGotoCollider", PhotonTargets.All, new object[] { GetPath(trNextSeat), sunavi.name });
			}
			else
			{
				// For an accepted customer the Talk interaction is broadcast to everyone, but the
				// prompt and dialog run only for the local avatar and only when SKUs were loaded.
				Hotspot.Router.RPC("RequestNPCInteraction", PhotonTargets.All, new object[] { this.name, "Talk", 0 });
				if(LocalSKUList.Count > 0 && sunaviCustomer == Hotspot.hotSunavi)
				{
					AddGameChatMessage(RandomPromptOrderSentence(), sunaviCustomer);
					if(surrealHair != null)
					{
						// Setting both flags puts Update into its active-session branch, which
						// keeps the cut/talk cycle going while the customer sits.
						bPromptingForHaircut = true;
						bProcessingCustomer = true;
						surrealHair.fnCheckPurchase = HairCheckPurchaseCallback;
						surrealHair.fnPurchase = HairPurchaseCallback;
						surrealHair.fnSelect = HairStyleSelectionCallback;
						surrealHair.fnTry = HairStyleSectionTryCallback;
						surrealHair.fnNoAction = HairStyleNoActionCallback;
						surrealHair.OpenTheRack();
						surrealHairDialog = surrealHair;
					}
				}
			}
		}
	}

	/// <summary>
	/// Uses the first greeting for the level. In a "cutaways" level male customers get the welcome
	/// and female customers the redirect; elsewhere it is the reverse.
	/// </summary>
	private IEnumerator GoToAvatarWhenSuitable(SurrealNavAgent sunaviNewCustomer, bool bFirstTime, Transform trSeat)
	{
		string sGreeting = string.Empty;
		if(Application.loadedLevelName.ToLower().Contains("cutaways"))
		{
			if(sunaviNewCustomer.bIsFemale == false)
				sGreeting = HAIRDRESSER_CUTAWAYS_GENDER_MATCHES_GREETINGS[0];
			else
				sGreeting = HAIRDRESSER_CUTAWAYS_GENDER_MISMATCH_GREETINGS[0];
		}
		else
		{
			if(sunaviNewCustomer.bIsFemale == true)
				sGreeting = HAIRDRESSER_RAPUNZEL_GENDER_MATCHES_GREETINGS[0];
			else
				sGreeting = HAIRDRESSER_RAPUNZEL_GENDER_MISMATCH_GREETINGS[0];
		}

		if(sGreeting != string.Empty)
		{
			// First visit greets, waits 2 to 4 seconds, then walks to the customer unless she already
			// has one; later visits hand the customer straight to seat processing.
			if(bFirstTime == true)
			{
				AddGameChatMessage(sGreeting, sunaviNewCustomer);
				int iRand = UnityEngine.Random.Range(2, 5);
				yield return new WaitForSeconds(iRand);
				if(sunaviCustomer == null)
				{
					sunaviCustomer = sunaviNewCustomer;
					sunavi.GotoAvatar(0, sunaviNewCustomer.gameObject);
				}
			}
			else
			{
				// On later visits the customer is taken at once, replacing any held one.
				sunaviCustomer = sunaviNewCustomer;
				getServingPerson.ProcessCustomerHeadedToSeat(sunaviCustomer, trSeat);
			}
		}
	}

	/// <summary>
	/// Runs the greeting as a coroutine so its wait does not block the caller.
	/// </summary>
	public void GreetOurCustomer(SurrealNavAgent sunaviNewCustomer, bool bFirstTime, Transform trSeat)
	{
		StartCoroutine(GoToAvatarWhenSuitable(sunaviNewCustomer, bFirstTime, trSeat));
	}

	/// <summary>
	/// Debits the user by SKU; the overload below debits a given price instead. Both report through
	/// ChargeResults.
	/// </summary>
	public void ChargeUser(string HaircutSKU)
	{
		StartCoroutine(Billing.DebitUserBySKU(HaircutSKU, string.Empty, string.Empty, string.Empty, ChargeResults));
	}

	public void ChargeUser(string HaircutSKU, int iPrice)
	{
		StartCoroutine(Billing.DebitUserByAmount(iPrice, HaircutSKU, ChargeResults));
	}

	/// <summary>
	/// Insufficient-funds box callback. Choice 0 starts a Reals purchase that also reports to
	/// ChargeResults. Any other choice turns the hairdresser toward the local player's avatar,
	/// shows a long-wait idle, posts a funds line and ends the session.
	/// </summary>
	private void ProceedToBuy(MessageBox.MessageBoxLevel mbLevel, string strKey, int iChoice, string EnteredText = null)
	{
		Surreal.CloseMessageBox(ProceedToBuy, mbLevel);
		if(iChoice == 0)
			StartCoroutine(Billing.BuyReals(this, FBRouter.FBReals100, strKey, ChargeResults));
		else
		{
			GameObject goBoss = GameObject.Find("Avatars/" + PhotonNetwork.player.name);
			if (goBoss != null)
				sunavi.LookAt(goBoss, HumanBodyBones.Head, 0.5f, 0.5f);
			sunavi.MakeIdleExpression(SurrealNavAgent.IdleExpressions.idle_longwait);
			if (goBoss != null)
				AddGameChatMessage(RandomInsufficientFundsSentence(), goBoss.GetComponent<SurrealNavAgent>());
			FullStopServingCustomer();
		}
	}

	void testCalled()
	{
	}
	/// <summary>
	/// Billing status handler. Both failure statuses reopen the funds box with ProceedToBuy as its
	/// callback; a successful charge runs the pending dialog continuation.
	/// </summary>
	private void ChargeResults(string sReturn, string sArgs)
	{
		if(sReturn == Billing.INSUFFICIENT_BALANCE)
		{
            Debug.LogWarning("DebitUserBySKU failed!  Trying to get more Reals");
			Surreal.ShowMessageBox(ProceedToBuy, Billing.INSUFFICIENT_FUNDS_TITLE, Billing.INSUFFICIENT_FUNDS_MESSAGE, sArgs, null, MessageBox.MessageBoxType.Freeform, MessageBox.MessageBoxLevel.Confirm, MessageBox.MessageBoxIcon.Attention,
				Billing.INSUFFICIENT_FUNDS_BUTTON_TEXT, "#736c40"
				);
		}
		else if(sReturn == Billing.UNKNOWN_BILLING_ERROR)
		{
            Debug.LogWarning("DebitUserBySKU failed for unknown reason");
			Surreal.ShowMessageBox(ProceedToBuy, Billing.INSUFFICIENT_FUNDS_CANT_GET_BALANCE, Billing.INSUFFICIENT_FUNDS_MESSAGE, sArgs, null, MessageBox.MessageBoxType.Freeform, MessageBox.MessageBoxLevel.Confirm, MessageBox.MessageBoxIcon.Attention,
				Billing.INSUFFICIENT_FUNDS_BUTTON_TEXT, "#736c40"
				);
		}
		else if(sReturn == Billing.CHARGE_SUCCEEDED)
		{
			if(fnStyleCheckCallback != null)
				fnStyleCheckCallback();

			// Cleared so a later success cannot run the same continuation twice.
			fnStyleCheckCallback = null;
		}
		else if(sReturn == Billing.BALANCE_UPDATED)
		{
			FBRouter.FBCanvasPayResponse jsonResponse = new JsonFx.Json.JsonReader(sArgs).Deserialize<FBRouter.FBCanvasPayResponse>();
			// After a balance update the debit is retried by SKU, with sArgs passed as the SKU.
			ChargeUser(sArgs);
		}
	}

	/// <summary>
	/// Pending continuation from the dialog's purchase check, held until ChargeResults sees a
	/// successful charge; a second check before then replaces it.
	/// </summary>
	private SurrealHairDialog.HairStyleCheckPurchaseCallbackDelegate fnStyleCheckCallback;
	public void HairCheckPurchaseCallback(string strSKU, string strName, int iPrice, SurrealHairDialog.HairStyleCheckPurchaseCallbackDelegate AfterPurchaseCheck)
	{
		fnStyleCheckCallback = AfterPurchaseCheck;
		ChargeUser(strSKU, iPrice);
	}

	/// <summary>
	/// A finished purchase ends the session flags; the customer stays held until Update or a stop
	/// call releases it.
	/// </summary>
	public void HairPurchaseCallback(string strNewAvatarJson, string strSKU, string strName, int iPrice)
	{
		Debug.LogWarning("bought new hairstyle, new json is: " + strNewAvatarJson);
		bPromptingForHaircut = false;
		bProcessingCustomer = false;
	}

	/// <summary>
	/// Puts the style name into a catalog comment; #GENDER# is filled later by AddGameChatMessage,
	/// and templates without #STYLE# pass through unchanged.
	/// </summary>
	public void HairStyleSelectionCallback(string strSKU, string strName)
	{
		string sChat = RandomStyleSelectionCommentSentence();
		sChat = sChat.Replace("#STYLE#", strName);
		AddGameChatMessage(sChat, sunaviCustomer);
	}

	/// <summary>
	/// Without both an SKU and a name, a fixed keep-looking line is used; it has no #STYLE# token
	/// to replace.
	/// </summary>
	public void HairStyleSectionTryCallback(string strSKU, string strName)
	{
		string sChat = "OK, let's keep looking";
		if(strSKU != null && strName != null)
			sChat = RandomStyleSelectionCommentSentence();
		sChat = sChat.Replace("#STYLE#", strName);
		AddGameChatMessage(sChat, sunaviCustomer);
	}

	/// <summary>
	/// The dialog closed without action: a cancel line is posted if a customer is held, then the
	/// session ends.
	/// </summary>
	public void HairStyleNoActionCallback()
	{
		if(sunaviCustomer != null)
			AddGameChatMessage(RandomOrderCanceledSentence(), sunaviCustomer);
		FullStopServingCustomer();
	}

	/// <summary>
	/// Clears both session flags before releasing the customer, so Update leaves its active-session
	/// branch.
	/// </summary>
	private void FullStopServingCustomer()
	{
		bPromptingForHaircut = false;
		bProcessingCustomer = false;
		if(sunaviCustomer != null)
			StopServingCustomer();
	}

	public const string			HAIRDRESSER_INSTRUCTION = "Welcome to #STORE#.  If you'd like a haircut, please take a sit in any available chair, and we will be right with you.";
	public enum Haircuts { not_cutting, cutting }

	public Transform 			ServingPoint;
	protected NavMeshAgent 		agent;
	protected Animator 			animator;
	protected SurrealNavAgent 	sunavi;

	protected GameObject		goBeer;
	protected GameObject		goWhiskey;
	protected GameObject		goMartini;

	private ChatManager			chatManager;
	public SurrealNavAgent		sunaviCustomer;
	private SurrealHairDialog	surrealHairDialog;
	private	bool				bPromptingForHaircut = false;
	private	bool				bProcessingCustomer = false;
	/// <summary>
	/// No action happens before one second of game time.
	/// </summary>
	protected float 			fTimeToDoSomething = 1.0f;
	protected string 			sClassName = "role";
	protected string			sProps = "_props";

	/// <summary>
	/// Start switches this to "[Barber] " for a male hairdresser.
	/// </summary>
	public string				GAME_TITLE = "[Hairdresser] ";
	public string				TapOrClick = "CLICK";

	/// <summary>
	/// Per-store greeting arrays; only index 0 is read.
	/// </summary>
	private string[] HAIRDRESSER_CUTAWAYS_GENDER_MATCHES_GREETINGS = { 
		"Welcome to Cutaways.  Please take a sit in one of these chairs and we will be right with you." 
	};
	private string[] HAIRDRESSER_CUTAWAYS_GENDER_MISMATCH_GREETINGS = { 
        "Hi there.  You must be looking for Rapunzel?  They are across the hall on the second level, and they'll love to take care of you!"
	};
	private string HAIRDRESSER_GENDER_MISMATCH_MESSAGEBOX_TITLE = 
		"Sorry, Can't Cut Your Hair";
	private string HAIRDRESSER_CUTAWAYS_GENDER_MISMATCH_MESSAGEBOX_BODY = 
        "We're really not licensed to cut your hair here, but you're welcome to hang around.  Rapunzel is across the hall on the second level, check them out!";

	private string HAIRDRESSER_RAPUNZEL_GENDER_MISMATCH_MESSAGEBOX_BODY 		= 
        "We're really not licensed to cut your hair here, but you're welcome to hang around.  Cutaways is across the hall on the first level, check them out!";
	private string[] HAIRDRESSER_RAPUNZEL_GENDER_MATCHES_GREETINGS = {
		"Welcome to Rapunzel.  Please take a sit in one of these chairs and we will be right with you." 
	};
	private string[] HAIRDRESSER_RAPUNZEL_GENDER_MISMATCH_GREETINGS = { 
        "Hi there.  You must be looking for Cutaways?  They are across the hall on the first level, and they'll love to take care of you!"
	};

	/// <summary>
	/// The templates below carry #PLAYER#, #GENDER# and #STYLE# tokens, filled by
	/// AddGameChatMessage and the style callbacks.
	/// </summary>
	private string[] HAIRDRESSER_GREETINGS = { 
		"Hi there, #PLAYER#, what will it be today?"};
	private string[] HAIRDRESSER_ORDER_CANCELED_COMMENTS = {
		"No worries, #GENDER#, maybe next time..." 
	};
	private string[] HAIRDRESSER_INSUFFICIENT_FUNDS_COMMENTS = {
		"No worries, #GENDER#, If it were up to me...",
		"Sorry, management rules, you know how it is",
		"Gotta keep the boat afloat, you know what I'm saying?",
		"Can't mow the grass without a lawnmower, you know what I mean?",
		"The only thing free on this boat is the download!",
		"They run a tight ship, what can I tell you...",
		"Sorry, #GENDER#, we don't take short cuts",
		"Wanna have style, gotta pay for it, sorry...",
		"What can I tell you, #GENDER#, they run a tight ship...",
		"Gotta put gas in the engine for the car to go...",
		"Gotta put a quarter in the machine to get the gum, right?",
		"No dime in the jukebox, no music, #GENDER#"		
	};
	private string[] HAIRDRESSER_TAKE_ORDER_COMMENTS = { 
		"That's a great look for you, #GENDER#",
		"You got it, #GENDER#",
		"Excellent choice, #GENDER#!",
		"Looking good, #GENDER#"
		};
	private string[] HAIRDRESSER_CATALOG_COMMENTS = { 
		"A #STYLE#, nice, #GENDER#",
		"That might work, #GENDER#",
		"Adventurous, aren't we, #GENDER#?",
		"I like it, #GENDER#!"
		};
	private string[] HAIRDRESSER_DONE_COMMENTS = { 
		"All done, #GENDER#",
		"Looking good, #GENDER#!",
		"How do you like it, #GENDER#?",
		};
	private string[] HAIRDRESSER_IDLE_GESTURES_COMMENTS = { };
	private string[] HAIRDRESSER_SCORE_COMMENTS = { };
	
	private string[] MALE_GENDER = { "buddy", "pal", "dude", "Mister", "friend", "bro", "guy" };
	private string[] FEMALE_GENDER = { "gal", "girl", "Miss",  "lassy", "lass", "philly", "hon", "honey", "beautiful", "gorgeous" };

	/// <summary>
	/// Cleaned SKU names in Inventory order, indexed by list box choices.
	/// </summary>
	List<string>  LocalSKUList = new List<string>();
	private GetServingPerson getServingPerson;
	/// <summary>
	/// Set at the end of Start; until then Update does nothing.
	/// </summary>
	public bool bInitialized = false;
	
	/// <summary>
	/// Returns a template with its tokens still unfilled; the sibling helpers below do the same for
	/// their arrays.
	/// </summary>
	private string RandomPromptOrderSentence()
	{
		int iMaterial = UnityEngine.Random.Range(0, HAIRDRESSER_GREETINGS.Length - 1);
		return HAIRDRESSER_GREETINGS[iMaterial]; 
	}

	private string RandomStyleSelectionCommentSentence()
	{
		int iMaterial = UnityEngine.Random.Range (0, HAIRDRESSER_CATALOG_COMMENTS.Length - 1);
		return HAIRDRESSER_CATALOG_COMMENTS [iMaterial]; 
	}

	private string RandomOrderCanceledSentence()
	{
		int iMaterial = UnityEngine.Random.Range(0, HAIRDRESSER_ORDER_CANCELED_COMMENTS.Length - 1);
		return HAIRDRESSER_ORDER_CANCELED_COMMENTS[iMaterial]; 
	}

	private string RandomTakeOrderSentence()
	{
		int iMaterial = UnityEngine.Random.Range(0, HAIRDRESSER_TAKE_ORDER_COMMENTS.Length - 1);
		return HAIRDRESSER_TAKE_ORDER_COMMENTS[iMaterial]; 
	}

	private string RandomInsufficientFundsSentence()
	{
		int iMaterial = UnityEngine.Random.Range(0, HAIRDRESSER_INSUFFICIENT_FUNDS_COMMENTS.Length - 1);
		return HAIRDRESSER_INSUFFICIENT_FUNDS_COMMENTS[iMaterial]; 
	}

	/// <summary>
	/// Position is compared on X and Z only, within 0.2 units, so height is ignored. E.g. a point
	/// at (1, 0, 1) and a hairdresser at (1.1, 3, 1.1) are about 0.14 apart and pass. The first
	/// matching point ends the search.
	/// </summary>
	public bool IsOnServicePoint()
	{
		bool bIsOn = false;
		// Without a registered GetServingPerson the result is false.
		if(getServingPerson != null)
		{
			foreach(Transform t in getServingPerson.ServingPoints)
			{
				if(Vector2.Distance(new Vector2(t.position.x, t.position.z), new Vector2(this.transform.position.x, this.transform.position.z)) < 0.2f)
				{
					if(Mathf.Abs(t.rotation.y - this.transform.rotation.y) < 10)
					{
						bIsOn = true;
						break;
					}
				}
			}
		}
		return bIsOn;
	}

	/// <summary>
	/// Walks to the serving point whose name has iServicePoint as its segment after the first
	/// underscore, e.g. "Point_2" for 2, and reports arrival to
	/// getServingPerson.OnServingPointArrival. A name without that numeric segment makes the
	/// indexing or int.Parse throw, and a customer must be held because its game object is passed.
	/// </summary>
	public void GotoServicePoint(int iServicePoint)
	{
		if(getServingPerson != null)
		{
			foreach (Transform t in getServingPerson.ServingPoints)
			{
				string[] ns = t.name.Split(new char[] { '_' });
				if (int.Parse(ns[1]) == iServicePoint)
				{
					sunavi.GotoServingPoint(t.position, sunaviCustomer.gameObject, t.gameObject, getServingPerson.OnServingPointArrival, this);
					break;
				}
			}
		}
	}
}
