/*
 * Drives one control on a friend's door sign: the lock reserves or frees the room for the friend
 * shown on the name tag, and the arrows cycle to another friend. Start finds the tag, lock and
 * arrows as children of the room object two levels up, and takes the room number from that
 * object's name. It reads the lock textures from the UserDoorSigns component three levels up.
 * Reserving ends in InviteCompleted, which marks the room reserved locally and through
 * HotelServices; a lock click on a reserved room cancels it.
 */
using System;
using System.Collections.Generic;
using Leap;
using UnityEngine;

public class RoomRoulette : MonoBehaviour {
    private Texture2D LockedState;
    private Texture2D UnlockedState;
	GameObject myTag;
	GameObject myLock;
	GameObject myRightArrow;
	GameObject myLeftArrow;
	string sMyRoomNumber=string.Empty;
	/// <summary>
	/// True while the room is reserved; lock clicks use it to choose between reserving and
	/// cancelling.
	/// </summary>
	bool bLockedState;
	GameObject UserSigns;
    /// <summary>
    /// Set by a lock click and consumed by the next OnGUI call, which shows the share-room prompt
    /// once.
    /// </summary>
    private bool bPromptInvitationType=false;
    private bool bPromptInvitationsExceeded=false;
	    // Use this for initialization
	void Awake () {
	}

	void Start () {
	// Any missing child, component or name part throws and is swallowed here, which leaves the
	// later fields unassigned.
	try {
		
		string sRoomName=gameObject.transform.parent.gameObject.transform.parent.name;
		if(sRoomName.EndsWith("010")) {
		Debug.LogWarning(System.DateTime.Now+" running start for "+gameObject.transform.parent.gameObject.transform.parent.name);
		}
			myTag=gameObject.transform.parent.gameObject.transform.parent.Find("door_name_tag").gameObject;
			myLock=gameObject.transform.parent.gameObject.transform.parent.Find("lock").gameObject;
			myLeftArrow=gameObject.transform.parent.gameObject.transform.parent.Find("3darrowLeft").gameObject.transform.Find("default").gameObject;
			myRightArrow=gameObject.transform.parent.gameObject.transform.parent.Find("3darrowRight").gameObject.transform.Find("default").gameObject;
string sRoom=gameObject.transform.parent.gameObject.transform.parent.name;
string [] sEntries=sRoom.Split('_');
// The room number is the second underscore-separated part of the room object's name, e.g.
// "room_010" gives "010".
sMyRoomNumber=sEntries[1];
LockedState=gameObject.transform.parent.gameObject.transform.parent.gameObject.transform.parent.GetComponent<UserDoorSigns>().LockedState;
UnlockedState=gameObject.transform.parent.gameObject.transform.parent.gameObject.transform.parent.GetComponent<UserDoorSigns>().UnlockedState;
if(gameObject.transform.parent.name=="lock" && UnlockedState!=null) {
	GetComponent<Renderer>().material.mainTexture=UnlockedState;
}
	}
	catch{}
	}
	
	// Update is called once per frame
	void Update () {
	}
    private void OnGUI() {
if(bPromptInvitationType) {
	bPromptInvitationType=false;
PromptToShareRoom();
}
    }
/// <summary>
/// Marks the tag occupied, shows the locked texture, hides both arrows and adds the shown friend to
/// the shared ReservedFriendsList. The entry comes from FBFriendsList when an id there matches the
/// tag's image id; otherwise it is built from that id and the tag's text. An id already in the list
/// keeps its existing entry.
/// </summary>
public void CompleteReservation() {
	bool bAddNew=true;
bLockedState=true;
		myTag.GetComponent<FBImageSetter>().bOccupied=true;
		if(LockedState !=null) {
			GetComponent<Renderer>().material.mainTexture=LockedState;
		}
myLeftArrow.SetActive(false);
myRightArrow.SetActive(false);
		foreach(FBRouter.Friend f in FBRouter.FBFriendsList.data) {
			if(f.id==myTag.GetComponent<FBImageSetter>().FBImageID) {
			if(!UserDoorSigns.ReservedFriendsList.ContainsKey(f.id)) {
			UserDoorSigns.ReservedFriendsList[f.id]=f;
			}
			bAddNew=false;
			break;
			}
		}
		if(bAddNew) {
			FBRouter.Friend f=new FBRouter.Friend();
			f.id=myTag.GetComponent<FBImageSetter>().FBImageID;
			f.name=myTag.GetComponent<TextMesh>().text;
			if(!UserDoorSigns.ReservedFriendsList.ContainsKey(f.id)) {
			UserDoorSigns.ReservedFriendsList[f.id]=f;
			}
		}
}

/// <summary>
/// Undoes CompleteReservation: the tag becomes unoccupied, the unlocked texture returns, the arrows
/// are shown, and the tag's friend id is removed from ReservedFriendsList by whichever branch finds
/// it.
/// </summary>
public void CancelReservation() {
	bool bAddNew=true;
	myTag.GetComponent<FBImageSetter>().bOccupied=false;
bLockedState=false;
		if(UnlockedState!=null) {
			GetComponent<Renderer>().material.mainTexture=UnlockedState;
		}
myLeftArrow.SetActive(true);
myRightArrow.SetActive(true);
		foreach(FBRouter.Friend f in FBRouter.FBFriendsList.data) {
			if(f.id==myTag.GetComponent<FBImageSetter>().FBImageID) {
			if(UserDoorSigns.ReservedFriendsList.ContainsKey(f.id)) {
			UserDoorSigns.ReservedFriendsList.Remove(f.id);
			}
			bAddNew=false;
			break;
			}
		}
		if(bAddNew) {
			FBRouter.Friend f=new FBRouter.Friend();
			f.id=myTag.GetComponent<FBImageSetter>().FBImageID;
			f.name=myTag.GetComponent<TextMesh>().text;
			if(UserDoorSigns.ReservedFriendsList.ContainsKey(f.id)) {
			UserDoorSigns.ReservedFriendsList.Remove(f.id);
			}
		}
}

    /// <summary>
    /// Runs for every invite callback without checking bCompleted. It reserves the room locally and
    /// then through HotelServices for the tag's friend and this room number.
    /// </summary>
    public void InviteCompleted(bool bCompleted, List<string> sIDs) {
        Debug.LogWarning("InviteCompleted received with "+sIDs);
		CompleteReservation();
		string sSelectedFBID=myTag.GetComponent<FBImageSetter>().FBImageID;
		string sName=myTag.GetComponent<TextMesh>().text;
		StartCoroutine(HotelServices.ReserveRoomForFriend(sSelectedFBID,sName,sMyRoomNumber));
    }
    public void SignificantOtherInviteCompleted(bool bCompleted, List<string> sIDs) {
        Debug.LogWarning("SignificantOtherInviteCompleted received with "+sIDs);
    }
    
    /// <summary>
    /// Yes on the share-room prompt: invites the friend on the tag and posts a feed update to the
    /// significant other.
    /// </summary>
    private void OnProceedSignificantOtherInvite() {
		bPromptInvitationType=false;
		FBRouter.FBAppRequestUserData appRequestUserDataFriendOnly=new FBRouter.FBAppRequestUserData();appRequestUserDataFriendOnly.data="SignificantOtherRoomInvite";
		string sMessage=Hotspot.SurrealPlayerName+" wants to share a room with you on Surreal!";
      	FBRouter.FBInviteFriends(true,"Come Sail With Us",sMessage,myTag.GetComponent<FBImageSetter>().FBImageID,appRequestUserDataFriendOnly,SignificantOtherInviteCompleted);
FBRouter.PublishFeedUpdate(
FBRouter.FacebokIdentity.significant_other.id,
"https://apps.example/cruisegame",
"Got an upgrade",
"Check out this balcony",
"This room looks pretty neat",
AssetBundleLoader.bundlesAndLoadImagesCollection.LoadImages["load_stateroomdoublebalconyelite"],
string.Empty,
string.Empty,
string.Empty,
appRequestUserDataFriendOnly.data
);
}
    /// <summary>
    /// No on the share-room prompt: sends a plain room invite whose completion reserves this room
    /// through InviteCompleted.
    /// </summary>
    private void OnSignificantOtherToSeparateRoomInvite() {
		bPromptInvitationType=false;
		FBRouter.FBAppRequestUserData appRequestUserDataFriendOnly=new FBRouter.FBAppRequestUserData();appRequestUserDataFriendOnly.data="RoomInvite";
		string sMessage=Hotspot.SurrealPlayerName+" is inviting you to play on Surreal";
        Debug.LogWarning("got cancelled");
      	FBRouter.FBInviteFriends(true,"Come Sail With Us",sMessage,myTag.GetComponent<FBImageSetter>().FBImageID,appRequestUserDataFriendOnly,InviteCompleted);
    }

   private void UpgradeChoiceInfo(MessageBox.MessageBoxLevel mbLevel,string strKey,int iChoice,string EnteredText=null) {
    	// Choice 0, the first button ("Upgrade"), sends the upgrade invite.
    	SendInvite(iChoice==0);
        	Surreal.CloseMessageBox(UpgradeChoiceInfo,mbLevel);
    }

private void SignificantOtherRoomChoice(MessageBox.MessageBoxLevel mbLevel,string strKey,int iChoice,string EnteredText=null) {
    	// Button 0 shares a room; any other choice invites the friend to a separate room.
    	if(iChoice==0) {OnProceedSignificantOtherInvite();}
	else {OnSignificantOtherToSeparateRoomInvite();}
        Surreal.CloseMessageBox(SignificantOtherRoomChoice,mbLevel);
}
private void PromptToShareRoom() {
                string sMessage="Invite "+FBRouter.FacebokIdentity.significant_other.name+" to share rooms and get a free room upgrade when they join!";
                string sSubTitle="Get a Bigger Room Together!";
				// The prompt appears only when the significant other's picture is cached in
				// FriendDoorImages; otherwise the click has no visible effect.
				if(UserDoorSigns.FriendDoorImages.ContainsKey(FBRouter.FacebokIdentity.significant_other.id)) {
                Texture2D imageProfilePicSO_button1=(Texture2D)UserDoorSigns.FriendDoorImages[FBRouter.FacebokIdentity.significant_other.id];

					Surreal.ShowMessageBox(SignificantOtherRoomChoice,sSubTitle,sMessage,FBRouter.FacebokIdentity.significant_other.name,imageProfilePicSO_button1,MessageBox.MessageBoxType.YesNo,MessageBox.MessageBoxLevel.Normal,MessageBox.MessageBoxIcon.Information,string.Empty,"#736c40",null);
				}
				}

public void SendInvite(bool bUpgrade) {
		FBRouter.FBAppRequestUserData appRequestUserDataFriendOnly=new FBRouter.FBAppRequestUserData();
		// The data string tells the invite types apart: "RoomInviteWithUpgrade" when bUpgrade is
		// true, otherwise "RoomInvite".
		appRequestUserDataFriendOnly.data=!bUpgrade?"RoomInvite":"RoomInviteWithUpgrade";
		string sMessage=Hotspot.SurrealPlayerName+" is inviting you to Surreal!";
		if(bUpgrade) {
		sMessage=Hotspot.SurrealPlayerName+" got you an upgraded room on Surreal!";
		}
	FBRouter.FBInviteFriends(true,"Come Sail With Us",sMessage,myTag.GetComponent<FBImageSetter>().FBImageID,appRequestUserDataFriendOnly,InviteCompleted);
}

	public void OnSurrealClick(GameObject goTarget) {
		bool bIsRight;
		// The direction comes from the clicked object's parent name in any letter case, e.g. a
		// parent "3darrowRight" gives true.
		string sParent=goTarget.transform.parent.name.ToLower();
		bIsRight=sParent.Contains("right");
		if(sParent.Contains("lock")) { //toggle reservation
			if(!bLockedState) {
				// The significant other gets the share-room prompt on the next OnGUI call instead
				// of the upgrade box.
				if(myTag.GetComponent<FBImageSetter>().FBImageID==FBRouter.FacebokIdentity.significant_other.id) {
				bPromptInvitationType=true;
				}
				else if(HotelServices.RoomInvitesExceeded()) {
				if(!bPromptInvitationsExceeded) {
				bPromptInvitationsExceeded=true;
        			}
				}
				else {
int iCost=100;
				string sFriend=myTag.GetComponent<TextMesh>().text;
string sMessage="Invite "+sFriend+" and upgrade their room for "+iCost.ToString()+" Reals?";
				// The upgrade box is shown only if the friend's picture is cached. In a scene
				// whose name starts with promenadecorridor, a plain invite is sent at once
				// instead.
				if(UserDoorSigns.FriendDoorImages.ContainsKey(myTag.GetComponent<FBImageSetter>().FBImageID)) {
			Texture2D imageProfilePicUpgrade=(Texture2D)UserDoorSigns.FriendDoorImages[myTag.GetComponent<FBImageSetter>().FBImageID];
			if(!Application.loadedLevelName.ToLower().StartsWith("promenadecorridor")) {
			Surreal.ShowMessageBox(UpgradeChoiceInfo,"Upgrade "+sFriend+" to Elite?",sMessage,sFriend,imageProfilePicUpgrade,MessageBox.MessageBoxType.Freeform,MessageBox.MessageBoxLevel.Normal,MessageBox.MessageBoxIcon.Question,"Upgrade, Send Them Free Invite","#736c40",null);
				}
				else { //book the room invite right away in this case
					SendInvite(false);
            	}
				}
}
}
else {
// Frees the room locally first, then asks HotelServices to cancel it for the tag's friend and this
// room number.
CancelReservation();
StartCoroutine(HotelServices.CancelRoomForFriend(myTag.GetComponent<FBImageSetter>().FBImageID,sMyRoomNumber));
}
			// Returning here keeps a lock click from also shuffling the friend.
			return;
		}
	else if(UserSigns==null) {
// The UserDoorSigns owner is cached on the first arrow click, three parents above the clicked
// object.
UserSigns=goTarget.transform.parent.gameObject.transform.parent.gameObject.transform.parent.gameObject;
}
		
if(UserSigns!=null) {
UserSigns.GetComponent<UserDoorSigns>().ShuffleFriend(myTag,bIsRight);
}
Debug.LogWarning("got "+bIsRight+" click in "+goTarget.transform.parent.gameObject.transform.parent.name);
	}

}
