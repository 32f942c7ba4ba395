/*
 * Handles requests between avatars and role-based NPCs, along with the animator-state checks that
 * decide whether those requests may run. A two-person expression goes over Photon by RPC when the
 * target is a remote player. Otherwise it runs locally once the partner is close and settled, or
 * after walking there. Menu option numbers come from one flat integer range and are decoded into
 * idle, two-person, bartender, facial and dance actions. InteractionMenuGenerator records
 * CurrentInteractingPlayer, which PlayMenuDrivenAnimation checks before it starts a two-person
 * expression. Two coroutines briefly show a door renderer or swap selected parts to an outline
 * shader, then restore them after a delay.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public partial class SurrealNavAgent : MonoBehaviour
{
	/// <summary>
	/// Builds the requester's chat line from the enum member name: "sit_", "_left" and "_right" are
	/// removed and the remaining underscores become spaces. For example, a member named
	/// sit_high_five_left with sName "Ann" gives "Asking Ann  to high five", with two spaces after
	/// the name as written.
	/// </summary>
	public string TwoPersonMessageToRequester(string sName, TwoPersonExpressions iExpression){
		string sRetValue = System.Enum.GetName(typeof(TwoPersonExpressions), iExpression);
		sRetValue = sRetValue.Replace("sit_",string.Empty);
		sRetValue = sRetValue.Replace("_left",string.Empty);
		sRetValue = sRetValue.Replace("_right",string.Empty);
		sRetValue = sRetValue.Replace("_"," ");
		sRetValue = "Asking " + sName + "  to " + sRetValue;  

		return sRetValue;
	}
	/// <summary>
	/// Applies the same name cleanup as TwoPersonMessageToRequester and wraps it as a yes/no
	/// question; here sName is the player who sent the request.
	/// </summary>
	public string TwoPersonMessageToConfirmer(string sName, TwoPersonExpressions iExpression){
		string sRetValue = System.Enum.GetName(typeof(TwoPersonExpressions), iExpression);
		sRetValue = sRetValue.Replace("sit_",string.Empty);
		sRetValue = sRetValue.Replace("_left",string.Empty);
		sRetValue = sRetValue.Replace("_right",string.Empty);
		sRetValue = sRetValue.Replace("_"," ");
		sRetValue = "Do you want to accept a " + sRetValue + " request from "+ sName;
		sRetValue = sRetValue + "?";
		
		return sRetValue;
	}

	public void InitiateTwoPersonExpression(TwoPersonExpressions iExpression, Animator anime){
		// Set only when a remote Photon player matched the partner, which skips the local path
		// below.
		bool bTest = false;
			
		if (anime != null)
		{	
			if(PhotonNetwork.room != null){
				foreach(PhotonPlayer p in PhotonNetwork.otherPlayers ){
					if(p.name == anime.name){
						bTest = true;
						string sMessageToRequester = TwoPersonMessageToRequester (anime.name, iExpression);
						// The question names this player as sender and goes to the partner; the
						// notice names the partner and goes to this player.
						string sMessageToconfirmer = TwoPersonMessageToConfirmer (Hotspot.SurrealPlayerName, iExpression);
						Hotspot.SendChatMessage(anime.name,"Surreal:" + sMessageToconfirmer);
						Hotspot.SendChatMessage(Hotspot.SurrealPlayerName,"Surreal:" + sMessageToRequester);
						// Sends the expression as its int value to the matched player only.
						Hotspot.Router.RPC("RequestTwoPersonExpression", p, new object[]{(int)iExpression});
						break;
					}
				}
			}
			if(!bTest){
				// animator is this agent's own animator and anime is the partner's; the range
				// check passes outright when SurrealLocationManager.IsOculusPresent() returns
				// true.
				if(CloseEnoughForAction(animator, anime) || SurrealLocationManager.IsOculusPresent() ){
					// The partner must be in one of the settled tags tested by
					// IsLocomotionComplete; otherwise only a busy notice appears and nothing is
					// queued.
					if(IsLocomotionComplete(anime)){
						// The meeting spot is PROPER_AVATAR_INTERACTION_OFFSET units along the
						// partner's forward direction.
						Vector3 vMoveTargetz = anime.gameObject.transform.position + anime.gameObject.transform.forward * PROPER_AVATAR_INTERACTION_OFFSET;
						// Distance is measured in the XZ plane only, so height differences are
						// ignored; with an agent radius of 0.3, being within 0.6 units of the spot
						// counts as arrived.
						if (Vector2.Distance (new Vector2 (vMoveTargetz.x, vMoveTargetz.z), new Vector2 (gameObject.transform.position.x, gameObject.transform.position.z)) < agent.radius * 2){
							MakeTwoPersonExpression(iExpression, anime);	
						}
						else{
							// Stores the pending expression in iCurrentTwoPersonExpression before
							// walking to the partner; the object returned through GotoAvatar's out
							// parameter is not used here.
							iCurrentTwoPersonExpression = (int)iExpression;
							GameObject temp;
							GotoAvatar(0.0f, anime.gameObject, out temp, true);      
						}
					}else{
						Surreal.chat.AddSystemMessage("Surreal:The player may be busy at this time, please try later");
					}
				}
			}
		}
	}

	/// <summary>
	/// Routes a command to this agent's own role component, selected by strRole. Dealer roles,
	/// unknown roles and a missing component all leave the call with no effect.
	/// </summary>
	public void ProcessNPCRequest (GameObject goNPC, string sCommandType, GameObject goRequestingPlayer, int iCommand)
	{
		switch (strRole) {
		case "Bartender":
			Bartender bartender = GetComponent<Bartender>();

			if ( bartender != null)
			{
				if (sCommandType == "Tend")
				{
					// Subtracting 63 turns the menu option into a Bartending value, the same
					// offset PlayMenuDrivenAnimation applies to bartender options. Any other
					// command type passes the raw iCommand to MakeBartenderMoveDirect.
					bartender.MakeBartenderMove(goRequestingPlayer, (Bartender.Bartending)(iCommand - 63));
				} 
				else
				{
					bartender.MakeBartenderMoveDirect(iCommand);
				}
			}
			break;
		case "BlackJackDealer":
			break;
		case "PokerDealer":
			break;
		case "RouletteDealer":
			break;
		case "CrapsDealer":
			break;
		case "Hairdresser":
			Hairdresser hairdresser = GetComponent<Hairdresser>();

			if ( hairdresser != null)
			{
				if (sCommandType == "Cut")
				{
					// For "Cut", the idle expression is cleared before the service move starts.
					// "Talk" reverses the pairing: it ends the service move, then starts
					// conversation.
					MakeIdleExpression(IdleExpressions.no_expression);
					MakeServicePersonMove(ServicePersonMove.hairdresser);
				} 
				else if (sCommandType == "Talk")
				{
					MakeServicePersonMove(ServicePersonMove.no_service);
					MakeIdleExpression(IdleExpressions.conversation);
				} 
				else if (sCommandType == "Walk")
				{
					// For "Walk", iCommand is passed unchanged to GotoServicePoint.
					hairdresser.GotoServicePoint(iCommand);
				}
			}
			break;
		case "TattooArtist":
			// The tattoo artist follows the hairdresser's pattern, with "Tattoo" in place of
			// "Cut".
			TattooArtist tattooartist = GetComponent<TattooArtist>();
			
			if ( tattooartist != null)
			{
				if (sCommandType == "Tattoo")
				{
					MakeIdleExpression(IdleExpressions.no_expression);
					MakeServicePersonMove(ServicePersonMove.tattoo);
				} 
				else if (sCommandType == "Talk")
				{
					MakeServicePersonMove(ServicePersonMove.no_service);
					MakeIdleExpression(IdleExpressions.conversation);
				} 
				else if (sCommandType == "Walk")
				{
					tattooartist.GotoServicePoint(iCommand);
				}
			}			break;
		default:
			break;
		}
    }
	
	/// <summary>
	/// Called when a navigation move ends. If there is an interacting collider or a non-zero
	/// destination rotation, AdjustAvatarAnglePriorToInteraction turns the avatar first and takes
	/// over the client callback. Otherwise the callback runs at once.
	/// </summary>
	void OnArrival(NavMeshAgent arrivedAgent, float fDistanceRemaining, Transform interactingColliderTransform, Vector3 vDestinationRotation, ClientArrivalNotification clientArrivalFunc, object oUserData)
	{
		string sName = string.Empty;

		if(arrivedAgent != null){
			sName = arrivedAgent.name;
		}

		if( ( interactingColliderTransform != (Transform)null ) || ( vDestinationRotation != Vector3.zero ))
		{
			string sInteractingObjectAnimator = AnimBooleansBasedOnInteractor(interactingColliderTransform);
				// Only colliders off the avatar layer become the current interactor, such as seats
				// or props.
				if(interactingColliderTransform != (Transform)null && interactingColliderTransform.gameObject.layer != ciLayerAvatar){
					SetCurrentInteractor(interactingColliderTransform);
				}
				// The first argument is true when AnimBooleansBasedOnInteractor returns an empty
				// string for this interactor.
				StartCoroutine( AdjustAvatarAnglePriorToInteraction(sInteractingObjectAnimator == string.Empty, interactingColliderTransform, vDestinationRotation, clientArrivalFunc, oUserData) );
		}
		else if(clientArrivalFunc != (ClientArrivalNotification)null){
			if(interactingColliderTransform != (Transform)null && interactingColliderTransform.gameObject.layer != ciLayerAvatar){
				SetCurrentInteractor(interactingColliderTransform);
			}
			// Reached only with no collider and a zero rotation, so the client callback runs
			// immediately with its user data.
			clientArrivalFunc(oUserData);
		}
	}
	
	/// <summary>
	/// Decodes a flat option number by testing predicates in a fixed order: special command, idle
	/// expression (offset 15), two-person expression (offset 31), bartender (offset 63), permanent
	/// facial expression, then dance move. The first match wins. For example, option 35, if
	/// IsTwoPersonExpression accepts it, becomes TwoPersonExpressions value 4.
	/// </summary>
	public void PlayMenuDrivenAnimation(GameObject goInteractingObject, int aiOption)
	{
		
		if(IsSpecialCommand(aiOption)){
			PerformSpecialCommand(aiOption);
		}else if(IsIdleExpression (aiOption)){
			MakeIdleExpression((IdleExpressions) (aiOption - 15));
		}else if(IsTwoPersonExpression (aiOption)){
			// Proceeds only if the object is the one InteractionMenuGenerator stored as
			// CurrentInteractingPlayer; otherwise OnProceedAndInteract runs instead.
			if ( (goInteractingObject != null) && (CurrentInteractingPlayer == goInteractingObject) ){
				Animator anche = goInteractingObject.GetComponent<Animator>();
				if(anche != (Animator)null){
					InitiateTwoPersonExpression((TwoPersonExpressions) (aiOption - 31), anche);     
				}
			}else{
				OnProceedAndInteract();
            }
		}else if(IsBartenderCommand(aiOption)){
			// The Bartender component is read from the selected object, not from this agent, and
			// charges for the chosen drink.
			Bartender bbb = goInteractingObject.GetComponent<Bartender>();
			if(bbb != null){
				bbb.ChargeUser((Bartender.Bartending) (aiOption - 63));     
			}
		}else if(IsPermamentFacialExpression (aiOption)){
			// An offset of zero sets every facial expression's weight to 0. Any other offset sets
			// weight 1 on the member whose int value equals it and 0 on all the others; for
			// example, offset 2 lights only value 2.
			bool bWhiteList = (aiOption - MIN_PERMAMENT_FACIAL_EXPRESSIONS)==0;

			foreach(CommonFacialExpressions cfex in System.Enum.GetValues(typeof(CommonFacialExpressions))){
				if(bWhiteList || (int)cfex != (aiOption - MIN_PERMAMENT_FACIAL_EXPRESSIONS) ){
					MakeCommonFacialExpression(cfex, 0.0f,0.0f, false);
				}else{
					MakeCommonFacialExpression(cfex, 1.0f,0.0f, false);
				}
			}
		}else if(IsDanceMove (aiOption)){
			MakeDanceMove((DanceMoves) (aiOption - MIN_DANCE_MOVE));
        }
	}
	
	/// <summary>
	/// Maps the selected agent's role to a menu: Hairdresser uses aiMenuOtherNPCAvatar and
	/// Bartender uses aiMenuOtherBartender. Other roles, or a null selection, return an empty
	/// array.
	/// </summary>
	public int[] SpecialRoleMenu(Animator animator, GameObject goNewSelected)
	{
		int[] baMenu = new int[]{};
		if(goNewSelected != null) {
			SurrealNavAgent theOtherPlayer = goNewSelected.GetComponent<SurrealNavAgent>();
			
			switch( theOtherPlayer.strRole)
			{
			case "Hairdresser":
				baMenu = aiMenuOtherNPCAvatar;
				break;
			case "Bartender":
				baMenu = aiMenuOtherBartender;
				break;
			case "BlackJackDealer":
				break;
			case "PokerDealer":
				break;
			case "RouletteDealer":
				break;
			case "CrapsDealer":
				break;
			default:
				break;
			}
		}
		return baMenu;
    }
	
	/// <summary>
	/// Decides whether this agent and another are within interaction range. If both animators
	/// exist, a Hairdresser or TattooArtist agent is always in range. Otherwise the result depends
	/// on the other agent's role, and any role not listed gives false.
	/// </summary>
	public bool CloseEnoughForAction(Animator animator, Animator otheranim)
	{
		bool bRetValue = false;
		
		if(animator == null || otheranim == null)
		{
			return false;	
		}
		
		AnimatorStateInfo  animeI = animator.GetCurrentAnimatorStateInfo(0);
		AnimatorStateInfo  othranimeI = otheranim.GetCurrentAnimatorStateInfo(0);
		
		if(strRole == "Hairdresser" || strRole == "TattooArtist"){
			bRetValue = true;
		}
		else if(otheranim != null){
			SurrealNavAgent sna = otheranim.gameObject.GetComponent<SurrealNavAgent>();
			if(sna != null){
				switch(sna.strRole)
				{
					case "NPCPlayer":
					case "Player":
					// Both must share the same "sit" flag, and neither may be in a swim-tagged
					// state on layer 0.
					if(animator.GetBool("sit") == otheranim.GetBool("sit") && !animeI.IsTag("LocomotionComplete.swim") && !othranimeI.IsTag("LocomotionComplete.swim")){ 
						float fDist = Vector3.Distance(animator.rootPosition, otheranim.rootPosition);
						if (!animator.GetBool("sit") ){ 
							// Standing: passes when the root distance is under 2.8, because the
							// lower bound of -1.2 can never fail. For example, 2.5 gives |1.7| <
							// 2, which is true.
							bRetValue = (Mathf.Abs(fDist - 0.8f) < 2.0f);
						}else if(animator.GetInteger("liedown")>0 && otheranim.GetInteger("liedown")>0){//return distance between sitter and bedder is bigger than usual 
							// Both lying down: the distance must fall strictly between 1.7 and
							// 2.7.
							bRetValue = (Mathf.Abs(fDist - 2.2f) < 0.5f);                   
						}else {
							// Both seated but not both lying: the distance must fall strictly
							// between 0.3 and 1.3.
							bRetValue = (Mathf.Abs(fDist - 0.8f) < 0.5f); 
						}
					}
					break;
					
					case "Bartender":
					case "Hairdresser":
					case "TattooArtist":
					// Service roles use body positions within 9 units, whatever the posture.
					bRetValue = Vector3.Distance(animator.bodyPosition, otheranim.bodyPosition) < 9.0f;
					break;
					
					case "BlackJackDealer":
					break;
					case "PokerDealer":
					break;
					case "RouletteDealer":
					break;
					case "CrapsDealer":
					break;
					
					default:
					break;
				}
			}	
		}
		return bRetValue;
	}

	/// <summary>
	/// Searches the left hand first, then the right, for a child whose name contains beer1,
	/// whiskey1 or martini1. A hand is searched only when it has more than 8 children. bPutItDown
	/// only clears that hand's hold integer; the drink object stays where it is. The result is null
	/// if no name matches or the child has no DrinkObject.
	/// </summary>
	public DrinkObject DrinkInHand(bool bPutItDown)
	{
		DrinkObject drnk = null;

		if(trLefthand != (Transform)null && trLefthand.childCount > 8){
			foreach(Transform ychild in trLefthand){
				if(ychild.name.Contains("beer1") || ychild.name.Contains("whiskey1") || ychild.name.Contains("martini1")){
				   drnk = ychild.gameObject.GetComponent<DrinkObject>();
					if(bPutItDown){
					   animator.SetInteger("lefthandhold", 0);
					}
					break;
			   }
			}
		}

		if(drnk == null && trRightHand != (Transform)null && trRightHand.childCount > 8){
		   foreach(Transform ychild in trRightHand){
			   if(ychild.name.Contains("beer1") || ychild.name.Contains("whiskey1") || ychild.name.Contains("martini1")){
				   drnk = ychild.gameObject.GetComponent<DrinkObject>();
					if(bPutItDown){
					   animator.SetInteger("righthandhold", 0);
					}
					break;
			   }
			}
		}
		return drnk;
    }

	/// <summary>
	/// Returns the first child under the hand bone that has a UsableObjectHandler, using the same
	/// more-than-8-children threshold. Any bone other than LeftHand selects the right hand.
	/// </summary>
	public UsableObjectHandler UsableObjectInHand(HumanBodyBones hand)
	{
		UsableObjectHandler usby = null;
		Transform temp = hand == HumanBodyBones.LeftHand?trLefthand:trRightHand;

		if(temp != (Transform)null && temp.childCount > 8){
			foreach(Transform ychild in temp){
				usby = ychild.GetComponent<UsableObjectHandler>();
				if(usby != (UsableObjectHandler)null){
					break;	
				}
			}
		}
		
		return usby;
    }

	public GameObject GetAvatarFromCollider(string sAviName){
		// Transform.Find with a plain name looks only among goAvatarHolder's direct children.
		GameObject goAvatar = goAvatarHolder.transform.Find(sAviName).gameObject;
		return goAvatar;                                          
	}

	/// <summary>
	/// At present only the billiards states count as being in a game.
	/// </summary>
	public bool InGameState(){
		bool bRetValue = false;

		if(InBilliardsState()){
			bRetValue = true;
		}
		return bRetValue;
	}

	public static SurrealNavAgent GetSurrealNavAgentByName(string playername){
		// The leading slash anchors the search to a root object named "Avatars". The result is
		// null when no such object exists or it has no SurrealNavAgent.
		GameObject goPlayer = GameObject.Find ("/Avatars/" + playername);
		if (goPlayer == null) {
			return null;
		}
		return goPlayer.GetComponent<SurrealNavAgent> ();
	}

	public bool InBilliardsState(){
		bool bRetValue = false;
		if(animator != (Animator)null){
			AnimatorStateInfo animeI = animator.GetCurrentAnimatorStateInfo(0);	
			// Checks layer 0 against three billiards-related tags.
			bRetValue = animeI.IsTag("LocomotionComplete.billiards") || animeI.IsTag("billiards_nonreentrant") || animeI.IsTag("billiardshot");
		}
		return bRetValue;
	}

	/// <summary>
	/// Picks this avatar's own menu in priority order: billiards, a set game icon, a positive
	/// "dance" integer, a usable object in either hand, then the default.
	/// </summary>
	int[] SelfieMenuGenerator()
	{
		AnimatorStateInfo animeI = animator.GetCurrentAnimatorStateInfo(0);
		
		if(InBilliardsState()){
				return aiMenuSelfBilliards;
		}else if(CurrentGameIcon != (Texture)null){
				return aiMenuSelfGameMode;
		}else if(animator.GetInteger("dance") > 0){
			return aiMenuDanceSelf;
		}else if(UsableObjectInHand(HumanBodyBones.RightHand) != (UsableObjectHandler)null || UsableObjectInHand(HumanBodyBones.LeftHand) != (UsableObjectHandler)null){
			return aiMenuSelfWithObject;
		}
		else{
			return aiMenuSelf;
		}
	}

	/// <summary>
	/// Instance wrapper that returns false when this agent has no animator.
	/// </summary>
	public bool IsAnimatorLocomotionComplete(){
		bool bRetValue = false;

		if(animator != (Animator)null){
			bRetValue = IsLocomotionComplete(animator);
		}
		return bRetValue;
	}

	/// <summary>
	/// A state counts as settled only if layer 0 carries one of the LocomotionComplete tags or
	/// bartender_idle. InitiateTwoPersonExpression treats any other state as busy.
	/// </summary>
	public static bool IsLocomotionComplete(Animator anim){
		bool bRetValue = false;
		if(anim != (Animator)null){
			AnimatorStateInfo animeI = anim.GetCurrentAnimatorStateInfo(0);	
			if(animeI.IsTag("LocomotionComplete.billiards") || animeI.IsTag("LocomotionComplete") || animeI.IsTag("LocomotionComplete.sit") || animeI.IsTag("LocomotionComplete.dance") || animeI.IsTag("LocomotionComplete.swim") ||animeI.IsTag("bartender_idle")){
				bRetValue = true;
			}
		}
		return bRetValue;
	}
	
	/// <summary>
	/// Builds the menu shown when another avatar is selected. An empty array comes back, and
	/// CurrentInteractingPlayer stays unchanged, unless the other avatar is in range or eligible to
	/// buy a drink.
	/// </summary>
	int[] InteractionMenuGenerator(GameObject goNewSelected)
	{
		int[] aiInteractionMenu = new int [] {};

		Animator anim = goNewSelected.GetComponent<Animator>();
		bool bCloseEnough = CloseEnoughForAction(animator, anim);
        bool bBuyDrink = IsBuyDrinkEligible(animator, anim);
        bool bTwo = TwoPersonEligible(animator, anim);
		if(bCloseEnough || bBuyDrink)
		{
			// Two-person or drink eligibility gives the suggested menu with a 3, 3 head look.
			// Otherwise the role menu is used, and the head turns only if that menu is non-empty.
			if(bTwo || bBuyDrink)
			{
				CurrentInteractingPlayer = goNewSelected;
				aiInteractionMenu = TwoPersonSuggestedMenu(animator, anim);
				LookAt(goNewSelected, HumanBodyBones.Head, 3.0f, 3.0f);
			}else{
				CurrentInteractingPlayer = goNewSelected;
				aiInteractionMenu = SpecialRoleMenu(animator, goNewSelected);
				if(aiInteractionMenu.Length > 0){
					LookAt(goNewSelected, HumanBodyBones.Head, 2.0f,5.0f);
				}
			}
			}
		
		return aiInteractionMenu;
	}

	/// <summary>
	/// True only when the collider's path contains "bed", MyChair() is non-zero, and the current
	/// seat-layer interactor shares the collider's parent path. For example, "Room/bed2/pillow" and
	/// "Room/bed2/seatA" both reduce to "Room/bed2".
	/// </summary>
	bool BedCheck(Transform trColliderTransform){
		bool ret = false;
		int iChair = MyChair ();
		string sCollisionPath = GetPath (trColliderTransform);
		if(sCollisionPath.Contains("bed") && iChair != 0){
			string sCurrentInteractorPath = string.Empty;
			if(CurrentInteractor != (Transform)null && CurrentInteractor.gameObject.layer == ciLayerSeat){
				sCurrentInteractorPath = GetPath(CurrentInteractor);
				ret = sCurrentInteractorPath.Substring(0, sCurrentInteractorPath.LastIndexOf('/')) == sCollisionPath.Substring(0, sCollisionPath.LastIndexOf('/'));
			}
		}
		return ret;
	}	
	
	/// <summary>
	/// Shows the door's renderer for 3 seconds, then hides it, ignoring any exception either way.
	/// With a non-empty relatedPlayerName it then waits for ShowMyAura(false), turns this avatar
	/// 180 degrees about Y, and resets "poses".
	/// </summary>
	public IEnumerator HighlightDoor(Transform trDoor, string relatedPlayerName = ""){
		if(trDoor != (Transform)null){

			try{
				if(trDoor.gameObject.GetComponent<Renderer>() != (Renderer)null){
					trDoor.gameObject.GetComponent<Renderer>().enabled = true;
				}
			}catch{
			}
			yield return new WaitForSeconds(3.0f);
			
			try{
				if(trDoor.gameObject.GetComponent<Renderer>() != (Renderer)null){
					trDoor.gameObject.GetComponent<Renderer>().enabled = false;
				}
			}catch{
			}
			if (relatedPlayerName != string.Empty) {
				yield return StartCoroutine(ShowMyAura(false));
				transform.rotation = Quaternion.Euler(transform.rotation.eulerAngles + new Vector3(0.0f, 180.0f, 0.0f));
		 
				animator.SetInteger ("poses", 0);
				// Started on Hotspot.hotSunavi, so that MonoBehaviour owns the coroutine rather
				// than this one.
				Hotspot.hotSunavi.StartCoroutine(Hotspot.BringBackNPCToLife(gameObject, this));
			}
		}
	}

	/// <summary>
	/// Swaps each listed part's materials to the outline shader, or to matHighlight's shader and
	/// color, for fTimeHighlighted seconds. It then restores the originals saved in OldMatShaders
	/// under "hair", "body", the part name or the material name. The default outline is green and
	/// turns yellow for NPC parts.
	/// </summary>
	public IEnumerator HighlightSelectedObjects(List<Transform> HighlightedParts, float fTimeHighlighted, Material matHighlight = null){
		Dictionary<string, Shader> OldMatShaders = new Dictionary<string, Shader>();
		
		// Set when a material already carries the highlighter; restoration is then skipped,
		// because no original shader was saved for it.
		bool bAlreadyHighlighted = false;
		Shader highlighter = Shader.Find("SurrealOutlineShader");
		if(matHighlight != (Material)null){
			highlighter = matHighlight.shader;
		}

		Color highlightColor = new Color(0,1,0);

		if(highlighter != (Shader)null)
		{
			float fStartTime = Time.time;
			
			foreach (Transform trChild in HighlightedParts){
				// This first chain only chooses the color for body and hair parts, and applies
				// hair shaders. The color is never reset inside the loop, so yellow carries over
				// to later parts.
				if(trChild.name.ToLower() == "body"){
					if(trChild.parent.GetComponent<SurrealNavAgent>().bIsAnNPC){
						highlightColor = new Color(1,1,0);
					}
				}else if(trChild.name.StartsWith ("hair") || trChild.parent.name.StartsWith ("clothing")){
					// NPC hair and clothing turn yellow only when no custom material is given.
					if(matHighlight == (Material)null && trChild.parent != null && trChild.parent.parent != null && trChild.parent.parent.GetComponent<SurrealNavAgent>().bIsAnNPC){
						highlightColor = new Color(1,1,0);
					}
				}else if (trChild.name == "Hair"){
					//multi material
					foreach (Material matt in trChild.GetComponent<Renderer>().materials){
						if(matt.name.Contains("Hair_diffuse")){
							if (matt.shader == highlighter) {
								bAlreadyHighlighted = true;
								break;
							}
							OldMatShaders.Add("hair", matt.shader);
							matt.shader = highlighter;
							if(matHighlight != (Material)null){
								matt.color = matHighlight.color;
							}else{
								matt.SetFloat("_SpecAmount", 0);
								matt.SetFloat("_GlossAmount", 5);
								matt.SetFloat("_LightCoefficient", 1);
								matt.SetFloat("_Fresnel", 1);
								matt.SetFloat("_FresnelCutoff", 1);
								matt.SetColor("_OutlineColor", highlightColor);
								matt.SetFloat("_Outline", 0.003f);
							}
						}
					}
				}

				// This second chain applies shaders to body, avatar-layer and other rendered
				// parts.
				if(trChild.name == "Hair"){
					// Hair materials are set in the branch above.
				}else if(trChild.name.ToLower() == "body"){
					foreach (Material matt in trChild.GetComponent<Renderer>().materials){
						//multi material
						if(matt.name.StartsWith("skin") || matt.name.Contains("Body_diffuse")){
							if (matt.shader == highlighter) {
								bAlreadyHighlighted = true;
								break;
							}
							OldMatShaders.Add("body", matt.shader);
							matt.shader = highlighter;
							if(matHighlight != (Material)null){
								matt.color = matHighlight.color;
							}else{
								matt.SetFloat("_SpecAmount", 0);
								matt.SetFloat("_GlossAmount", 5);
								matt.SetFloat("_LightCoefficient", 1);
								matt.SetFloat("_Fresnel", 1);
								matt.SetFloat("_FresnelCutoff", 1);
								matt.SetColor("_OutlineColor", highlightColor);
								matt.SetFloat("_Outline", 0.003f);
							}
						}
					}
				}else if(trChild.parent.gameObject.layer == ciLayerAvatar){
					//material
					if(trChild.GetComponent<Renderer>().material.shader == highlighter){
						bAlreadyHighlighted = true;
						// This break leaves the loop over parts, so later parts stay
						// unhighlighted. The breaks inside material loops leave only that material
						// loop.
						break;
					}
					OldMatShaders.Add(trChild.name, trChild.GetComponent<Renderer>().material.shader);	
					trChild.GetComponent<Renderer>().material.shader = highlighter;
					if(matHighlight != (Material)null){
						trChild.GetComponent<Renderer>().material.color = matHighlight.color;
					}else{
						trChild.GetComponent<Renderer>().material.SetFloat("_SpecAmount", 0);
						trChild.GetComponent<Renderer>().material.SetFloat("_GlossAmount", 5);
						// Hair and clothing get a light coefficient of 1; other avatar-layer parts
						// get 3.
						if(trChild.name.Contains("hair") || trChild.parent.name.Contains ("clothing")){
							trChild.GetComponent<Renderer>().material.SetFloat("_LightCoefficient", 1);
						}else{
							trChild.GetComponent<Renderer>().material.SetFloat("_LightCoefficient", 3);
						}
						trChild.GetComponent<Renderer>().material.SetFloat("_Fresnel", 1);
						trChild.GetComponent<Renderer>().material.SetFloat("_FresnelCutoff", 1);
						trChild.GetComponent<Renderer>().material.SetColor("_OutlineColor", highlightColor);
						trChild.GetComponent<Renderer>().material.SetFloat("_Outline", 0.003f);
					}
				}else if(trChild.GetComponent<Renderer>() != (Renderer)null){
					//multimaterial
					foreach (Material matty in trChild.GetComponent<Renderer>().materials){
						if (matty.shader == highlighter) {
							bAlreadyHighlighted = true;
							break;
						}
						// Uses the indexer rather than Add, so a repeated material name overwrites
						// its saved shader, and the restore uses the last one saved.
						OldMatShaders[matty.name] = matty.shader;
						matty.shader = highlighter;
						if(matHighlight != (Material)null){
							matty.color = matHighlight.color;
						}else{
							matty.SetFloat("_SpecAmount", 0);
							matty.SetFloat("_GlossAmount", 5);
							matty.SetFloat("_LightCoefficient", 3);
							matty.SetFloat("_Fresnel", 1);
							matty.SetFloat("_FresnelCutoff", 1);
							matty.SetColor("_OutlineColor", highlightColor);
							matty.SetFloat("_Outline", 0.003f);
						}
					}
				}
			}
			// Time.time is polled once per frame; yield return 0 resumes on the next frame.
			while (Time.time - fStartTime < fTimeHighlighted){
				yield return 0;
			}

			if(!bAlreadyHighlighted){
				foreach (Transform trChild in HighlightedParts){
					// Parts destroyed during the wait compare equal to null and are skipped.
					if(trChild == (Transform)null){
						continue;
					}else if(trChild.name == "Hair"){
						foreach (Material matt in trChild.GetComponent<Renderer>().materials){
							if(matt.name.Contains("Hair_diffuse")){
								matt.shader = OldMatShaders["hair"];
							}
						}
					}else if(trChild.name.ToLower() == "body"){
						foreach (Material matt in trChild.GetComponent<Renderer>().materials){
							//multi material
							if(matt.name.StartsWith("skin") || matt.name.Contains("Body_diffuse")){
								matt.shader = OldMatShaders["body"];
							}
						}				

					}else if(trChild.parent.gameObject.layer == ciLayerAvatar){
						//material
						trChild.GetComponent<Renderer>().material.shader = OldMatShaders[trChild.name];
					}else if(trChild.GetComponent<Renderer>() != (Renderer)null){
						//multimaterial
						foreach (Material matty in trChild.GetComponent<Renderer>().materials){
							matty.shader = OldMatShaders[matty.name];
						}
					}
				}
				}
			}
		
	}
}
