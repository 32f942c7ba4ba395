/*
 * Connects the Unity game to the host web page's Facebook JavaScript. The static entry points
 * (FBConnection, FBInviteFriends, FBBuy, FBEarnCredits) store the caller's delegate in a static
 * slot and call a named page function through Application.ExternalCall. The receiver methods take
 * the JSON strings they are given, deserialize them with JsonFx into the nested data classes,
 * update shared static state and invoke the stored delegate. Start fills auth and identity values,
 * then runs GetAppRequests to pick up the first pending app request and choose the first scene
 * from it.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using JsonFx.Json;
using UnityEngine;

/// <summary>
/// Our Central FB API Router. This contains our Javascript SDK interface implementation.
/// It continues to handle the older style of javascript
/// sdk calls with a single callback function for results. It also contains the implementation
/// of our FB AppRequests, which are now a first class citizen of our game.
/// </summary>
public class FBRouterOld : MonoBehaviour
{
    /// <summary>
    /// There is one delegate slot per operation, and each entry point overwrites its slot. A second
    /// call made before the page answers therefore replaces the first caller, and only the latest
    /// caller is notified.
    /// </summary>
    private static FacebookConnected fbConnectedCallersFunc;
    private static FacebookBuyCompleted fbBuyCompletedCallersFunc;
    private static FacebookEarnCreditsCompleted fbEarnCreditsCompletedCallersFunc;

    /// <summary>
    /// FBAuthReceiver sets this from the auth status. FBConnection hands it straight to callers
    /// when no page check is requested.
    /// </summary>
    public static bool bLoggedOnToFacebook = false;
    /// <summary>
    /// This is a lowercase name built from a full name: the first word whole, then the first letter
    /// of each later word. FBIdentity builds it from the Facebook name.
    /// </summary>
    public static string SuggestedAvatarName = string.Empty;

    public static FriendsList FBFriendsList = new FriendsList();
    public static FriendsList FBPlayingFriendsList = null;
    public static bool bSignificantOtherInvited = false;
    public static int i = 0;
    /// <summary>
    /// Each invite response replaces this list. Its to list is what the invite delegate receives.
    /// </summary>
    public static RequestList FBOutgoingAppRequestList = new RequestList();
    public static FBMe FacebokIdentity = new FBMe();
    public static bool FacebookIdentityReceived = false;
    public static FBAuthResponse fbAuth = new FBAuthResponse();
    public static FBErrorResponse fbError = new FBErrorResponse();
    public static FBStatusResponse fbStatus = new FBStatusResponse();
    private static FacebookInviteCompleted fbInviteCompleted;
    /// <summary>
    /// FBCallingURL fills this from the page URL's query string. A repeated key keeps its last
    /// value.
    /// </summary>
    public static Dictionary<string, string> QueryParams = new Dictionary<string, string>();

    /// <summary>
    /// Holds the decoded payload of the first incoming app request, or null. Start reads it to
    /// choose the first scene to load.
    /// </summary>
    public static FBAppRequestUserData sourceAppRequest;
    /// <summary>
    /// The sender of that same first app request.
    /// </summary>
    public static Friend Inviter;

    public string testuser;
    private static DateTime FirstFBRequest;
    /// <summary>
    /// The request_ids value taken from the calling URL.
    /// </summary>
    private static string FBRequestIDs = string.Empty;
    private static FBIncomingAppRequests fbIncomingAppRquests = new FBIncomingAppRequests();
    // Use this for initialization
    void Awake()
    {
       
        // Keeps this object, and so its receiver methods, alive across scene loads.
        DontDestroyOnLoad(this);
    }

    IEnumerator  Start()
    {
        bool bFirst = true;
        int iCatch = 0;

        bLoggedOnToFacebook = true;
        // Asks the page for its URL. FBCallingURL parses the answer.
        Application.ExternalCall("GetCallingURL", string.Empty);

        // Polls every quarter second, at most 1000 times. Resetting bFirst on every 16th pass
        // re-issues the connection check about every four seconds.
        while (!bLoggedOnToFacebook && iCatch < 1000)
        {
            if (bFirst)
            {
                FirstFBRequest = DateTime.Now;
                Debug.LogWarning("FirstFBRequest at " + FirstFBRequest);
                FBConnection(null, true);
                bFirst = false;
            }
            iCatch++;
            Debug.Log("waiting for FB Connection " + DateTime.Now);
            if (iCatch % 16 == 0)
            {
                bFirst = true;
            }

            yield return new WaitForSeconds(.25f);
        }

        if (bLoggedOnToFacebook == false)
        {
            Debug.LogWarning("unable to get facebook data!");
        }

        // Fills auth and identity from the testuser field and fixed values. GetAppRequests uses
        // these for its URL and access token.
        fbAuth.authResponse = new AuthResponse();
        string[] FullName = System.Environment.UserName.Split(' ');
        fbAuth.authResponse.userID = FullName[0];
        fbAuth.authResponse.userID = testuser;
        fbAuth.authResponse.accessToken = "emptytoken";
	
        FBFriendsList = new FriendsList();
        
        FacebokIdentity = new FBMe();
        FacebokIdentity.id = fbAuth.authResponse.userID;
        FacebokIdentity.gender = "male";
        FacebokIdentity.significant_other = new Friend();
        FacebokIdentity.significant_other.id = "100000000000001";
        FacebokIdentity.significant_other.name = "SampleFriend";

        string sAvatarName = string.Empty;
        foreach (string s in FullName)
        {
            if (sAvatarName == string.Empty)
            {
                sAvatarName += s.ToLower();
            }
            else
            {
                sAvatarName += s.Substring(0, 1).ToLower();
            }
        }
        sAvatarName = testuser;
        SuggestedAvatarName = sAvatarName;
        // Waits for the app request fetch to finish, so sourceAppRequest is settled before it is
        // read below.
        yield return StartCoroutine(GetAppRequests());

        // first check for our sourceAppRequest object. This will tell us where to load and how to handle.
        if (sourceAppRequest != null)
        {
            // our significant other invite is very special and requies us to be in the stateroom
            // and not to transition.
            if (sourceAppRequest.data == "SignificantOtherRoomInvite" || sourceAppRequest.data == "RoomInvite")
            {
                yield break;
            }
            // The spawn parameter, if set, also contains the same level name as "levelName." We check it first, to see 
            // if someone started a game, itself. FB Apps will present a different widget if it's a game, etc. In this scenario,
            // the spawn parameter contains the level and the game itself is represented by the following level string, used
            // to distinguish the game class to instantiate.
            if (sourceAppRequest.spawn != string.Empty)
            {
                // Example: a spawn of "Lido\Checkers" splits into two parts and sets the first
                // scene to "Lido". A spawn without a backslash leaves the scene unchanged, and
                // levelName is not consulted whenever spawn is non-empty.
                string[] sLevelData = sourceAppRequest.spawn.Split('\\');
                if (sLevelData.Length > 1 )
                {
                    AssetBundleLoader.FirstSceneName = sLevelData[0];
                }
            }
            else if (sourceAppRequest.levelName != string.Empty)
            {
                AssetBundleLoader.FirstSceneName = sourceAppRequest.levelName;
            }
        }
    }

    // Update is called once per frame
    void Update()
    {
    }

    #region FB Callbacks that are like AJAX Callbacks for JS
    /// <summary>
    /// Status "connected" sets the logged-on flag, and the delegate stored by FBConnection then
    /// receives the flag and the parsed auth. The page is asked for further data right after. A
    /// null parse result skips all three steps.
    /// </summary>
    void FBAuthReceiver(string FBData)
    {
        Debug.LogWarning(DateTime.Now + " our Facebook auth string was received");
        JsonReader js = new JsonReader (FBData);

        fbAuth = js.Deserialize<FBAuthResponse>();


        if (fbAuth != null)
        {
            bLoggedOnToFacebook = (fbAuth.status == "connected");
            if (fbConnectedCallersFunc != null)
            {
                fbConnectedCallersFunc(bLoggedOnToFacebook, fbAuth);
            }
            // kind of duplicative, but we want to start ASAP! We should change to post event notification
            Application.ExternalCall("getFacebookAuxillary", string.Empty);
        }
    }

    /// <summary>
    /// FBFriendsList is replaced only by a successful, non-null parse. On an exception the previous
    /// list is kept and a warning is logged.
    /// </summary>
    void FBFriendsReceiver(string FBData)
    {
        FriendsList fl = null;
        Debug.LogWarning("our Facebook string was " + FBData);
        try
        {
            JsonReader js = new JsonReader(FBData);
            fl = js.Deserialize<FriendsList>();
            if (fl != null)
            {
                FBFriendsList = fl;
            }
        }
        catch
        {
            Debug.LogWarning("failed to get list, e ");
        }
    }

    /// <summary>
    /// The parse result is assigned directly, so a null result clears FBPlayingFriendsList.
    /// </summary>
    void FBPlayingFriendsReceiver(string FBData)
    {
        Debug.LogWarning("our Facebook playing friends string was " + FBData);
        JsonReader js = new JsonReader(FBData);

        FBPlayingFriendsList = js.Deserialize<FriendsList>();

    }

    /// <summary>
    /// Passes the parsed recipient ids to the delegate stored by FBInviteFriends. Any exception
    /// from parsing or from the delegate is swallowed.
    /// </summary>
    void FBInviteResponseReceiver(string PlayersReserved)
    {
        try
        {
            JsonReader js = new JsonReader(PlayersReserved);
            if (PlayersReserved != null)
            {
                Debug.LogWarning("Players were " + PlayersReserved);
                FBOutgoingAppRequestList = js.Deserialize<RequestList>();
                if (fbInviteCompleted != null)
                {
                    fbInviteCompleted(true, FBOutgoingAppRequestList.to);
                }
                else
                {
                    Debug.LogWarning("got no one to call for processing inviteresponse");
                }
            }
        }
        catch
        {
            return;
        }

    }

    /// <summary>
    /// The result type is chosen by substring. JSON containing "error_code" fills fbError and
    /// zeroes fbStatus.order_id; otherwise error_code is zeroed and fbStatus is replaced. Callers
    /// can therefore test either field. FBBuyReceiver repeats this logic for purchases.
    /// </summary>
    void FBEarnCreditsReceiver(string FBData)
    {
        Debug.LogWarning("FBEarn data was " + FBData);
        JsonReader js = new JsonReader(FBData);

	    if (FBData.Contains("error_code"))
	    {
		    fbError = js.Deserialize<FBErrorResponse>();
		    fbStatus.order_id = 0;
	    }
	    else
	    {
		    fbError.error_code = 0;
		    fbStatus = js.Deserialize<FBStatusResponse>();
	    }
	    if (fbEarnCreditsCompletedCallersFunc != null)
	    {
		    fbEarnCreditsCompletedCallersFunc(fbStatus, fbError);
	    }
    }

    void FBBuyReceiver(string FBData)
    {
        Debug.LogWarning("FBBUY data was " + FBData);
        JsonReader js = new JsonReader(FBData);

	    if (FBData.Contains("error_code"))
	    {
		    fbError = js.Deserialize<FBErrorResponse>();
		    fbStatus.order_id = 0;
	    }
	    else
	    {
		    fbError.error_code = 0;
		    fbStatus = js.Deserialize<FBStatusResponse>();
	    }
        // fbStatus and fbError are shared static objects, so the delegate sees the same instances
        // that later responses overwrite.
        if (fbBuyCompletedCallersFunc != null)
	    {
		    fbBuyCompletedCallersFunc(fbStatus, fbError);
	    }
    }

    // This is our callback for the GetCallingURL call in the first Coroutine
    // it will always represent the first request called in the page
    void FBCallingURL(string FBData)
    {
        Debug.LogWarning("Facebook calling URL was " + FBData);
        // Example: "page?a=1&request_ids=5&b=2" stores a and request_ids, then stops, so b is
        // never added. A pair without "=" is skipped, and a value containing "=" keeps only the
        // text before its second "=". A URL with no "?" changes nothing.
        string[] sQueryParams = FBData.Split('?');
        if (sQueryParams.Length < 2)
        {
            return;
        }
        string[] sQueryParams2 = sQueryParams[1].Split('&');
        foreach ( string s in sQueryParams2)
        {
            string[] sQueryAndValue = s.Split('=');
            if (sQueryAndValue.Length < 2)
            {
                continue;
            }
            QueryParams[sQueryAndValue[0]] = sQueryAndValue[1];
            Debug.LogWarning(s);
            if (sQueryAndValue[0] == "request_ids")
            {
                FBRequestIDs = sQueryAndValue[1];
                // An empty request_ids value does not end the scan.
                if (FBRequestIDs != string.Empty)
                {
                    break;
                }
            }
        }
    }

    void FBAppRequestsReceiver(string FBData)
    {
    }
    // Generic callback for FB, not yet needed
    void FBReceiver(string FBData)
    {
        Debug.LogWarning("our Facebook string was " + FBData);
    }
    #endregion

    #region FB API Entry Points
    /// <summary>
    /// With bCheckFBAPI the delegate is stored, the page is asked for login status, and
    /// FBAuthReceiver later invokes the stored delegate. Otherwise any delegate given is called at
    /// once with the cached flag and auth.
    /// </summary>
    public static void FBConnection(FacebookConnected fbConnected, bool bCheckFBAPI)
    {
        Debug.LogWarning("checking FBConnection..." + DateTime.Now);
        if (bCheckFBAPI)
        {
            fbConnectedCallersFunc = fbConnected;
            Application.ExternalCall("checkFBLogonStatus", string.Empty);
        }
        else if (fbConnected != null)
        {
            fbConnected(bLoggedOnToFacebook, fbAuth);
        }
    }

    /// <summary>
    /// With bPartial, the request goes to sUserList carrying the JSON-serialized userData (or an
    /// empty string), and fbCompleted is kept for FBInviteResponseReceiver. Otherwise the page's
    /// multi-friend selector opens, and the other arguments are not used.
    /// </summary>
    public static void FBInviteFriends(bool bPartial, string sTitle, string sMessage, string sUserList, FBAppRequestUserData userData, FacebookInviteCompleted fbCompleted)
    {
        Debug.LogWarning("FB Inviting Friends");
        if (bPartial)
        {
            fbInviteCompleted = fbCompleted;
            string sUserData = string.Empty;
            if (userData != null)
            {
		        sUserData = JsonWriter.Serialize(userData);
            }
            Application.ExternalCall("sendRequestToRecipients",sTitle, sMessage, sUserList, sUserData);	
        }
        else
        {
            Application.ExternalCall("sendRequestViaMultiFriendSelector");
        }
    }

    public static void FBEarnCredits(FacebookEarnCreditsCompleted fbEarnCreditsCompleted)
    {
        Debug.LogWarning ("calling FBEarnCredits...");
        // FBEarnCreditsReceiver reports the outcome to this delegate.
        fbEarnCreditsCompletedCallersFunc = fbEarnCreditsCompleted;
        Application.ExternalCall("earn_credits");
    }

    // This is our callback from the first facebook call, GetIdentity, which is an FB.api
    // call. Since we have subsequent calls that are dependent on this result
    // it is important to await it's processing
    void FBIdentity(string FBData)
    {
        // Example: the name "Alpha Beta Gamma" becomes "alphabg". FacebookIdentityReceived is set
        // only after a non-null parse.
        Debug.LogWarning("Facebook identity was " + FBData);
        JsonReader js = new JsonReader(FBData);

        FacebokIdentity = js.Deserialize<FBMe>();

        if (FacebokIdentity != null)
        {
            string[] sFullName = FacebokIdentity.name.Split(' ');
            string sAvatarName = string.Empty;
            foreach (string s in sFullName)
            {
                if (sAvatarName == string.Empty)
                {
                    sAvatarName += s.ToLower();
                }
                else
                {
                    sAvatarName += s.Substring(0, 1).ToLower();
                }
            }

            SuggestedAvatarName = sAvatarName;
            FacebookIdentityReceived = true;
        }
    }

    public static void FBBuy(FacebookBuyCompleted fbBuyCompleted, string sOffer)
    {
        Debug.LogWarning("calling FBBUy...");
        // sOffer is passed unchanged to the page's buy function. FBBuyReceiver reports the outcome
        // to this delegate.
        fbBuyCompletedCallersFunc = fbBuyCompleted;
        Application.ExternalCall("buy", sOffer);
    }

    public static string FBFriendPicture(string FBUserID)
    {
        // Only builds the Graph picture address for the id. No request is made and no token is
        // added.
        string sURL = "http://graph.facebook.com/" + FBUserID + "/picture?type=square";
        return sURL;

    }

    public static IEnumerator ScreenshotUploadToFacebook(string Caption)
    {
        // Waiting for the end of the frame lets rendering finish, so ReadPixels copies the
        // completed frame.
        yield return new WaitForEndOfFrame();

        int width = Screen.width;
        int height = Screen.height;

        Texture2D tex = new Texture2D(width, height, TextureFormat.RGB24, false); //TextureFormat.RGB24,TextureFormat.ARGB32, and TextureFormat.RGB565;
        tex.ReadPixels(new Rect(0, 0, width, height), 0, 0);
        tex.Apply();

        byte[] bytes = tex.EncodeToPNG();
        // The PNG bytes are already encoded, so the texture can be released before the upload
        // starts.
        Destroy(tex);

        Debug.LogWarning("starting upload...");

        var form = new WWWForm();
        // Requires fbAuth and its authResponse to be non-null. Start fills them.
        string ftoken = fbAuth.authResponse.accessToken;
        form.AddField("access_token", ftoken);
        string sCaption = string.Empty;
        // A null or empty caption is sent as an empty message field.
        if (Caption != null && Caption != string.Empty)
        {
            sCaption = Caption;
        }

        form.AddField("message", sCaption);
        form.AddBinaryData("photo", bytes);

        Debug.LogWarning("creating new WWW");
        WWW w = new WWW("https://graph.facebook.com/me/photos", form);
        yield return w;

        // Upload failures are only logged. Nothing is reported back to the caller.
        if (w.error != null)
        {
            Debug.LogWarning("error was " + w.error);
        }
        else
        {
            Debug.LogWarning("finished uploading screenshot");
        }

    }

    // our screenshot and upload only has to sent the bytes of the image;
    public static IEnumerator PNGUploadToFacebook(byte[] bytes,string Caption)
    {
        // Same form and endpoint as ScreenshotUploadToFacebook, but with caller-supplied image
        // bytes and no frame capture.
        var form = new WWWForm();
        string ftoken = fbAuth.authResponse.accessToken;
        form.AddField("access_token", ftoken);
        string sCaption = string.Empty;
        if (Caption != null && Caption != string.Empty)
        {
            sCaption = Caption;
        }

        form.AddField("message", sCaption);
        form.AddBinaryData("photo", bytes);

        WWW w = new WWW("https://graph.facebook.com/me/photos", form);
        yield return w;

        if (w.error != null)
        {
            Debug.LogWarning("error was " + w.error);
        }
        else
        {
            Debug.LogWarning("finished uploading screenshot");
        }

    }
    public static void DeleteAppRequest(string AppRequestID)
    {
        Application.ExternalCall("deleteAppRequest", AppRequestID);
    }
    
    /// <summary>
    /// Fetches pending requests for FacebokIdentity.id using the stored token. Only the first entry
    /// is processed: its data string, when present, is decoded into sourceAppRequest, its sender
    /// goes to Inviter, and it is deleted through the page before the loop breaks. An HTTP error
    /// leaves both fields unchanged.
    /// </summary>
    public static IEnumerator GetAppRequests()
    {
        Debug.LogWarning("getting apprequests...");
        string sURL = "https://graph.facebook.com/" + FacebokIdentity.id + "/apprequests?access_token=";
        string ftoken = fbAuth.authResponse.accessToken;
        sURL = sURL + ftoken;
        WWW w = new WWW(sURL);

        yield return w;

        if (w.error != null)
        {
            Debug.LogWarning("error was " + w.error);
        }
        else
        {
            Debug.LogWarning("received app requests + " + w.text);
            JsonReader js = new JsonReader (w.text);

            fbIncomingAppRquests = js.Deserialize<FBIncomingAppRequests>();
            foreach (Datum dd in fbIncomingAppRquests.data)
            {
                Debug.LogWarning("from " +  dd.from + " " + dd.data);
                // Cleared first so an entry with empty data leaves sourceAppRequest null.
                sourceAppRequest = null;
                if (!string.IsNullOrEmpty(dd.data))
                {
                    js = new JsonReader(dd.data);
                    sourceAppRequest = js.Deserialize<FBAppRequestUserData>();
                }
                Inviter = dd.from;
                if (sourceAppRequest != null)
                {
                    Debug.LogWarning("source is " + sourceAppRequest.levelName);
                }

                // now kill this credit
                DeleteAppRequest(dd.id);
	            break;
            }
        }
    }
    #endregion

    #region FB Data Helpers
    /// <summary>
    /// Name and id start as empty strings on objects created with new.
    /// </summary>
    public class Friend
    {
        public Friend ()
        {
            name = string.Empty; id = string.Empty;
        }
        public string name { get; set; }
        public string id { get; set; }
    }

    public class Paging
    {
        public Paging ()
        {
            next = string.Empty;
        }
        public string next { get; set; }
    }

    public class FriendsList
    {
        public FriendsList ()
        {
            // Data and paging start non-null, so a fresh FriendsList can be iterated without null
            // checks.
            data = new List<Friend>();
            paging = new Paging();
        }
        public List<Friend> data { get; set; }
        public Paging paging { get; set; }
    }

    public class RequestList
    {
        public RequestList ()
        {
        }
        public string request { get; set; }
        public List<string> to { get; set; }
    }

    /// <summary>
    /// These defaults are what Start and the field initializers rely on until real auth data
    /// replaces them.
    /// </summary>
    public class AuthResponse
    {
        public AuthResponse()
        {
            accessToken = "emptytoken";
            userID = "sampleuser";
            signedRequest = "unsigned";
        }

        public string accessToken { get; set; }
        public string userID { get; set; }
        public int expiresIn { get; set; }
        public string signedRequest { get; set; }
    }

    public class FBAuthResponse
    {
        public FBAuthResponse()
        {
            authResponse = new AuthResponse();
        }
        public AuthResponse authResponse { get; set; }
        /// <summary>
        /// FBAuthReceiver compares this with "connected".
        /// </summary>
        public string status { get; set; }
    }

    public class FBErrorResponse
    {
        public FBErrorResponse ()
        {
        }
        public int error_code { get; set; }
        public string error_message { get; set; }
    }

    public class FBStatusResponse
    {
        public FBStatusResponse()
        {
        }

        public long order_id { get; set; }
        public string status { get; set; }
    }

    public class FBUploadImage
    {
        public FBUploadImage()
        {
        }

        public byte[] photo { get; set; }
        public string message { get; set; }
    }

    /// <summary>
    /// Every string except link starts empty, and significant_other starts as an empty Friend.
    /// </summary>
    public class FBMe
    {
        public FBMe()
        {
            id = string.Empty;
            name = string.Empty;
            first_name = string.Empty;
            last_name = string.Empty;
            username = string.Empty;
            birthday = string.Empty;
            gender = "male";
            relationship_status = string.Empty;
            significant_other = new Friend();
            timezone = 0;
            locale = string.Empty;
            verified = false;
            updated_time = string.Empty;

        }

        public string id { get; set; }
        public string name { get; set; }
        public string first_name { get; set; }
        public string last_name { get; set; }
        public string link { get; set; }
        public string username { get; set; }
        public string birthday { get; set; }
        public string gender { get; set; }
        public string relationship_status { get; set; }
        public Friend significant_other { get; set; }
        public int timezone { get; set; }
        public string locale { get; set; }
        public bool verified { get; set; }
        public string updated_time { get; set; }
    }

    public class FBAppRequestUserData
    {
        public FBAppRequestUserData()
        {
            // Defaults to the scene loaded when the object is created, so a request built in game
            // carries the sender's scene. Start later uses that scene to choose the first one to
            // load.
            levelName = Application.loadedLevelName;
            spawn = string.Empty;
            data = string.Empty;
        }
        public string levelName {get; set;}
        public string spawn { get; set; }
        public string data { get; set; }
    }

    public class FBApp
    {
        public FBApp()
        {
        }
        public string name { get; set; }
        public string id { get; set; }
    }

    /// <summary>
    /// One incoming request entry. Data holds the JSON payload that GetAppRequests decodes into
    /// FBAppRequestUserData.
    /// </summary>
    public class Datum
    {
        public Datum()
        {
        }
        public string id { get; set; }
        public FBApp application { get; set; }
        public Friend to { get; set; }
        public string data { get; set; }
        public string message { get; set; }
        public string created_time { get; set; }
        public Friend from { get; set; }
    }

    public class FBIncomingAppRequests
    {
        public FBIncomingAppRequests()
        {
        }

        public List<Datum> data { get; set; }
    }
    #endregion

    /// <summary>
    /// FriendIDs is the to list from the parsed invite response.
    /// </summary>
    public delegate void FacebookInviteCompleted(bool bCompleted, List<string> FriendIDs);
    public delegate void FacebookConnected(bool bConnected, FBAuthResponse fbResponse);
    public delegate void FacebookEarnCreditsCompleted(FBStatusResponse fbCallStatus, FBErrorResponse fbErrorStatus);
    public delegate void FacebookBuyCompleted(FBStatusResponse fbCallStatus, FBErrorResponse fbErrorStatus);
}
