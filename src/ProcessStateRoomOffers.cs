/*
 * Sends the player's significant other a room invite when clicked, and records that the invite
 * went out.
 */
using System.Collections.Generic;
using Leap;
using UnityEngine;

public class ProcessStateroomOffers : MonoBehaviour {
	// Use this for initialization
	void Start () {
	}
	
	// Update is called once per frame
	void Update () {
	}
    /// <summary>
    /// FBRouter.bSignificantOtherInvited is set whatever bCompleted or sIDs hold.
    /// </summary>
    public void SignificantOtherInviteCompleted(bool bCompleted, List<string> sIDs) {
        Debug.LogWarning("SignificantOtherInviteCompleted received");
		FBRouter.bSignificantOtherInvited=true;
    }
    
	private void OnSurrealClick (GameObject goTarget) {
		string sTitle="Get a Room!";
		string sMessage="We're getting a room upgrade on Surreal for free!";
		FBRouter.FBAppRequestUserData appRequestUserDataFriendOnly=new FBRouter.FBAppRequestUserData();appRequestUserDataFriendOnly.data="SignificantOtherRoomInvite";

      	// The invitation goes only to the significant other's id.
      	FBRouter.FBInviteFriends(true,sTitle,sMessage,FBRouter.FacebokIdentity.significant_other.id,appRequestUserDataFriendOnly,SignificantOtherInviteCompleted);

	}
}
