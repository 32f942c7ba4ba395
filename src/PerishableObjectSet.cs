/*
 * Tracks how many makeup or shaver kits remain in a room's set, shows the inside of each full kit,
 * and keeps each kit's empty flag in the room details. Start takes the visited room, or else the
 * player's own, and counts full kits from the saved list, first calling OnSurrealClick with no
 * target so that the visuals and the list match. Clicks from the Interactor call OnSurrealClick
 * with a target: outside stores only room owners may use a kit, each use lowers the count, and
 * running out offers a refill through ProceedToRefill. Changes are saved with
 * HotelServices.UpdateRoomDetails.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class PerishableObjectSet : MonoBehaviour 
{
	public int AvailableCount = 0;
	public string SKUName;
	public string ItemName;
	public bool ThisPlayersRoom = false;

	Interactor ic;
	HotelServices.Lodging thisRoom = null;

	void Start () 
	{
		ThisPlayersRoom = false;
		ic = GetComponent<Interactor>();
		if (null != ic)
		{
			ic.ClickHandlerCallback = OnSurrealClick;
		}

		if (!Application.loadedLevelName.StartsWith("stateroom"))
		{
			// Store scenes keep this single use, so the first click there brings up the refill
			// prompt; other non-stateroom scenes overwrite it below.
			AvailableCount = 1;
		}

		// Strips the four-character _set suffix, so makeup_set gives makeup; a name shorter than
		// the suffix makes Substring throw.
		ItemName = name.Substring(0,(name.Length - "_set".Length));

		if (!Application.loadedLevelName.StartsWith("store"))
		{
			ItemName = name.Substring(0,(name.Length - "_set".Length));
			if (HotelServices.myVisitingRoom != null)
			{
				thisRoom = HotelServices.myVisitingRoom;
			}
			else
			{
				thisRoom = HotelServices.myRoom;
			}
			// With no room at all, every child kit counts as full.
			if (null == thisRoom)
			{
				AvailableCount = transform.childCount;
			}
			else
			{
				if (ItemName.ToLower().StartsWith("makeup"))
				{
					AvailableCount = 0;
					// No saved list, or an empty one, means no kit has been used, so every child
					// counts.
					if (null == thisRoom.RoomDetail.makeupkits)
					{
						AvailableCount = transform.childCount;
					}
					else if (thisRoom.RoomDetail.makeupkits.Count == 0)
					{
						AvailableCount = transform.childCount;
					}
					else
					{
						// Called with a null target, this only syncs the visible contents with
						// saved state; it does not use up a kit. It runs once, before the count,
						// as it adds kits that have no saved entry to the list.
						OnSurrealClick(null);
						foreach(HotelServices.MakeupKit mk in thisRoom.RoomDetail.makeupkits)
						{
							// Only saved kits whose parent path equals this set's full path count,
							// so sets with the same name elsewhere keep separate entries.
							if (!mk.empty && mk.parentpath == GetPath(transform))
							{
								AvailableCount ++;
							}	
						}
					}
				}
				else if (ItemName.ToLower().StartsWith("shaver"))
				{
					AvailableCount = 0;
					if (null == thisRoom.RoomDetail.shaverkits)
					{
						AvailableCount = transform.childCount;
					}
					else if (thisRoom.RoomDetail.shaverkits.Count == 0)
					{
						AvailableCount = transform.childCount;
					}
					else
					{
						OnSurrealClick(null);
						foreach(HotelServices.ShaverKit sk in thisRoom.RoomDetail.shaverkits)
						{
							if (!sk.empty && sk.parentpath == GetPath(transform))
							{
								AvailableCount ++;
							}	
						}
					}
				}
			}
		}
	}

    void Update()
    {

    }

	/// <summary>
	/// Only closes the message box; a non-owner's click changes nothing else.
	/// </summary>
	void CantTouchThis(MessageBox.MessageBoxLevel mbLevel, string strKey, int iChoice, string EnteredText = null)
	{
		Surreal.CloseMessageBox(CantTouchThis,mbLevel);
	}
	void ProceedToRefill(MessageBox.MessageBoxLevel mbLevel, string strKey, int iChoice, string EnteredText = null)
	{
		Surreal.CloseMessageBox(ProceedToRefill,mbLevel);
		if (iChoice == 0) //Complete Replenish the whole set
		{
			// Each child kit's inside object is shown again, even when no room is known.
			foreach(Transform t in transform)
			{
				foreach(Transform t2 in t)
				{
					if (t2.name.ToLower().Contains("inside"))
					{
						t2.gameObject.SetActive(true);
					}
				}
			}
			if (null == thisRoom)
			{
				return;
			}
			if (ItemName.ToLower().StartsWith("makeup"))
			{
				AvailableCount = 0;
				if (null == thisRoom.RoomDetail.makeupkits)
				{
					AvailableCount = transform.childCount;
				}
				else if (thisRoom.RoomDetail.makeupkits.Count == 0)
				{
					AvailableCount = transform.childCount;
				}
				else
				{
					foreach(HotelServices.MakeupKit mk in thisRoom.RoomDetail.makeupkits)
					{
						// Every saved kit of this set is marked full, and the count becomes the
						// number of saved entries for this set, not the child count.
						if (mk.parentpath == GetPath(transform))
						{
							mk.empty = false;
							AvailableCount ++;	
						}
					}
				}
			}
			else if (ItemName.ToLower().StartsWith("shaver"))
			{
				AvailableCount = 0;
				if (null == thisRoom.RoomDetail.shaverkits)
				{
					AvailableCount = transform.childCount;
				}
				else if (thisRoom.RoomDetail.shaverkits.Count == 0)
				{
					AvailableCount = transform.childCount;
				}
				else
				{
					foreach(HotelServices.ShaverKit sk in thisRoom.RoomDetail.shaverkits)
					{
						if (sk.parentpath == GetPath(transform))
						{
							sk.empty = false;
							AvailableCount ++;	
						}
					}
				}
			}
			// Saved only when a room is known; the early return above skips it.
			StartCoroutine(HotelServices.UpdateRoomDetails(thisRoom));
		}
	}

	/// <summary>
	/// Builds the path from the root down, as in /Room/Shelf/makeup_set, with a leading slash and
	/// no trailing one.
	/// </summary>
	public string GetPath(Transform current)
	{
		if (current.parent == null)
		{
			return "/" + current.name;
		}
		return GetPath(current.parent) + "/" + current.name;
	}

	public void OnSurrealClick(GameObject goTarget = null)
	{
		string UpsellLocationName = string.Empty;
		// Store scenes always allow use; elsewhere a call with no target counts as the owner's own
		// sync, and a click must pass the owner check below.
		ThisPlayersRoom = Application.loadedLevelName.StartsWith("store") ? true : goTarget == null;
		// A visited room arrives after Start (StateRoomExit asks for it), so it is taken here, as the other room
		// scripts take the room at the click.
		if (!Application.loadedLevelName.StartsWith("store") && HotelServices.myVisitingRoom != null) thisRoom = HotelServices.myVisitingRoom;
		// Without a target or the local avatar, the owner check, the count and both prompts are
		// all skipped.
		if (null != Hotspot.hotSunavi && null != goTarget)
		{
			UpsellLocationName = Hotspot.hotSunavi.bIsFemale ? "Rapunzel" : "Cutaways";
			//THIS LOGIC WAS ADDED SO THAT THEY CAN ONLY USE THE STUFF IN THEIR ROOM
			if (thisRoom !=null )
			{
				foreach (string own in thisRoom.Owners)
				{
					// Owners are matched by the signed-in user's ID.
					if (FBRouter.fbAuth.authResponse.userID == own)
					{
						ThisPlayersRoom = true;
						break;
					}
				}
				if (!ThisPlayersRoom)
				{
					string title = "You Can't Use This " + ItemName;
					string message = "You can only use " + ItemName + "s that belong to you.  You can use the ones in your room or go to " + UpsellLocationName;
					Surreal.ShowMessageBox(CantTouchThis,title,message,Hotspot.hotSunavi.name,null,MessageBox.MessageBoxType.OK,MessageBox.MessageBoxLevel.Important,MessageBox.MessageBoxIcon.Attention,null,"#736c40");
				}
			}
			if (ThisPlayersRoom)
			{
				if (goTarget != null)
				{
					// The count drops before the check, so a set at 1 reaches 0 and brings up the
					// refill prompt on this same use.
					if (--AvailableCount < 1)
					{
						string title = "You're Out Of " + ItemName + "s";
						string message = "You've used your last " + ItemName + ".  You can get more at " + UpsellLocationName + " or get them delivered.";
						string PositiveButton = "Get It Delivered, I'll Buy Later";
						// Outside staterooms the prompt offers a session instead of a delivery.
						if (!Application.loadedLevelName.StartsWith("stateroom"))
						{
							string QuestionTopic = Hotspot.hotSunavi.bIsFemale ? "makeup session?" : "shaving session?";
							title = "Get a " + QuestionTopic;
							message = string.Empty;
							PositiveButton = "Get It?, No Thanks";
						}
						Surreal.ShowMessageBox(ProceedToRefill,title,message,Hotspot.hotSunavi.name,null,MessageBox.MessageBoxType.Freeform,MessageBox.MessageBoxLevel.Confirm,MessageBox.MessageBoxIcon.Question,PositiveButton,"#736c40");
					}
				}
			}
		}
		if (!ThisPlayersRoom)
		{
			return;
		}
		if (!Application.loadedLevelName.StartsWith("store") && thisRoom !=null)
		{
			ItemName = name.Substring(0,(name.Length - "_set".Length));

			// The gender string decides which kit list is created and which set stays active; any
			// value not starting with m counts as female.
			bool IAmMale = FBRouter.FacebokIdentity.gender.ToLower().StartsWith("m");
			if (!IAmMale && null == thisRoom.RoomDetail.makeupkits)
			{
				thisRoom.RoomDetail.makeupkits = new List<HotelServices.MakeupKit>();
			}
			if (IAmMale && null == thisRoom.RoomDetail.shaverkits)
			{
				thisRoom.RoomDetail.shaverkits = new List<HotelServices.ShaverKit>();
			}
			bool MatchToGender = (IAmMale && ItemName.ToLower().StartsWith("shaver")) || (!IAmMale && ItemName.ToLower().StartsWith("makeup"));
			if (!MatchToGender)
			{
				// A set for the other gender is hidden, and nothing is saved for it.
				gameObject.SetActive(false);
				return;
			}

			foreach(Transform kiteach in transform)
			{
				bool bAlreadyListed = false;
				string [] nameparts = kiteach.name.Split('_');
				// Each child's name needs an integer after its first underscore, as in kit_2;
				// int.Parse throws otherwise.
				int Ordinant = int.Parse(nameparts[1]);
				// Kits whose number is below the remaining count stay full; with AvailableCount 2,
				// kits 0 and 1 show and the rest are empty. On a sync a kit with no saved entry
				// has never been used, so it shows full.
				bool ShowThis = goTarget == null ? true : Ordinant < AvailableCount;

				foreach(Transform t2 in kiteach)
				{
					if (t2.name.ToLower().Contains("inside"))
					{
						if (ItemName.ToLower().StartsWith("makeup"))
						{
							foreach(HotelServices.MakeupKit roomkit in thisRoom.RoomDetail.makeupkits)
							{
								if (roomkit != null)
								{
									string rkname = roomkit.name;
									string knametarget = kiteach.name;
									string rkparentpath = roomkit.parentpath == null ? string.Empty : roomkit.parentpath;
									string myparentpath = GetPath(transform);
									// A saved kit matches by both kit name and set path; its name
									// and path are then written back unchanged.
									if (rkname == knametarget && rkparentpath == myparentpath)
									{
										roomkit.name = kiteach.name;
										roomkit.parentpath = GetPath(transform);
										// A sync restores the saved state; a click recomputes it
										// from the count and stores the result.
										if (goTarget == null) ShowThis = !roomkit.empty;
										else
										{
											ShowThis = Ordinant < AvailableCount;
											roomkit.empty = !ShowThis;
										}
										bAlreadyListed = true;
									}
								}
							}
						}
						else if (ItemName.ToLower().StartsWith("shaver"))
						{
							foreach(HotelServices.ShaverKit roomkit in thisRoom.RoomDetail.shaverkits)
							{
								if (roomkit != null)
								{
									string rkname = roomkit.name;
									string knametarget = kiteach.name;
									string rkparentpath = roomkit.parentpath == null ? string.Empty : roomkit.parentpath;
									string myparentpath = GetPath(transform);
									if (rkname == knametarget && rkparentpath == myparentpath)
									{
										roomkit.name = kiteach.name;
										roomkit.parentpath = GetPath(transform);
										if (goTarget == null) ShowThis = !roomkit.empty;
										else
										{
											ShowThis = Ordinant < AvailableCount;
											roomkit.empty = !ShowThis;
										}
										bAlreadyListed = true;
									}
								}
							}
						}
						t2.gameObject.SetActive(ShowThis);
						
						// Kits seen for the first time are added with the state just shown, so
						// later passes find them.
						if (!bAlreadyListed)
						{
							if (ItemName.ToLower().StartsWith("makeup"))
							{
								HotelServices.MakeupKit newKit = new HotelServices.MakeupKit();
								newKit.name = kiteach.name;
								newKit.parentpath = GetPath(transform);
								newKit.empty = !ShowThis;
								thisRoom.RoomDetail.makeupkits.Add(newKit);
							}
							else if (ItemName.ToLower().StartsWith("shaver"))
							{
								HotelServices.ShaverKit newKit = new HotelServices.ShaverKit();
								newKit.name = kiteach.name;
								newKit.parentpath = GetPath(transform);
								newKit.empty = !ShowThis;
								thisRoom.RoomDetail.shaverkits.Add(newKit);
							}
						}
					}
				}
			}
			// A sync only updates the list in memory; only a click saves it.
			if (null !=goTarget)
			{
				StartCoroutine(HotelServices.UpdateRoomDetails(thisRoom));
			}
		}
	}
}
