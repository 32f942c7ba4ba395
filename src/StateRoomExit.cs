using UnityEngine;
using System.Collections;
using System;
using System.Collections.Generic;
using System.Linq;
using ExitGames.Client.Photon;
using JsonFx.Json;

public class StateRoomExit : MonoBehaviour
{
    // Use this for initialization
	private void Start () {
        Hotspot.AddOnRoomStatusNotification(OnRoomPropertiesChanged);
        Hotspot.AddOnNetworkNotification(OnConnectedToRoom);

        PostRoomSpecificAchievements();
        if(HotelServices.UserToVisit != string.Empty && HotelServices.UserToVisit != null)
        {
            StartCoroutine(HotelServices.GetOtherAvatarRoom(HotelServices.UserToVisit, GotRoomInfo));
            HotelServices.UserToVisit = string.Empty;
        }
        else
        {
            GotRoomInfo(HotelServices.myRoom);
        }
	}

    private void GotRoomInfo(string roomJson, string roomArgs)
    {
        JsonReader jsonReader = new JsonReader(roomJson);
        HotelServices.Lodging forMe = jsonReader.Deserialize<HotelServices.Lodging>();
        if (forMe != HotelServices.myVisitingRoom && forMe != HotelServices.myRoom)
            GotRoomInfo(forMe);
    }

    private void GotRoomInfo(HotelServices.Lodging thisRoom)
    {
        if(thisRoom != null)
        {
            RoomLightSwitches room = FindObjectOfType<RoomLightSwitches>();
            RoomAmbientLightSwitches ambientLights = FindObjectOfType<RoomAmbientLightSwitches>();
            ambientLights.LightsOn = !thisRoom.RoomDetail.AmbientLightOn;
            ambientLights.OnSurrealClick(null);
            room.bLightsOn = !thisRoom.RoomDetail.RoomLampsLightOn;
            room.OnSurrealClick(null);
            if (thisRoom.RoomDetail.pieces != null)
            {
                foreach (HotelServices.Furniture p in thisRoom.RoomDetail.pieces)
                {
                    Transform parent = transform.Find(p.parentpath);
                    if (parent != null)
                    {
                        parent.position = new Vector3(p.posX, p.posY, p.posZ);
                        parent.rotation = Quaternion.Euler(p.angleX, p.angleY, p.angleZ);
                    }
                }
            }

            CurtainOpener[] curtains = FindObjectsOfType<CurtainOpener>();
            if (thisRoom.RoomDetail.curtains != null)
            {
                foreach (CurtainOpener c in curtains)
                {
                    foreach (HotelServices.Curtain cc in thisRoom.RoomDetail.curtains)
                    {
                        if (cc.name == c.name && cc.parentpath == GetPath(c.transform.parent))
                        {
                            c.bOpen = !cc.open;
                            c.OnSurrealClick(null);
                        }
                    }
                }
            }

            InsideDoorOpen[] doors = FindObjectsOfType<InsideDoorOpen>();
            if (thisRoom.RoomDetail.doors != null)
            {
                foreach (InsideDoorOpen doorOpen in doors)
                {
                    foreach (HotelServices.Door d in thisRoom.RoomDetail.doors)
                    {
                        if (d.name == doorOpen.name && d.parentpath == GetPath(doorOpen.transform.parent))
                        {
                            doorOpen.Open = !d.open;
                            doorOpen.OnSurrealClick(null);
                        }
                    }
                }
            }

            TVRemote[] tvs = FindObjectsOfType<TVRemote>();
            if (thisRoom.RoomDetail.tvs != null)
            {
                foreach (TVRemote tv in tvs)
                {
                    foreach (HotelServices.Television t in thisRoom.RoomDetail.tvs)
                    {
                        if (t.tv.name == tv.name && t.tv.parentpath == GetPath(tv.transform.parent))
                        {
                            tv.On = !t.On;
                            tv.OnSurrealClick(null);
                        }
                    }
                }
            }

            PerishableObjectSet[] perishables = FindObjectsOfType<PerishableObjectSet>();
            if(perishables != null)
            {
                foreach (PerishableObjectSet perishable in perishables)
                {
                    if (perishable.name.ToLower().StartsWith("makeup") && thisRoom.RoomDetail.makeupkits != null)
                    {
                        foreach (HotelServices.MakeupKit mk in thisRoom.RoomDetail.makeupkits)
                        {
                            if (mk.parentpath == GetPath(perishable.transform))
                                perishable.OnSurrealClick(null);
                        }
                    }
                    else if (perishable.name.ToLower().StartsWith("shaver") && thisRoom.RoomDetail.shaverkits != null)
                    {
                        foreach (HotelServices.ShaverKit sk in thisRoom.RoomDetail.shaverkits)
                        {
                            if(sk.parentpath == GetPath(perishable.transform))
                                perishable.OnSurrealClick(null);
                        }
                    }
                }
            }
        }
    }

    public string GetPath(Transform current)
    {
        if (current.parent == null)
            return "/" + current.name;
        return GetPath(current.parent) + "/" + current.name;
    }

    private void OnConnectedToRoom(bool bPlay)
    {
        if( bPlay )
        {
            String stateRoomName = this.gameObject.name;
            if(HotelServices.myDeck != null )
            {
                if (stateRoomName.Contains("PromenadeCorridor"))
                {
                    stateRoomName = stateRoomName.Replace("PromenadeCorridor", HotelServices.myDeck.deckDetail.DeckType.ToLower());
                }
                String userDoorSign = String.Empty;
                if (PhotonNetwork.room.name.Contains(FBRouter.fbAuth.authResponse.userID))
                {
                    foreach (HotelServices.Lodging hl in HotelServices.myDeck.deckDetail.Rooms)
                    {
                        if (hl.FBUserID == FBRouter.fbAuth.authResponse.userID)
                        {
                            if (hl.RoomNumber.Length < 3)
                            {
                                Int32 roomBase = Convert.ToInt32(hl.RoomNumber);
                                hl.RoomNumber = roomBase.ToString("D3");
                            }
                            userDoorSign = "UserDoorSigns-UserDoorSign_" + hl.RoomNumber;
                            break;
                        }
                    }
                    if (userDoorSign != string.Empty)
                        stateRoomName = stateRoomName.Replace("Home", userDoorSign);
                    this.gameObject.name = stateRoomName;
                }
            }
        }
    }

    private void OnRoomPropertiesChanged()
    {
        if (HotelServices.myRoom != null && !PhotonNetwork.room.name.Contains(FBRouter.fbAuth.authResponse.userID))
        {
            ExitGames.Client.Photon.Hashtable hash = PhotonNetwork.room.customProperties;

            if (hash.ContainsKey("RoomDetails"))
            {
                String roomJson = (string)hash["RoomDetails"];
                GotRoomInfo(roomJson, string.Empty);
            }
        }
    }

	// Update is called once per frame
	private void Update () {
	
	}

    private void PostRoomSpecificAchievements()
    {
#if !UNITY_EDITOR
        bool bAcheivementEarned = true;

        if (FBRouter.FBAchievements != null && FBRouter.FBAchievements.Count > 0)
        {
            string achievementToCheck = string.Empty;
            if (Application.loadedLevelName == "stateroomsingleinteriorpromenade")
                achievementToCheck = "gonecruising";
            else if (Application.loadedLevelName == "stateroomdoubleoceanviewelite")
                achievementToCheck = "movingonup";

            foreach (Dictionary<string, object> da in FBRouter.FBAchievements)
            {
                string url = (string)da["url"];
                if (url.Contains(achievementToCheck))
                {
                    bAcheivementEarned = false;
                    break;
                }
            }

            if (bAcheivementEarned && achievementToCheck != string.Empty)
            {
                FBRouter.PublishAchievement(achievementToCheck);
            }
        }
#endif 
    }
}
