/*
 * Wraps the Facebook SDK in a persistent Unity component that starts up, reads the app request
 * that launched the game, and offers static helpers for invites, payments, scores, achievements,
 * feed posts and photo uploads. Asynchronous FB.API and dialog results come back to handler
 * methods. Most of these take an FBResult, check Error, and pass Text to a string overload that
 * deserializes the JSON with JsonReader into the nested data classes. Results are kept in public
 * static fields such as auth data, identity, friend lists, photo IDs and the source app request,
 * so other classes can read them without a reference. Login data moves through LoginCallback,
 * FBAuthReceiver, FBIdentity, GetFBFriends, FBFriendsReceiver, FBPlayingFriendsReceiver and then
 * FBPhotoListHandler.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;
using Facebook;
using JsonFx.Json;

public class FBRouter : MonoBehaviour
{
	
	/// <summary>
	/// Public static URLs that other classes can read; they are stored as given and never combined
	/// or changed here.
	/// </summary>
	public static string FBReals100GraphObject = "https://graph.facebook.com/903437439668937";
	public static string FBReals100="http://game.example/FBreals100.htm";
	public static string FBReals500GraphObject = "https://graph.facebook.com/867296303323303";
	public static string FBReals500 = "http://game.example/FBreals500.htm";
	public static string FBReals1000 = "http://game.example/fbreals1000.htm";	
	
	
	/// <summary>
	/// Passed as the app ID argument to FB.Init in CallFBInit.
	/// </summary>
	public static string FBAppID = "YOUR_FACEBOOK_APP_ID";

	public string FacebookLoginPermissionsScope =
		"user_photos," +
			"user_videos," +
			"friends_games_activity," +
			"friends_photos," + 
			"publish_actions," +
			"user_online_presence," +
			"friends_online_presence," +
			"publish_stream," +
			"photo_upload";
	
	/// <summary>
	/// Set true at the end of FBIncomingRequestHandler, even when parsing the requests failed.
	/// </summary>
	public static bool bProcessedIncomingAppRequests = false;	
	/// <summary>
	/// Written by OnInitComplete, LoginCallback and FBAuthReceiver, and forced to true near the end
	/// of Start.
	/// </summary>
	public static bool bLoggedOnToFacebook      = false;
	public static bool bFacebookInitialized     = false;
	/// <summary>
	/// Set by FBBuy before the pay dialog opens and cleared by FBBuyReceiver and
	/// FBPublishImageHandler.
	/// </summary>
	public static bool bInFacebookDialog        = false;
	public static string SuggestedAvatarName = string.Empty;
	/// <summary>
	/// Starts empty so readers can enumerate data before any response; FBFriendsReceiver replaces
	/// it only when deserialization returns non-null.
	/// </summary>
	public static FriendsList FBFriendsList = new FriendsList();
	/// <summary>
	/// Stays null until FBPlayingFriendsReceiver deserializes the app-user friends query.
	/// </summary>
	public static FriendsList FBPlayingFriendsList = null;
	public static bool bSignificantOtherInvited = false;
	/// <summary>
	/// FBPhotoListHandler appends to this and nothing in this class clears it, so a second fetch
	/// adds the same IDs again.
	/// </summary>
	public static List<string> FBTVPhotos  = new List<string>();
	public static int i = 0;
	/// <summary>
	/// Overwritten by every invite dialog response; its to list holds the recipient IDs returned by
	/// the dialog.
	/// </summary>
	public static RequestList FBOutgoingAppRequestList = new RequestList();
	private static DateTime FirstFBRequest;
	
	public string testuser;
	public string testgender;
	
	/// <summary>
	/// Invoked by the invite receivers with bCompleted true; FriendIDs is the response's to list
	/// and may be null.
	/// </summary>
	public delegate void FacebookInviteCompleted(bool bCompleted, List<string> FriendIDs);
	/// <summary>
	/// Holds one callback; each FBInviteFriends call replaces it and it is not cleared after use,
	/// so a later FBInviteAllFriends result also reaches the last stored callback.
	/// </summary>
	private static FacebookInviteCompleted fbInviteCompleted = null;
	public static List<object> FBAchievements;
	
	public delegate void FacebookConnected(bool bConnected, FBAuthResponse fbResponse);
	public  delegate void FacebookBuyCompleted(FBStatusResponse fbCallStatus, FBErrorResponse fbErrorStatus);
    /// <summary>
    /// Called at the end of FBAuthReceiver with the login flag and the auth data.
    /// </summary>
    private static FacebookConnected fbConnectedCallersFunc = null;
    /// <summary>
    /// FBBuy sets this and both buy receivers null it after calling it, so one purchase triggers
    /// the callback at most once.
    /// </summary>
    private static Hotspot.ServerRequestCompleted fbBuyCompletedCallersFunc = null;

    public delegate void FacebookEarnCreditsCompleted(FBStatusResponse fbCallStatus, FBErrorResponse fbErrorStatus);
    /// <summary>
    /// Called by FBEarnCreditsReceiver with the parsed status and error objects.
    /// </summary>
    private static FacebookEarnCreditsCompleted fbEarnCreditsCompletedCallersFunc = null;
	
	/// <summary>
	/// JSON shape of one user entry; Graph friend lists fill id, while the FQL app-user query
	/// selects uid, which FBPlayingFriendsReceiver reads.
	/// </summary>
	public class Friend
	{
		public Friend()
		{
			name = string.Empty;
			id = string.Empty;
		}

		public string name
		{
			get;
			set;

		}
		public string id
		{
			get;
			set;
		}
		public string uid
		{
			get;
			set;
		}
	}

	/// <summary>
	/// Paging block of a Graph list response; next holds the link to the following page.
	/// </summary>
	public class Paging
	{

		public Paging()
		{
			next = string.Empty;
		}
		public string next
		{
			get;
			set;
		}
	}
	
	
	/// <summary>
	/// Mirrors a Graph list response of the form {data:[...], paging:{...}}; the constructor fills
	/// both so a fresh list enumerates as empty.
	/// </summary>
	public class FriendsList
	{
		public FriendsList()
		{
			data = new List<Friend>();
			paging = new Paging();
		}
		public List<Friend> data
		{
			get;
			set;
		}
		public Paging paging { get; set; }
	}
	
	/// <summary>
	/// Result of an app request dialog: the request ID and the recipient IDs; the constructor
	/// leaves to null.
	/// </summary>
	public class RequestList
	{
		public RequestList()
		{
		}

        public string request
		{
			get;
			set;
		}
		public List<string> to
		{
			get;
			set;
		}
	}
	
	
	
    /// <summary>
    /// Constructor fills token and signedRequest with non-empty marker strings, so code that reads
    /// them before login gets a value rather than null.
    /// </summary>
    public class AuthResponse
    {

		public AuthResponse()
		{
			accessToken = "emptytoken";
			userID = string.Empty;
			signedRequest = "unsigned";
		}

        public string accessToken
        {
            get;
            set;
        }

        public string userID
        {
            get;
            set;
        }
        public int expiresIn
        {
            get;
            set;
        }
        public string signedRequest
        {
            get;
            set;
        }

    }

    /// <summary>
    /// Pairs the auth data with a status string; the constructor creates an AuthResponse so
    /// authResponse is never null on a new instance.
    /// </summary>
    public class FBAuthResponse
    {
		public FBAuthResponse()
		{
			authResponse = new AuthResponse();
		}

        public AuthResponse authResponse
        {
            get;
            set;
        }
        public string status
        {
            get;
            set;
        }
    }

    /// <summary>
    /// FBEarnCreditsReceiver sets error_code to 0 when the response has no error, so 0 means
    /// success to its callback.
    /// </summary>
    public class FBErrorResponse
    {
        public FBErrorResponse()
        {
        }

        public int error_code
        {
            get;
            set;
        }

        public string error_message
        {
            get;
            set;
        }
    }


    /// <summary>
    /// order_id is set to 0 by FBEarnCreditsReceiver when the response carried an error.
    /// </summary>
    public class FBStatusResponse
    {
        public FBStatusResponse()
        {
        }

        public long order_id
        {
            get;
            set;
        }

        public string status
        {
            get;
            set;
        }
    }

    public class FBUploadImage
    {
        public FBUploadImage()
        {
        }

        // uploads are raw image bytes
        public byte[] photo
        {
            get;
            set;
        }

        public string message
        {
            get;
            set;
        }
    }

    /// <summary>
    /// Parsed from the FB.Canvas.Pay result; request_id and payment_id are passed to
    /// Billing.PostFBRealsPurchase, and the other fields are strings kept as received.
    /// </summary>
    public class FBCanvasPayResponse
    {
        public FBCanvasPayResponse()
        {
        }

        public string payment_id
        {
            get;
            set;
        }

        public string amount
        {
            get;
            set;
        }

        public string currency
        {
            get;
            set;
        }

        public string quantity
        {
            get;
            set;
        }

        public string request_id
        {
            get;
            set;
        }

        public string status
        {
            get;
            set;
        }

        public string signed_request
        {
            get;
            set;
        }
    }

    /// <summary>
    /// JSON shape of the /me response; Start also builds one by hand, so fields it does not set
    /// keep the defaults given here.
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

        public string id
        {
            get;
            set;
        }

        public string name
        {
            get;
            set;
        }

        public string first_name
        {
            get;
            set;
        }

        public string last_name
        {
            get;
            set;
        }

        public string link
        {
            get;
            set;
        }

        public string username
        {
            get;
            set;
        }

        public string birthday
        {
            get;
            set;
        }

        public string gender
        {
            get;
            set;
        }

        public string relationship_status
        {
            get;
            set;
        }

        public Friend significant_other
        {
            get;
            set;
        }

        public int timezone
        {
            get;
            set;
        }

        public string locale
        {
            get;
            set;
        }

        public bool verified
        {
            get;
            set;
        }

        public string updated_time
        {
            get;
            set;
        }

    }

	/// <summary>
	/// Serialized to JSON into an app request's data field by FBInviteFriends and parsed back from
	/// incoming requests, so both ends must keep the same member names.
	/// </summary>
	public class FBAppRequestUserData
	{
		public FBAppRequestUserData()
		{
			// Takes the scene loaded when the object is built, so an invite carries the sender's
			// current level, which Start on the receiving side uses as the first scene.
			levelName = Application.loadedLevelName;
			spawn = string.Empty;
			data = string.Empty;
		}

		public string levelName
		{
			get;
			set;
		}

		public string spawn
		{
			get;
			set;
		}

		public string data
		{
			get;
			set;
		}
	}

	public class FBApp
	{
		public FBApp()
		{
		}

		public string name
		{
			get;
			set;
		}
		
		public string id
		{
			get;
			set;
		}
    }


    /// <summary>
    /// One entry of an /apprequests data list; data holds the JSON text written from an
    /// FBAppRequestUserData.
    /// </summary>
    public class Datum
    {
        public Datum()
        {
        }

        public string id
        {
            get;
            set;
        }

        public FBApp application
        {
            get;
            set;
        }

        public Friend to
        {
            get;
            set;
        }
		
		public string data
		{
			get;
			set;
		}

		public string message
		{
			get;
			set;
		}
		
        public string created_time
        {
            get;
            set;
        }

        public Friend from
        {
            get;
            set;
        }
    }

	/// <summary>
	/// Wrapper whose data list holds the incoming requests; only the first entry is acted on in
	/// FBIncomingRequestHandler.
	/// </summary>
	public class FBIncomingAppRequests
	{
		public FBIncomingAppRequests()
		{
		}

		public List<Datum> data
		{
			get;
			set;
		}
	}

	/// <summary>
	/// Latest results shared across the class and with other classes; each receiver replaces or
	/// edits these in place.
	/// </summary>
	public  static FBAuthResponse                       fbAuth = new FBAuthResponse();
	public  static FBErrorResponse                      fbError = new FBErrorResponse();
	public  static FBStatusResponse                     fbStatus = new FBStatusResponse();
	/// <summary>
	/// Replaced by FBIdentity's parse of /me, or built by hand in Start.
	/// </summary>
	public  static FBMe                                 FacebokIdentity = new FBMe();
		
	public static bool                                  FacebookIdentityReceived = false;
	/// <summary>
	/// Filled by FBCallingURL; a repeated key keeps the last value seen.
	/// </summary>
	public static Dictionary<string, string>            QueryParams = new Dictionary<string, string>();
	/// <summary>
	/// Null until FBIncomingRequestHandler finds a request with a data payload; Start reads it to
	/// pick the first scene.
	/// </summary>
	public static FBAppRequestUserData                  sourceAppRequest = null;
	public static Friend Inviter = null;
	/// <summary>
	/// Set by FBCallingURL from the request_ids query parameter.
	/// </summary>
	private static string FBRequestIDs = string.Empty;

	
	private static FBIncomingAppRequests fbIncomingAppRquests = new FBIncomingAppRequests();
	
	 
	/// <summary>
	/// Registers OnInitComplete for the end of setup and OnHideUnity for when the SDK shows or
	/// hides the game.
	/// </summary>
	void CallFBInit()
	{
		FB.Init(OnInitComplete, FBAppID, true,  true,  true, false,  true, OnHideUnity);
	}

	/// <summary>
	/// Records whether the SDK already held a session once setup finished.
	/// </summary>
	void OnInitComplete()
	{
		Debug.Log("FB.Init completed: Is user logged in? " + FB.IsLoggedIn);
		bFacebookInitialized = true;
		Debug.LogWarning("setting LoggedInToFacebook to " + FB.IsLoggedIn + " at " + System.DateTime.Now);
		bLoggedOnToFacebook = FB.IsLoggedIn;				

	}

	/// <summary>
	/// On reshow, resets chat when a chat object exists; nothing is done when the game is hidden.
	/// </summary>
	void OnHideUnity(bool isGameShown)
	{
		Debug.Log("Is game showing? " + isGameShown);
		if (isGameShown == true)
		{
			if (Surreal.chat != null)
			{
				Surreal.chat.ResetChat();
			}
		}
	}

	/// <summary>
	/// An error logs and returns, a missing session means the player cancelled, and only a real
	/// session marks login and parses the auth data.
	/// </summary>
	void LoginCallback(FBResult result)
	{
		if (result.Error != null)
		{
			Debug.LogWarning((string)"Error Response:\n" + result.Error);
		}
		else if (!FB.IsLoggedIn)
		{
			Debug.LogWarning((string)"Login cancelled by Player");

		}
		else
		{
			Debug.LogWarning("Successful Facebook Logon");
			bLoggedOnToFacebook = true;
			FBAuthReceiver(result.Text);
		}
	}

	// Use this for initialization
	void Awake() {
		DontDestroyOnLoad(this);
	}
	
	/// <summary>
	/// Coroutine that waits for loader settings and a test user, reads any app request, then builds
	/// the identity from the test user instead of a login.
	/// </summary>
	IEnumerator Start() {
		string sAvatarName = string.Empty;

		Debug.LogWarning("Starting FBRouter, FBInitialized is " + FB.IsInitialized + " at " + System.DateTime.Now);
	

		// Polls once per frame until the asset loader reports its variables are loaded.
		while (AssetLoaderOptions.bVariablesLoaded == false)
		{
			yield return new WaitForEndOfFrame();
		}

		Debug.LogWarning("In FBRouter, assetloader variables loaded at " + System.DateTime.Now);
		// Polls every 0.1 s and never exits while the test user stays null or empty.
		while ((AssetLoaderOptions.TestUserStatic == string.Empty) || (AssetLoaderOptions.TestUserStatic == null))
		{
			yield return new WaitForSeconds(.1f);
		}
		
		testuser = AssetLoaderOptions.TestUserStatic;
		testgender = AssetLoaderOptions.TestUserGenderStatic;
	
		// Sets the flag here without calling FB.Init or waiting for it.
		bFacebookInitialized = true;
		Debug.LogWarning("In FBRouter, after Facebook Initialized " + System.DateTime.Now);

			string AbsoluteURL = Application.absoluteURL;
			Debug.LogWarning("calling URL was " + AbsoluteURL);
			Debug.LogWarning("Checking app requests for spawn point");
			// GetAppRequests only issues the request and waits one frame, so
			// FBIncomingRequestHandler may not have run yet and sourceAppRequest can still be null
			// here.
			yield return StartCoroutine(GetAppRequests());
			Debug.LogWarning("Finished processing app requests at " + System.DateTime.Now);
			
			if (sourceAppRequest != null)
			{
				Debug.LogWarning("First Scene should be set to " +sourceAppRequest.levelName  + " and in AssetBundleLoader " 
				                 +  AssetBundleLoader.FirstSceneName +  " and in AssetLoaderoptions " +  AssetLoaderOptions.FirstLevelNameStatic) ;
			}
			
			// The identity comes from the test user and fixed partner values, not from an SDK
			// login.
			fbAuth.authResponse = new AuthResponse();
			fbAuth.authResponse.userID = testuser;
			fbAuth.authResponse.accessToken = "emptytoken";			
			FBFriendsList = new FriendsList();
			FacebokIdentity = new FBMe();
			FacebokIdentity.id = fbAuth.authResponse.userID;
			FacebokIdentity.gender = AssetLoaderOptions.TestUserGenderStatic;
			FacebokIdentity.significant_other = new Friend();
			FacebokIdentity.significant_other.id="100000000000001";
			FacebokIdentity.significant_other.name="TestPartner";
			
			sAvatarName = testuser;
			// A preselected avatar name overrides the test user name when it is non-empty.
			if (Actor.PreselectedVRAvi == string.Empty)
			{
				sAvatarName = testuser;
			}
			else
			{
				sAvatarName = Actor.PreselectedVRAvi;
			}
			
			
			SuggestedAvatarName = sAvatarName;

		bLoggedOnToFacebook = true;
		Debug.LogWarning("Forced LoggedOnToFacebook to TRUE at " + System.DateTime.Now);
		if (sourceAppRequest != null)
		{
			// Room invites return before the level override, so the loader keeps its own first
			// scene; for example, data "RoomInvite" leaves FirstSceneName unchanged.
			if ((sourceAppRequest.data == "SignificantOtherRoomInvite") || (sourceAppRequest.data == "RoomInvite"))
			{
				yield break;
			}
			// A non-empty level name from the request is written to both loader fields, so either
			// one gives the same first scene.
			if (sourceAppRequest.levelName != string.Empty)
			{
				Debug.LogWarning("assigning first scene name from app request to " + sourceAppRequest.levelName );

				AssetLoaderOptions.FirstLevelNameStatic = sourceAppRequest.levelName;
				AssetBundleLoader.FirstSceneName = sourceAppRequest.levelName;
			}
		}
	}

	// Update is called once per frame
	void Update ()
	{

	}

	/// <summary>
	/// Sends the request with no extra parameters; the reply arrives at the FBResult overload of
	/// FBFriendsReceiver.
	/// </summary>
	public void GetFBFriends()
	{
		Dictionary<string, string> queryFriendsDic = new Dictionary<string, string>();

		FB.API("/me/friends", Facebook.HttpMethod.GET, FBFriendsReceiver, queryFriendsDic);
	}

	/// <summary>
	/// Parses the login text when it is non-empty, then overwrites user ID, token and expiry with
	/// the SDK values so those win. It asks for /me and notifies the connect callback right away,
	/// before the identity reply comes back.
	/// </summary>
	private void FBAuthReceiver(string FBData)
	{
		Debug.LogWarning(System.DateTime.Now + " our Facebook auth string was received");
		fbAuth = new FBAuthResponse();
		if (FBData != string.Empty)
		{
			JsonReader reader = new JsonReader(FBData);
			fbAuth.authResponse = reader.Deserialize<AuthResponse>();
		}
		else
		{
			fbAuth.authResponse = new AuthResponse();
		}
		if (fbAuth != null)
		{
			bLoggedOnToFacebook = FB.IsLoggedIn;
			fbAuth.authResponse.userID = FB.UserId;
			fbAuth.authResponse.accessToken = FB.AccessToken;
			fbAuth.authResponse.expiresIn = (int)FB.AccessTokenExpiresAt.Ticks;		
			Dictionary<string, string> queryDic2 = new Dictionary<string, string>();
			FB.API("/me", Facebook.HttpMethod.GET, FBIdentity, queryDic2);

			if (fbConnectedCallersFunc != null)
			{
				fbConnectedCallersFunc(bLoggedOnToFacebook, fbAuth);
			}
		}
		
	}


	/// <summary>
	/// Passes the text on without checking Error, so an error body still reaches the string parser.
	/// </summary>
	private void FBFriendsReceiver(FBResult fbData)
	{
		if (fbData != null)
		{
			FBFriendsReceiver(fbData.Text);
		}
	}
		
	/// <summary>
	/// On non-empty input, replaces the friend list when the parse succeeds and queries which
	/// friends use the app. Every path clears Hotspot.bServerTalkInProgress, including empty input.
	/// </summary>
	private void FBFriendsReceiver(string FBData)
	{
		FriendsList fbFriendsList = null;
		
		Debug.LogWarning("our Facebook string was " + FBData);
		if ((FBData != null) && (FBData != string.Empty))
		{
			try
			{
				Dictionary<string, string> queryDic2 = new Dictionary<string, string>();
				JsonReader reader = new JsonReader(FBData);
				fbFriendsList = reader.Deserialize<FriendsList>();
				if (fbFriendsList != null)
				{
					FBFriendsList = fbFriendsList;
				}
				//get playingfriends...
   				string sURL = "/fql?q=SELECT+uid,name,is_app_user,pic_square+FROM+user+WHERE+uid+IN+(SELECT+uid2+FROM+friend+WHERE+uid1=me())+AND+is_app_user=1";
			   FB.API(sURL, Facebook.HttpMethod.GET, FBPlayingFriendsReceiver, queryDic2);	
			}
			catch
			{
				Debug.LogWarning("failed to get list, e ");
			}
			finally
			{
				Hotspot.bServerTalkInProgress = false;
			}
		}
		Hotspot.bServerTalkInProgress = false;
	}

	/// <summary>
	/// Forwards only error-free results; on error FBPlayingFriendsList stays as it was.
	/// </summary>
	private void FBPlayingFriendsReceiver(FBResult fbData)
	{
		if (fbData != null)
		{
			if ((fbData.Error == string.Empty) || (fbData.Error == null))
			{			
				FBPlayingFriendsReceiver(fbData.Text);
			}
		}
	}

	/// <summary>
	/// Walks the top-level keys and uses only "data", taking each photo's "id"; for example
	/// {"data":[{"id":"a"},{"id":"b"}]} appends "a" then "b".
	/// </summary>
	public static void FBPhotoListHandler(FBResult fbData)
	{
		if (fbData != null)
		{
			if ((fbData.Error == null) || (fbData.Error == string.Empty))
			{
				var p = Facebook.MiniJSON.Json.Deserialize(fbData.Text) as Dictionary<string, object>;
				foreach (string key in p.Keys)
				{
					if (key == "data")
					{
						List<object> data = p[key] as List<object>;
						foreach(object oPhoto in data)
						{
							Dictionary<string,object> dictFBPhoto = oPhoto as Dictionary<string, object>;
							string sImageID = (string) dictFBPhoto["id"];
							FBTVPhotos.Add(sImageID);
						}
					}
				}
				
				Debug.LogWarning("In PhotoListHandler at " + System.DateTime.Now);
			}
		}
	}	   
	
	/// <summary>
	/// Sends one photo-list request per playing friend plus one for the player. All replies share
	/// FBPhotoListHandler, so FBTVPhotos mixes every user's photos in arrival order.
	/// </summary>
	private void FBPlayingFriendsReceiver(string FBData)
	{
		Debug.LogWarning("our Facebook playing friends string was " + FBData + " at " + System.DateTime.Now);
		JsonReader reader = new JsonReader(FBData);
		FBPlayingFriendsList = reader.Deserialize<FriendsList>();

		Dictionary<string, string> queryDic2 = new Dictionary<string, string>();
		
		
		//get photos for friends...
		foreach (Friend fbFriend in FBPlayingFriendsList.data)
		{
			string sURLX = "/" + fbFriend.uid + "/photos";
			FB.API (sURLX, Facebook.HttpMethod.GET, FBPhotoListHandler, queryDic2);
		}
		//Test on logged in username
			FB.API("/me/photos" , Facebook.HttpMethod.GET, FBPhotoListHandler, queryDic2);

		Hotspot.bServerTalkInProgress = false;

	}


	/// <summary>
	/// Forwards only error-free results; on error the stored invite callback is not called.
	/// </summary>
	public static void FBInviteResponseReceiver(FBResult fbData)
	{
		if (fbData != null)
		{
			if ((fbData.Error == null) || (fbData.Error == string.Empty))
			{
				FBInviteResponseReceiver(fbData.Text);
			}
		}
	}	   

	public static void FBInviteResponseReceiverCoins(FBResult fbData)
	{
		if (fbData != null)
		{
			if ((fbData.Error == null) || (fbData.Error == string.Empty))
			{
				FBInviteResponseReceiverCoins(fbData.Text);
			}
		}
	}	   


	/// <summary>
	/// Parses the dialog result and passes its to list to the stored callback with true. Parse
	/// exceptions are swallowed, and the server-talk flag is cleared in every case.
	/// </summary>
	public static void FBInviteResponseReceiver(string PlayersReserved)
	{

		try
		{
			JsonReader reader = new JsonReader(PlayersReserved);
			if (PlayersReserved != null)
			{
				Debug.LogWarning("In FBINviteResponseREceiver, Players were " + PlayersReserved + " at " + System.DateTime.Now);
				FBOutgoingAppRequestList = reader.Deserialize<RequestList>();
				if (fbInviteCompleted != null)
				{
					fbInviteCompleted(true, FBOutgoingAppRequestList.to);
				}
				else
				{
					Debug.LogWarning("got no one to call for processing inviteresponse at " + System.DateTime.Now);
				}
			}
		}
		catch
		{
		}
		finally
		{
			Hotspot.bServerTalkInProgress = false;
		}
	}	   

	/// <summary>
	/// Same flow as FBInviteResponseReceiver, but also logs when the response names at least one
	/// recipient; no coins are granted in this method.
	/// </summary>
	public static void FBInviteResponseReceiverCoins(string PlayersReserved)
	{
		try
		{
			JsonReader reader = new JsonReader(PlayersReserved);
			
			if (PlayersReserved != null)
			{
				Debug.LogWarning("In FBINviteResponseREceiver, Players were " + PlayersReserved + " at " + System.DateTime.Now);
				FBOutgoingAppRequestList = reader.Deserialize<RequestList>();
				if ((FBOutgoingAppRequestList != null) && (FBOutgoingAppRequestList.to != null) && (FBOutgoingAppRequestList.to.Count > 0))
				{
					Debug.LogWarning("LETS GIVE COINS");
				}
				if (fbInviteCompleted != null)
				{
					fbInviteCompleted(true, FBOutgoingAppRequestList.to);
				}
				else
				{
					Debug.LogWarning("got no one to call for processing inviteresponse at " + System.DateTime.Now);
				}
			}
		}
		catch
		{
		}
		finally
		{
			Hotspot.bServerTalkInProgress = false;
		}
	}	   

	/// <summary>
	/// Picks the parse target by a substring test: text containing "error_code" fills fbError and
	/// zeroes order_id, otherwise error_code is reset to 0 and fbStatus is parsed. The callback
	/// gets both objects, so it should check error_code first.
	/// </summary>
	private void FBEarnCreditsReceiver(string FBData)
	{
		Debug.LogWarning("FBEarn data was " + FBData);
		JsonReader fbRequestsJSON = new JsonReader(FBData);

		if (FBData.Contains("error_code"))
		{
			fbError = fbRequestsJSON.Deserialize<FBErrorResponse>();
			fbStatus.order_id = 0;
		}
		else
		{
			fbError.error_code = 0;
			fbStatus = fbRequestsJSON.Deserialize<FBStatusResponse>();			
		}

		if (fbEarnCreditsCompletedCallersFunc != null)
		{
			fbEarnCreditsCompletedCallersFunc (fbStatus, fbError);
        }

	}

	/// <summary>
	/// Clears the dialog flag before anything else, so it ends false even for a null result. An
	/// error reports UNKNOWN_BILLING_ERROR with the error text and drops the callback.
	/// </summary>
	public static void FBBuyReceiver(FBResult fbData)
	{
		bInFacebookDialog = false;
		if (fbData != null)
		{
			if ((fbData.Error == null) || (fbData.Error == string.Empty))
			{
				Debug.LogWarning("No FB error and FBData " + fbData.Text + " at " + System.DateTime.Now);
				FBCanvasBuyReceiver(fbData);
			}
			else
			{
				Debug.LogWarning("error on FB Buy " + fbData.Error + " at " + System.DateTime.Now);
				if (fbBuyCompletedCallersFunc != null)
				{
					fbBuyCompletedCallersFunc(Billing.UNKNOWN_BILLING_ERROR, fbData.Error);
					fbBuyCompletedCallersFunc = null;
				}
			}
		}
	}


	/// <summary>
	/// Reports BALANCE_UPDATED with the raw text and then posts the request and payment IDs. That
	/// post happens only when a callback was waiting and Hotspot.hotSunavi exists to run the
	/// coroutine.
	/// </summary>
	public static void FBCanvasBuyReceiver(FBResult FBData)
	{
		Debug.LogWarning("In Canvas Receiver FBBUY text data was " + FBData.Text + " at " + System.DateTime.Now);
		JsonReader reader = new JsonReader(FBData.Text);
		FBCanvasPayResponse fbPayResponse = reader.Deserialize<FBCanvasPayResponse>();
		if (fbBuyCompletedCallersFunc != null)
		{
			fbBuyCompletedCallersFunc(Billing.BALANCE_UPDATED, FBData.Text);
			fbBuyCompletedCallersFunc = null;
			
			if (Hotspot.hotSunavi != null)
			{
				Debug.LogWarning("Posting FBRealsurchase at " + System.DateTime.Now  );
				Hotspot.hotSunavi.StartCoroutine(Billing.PostFBRealsPurchase(fbPayResponse.request_id, fbPayResponse.payment_id));
			}
		}
		
	}


	/// <summary>
	/// Forwards only error-free results to the string parser.
	/// </summary>
	private void FBCallingURL(FBResult fbData)
	{
		if (fbData != null)
		{
			if ((fbData.Error == null) || (fbData.Error == string.Empty))
			{
				FBCallingURL(fbData.Text);
			}
		}
	}

	/// <summary>
	/// Splits at '?', then '&amp;', then '=' and stores each pair, stopping at the first non-empty
	/// request_ids. For "x?a=1&amp;request_ids=55&amp;b=2" it stores a and request_ids, sets
	/// FBRequestIDs to "55", and never reads b.
	/// </summary>
	private void FBCallingURL(string FBData)
	{
		
		Debug.LogWarning("URL was " + FBData);
		string[] sURLArray = FBData.Split('?');
		if (sURLArray.Length > 1)
		{
			var paramStrings = sURLArray[1].Split('&');
			foreach (var paramString in paramStrings)
			{
				string[] paramArray = paramString.Split('=');

				QueryParams[paramArray[0]] = paramArray[1];
				Debug.LogWarning(paramString);

    			if (paramArray[0] == "request_ids")
	    		{
		    		FBRequestIDs = paramArray[1];
			    	if (FBRequestIDs != string.Empty)
				    {
				    	break;
				    }
    			}
	    	}

		}
		
	}

	private void FBAppRequestsReceiver(string FBData)
	{

	}

	private void FBReceiver(string FBData)
	{
		Debug.LogWarning("our Facebook string was " + FBData);
	}
			
	/// <summary>
	/// Splits on commas without trimming, so "a, b" yields "a" and " b".
	/// </summary>
	public static void FBInviteFriends(bool bPartial, string sTitle, string sMessage, string sUserList, FBAppRequestUserData userData, FacebookInviteCompleted fbCompleted)
	{
		string[] sUsers = sUserList.Split(',');
		FBInviteFriends(bPartial, sTitle, sMessage, sUsers, userData, fbCompleted);
	}
	/// <summary>
	/// Serializes userData into the request's data field. With bPartial the dialog targets
	/// sUserList, but it opens only if a GameObject named "FBRouter" exists; otherwise the player
	/// picks recipients. Both paths cap recipients at 40 and store the callback first.
	/// </summary>
	public static void FBInviteFriends(bool bPartial, string sTitle, string sMessage, string[] sUserList, FBAppRequestUserData userData, FacebookInviteCompleted fbCompleted)
	{
		Debug.LogWarning("FB Inviting Friends");
		
		string sUserData = string.Empty;

		if (userData != null)
		{
			string sJsonString = JsonWriter.Serialize(userData);
			sUserData = sJsonString;
		}
		if (bPartial == true)
		{
			fbInviteCompleted = fbCompleted;
			GameObject goFBR = GameObject.Find("FBRouter");
			if (goFBR != null)
			{
				FB.AppRequest(
					message: sMessage,
					to: sUserList,
					title: sTitle,
					maxRecipients: 40,
					data: sUserData,
					callback: FBInviteResponseReceiver
					);
			}
		}
		else
		{		
			fbInviteCompleted = fbCompleted;
			FB.AppRequest(
				message: sMessage,
				to: null,
				title: sTitle,
				maxRecipients: 40,
				data: sUserData,

				callback: FBInviteResponseReceiver
				);
		}
	}


	/// <summary>
	/// Opens an open-recipient dialog with no cap; bFromPrompt chooses the Coins receiver.
	/// fbInviteCompleted is left as it was, so any earlier invite callback gets this result.
	/// </summary>
	public static void FBInviteAllFriends(bool bFromPrompt = false)
	{
		if (bFromPrompt == false)
		{
			FacebookDelegate vd = FBInviteResponseReceiver;
			FB.AppRequest(
				message: "Check out Surreal!",
				to: null,
				title: string.Empty,
				maxRecipients: null,
				data: string.Empty,
		
				callback: vd
				);
		}
		else
		{	
			FacebookDelegate vd = FBInviteResponseReceiverCoins;
			FB.AppRequest(
				message: "Check out Surreal!",
				to: null,
				title: string.Empty,
				maxRecipients: null,
				data: string.Empty,
				callback: vd
				);
		}
	
	}
		
	
	/// <summary>
	/// Passes the text on without checking Error or null.
	/// </summary>
	private void FBIdentity(FBResult fbResult)
	{
		FBIdentity(fbResult.Text);
	}

	/// <summary>
	/// Builds the suggested avatar name from the first word in lower case plus the lower-case first
	/// letter of each later word; "Alpha Beta Gamma" gives "alphabg". It then marks the identity
	/// received and starts the friend fetch.
	/// </summary>
	private void FBIdentity(string FBData)
	{

		Debug.LogWarning("Facebook identity was " + FBData);
		
		JsonReader reader = new JsonReader(FBData);
		
		FacebokIdentity = reader.Deserialize<FBMe>();

		if (FacebokIdentity != null)
		{
			string[] sParts = FacebokIdentity.name.Split(' ');
			string sFirstLastName = string.Empty;
			foreach(string sPart in sParts)
			{
				if (sFirstLastName == string.Empty)
				{
					sFirstLastName += sPart.ToLower();
				}
				else
				{
					sFirstLastName += sPart.Substring(0,1).ToLower();
				}
				
			}
			SuggestedAvatarName = sFirstLastName;
			FacebookIdentityReceived = true;
			GetFBFriends();
		}

	}

	
	/// <summary>
	/// Stores the callback and raises the dialog flag before opening the pay dialog; RequestID is
	/// passed through so the payment can be matched later, and the result goes to FBBuyReceiver.
	/// </summary>
	public static void FBBuy(Hotspot.ServerRequestCompleted RequestResults,  string sOffer, string RequestID)
	{
			
		Debug.LogWarning("calling FBBUy for " + sOffer + " with RequestID " + RequestID + " at " + System.DateTime.Now);

		bInFacebookDialog = true;		
		fbBuyCompletedCallersFunc = RequestResults;
		FB.Canvas.Pay( sOffer, "purchaseitem", 1, 0, 100, RequestID, null, null, FBBuyReceiver);

	}


	/// <summary>
	/// Only builds the Graph picture address for the ID with type=square; nothing is fetched here.
	/// </summary>
	public static string FBFriendPicture(string FBUserID)
	{
		string sURL = "https://graph.facebook.com/" + FBUserID + "/picture?type=square";

		return sURL;
	}

	/// <summary>
	/// On success, parses the reply and logs; errors are dropped without a log.
	/// </summary>
	public static void FBPublishScoresHandler(FBResult fbData)
	{
		if (fbData != null)
		{
			if ((fbData.Error == null) || (fbData.Error == string.Empty))
			{
				var p = Facebook.MiniJSON.Json.Deserialize(fbData.Text) as Dictionary<string, object>;
				
				Debug.LogWarning("Publish Scores Handler at " + System.DateTime.Now);
			}
		}
	}
	
	/// <summary>
	/// Posts the score as a decimal string to the player's scores endpoint.
	/// </summary>
	public static void PublishScores(int score)
	{
		Dictionary<string, string> queryDic2 = new Dictionary<string, string>();
		queryDic2["score"] = score.ToString();
		FB.API("/me/scores", Facebook.HttpMethod.POST, FBPublishScoresHandler, queryDic2);

	}

	/// <summary>
	/// The template is only the placeholder, so the achievement parameter equals URL unchanged.
	/// </summary>
	public static void DeleteAchievements(string URL)
	{
		string sAchievement = "#URL";
		sAchievement = sAchievement.Replace("#URL", URL);
		Dictionary<string, string> queryDic2 = new Dictionary<string, string>();
		queryDic2["achievement"] = sAchievement;
		FB.API("/me/achievements", Facebook.HttpMethod.DELETE, FBDeletedAchievementHandler, queryDic2);
	
	}

	/// <summary>
	/// Places the name directly before "surreal.html" with no separator, so "gonecruising" points
	/// at a page named gonecruisingsurreal.html.
	/// </summary>
	public static void PublishAchievement(string AchievementName)
	{
		string sAchievement = @"http://game.example/SurrealApp/fbachievements/#ACHIEVEMENT#surreal.html";
		sAchievement = sAchievement.Replace("#ACHIEVEMENT#", AchievementName);
		Dictionary<string, string> queryDic2 = new Dictionary<string, string>();
		queryDic2["achievement"] = sAchievement;
		FB.API("me/achievements", Facebook.HttpMethod.POST, FBPublishAchievementHandler, queryDic2);
		
	}

	public static void FBPublishAchievementHandler(FBResult fbData)
	{
		if (fbData != null)
		{
			if ((fbData.Error == null) || (fbData.Error == string.Empty))
			{
				var p = Facebook.MiniJSON.Json.Deserialize(fbData.Text) as Dictionary<string, object>;
				
				Debug.LogWarning("Publish AchievementHandler at " + System.DateTime.Now);
			}
		}
	}
	/// <summary>
	/// Fetches the app's achievement list; FBIncomingAchievementHandler may then publish one from
	/// it.
	/// </summary>
	public static void GetAchievements()
	{
		Dictionary<string, string> queryDic2 = new Dictionary<string, string>();
		FB.API(FB.AppId + "/achievements", Facebook.HttpMethod.GET, FBIncomingAchievementHandler, queryDic2);
		
	}
	/// <summary>
	/// Clears the modal flag first so it is reset on error and on success.
	/// </summary>
	public static void FBPublishFeedHandler(FBResult fbData)
	{
		Surreal.bInModalDialog = false;
		if (fbData != null)
		{
			if ((fbData.Error == null) || (fbData.Error == string.Empty))
			{
				var p = Facebook.MiniJSON.Json.Deserialize(fbData.Text) as Dictionary<string, object>;
				
				Debug.LogWarning("Publish feed handler at " + System.DateTime.Now);
			}
		}
	}

	/// <summary>
	/// Raises the modal flag before the feed dialog opens; FBPublishFeedHandler lowers it when the
	/// dialog returns.
	/// </summary>
	public static void PublishFeedUpdate(string FBUserID, string linkedAp, string StoryTitle, string StorySubtitle, string StoryDescription, string StoryImageURL, string StoryMedia, string StoryActionName, string StoryActionLink, string StoryReference)
	{
		
		Surreal.bInModalDialog = true;
		Dictionary<string, string[]> param = new Dictionary<string, string[]>();
		FB.Feed(FBUserID, linkedAp,StoryTitle,StorySubtitle,StoryDescription,StoryImageURL,string.Empty,string.Empty,string.Empty, string.Empty, param, FBPublishFeedHandler);
		
	}

	public static void FBPublishImageHandler(FBResult fbData)
	{
		bInFacebookDialog = false;
		if (fbData != null)
		{
			if ((fbData.Error == null) || (fbData.Error == string.Empty))
			{
				var p = Facebook.MiniJSON.Json.Deserialize(fbData.Text) as Dictionary<string, object>;
				
				Debug.LogWarning("Publish imag handler at " + System.DateTime.Now);
			}
		}
	}


	//Upload image to wall
	//https://graph.facebook.com/me/photos
	public static void FBPublishImageAsFacebookPhoto(string Caption, bool bCreation)
	{


		int iWidth = Screen.width;
		if (bCreation == true)
		{
			// Creation mode keeps the centered half of the screen; at 1280x720 it reads a 640-wide
			// strip starting at x=320.
			iWidth = Screen.width/2;
		}
		int iHeight = Screen.height;
		
		Texture2D tx = new Texture2D( iWidth, iHeight, TextureFormat.RGB24, false );
		if (bCreation == true)
		{
			tx.ReadPixels(new Rect(Screen.width/4,0,(Screen.width)/2,iHeight),  0, 0 );
		}
		else
		{
			tx.ReadPixels(new Rect(0,0,iWidth,iHeight),  0, 0 );
		}
		tx.Apply();
		
		
		byte[] bytes = tx.EncodeToPNG();
		
		// The PNG bytes are a separate array, so the texture can be freed before the upload.
		UnityEngine.TextAsset.Destroy( tx );
		
		
		WWWForm wwwForm = new WWWForm();
		
		string sFileName = "avatar";
		// The file name tells the two capture modes apart: "avatar" for creation, "screenshot"
		// otherwise.
		if (bCreation == false)
		{
			sFileName = "screenshot";
		}
		
		
		wwwForm.AddBinaryData( "image", bytes, sFileName );
		wwwForm.AddField("message", Caption);
		FB.API(@"me/photos", Facebook.HttpMethod.POST, FBPublishImageHandler, wwwForm);
		
	}

	/// <summary>
	/// Posts directly to the Graph photos endpoint with the stored token instead of using FB.API. A
	/// null or empty caption is sent as an empty message, and the caller must run this with
	/// StartCoroutine.
	/// </summary>
	public static IEnumerator PNGUploadToFacebook(byte[] bytes, string Caption)
	{
		WWWForm form = new WWWForm();
		string ftoken = FBRouter.fbAuth.authResponse.accessToken;
		form.AddField("access_token", ftoken);
		string sCaption = string.Empty;
		if ((Caption != null) && (Caption != string.Empty))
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

	/// <summary>
	/// No callback is given, so the result of the delete is ignored.
	/// </summary>
	public static void DeleteAppRequest(string AppRequestID)
	{
		Dictionary<string, string> queryReadDic = new Dictionary<string, string>();
		FB.API("/" + AppRequestID, Facebook.HttpMethod.DELETE, null, queryReadDic);
		
	}

	/// <summary>
	/// On success, parses the reply and logs; errors are dropped without a log.
	/// </summary>
	public static void FBDeletedAchievementHandler(FBResult fbData)
	{
		if (fbData != null)
		{
			if ((fbData.Error == null) || (fbData.Error == string.Empty))
			{
				var p = Facebook.MiniJSON.Json.Deserialize(fbData.Text) as Dictionary<string, object>;
				
				Debug.LogWarning("Delete Achievements Handler at " + System.DateTime.Now);
			}
		}
	
	}



	/// <summary>
	/// Publishes "gonecruising" when the reply is null, is empty, or is only a data list with no
	/// url containing "gonecruising". A reply with more keys, such as data plus paging, publishes
	/// nothing. The list is also kept in FBAchievements.
	/// </summary>
	public static void FBIncomingAchievementHandler(FBResult fbData)
	{
		if (fbData != null)
		{
			if ((fbData.Error == null) || (fbData.Error == string.Empty))
			{
				var p = Facebook.MiniJSON.Json.Deserialize(fbData.Text) as Dictionary<string, object>;
				bool bPublishAchievement = false;

				//if it has no data entry at all, it has never had the achievement, must be the first one ever
				
				if (p == null)
				{
					bPublishAchievement = true;
				}
				else if (p.Count == 0)
				{
					bPublishAchievement = true;
				}
				else if ((p.Count == 1) && (p.ContainsKey("data")))
				{
					FBAchievements = (List<object>) p["data"];
					bPublishAchievement = true;
					foreach (object fbItem in FBAchievements)
					{
						Dictionary<string,object> dictFBA = (Dictionary<string,object>) fbItem;
						object oURL = dictFBA["url"];
						string sURL = (string) oURL;
						if (sURL.Contains("gonecruising"))
						{
							bPublishAchievement = false;
						}
					}

				}
				if (bPublishAchievement == true)
				{
					PublishAchievement ("gonecruising");
				}
			}
		}

	}


	/// <summary>
	/// Acts on the first request only: its data becomes sourceAppRequest and its sender becomes
	/// Inviter, and it is deleted either way so it is not handled again. Parse errors are caught,
	/// and the processed flag is set in every case.
	/// </summary>
	public static void FBIncomingRequestHandler(FBResult fbData)
	{
		
		try
		{
			if (fbData != null)
			{
				if ((fbData.Error == null) || (fbData.Error == string.Empty))
				{
					JsonReader reader = new JsonReader(fbData.Text);
					
					fbIncomingAppRquests = reader.Deserialize<FBIncomingAppRequests>();
					foreach (Datum datum in fbIncomingAppRquests.data)
					{
						Debug.LogWarning("Invite from " + datum.from + " of type  " + datum.data + " at " + System.DateTime.Now);
						
						
						if ((datum.data != null) && (datum.data != string.Empty))
						{
							reader = new JsonReader(datum.data);
							sourceAppRequest = reader.Deserialize<FBAppRequestUserData>();
							Inviter = datum.from;
							
							
							Debug.LogWarning("The level requested is " + sourceAppRequest.levelName + " at " + System.DateTime.Now);
						}
						DeleteAppRequest(datum.id);
						break;
					}
				}
			}
			
		}
		catch
		{
			Debug.LogWarning("problem processing FB App Request at " + System.DateTime.Now);
		}
		
		bProcessedIncomingAppRequests = true;
		
	}

	/// <summary>
	/// Puts the user ID and token into the request path, sends it, and yields one frame; it does
	/// not wait for FBIncomingRequestHandler to run.
	/// </summary>
	public static IEnumerator GetAppRequests()
	{
		
		Debug.LogWarning("getting apprequests... at " + System.DateTime.Now);
		string sURL = "/" + FB.UserId + "/apprequests?access_token=";
		string ftoken = FB.AccessToken;
		
		sURL += ftoken;
		
		Dictionary<string, string> tstDic = new Dictionary<string, string>();
		
		FB.API(sURL, Facebook.HttpMethod.GET, FBIncomingRequestHandler, tstDic);
		yield return new WaitForEndOfFrame();
	}
}
