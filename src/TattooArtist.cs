/*
 * Runs a networked tattoo-artist NPC that greets customers, sells tattoos and applies them. Start
 * registers the artist with the scene's GetServingPerson, waits for inventory prices and copies
 * the SKU names into LocalSKUList. Update, on the master client only, periodically broadcasts idle
 * Talk/Tattoo interactions while a customer is assigned. ProcessSittingCustomer opens a
 * SurrealTattooDialog wired to this class's callbacks. A purchase check calls ChargeUser, Billing
 * reports to ChargeResults, and a successful charge runs OnChange and then
 * AddTattooWhenCustomerLyingDown, which poses the customer, swaps the texture and ends service.
 * sunaviCustomer, bPromptingForTattoo, bProcessingCustomer and fnStyleCheckCallback are the state
 * these steps share.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using static Hotspot;
using JsonFx.Json;

public class TattooArtist : MonoBehaviour {

	/// <summary>
	/// First-visit chat line, which GoToAvatarWhenSuitable sends through AddGameChatMessage before
	/// the artist walks over.
	/// </summary>
	public const string TATTOOARTIST_INSTRUCTION = "Welcome to Tohu.  Getting ink done?  Grab one of these couches and we'll be right with you...";

	public Transform ServingPoint;
	protected NavMeshAgent agent;
	protected Animator animator;
	protected SurrealNavAgent sunavi;
	protected GameObject goBeer;
	protected GameObject goWhiskey;
	protected GameObject goMartini;
	private ChatManager chatManager;

	/// <summary>
	/// Customer being served; null means none. Update fills it from GetServingPerson.GetCustomer,
	/// and StopServingCustomer clears it.
	/// </summary>
	public SurrealNavAgent sunaviCustomer;
	/// <summary>
	/// True while the tattoo dialog is open. OnChange, TattooLocation, TattooPurchaseCallback and
	/// FullStopServingCustomer reset it, and HandleInitialTattooRequest waits for it to go false.
	/// </summary>
	private bool bPromptingForTattoo = false;
	/// <summary>
	/// When set, Update plays idle interactions for a player customer as well as for an NPC;
	/// FullStopServingCustomer and TattooPurchaseCallback clear it.
	/// </summary>
	private bool bProcessingCustomer = false;

	/// <summary>
	/// Time.time after which Update may act next; each action pushes it a few seconds ahead.
	/// </summary>
	protected float fTimeToDoSomething = 1.0f;
	protected string sClassName = "role", sProps = "_props";
	private GetServingPerson getServingPerson;
	/// <summary>
	/// Set at the end of Start; Update does nothing before then, so getServingPerson and
	/// LocalSKUList are ready when it runs.
	/// </summary>
	public bool bInitialized = false;

	public string GAME_TITLE = "[TattooArtist] ";
	public string TapOrClick = "CLICK";

	/// <summary>
	/// #PLAYER# and #GENDER# are replaced by AddGameChatMessage(string, SurrealNavAgent).
	/// </summary>
	private string[] TATTOOARTIST_GREETINGS = {
		"Hi there, #PLAYER#, what are we doing today?",
		"Getting ink done, #GENDER#?",
		"Now, that's what I call a canvas! What'll be?"
	};

	private string[] TATTOOARTIST_ORDER_CANCELED_COMMENTS = {
		"No worries, #GENDER#, maybe next time..."
	};

	private string[] TATTOOARTIST_INSUFFICIENT_FUNDS_COMMENTS = {
		"No worries, #GENDER#, If it were up to me...",
		"Sorry, management rules, you know how it is",
		"Gotta keep the boat afloat, you know what I'm saying?",
		"Can't mow the grass without a lawnmower, you know what I mean?",
		"The only thing free on this boat is the download!",
		"They run a tight ship, what can I tell you...",
		"Sorry, #GENDER#, we don't take short cuts",
		"If the ink well is dry...",
		"What can I tell you, #GENDER#, they run a tight ship...",
		"Gotta put gas in the engine for the car to go...",
		"Gotta put a quarter in the machine to get the gum, right?",
		"Well, no ink, at least no regrets, right #GENDER#?"
	};

	private string[] TATTOOARTIST_TAKE_ORDER_COMMENTS = {
		"That's a nice tat, #GENDER#",
		"Righteous, #GENDER#",
		"Indelible, #GENDER#!",
		"This one's gonna hurt, #GENDER#..."
	};

	/// <summary>
	/// #STYLE# is replaced with the chosen style name by the selection callbacks before the gender
	/// token is filled.
	/// </summary>
	private string[] TATTOOARTIST_CATALOG_COMMENTS = {
		"A #STYLE#, nice, #GENDER#",
		"That might work, #GENDER#",
		"Adventurous, aren't we, #GENDER#?",
		"I like it, #GENDER#!"
	};

	private string[] TATTOOARTIST_DONE_COMMENTS = {
		"You're illustrated, #GENDER#",
		"Jumps off the skin, #GENDER#!",
		"How do you like it, #GENDER#?"
	};

	private string[] TATTOOARTIST_IDLE_GESTURES_COMMENTS = {};

	private string[] TATTOOARTIST_SCORE_COMMENTS = {
	};

	private string[] MALE_GENDER = new string[] { "buddy", "pal", "dude", "Mister", "friend", "bro", "guy" };
	private string[] FEMALE_GENDER = new string[] { "gal", "girl", "Miss", "lassy", "lass", "philly", "hon", "honey", "beautiful", "gorgeous" };
	/// <summary>
	/// Same order as Inventory.skuHolder.skulist, so SelectedTattoo can index it by the position
	/// chosen in a list box.
	/// </summary>
	private List<string> LocalSKUList = new List<string>();

	// Use this for initialization
	IEnumerator Start() {

		// Adding the name hash to the tick count gives each artist a different random stream.
		UnityEngine.Random.seed = Animator.StringToHash(name) + (int)System.DateTime.Now.Ticks;

		sClassName = GetType().Name.ToLower();

		sunavi = GetComponent<SurrealNavAgent>();
		chatManager = new ChatManager();

		agent = GetComponent<NavMeshAgent>();
		animator = GetComponent<Animator>();

		// TapOrClick replaces the #TAPORCLICK# token in chat lines.
		if (SystemInfo.deviceType == DeviceType.Handheld) {
			TapOrClick = "TAP";
		}

		// Polls once per frame until a GetServingPerson exists, then waits for its hairdressers
		// list before joining tattooartists, so registration happens once.
		while (getServingPerson == null) {
			getServingPerson = FindObjectOfType(typeof(GetServingPerson)) as GetServingPerson;
			if (getServingPerson != null) {
				while (getServingPerson.hairdressers == null) {
					yield return 0;
				}
			}

			if (getServingPerson != null && getServingPerson.tattooartists != null) {
				getServingPerson.tattooartists.Add(this);
			}
			yield return 0;
		}

		// skulist is read only after prices are loaded.
		while (!Inventory.bPricesLoaded) {
			yield return 0;
		}

		foreach (Inventory.SKU sku in Inventory.skuHolder.skulist) {
			string SKUToUse = sku.SKUName;
			// Removes every ".null" segment; for example "ink.null.7" becomes "ink.7".
			while (SKUToUse.Contains(".null")) {
				SKUToUse = SKUToUse.Replace(".null", string.Empty);
			}
			LocalSKUList.Add(SKUToUse);
		}

		bInitialized = true;
	}

	string RandomOrderCanceledSentence() {
		int iRand = UnityEngine.Random.Range(0, TATTOOARTIST_ORDER_CANCELED_COMMENTS.Length - 1);
		return TATTOOARTIST_ORDER_CANCELED_COMMENTS[iRand];
	}

	string RandomTakeOrderSentence() {
		int iRand = UnityEngine.Random.Range(0, TATTOOARTIST_TAKE_ORDER_COMMENTS.Length - 1);
		return TATTOOARTIST_TAKE_ORDER_COMMENTS[iRand];
	}

	string RandomPromptOrderSentence() {
		int iRand = UnityEngine.Random.Range(0, TATTOOARTIST_GREETINGS.Length - 1);
		return TATTOOARTIST_GREETINGS[iRand];
	}

	string RandomStyleSelectionCommentSentence() {
		int iRand = UnityEngine.Random.Range(0, TATTOOARTIST_CATALOG_COMMENTS.Length - 1);
		return TATTOOARTIST_CATALOG_COMMENTS[iRand];
	}

	string RandomInsufficientFundsSentence() {
		int iRand = UnityEngine.Random.Range(0, TATTOOARTIST_INSUFFICIENT_FUNDS_COMMENTS.Length - 1);
		return TATTOOARTIST_INSUFFICIENT_FUNDS_COMMENTS[iRand];
	}

	/// <summary>
	/// A serving point's number is the part of its name after the first underscore, so "Point_2"
	/// matches 2. int.Parse throws if that part is missing or not numeric. Only the first match is
	/// used.
	/// </summary>
	public void GotoServicePoint(int iServicePoint) {
		if (getServingPerson != null) {
			foreach (Transform tr in getServingPerson.ServingPoints) {
				string[] strElems = tr.name.Split('_');
				int iMgrNum = int.Parse(strElems[1]);
				if (iMgrNum == iServicePoint) {
					sunavi.GotoServingPoint(tr.position, sunaviCustomer.gameObject, tr.gameObject, getServingPerson.OnServingPointArrival, this);
					break;
				}
			}
		}
	}

	void Update() {

		float ftime = Time.time;

		AnimatorStateInfo astateinfo = animator.GetCurrentAnimatorStateInfo(0);
		// A tag on layer 0 tells whether the artist is currently in a tattooing animation.
		bool bTatting = astateinfo.IsTag("tattooing");

		// Only the master client drives the NPC, so interactions are broadcast once for everyone.
		if (ftime > fTimeToDoSomething && PhotonNetwork.isMasterClient && bInitialized) {

			if (sunaviCustomer == null) {
				sunaviCustomer = getServingPerson.GetCustomer(sunavi);
			}

			if (sunaviCustomer != null) {
				if (bProcessingCustomer || sunaviCustomer.bIsAnNPC) {
					// Alternates behaviour. While tattooing it asks for Talk and waits 2–6 s;
					// otherwise it asks for Tattoo and waits 6–10 s. The integer Range excludes
					// its upper bound.
					string strIdleBehavior = (bTatting) ? "Talk" : "Tattoo";
					Router.RPC("RequestNPCInteraction", PhotonTargets.All, name, strIdleBehavior, 0);
					// Reseeds from the name hash or double that hash, chosen by tick parity.
					UnityEngine.Random.seed = (System.DateTime.Now.Ticks % 2 == 0) ? Animator.StringToHash(name) : Animator.StringToHash(name) * 2;
					int iRand = bTatting ? UnityEngine.Random.Range(2, 7) : UnityEngine.Random.Range(6, 11);
					fTimeToDoSomething = Time.time + iRand;
				}
				else {
					// A player customer not yet in process is checked again after 4 or 5 seconds.
					UnityEngine.Random.seed = (System.DateTime.Now.Ticks % 2 == 0) ? Animator.StringToHash(name) : Animator.StringToHash(name) * 2;
					int iRand = UnityEngine.Random.Range(4, 6);
					fTimeToDoSomething = Time.time + iRand;
				}
			}
		}
	}

	string RandomGenderWord(bool bIsFemale) {
		string gender = (bIsFemale) ? "Miss" : "Mister";

		if (bIsFemale == false) {
			int iMaleRand = UnityEngine.Random.Range(0, MALE_GENDER.Length - 1);
			gender = MALE_GENDER[iMaleRand];
		}
		else {
			int iFemaleRand = UnityEngine.Random.Range(0, FEMALE_GENDER.Length - 1);
			gender = FEMALE_GENDER[iFemaleRand];
		}
		return gender;
	}

	/// <summary>
	/// Fills placeholders, then passes the result to the plain overload, which drops empty or null
	/// text. Replace swaps every occurrence at once, so all #GENDER# tokens in one message get the
	/// same word.
	/// </summary>
	public void AddGameChatMessage(string sMessage, SurrealNavAgent playerSunavi) {
		if (sMessage != string.Empty && sMessage != null) {
			while (sMessage.Contains("#PLAYER#")) {
				sMessage = sMessage.Replace("#PLAYER#", playerSunavi.name);
			}

			while (sMessage.Contains("#GENDER#")) {
				string sGender = (playerSunavi != null) ? RandomGenderWord(playerSunavi.bIsFemale) : "friend";
				sMessage = sMessage.Replace("#GENDER#", sGender);
			}

			while (sMessage.Contains("#STORE#")) {
				// Drops the first five characters, meant to be the "store" prefix, and capitalises
				// the rest; "storeink" becomes "Ink".
				string flname = Application.loadedLevelName.Substring("store".Length);
				flname = flname.Substring(0, 1).ToUpper() + flname.Substring(1);
				sMessage = sMessage.Replace("#STORE#", flname);
			}
		}
		AddGameChatMessage(sMessage);
	}

	public void AddGameChatMessage(string sMessage) {
		if (chatManager != null && sMessage != string.Empty && sMessage != null) {

			// The title prefix goes on before #TAPORCLICK# is substituted.
			string sLine = GAME_TITLE + sMessage;

			while (sLine.Contains("#TAPORCLICK#")) {
				sLine = sLine.Replace("#TAPORCLICK#", TapOrClick);
			}

			chatManager.AddLine(sLine);
		}
	}

	/// <summary>
	/// Frees the customer slot and sends the artist, on every client, to a free seat addressed by
	/// its full hierarchy path.
	/// </summary>
	void StopServingCustomer() {
		sunaviCustomer = null;
		Transform trSeat = getServingPerson.GetAvailableServingPersonSeat(sunavi);
		if (trSeat != null) {
			Router.RPC("BroadcastGotoCollider", PhotonTargets.All, GetPath(trSeat), sunavi.name);
		}
	}

	/// <summary>
	/// Waits for the dialog to close, then polls once a second until the customer's tattoosit
	/// parameter is 0 before releasing them.
	/// </summary>
	IEnumerator HandleInitialTattooRequest() {
		while (bPromptingForTattoo == true) {
			yield return new WaitForEndOfFrame();
		}

		if (sunaviCustomer != null) {
			Animator anim = sunaviCustomer.GetComponent<Animator>();
			while (anim.GetInteger("tattoosit") != 0) {
				yield return new WaitForSeconds(1.0f);
			}
			StopServingCustomer();
		}
	}

	void CantGetServiceHereChoice(MessageBox.MessageBoxLevel mbLevel, string strKey, int iChoice, string EnteredText = null) {
		Surreal.CloseMessageBox(CantGetServiceHereChoice, mbLevel);
	}

	/// <summary>
	/// Builds a path from the root, for example "/Shop/Seat1", so other clients can find the same
	/// transform.
	/// </summary>
	public string GetPath(Transform current) {
		if (current.parent == null)
			return "/" + current.name;
		return GetPath(current.parent) + "/" + current.name;
	}

	/// <summary>
	/// List-box callback. A null choice array means cancel; otherwise the first chosen index
	/// selects the SKU to charge.
	/// </summary>
	void SelectedTattoo(string strKey, int iItemCount, int[] aiChoices) {
		if (aiChoices != null) {
			Debug.LogWarning("got " + iItemCount + " and " + aiChoices.Length);
			ChargeUser(LocalSKUList[aiChoices[0]]);
		}
		else {
			GameObject go = GameObject.Find("Avatars/" + PhotonNetwork.player.name);
			if (go != null) {
				AddGameChatMessage(RandomOrderCanceledSentence(), go.GetComponent<SurrealNavAgent>());
			}
			StopServingCustomer();
		}
		Surreal.CloseListbox(SelectedTattoo);
	}

	/// <summary>
	/// A tattoosit value of 0 means the customer is not in a tattoo pose, so the artist talks and
	/// may open the dialog. Any other value resets their pose and ends service.
	/// </summary>
	public void ProcessSittingCustomer(SurrealTattooDialog surrealTattoo) {
		if (sunaviCustomer != null) {
			Animator anim = sunaviCustomer.GetComponent<Animator>();

			if (anim.GetInteger("tattoosit") == 0) {
				Router.RPC("RequestNPCInteraction", PhotonTargets.All, name, "Talk", 0);

				// Only the local player's own avatar gets the dialog, and only once SKUs are
				// loaded.
				if (LocalSKUList.Count > 0 && sunaviCustomer == Hotspot.hotSunavi) {

					AddGameChatMessage(RandomPromptOrderSentence(), sunaviCustomer);

					if (surrealTattoo != null) {
						bPromptingForTattoo = true;
						Debug.LogWarning("Prompt set to TRUE at " + DateTime.Now);
						surrealTattoo.fnCheckPurchase = TattooCheckPurchaseCallback;
						surrealTattoo.fnPurchase = TattooPurchaseCallback;
						surrealTattoo.fnSelect = TattooStyleSelectionCallback;
						surrealTattoo.fnTry = TattooStyleSectionTryCallback;
						surrealTattoo.fnNoAction = TattooStyleNoActionCallback;
						surrealTattoo.OpenTheRack(null);
					}
				}
			}
			else {
				sunaviCustomer.MakeTattooMove(SurrealNavAgent.TattooSit.no_tattoo, null);
				StopServingCustomer();
			}
		}
	}

	/// <summary>
	/// On the first visit it posts the instruction, waits 2–4 s and walks to the avatar. Later
	/// visits hand the customer and seat to GetServingPerson.ProcessCustomerHeadedToSeat.
	/// </summary>
	private IEnumerator GoToAvatarWhenSuitable(SurrealNavAgent sunaviNewCustomer, bool bFirstTime, Transform trSeat) {
		string sGreeting = TATTOOARTIST_INSTRUCTION;

		if (sGreeting != string.Empty) {
			if (bFirstTime) {
				AddGameChatMessage(sGreeting, sunaviNewCustomer);
				UnityEngine.Random.seed = (int)System.DateTime.Now.Ticks;
				int iRand = UnityEngine.Random.Range(2, 5);

				yield return new WaitForSeconds(iRand);
			}

			// The customer is recorded only after the wait, so Update does not start interactions
			// during it.
			sunaviCustomer = sunaviNewCustomer;
			if (bFirstTime) {
				Debug.LogWarning(sunavi.name + " headed out to " + sunaviNewCustomer.name);
				sunavi.GotoAvatar(0, sunaviNewCustomer.gameObject);
			}
			else {
				Debug.LogWarning(sunavi.name + " headed out to ProcessCustomerHead " + sunaviNewCustomer.name);
				getServingPerson.ProcessCustomerHeadedToSeat(sunaviCustomer, trSeat);
			}
		}
	}

	public void GreetOurCustomer(SurrealNavAgent sunaviNewCustomer, bool bFirstTime, Transform trSeat) {
		StartCoroutine(GoToAvatarWhenSuitable(sunaviNewCustomer, bFirstTime, trSeat));
	}

	public void ChargeUser(string TattooSKU) {

		// The tattoo record carries a colour of "#000000" and the SKU as its type. Its JSON goes
		// to DebitUserBySKU, which reports to ChargeResults.
		AvatarDetails.Tattoo tat = new AvatarDetails.Tattoo();
		tat.c = "#000000";
		tat.t = TattooSKU;
		string strJson = JsonWriter.Serialize(tat);

		StartCoroutine(Billing.DebitUserBySKU(TattooSKU, string.Empty, string.Empty, string.Empty, ChargeResults, strJson));
	}

	public void ChargeUser(string TattooSKU, int iPrice) {
		StartCoroutine(Billing.DebitUserByAmount(iPrice, TattooSKU, ChargeResults));
	}

	/// <summary>
	/// Choice 0 buys more Reals, with the SKU carried in strKey. Any other choice ends service
	/// with a comment.
	/// </summary>
	void ProceedToBuy(MessageBox.MessageBoxLevel mbLevel, string strKey, int iChoice, string EnteredText = null) {
		// The box is closed before branching, so both choices leave it dismissed.
		Surreal.CloseMessageBox(ProceedToBuy, mbLevel);

		if (iChoice == 0) {
			// ChargeResults receives the outcome, and its BALANCE_UPDATED branch charges the sArgs
			// SKU again.
			StartCoroutine(Billing.BuyReals(this, FBRouter.FBReals100, strKey, ChargeResults));
		}
		else {
			GameObject go = GameObject.Find("Avatars/" + PhotonNetwork.player.name);
			if (go != null) {
				sunavi.LookAt(go, HumanBodyBones.Head, 0.5f, 0.5f);
			}
			sunavi.MakeIdleExpression(SurrealNavAgent.IdleExpressions.idle_longwait);
			if (go != null) {
				AddGameChatMessage(RandomInsufficientFundsSentence(), go.GetComponent<SurrealNavAgent>());
			}
			FullStopServingCustomer();
		}
	}

	/// <summary>
	/// Polls each frame until the customer's animator reaches the tattoo pose, starts the artist's
	/// Tattoo interaction, and after more than 1 s applies the texture. It runs the stored purchase
	/// check once, then clears it. A null customer ends the loop at once and skips to the wrap-up.
	/// </summary>
	IEnumerator AddTattooWhenCustomerLyingDown(string sArgs) {
		bool bTattooingStarted = false;
		float fTimeStarted = Time.time;
		while (true) {
			if (sunaviCustomer == null) {
				break;
			}

			AnimatorStateInfo astate = sunaviCustomer.animator.GetCurrentAnimatorStateInfo(0);
			if (astate.IsTag("LocomotionComplete.tattoo") && !bTattooingStarted) {
				bTattooingStarted = true;
				fTimeStarted = Time.time;
				Router.RPC("RequestNPCInteraction", PhotonTargets.All, name, "Tattoo", 0);
			}
			else if (bTattooingStarted && (Time.time - fTimeStarted) > 1.0f) {
				if (fnStyleCheckCallback != null) {
					fnStyleCheckCallback();
				}
				ChangeFeature("tattoo", sArgs);
				fnStyleCheckCallback = null;
				break;
			}
			yield return new WaitForEndOfFrame();
		}

		// Wait a couple seconds just to look at it
		yield return new WaitForSeconds(2.0f);
		Router.RPC("RequestNPCInteraction", PhotonTargets.All, name, "Talk", 0);
		if (sunaviCustomer != null) {
			sunaviCustomer.MakeTattooMove(SurrealNavAgent.TattooSit.no_tattoo, transform);

			while (true) {
				if (sunaviCustomer.IsAnimatorLocomotionComplete()) {
					break;
				}
				else {
					yield return new WaitForEndOfFrame();
				}
			}
		}
		Router.RPC("BroadcastAddChangingAura", PhotonTargets.All, string.Empty, 1.0f, Surreal.SceneDressCode);

		FullStopServingCustomer();
	}

	/// <summary>
	/// The final character picks the pose: a choice ending in "7" or "8", such as "ink.7", lies on
	/// the back, and any other lies on the front. Because the pose is never no_tattoo,
	/// bPromptingForTattoo ends up false.
	/// </summary>
	IEnumerator OnChange(string sChoice, float fWait) {
		yield return new WaitForSeconds(fWait);

		SurrealNavAgent.TattooSit whichSit = SurrealNavAgent.TattooSit.no_tattoo;

		if (sChoice.EndsWith("7") || sChoice.EndsWith("8")) {
			whichSit = SurrealNavAgent.TattooSit.tattooonback;
		}
		else {
			whichSit = SurrealNavAgent.TattooSit.tattooonfront;
		}

		if (sunaviCustomer != null) {
			sunaviCustomer.MakeTattooMove(whichSit, transform);
		}

		// Started whether or not a customer is present; that coroutine handles the null case.
		StartCoroutine(AddTattooWhenCustomerLyingDown(sChoice));

		bPromptingForTattoo = (whichSit == SurrealNavAgent.TattooSit.no_tattoo);
		Debug.LogWarning("Prompting for tattoo was " + bPromptingForTattoo + " at " + DateTime.Now);
	}

	/// <summary>
	/// Choice 0 is front and 1 is back. Any other choice sends no_tattoo and leaves
	/// bPromptingForTattoo true.
	/// </summary>
	void TattooLocation(MessageBox.MessageBoxLevel mbLevel, string strKey, int iChoice, string EnteredText = null) {
		Surreal.CloseMessageBox(TattooLocation, mbLevel);

		SurrealNavAgent.TattooSit whichSit = SurrealNavAgent.TattooSit.no_tattoo;

		if (iChoice == 0) {
			whichSit = SurrealNavAgent.TattooSit.tattooonfront;
		}
		else if (iChoice == 1) {
			whichSit = SurrealNavAgent.TattooSit.tattooonback;
		}

		sunaviCustomer.MakeTattooMove(whichSit, transform);

		bPromptingForTattoo = (whichSit == SurrealNavAgent.TattooSit.no_tattoo);
	}

	/// <summary>
	/// Dispatches on Billing's result string. Both failure kinds offer the buy-more box with the
	/// SKU as its key. Success comments, broadcasts a private aura and starts OnChange after 1 s.
	/// BALANCE_UPDATED retries the charge, and other results are ignored.
	/// </summary>
	void ChargeResults(string sReturn, string sArgs) {
		if (sReturn == Billing.INSUFFICIENT_BALANCE) {
			Debug.LogWarning("DebitUserBySKU failed!  Trying to get more Reals");
			Surreal.ShowMessageBox(ProceedToBuy, Billing.INSUFFICIENT_FUNDS_TITLE, Billing.INSUFFICIENT_FUNDS_MESSAGE, sArgs, null, MessageBox.MessageBoxType.Freeform, MessageBox.MessageBoxLevel.Confirm, MessageBox.MessageBoxIcon.Attention
				, Billing.INSUFFICIENT_FUNDS_BUTTON_TEXT, "#736c40", null);
		}
		else if (sReturn == Billing.UNKNOWN_BILLING_ERROR) {
			Debug.LogWarning("DebitUserBySKU failed for unknown reason");
			Surreal.ShowMessageBox(ProceedToBuy, Billing.INSUFFICIENT_FUNDS_CANT_GET_BALANCE, Billing.INSUFFICIENT_FUNDS_MESSAGE, sArgs, null, MessageBox.MessageBoxType.Freeform, MessageBox.MessageBoxLevel.Confirm, MessageBox.MessageBoxIcon.Attention
				, Billing.INSUFFICIENT_FUNDS_BUTTON_TEXT, "#736c40", null);
		}
		else if (sReturn == Billing.CHARGE_SUCCEEDED) {
			AddGameChatMessage(RandomTakeOrderSentence(), Hotspot.hotSunavi);

			Router.RPC("BroadcastAddChangingAura", PhotonTargets.All, string.Empty, 1.0f, "private");
			StartCoroutine(OnChange(sArgs, 1.0f));
		}
		else if (sReturn == Billing.BALANCE_UPDATED) {
			ChargeUser(sArgs);
		}
	}

	/// <summary>
	/// Dialog hook stored at purchase check and called once the tattoo texture is applied.
	/// </summary>
	SurrealTattooDialog.TattooStyleCheckPurchaseCallbackDelegate fnStyleCheckCallback;
	public void TattooCheckPurchaseCallback(string strSKU, string strName, int iPrice, SurrealTattooDialog.TattooStyleCheckPurchaseCallbackDelegate AfterPurchaseCheck) {
		fnStyleCheckCallback = AfterPurchaseCheck;
		ChargeUser(strSKU);
	}

	public void TattooPurchaseCallback(string strNewAvatarJson, string strSKU, string strName, int iPrice) {
		Debug.LogError("bought new tattoo, new json is: " + strNewAvatarJson);
		bPromptingForTattoo = false;
		bProcessingCustomer = false;
	}

	public void TattooStyleSelectionCallback(string strSKU, string strName) {
		string sSentence = RandomStyleSelectionCommentSentence();
		sSentence = sSentence.Replace("#STYLE#", strName);
		AddGameChatMessage(sSentence, sunaviCustomer);
	}

	public void TattooStyleSectionTryCallback(string strSKU, string strName) {
		// Used when no style is given; "#STYLE#" does not occur in it, so the Replace below leaves
		// it unchanged.
		string sSentence = "OK, let's keep looking";
		if (strSKU != null && strName != null) {
			sSentence = RandomStyleSelectionCommentSentence();
		}
		sSentence = sSentence.Replace("#STYLE#", strName);
		AddGameChatMessage(sSentence, sunaviCustomer);
	}

	public void TattooStyleNoActionCallback() {
		if (sunaviCustomer != null) {
			AddGameChatMessage(RandomOrderCanceledSentence(), sunaviCustomer);
		}
		FullStopServingCustomer();
	}

	/// <summary>
	/// Resets both flags; seat release happens only if a customer is still assigned.
	/// </summary>
	void FullStopServingCustomer() {
		Debug.LogError("FULL STOP AT " + DateTime.Now);
		bPromptingForTattoo = false;
		bProcessingCustomer = false;
		if (sunaviCustomer != null) {
			StopServingCustomer();
		}
	}

	void ChangeFeature(string strMaterialName, string strNewTexture) {
		ActorLayer layer = Actor.FindLayer(strMaterialName);
		if (layer != null) {
			string sGender = Surreal.Star.IsFemale ? "female" : "male";
			// Uses only the last character of the choice to build the texture path, so "ink.7"
			// gives "7". It then sets _MainTex on the first material of Surreal.Star whose name
			// contains the layer name.
			strNewTexture = layer.BuildFullLayerTexturePath(sGender, strNewTexture.Substring(strNewTexture.Length - 1, 1));
			Texture2D t2dTexture = (Texture2D)Surreal.ResourcesLoad(strNewTexture);
			if (t2dTexture != null) {
				Material[] materials = Surreal.FindChild(Surreal.Star.go, layer.ParentName).GetComponent<Renderer>().materials;
				foreach (Material mat in materials) {
					if (mat.name.Contains(strMaterialName)) {
						mat.SetTexture("_MainTex", t2dTexture);
						break;
					}
				}
			}
			else {
				Debug.Log("Couldnt find texture: " + strNewTexture);
			}
		}
	}
}
