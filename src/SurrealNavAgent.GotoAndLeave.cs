/*
 * Moves this avatar around a Surreal scene and carries it between scenes. Move requests go from
 * Goto, GotoSeat or GotoTable to ActuallyGo, either straight away or through the
 * GoAfterTransitions coroutine, which first waits for the animator to finish leaving a special
 * state. ActuallyGo either queues a NavigationRequest on NavRequests or places the avatar at once
 * and calls OnArrival. Scene changes go from GotoNewScene through the message-box prompts and
 * callbacks to LeaveAfterMessageBoxClears, which rewrites the player's Photon custom properties,
 * leaves the room, resets per-scene state and starts the level load. AddUsableObjects builds a
 * nested Hashtable that describes every free usable object in the scene.
 */
using UnityEngine.UI;
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

using ExitGames.Client.Photon;
using Hashtable = ExitGames.Client.Photon.Hashtable;

using Object=UnityEngine.Object;
using JsonFx.Json;
using System.Linq;
using System;

// SurrealNavAgent contains the entry points for actual actor movement on the Surreal scenes.
public partial class SurrealNavAgent : MonoBehaviour
{
	/// <summary>
	/// Seat adjustment happens only for TargetTransform requests whose collider is not on the
	/// avatar layer, so point moves and moves toward other avatars keep the raw point. In
	/// navigating mode with an enabled agent, the request is queued on NavRequests and finished
	/// later through OnArrival. Outside navigating mode, the transform is placed on the destination
	/// and arrival is reported at once. With an agent that is present but disabled while navigating
	/// mode is on, nothing moves, yet the interactor and interruption flag are still reset at the
	/// end.
	/// </summary>
	public void ActuallyGo( Transform	trSeatCollider,
							Vector3	point,
							Vector3	vPointRotation,
							bool		bFromNetwork,
							NavigationRequestTarget					navTarget,
							ClientArrivalNotification				clientArrivalFunc,
							object										oUserData)
	{
		// Starts as the raw point and is replaced only by the seat-adjusted position in the branch
		// below.
		Vector3		destination	= point;
		string			strPath		= string.Empty;

		if ((trSeatCollider != null)  && 
			(navTarget == NavigationRequestTarget.TargetTransform) && 
			(trSeatCollider.gameObject.layer != ciLayerAvatar))
		{
			destination = SeatAdjustedDestinationPosition(trSeatCollider, point);
			strPath		= GetPath(trSeatCollider);
		}

		if (agent != null)
		{
			if (agent.enabled && bIsNavigatingMode)
			{
				NavigationRequest navRequest		= new NavigationRequest();
				navRequest.vDestination				= destination;
				navRequest.ArrivalFunc				= OnArrival;
				navRequest.ClientArrivalFunc		= clientArrivalFunc;
				navRequest.oUserData				= oUserData;
				navRequest.interactingColliderTransform	= trSeatCollider;
				navRequest.vDestinationRotation		= vPointRotation;
				// bTryToRun applies to one request only; it is cleared straight after being copied
				// so the next move walks unless it is set again.
				navRequest.bRun						= bTryToRun;

				bTryToRun							= false;

				NavRequests.Enqueue(navRequest);
			}
			else if (!bIsNavigatingMode)
			{
				// The distance passed to OnArrival is measured after this jump, from the
				// destination to the animator's root position.
				this.transform.position = destination; 	
				
				//Arrival that shouldn't call the network rpc for arrival.
				OnArrival(agent,
						  Vector3.Distance(destination, animator.rootPosition),
						  trSeatCollider,
						  vPointRotation,
						  clientArrivalFunc,
						  oUserData);									
			}
		}
		else if (!bIsNavigatable)
		{
			//Arrival that shouldn't call the network rpc for arrival.
			OnArrival(agent,
					  Vector3.Distance(destination, animator.rootPosition),
					  trSeatCollider,
					  vPointRotation,
					  clientArrivalFunc,
					  oUserData);									
		}


		// Runs on every path, including the queued one, so the current interactor is cleared
		// before the new target is reached.
		ResetCurrentInteractor();
		bDestinationInterrupted = false;
	}

	/// <summary>
	///  This determines if a gameobject is part of surreal's specific layer set as an option for interaction/physics control, or not.
	/// </summary>
	private  bool IsLayerOfInterest(Transform trObject)
	{	
		bool	bFound	= false;
		
		if ((trObject != null) && (trObject.gameObject != null))
		{
			// Layers 8 through 24 count, both ends included; a null transform gives false.
			bFound = ((trObject.gameObject.layer >= 8) && (trObject.gameObject.layer <= 24));
		}
		
		return bFound;
	}

	/// <summary>
	/// The do-while yields at least one frame even when the animator is already in the wanted
	/// state. While it waits, bContemplatingMove stays true. The request is stored only in the
	/// coroutine's arguments, so a second call starts a separate wait and may issue a second
	/// ActuallyGo.
	/// </summary>
	IEnumerator GoAfterTransitions(	Transform			trSeatColliderTransform,
									string				WaitBeforeYouGoGo,
									NavigationRequestTarget	navTargetType,
									Vector3				point,
									Vector3				vPointRotation,
									bool				bFromNetwork,
									ClientArrivalNotification	clientArrivalFunc,
									object						oUserData)
	{
		bContemplatingMove		= true;
		bool		bReadyToGo	= false;
		do
		{
		    AnimatorStateInfo state = animator.GetCurrentAnimatorStateInfo(0);
		    bReadyToGo = state.IsName(WaitBeforeYouGoGo);

		    // The idle target is matched by the LocomotionComplete tag instead of by state name,
		    // and this overrides the name check above.
		    if (WaitBeforeYouGoGo == "Locomotion.Idle")
		        bReadyToGo = state.IsTag("LocomotionComplete");

			yield return 0; //Do this every frame
		}
		while(bReadyToGo == false);
		
		bContemplatingMove		= false;
		ActuallyGo(trSeatColliderTransform, point, vPointRotation, bFromNetwork, navTargetType, clientArrivalFunc, oUserData);
	}
	
	/// <summary>
	/// Convenience overload with no rotation, callback or user data.
	/// </summary>
	private void Goto( Vector3 point,
					   bool bFromNetwork = false)
	{
		Goto(point, Vector3.zero, 
			 bFromNetwork, 
			 null, null);		
	}
	
	/// <summary>
	/// Only an avatar is kept as FutureInteractor for a point move; any other pending interactor is
	/// dropped. The request is always sent as TargetPoint, so ActuallyGo applies no seat offset.
	/// When ExtractFromSpecialState(true) returns a state name, the move waits in
	/// GoAfterTransitions until the animator reaches that state.
	/// </summary>
	public void Goto(Vector3 point,
					 Vector3 vPointRotation,
					 bool bFromNetwork,
					 ClientArrivalNotification	clientArrivalFunc,
					 object						oUserData = null)
	{
		bHaveDestination	= true;		
		string				StandUpGo			= ExtractFromSpecialState(true);
		
		if ((FutureInteractor != null) && (FutureInteractor.gameObject.layer != ciLayerAvatar))
		{
			FutureInteractor = null;
		}

		if (StandUpGo == string.Empty)
		{
			ActuallyGo(FutureInteractor, point, vPointRotation, 
					   bFromNetwork, NavigationRequestTarget.TargetPoint, 
					   clientArrivalFunc, oUserData);
		}
		else
		{
			StartCoroutine(GoAfterTransitions(FutureInteractor,
											  StandUpGo,
											  NavigationRequestTarget.TargetPoint,
											  point, vPointRotation,
											  bFromNetwork,
											  clientArrivalFunc, oUserData));		
		}
	}
	
	//This uses a name to set the collider rather than having to have the collider itself, =(

	public void GotoSeatNetworked(string ColliderName, Vector3 point)
	{
           	// Transform.Find looks only under this avatar's own hierarchy, by child name or
           	// relative path. When nothing is found, nothing happens.
           	Transform			trCollider		= this.transform.Find(ColliderName);
        	
    		if (trCollider)
    		{
    			GotoSeat(trCollider.GetComponent<Collider>(), point, true);
    		}
	}
	
    /// <summary>
    /// A null seat gives Vector3.zero. Otherwise the result lifts the point above the seat by the
    /// collider's half height plus 1.5 agent radii, moves forward by half the seat's z scale, and
    /// pulls back by a third of fUpperLegHeight. For example, with radius 0.2 and extents.y 0.25,
    /// the lift is 0.25 + 0.3 = 0.55.
    /// </summary>
    private Vector3 SeatAdjustedSeatingPosition(Transform tSeat, Vector3 point)
    {
        if (tSeat == null)
        { return Vector3.zero; }

        float               fRadius     = 0.16666667f;
        Collider            cCollider;

        if (agent != null)
        { fRadius = agent.radius; }

        cCollider                       = tSeat.GetComponent<Collider>();

        Vector3             vDestination                = tSeat.position                                + 
                                          (tSeat.up * (cCollider.bounds.extents.y       + 
                                          (fRadius * 3f / 2f)))                         + 
                                          tSeat.forward * tSeat.localScale.z / 2f;

        vDestination        -= (tSeat.forward * (fUpperLegHeight / 3));

        // A seat whose height above AverageSeatHeight exceeds fLowerLegHeight is raised another
        // 0.03.
        if ((vDestination.y - AverageSeatHeight) > fLowerLegHeight)
            vDestination.y      += 0.03f;
    
        return vDestination;
    }

    /// <summary>
    /// An Interactor's ideal location overrides the object's own rotation. For avatars the yaw is
    /// then turned half a circle so the two face each other: a yaw of 270 becomes (270 + 180) % 360
    /// = 90.
    /// </summary>
    public Quaternion TransformAdjustedDestinationRotation(Transform tInteractingObject)
    {
        // Avatars enjoy a 180 degree rotational offset so remove it
        Quaternion qDestinationRotation   = tInteractingObject.rotation;

        Interactor IInteractor            = tInteractingObject.gameObject.GetComponent<Interactor>();

        // Honors the Interactors rotation settings first if they are valid
        if (IInteractor != null)
        {
            qDestinationRotation = IInteractor.TransformIdealInteractionLocation.rotation;
        }

        if (tInteractingObject.gameObject.layer == ciLayerAvatar)
        {
            float fRotationAdjustment   = (qDestinationRotation.eulerAngles.y + 180) % 360;

            qDestinationRotation = Quaternion.Euler(transform.rotation.x, fRotationAdjustment, transform.rotation.z);
        }

        return (qDestinationRotation);
    }

    /// <summary>
    /// Cases are checked in order: an Interactor's ideal location wins over every layer rule, then
    /// the chaise lounge, pool side and bar stool layers, and then a default offset. The radius
    /// falls back to about 1/6 without an agent, and the animator is looked up here when the field
    /// is not set.
    /// </summary>
    public Vector3 SeatAdjustedDestinationPosition(Transform tSeat, Vector3 point)
    {
        Vector3 vDestination = Vector3.zero;

        if (tSeat == null)
        { return Vector3.zero; }

        Animator            aniPlayer       = this.animator;
        float               fRadius         = 0.1666666f;

        if (agent != null)
        { fRadius = agent.radius; }

        if (aniPlayer == null)
        { aniPlayer = GetComponent<Animator>(); }

        //Grab surreal interactor if any to query the ideal position any ways, then grab the script and query the position
        Interactor interactor = tSeat.gameObject.GetComponent<Interactor>();

        if (interactor != null)
        {
            return interactor.TransformIdealInteractionLocation.position;
        }

        // LOUNGE CHAIR
        else if (tSeat.gameObject.layer == ciLayerChaiseLounge)
            return tSeat.position   + tSeat.forward  * ((tSeat.localScale.z / 2) + fRadius * 2) -
                                      tSeat.right    * fRadius * 3 / 2                          -
                                      tSeat.up       * (tSeat.localScale.y / 2);
        

        // POOL SIDE
        else if (tSeat.gameObject.layer == ciLayerPoolSidewalls)
        {
            // For pool walls the clicked x and z are kept, the height is the avatar's current root
            // height, and the point is pushed one radius along the wall's forward.
            vDestination.y = aniPlayer.rootPosition.y;
            vDestination.x = point.x;
            vDestination.z = point.z;

            return vDestination    + tSeat.forward * (fRadius);
        }

        // BAR STOOL
        else if (tSeat.gameObject.layer == ciLayerBarStool)
            return tSeat.position   - (tSeat.forward * (fRadius  * 2.5f)) -
                  tSeat.up          * (tSeat.localScale.y / 2);

        // EVERYTHING ELSE
        else
            return tSeat.position  + tSeat.forward * ((tSeat.localScale.z / 2) + fRadius / 2) -
                   tSeat.up * (tSeat.localScale.y / 2);
    }

	/// <summary>
	/// Reflects the point through the seat along a single world axis, chosen from the seat's local
	/// yaw. A yaw of 2 degrees or less, or between 178 and 182, mirrors z; yaw between 88 and 92,
	/// or between 268 and 272, mirrors x. Any other yaw leaves x and z unchanged. For example, a
	/// point z of 1 and a seat z of 3 give 1 + (3 - 1) * 2 = 5. The seat must have a parent,
	/// because the height rule reads its name.
	/// </summary>
	private Vector3 BarStoolWalkedPastPosition(Transform tSeat, Vector3 point)
	{
		Vector3			vCorrectedPosition	= point;

		// This ensures the avatar walked "past" the destination target, ensuring he is on the other side facing it...
		if ((tSeat.localRotation.eulerAngles.y <= 2.0f) || ((tSeat.localRotation.eulerAngles.y < 182.0f) && (tSeat.localRotation.eulerAngles.y > 178.0f)))
		{
			vCorrectedPosition.z = point.z + (tSeat.position.z - point.z) * 2;
		}
		else if ((tSeat.localRotation.eulerAngles.y < 92.0f) && (tSeat.localRotation.eulerAngles.y > 88.0f) || ((tSeat.localRotation.eulerAngles.y < 272.0f) && (tSeat.localRotation.eulerAngles.y > 268.0f)))
		{
			vCorrectedPosition.x = point.x + (tSeat.position.x - point.x) * 2;
		}

		// Manage the height of the person dependent on what floor he/she is at... lowhall = -1.0f, --- highhall = -0.1026193
		if (tSeat.parent.name == "Bartender")
			vCorrectedPosition.y = -0.1026193f;
		else
			vCorrectedPosition.y = -1.0f;


		return vCorrectedPosition;
	}
	
	/// <summary>
	/// Does nothing when the seat is already the current interactor. It records the seat as
	/// FutureInteractor and passes the raw point on as TargetTransform, so ActuallyGo applies
	/// SeatAdjustedDestinationPosition itself.
	/// </summary>
	private void GotoSeat(Collider seatcollider,
						  Vector3 point,
						  bool bFromNetwork,
						  ClientArrivalNotification	clientArrivalFunc,
						  object						oUserData)
	{
		if (seatcollider.transform != CurrentInteractor)
		{
			FutureInteractor		= seatcollider.transform;
			bHaveDestination		= true;
            Vector3 vSeatDestination= SeatAdjustedDestinationPosition(seatcollider.transform, point);
			// Passing false here, unlike Goto, picks which special state ExtractFromSpecialState
			// reports; an empty result means the move can start at once.
			string StandUpGo		= ExtractFromSpecialState(false);

			if (StandUpGo == string.Empty)
			{
				ActuallyGo(seatcollider.transform, point, Vector3.zero, bFromNetwork, NavigationRequestTarget.TargetTransform, 
						   clientArrivalFunc, oUserData);
			}
			else
			{
				StartCoroutine(GoAfterTransitions(seatcollider.transform,
													StandUpGo, NavigationRequestTarget.TargetTransform,
													point, Vector3.zero, bFromNetwork,
													clientArrivalFunc, oUserData));								
			}
		}	
	}

	/// <summary>
	/// A null collider means no move at all. Otherwise the avatar walks to a point short of where
	/// its line of sight to the click hits layer 24, and arrives through OnBarArrival with the
	/// table's transform as user data.
	/// </summary>
	private void GotoTable(Collider	tableCollider, Vector3	point, bool	bFromNetwork = false)
	{
		Vector3		navPoint	= point;

		if (tableCollider != null)
		{
			Vector3			toTable		= (point - this.transform.position).normalized;

			// The mask 0x1000000 is bit 24 alone, so the ray only hits colliders on layer 24.
			LayerMask		mask		= 0x1000000;
			RaycastHit		hit			= new RaycastHit();

			if (Physics.Raycast(this.transform.position, toTable, out hit, Mathf.Infinity, mask.value))
			{
				// The step direction points from the avatar to the hit, so subtracting it backs
				// the point toward the avatar.
				Vector3		normal	= (hit.point - this.transform.position).normalized;
				int			count	= 1;

				// The loop always runs until count reaches 5, so the point ends at least four
				// radii back from the hit, for example 0.8 with radius 0.2. It then keeps stepping
				// one radius at a time while the point is still inside the table bounds. When the
				// ray misses, the clicked point is used unchanged.
				do
				{
					navPoint	= hit.point - (agent.radius * count++ * normal);		
				}
				while(tableCollider.bounds.Contains(navPoint) || (count < 5));
			}

			string StandUpGo		= ExtractFromSpecialState(false);
			if (StandUpGo == string.Empty)
			{
				ActuallyGo(null, navPoint, Vector3.zero, 
						   bFromNetwork, NavigationRequestTarget.TargetPoint, new ClientArrivalNotification(OnBarArrival), 
						   tableCollider.transform);
			}
			else
			{
				StartCoroutine(GoAfterTransitions(	null, StandUpGo, 
													NavigationRequestTarget.TargetPoint, 
													navPoint, Vector3.zero, bFromNetwork,
													new ClientArrivalNotification(OnBarArrival),
													tableCollider.transform));								
			}
		}	
	}

	/// <summary>
	/// Picks the arrival callback by the seat's layer, then delegates to the five-argument
	/// GotoSeat.
	/// </summary>
	private void GotoSeat(Collider seatcollider, Vector3 point, bool bFromNetwork = false)
	{
		ClientArrivalNotification	clientArrivalFunc	= null;
		Transform					trbartender			= null;


		// BARTENDER
		if (seatcollider.gameObject.layer == ciLayerBarStool)
		{
			if (seatcollider.transform.parent != null)
			{
				// The bartender is the first sibling tagged "bartender" on layer 24. Only when one
				// is found is OnBarArrival used, and the bartender transform travels along as user
				// data.
				foreach (Transform trBarSibling in seatcollider.transform.parent)
				{
					if ((trBarSibling.gameObject.tag == "bartender" && trBarSibling.gameObject.layer == 24))
					{
						trbartender				= trBarSibling;
						break;
					}
				}

				if (trbartender != null)
				{
					clientArrivalFunc			= new ClientArrivalNotification(OnBarArrival);
				}
			}
		}
		else if (seatcollider.gameObject.layer == ciLayerSeat)
		{
			if (seatcollider.transform.parent != null)
			{
				GetServingPerson		serverPerson	= seatcollider.transform.parent.GetComponent<GetServingPerson>();
				if (serverPerson != null)
				{
					// Seats whose parent carries a GetServingPerson are announced to it before the
					// move starts.
					serverPerson.ProcessCustomerHeadedToSeat(this, seatcollider.transform);
				}
			}
		}

		GotoSeat(seatcollider, point, bFromNetwork, clientArrivalFunc, (object)trbartender);
	}

	#region Network Property Functionality					

	/// <summary>
	/// Builds a slash-separated path from the root down by recursion, so a child B of root A gives
	/// "/A/B".
	/// </summary>
	public string GetPath (Transform current) 
	{
		if (current.parent == null) 
	  		return "/" + current.name;
		
		return GetPath(current.parent) + "/" + current.name;
	}

	/// <summary>
	/// Case-sensitive comparison of the key against every name of SurrealNetworkStates.
	/// </summary>
	private bool IsPropertySurreal(string sKey)
	{
		bool		bIsSurreal		= false;

		foreach (int eValue in Enum.GetValues(typeof(SurrealNetworkStates)))
		{
			if (sKey == Enum.GetName(typeof(SurrealNetworkStates), (SurrealNetworkStates)eValue))
			{
				bIsSurreal = true;
				break;
			}
		}

		return bIsSurreal;
	}

	#endregion



	/// <summary>
	/// strScene is changed in place. A name like NewWorld_Left_0 loses everything after its first
	/// underscore, and that suffix becomes the starting spawn point. A door name can then override
	/// the spawn point unless the suffix already contains a slash. Elevator doors keep their name
	/// up to the last underscore and add a level suffix. Any other door with at least three
	/// underscore parts has its second and third parts swapped, so Door_A_B becomes Door_B_A and
	/// later parts stay in order.
	/// </summary>
	string FindSpawnPointForScene(ref string strScene, string strFromDoor, int iLevel)
	{
		string	strSpawnPoint		= string.Empty;
		int		iFindPointIndex		= strScene.IndexOf('_');

		if (iFindPointIndex > 0)
		{
			strSpawnPoint			= strScene.Substring(iFindPointIndex + 1);			//splice out NewWorld_Left_0, get the Left_0 part specifically
			strScene				= strScene.Substring(0, iFindPointIndex);
		}

		if (strFromDoor != null)
		{
            //Don't override
            if (!strSpawnPoint.Contains("/"))
            {
               
                if (strFromDoor.ToLower().Contains("elevator"))
                {
                    // For example, a door named Elevator_3 on GreatHallLevel2 becomes
                    // Elevator_001.
                    strSpawnPoint           = strFromDoor.Substring(0, strFromDoor.LastIndexOf("_"));

                    ElevatorLevels eElevator    = (ElevatorLevels)iLevel;
                    string strAdditive          =  "_000";

                    switch (eElevator)
                    {
                        case ElevatorLevels.GreatHallLevel1:
                            strAdditive         = "_000";
                            break;

                        case ElevatorLevels.GreatHallLevel2:
                            strAdditive         = "_001";
                            break;

                        // Special Case because of two entrances...
                        case ElevatorLevels.EliteDeck:
                        case ElevatorLevels.PromenadeDeck:
                        case ElevatorLevels.StateRoomSingleInteriorPromenade:
                        case ElevatorLevels.StateRoomDoubleInteriorPromenade:
                        case ElevatorLevels.StateRoomDoubleOceanviewElite:
                        case ElevatorLevels.StateRoomDoubleBalconyElite:

                            // For these levels the full door name is the spawn point with no
                            // suffix. In promenadecorridor the scene name gets aft or fore, taken
                            // from the door name.
                            strSpawnPoint           = strFromDoor;
                            strAdditive             = string.Empty;

                            if (strScene.ToLower().CompareTo("promenadecorridor") == 0)
                            {
                                if (strFromDoor.ToLower().Contains("_aft"))
                                {strScene               += "aft"; }
                                else if (strFromDoor.ToLower().Contains("_fore"))
                                {strScene               += "fore"; }
                            }
                            
                            break;
                            
                        case ElevatorLevels.LidoDeck:
                            strAdditive         = "_000";
                            break;

                        default:
                            strAdditive         = "_000";
                            break;
                    }

                    strSpawnPoint               += strAdditive;
                }
                else
                {
                    string[]    astrElements    = strFromDoor.Split('_');

                    if (astrElements.Length >= 3)
                    {
                        strSpawnPoint               = astrElements[0] + "_" + astrElements[2] + "_" + astrElements[1];

                        if (astrElements.Length > 3)
                        {
                            for (int i = 3; i < astrElements.Length; i++)
                            { strSpawnPoint += "_" + astrElements[i]; }
                        }
                    }
                }
            }
		}

		return strSpawnPoint;
	}

	/// <summary>
	/// True only when the scene name mentions elitedeck or elitepool and the player's deck type
	/// contains "Promenade".
	/// </summary>
	bool RestrictedLevel(string strScene)
	{
		bool		bIsRestrictedLevel		= true;

		bIsRestrictedLevel					= strScene.ToLower().Contains("elitedeck") || strScene.ToLower().Contains("elitepool");

		if (bIsRestrictedLevel)
		{
			bIsRestrictedLevel				= HotelServices.myDeck.deckDetail.DeckType.Contains("Promenade");
		}
		return bIsRestrictedLevel;
	}


	/// <summary>
	/// The confirmation RPC goes to all clients only while the named actor is still among the other
	/// players. The pending pair is cleared only after it is sent, so a missing actor leaves it in
	/// place.
	/// </summary>
	void OnProceedAndInteract()
	{
		if ((sCurrentTwoPersonActorName != string.Empty) && (iCurrentTwoPersonExpression != -1))
		{
			foreach (PhotonPlayer player in PhotonNetwork.otherPlayers)
            {
				if (player.name == sCurrentTwoPersonActorName)
				{
					Hotspot.Router.RPC ("ConfirmTwoPersonExpression",
					PhotonTargets.All, sCurrentTwoPersonActorName, iCurrentTwoPersonExpression);
					
					iCurrentTwoPersonExpression = -1;
					sCurrentTwoPersonActorName = string.Empty;
					break;
				}
			}
		}
	}

	void OnCancelInteract()
	{
	}

	//MessageBoxDelegate
	private	void	LevelUpgradeChoice(MessageBox.MessageBoxLevel mbLevel, string strKey, int iChoice, string EnteredText = null)
	{
		// Choice 0 proceeds and any other choice cancels. The box is closed after the handler
		// runs, in both cases.
		if (iChoice == 0)
		{
			OnProceedUpgrade();
		}
		else
		{
			OnCancelUpgrade();
		}

		Surreal.CloseMessageBox(LevelUpgradeChoice, mbLevel);
	}
	
	void OnProceedUpgrade()
	{
	}

	void OnCancelUpgrade()
	{
	}
	
	void PromptToUpgrade(string strKey)
	{
		// strKey is handed to the message box and comes back as the key argument of
		// LevelUpgradeChoice.
		Surreal.ShowMessageBox(LevelUpgradeChoice, 
							   Billing.LEVEL_UPGRADE_REQUIRED, 
							   Billing.LEVEL_UPGRADE_REQUIRED_DETAIL,
							   strKey, null, 
							   MessageBox.MessageBoxType.YesNo, MessageBox.MessageBoxLevel.System, MessageBox.MessageBoxIcon.Attention, 
							   string.Empty, STANDARD_BUTTON_COLOR);
	}

	//MessageBoxDelegate
	void LeaveSceneChoice(MessageBox.MessageBoxLevel mbLevel, string strKey, int iChoice, string EnteredText = null)
	{
		// The key given to PromptToLeaveScene, in "scene|spawn" form, is passed through to the
		// leave sequence.
		if (iChoice == 0)
		{
			OnProceedToLeave(strKey);
		}
		else
		{
			OnCancelLeaving();
		}
		
		Surreal.CloseMessageBox(LeaveSceneChoice, mbLevel);
	}

    /// <summary>
    /// Snaps the agent onto the NavMesh only if a point lies within 0.5 of the animator root
    /// position, using area mask 1; otherwise the agent is not moved.
    /// </summary>
    public void RandomSpawnWarp()
    {
        NavMeshHit     hitCurrent           = new NavMeshHit();

        if (NavMesh.SamplePosition(animator.rootPosition, out hitCurrent, 0.5f, 1))
        {
            agent.Warp(hitCurrent.position);
        }
    }

	/// <summary>
	/// Clears per-scene flags, drops any queued navigation requests and puts the animator back into
	/// Idle with zero WASD input, so the next scene starts from a neutral state.
	/// </summary>
	public void ResetVars()
	{
		bInitialPositionIsSatisfied					= false;
		bInitialized								= false;
		bHaveMoved									= false;
		bHaveRotated								= false;
		monoLocationManager.bLocationsLoaded		= false;
		headFollow									= null;

		NavRequests.Clear();

		animator.SetFloat("WASDX", 0);
		animator.SetFloat("WASDY", 0);
		
		animator.Play("Idle");
		SurrealCameraInfoManager.CardboardGoDark();
	}

	
	/// <summary>
	/// strKey must hold a "|", because index 1 is read directly; PromptToLeaveScene builds it as
	/// scene|spawn. The delay lets the closing message box finish before the leave work starts.
	/// </summary>
	public IEnumerator LeaveAfterMessageBoxClears(string strKey, float fDelay)
	{
		yield return new WaitForSeconds(fDelay);
		
		//this clears the loaded prices so they are fetched again for the new location
		Inventory.bPricesLoaded					= false;

		string[]			NavTarg				= strKey.Split("|".ToCharArray());
		
		string 				strScene			= NavTarg[0];
		string 				strSpawnPoint		= NavTarg[1];

		bLevelLoading   						= true;
		Surreal.LoadingSurrealLevel(strScene, true, null);

		// Names are gathered first and the avatars destroyed afterward, so the holder's children
		// are not removed while they are still being enumerated.
		List<string>	lDeadOnes				= new List<string>();

		foreach (Transform trChild in goAvatarHolder.transform)
		{
			if (trChild.name != this.name)
			{
				lDeadOnes.Add(trChild.name);
			}
		}

		foreach (string sName in lDeadOnes)
		{
			Surreal.DismissActor(sName);

			Transform			trDismissedAvi	=  this.transform.Find("/Avatars/"+sName);

			if (trDismissedAvi != null)
			{
				GameObject.DestroyImmediate(trDismissedAvi.gameObject);
			}
		}
		
		Hashtable		hashOldProps		= PhotonNetwork.player.customProperties;
		Hashtable		hashNewProps		= new Hashtable();

		foreach (string sKey in hashOldProps.Keys)
		{
			// Every key named in SurrealNetworkStates except "avi" is set to null, which Photon
			// treats as removing that property; all other keys are copied unchanged.
			if (IsPropertySurreal(sKey) && (sKey != "avi"))
			{
				//We want to remove the surreal ones, we're leaving the map!
				hashNewProps[sKey]				= null;
			}
			else 
			{
				hashNewProps[sKey]				= hashOldProps[sKey];
			}
		}
	
		
		//We only need this value for a short time, the venue handles the rest
		if (strSpawnPoint != string.Empty)
		{
			// An empty spawn point sets the spawn key to null, which removes it instead of sending
			// an empty string.
			hashNewProps[SurrealNetworkState[SurrealNetworkStates.spawn]] = strSpawnPoint;		
		}
		else
		{
			hashNewProps[SurrealNetworkState[SurrealNetworkStates.spawn]] = null;
		}

		//Set all the properties at once.
		PhotonNetwork.SetPlayerCustomProperties(hashNewProps);
		// ResetVars runs after the room is left and before the load starts, so the new scene
		// begins with fresh flags.
		PhotonNetwork.LeaveRoom();		

		//Set the variables that will allow us to allow fresh ones to be used for the new location when we return or visit another new level.
		ResetVars();

		//AssetBundleLoader will be handling any asyncced areas.
	    if (AssetBundleLoader.LoadingLevelAsync != null && strScene == AssetBundleLoader.PendingLevelName)
		{
			// A level already loading asynchronously under this name is switched to; otherwise a
			// fresh load runs with CallAfterFade as its callback.
			AssetBundleLoader.SwitchToPendingLevel();
		}
        else
		{
			if (strScene.ToLower() == "promenadecorridor")
			{
				// Bare promenadecorridor is loaded as its aft variant.
				strScene = "promenadecorridoraft";
			}
			StartCoroutine(AssetBundleLoader.LoadLevel(strScene, 5, new ClientArrivalNotification(CallAfterFade)));
		}
	}

	/// <summary>
	/// Runs after the new level has loaded: stand up, stop dancing and leave any special state.
	/// </summary>
	private void CallAfterFade(object oData)
	{
		bSitting	= false;

		TurnOffSceneSpecificStates();
		ExtractFromSpecialState(false);
	}

	void OnProceedToLeave(string strKey)
	{
		StartCoroutine(LeaveAfterMessageBoxClears(strKey, 0.5f));
	}

	void OnCancelLeaving()
	{
		// Clearing the remembered key lets the same destination be prompted again later.
		LastLeaveRoomKey		= string.Empty;
	}
	
	/// <summary>
	/// strKey has the form "scene|spawn". The title uses the scene name with a store or ticket
	/// prefix removed and its first letter capitalized, so "lobby|Door_0" gives "Going to Lobby?".
	/// Stateroom, corridor and highhills names are replaced with generic or display text, and some
	/// destinations get a custom detail line.
	/// </summary>
	void PromptToLeaveScene(string strKey)
	{	
		string[]					LeaveRoomKey1			= strKey.Split("|".ToCharArray());
		
		if (LeaveRoomKey1[0].StartsWith("store"))	// new content will no longer use the store prefix so let's see if we can just kill some things off.....
		{
			LeaveRoomKey1[0] = LeaveRoomKey1[0].Replace(@"store", string.Empty);
			
		}
		else if (LeaveRoomKey1[0].StartsWith("ticket"))	// same goes for ticktlockers requested removal....
		{
			LeaveRoomKey1[0] = LeaveRoomKey1[0].Replace(@"ticket", string.Empty);
			
		}

		string										LeaveRoom0				= LeaveRoomKey1[0][0].ToString().ToUpper() + LeaveRoomKey1[0].Substring(1);
		string										LeaveRoomText			= "Going to "+LeaveRoom0+"?";
		string										LeaveRoom				= LeaveRoom0;
		if (LeaveRoom.ToLower().Contains("stateroom"))		// this will keep surreal from throwing up potentially embarrassing statroom## types of destinations on the leave map prompt....
		{
			LeaveRoom								= "the room";
			LeaveRoomText							= LeaveRoomText.Replace(LeaveRoom0, LeaveRoom);
		}
		else if (LeaveRoom.ToLower().Contains("corridor"))		// ditto here.
		{
			LeaveRoom								= "the corridor";
			LeaveRoomText							= LeaveRoomText.Replace(LeaveRoom0, LeaveRoom);
		}
        else if (LeaveRoom.ToLower().Contains("highhills"))		// ditto here.
        {
            LeaveRoom								= "Shoe Business";
            LeaveRoomText							= LeaveRoomText.Replace(LeaveRoom0, LeaveRoom);
        }




		string										LeaveRoomTextDetail		= "Are you sure you want to go to "+LeaveRoom+"?";



		if (	LeaveRoom.ToLower().Contains("lostisland")
			||	LeaveRoom.ToLower().Contains("realm")
			||	LeaveRoom.ToLower().Contains("dead"))
		{
			LeaveRoomTextDetail						= "Trips to alpha version of this adventure are free for now!  Try it?";
		}
		else if (LeaveRoom.ToLower().Contains("casino"))
		{
			LeaveRoomTextDetail						= "All the exciting casino games you know and love are coming soon!  Tour the facilities and get a preview of the exiting multiplayer 3D action!";
		}
		else if (LeaveRoom.ToLower().Contains("sweetdecor"))
		{
			LeaveRoomTextDetail						= "Check out Sweet Decor, where you will soon be able to get cool items to decorate your room!";
		}
		else if (LeaveRoom.ToLower().Contains("noahsark"))
		{
			LeaveRoomTextDetail						= "Check out Noah's Ark, where you can preview just some of the exotic virtual pets that you'll be able to get soon on Surreal!";
		}
			
		
		// Asking again for the same key does nothing until OnCancelLeaving clears
		// LastLeaveRoomKey; the key is not cleared when the player proceeds.
		if (strKey != LastLeaveRoomKey)
		{
			LastLeaveRoomKey							= strKey;//hold back users for leaving too many times while game is loading
			
				Surreal.ShowMessageBox(LeaveSceneChoice, LeaveRoomText, LeaveRoomTextDetail, strKey, null, MessageBox.MessageBoxType.YesNo, MessageBox.MessageBoxLevel.System, MessageBox.MessageBoxIcon.Question, 
									   string.Empty, STANDARD_BUTTON_COLOR);	
		}
	}

	#region Two Person Interaction Support

	/// <summary>
	/// The key has the form "name.expression", as built in
	/// PromptToConfirmTwoPersonInteractionWanted. On accept (choice 0), and only if that avatar
	/// exists and the expression parses as an integer, the menu animation expression + 31 plays.
	/// For example, expression 2 plays 33.
	/// </summary>
	void TwoPersonInteractionChoice(MessageBox.MessageBoxLevel mbLevel, string strKey, int iChoice, string EnteredText = null)
	{
		Surreal.CloseMessageBox (TwoPersonInteractionChoice, mbLevel);
		string[] strChosen = strKey.Split(new char[]{'.'});
		
		if (iChoice == 0)
		{
			GameObject go = GameObject.Find ("Avatars/" + strChosen[0]);
			
			if ((go != null) && (strChosen.Count() > 1))
			{
				int		iExpression		= 0;
				
				if (int.TryParse(strChosen[1], out iExpression))
				{
					PlayMenuDrivenAnimation(null, (iExpression) + 31);
				}
			}
		}
	}

	void PromptToConfirmTwoPersonInteractionWanted(	int iExpression,
													string sName)
	{
		// FaceCam is found once and then kept in camFaces.
		if (camFaces == null)
		{
			camFaces = GameObject.Find("FaceCam");
		}

		FaceCamMgr fcmTemp				= (object)camFaces.GetComponent("FaceCamMgr") as FaceCamMgr;

		GameObject goActor				= GameObject.Find("/Avatars/"+sName);

		// No prompt is shown when the named avatar is not under /Avatars.
		if (goActor != null)
		{
			Texture2D headshot				= fcmTemp.Headshot(goActor);
			
			Surreal.ShowMessageBox(TwoPersonInteractionChoice, 
			                       string.Empty, 
			                       TwoPersonMessageToConfirmer(sName, (TwoPersonExpressions)iExpression),
			                       sName+"."+iExpression.ToString(),
			                       headshot,
			                       MessageBox.MessageBoxType.AcceptIgnore, 
			                       MessageBox.MessageBoxLevel.Confirm, 
			                       MessageBox.MessageBoxIcon.Question, 
			                       string.Empty, STANDARD_BUTTON_COLOR);
		}
	}
	#endregion

	/// <summary>
	/// The door, if any, provides the spawn point, and the scene name is cut at its first
	/// underscore. If the target is the loaded level, a door means a local teleport; with no door,
	/// the leave prompt appears only when the room name does not contain this object's name. A
	/// loaded level that only starts with the target name also teleports. Any other scene is acted
	/// on only when bIsStar is set: restricted levels prompt for an upgrade, the rest prompt to
	/// leave.
	/// </summary>
	public void GotoNewScene(string strScene, Transform trDoor, int iLevel)
	{
		string				strFromDoor		= string.Empty;		
		
		if (trDoor != null)
		{
			strFromDoor = trDoor.name;
		}
		
		ExtractFromSpecialState(false);
		
		string				strSpawnPoint	= string.Empty;
		
		if (trDoor != null)
		{
			strSpawnPoint = FindSpawnPointForScene(ref strScene, strFromDoor, iLevel);
		}
		
		int					iFindPointIndex	= strScene.IndexOf('_');
		
		if (iFindPointIndex > 0)
		{
			strScene		= strScene.Substring(0, iFindPointIndex);								//get rid of the _<string> part.
		}

		Debug.Log ("Level: " + strScene);
		
		// The compare ignores case on both sides, so Lobby and lobby count as the same level.
		if (Application.loadedLevelName.ToLower() == strScene.ToLower())
		{
			Surreal.menu.HideMenu();
			
			if (trDoor != null)
			{
				ProcessTeleport(trDoor, false);
			}
			else if (PhotonNetwork.room.name.Contains(name) == false)
			{
				PromptToLeaveScene(strScene+"|"+strSpawnPoint);
			}
		}
		else if(Application.loadedLevelName.ToLower().StartsWith(strScene.ToLower()))	// this handles exergue_fore > exergueFore levels.
		{
			Surreal.menu.HideMenu();
			ProcessTeleport(trDoor, false);			
		}
		else
		{
			if (RestrictedLevel(strScene.ToLower()) && bIsStar)
			{
				Surreal.menu.HideMenu();
				PromptToUpgrade(strScene.ToLower());
			}
			else if (bIsStar)
			{
				Surreal.menu.HideMenu();
				PromptToLeaveScene(strScene+"|"+strSpawnPoint);
			}
		}
	}
	
	private	void	TurnOffSceneSpecificStates()
	{
		animator.SetInteger("dance", 0);
	}

	/// <summary>
	/// Index 0 and indexes past the end of astrLevels are ignored; the clicked object is used as
	/// the door and the index as the elevator level.
	/// </summary>
	void GotoLevel(GameObject go, int iAtlasIndex)
	{
		TurnOffSceneSpecificStates();

		ExtractFromSpecialState(false);

		if ((iAtlasIndex > 0) && (iAtlasIndex < astrLevels.Length))
		{
			GotoNewScene(astrLevels[iAtlasIndex], go.transform, iAtlasIndex);
		}
	}

	public Hashtable AddRigidBodyProperties (Rigidbody rigidBody)
	{
		Hashtable ret1				= new Hashtable();
		
		return ret1;
	}

	/// <summary>
	/// Returns one entry per usable object, keyed by its full name or, failing that, its hierarchy
	/// path, so two objects with the same name leave only the last one. Each entry holds the name,
	/// optional custom properties, the pose, rigidbody data, and one sub-table per child holding
	/// local position, rotation and scale.
	/// </summary>
	public Hashtable AddUsableObjects()
	{
		Hashtable					ompSceneObjProps			= new Hashtable();

		Object[]					allObjects					= Object.FindObjectsOfType(typeof(UsableObjectHandler));
		
		foreach (Object curObj in allObjects)
		{
			// FindObjectsOfType also returns subclasses; this check keeps only objects whose exact
			// type is UsableObjectHandler.
			if (curObj.GetType() == typeof(UsableObjectHandler))
			{
				UsableObjectHandler			availableObjectHandler		= ((UsableObjectHandler)curObj).gameObject.GetComponent<UsableObjectHandler>();

				// Objects the scene manages itself are left out.
				if (availableObjectHandler.ManagedByScene)
				{
					continue;
				}

				GameObject					avListObj					= availableObjectHandler.gameObject;
				
				if (avListObj != null)
				{
					Hashtable					ompAvObjProps				= new Hashtable();
					
					string						sAvObjName					= string.Empty;
					
					if (availableObjectHandler.UsableObjectFullName != null)
					{
						sAvObjName											= availableObjectHandler.UsableObjectFullName();
					}
					else
					{
						sAvObjName												= GetPath(avListObj.transform);
					}
					
					ompAvObjProps[SurrealNetworkState[SurrealNetworkStates.uoname]]	= sAvObjName;
                    
					if (availableObjectHandler.GetUsableObjectProperties != null)
					{
						ompAvObjProps[SurrealNetworkState[SurrealNetworkStates.uocustomprops]]	= availableObjectHandler.GetUsableObjectProperties();	
					}
					
					// A parented object stores its local pose plus the parent's path and world
					// pose; an unparented object stores its world pose.
					if (avListObj.transform.parent != null)
					{
						string						sParentName			= GetPath(avListObj.transform.parent);
						
						Hashtable					ompParentObj		= new Hashtable();

						ompParentObj[SurrealNetworkState[SurrealNetworkStates.uoname]] = sParentName;

						ompParentObj[SurrealNetworkState[SurrealNetworkStates.position]] = avListObj.transform.parent.position;
						ompParentObj[SurrealNetworkState[SurrealNetworkStates.rotation]] = avListObj.transform.parent.rotation;
						
						ompAvObjProps[SurrealNetworkState[SurrealNetworkStates.uoparent]] = ompParentObj;
						
						ompAvObjProps[SurrealNetworkState[SurrealNetworkStates.position]] = avListObj.transform.localPosition;
						ompAvObjProps[SurrealNetworkState[SurrealNetworkStates.rotation]] = avListObj.transform.localRotation;	
					}
					else			
					{		
						ompAvObjProps[SurrealNetworkState[SurrealNetworkStates.position]] = avListObj.transform.position;
						ompAvObjProps[SurrealNetworkState[SurrealNetworkStates.rotation]] = avListObj.transform.rotation;
					}	
					
					Rigidbody		rigidBody			= avListObj.GetComponent<Rigidbody>();							
					
					if (rigidBody != null)
					{
						ompAvObjProps[SurrealNetworkState[SurrealNetworkStates.uorigidbody]] = AddRigidBodyProperties (rigidBody);
					}
					
					foreach (Transform curChildTrans in avListObj.transform)			//Grab our props from the previous property set
					{
						Hashtable						ompChildObj			= new Hashtable();
						
						ompChildObj[SurrealNetworkState[SurrealNetworkStates.position]]	= curChildTrans.localPosition;
						ompChildObj[SurrealNetworkState[SurrealNetworkStates.rotation]]	= curChildTrans.localRotation;
						ompChildObj[SurrealNetworkState[SurrealNetworkStates.uoscale]]	= curChildTrans.localScale;
						
						// Child tables are keyed by the child's own name in the same table as the
						// state keys.
						ompAvObjProps[curChildTrans.name] = ompChildObj;
					}						
					
					
					ompSceneObjProps[sAvObjName] = ompAvObjProps;
				}
			}
		}
		
		return ompSceneObjProps;
	}
}
