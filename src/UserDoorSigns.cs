/*
 * Fills the deck's door signs with names and pictures. Start gathers the signs tagged
 * "stateroom_id", and the first Update uses them. PopulateMyDeck marks the player's own door and
 * other occupied rooms from HotelServices data, then builds two friend queues, one in list order
 * and one reversed. PopulateUnusedRoomsWithFriends writes a queued friend's image id and initials
 * onto each unoccupied sign. ShuffleFriend rotates the chosen queue one step and refills the
 * signs.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using System.Collections;

public class UserDoorSigns : MonoBehaviour {
    public Texture2D LockedState;
    public Texture2D UnlockedState;
    public static Dictionary<string, Texture> FriendDoorImages = new Dictionary<string, Texture>();
    /// <summary>
    /// Keyed by friend id; friends listed here are never suggested on a sign, and being static it
    /// is shared by every instance.
    /// </summary>
    public static Dictionary<string, FBRouter.Friend> ReservedFriendsList = new Dictionary<string, FBRouter.Friend>();
    private const double ReservationRatio = .125f;
    private GameObject[] stateroom_ids;
    private GameObject goMyRoom;
    /// <summary>
    /// Delays the one-time population to the first Update, after Start has filled stateroom_ids.
    /// </summary>
    private bool bPostStartInitials = true;
    private  Queue<FBRouter.Friend> stateroomsqforward = new Queue<FBRouter.Friend>();
    private Queue<FBRouter.Friend> stateroomsqbackward = new Queue<FBRouter.Friend>();
    /// <summary>
    /// Holds a reference to the forward or backward queue, not a copy, so rotating it rotates that
    /// queue.
    /// </summary>
    private Queue<FBRouter.Friend> stateroomsq = new Queue<FBRouter.Friend>();
    /// <summary>
    /// Remembers the last shuffle direction; when it changes, the newly chosen queue is first
    /// realigned to the tag's current friend.
    /// </summary>
    private static bool bPreviousDirectionRight = false;

    void Awake()
    {
        GameObject goFBRouter = GameObject.Find("FBRouter");
        if (goFBRouter != null)
        {
            FBRouter fbr = goFBRouter.GetComponent<FBRouter>();
            if (fbr != null)
                fbr.GetFBFriends();
        }
    }

    private void PopulateMyDeck()
    {
        String myDoor = String.Empty;
        if ( HotelServices.myRoom != null )
        {
            // Pads short numbers to three digits to match sign names, e.g. "7" becomes "007";
            // Convert.ToInt32 throws on a non-numeric number.
            if (HotelServices.myRoom.RoomNumber.Length < 3)
            {
                Int32 roomBase = Convert.ToInt32(HotelServices.myRoom.RoomNumber);
                HotelServices.myRoom.RoomNumber = roomBase.ToString("D3");
            }
            myDoor = "UserDoorSign_" + HotelServices.myRoom.RoomNumber;
        }
        goMyRoom = GameObject.Find(myDoor);
        if (goMyRoom != null)
        {
            goMyRoom.transform.Find("door_name_tag").gameObject.GetComponent<TextMesh>().text = FBRouter.SuggestedAvatarName;
            goMyRoom.transform.Find("door_name_tag").gameObject.GetComponent<FBImageSetter>().FBImageID = FBRouter.FacebokIdentity.id;
            goMyRoom.transform.Find("lock/default").gameObject.GetComponent<RoomRoulette>().CompleteReservation();
            // Renames the child, e.g. RoomType "Suite" gives "Door_suite".
            goMyRoom.transform.Find("Door_StateRoom").name = "Door_" + HotelServices.myRoom.RoomType.ToLower();
        }

        if (HotelServices.myDeck != null)
        {
            foreach (HotelServices.Lodging hl in HotelServices.myDeck.deckDetail.Rooms)
            {
                // A non-empty FBUserID marks an occupied room; it is matched to the first sign
                // with the same padded number, skipping the player's own door.
                if (hl.FBUserID != String.Empty)
                {
                    foreach (GameObject go in stateroom_ids)
                    {
                        if (go.name == myDoor)
                            continue;
                        // These numbers are padded to three digits too, as sign names are.
                        if (go.name == "UserDoorSign_" + hl.RoomNumber.PadLeft(3, '0'))
                        {
                            go.transform.Find("door_name_tag").gameObject.GetComponent<TextMesh>().text = hl.AvatarName;
                            go.transform.Find("door_name_tag").gameObject.GetComponent<FBImageSetter>().FBImageID = hl.FBUserID;
                            go.transform.Find("lock/default").gameObject.GetComponent<RoomRoulette>().CompleteReservation();
                            go.transform.Find("Door_StateRoom").name = "Door_" + hl.RoomType.ToLower();
                            break;
                        }
                    }
                }
            }

            // Null entries are skipped. With friends A, B, C, forward becomes A, B, C, me and
            // backward becomes C, B, A, me once the player is appended.
            for (Int32 index = 0; index < FBRouter.FBFriendsList.data.Count; ++index)
            {
                if (FBRouter.FBFriendsList.data[index] != null)
                {
                    stateroomsqforward.Enqueue(FBRouter.FBFriendsList.data[index]);
                }
            }

            for (Int32 index = FBRouter.FBFriendsList.data.Count - 1; index >= 0; --index)
            {
                if (FBRouter.FBFriendsList.data[index] != null)
                {
                    stateroomsqbackward.Enqueue(FBRouter.FBFriendsList.data[index]);
                }
            }

            FBRouter.Friend friend = new FBRouter.Friend();
            friend.id = FBRouter.FacebokIdentity.id;
            friend.name = FBRouter.SuggestedAvatarName;
            stateroomsqbackward.Enqueue(friend);
            stateroomsqforward.Enqueue(friend);
            stateroomsq = stateroomsqforward;
        }
    }

    private void SuggestFriendForRoom(Transform tr, FBRouter.Friend friend)
    {
        tr.gameObject.GetComponent<FBImageSetter>().FBImageID = friend.id;
        // Keeps the first word whole and reduces later ones to their first letter, e.g. "Ann Marie
        // Lee" becomes "AnnML".
        String[] names = friend.name.Split(' ');
        string initials = string.Empty;
        foreach (String s in names)
        {
            if (initials == string.Empty) initials += s;
            else initials += s.Substring(0, 1);
        }
        tr.gameObject.GetComponent<TextMesh>().text = initials;
    }

	/// <summary>
	/// With bUpdateList true every unoccupied sign is refilled; otherwise only those with an empty
	/// FBImageID. The queue index advances even for a reserved friend, leaving that sign unchanged,
	/// and signs past the queue's length are untouched.
	/// </summary>
	private void PopulateUnusedRoomsWithFriends(bool bUpdateList)
    {
        Debug.LogWarning("Loading friends list");
        int iStateroomQIndex = 0;
        foreach (GameObject go in stateroom_ids)
        {
            Transform tr = go.transform.Find("door_name_tag");
            if (!tr.gameObject.GetComponent<FBImageSetter>().bOccupied)
            {
                if (bUpdateList || tr.gameObject.GetComponent<FBImageSetter>().FBImageID == String.Empty)
                {
                    if (iStateroomQIndex < stateroomsq.Count)
                    {
                        // Reads by position from an array copy, so the queue's order is not
                        // changed.
                        FBRouter.Friend friend = stateroomsq.ToArray()[iStateroomQIndex++];
                        if (!ReservedFriendsList.ContainsKey(friend.id))
                        {
                            SuggestFriendForRoom(tr, friend);
                            if (bUpdateList)
                            {
                                tr.gameObject.GetComponent<FBImageSetter>().bImageSet = false;
                            }
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Does nothing if either queue is empty; true picks the forward queue.
    /// </summary>
    public void ShuffleFriend(GameObject goTag, Boolean bDirection)
    {
        if (stateroomsqforward.Count == 0 || stateroomsqbackward.Count == 0)
            return;

        if (bDirection)
            stateroomsq = stateroomsqforward;
        else
            stateroomsq = stateroomsqbackward;

        if(bDirection != bPreviousDirectionRight)
        {
            bPreviousDirectionRight = bDirection;
            int iCount = stateroomsq.Count;
            // Rotates until the head is the friend shown on goTag, giving up after Count steps if
            // none matches.
            while(stateroomsq.Peek().id != goTag.transform.gameObject.GetComponent<FBImageSetter>().FBImageID)
            {
                FBRouter.Friend friend = stateroomsq.Dequeue();
                stateroomsq.Enqueue(friend);
                if (--iCount <= 0)
                    break;
            }
        }
        // One more rotation: forward A, B, C, me becomes B, C, me, A, so the first unoccupied sign
        // gets B.
        FBRouter.Friend frTemp = stateroomsq.Dequeue();
        stateroomsq.Enqueue(frTemp);

        if (bDirection)
            stateroomsqforward = stateroomsq;
        else
            stateroomsqbackward = stateroomsq;

        PopulateUnusedRoomsWithFriends(true);
	}

    /// <summary>
    /// Scans the whole list and returns the last friend with the id, or null if none matches.
    /// </summary>
    private FBRouter.Friend FriendFromID(String id)
    {
        FBRouter.Friend frRetVal = null;
        foreach( FBRouter.Friend fr in FBRouter.FBFriendsList.data)
        {
            if (fr.id == id)
                frRetVal = fr;
        }
        return frRetVal;
    }

    private void Start()
    {
        // Reserving the significant other keeps them off every suggested sign.
        if (FBRouter.bSignificantOtherInvited)
        {
            FBRouter.Friend frSigOther = new FBRouter.Friend();
            frSigOther.id = FBRouter.FacebokIdentity.significant_other.id;
            frSigOther.name = FBRouter.FacebokIdentity.significant_other.name;
            ReservedFriendsList[frSigOther.id] = frSigOther;
        }
        stateroom_ids = GameObject.FindGameObjectsWithTag("stateroom_id");
        // Records how many signs the deck has in HotelServices.RoomsOnDeck.
        HotelServices.RoomsOnDeck = stateroom_ids.Length;
    }
	
    private void Update()
    {
        if (bPostStartInitials)
        {
            bPostStartInitials = false;
            PopulateMyDeck();
            PopulateUnusedRoomsWithFriends(false);
        }
    }
}
