// Stand-in for the Facebook SDK for Unity 6.x (FB, FB.Canvas, FBResult, FacebookDelegate): a plain sign-in service on this
// machine. FB.API answers from the stand-in's own data (the signed-in user and the friends in FB.StandIn, none by default) in the
// Graph API's JSON shapes; an app request waits for each user it names until they delete it; feed posts go nowhere;
// FB.Canvas.Pay answers unpaid (the order is cancelled). Callbacks are called at once; an exception in one is logged as Unity
// logs it, not thrown to the caller.
using System;
using System.Collections.Generic;
using System.Linq;
using Facebook;
using Newtonsoft.Json;
using UnityEngine;

public delegate void FacebookDelegate(FBResult result);
public delegate void InitDelegate();
public delegate void HideUnityDelegate(bool isUnityShown);

public class FBResult
{
    public FBResult(string text, string error = null) { Text = text; Error = error; }
    public string Text { get; private set; }
    public string Error { get; private set; }
}

public static class FB
{
    static FB() { Engine.ResetHooks += () => { IsInitialized = false; AppId = string.Empty; }; }

    public static bool IsInitialized { get; private set; }
    public static string AppId { get; private set; } = string.Empty;
    public static bool IsLoggedIn { get { return IsInitialized && !string.IsNullOrEmpty(StandIn.UserId); } }
    public static string UserId { get { return IsLoggedIn ? StandIn.UserId : string.Empty; } }
    public static string AccessToken { get { return IsLoggedIn ? StandIn.AccessToken : string.Empty; } }
    public static DateTime AccessTokenExpiresAt { get { return IsLoggedIn ? StandIn.AccessTokenExpiresAt : DateTime.MinValue; } }

    /// <summary>The hide-unity callback is never called: no dialog covers the game here.</summary>
    public static void Init(InitDelegate onInitComplete, string appId, bool cookie, bool logging, bool status, bool xfbml,
        bool frictionlessRequests, HideUnityDelegate onHideUnity)
    {
        IsInitialized = true;
        AppId = appId ?? string.Empty;
        if (onInitComplete != null) Answer(() => onInitComplete());
    }

    public static void API(string query, HttpMethod method, FacebookDelegate callback, Dictionary<string, string> formData)
    {
        Reply(callback, StandIn.Graph(query, method));
    }

    public static void API(string query, HttpMethod method, FacebookDelegate callback, WWWForm formData)
    {
        Reply(callback, StandIn.Graph(query, method));
    }

    /// <summary>Kept for the recipients it was addressed to (none when the player would have picked them in Facebook's friend
    /// selector): the answer names the request and echoes them.</summary>
    public static void AppRequest(string message, string[] to = null, string title = "", int? maxRecipients = null, string data = "",
        FacebookDelegate callback = null)
    {
        var request = new StandIn.AppRequest { Id = StandIn.NewId(), From = StandIn.UserId, FromName = StandIn.UserName, Message = message,
            To = to ?? new string[0], Data = data, Sent = DateTime.UtcNow };
        StandIn.AppRequests.Add(request);
        Reply(callback, new FBResult(JsonConvert.SerializeObject(new { request = request.Id, to = request.To })));
    }

    public static void Feed(string toId, string link, string linkName, string linkCaption, string linkDescription, string picture,
        string mediaSource, string actionName, string actionLink, string reference, Dictionary<string, string[]> properties,
        FacebookDelegate callback)
    {
        Reply(callback, new FBResult(JsonConvert.SerializeObject(new { post_id = StandIn.UserId + "_" + StandIn.NewId() })));
    }

    public static class Canvas
    {
        /// <summary>Unpaid: every order is cancelled.</summary>
        public static void Pay(string product, string action, int quantity, int? quantityMin, int? quantityMax, string requestId,
            string pricepointId, string testCurrency, FacebookDelegate callback)
        {
            const string cancelled = "User canceled the order";
            Reply(callback, new FBResult(JsonConvert.SerializeObject(new { error_code = 1383010, error_message = cancelled }), cancelled));
        }
    }

    static void Reply(FacebookDelegate callback, FBResult result)
    {
        if (callback != null) Answer(() => callback(result));
    }

    static void Answer(Action call)
    {
        try { call(); }
        catch (Exception e) { Engine.Report(e); }
    }

    /// <summary>The stand-in's own data and controls (not part of the SDK).</summary>
    public static class StandIn
    {
        public class Friend
        {
            public string Id, Name;
            /// <summary>Plays the game too (FQL is_app_user).</summary>
            public bool IsAppUser = true;
        }

        static StandIn() { Reset(); Engine.ResetHooks += Reset; }

        /// <summary>An app request a user sent, waiting for the recipients in To.</summary>
        public class AppRequest
        {
            public string Id, From, FromName, Message, Data;
            public string[] To;
            public DateTime Sent;
        }

        /// <summary>The app requests sent since the last reset, for tests to read.</summary>
        public static readonly List<AppRequest> AppRequests = new List<AppRequest>();

        /// <summary>The player's friends, none by default.</summary>
        public static readonly List<Friend> Friends = new List<Friend>();
        /// <summary>The user ("me") and token FB reports once initialised; an empty UserId: nobody is signed in.</summary>
        public static string UserId, UserName, Gender, AccessToken;
        public static DateTime AccessTokenExpiresAt;
        /// <summary>Where a profile picture is fetched from ({0}: the user id): none until the Player's setup points it at the
        /// game-server stand-in.</summary>
        public static string PictureUrl;

        static long lastId;

        static void Reset()
        {
            Friends.Clear();
            AppRequests.Clear();
            UserId = UserName = string.Empty;
            Gender = "male";
            AccessToken = "standin-token";
            AccessTokenExpiresAt = new DateTime(2030, 1, 1);
            PictureUrl = string.Empty;
            lastId = 0;
        }

        internal static string NewId() { return (1000000000000 + ++lastId).ToString(); }

        /// <summary>Answers a Graph API path as Facebook would for this user; other paths answer an error.</summary>
        internal static FBResult Graph(string query, HttpMethod method)
        {
            string path = (query ?? string.Empty).Split('?')[0].Trim('/');
            string[] parts = path.Split('/');
            string first = parts[0] == "me" ? UserId : parts[0];
            object answer = null;
            if (parts.Length == 1 && parts[0] == "me" && method == HttpMethod.GET)
            {
                string[] names = UserName.Split(' ');
                answer = new { id = UserId, name = UserName, first_name = names[0], last_name = names.Length > 1 ? names.Last() : string.Empty, gender = Gender };
            }
            else if (parts.Length == 1 && parts[0] == "fql" && method == HttpMethod.GET)
                answer = new { data = Friends.Where(f => f.IsAppUser).Select(f => new { uid = f.Id, name = f.Name, is_app_user = true }) };
            else if (parts.Length == 1 && parts[0] != "me" && parts[0] != "" && method == HttpMethod.DELETE)
            {
                // A recipient deletes a request as {request id}_{own id}: it no longer waits for them.
                foreach (AppRequest request in AppRequests) request.To = request.To.Where(to => request.Id + "_" + to != parts[0]).ToArray();
                answer = new { success = true };
            }
            else if (parts.Length == 2)
            {
                switch (parts[1] + " " + method)
                {
                    case "friends GET": if (parts[0] == "me") answer = new { data = Friends.Select(f => new { name = f.Name, id = f.Id }), paging = new { next = string.Empty } }; break;
                    case "photos GET": answer = new { data = new object[0] }; break;
                    case "apprequests GET":
                        answer = new { data = AppRequests.Where(r => r.To.Contains(first)).Select(r => new { id = r.Id + "_" + first, from = new { name = r.FromName, id = r.From },
                            to = new { id = first }, message = r.Message, data = r.Data, created_time = r.Sent.ToString("yyyy-MM-dd'T'HH:mm:ss+0000") }) };
                        break;
                    case "photos POST": if (parts[0] == "me") { string id = NewId(); answer = new { id = id, post_id = first + "_" + id }; } break;
                    case "picture GET": answer = new { data = new { url = string.Format(PictureUrl, first), is_silhouette = true } }; break;
                    case "scores POST": case "achievements DELETE": if (parts[0] == "me") answer = new { success = true }; break;
                    case "achievements POST": if (parts[0] == "me") answer = new { id = NewId() }; break;
                    case "achievements GET": if (parts[0] == AppId && AppId != string.Empty) answer = new { data = new object[0] }; break;
                }
            }
            if (answer != null) return new FBResult(JsonConvert.SerializeObject(answer));
            string error = "(#803) Unknown path components: /" + path;
            return new FBResult(JsonConvert.SerializeObject(new { error = new { message = error, type = "OAuthException", code = 803 } }), error);
        }
    }
}
