using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Leap;

public class GetServingPerson : MonoBehaviour
{
	// Rolls this script is handling.
	public SurrealNPCRoleSelector.NPCRoles Role;
	public Transform trServingPersonSeats;
	public List<Hairdresser> hairdressers;		// Because there may be more than one?
	public List<TattooArtist> tattooartists;	// Because there may be more than one?
	public List<Transform> ServingPoints;
	public List<Transform> ServingChairs;
	private Dictionary<int, string> ServingPersonsSeatsDictionary;
	private bool bAllServersInitialized = false;
	private bool bFirstTime = true;

	private void OnPlayerConnectedToStore(PhotonPlayer player)
	{
	}
    #region mono
    IEnumerator Start()
	{
		hairdressers = new List<Hairdresser>();
		tattooartists = new List<TattooArtist>();
		ServingPersonsSeatsDictionary = new Dictionary<int, string>();
		foreach(Transform trChild in trServingPersonSeats)
		{
			string sKey = GetPath(trChild);
			// Seats are keyed by the hash of their full path, the same value that animators report
			// in "CurrentInteractor". Two seats with the same path would make Add throw.
			var iHashKey = Animator.StringToHash(sKey);
			ServingPersonsSeatsDictionary.Add(iHashKey, sKey);
		}

		// Both lists start empty, so this waits until some other script adds a hairdresser or
		// tattoo artist to them; if none is ever added, the coroutine never ends.
		while(hairdressers.Count == 0 && tattooartists.Count == 0)
		{
			yield return 0;
		}

		bool bAllInitialized = true;
		// Confirm that we have at least one hairdresser and that they are all initialized.
		if(hairdressers.Count > 0)
		{
			// Every frame the whole list is scanned again, so serving persons added or initialized
			// while this loop runs are still covered.
			do
			{
				bAllInitialized = true;
				for(int i=0;i<hairdressers.Count;i++)
				{
					if(!hairdressers[i].bInitialized)
					{
						bAllInitialized = false;
						break;
					}
				}
				// Yields even when all are initialized, so the ready flag is set one frame after
				// the last one finishes initializing.
				yield return 0;
			} while(!bAllInitialized);
		}

		// Wait for tattoo artists to initialize:
		if(tattooartists.Count > 0)
		{
			do
			{
				bAllInitialized = true;
				for(int i=0;i<tattooartists.Count;i++)
				{
					if(!tattooartists[i].bInitialized)
					{
						bAllInitialized = false;
						break;
					}
				}
				yield return 0;
			} while(!bAllInitialized);
		}

		// All serving persons are initialized.
        bAllServersInitialized = true;
	}
    // Once everything is setup, make sure we handle our Hairdresser.
	private void Update()
	{
        // Update() for Hairdressers to make sure they get customers after the Terrain is in place.
        if (bAllServersInitialized && bFirstTime)
        {
            // Customer processing is deferred until locations are loaded and no cast is being
            // processed; before that, potential customers may not be in place.
            if (Hotspot.hotSunavi != null && Hotspot.hotSunavi.monoLocationManager != null &&
                Hotspot.hotSunavi.monoLocationManager.bLocationsLoaded && !Hotspot.bProcessingCast)
			{
				if(hairdressers != null && hairdressers.Count > 0)
				{
					// Clearing the flag makes this first pass run only once; later customers come
					// through ProcessCustomerHeadedToSeat.
					bFirstTime = false;
					ProcessNewCustomer(true, null);
				}

				// When both lists hold entries, ProcessNewCustomer runs twice in the same frame,
				// but it only acts on the list matching Role.
				if(tattooartists != null && tattooartists.Count > 0)
				{
					bFirstTime = false;
					ProcessNewCustomer(true, null);
				}
			}
		}
	}
	#endregion

	public void OnServingPointArrival(System.Object sObject)
	{
		Hairdresser hairdresser = null;
		TattooArtist tattooartist = null;
		// This is an exact type match, so a subclass of Hairdresser or TattooArtist matches
		// neither branch and nothing happens. A null argument throws here.
		if(sObject.GetType() == typeof(Hairdresser))
		{
			hairdresser = sObject as Hairdresser;
		}
		else if(sObject.GetType() == typeof(TattooArtist))
		{
			tattooartist = sObject as TattooArtist;
		}

		if(hairdresser != null)
		{
			Debug.LogWarning(hairdresser.name + " got to his serving point");

			// Play greeting animation.
			// Second step in the series of events below:
			hairdresser.ProcessSittingCustomer(GetComponent<SurrealHairDialog>());
		}
		else if(tattooartist != null)
		{
			// Play greeting animation.
			// Second step in the series of events below:
			tattooartist.ProcessSittingCustomer(GetComponent<SurrealTattooDialog>());
		}
	}

	//method to get full path of objects
	public string GetPath (Transform current)
	{
		// Builds a slash-separated path from the root, e.g. "/Salon/Seats/Seat_1". It must match
		// the path form used for the seat hashes, or the lookups fail.
		if (current.parent == null) {
			return "/" + current.name;
		}
		return GetPath (current.parent) + "/" + current.name;
	}

	public SurrealNavAgent GetCustomer(SurrealNavAgent sunaviServingPerson)
	{
		SurrealNavAgent sunaviCustomer = null;

		if(sunaviServingPerson != null)
		{
			// Finds the serving point nearest the serving person; with an empty ServingPoints
			// list, fMinDistance stays infinite and no customer is returned.
			var fMinDistance = Mathf.Infinity;
			var fCurrentDistance = Mathf.Infinity;
			Transform trServingPoint = null;
			string sServinPoint = String.Empty;
			foreach(var trServer in ServingPoints)
			{
				fCurrentDistance = Vector3.Distance(sunaviServingPerson.transform.position, trServer.position);
				if(fCurrentDistance < fMinDistance)
				{
					fMinDistance = fCurrentDistance;
					trServingPoint = trServer;
				}
			}

			// Only go on when the serving person stands at the closest serving point:
			if(fMinDistance < 0.2f)
			{
				sServinPoint = GetPath(trServingPoint);
				// We need to find who is sitting in chairs.
				SurrealNavAgent[] agentCustomers = GameObject.FindObjectsOfType<SurrealNavAgent>();
				if(agentCustomers != null)
				{
					foreach(var customer in agentCustomers)
					{
						if(sunaviCustomer != null)
						{
							break;
						}
						// Only agents whose role contains "player" in any case count as customers,
						// so NPCs seated in chairs are ignored.
						if(!customer.strRole.ToLower().Contains("player"))
						{
							continue;
						}
						// If the customer is at chair with this serving point, associate him with this hairdresser.
						Animator aCustomer = customer.GetComponent<Animator>();
						if(aCustomer != null)
						{
							// Then, we need to know if the player is sitting down:
							if(aCustomer.GetBool("sit") || aCustomer.GetInteger("tattoosit") != 0)
							{
								// MyChair returns a path hash comparable with
								// Animator.StringToHash of a chair's path; 0 means not seated.
								int iCustomerSeat = customer.MyChair();
								if(iCustomerSeat != 0)
								{
									// Get the hashes on your chairs.
									foreach(Transform trChair in ServingChairs)
									{
										string sChair = GetPath(trChair);
										var iHashChair = Animator.StringToHash(sChair);
										if(iHashChair == iCustomerSeat)
										{
											sunaviCustomer = customer;
											break;
										}
									}
								}
							}
						}
					}
				}
			}
		}

		return sunaviCustomer;
	}

	// Figure out which seat that you will establish as the server's seat.
	public Transform GetAvailableServingPersonSeat(SurrealNavAgent sunaviServingPerson)
	{
		Transform trServingPersonSeat = null;
		int iTaken = 0;
		List<string> servingPersonSeats = new List<string>();

		if(sunaviServingPerson != null)
		{
			// Scans every Animator in the scene each call, so the cost grows with the number of
			// animated objects.
			Animator[] anims = (Animator[])GameObject.FindObjectsOfType(typeof(Animator));
			foreach(Animator anim in anims)
			{
				// First, see if anyone is sitting at a chair.
				int iInteractedSeat = anim.GetInteger("CurrentInteractor");
				if(iInteractedSeat == 0)
				{
					continue;
				}
				// Okay, so there is someone at this chair.
				// So it was me the one at the seat, assign it to me.
				if(sunaviServingPerson.gameObject == anim.gameObject)
				{
					// Only hashes of this script's seats count; interactions with other objects
					// are skipped.
					if(ServingPersonsSeatsDictionary.ContainsKey(iInteractedSeat))
					{
						// A seat already held by this serving person is chosen first and kept by
						// the loop below.
						trServingPersonSeat = GameObject.Find(ServingPersonsSeatsDictionary[iInteractedSeat]).transform;
					}
				}
				// Someone else is at a serving person seat, so they are taken.
				else
				{
					if(ServingPersonsSeatsDictionary.ContainsKey(iInteractedSeat))
					{
						string sParentName = ServingPersonsSeatsDictionary[iInteractedSeat];
						servingPersonSeats.Add(sParentName);
					}
				}
			}

			// Now that we've found the Seats that are taken, let's figure out an available seat:
			foreach(Transform trSeat in trServingPersonSeats)
			{
				string servingSeatName = GetPath(trSeat);
				// Taken seats are compared by full path; if every seat is taken, the result stays
				// null or keeps the serving person's own seat.
				if(trServingPersonSeat == null && !servingPersonSeats.Contains(servingSeatName))
				{
					trServingPersonSeat = trSeat;
					break;
				}
			}
		}

		return trServingPersonSeat;
	}

	// This only happens when the customer is headed to a chair but is closer to another serving point in an adjacent chair.
	// (see above for the more normal route to finding out where the customer will end up).
	// Find which ServingPoint that the customer ended up closest to, then find next closest chair and start person going there:
	public void ProcessCustomerHeadedToSeat(SurrealNavAgent sunaviNewCustomer, Transform trSeat)
	{
		// Determine if this particular customer has a tattoo artist/hairdresser. If so, then this script
		// needs to tell the serving person to head towards the chair that is closest to the customer.
		bool bProcessedCustomer = false;
		if(hairdressers.Count > 0)
		{
			foreach(Hairdresser hairdresser in hairdressers)
			{
				if(hairdresser.sunaviCustomer == sunaviNewCustomer)
				{
					// Then we will head to this seat.
					string[] trSeatName = trSeat.name.Split(new char[]{'_'});
					bProcessedCustomer = true;
					// Determine whether the seat is a part of this GetServingPerson script:
					if(trSeat.parent == transform)
					{
						// We need to figure out which serving point to send our hairdresser to.
						foreach(var servingPoint in ServingPoints)
						{
							var servingPointNameArray = servingPoint.name.Split(new char[]{'_'});
							if(servingPointNameArray[1] == trSeatName[1])
							{
								// We'll simply send the Hairdresser to this point.
								int iPointVal = int.Parse(trSeatName[1]);
								// Sent to all clients so every client plays the same walk.
								Hotspot.Router.RPC("RequestNPCInteraction",
				                   PhotonTargets.All,
				                   new object[]
				                   {
						            hairdresser.name,
						            "Walk",
						            iPointVal
				                  });
								break;
							}
						}
					}
				}
			}
		}

		if(tattooartists.Count > 0)
		{
			foreach(TattooArtist tattooartist in tattooartists)
			{
				if(tattooartist.sunaviCustomer == sunaviNewCustomer)
				{
					// Then we will head to this seat.
					string[] trSeatName = trSeat.name.Split(new char[]{'_'});
					bProcessedCustomer = true;
					// We need to figure out which serving point to send our tattoo artist to.
					foreach(var servingPoint in ServingPoints)
					{
						var servingPointNameArray = servingPoint.name.Split(new char[]{'_'});
						if(servingPointNameArray[1] == trSeatName[1])
						{
							// We'll simply send the tattoo artist to this point.
							int iPointVal = int.Parse(trSeatName[1]);
							Hotspot.Router.RPC("RequestNPCInteraction",
							                   PhotonTargets.All,
							                   new object[]
							                   {
						            tattooartist.name,
						            "Walk",
						            iPointVal
						      });
							break;
						}
					}
				}
			}
		}

		// Nobody serves this customer yet, so treat him as a new customer.
		if(!bProcessedCustomer)
		{
			// Only customers not yet linked to any serving person are handed to
			// ProcessNewCustomer, which acts only on the master client.
			ProcessNewCustomer(false, trSeat);
		}
	}

	// This is our initiating event based on the potential customers we find in the area.
	public void ProcessNewCustomer(bool bFirstTime, Transform trSeat)
	{
		// Only the master client needs to tell the script what to do.
		if(PhotonNetwork.isMasterClient)
		{
			// Pick the serving person according to the role this script handles.
			Hairdresser hairdresser = null;
			TattooArtist tattooartist = null;
			switch(Role)
			{
			case SurrealNPCRoleSelector.NPCRoles.Hairdresser:
				// If every serving person is busy, none is chosen.
				foreach(Hairdresser hdresser in hairdressers)
				{
					// Stop with the first available hairhdresser.
					if(hdresser.sunaviCustomer == null)
					{
						hairdresser = hdresser;
						break;
					}
				}
				break;
			case SurrealNPCRoleSelector.NPCRoles.TattooArtist:
				foreach(TattooArtist ttartist in tattooartists)
				{
					// Stop with the first available tattoo artist.
					if(ttartist.sunaviCustomer == null)
					{
						tattooartist = ttartist;
						break;
					}
				}
				break;
			default:
				break;
			}

			// Offer every potential customer who isn't served yet to the chosen serving person:
			if(hairdresser != null)
			{
				SurrealNavAgent[] agents = Hotspot.PotentialCustomers();
				foreach(SurrealNavAgent agent in agents)
				{
					bool bFound = false;
					// Each unserved potential customer is greeted in turn by the same chosen
					// serving person.
					foreach(Hairdresser hdresser in hairdressers)
					{
						if(hdresser.sunaviCustomer == agent)
						{
							bFound = true;
							break;
						}
					}
					// Found a customer to serve, do your thing!
					if(!bFound)
					{
						hairdresser.GreetOurCustomer(agent, bFirstTime, trSeat);
					}
				}
			}

			if(tattooartist != null)
			{
				SurrealNavAgent[] agents = Hotspot.PotentialCustomers();
				foreach(SurrealNavAgent agent in agents)
				{
					bool bFound = false;
					foreach(TattooArtist ttartist in tattooartists)
					{
						if(ttartist.sunaviCustomer == agent)
						{
							bFound = true;
							break;
						}
					}
					// Found a customer to serve, do your thing!
					if(!bFound)
					{
						tattooartist.GreetOurCustomer(agent, bFirstTime, trSeat);
					}
				}
			}
		}
	}

    private void OnConnectedToRoom(bool bPlay)
	{
	}
}
