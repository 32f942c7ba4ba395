/*
 * Connects the game to a hotel web service. Each network coroutine builds a request from
 * ServiceDomainURL, ServiceName and a method name, sends it with Unity's WWW, yields until the
 * reply arrives, and then either parses the JSON into static fields or passes the raw text to a
 * Hotspot.ServerRequestCompleted callback. Every one of these coroutines except the screenshot
 * upload sets Hotspot.sCurrentAPI, raises the shared Hotspot.bServerTalkInProgress flag before
 * sending and lowers it afterwards. The nested classes are plain property bags that JsonFx fills
 * and writes: a DeckDetails holds a DeckDetail whose Rooms are Lodging entries, and each Lodging
 * holds a RoomDetails with furniture, lamps, doors and other objects. SetAvatar and GetAvatarDeck
 * fill myDeck, SetAvatar also picks myRoom, GetOtherAvatarRoom fills myVisitingRoom, and
 * UpdateRoomDetails sends a Lodging back. Most methods read the signed-in user from
 * FBRouter.fbAuth.authResponse, so that must be set before they are started.
 */
using JsonFx.Json;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using UnityEngine;
using Hashtable = ExitGames.Client.Photon.Hashtable;
using static PelriRa.Menu;

/// <summary>
/// Start and Update are empty and every member that does work is static. The coroutines therefore
/// run only when some MonoBehaviour passes them to StartCoroutine, as LastMinuteDelete does with
/// Hotspot.hotSunavi.
/// </summary>
public class HotelServices : MonoBehaviour
{
    /// <summary>
    /// Prefix for the image address in a feed post. ScreenshotUploadToAmazonS3 appends the part of
    /// the upload reply after its last '/', so a reply ending in "/abc.png" becomes
    /// ScreenshotsS3URL + "abc.png".
    /// </summary>
    public static string ScreenshotsS3URL = "http://screenshots.example/";
    /// <summary>
    /// Every request starts with ServiceDomainURL + "/" + ServiceName + "/" + method name. For
    /// GetAvatarDeck that is ServiceDomainURL + "/Hotel.asmx/GetAvatarDeck", followed by the query
    /// string.
    /// </summary>
    public static string ServiceDomainURL = "https://services.example/Hotel";
    public static string ServiceName = "Hotel.asmx";
    /// <summary>
    /// Written in two places. SetAvatar stores the descriptor it sends here before the request goes
    /// out, so the field changes even if the post fails. GetAvatarJson stores its reply text here,
    /// but only when that reply is valid.
    /// </summary>
    public static string AvatarJson = string.Empty;
    public static int RoomsOnDeck = 40;
    /// <summary>
    /// Checked only by GetRecommendedSessionName. When it is non-empty, owned session names get
    /// this value as their suffix instead of the signed-in user's id.
    /// </summary>
    public static string UserToVisit = string.Empty;
    /// <summary>
    /// GetS3ScreenshotURL clears this at its start and fills it only on a successful, non-empty
    /// reply. An empty value therefore means either no request has run yet or the last one failed.
    /// </summary>
    public static string S3URL = string.Empty;

    /// <summary>
    /// Replaced as a whole by GetAvatarsInSessionType whenever its reply is non-empty. It stays
    /// null until that first happens.
    /// </summary>
    public static CurrentSessions[] AvatarsInTheseSessions;
    
    //we want the whole deck, because some objects need changed
    //we only need the room details for your avatar, but we need to enumerate all the rooms to get it.
    public static bool bAvatarRequestComplete = false;
    /// <summary>
    /// Filled by SetAvatar and GetAvatarDeck. ReserveRoomForFriend and CancelRoomForFriend read
    /// myDeck.DeckID, so one of those two must have produced a deck before either is started.
    /// </summary>
    public static DeckDetails myDeck = null;
    /// <summary>
    /// Set only by SetAvatar, to the first Lodging in myDeck whose FBUserID equals the signed-in
    /// user's id. If no room matches, it keeps its previous value.
    /// </summary>
    public static Lodging myRoom = null;
    /// <summary>
    /// Filled by GetOtherAvatarRoom with the room of the avatar being visited.
    /// </summary>
    public static Lodging myVisitingRoom = null;
    /// <summary>
    /// One list per NPCPartialKey that GetNPCs requests. Each field is assigned only when its own
    /// request returns a '{'-containing reply, so a failed request leaves whatever an earlier call
    /// stored.
    /// </summary>
    public static NPCServerList male_npcs = null, male_fuse_npcs = null, female_npcs = null, female_fuse_npcs = null, tattooartist_npcs = null, hairdresser_npcs = null, bartender_npcs = null, dealer_npcs = null;

	// Use this for initialization
	void Start ()
    {
	    
	}

    // Update is called once per frame
    void Update()
    {

    }

    /// <summary>
    /// One element of the JSON array that GetAvatarsInSessionType returns, pairing an avatar with
    /// the session it is in.
    /// </summary>
    public class CurrentSessions
    {
        public CurrentSessions(){}
        public string Avatar { get; set; }
        public string SessionName { get; set; }
    }

    /// <summary>
    /// Identifies an object by parentpath and name and carries its position and per-axis angles.
    /// Lamp and Television wrap it, so their JSON nests these fields under lamp and tv.
    /// </summary>
    public class Furniture
    {
        public Furniture() {
        }
        public string parentpath { get; set; }
        public string name { get; set; }
        public float posX { get; set; }
        public float posY { get; set; }
        public float posZ { get; set; }
        public float angleX { get; set; }
        public float angleY { get; set; }
        public float angleZ { get; set; }
    }
    /// <summary>
    /// A Furniture entry plus its light switch state.
    /// </summary>
    public class Lamp
    {
        public Lamp()
        {
        }
        public Furniture lamp { get; set; }
        public bool LightOn { get; set; }

    }
    /// <summary>
    /// A Furniture entry plus the set's on state, channel, URL and whether the URL is treated as
    /// video.
    /// </summary>
    public class Television
    {
        public Television() {
        }
        public Furniture tv { get; set; }
        public bool On { get; set; }
        public string Channel { get; set; }
        public string URL { get; set; }
        public bool IsVideo { get; set; }
    }

    /// <summary>
    /// Unlike Furniture, a door carries no position, only its angles and whether it is open.
    /// </summary>
    public class Door
    {
        public Door()
        {
        }
        public string parentpath { get; set; }
        public string name { get; set; }
        public float angleX { get; set; }
        public float angleY { get; set; }
        public float angleZ { get; set; }
        public bool open { get; set; }

    }
    /// <summary>
    /// Only an identity and an open flag, with no transform.
    /// </summary>
    public class Curtain
    {
        public Curtain()
        {
        }
        public string parentpath { get; set; }
        public string name { get; set; }
        public bool open { get; set; }
    }

    /// <summary>
    /// MakeupKit and ShaverKit have the same shape: an identity plus an empty flag.
    /// </summary>
    public class MakeupKit
    {
        public MakeupKit()
        {
        }
        public string parentpath { get; set; }
        public string name { get; set; }
        public bool empty { get; set; }
    }
    public class ShaverKit
    {
        public ShaverKit()
        {
        }
        public string parentpath { get; set; }
        public string name { get; set; }
        public bool empty { get; set; }
    }

    /// <summary>
    /// Holds the room-wide light switches and one list per object kind. The constructor creates no
    /// lists, so any list missing from the JSON stays null and must be checked before iterating.
    /// </summary>
    public class RoomDetails
    {
        public RoomDetails()
        {
        }


        public bool AmbientLightOn { get; set; }
        public bool RoomLampsLightOn { get; set; }
        public List<Furniture> pieces { get; set; }
        public List<Lamp> lamps { get; set; }
        public List<Curtain> curtains { get; set; }
        public List<Door> doors { get; set; }
        public List<Television> tvs { get; set; }
        public List<MakeupKit> makeupkits { get; set; }
        public List<ShaverKit> shaverkits { get; set; }
    }

    /// <summary>
    /// One room entry in a deck, and the unit UpdateRoomDetails serializes and sends. SetAvatar
    /// matches FBUserID against the signed-in user, and RoomType names the first scene to load.
    /// </summary>
    public class Lodging
    {
        public Lodging()
        {
        }
        public string FBUserID { get; set; }

        public List<string> Owners { get; set; }
        public List<string> Visitors { get; set; }
        public string AvatarName { get; set; }
        public string RoomState { get; set; }
        public string RoomType { get; set; }
        public string RoomNumber { get; set; }
        public string FBInviterUserID { get; set; }
        public RoomDetails RoomDetail { get; set; } 
    }

    /// <summary>
    /// The deck's type and its full list of rooms. SetAvatar walks Rooms to find the user's own
    /// room.
    /// </summary>
    public class DeckDetail
    {
        public DeckDetail()
        {
        }
        public string DeckType { get; set; }
        public List<Lodging> Rooms { get; set; }
    }

    /// <summary>
    /// Top-level shape of the SetAvatar and GetAvatarDeck replies, with DeckID beside a nested
    /// deckDetail. Renaming any property changes which JSON member it is read from.
    /// </summary>
    public class DeckDetails
    {
        public DeckDetails()
        {
        }
        public string DeckID { get; set; }
        public DeckDetail deckDetail { get; set; }
    }

    /// <summary>
    /// Shape of each GetNPCAvatars reply. GetNPCs reads npcs.Count for logging, so a reply that
    /// parses but lacks npcs throws there.
    /// </summary>
    public class NPCServerList
    {
        public List<AvatarDetails.AvatarDetail> npcs;
        public NPCServerList()
        {
        }
    }

    /// <summary>
    /// Cuts everything from the first '?' onward, so the AuthToken and other parameters stay out of
    /// the log. For example, "…/GetAvatar?AuthToken=x&amp;FBUserID=1" is logged as "…/GetAvatar",
    /// and a null input returns an empty string.
    /// </summary>
    static string LogSafeURL(string sURL)
    {
        if (sURL == null) return string.Empty;
        int iQuery = sURL.IndexOf('?');
        return iQuery < 0 ? sURL : sURL.Substring(0, iQuery);
    }

    /// <summary>
    /// Returns false in every case, so no caller ever sees the invite limit as reached.
    /// </summary>
    public static bool RoomInvitesExceeded()
    {
        return false;
    }

    /// <summary>
    /// Fills the placeholders in a URL template one Replace at a time. Each Replace works on the
    /// whole string, so a value substituted earlier that happens to contain a later placeholder
    /// word, such as INVITER, is rewritten too. Values go in without escaping, so callers pass
    /// URL-safe strings. The reply text is ignored and only a transport error is logged.
    /// </summary>
    public static IEnumerator ReserveRoomForFriend(string FBFriendID, string AvatarName, string RoomNumber)
    {
        Hotspot.sCurrentAPI = "ReserveRoomForFriend";
        Hotspot.bServerTalkInProgress = true;
        UnityEngine.Debug.LogWarning("called ReserveRoomForFriend at " + System.DateTime.Now);
        string sAuthToken;
        // Any exception while reading the token, for example a null fbAuth or authResponse, is
        // replaced by the literal "emptytoken", and the request goes ahead with that value.
        try
        {
            sAuthToken = FBRouter.fbAuth.authResponse.accessToken;
        }
        catch
        {
            sAuthToken = "emptytoken";
        }
        // Each upper-case word in this template is a placeholder replaced below. DECK_ID is read
        // from myDeck, which must already be non-null.
        string SendURL = ServiceDomainURL + "/" + ServiceName + "/ReserveRoomForFriend?AuthToken=AUTH_TOKEN&FBUserID=INVITER&DeckID=DECK_ID&FBFriendID=FRIEND_ID&AvatarName=AVATAR_NAME&RoomNumber=ROOM_NUMBER";
        SendURL = SendURL.Replace("AUTH_TOKEN", sAuthToken);
        SendURL = SendURL.Replace("DECK_ID", myDeck.DeckID);
        SendURL = SendURL.Replace("FRIEND_ID", FBFriendID);
        SendURL = SendURL.Replace("AVATAR_NAME", AvatarName);
        SendURL = SendURL.Replace("ROOM_NUMBER", RoomNumber);
        SendURL = SendURL.Replace("INVITER", FBRouter.fbAuth.authResponse.userID);
        WWW w = new WWW(SendURL);
        yield return w;
        if (w.error != null)
        {
            UnityEngine.Debug.LogWarning("www.error was " + w.error);
        }
        // The busy flag is cleared on both the error and the success path.
        Hotspot.bServerTalkInProgress = false;
    }

    /// <summary>
    /// Follows the same placeholder pattern as ReserveRoomForFriend, but sends no inviter or avatar
    /// name. It needs myDeck to be set and logs only transport errors.
    /// </summary>
    public static IEnumerator CancelRoomForFriend(string FBFriendID, string RoomNumber)
    {
        Hotspot.sCurrentAPI = "CancelRoomForFriend";
        Hotspot.bServerTalkInProgress = true;
        string sAuthToken;
        try
        {
            sAuthToken = FBRouter.fbAuth.authResponse.accessToken;
        }
        catch
        {
            sAuthToken = "emptytoken";
        }
        string SendURL = ServiceDomainURL + "/" + ServiceName + "/CancelRoomForFriend?AuthToken=AUTH_TOKEN&DeckID=DECK_ID&FBFriendID=FRIEND_ID&RoomNumber=ROOM_NUMBER";
        SendURL = SendURL.Replace("AUTH_TOKEN", sAuthToken);
        SendURL = SendURL.Replace("DECK_ID", myDeck.DeckID);
        SendURL = SendURL.Replace("FRIEND_ID", FBFriendID);
        SendURL = SendURL.Replace("ROOM_NUMBER", RoomNumber);

        WWW w = new WWW(SendURL);
        yield return w;
        if (w.error != null)
        {
            UnityEngine.Debug.LogWarning("www.error was " + w.error);
        }
        Hotspot.bServerTalkInProgress = false;
    }
    /// <summary>
    /// Posts the avatar descriptor and invite context as a form. The reply is deck JSON, from which
    /// it sets myDeck and myRoom and points both first-level names at the user's room type. Because
    /// it sends a form rather than a query string, the descriptor needs no escaping.
    /// </summary>
    public static IEnumerator SetAvatar(string AvatarDescriptor)
    {
        Hotspot.sCurrentAPI = "SetAVatar";
        Hotspot.bServerTalkInProgress = true;
        string sAuthToken;
        try
        {
            sAuthToken = FBRouter.fbAuth.authResponse.accessToken;
        }
        catch
        {
            sAuthToken = "emptytoken";
        }
        AvatarJson = AvatarDescriptor;
        string SendURL = ServiceDomainURL + "/" + ServiceName + "/SetAvatar";
        UnityEngine.Debug.LogWarning(System.DateTime.Now + ":avatardescriptor before URLEscape is: " + AvatarDescriptor);
        string sInvitingFriendID = string.Empty;
        // The value first copied from data is overwritten in both branches. A data value of
        // "SignificantOtherRoomInvite" selects the significant other's id, and any other value
        // selects FBRouter.Inviter.id. Without an app request, the field is sent empty.
        if (FBRouter.sourceAppRequest != null)
        {
            sInvitingFriendID = FBRouter.sourceAppRequest.data;
            if (FBRouter.sourceAppRequest.data == "SignificantOtherRoomInvite")
                sInvitingFriendID = FBRouter.FacebokIdentity.significant_other.id;
            else
                sInvitingFriendID = FBRouter.Inviter.id; 
        }
        UnityEngine.Debug.LogWarning(System.DateTime.Now + ":final URL " + SendURL);
        // Joins the ids of playing friends with '|', so ids "1", "2" and "3" become "1|2|3". The
        // result is empty when the list is null or has no entries.
        string sPlayingFriends = string.Empty;
        if (FBRouter.FBPlayingFriendsList != null)
        {
            foreach (FBRouter.Friend fr in FBRouter.FBPlayingFriendsList.data)
            {
                if (sPlayingFriends != string.Empty) sPlayingFriends += "|";
                sPlayingFriends += fr.id;
            }
        }
        WWWForm form = new WWWForm();
        form.AddField("AuthToken", sAuthToken);
        form.AddField("FBUserID", FBRouter.fbAuth.authResponse.userID);
        form.AddField("AvatarDescriptor", AvatarDescriptor);
        form.AddField("FBFriendID", sInvitingFriendID);
        form.AddField("PlayingFriends", sPlayingFriends);
        // InviteType is always posted: the app request's data when there is one, otherwise an
        // empty string.
        if (FBRouter.sourceAppRequest != null)
        { form.AddField("InviteType", FBRouter.sourceAppRequest.data); }
        else
        { form.AddField("InviteType", string.Empty); }
        form.AddField("DB", "yes");

        WWW w = new WWW(SendURL, form);
		yield return w;
		if (w.error != null)
		{
            UnityEngine.Debug.LogWarning("www.error was " + w.error);
		}
		else
		{
            string sResponse = w.text;
            UnityEngine.Debug.LogWarning(System.DateTime.Now + ":SetAvatar response was " + sResponse + " at " + System.DateTime.Now);
            // Any exception during parsing or the room search is caught and logged as one error.
            // myDeck is assigned before the loop, so it keeps the parsed deck even if the loop
            // throws, for example on a null deckDetail or RoomType.
            try
            {
                JsonReader js = new JsonReader(sResponse);
                myDeck = js.Deserialize<DeckDetails>();
                if (myDeck != null)
                {
                    foreach (Lodging room in myDeck.deckDetail.Rooms)
                    {
                        // Stops at the first room owned by the signed-in user. Later rooms with
                        // the same FBUserID are never considered.
                        if (room.FBUserID == FBRouter.fbAuth.authResponse.userID)
                        {
                            myRoom = room;
                            // The room type is lowercased before it is used as the scene name, so
                            // "Stateroom" becomes "stateroom". ScreenshotUploadToAmazonS3 later
                            // builds a LoadImages key from this same name.
                            AssetLoaderOptions.FirstLevelNameStatic = myRoom.RoomType.ToLower();
                            AssetBundleLoader.FirstSceneName = myRoom.RoomType.ToLower();
                            break;
                        }
                    }
                }
            }
            catch
            {
                UnityEngine.Debug.LogError("SetAvatar returned error at " + System.DateTime.Now);
            }
            // On the success path the busy flag is cleared only after one more end of frame. On
            // the error path it is cleared at once.
            yield return new WaitForEndOfFrame();
		}
        Hotspot.bServerTalkInProgress = false;
    }

    public static IEnumerator GetBundlesVersion()
    {
        string sResult = string.Empty;
        // The request always names the "windowswebplayer" platform, whatever Application.platform
        // reports.
        string ourPlatform = Application.platform.ToString(), Platform = "windowswebplayer";
        Hotspot.sCurrentAPI = "GetBundlesVersion";
        Hotspot.bServerTalkInProgress = true;
        UnityEngine.Debug.LogWarning(DateTime.Now + " In GetBundlesVersion");
        string sURL = ServiceDomainURL + "/" + ServiceName + "/GetBundlesVersion?AuthToken=&Platform=" + Platform;
        UnityEngine.Debug.LogWarning("URL1: " + sURL);
        WWW w = new WWW(sURL);
        yield return w;
        // A reply counts as valid only if it is non-empty, has no error and contains '}'.
        // Otherwise bundlesAndLoadImagesCollection keeps its previous value.
        if (w.text == string.Empty || w.error != null || !w.text.Contains("}"))
        {
            UnityEngine.Debug.LogWarning("Did not get bundles versions!");
        }
        else
        {
            JsonReader js = new JsonReader(w.text);
            UnityEngine.Debug.LogWarning("at " + DateTime.Now + " bundle version are " + w.text);
            // ScreenshotUploadToAmazonS3 later indexes this descriptor's LoadImages by "load_"
            // plus the first scene name, so it must be loaded before that runs.
            AssetBundleLoader.bundlesAndLoadImagesCollection = js.Deserialize<AssetBundleLoader.ServerScenesAndBundlesDescriptor>();                    
        }
        Hotspot.bServerTalkInProgress = false;
    }

    /// <summary>
    /// Asks for the demo characters currently in use and passes the raw reply text to the callback.
    /// The callback's second argument is always an empty string.
    /// </summary>
    public static IEnumerator GetBusyDemoChars(Hotspot.ServerRequestCompleted RequestResults)
    {
        string sResult = string.Empty;
        Hotspot.sCurrentAPI = "GetBusyDemoChars";
        Hotspot.bServerTalkInProgress = true;
        UnityEngine.Debug.LogWarning(DateTime.Now + " In GetBusyDemoChars");

        string sURL = ServiceDomainURL + "/" + ServiceName + "/GetBusyDemoChars?AuthToken=DEMO_CHARS_AUTH_TOKEN";
        UnityEngine.Debug.LogWarning("URL1: " + LogSafeURL(sURL) + " was  at " + DateTime.Now);
        WWW w = new WWW(sURL);
        yield return w;
        if (w.text == string.Empty || w.error != null || !w.text.Contains("}" ))
        {
            UnityEngine.Debug.LogWarning("Did not get demo avatars at " + DateTime.Now);
        }
        else
        {
            sResult = w.text;
        }
        // The busy flag is cleared and the callback is called after every reply. On an empty,
        // failed or brace-less reply RequestResults receives an empty string.
        Hotspot.bServerTalkInProgress = false;
        if (RequestResults != null)
            RequestResults.Invoke(sResult, string.Empty);
    }

    /// <summary>
    /// Same flow as GetBusyDemoChars, except that Filter is sent unchanged as the InUse parameter.
    /// </summary>
    public static IEnumerator GetAvailableDemoChars(Hotspot.ServerRequestCompleted RequestResults, string Filter)
    {
        string sResult = string.Empty;
        Hotspot.sCurrentAPI = "GetAvailableDemoChars";
        Hotspot.bServerTalkInProgress = true;
        UnityEngine.Debug.LogWarning(DateTime.Now + " In GetBusyDemoChars");

        string sURL = ServiceDomainURL + "/" + ServiceName + "/GetAvailableDemoChars?AuthToken=DEMO_CHARS_AUTH_TOKEN&InUse=" + Filter;
        UnityEngine.Debug.LogWarning("URL1: " + LogSafeURL(sURL) + " was  at " + DateTime.Now);
        WWW w = new WWW(sURL);
        yield return w;
        if (w.text == string.Empty || w.error != null || !w.text.Contains("}"))
        {
            UnityEngine.Debug.LogWarning("Did not get demo avatars at " + DateTime.Now);
        }
        else
        {
            sResult = w.text;
        }
        // The same rule as GetBusyDemoChars applies: on failure the busy flag is cleared and
        // the callback receives an empty string.
        Hotspot.bServerTalkInProgress = false;
        if (RequestResults != null)
            RequestResults.Invoke(sResult, string.Empty);
    }

    /// <summary>
    /// Sets a demo character's InUse status on the server, with the character key sent as sKey. The
    /// reply is only logged, and any non-empty text, including an error page, counts as a reply.
    /// </summary>
    public static IEnumerator UpdatedAvailableDemoChars(string avi, string status)
    {
        string sResponse = string.Empty;
        Hotspot.sCurrentAPI = "UpdatedAvailableDemoChars";
        Hotspot.bServerTalkInProgress = true;
        string sURL = ServiceDomainURL + "/" + ServiceName + "/UpdatedAvailableDemoChars?AuthToken=DEMO_UPDATE_AUTH_TOKEN&sKey="+avi+"&InUse="+status;
        WWW w = new WWW(sURL);
        yield return w;
        if (w.text != string.Empty )
        {
            sResponse = w.text;
            UnityEngine.Debug.Log("UpdatedAvailableDemoChars " + sResponse);
        }
        Hotspot.bServerTalkInProgress = false;
    }

    /// <summary>
    /// Reports a character's phone call status and number to the server. It logs any non-empty
    /// reply and has no callback.
    /// </summary>
    public static IEnumerator UpdateCharacterPhoneCallStatus(string avi, string PhoneCallStatus, string PhoneNumber)
    {
        string sResponse = string.Empty;
        Hotspot.sCurrentAPI = "UpdateCharacterPhoneCallStatus";
        Hotspot.bServerTalkInProgress = true;
        string sURL = ServiceDomainURL + "/" + ServiceName + "/UpdateCharacterPhoneCallStatus?AuthToken=DEMO_PHONE_AUTH_TOKEN&FuseChar=" + avi + "&PhoneCallStatus=" + PhoneCallStatus + "&PhoneNumber=" + PhoneNumber;
        WWW w = new WWW(sURL);
        yield return w;
        if (w.text != string.Empty)
        {
            sResponse = w.text;
            UnityEngine.Debug.Log("UpdateCharacterPhoneCallStatus " + sResponse);
        }
        Hotspot.bServerTalkInProgress = false;
    }

    /// <summary>
    /// Polls the server until it returns a character whose PhoneCallStatus is "ringing", then
    /// passes that reply to the callback. The busy flag stays raised for the whole wait, and there
    /// is no limit on how many times it polls.
    /// </summary>
    public static IEnumerator CheckIfPhoneIsRinging(Hotspot.ServerRequestCompleted RequestResults)
    {
        string sResult = string.Empty;
        Hotspot.sCurrentAPI = "GetCharacterBasedOnPhoneCallStatus";
        Hotspot.bServerTalkInProgress = true;
        UnityEngine.Debug.LogWarning(DateTime.Now + " In GetCharacterBasedOnPhoneCallStatus");

        string sURL = ServiceDomainURL + "/" + ServiceName + "/GetCharacterBasedOnPhoneCallStatus?AuthToken=DEMO_CHARS_AUTH_TOKEN&PhoneCallStatus=ringing";
        UnityEngine.Debug.LogWarning("URL1: " + LogSafeURL(sURL) + " was  at " + DateTime.Now);
        // A failed or brace-less reply waits 3 seconds and asks again. A parsed character with any
        // other status, such as "idle", also waits 3 seconds. Only the status "ringing" leaves the
        // loop.
        while (true)
        {
            WWW w = new WWW(sURL);
            yield return w;
            if (w.text == string.Empty || w.error != null || !w.text.Contains("}"))
            {
                UnityEngine.Debug.LogWarning("Did not get demo avatars at " + DateTime.Now);
                yield return new WaitForSeconds(3.0f);
            }
            else
            {
                sResult = w.text;
                JsonReader js = new JsonReader(sResult);
                // The same reply text is kept in sResult, so the callback gets the raw JSON of the
                // ringing character.
                DemoRoomChar avi = js.Deserialize<DemoRoomChar>();
                if (avi != null)
                {
                    if (avi.PhoneCallStatus == "ringing")
                        break;
                    else
                        yield return new WaitForSeconds(3.0f);

                }
            }
        }
        Hotspot.bServerTalkInProgress = false;
        if (RequestResults != null)
            RequestResults.Invoke(sResult, string.Empty);
    }
    /// <summary>
    /// Fetches eight NPC lists in a fixed order, one request per NPCPartialKey, and then pushes
    /// every fetched avatar into SurrealLocationManager's matching collection. The first request
    /// (male_npc) gates the rest: if it fails or parses to null, nothing more is fetched or pushed.
    /// The callback gets the text of the last of the later seven requests that succeeded, or an
    /// empty string if none did.
    /// </summary>
    public static IEnumerator GetNPCs(Hotspot.ServerRequestCompleted RequestResults)
    {
        string sResult = string.Empty;
        Hotspot.sCurrentAPI = "GetNPCAvatars";
        Hotspot.bServerTalkInProgress = true;
        UnityEngine.Debug.LogWarning(DateTime.Now + " In GetNPCAvatars");
        // If fbAuth or authResponse is null, or userID is empty, only a warning is logged. The
        // busy flag is still cleared and the callback still runs with an empty string.
        if (FBRouter.fbAuth == null) UnityEngine.Debug.LogWarning("why is fbauth null???");
        else
        if (FBRouter.fbAuth.authResponse == null) UnityEngine.Debug.LogWarning("why is authresponse null???");
        else
        if (FBRouter.fbAuth.authResponse != null && FBRouter.fbAuth.authResponse.userID != string.Empty)
        {
            string sURL = ServiceDomainURL + "/" + ServiceName + "/GetNPCAvatars?AuthToken=" + FBRouter.fbAuth.authResponse.accessToken + "&NPCPartialKey=male_npc";
            UnityEngine.Debug.LogWarning("URL1: " + LogSafeURL(sURL) + " was  at " + DateTime.Now);
            WWW w = new WWW(sURL);
            yield return w;
            // This first check needs a '}' in the reply. The later requests instead check the
            // error first and then need a '{', so an empty reply ends up in their "weird error"
            // branch.
            if (w.text == string.Empty || w.error != null || !w.text.Contains("}"))
            {
                UnityEngine.Debug.LogWarning("Did not get NPC avatars at " + DateTime.Now);
            }
            else
            {
                JsonReader js = new JsonReader(w.text);
                male_npcs = js.Deserialize<NPCServerList>();
                UnityEngine.Debug.LogWarning(System.DateTime.Now + " avatarjson:" + AvatarJson);
                // The male list alone decides whether the other seven requests run. Its text is
                // never copied into sResult.
                if (male_npcs != null)
                {
                    UnityEngine.Debug.LogWarning("male npc count was " + male_npcs.npcs.Count + " at " + System.DateTime.Now);

                    // Each of the seven blocks below works alone. A failure is logged and the
                    // matching field keeps its previous value, and the next request is still sent.
                    sURL = ServiceDomainURL + "/" + ServiceName + "/GetNPCAvatars?AuthToken=" + FBRouter.fbAuth.authResponse.accessToken + "&NPCPartialKey=npc_female_0";
                    UnityEngine.Debug.LogWarning("URL2: " + LogSafeURL(sURL));
                    w = new WWW(sURL);
                    yield return w;
                    if (w.error != null)
                    {
                        UnityEngine.Debug.LogWarning("www error:" + w.error + " at " + System.DateTime.Now);
                    }
                    else
                    if (!w.text.Contains("{"))
                    {
                        UnityEngine.Debug.LogWarning("weird error on serrver" + w.text + " at " + System.DateTime.Now);
                    }
                    else
                    if (w.text != string.Empty)
                    {
                        sResult = w.text;
                        UnityEngine.Debug.LogWarning("deckjson:" + sResult);
                        js = new JsonReader(w.text);
                        female_npcs = js.Deserialize<NPCServerList>();
                        if (female_npcs != null)
                        {
                            UnityEngine.Debug.LogWarning("female npc count was " + female_npcs.npcs.Count + " at " + System.DateTime.Now);
                        }
                    }

                    sURL = ServiceDomainURL + "/" + ServiceName + "/GetNPCAvatars?AuthToken=" + FBRouter.fbAuth.authResponse.accessToken + "&NPCPartialKey=npcfuse_male";
                    UnityEngine.Debug.LogWarning("URL2: " + LogSafeURL(sURL) + " at " + System.DateTime.Now);
                    w = new WWW(sURL);
                    yield return w;
                    if (w.error != null)
                    {
                        UnityEngine.Debug.LogWarning("www error:" + w.error + " at " + System.DateTime.Now);
                    }
                    else
                    if (!w.text.Contains("{"))
                    {
                        UnityEngine.Debug.LogWarning("weird error on serrver" + w.text + " at " + System.DateTime.Now);
                    }
                    else
                    if (w.text != string.Empty)
                    {
                        sResult = w.text;
                        UnityEngine.Debug.LogWarning("deckjson:" + sResult);
                        js = new JsonReader(w.text);
                        male_fuse_npcs = js.Deserialize<NPCServerList>();
                        if (male_fuse_npcs != null)
                        {
                            UnityEngine.Debug.LogWarning("male fuse npc count was " + male_fuse_npcs.npcs.Count + " at " + System.DateTime.Now);
                        }
                    }
                    sURL = ServiceDomainURL + "/" + ServiceName + "/GetNPCAvatars?AuthToken=" + FBRouter.fbAuth.authResponse.accessToken + "&NPCPartialKey=npcfuse_female";
                    UnityEngine.Debug.LogWarning("URL3: " + LogSafeURL(sURL) + " at " + System.DateTime.Now);
                    w = new WWW(sURL);
                    yield return w;
                    if (w.error != null)
                    {
                        UnityEngine.Debug.LogWarning("www error:" + w.error + " at " + System.DateTime.Now);
                    }
                    else
                    if (!w.text.Contains("{"))
                    {
                        UnityEngine.Debug.LogWarning("weird error on serrver" + w.text + " at " + System.DateTime.Now);
                    }
                    else
                    if (w.text != string.Empty)
                    {
                        sResult = w.text;
                        UnityEngine.Debug.LogWarning("deckjson:" + sResult);
                        js = new JsonReader(w.text);
                        female_fuse_npcs = js.Deserialize<NPCServerList>();
                        if (female_fuse_npcs != null)
                        {
                            UnityEngine.Debug.LogWarning("female fuse npc count was " + female_fuse_npcs.npcs.Count + " at " + System.DateTime.Now);
                        }
                    }

                    sURL = ServiceDomainURL + "/" + ServiceName + "/GetNPCAvatars?AuthToken=" + FBRouter.fbAuth.authResponse.accessToken + "&NPCPartialKey=npc_bartender";
                    UnityEngine.Debug.LogWarning("URL4: " + LogSafeURL(sURL) + " at " + System.DateTime.Now);
                    w = new WWW(sURL);
                    yield return w;
                    if (w.error != null)
                    {
                        UnityEngine.Debug.LogWarning("www error:" + w.error + " at " + System.DateTime.Now);
                    }
                    else
                    if (!w.text.Contains("{"))
                    {
                        UnityEngine.Debug.LogWarning("weird error on serrver" + w.text + " at " + System.DateTime.Now);
                    }
                    else
                    if (w.text != string.Empty)
                    {
                        sResult = w.text;
                        UnityEngine.Debug.LogWarning("deckjson:" + sResult);
                        js = new JsonReader(w.text);
                        bartender_npcs = js.Deserialize<NPCServerList>();
                        if (bartender_npcs != null)
                        {
                            UnityEngine.Debug.LogWarning("bartender npc count was " + bartender_npcs.npcs.Count + " at " + System.DateTime.Now);
                        }
                    }

                    sURL = ServiceDomainURL + "/" + ServiceName + "/GetNPCAvatars?AuthToken=" + FBRouter.fbAuth.authResponse.accessToken + "&NPCPartialKey=npc_hairdresser";
                    UnityEngine.Debug.LogWarning("URL5: " + LogSafeURL(sURL) + " at " + System.DateTime.Now);
                    w = new WWW(sURL);
                    yield return w;
                    if (w.error != null)
                    {
                        UnityEngine.Debug.LogWarning("www error:" + w.error + " at " + System.DateTime.Now);
                    }
                    else
                    if (!w.text.Contains("{"))
                    {
                        UnityEngine.Debug.LogWarning("weird error on serrver" + w.text + " at " + System.DateTime.Now);
                    }
                    else
                    if (w.text != string.Empty)
                    {
                        sResult = w.text;
                        UnityEngine.Debug.LogWarning("deckjson:" + sResult);
                        js = new JsonReader(w.text);
                        hairdresser_npcs = js.Deserialize<NPCServerList>();
                        if (hairdresser_npcs != null)
                        {
                            UnityEngine.Debug.LogWarning("hairdresser npc count was " + hairdresser_npcs.npcs.Count + " at " + System.DateTime.Now);
                        }
                    }
                    sURL = ServiceDomainURL + "/" + ServiceName + "/GetNPCAvatars?AuthToken=" + FBRouter.fbAuth.authResponse.accessToken + "&NPCPartialKey=npc_tattooartist";
                    UnityEngine.Debug.LogWarning("URL6: " + LogSafeURL(sURL) + " at " + System.DateTime.Now);
                    w = new WWW(sURL);
                    yield return w;
                    if (w.error != null)
                    {
                        UnityEngine.Debug.LogWarning("www error:" + w.error);
                    }
                    else
                    if (!w.text.Contains("{"))
                    {
                        UnityEngine.Debug.LogWarning("weird error on serrver" + w.text + " at " + System.DateTime.Now);
                    }
                    else
                    if (w.text != string.Empty)
                    {
                        sResult = w.text;
                        UnityEngine.Debug.LogWarning("deckjson:" + sResult);
                        js = new JsonReader(w.text);
                        tattooartist_npcs = js.Deserialize<NPCServerList>();
                        if (tattooartist_npcs != null)
                        {
                            UnityEngine.Debug.LogWarning("tattooartist npc count was " + tattooartist_npcs.npcs.Count + " at " + System.DateTime.Now); ;
                        }
                    }
                    sURL = ServiceDomainURL + "/" + ServiceName + "/GetNPCAvatars?AuthToken=" + FBRouter.fbAuth.authResponse.accessToken + "&NPCPartialKey=npc_dealer";
                    UnityEngine.Debug.LogWarning("URL7: " + LogSafeURL(sURL) + " at " + System.DateTime.Now);
                    w = new WWW(sURL);
                    yield return w;
                    if (w.error != null)
                    {
                        UnityEngine.Debug.LogWarning("www error:" + w.error + " at " + System.DateTime.Now);
                    }
                    else
                    if (!w.text.Contains("{"))
                    {
                        UnityEngine.Debug.LogWarning("weird error on serrver" + w.text + " at " + System.DateTime.Now);
                    }
                    else
                    if (w.text != string.Empty)
                    {
                        sResult = w.text;
                        UnityEngine.Debug.LogWarning("deckjson:" + sResult);
                        js = new JsonReader(w.text);
                        dealer_npcs = js.Deserialize<NPCServerList>();
                        if (dealer_npcs != null)
                        {
                            UnityEngine.Debug.LogWarning("dealer npc count was " + dealer_npcs.npcs.Count + " at " + System.DateTime.Now);
                        }
                    }

                    // male_npcs is known to be non-null here, so it needs no guard, while each
                    // other list is checked first. Nothing here empties the target collections. A
                    // list left over from an earlier call because its request failed this time is
                    // pushed again.
                    foreach (AvatarDetails.AvatarDetail avi in male_npcs.npcs)
                    {
                        SurrealLocationManager.NPC_Male_Players.Push(avi);
                    }
                    if (female_npcs != null)
                    foreach (AvatarDetails.AvatarDetail avi in female_npcs.npcs)
                    {
                        SurrealLocationManager.NPC_Female_Players.Push(avi);
                    }
                    if (male_fuse_npcs != null)
                    foreach (AvatarDetails.AvatarDetail avi in male_fuse_npcs.npcs)
                    {
                        SurrealLocationManager.NPC_FUSE_Male_Players.Push(avi);
                    }
                    if (female_fuse_npcs != null)
                    foreach (AvatarDetails.AvatarDetail avi in female_fuse_npcs.npcs)
                    {
                        SurrealLocationManager.NPC_FUSE_Female_Players.Push(avi);
                    }
                    if (bartender_npcs != null)
                    foreach (AvatarDetails.AvatarDetail avi in bartender_npcs.npcs)
                    {
                        SurrealLocationManager.NPC_Bartenders.Push(avi);
                    }
                    if (hairdresser_npcs != null)
                    foreach (AvatarDetails.AvatarDetail avi in hairdresser_npcs.npcs)
                    {
                        SurrealLocationManager.NPC_Hairdressers.Push(avi);
                    }
                    if (tattooartist_npcs != null)
                    foreach (AvatarDetails.AvatarDetail avi in tattooartist_npcs.npcs)
                    {
                        SurrealLocationManager.NPC_TattooArtists.Push(avi);
                    }
                    if (dealer_npcs != null)
                    foreach (AvatarDetails.AvatarDetail avi in dealer_npcs.npcs)
                    {
                        SurrealLocationManager.NPC_Dealers.Push(avi);
                    }

                }
            }
        }
        Hotspot.bServerTalkInProgress = false;
        if (RequestResults != null)
            RequestResults.Invoke(sResult, string.Empty);
    }
    /// <summary>
    /// Fetches the signed-in user's avatar JSON into AvatarJson and then marks
    /// bAvatarRequestComplete. sResult is never assigned, so the callback always receives an empty
    /// string, and callers read AvatarJson instead.
    /// </summary>
    public static IEnumerator GetAvatarJson(Hotspot.ServerRequestCompleted RequestResults)
    {
        string sResult = string.Empty;
        Hotspot.sCurrentAPI = "GetAvatarJson";
        Hotspot.bServerTalkInProgress = true;
        UnityEngine.Debug.LogWarning(System.DateTime.Now + " In GetAvatarJson");
        if (FBRouter.fbAuth == null) UnityEngine.Debug.LogWarning("why is fbauth null???");
        else
        if (FBRouter.fbAuth.authResponse == null) UnityEngine.Debug.LogWarning("why is authresponse null???");
        else
        if (FBRouter.fbAuth.authResponse != null && FBRouter.fbAuth.authResponse.userID != string.Empty)
        {
            // A null userID passes the string.Empty test above and gets here. It is then replaced
            // with "npc_captain_001" inside the auth response itself, so later requests send that
            // id too.
            if (FBRouter.fbAuth.authResponse.userID == null) FBRouter.fbAuth.authResponse.userID = "npc_captain_001";
            string sURL = ServiceDomainURL + "/" + ServiceName + "/GetAvatar?AuthToken=" + FBRouter.fbAuth.authResponse.accessToken + "&FBUserID=" + FBRouter.fbAuth.authResponse.userID;
            UnityEngine.Debug.LogWarning("URL1: " + LogSafeURL(sURL));
            WWW w = new WWW(sURL);
            yield return w;
            if (w.text == string.Empty || w.error != null || !w.text.Contains("}"))
            {
                UnityEngine.Debug.LogWarning("Did not get Avatar Json");
            }
            else
            {
                AvatarJson = w.text;
                UnityEngine.Debug.LogWarning(System.DateTime.Now + " avatarjson:" + AvatarJson);
            }
       }
        bAvatarRequestComplete = true;
        Hotspot.bServerTalkInProgress = false;
        if (RequestResults != null)
            RequestResults.Invoke(sResult, string.Empty);
    }
    /// <summary>
    /// Asks for another avatar's room: AvatarName goes out as FBUserID and the signed-in user as
    /// FBVisitorID. Any non-empty reply without a transport error is parsed into myVisitingRoom and
    /// also passed raw to the callback.
    /// </summary>
    public static IEnumerator GetOtherAvatarRoom(string AvatarName, Hotspot.ServerRequestCompleted RequestResults)
    {
        string sResult = string.Empty;
        Hotspot.sCurrentAPI = "GetOtherAvatarRoom";
        Hotspot.bServerTalkInProgress = true;
        UnityEngine.Debug.LogWarning(System.DateTime.Now + " In GetOtherAvatarRoom");
        if (FBRouter.fbAuth == null) UnityEngine.Debug.LogWarning("why is fbauth null???");
        else
        if (FBRouter.fbAuth.authResponse == null) UnityEngine.Debug.LogWarning("why is authresponse null???");
        else
        if (FBRouter.fbAuth.authResponse != null && FBRouter.fbAuth.authResponse.userID != string.Empty)
        {
            string sURL = ServiceDomainURL + "/" + ServiceName + "/GetOtherAvatarRoom?AuthToken=" + FBRouter.fbAuth.authResponse.accessToken + "&FBUserID=" + AvatarName + "&FBVisitorID=" + FBRouter.fbAuth.authResponse.userID;
            UnityEngine.Debug.LogWarning("URL1: " + LogSafeURL(sURL));
            WWW w = new WWW(sURL);
            yield return w;
            // Unlike the other avatar requests, this check does not require a '}' in the reply.
            if (w.text == string.Empty || w.error != null)
            {
                UnityEngine.Debug.LogWarning("Did not get Avatar room " + w.text);
            }
            else
            {
                sResult = w.text;
                UnityEngine.Debug.LogWarning(System.DateTime.Now + " room:" + sResult);
                JsonReader js = new JsonReader(sResult);
                myVisitingRoom = js.Deserialize<Lodging>();
            }
        }
        Hotspot.bServerTalkInProgress = false;
        if (RequestResults != null)
            RequestResults.Invoke(sResult, string.Empty);
    }

    /// <summary>
    /// Fetches the avatar JSON for AvatarName and passes it to the callback only. It reports the
    /// same sCurrentAPI name as GetAvatarJson and leaves AvatarJson unchanged.
    /// </summary>
    public static IEnumerator GetNamedAvatarJson(string AvatarName, Hotspot.ServerRequestCompleted RequestResults)
    {
        string sResult = string.Empty;
        Hotspot.sCurrentAPI = "GetAvatarJson";
        Hotspot.bServerTalkInProgress = true;
        UnityEngine.Debug.LogWarning(System.DateTime.Now + " In GetAvatarJson");
        if (FBRouter.fbAuth == null) UnityEngine.Debug.LogWarning("why is fbauth null???");
        else
        if (FBRouter.fbAuth.authResponse == null) UnityEngine.Debug.LogWarning("why is authresponse null???");
        else
        if (FBRouter.fbAuth.authResponse != null && FBRouter.fbAuth.authResponse.userID != string.Empty)
        {
            string sURL = ServiceDomainURL + "/" + ServiceName + "/GetAvatar?AuthToken=" + FBRouter.fbAuth.authResponse.accessToken + "&FBUserID=" + AvatarName;

            UnityEngine.Debug.LogWarning("URL1: " + LogSafeURL(sURL));
            WWW w = new WWW(sURL);
            yield return w;
            if (w.text == string.Empty || w.error != null)
            {
                UnityEngine.Debug.LogWarning("Did not get Avatar Json");
            }
            else
            {
                sResult = w.text;
                UnityEngine.Debug.LogWarning(System.DateTime.Now + " avatarjson:" + sResult);
            }
        }
        Hotspot.bServerTalkInProgress = false;
        if (RequestResults != null)
            RequestResults.Invoke(sResult, string.Empty); 
    }

    /// <summary>
    /// Reloads the user's deck into myDeck without choosing myRoom. fbAuth itself is not
    /// null-checked here, only its authResponse.
    /// </summary>
    public static IEnumerator GetAvatarDeck()
    {
        string sResponse = string.Empty;
        Hotspot.sCurrentAPI = "GetAVatarDeck";
        Hotspot.bServerTalkInProgress = true;
        if (FBRouter.fbAuth.authResponse != null && FBRouter.fbAuth.authResponse.userID != string.Empty)
        {
            string sURL = ServiceDomainURL + "/" + ServiceName + "/GetAvatarDeck?AuthToken=" + FBRouter.fbAuth.authResponse.accessToken + "&FBUserID=" + FBRouter.fbAuth.authResponse.userID;
            WWW w = new WWW(sURL);
            yield return w;
            // Any non-empty reply is parsed, even one with a transport error, and the result
            // replaces myDeck.
            if (w.text != string.Empty)
            {
                sResponse = w.text;
                JsonReader js = new JsonReader(sResponse);
                myDeck = js.Deserialize<DeckDetails>();
            }
        }
        Hotspot.bServerTalkInProgress = false;
    }

    /// <summary>
    /// Loads the list of avatars and session names for SessionType. The user check only decides
    /// whether the request is sent at all, since AuthToken goes out empty.
    /// </summary>
    public static IEnumerator GetAvatarsInSessionType(string SessionType)
    {
        string sResponse = string.Empty;
        Hotspot.sCurrentAPI = "GetAvatarsInSessionType";
        Hotspot.bServerTalkInProgress = true;
        if (FBRouter.fbAuth.authResponse != null && FBRouter.fbAuth.authResponse.userID != string.Empty)
        {
            string sURL = ServiceDomainURL + "/" + ServiceName + "/GetAvatarsInSessionType?AuthToken=&SessionType=" + SessionType;
            WWW w = new WWW(sURL);
            yield return w;
            if (w.text != string.Empty)
            {
                sResponse = w.text;
                JsonReader js = new JsonReader(sResponse);
                // The reply must be a JSON array of CurrentSessions objects, and it replaces
                // AvatarsInTheseSessions as a whole.
                CurrentSessions[] ourSessions = js.Deserialize<CurrentSessions[]>();
                AvatarsInTheseSessions = ourSessions;
            }
        }
        Hotspot.bServerTalkInProgress = false;
    }

    /// <summary>
    /// Asks for the storage URL of the screenshot for SceneName and stores it in S3URL, which is
    /// cleared first. The user check gates the request, but no user data is sent.
    /// </summary>
    public static IEnumerator GetS3ScreenshotURL(string SceneName)
    {
        string sResponse = string.Empty;
        S3URL = string.Empty;
        Hotspot.sCurrentAPI = "GetS3ScreenshotURL";
        Hotspot.bServerTalkInProgress = true;
        if (FBRouter.fbAuth.authResponse != null && FBRouter.fbAuth.authResponse.userID != string.Empty)
        {
            string sURL = ServiceDomainURL + "/" + ServiceName + "/GetS3ScreenshotURL?Scene=" + SceneName;
            WWW w = new WWW(sURL);
            yield return w;
            if (w.error == null && w.text != string.Empty)
            {
                sResponse = w.text;
                S3URL = sResponse;
                UnityEngine.Debug.Log("GetS3ScreenshotURL " + sResponse);
            }
        }
        Hotspot.bServerTalkInProgress = false;        
    }

    public static IEnumerator ScreenshotUploadToAmazonS3(bool bForwardToFacebookFeed, bool bTallPicture, bool bUserInitiated = true)
    {
        // Holds the modal flag for the whole capture, upload and the 20-second wait at the end.
        // Waiting for end of frame lets ReadPixels below read a finished frame.
        Surreal.bInModalDialog = true;
        yield return new WaitForEndOfFrame();
        bool bFromCreation = Application.loadedLevelName.ToLower() == "creation";
        // In the creation level, unless a tall picture is asked for, the dedicated
        // "Camera_Avatar_Screenshot" camera is rendered into its target texture. That texture is
        // then made active, so ReadPixels copies the camera's image rather than the screen.
        if (bFromCreation && !bTallPicture)
        {
            Camera[] cameras = GameObject.FindObjectsOfType<Camera>();
            Camera myFaceCam = null;
            if (cameras != null)
            {
                foreach (Camera ca in cameras)
                {
                    if (ca.name == "Camera_Avatar_Screenshot")
                    {
                        RenderTexture.active = ca.targetTexture;
                        ca.Render();
                        break;
                    }
                }
            }
        }
        else
        if (!bUserInitiated)
        {
            // Automatic shots render one of the cameras under the "cameras" object. With a single
            // camera, that one is used. With two or more, the parity of DateTime.Now.Ticks picks
            // the first or the second, so any further cameras are never chosen.
            GameObject goShipCameras = GameObject.Find("cameras");
            if (goShipCameras != null)
            {
                Camera[] shipCameras = goShipCameras.GetComponentsInChildren<Camera>();
                Camera shipCamera = null;
                if (shipCameras != null && shipCameras.Length > 0)
                {
                    if (shipCameras.Length == 1)
                        shipCamera = shipCameras[0];
                    else
                        shipCamera = (System.DateTime.Now.Ticks % 2) == 0 ? shipCameras[0] : shipCameras[1];
                }
                if (shipCamera != null)
                {
                    RenderTexture.active = shipCamera.targetTexture;
                    shipCamera.Render();
                }
            }
        }
        // A tall picture takes the middle half of the screen. On a 1280×720 screen, the texture is
        // 640×720 and the read rectangle starts at x = 320 with width 640.
        int width = Screen.width;
        if (bTallPicture)
        {
            width = width / 2;
        }
        int height = Screen.height;
        Texture2D tex = new Texture2D(width, height, TextureFormat.RGB24, false);
        // Read screen contents into the texture
        if (bTallPicture)
        {
            tex.ReadPixels(new Rect(Screen.width/4, 0, Screen.width/2, height), 0, 0);
        }
        else
        {
            tex.ReadPixels(new Rect(0, 0, width, height), 0, 0);
        }
        tex.Apply();
        // The texture is encoded to PNG bytes and destroyed straight away. Only the byte array is
        // carried into the upload.
        byte[] screenshot = tex.EncodeToPNG();
        UnityEngine.Object.Destroy(tex);
        // After a creation-level shot, the loading background for the first scene is taken from
        // the cache, keyed by its LoadImages URL. For a first scene of "stateroom", the key is
        // "load_stateroom". If the URL is not cached, the first scene is loaded through
        // Surreal.LoadingSurrealLevel instead.
        if (bFromCreation)
        {
            string sURLBackImage = AssetBundleLoader.bundlesAndLoadImagesCollection.LoadImages["load_"+AssetBundleLoader.FirstSceneName];
            if (AssetBundleLoader.t2dTransitionBackgrounds.ContainsKey(sURLBackImage))
            {
                AssetBundleLoader.t2dTransitionBackground = AssetBundleLoader.t2dTransitionBackgrounds[sURLBackImage];
            }
            else //just in case, should never hit!
            {
                Surreal.LoadingSurrealLevel(AssetBundleLoader.FirstSceneName, false, null);
            }
        }



        // The user id sent here comes from FacebokIdentity.id, while the token comes from
        // authResponse, so both objects must be filled.
        WWWForm form = new WWWForm();
        form.AddField("AuthToken", FBRouter.fbAuth.authResponse.accessToken);
        form.AddField("FBUserID", FBRouter.FacebokIdentity.id); 
        form.AddField("Folder", Application.loadedLevelName.ToLower());
        // Folder is always the lowercased level name. Scene carries the same name only for
        // automatic shots and is empty for user-initiated ones.
        if (!bUserInitiated)
        {
            form.AddField("Scene", Application.loadedLevelName.ToLower());
        }
        else
        {
            form.AddField("Scene", string.Empty);
        }
        // The PNG goes up as a multipart file field named "fileUpload" with the name
        // screenshot.png.
        form.AddBinaryData("fileUpload", screenshot, "screenshot.png", "image/png");
        string SendURL = ServiceDomainURL + "/" + ServiceName + "/UploadFileToS3AndGenerateURL";
        WWW w = new WWW(SendURL, form);
        yield return w;
        if (w.error != null)
        {
            UnityEngine.Debug.LogWarning("error was " + w.error);
        }
        else
        {
            if (bForwardToFacebookFeed)
            {
                // Keeps only the text after the last '/' of the upload reply. If the reply has no
                // '/', LastIndexOf gives -1 and the whole reply is appended.
                string ImageURL = ScreenshotsS3URL + w.text.Substring(w.text.LastIndexOf("/") + 1);
                string sMessage = string.Empty;
                string sLevelName = Application.loadedLevelName.ToLower();
                // The feed caption depends on the level: "creation" matches exactly, while
                // "rapunzel" and "cutaways" match anywhere in the lowercased name. Any other level
                // gets the generic caption.
                if (sLevelName == "creation")
                {
                    sMessage = "My First Avatar (" + FBRouter.SuggestedAvatarName + ")";
                }
                else
                if (sLevelName.Contains("rapunzel"))
                {
                    sMessage = "Now That's a 'Do!";
                }
                else
                if (sLevelName.Contains("cutaways"))
                {
                    sMessage = "Cutting Edge!";
                }
                else
                {
                    sMessage = "My avi selfie!";
                }

                FBRouter.PublishFeedUpdate(string.Empty,
                     "https://apps.facebook.com/examplegames",
                     sMessage,
                     "on Surreal",
                     "Now, for some virtual adventures...",
                     ImageURL,
                      string.Empty,
                     "Create your own!",
                     "https://apps.facebook.com/examplegames",
                     "InitialAvatarScreenshot"); 
            }
        }
        // The modal flag stays set for 20 seconds after the upload finishes, whether it succeeded
        // or failed, and whether or not a feed post was made.
        yield return new WaitForSeconds(20.0f);
        Surreal.bInModalDialog = false;   
    }

    /// <summary>
    /// Sends the whole Lodging as JSON in a posted form. Only after a successful, non-empty reply
    /// does it pass that same JSON to Hotspot.SetCustomRoomProperties under the key "RoomDetails".
    /// </summary>
    public static IEnumerator UpdateRoomDetails(Lodging thisRoom)
    {
        string sResponse = string.Empty;
        Hotspot.sCurrentAPI = "UpdateRoomDetails";
        Hotspot.bServerTalkInProgress = true;
        if (FBRouter.fbAuth.authResponse != null && FBRouter.fbAuth.authResponse.userID != string.Empty)
        {
            // The JSON is built once and reused for the post and the room property, so both carry
            // the same serialized state of thisRoom.
            string RoomJson = JsonWriter.Serialize(thisRoom);
            string sURL = ServiceDomainURL + "/" + ServiceName + "/UpdateRoomDetails";
            WWWForm form = new WWWForm();
            form.AddField("AuthToken", FBRouter.fbAuth.authResponse.accessToken);
            form.AddField("FBUserID", FBRouter.FacebokIdentity.id);
            form.AddField("RoomJson", RoomJson);
            WWW w = new WWW(sURL, form);
            yield return w;
            if (w.error == null && w.text != string.Empty)
            {
                sResponse = w.text;
                UnityEngine.Debug.Log("UpdateRoomDetails " + sResponse);
                Hashtable hashProps = new Hashtable();
                hashProps["RoomDetails"] = RoomJson;
                Hotspot.SetCustomRoomProperties(hashProps);
            }
        }
        Hotspot.bServerTalkInProgress = false;
    }

    /// <summary>
    /// Assigns the signed-in user's avatar to SceneGroupName on the server. The reply is only
    /// logged, and any non-empty text counts.
    /// </summary>
    public static IEnumerator SetAvatarSceneGroup(string SceneGroupName)
    {
        string sResponse = string.Empty;
        Hotspot.sCurrentAPI = "SetAvatarSceneGroup";
        Hotspot.bServerTalkInProgress = true;
        if (FBRouter.fbAuth.authResponse != null && FBRouter.fbAuth.authResponse.userID != string.Empty)
        {
            string sURL = ServiceDomainURL + "/" + ServiceName + "/SetAvatarSceneGroup?AuthToken=" + FBRouter.fbAuth.authResponse.accessToken + "&FBUserID=" + FBRouter.fbAuth.authResponse.userID + "&SceneGroupName=" + SceneGroupName;
            WWW w = new WWW(sURL);
            yield return w;
            if (w.text != string.Empty)
            {
                sResponse = w.text;
                UnityEngine.Debug.Log("SetAvatarSceneGroup " + sResponse);
            }
        }
        Hotspot.bServerTalkInProgress = false;
    }

    /// <summary>
    /// This method sends the same parameters as SetAvatarSceneGroup and only logs the reply.
    /// </summary>
    public static IEnumerator GetSceneGroups(string SceneGroupName)
    {
        string sResponse = string.Empty;
        Hotspot.sCurrentAPI = "GetSceneGroups";
        Hotspot.bServerTalkInProgress = true;
        if (FBRouter.fbAuth.authResponse != null && FBRouter.fbAuth.authResponse.userID != string.Empty)
        {
            string sURL = ServiceDomainURL + "/" + ServiceName + "/GetSceneGroups?AuthToken=" + FBRouter.fbAuth.authResponse.accessToken + "&FBUserID=" + FBRouter.fbAuth.authResponse.userID + "&SceneGroupName=" + SceneGroupName;
            WWW w = new WWW(sURL);
            yield return w;
            if (w.text != string.Empty)
            {
                sResponse = w.text;
                UnityEngine.Debug.Log("Get scene groups " + sResponse);
            }
        }
        Hotspot.bServerTalkInProgress = false;
    }

    /// <summary>
    /// Fetches activity for a session type and activity type. The callback runs only on a
    /// successful, non-empty reply and gets null as its second argument. On failure it is not
    /// called at all.
    /// </summary>
    public static IEnumerator GetSessionActivity(string SessionType, string ActivityType, Hotspot.ServerRequestCompleted GotActivity)
    {
        string sResponse = string.Empty;
        Hotspot.sCurrentAPI = "GetSessionActivity";
        Hotspot.bServerTalkInProgress = true;
        if (FBRouter.fbAuth.authResponse != null && FBRouter.fbAuth.authResponse.userID != string.Empty)
        {
            string sURL = ServiceDomainURL + "/" + ServiceName + "/GetSessionActivity?AuthToken=" + FBRouter.fbAuth.authResponse.accessToken + "&FBUserID=" +
                FBRouter.fbAuth.authResponse.userID + "&SessionType=" + SessionType + "&ActivityType=" + ActivityType;
            WWW w = new WWW(sURL);
            yield return w;
            if (w.error == null && w.text != string.Empty)
            {
                sResponse = w.text;
                if (GotActivity != null)
                    GotActivity.Invoke(sResponse, null);
            }
        }
        Hotspot.bServerTalkInProgress = false;
    }

    /// <summary>
    /// Case-insensitive prefix test: "StateRoom_12" and "closet" count as owned, "Lounge" does not.
    /// A null SessionType throws.
    /// </summary>
    static public bool IsSessionOwned(string SessionType)
    {
        return SessionType.ToLower().StartsWith("stateroom") || SessionType.ToLower().StartsWith("closet");
    }

    /// <summary>
    /// Stores the server's suggested name in Hotspot.SuggestedRoomName. Owned sessions (see
    /// IsSessionOwned) get a suffix: a reply "stateroom_a" with an empty UserToVisit and user id
    /// "123" becomes "stateroom_a_123", while a non-owned type keeps "stateroom_a".
    /// </summary>
    public static IEnumerator GetRecommendedSessionName(string SessionType)
    {
        string sResponse = string.Empty;
        Hotspot.sCurrentAPI = "GetRecommendedSessionName";
        Hotspot.bServerTalkInProgress = true;
        if (FBRouter.fbAuth.authResponse != null && FBRouter.fbAuth.authResponse.userID != string.Empty)
        {
            string sURL = ServiceDomainURL + "/" + ServiceName + "/GetRecommendedSessionName?AuthToken=" + FBRouter.fbAuth.authResponse.accessToken + "&FBUserID=" + 
                FBRouter.fbAuth.authResponse.userID + "&SessionType=" + SessionType;
            WWW w = new WWW(sURL);
            yield return w;
            if (w.error == null && w.text != string.Empty)
            {
                if (!IsSessionOwned(SessionType))
                    Hotspot.SuggestedRoomName = w.text;
                else
                {
                    if (UserToVisit != string.Empty)
                        Hotspot.SuggestedRoomName = w.text + "_" + UserToVisit;
                    else
                        Hotspot.SuggestedRoomName = w.text + "_" + FBRouter.fbAuth.authResponse.userID;
                }
                sResponse = w.text;
                UnityEngine.Debug.Log("getrecommendedsessionname " + sResponse);
            }
        }
        Hotspot.bServerTalkInProgress = false;
    }

    /// <summary>
    /// Reports the session, the activity and ParticipatingPlayers, which is sent unchanged in the
    /// query string. The reply is only logged.
    /// </summary>
    public static IEnumerator UpdateAvatarSessionActivity(string SessionType, string ActivityType, string ParticipatingPlayers)
    {
        string sResponse = string.Empty;
        Hotspot.sCurrentAPI = "UpdateAvatarSessionActivity";
        Hotspot.bServerTalkInProgress = true;
        if (FBRouter.fbAuth.authResponse != null && FBRouter.fbAuth.authResponse.userID != string.Empty)
        {
            string sURL = ServiceDomainURL + "/" + ServiceName + "/UpdateAvatarSessionActivity?AuthToken=" + FBRouter.fbAuth.authResponse.accessToken + "&FBUserID=" + 
                FBRouter.fbAuth.authResponse.userID + "&SessionType=" + SessionType +
                "&ActivityType=" + ActivityType + "&ParticipatingPlayers=" + ParticipatingPlayers;
            WWW w = new WWW(sURL);
            yield return w;
            if (w.text != string.Empty)
            {
                sResponse = w.text;
                UnityEngine.Debug.Log("UpdateAvatarSessionActivity " + sResponse);
            }
        }
        Hotspot.bServerTalkInProgress = false;
    }

    /// <summary>
    /// Records SessionName for the avatar sAvatar, which is sent as FBUserID in place of the
    /// signed-in user. The signed-in user's token still authorizes the call.
    /// </summary>
    public static IEnumerator SetAvatarSessionName(string sAvatar, string SessionType, string SessionName)
    {
        string sResponse = string.Empty;
        Hotspot.sCurrentAPI = "SetAvatarSessionName";
        Hotspot.bServerTalkInProgress = true;
        if (FBRouter.fbAuth.authResponse != null && FBRouter.fbAuth.authResponse.userID != string.Empty)
        {
            string sURL = ServiceDomainURL + "/" + ServiceName + "/SetAvatarSessionName?AuthToken=" + FBRouter.fbAuth.authResponse.accessToken + "&FBUserID=" +
                sAvatar + "&SessionType=" + SessionType + "&SessionName=" + SessionName;
            WWW w = new WWW(sURL);
            yield return w;
            if (w.text != string.Empty)
            {
                sResponse = w.text;
                UnityEngine.Debug.Log("setavatarsessionname " + sResponse);
            }
        }
        Hotspot.bServerTalkInProgress = false;
    }

    /// <summary>
    /// Same as the three-argument overload, but always names the signed-in user.
    /// </summary>
    public static IEnumerator SetAvatarSessionName(string SessionType, string SessionName)
    {
        string sResponse = string.Empty;
        Hotspot.sCurrentAPI = "SetAvatarSessionName";
        Hotspot.bServerTalkInProgress = true;
        if (FBRouter.fbAuth.authResponse != null && FBRouter.fbAuth.authResponse.userID != string.Empty)
        {
            string sURL = ServiceDomainURL + "/" + ServiceName + "/SetAvatarSessionName?AuthToken=" + FBRouter.fbAuth.authResponse.accessToken + "&FBUserID=" +
                FBRouter.fbAuth.authResponse.userID + "&SessionType=" + SessionType + "&SessionName=" + SessionName;
            WWW w = new WWW(sURL);
            yield return w;
            if (w.text != string.Empty)
            {
                sResponse = w.text;
                UnityEngine.Debug.Log("setavatarsessionname " + sResponse);
            }
        }
        Hotspot.bServerTalkInProgress = false;
    }

    /// <summary>
    /// A plain method, so it cannot yield for a reply. It either hands the delete to
    /// Hotspot.hotSunavi as a coroutine or starts a WWW request and returns at once. The busy flag
    /// is raised and lowered within this single call.
    /// </summary>
    public static void LastMinuteDelete()
    {
        Hotspot.sCurrentAPI = "LastMinuteDelete";
        Hotspot.bServerTalkInProgress = true;
        if (FBRouter.fbAuth.authResponse != null && FBRouter.fbAuth.authResponse.userID != string.Empty)
        {
            // With a coroutine host, the one-argument DeleteAvatarSessionName is started with the
            // user's id as its argument. Without one, the request is built here with
            // Application.loadedLevelName as SessionName.
            if (Hotspot.hotSunavi != null)
                Hotspot.hotSunavi.StartCoroutine(DeleteAvatarSessionName(FBRouter.fbAuth.authResponse.userID));
            else
            {
                string sURL = ServiceDomainURL + "/" + ServiceName + "/DeleteAvatarSessionName?AuthToken=" + FBRouter.fbAuth.authResponse.accessToken + "&FBUserID=" +
                    FBRouter.fbAuth.authResponse.userID + "&SessionName=" + Application.loadedLevelName;
                WWW www = new WWW(sURL);
                // The error is read straight after the request is created, since this method
                // cannot wait for the reply.
                if (www.error != null)
                {
                    UnityEngine.Debug.LogWarning("error " + www.error + " on " + LogSafeURL(sURL));
                }
            }
        }
        Hotspot.bServerTalkInProgress = false;
    }

    /// <summary>
    /// Removes SessionName for the signed-in user and logs any non-empty reply.
    /// </summary>
    public static IEnumerator DeleteAvatarSessionName(string SessionName)
    {
        string sResponse = string.Empty;
        Hotspot.sCurrentAPI = "DeleteAvatarSessionName";
        Hotspot.bServerTalkInProgress = true;
        if (FBRouter.fbAuth.authResponse != null && FBRouter.fbAuth.authResponse.userID != string.Empty)
        {
            string sURL = ServiceDomainURL + "/" + ServiceName + "/DeleteAvatarSessionName?AuthToken=" + FBRouter.fbAuth.authResponse.accessToken + "&FBUserID=" + 
                FBRouter.fbAuth.authResponse.userID + "&SessionName=" + SessionName;
            WWW w = new WWW(sURL);
            yield return w;
            if (w.text != string.Empty)
            {
                sResponse = w.text;
                UnityEngine.Debug.Log("deleteavatarsessionname " + sResponse);
            }
        }
        Hotspot.bServerTalkInProgress = false;
    }

    /// <summary>
    /// Removes SessionName for sAvatar, which is sent as FBUserID, under the signed-in user's
    /// token.
    /// </summary>
    public static IEnumerator DeleteAvatarSessionName(string sAvatar, string SessionName)
    {
        string sResponse = string.Empty;
        Hotspot.sCurrentAPI = "DeleteAvatarSessionName";
        Hotspot.bServerTalkInProgress = true;
        if (FBRouter.fbAuth.authResponse != null && FBRouter.fbAuth.authResponse.userID != string.Empty)
        {
            string sURL = ServiceDomainURL + "/" + ServiceName + "/DeleteAvatarSessionName?AuthToken=" + FBRouter.fbAuth.authResponse.accessToken + "&FBUserID=" +
                sAvatar + "&SessionName=" + SessionName;
            WWW w = new WWW(sURL);
            yield return w;
            if (w.text != string.Empty)
            {
                sResponse = w.text;
                UnityEngine.Debug.Log("deleteavatarsessionname " + sResponse);
            }
        }
        Hotspot.bServerTalkInProgress = false;
    }
}
