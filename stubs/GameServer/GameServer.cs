// Stand-in for the game's web services (a game's server: a plain stand-in on 127.0.0.1): Hotel.asmx, Billing.asmx,
// Inventory.asmx, Scores.asmx, the chat service's Chat.asmx, asset bundle downloads and screenshot uploads, answered in the
// formats that src parses (plain JSON or plain text, no XML wrapper). State is built only from what the code sent; nothing
// is canned beyond the empty start but the shops' catalogues, missing content the Player's shop scenes stock, and the accounts
// that earlier sessions left, which the Player's setup gives (Account). Billing answers unpaid: a balance of zero and every
// debit refused ("-1") until a test's own Credit call. Asset bundles are missing art: an empty body. An unknown endpoint answers 404.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;
using System.Threading;

public static class GameServer
{
    /// <summary>One request as received: parameters decoded; a file field of a form holds its file name.</summary>
    public class Request
    {
        public string Method, Path;
        public Dictionary<string, string> Query, Form;
    }

    class Answer
    {
        public int Status = 200;
        public string ContentType = "text/plain; charset=utf-8";
        public byte[] Body = new byte[0];
    }

    class Screenshot { public string Name, Folder, Scene, Url; public byte[] Bytes; }

    static readonly object gate = new object();
    static HttpListener listener;
    static Thread thread;
    static string baseUrl;

    static readonly List<Request> requests = new List<Request>();
    static readonly Dictionary<string, Answer> forced = new Dictionary<string, Answer>(StringComparer.OrdinalIgnoreCase);  // endpoint -> answer
    static readonly Dictionary<string, string> avatars = new Dictionary<string, string>();                // FBUserID -> AvatarDescriptor
    static readonly Dictionary<string, List<JsonObject>> decks = new Dictionary<string, List<JsonObject>>(); // DeckID -> rooms (Lodging)
    static readonly Dictionary<string, string> deckOf = new Dictionary<string, string>();                  // FBUserID -> DeckID
    static readonly Dictionary<string, string[]> sessions = new Dictionary<string, string[]>();            // FBUserID -> {SessionType, SessionName}
    static readonly Dictionary<string, string> sceneGroups = new Dictionary<string, string>();
    static readonly List<JsonObject> activities = new List<JsonObject>();                                  // SessionActivityMonitor
    static readonly Dictionary<string, JsonObject> demoChars = new Dictionary<string, JsonObject>();       // FuseChar -> DemoRoomChar
    static readonly List<Screenshot> screenshots = new List<Screenshot>();
    static readonly List<JsonObject> chat = new List<JsonObject>();
    static readonly Dictionary<string, Dictionary<string, Dictionary<string, int>>> scores =
        new Dictionary<string, Dictionary<string, Dictionary<string, int>>>();                             // "game.category" -> table -> avatar -> score
    static readonly Dictionary<string, int> balances = new Dictionary<string, int>();
    static readonly Dictionary<string, List<JsonObject>> journals = new Dictionary<string, List<JsonObject>>();
    static readonly Dictionary<string, List<JsonObject>> owned = new Dictionary<string, List<JsonObject>>();             // AvatarName -> SKUs bought
    static readonly Dictionary<string, JsonArray> catalogues = new Dictionary<string, JsonArray>(StringComparer.OrdinalIgnoreCase);  // scene -> SKUs
    static readonly Dictionary<string, string[]> purchaseTokens = new Dictionary<string, string[]>();
    static int counter;

    static readonly JsonSerializerOptions jsonOptions = new JsonSerializerOptions { Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping };
    static readonly string[] scoreTables = { "Winners", "Losers", "Drawers", "Forfeiters", "ELOScorers", "HighScorers" };
    static readonly string[] scoreTypes = { "Wins", "Losses", "Draws", "Forfeits", "ELO", "HighScore" };

    /// <summary>Starts the server (once per process) and answers its base URL, "http://127.0.0.1:port".</summary>
    public static string Start()
    {
        lock (gate)
        {
            if (listener != null) return baseUrl;
            for (int attempt = 0; ; attempt++)
            {
                var probe = new TcpListener(IPAddress.Loopback, 0);
                probe.Start();
                int port = ((IPEndPoint)probe.LocalEndpoint).Port;
                probe.Stop();
                var l = new HttpListener();
                l.Prefixes.Add("http://127.0.0.1:" + port + "/");
                try { l.Start(); }
                catch (HttpListenerException) { l.Close(); if (attempt < 10) continue; throw; }
                listener = l;
                baseUrl = "http://127.0.0.1:" + port;
                break;
            }
            HttpListener running = listener;
            thread = new Thread(() => Serve(running)) { IsBackground = true, Name = "GameServer" };
            thread.Start();
            return baseUrl;
        }
    }

    /// <summary>Clears every record and all state (the server keeps running).</summary>
    public static void Reset()
    {
        lock (gate)
        {
            requests.Clear(); avatars.Clear(); decks.Clear(); deckOf.Clear(); sessions.Clear(); sceneGroups.Clear();
            activities.Clear(); demoChars.Clear(); screenshots.Clear(); chat.Clear(); scores.Clear(); balances.Clear();
            journals.Clear(); purchaseTokens.Clear(); forced.Clear(); owned.Clear(); catalogues.Clear(); counter = 0;
        }
    }

    /// <summary>The stand-in's control for tests: adds Reals to a player's balance.</summary>
    public static void Credit(string fbUserId, int reals)
    {
        lock (gate)
        {
            balances[fbUserId] = Balance(fbUserId) + reals;
            Journal(fbUserId, "Credit", reals, "", "");
        }
    }

    /// <summary>The stand-in's control for tests: from now on (until Reset) an endpoint, e.g. "GetAvatar", answers this
    /// HTTP status and text (an empty answer, a server error, an answer that is not JSON).</summary>
    public static void AnswerWith(string endpoint, int status, string text)
    {
        lock (gate) { Answer answer = Text(text); answer.Status = status; forced[endpoint] = answer; }
    }

    /// <summary>The stand-in's control for accounts that earlier sessions left (the Player's setup gives the returning player's
    /// and the crew's): the avatar JSON GetAvatar answers for this id, and GetNPCAvatars for an NPC's ("npc_female_01").</summary>
    public static void Account(string fbUserId, string avatarJson)
    {
        lock (gate) avatars[fbUserId] = avatarJson;
    }

    /// <summary>The stand-in's control for a shop's catalogue (missing content, which the Player's shop scenes give): the SKUs
    /// (SKUName and RealsPrice) GetSceneSpecificSKUs answers for that scene.</summary>
    public static void Stock(string scene, params (string sku, int price)[] skus)
    {
        lock (gate) catalogues[scene] = new JsonArray(skus.Select(k => (System.Text.Json.Nodes.JsonNode)new JsonObject { ["SKUName"] = k.sku, ["RealsPrice"] = k.price }).ToArray());
    }

    /// <summary>A copy of the requests received since the start or the last Reset.</summary>
    public static List<Request> Requests { get { lock (gate) return new List<Request>(requests); } }

    static void Serve(HttpListener l)
    {
        while (true)
        {
            HttpListenerContext context;
            try { context = l.GetContext(); }
            catch (Exception) { return; }
            Answer answer;
            try { answer = Handle(context.Request); }
            catch (Exception e) { answer = Text(e.Message); answer.Status = 500; }
            try
            {
                context.Response.StatusCode = answer.Status;
                context.Response.ContentType = answer.ContentType;
                context.Response.ContentLength64 = answer.Body.Length;
                context.Response.OutputStream.Write(answer.Body, 0, answer.Body.Length);
                context.Response.Close();
            }
            catch (Exception) { }
        }
    }

    static Answer Handle(HttpListenerRequest http)
    {
        string raw = http.RawUrl ?? "/";
        int q = raw.IndexOf('?');
        string path = WebUtility.UrlDecode(q < 0 ? raw : raw.Substring(0, q));
        var query = Parse(q < 0 ? "" : raw.Substring(q + 1));
        var form = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        var files = new Dictionary<string, byte[]>(StringComparer.OrdinalIgnoreCase);
        if (http.HasEntityBody)
        {
            var buffer = new MemoryStream();
            http.InputStream.CopyTo(buffer);
            byte[] body = buffer.ToArray();
            string type = http.ContentType ?? "";
            Match boundary = Regex.Match(type, "boundary=\"?([^\";]+)\"?");
            if (type.StartsWith("multipart/form-data", StringComparison.OrdinalIgnoreCase) && boundary.Success)
                ParseMultipart(body, boundary.Groups[1].Value, form, files);
            else
                form = Parse(Encoding.UTF8.GetString(body));
        }
        var args = new Dictionary<string, string>(query, StringComparer.OrdinalIgnoreCase);
        foreach (var f in form) args[f.Key] = f.Value;

        lock (gate)
        {
            requests.Add(new Request { Method = http.HttpMethod, Path = path, Query = query, Form = form });
            string[] segments = path.Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries);
            int service = Array.FindIndex(segments, s => s.EndsWith(".asmx", StringComparison.OrdinalIgnoreCase));
            if (service >= 0 && service == segments.Length - 2)
            {
                if (forced.TryGetValue(segments[service + 1], out Answer answerForced)) return answerForced;
                string name = segments[service].Substring(0, segments[service].Length - 5).ToLowerInvariant();
                Func<string, string> a = key => args.TryGetValue(key, out string v) ? v : "";
                Answer answer = name == "hotel" ? Hotel(segments[service + 1], a, files)
                    : name == "billing" ? Billing(segments[service + 1], a)
                    : name == "inventory" ? Inventory(segments[service + 1], a)
                    : name == "scores" ? Scores(segments[service + 1], a)
                    : name == "chat" ? Chat(segments[service + 1], a) : null;
                return answer ?? NotFound();
            }
            if (segments.Length == 2 && segments[0] == "screenshots")
            {
                Screenshot shot = screenshots.FirstOrDefault(s => s.Name == segments[1]);
                return shot == null ? NotFound() : new Answer { ContentType = "image/png", Body = shot.Bytes };
            }
            // Facebook profile pictures (FB.StandIn.PictureUrl points here, /facebook/<id>/picture.png) and the loading screens'
            // images (/loadimages/<name>.jpg, GetBundlesVersion lists them): missing art, an empty placeholder.
            if (segments.Length == 3 && segments[0] == "facebook") return new Answer { ContentType = "image/png" };
            if (segments.Length == 2 && segments[0] == "loadimages") return new Answer { ContentType = "image/jpeg" };
            // Asset bundles (e.g. /assetbundles/Animations/<file>.unity3d): missing art, an empty placeholder.
            if (segments.Length > 0 && (segments.Contains("assetbundles") || segments[segments.Length - 1].EndsWith(".unity3d", StringComparison.OrdinalIgnoreCase)))
                return new Answer { ContentType = "application/octet-stream" };
            return NotFound();
        }
    }

    // ---------------------------------------------------------------- Hotel.asmx

    static Answer Hotel(string endpoint, Func<string, string> a, Dictionary<string, byte[]> files)
    {
        switch (endpoint)
        {
            case "SetAvatar":
            {
                // The avatar keeps the room reserved for it, else is given the lowest free number on its deck.
                avatars[a("FBUserID")] = a("AvatarDescriptor");
                string deck = DeckFor(a("FBUserID"), true);
                if (!decks[deck].Any(r => Str(r, "FBUserID") == a("FBUserID")))
                {
                    int number = 1;
                    while (decks[deck].Any(r => int.TryParse(Str(r, "RoomNumber"), out int n) && n == number)) number++;
                    string name = ParseJson(a("AvatarDescriptor")) is JsonObject descriptor ? Str(descriptor, "name") : null;
                    decks[deck].Add(Room(a("FBUserID"), number.ToString(), name ?? a("FBUserID"), null));
                }
                return Json(DeckJson(deck));
            }
            case "GetAvatar":
                return Text(avatars.TryGetValue(a("FBUserID"), out string avatar) ? avatar : "");
            case "GetAvatarDeck":
            {
                string deck = DeckFor(a("FBUserID"), false);
                return deck == null ? Text("") : Json(DeckJson(deck));
            }
            case "ReserveRoomForFriend":
            {
                if (!decks.TryGetValue(a("DeckID"), out List<JsonObject> rooms)) decks[a("DeckID")] = rooms = new List<JsonObject>();
                rooms.RemoveAll(r => Str(r, "FBUserID") == a("FBFriendID"));
                rooms.Add(Room(a("FBFriendID"), a("RoomNumber"), a("AvatarName"), a("FBUserID")));
                return Text("true");
            }
            case "CancelRoomForFriend":
                if (decks.TryGetValue(a("DeckID"), out List<JsonObject> deckRooms))
                    deckRooms.RemoveAll(r => Str(r, "FBUserID") == a("FBFriendID") && Str(r, "RoomNumber") == a("RoomNumber"));
                return Text("true");
            case "UpdateRoomDetails":
            {
                if (!(ParseJson(a("RoomJson")) is JsonObject room)) return Text("");
                string owner = Str(room, "FBUserID") ?? a("FBUserID");
                List<JsonObject> rooms = decks.Values.FirstOrDefault(d => d.Any(r => Str(r, "FBUserID") == owner));
                if (rooms == null) rooms = decks[DeckFor(a("FBUserID"), true)];
                int at = rooms.FindIndex(r => Str(r, "FBUserID") == owner);
                if (at >= 0) rooms[at] = room; else rooms.Add(room);
                return Json(room);
            }
            case "GetOtherAvatarRoom":
            {
                JsonObject room = decks.Values.SelectMany(d => d).FirstOrDefault(r => Str(r, "FBUserID") == a("FBUserID"));
                return room == null ? Text("") : Json(room);
            }
            case "GetBundlesVersion":
                // Load images are missing art (blank placeholders, below); the code reads the greathall entry (every area's
                // fallback) and the elite balcony stateroom's (the partner invite posts it).
                return Json(new JsonObject { ["ShipVideos"] = new JsonArray(), ["LoadImages"] = new JsonObject { ["load_greathall"] = baseUrl + "/loadimages/greathall.jpg",
                    ["load_stateroomdoublebalconyelite"] = baseUrl + "/loadimages/stateroomdoublebalconyelite.jpg" }, ["BundlesDirectory"] = new JsonObject() });
            case "GetNPCAvatars":
            {
                // The roster: the avatars stored by SetAvatar under ids that start with the key (e.g. "npc_bartender...").
                var npcs = new JsonArray();
                foreach (var stored in avatars)
                    if (stored.Key.StartsWith(a("NPCPartialKey"), StringComparison.OrdinalIgnoreCase) && ParseJson(stored.Value) is JsonObject npc)
                        npcs.Add(npc);
                return Json(new JsonObject { ["npcs"] = npcs });
            }
            case "UpdatedAvailableDemoChars":
                DemoChar(a("sKey"))["InUse"] = a("InUse");
                return Text("true");
            case "UpdateCharacterPhoneCallStatus":
            {
                JsonObject demo = DemoChar(a("FuseChar"));
                demo["PhoneCallStatus"] = a("PhoneCallStatus");
                demo["PhoneNumber"] = a("PhoneNumber");
                return Text("true");
            }
            case "GetAvailableDemoChars":
            case "GetBusyDemoChars":
            {
                string inUse = endpoint == "GetBusyDemoChars" ? "yes" : a("InUse");
                return Json(new JsonObject { ["avis"] = ListOf(demoChars.Values.Where(d => Str(d, "InUse") == inUse)) });
            }
            case "GetCharacterBasedOnPhoneCallStatus":
            {
                JsonObject demo = demoChars.Values.FirstOrDefault(d => Str(d, "PhoneCallStatus") == a("PhoneCallStatus"));
                return demo == null ? Text("") : Json(demo);
            }
            case "SetAvatarSessionName":
                sessions[a("FBUserID")] = new[] { a("SessionType"), a("SessionName") };
                return Text("true");
            case "DeleteAvatarSessionName":
                if (sessions.TryGetValue(a("FBUserID"), out string[] session) && session[1] == a("SessionName")) sessions.Remove(a("FBUserID"));
                return Text("true");
            case "GetAvatarsInSessionType":
                return Json(ListOf(sessions.Where(s => Same(s.Value[0], a("SessionType")))
                    .Select(s => new JsonObject { ["Avatar"] = s.Key, ["SessionName"] = s.Value[1] })));
            case "GetRecommendedSessionName":
                return Text(a("SessionType"));
            case "SetAvatarSceneGroup":
                sceneGroups[a("FBUserID")] = a("SceneGroupName");
                return Text("true");
            case "GetSceneGroups":
                // Nothing in src parses this answer (it is logged): the avatars in the scene group, a JSON array.
                return Json(new JsonArray(sceneGroups.Where(g => g.Value == a("SceneGroupName")).Select(g => (System.Text.Json.Nodes.JsonNode)g.Key).ToArray()));
            case "UpdateAvatarSessionActivity":
                activities.RemoveAll(s => Str(s, "Avatar") == a("FBUserID") && Same(Str(s, "SessionType"), a("SessionType")));
                activities.Add(new JsonObject { ["SessionType"] = a("SessionType"), ["Avatar"] = a("FBUserID"), ["ActivityType"] = a("ActivityType"), ["ParticipatingPlayers"] = a("ParticipatingPlayers") });
                return Text("true");
            case "GetSessionActivity":
                return Json(new JsonObject { ["sessionActivityMonitorList"] = ListOf(activities.Where(s => Same(Str(s, "SessionType"), a("SessionType"))
                    && (a("ActivityType") == "" || Str(s, "ActivityType") == a("ActivityType")))) });
            case "UploadFileToS3AndGenerateURL":
            {
                if (!files.TryGetValue("fileUpload", out byte[] bytes)) return Text("");
                string folder = Regex.Replace(a("Folder"), "[^A-Za-z0-9_-]", "");
                string name = (folder == "" ? "screenshot" : folder) + "_" + (++counter) + ".png";
                var shot = new Screenshot { Name = name, Folder = a("Folder"), Scene = a("Scene"), Bytes = bytes, Url = baseUrl + "/screenshots/" + name };
                screenshots.Add(shot);
                return Text(shot.Url);
            }
            case "GetS3ScreenshotURL":
            {
                Screenshot shot = screenshots.LastOrDefault(s => a("Scene") != "" && (Same(s.Scene, a("Scene")) || Same(s.Folder, a("Scene"))));
                return Text(shot == null ? "" : shot.Url);
            }
        }
        return null;
    }

    /// <summary>The player's deck: the one they were given, else the one holding a room reserved for them, else (when
    /// asked) the first deck with a free room (RoomsOnDeck, 40, a deck), else a new one.</summary>
    static string DeckFor(string user, bool create)
    {
        if (deckOf.TryGetValue(user, out string id)) return id;
        id = decks.Where(d => d.Value.Any(r => Str(r, "FBUserID") == user)).Select(d => d.Key).FirstOrDefault();
        if (id == null && create) id = decks.Where(d => d.Value.Count < 40).Select(d => d.Key).FirstOrDefault();
        if (id == null && create)
        {
            id = (++counter).ToString();
            while (decks.ContainsKey(id)) id = (++counter).ToString();
            decks[id] = new List<JsonObject>();
        }
        if (id != null) deckOf[user] = id;
        return id;
    }

    /// <summary>Every deck is a promenade deck (the elite decks need an upgrade, SurrealNavAgent.GotoAndLeave), named as its scene.</summary>
    static JsonObject DeckJson(string id)
    {
        return new JsonObject { ["DeckID"] = id, ["deckDetail"] = new JsonObject { ["DeckType"] = "PromenadeCorridorAft", ["Rooms"] = ListOf(decks[id]) } };
    }

    /// <summary>A room (Lodging) of the one stateroom type that promenade decks hold, named as its scene; no details yet.</summary>
    static JsonObject Room(string user, string number, string avatarName, string inviter)
    {
        return new JsonObject { ["FBUserID"] = user, ["Owners"] = new JsonArray(user), ["Visitors"] = new JsonArray(), ["AvatarName"] = avatarName,
            ["RoomState"] = null, ["RoomType"] = "StateroomSingleInteriorPromenade", ["RoomNumber"] = number, ["FBInviterUserID"] = inviter, ["RoomDetail"] = new JsonObject() };
    }

    static JsonObject DemoChar(string key)
    {
        if (!demoChars.TryGetValue(key, out JsonObject demo))
            demoChars[key] = demo = new JsonObject { ["FuseChar"] = key, ["InUse"] = null, ["PhoneCallStatus"] = null, ["PhoneNumber"] = null };
        return demo;
    }

    // ---------------------------------------------------------------- Billing.asmx

    static Answer Billing(string endpoint, Func<string, string> a)
    {
        string user = a("AvatarName");
        switch (endpoint)
        {
            case "GetPurchaseToken":
            {
                string token = "token" + (++counter);
                purchaseTokens[token] = new[] { user, a("OfferName") };
                return Json(new JsonObject { ["Status"] = "OK", ["Token"] = token, ["nonce"] = (++counter).ToString(), ["AvatarName"] = user, ["OfferName"] = a("OfferName"),
                    ["MerchantID"] = a("MerchantID"), ["BillingMethod"] = a("BillingMethod"), ["PurchaseRequestDate"] = DateTime.UtcNow.ToString("s") });
            }
            case "ProcessFBPayment":
                return Text("");   // no payment is ever verified here: nothing is credited
            case "GetActivitySummary":
                return Json(new JsonObject
                {
                    ["CurrentBalance"] = new JsonObject { ["RealsBalance"] = Balance(user), ["RewardPointsBalance"] = 0, ["BalanceDate"] = DateTime.UtcNow.ToString("s") },
                    ["ActivityDetails"] = ListOf(journals.TryGetValue(user, out List<JsonObject> journal) ? journal : new List<JsonObject>()),
                });
            case "DebitUserBySKU":
            {
                // A SKU takes its price in the catalogue a shop stocked (Inventory.asmx); an account with no Reals is refused ("-1")
                // before the SKU is looked up, and one that no catalogue holds is unknown ("", UNKNOWN_BILLING_ERROR). What is bought is
                // the player's, with the JSON the code sent for it.
                System.Text.Json.Nodes.JsonNode stocked = catalogues.Values.SelectMany(skus => skus).FirstOrDefault(k => (string)k["SKUName"] == a("SKUName"));
                string result = Balance(user) <= 0 ? "-1" : stocked == null ? "" : Debit(user, (int)stocked["RealsPrice"], a("SKUName"), "");
                if (result == "0")
                {
                    if (!owned.TryGetValue(user, out List<JsonObject> items)) owned[user] = items = new List<JsonObject>();
                    items.Add(new JsonObject { ["SKUName"] = a("SKUName"), ["json"] = a("SKUJson") });
                }
                return Text(result);
            }
            case "DebitUserByAmount":
                return Text(int.TryParse(a("sRealsDebit"), out int amount) && amount >= 0 ? Debit(user, amount, "", a("sReason")) : "");
        }
        return null;
    }

    /// <summary>"-1" (INSUFFICIENT_BALANCE) while the balance is zero or below the amount, else "0" (CHARGE_SUCCEEDED).</summary>
    static string Debit(string user, int amount, string sku, string reason)
    {
        int balance = Balance(user);
        if (balance <= 0 || amount > balance) return "-1";
        balances[user] = balance - amount;
        Journal(user, "Debit", -amount, sku, reason);
        return "0";
    }

    static int Balance(string user) { return balances.TryGetValue(user, out int b) ? b : 0; }

    static void Journal(string user, string type, int amount, string sku, string reason)
    {
        if (!journals.TryGetValue(user, out List<JsonObject> journal)) journals[user] = journal = new List<JsonObject>();
        journal.Add(new JsonObject { ["AvatarName"] = user, ["JournalEntryTransactionID"] = ++counter, ["JournalEntryDate"] = DateTime.UtcNow.ToString("s"),
            ["JournalEntryType"] = type, ["JournalEntryAmount"] = amount, ["PaymentTransactionID"] = 0, ["SKUID"] = 0, ["SKUName"] = sku, ["ReasonCode"] = reason });
    }

    // ---------------------------------------------------------------- Inventory.asmx

    /// <summary>The catalogue is empty but for what a shop scene stocked; asked for a player's clothes (the closet), the SKUs they
    /// bought.</summary>
    static Answer Inventory(string endpoint, Func<string, string> a)
    {
        switch (endpoint)
        {
            case "GetClothes":
                if (a("AvatarName") != "" && owned.TryGetValue(a("AvatarName"), out List<JsonObject> items))
                    return Json(new JsonObject { ["skulist"] = ListOf(items) });
                return Json(new JsonObject { ["skulist"] = new JsonArray() });
            case "GetSceneSpecificSKUs":
                return Json(new JsonObject { ["skulist"] = catalogues.TryGetValue(a("ApplicableScene"), out JsonArray skus) ? skus.DeepClone() : new JsonArray() });
            case "GetPatternData":
            case "GetShaderData":
            case "GetColorData":
                return Json(new JsonObject());
        }
        return null;
    }

    // ---------------------------------------------------------------- Scores.asmx

    /// <summary>Tables are kept per "game.category" (the keys HighScoreDisplay reads); GetScores also answers "game", all
    /// of a game's categories together. Wins, losses, draws and forfeits add up (a score of 0 counts as one), a high score
    /// keeps the best, ELO the latest. Every table is sorted best first.</summary>
    static Answer Scores(string endpoint, Func<string, string> a)
    {
        string game = a("Game");
        string key = a("Type") == "" ? game : game + "." + a("Type");
        switch (endpoint)
        {
            case "UpdateScore":
            {
                if (!scores.TryGetValue(key, out var tables)) scores[key] = tables = scoreTables.ToDictionary(t => t, t => new Dictionary<string, int>());
                JsonArray scorers = (ParseJson(a("PlayersJson")) as JsonObject)?["Scorers"] as JsonArray ?? new JsonArray();
                foreach (JsonObject scorer in scorers.OfType<JsonObject>())
                {
                    string avatar = Str(scorer, "Avatar");
                    int type = ScoreType(scorer["scoreType"]);
                    if (avatar == null || type < 0) continue;
                    int score = scorer["score"] is JsonValue v && v.TryGetValue(out int s) ? s : 0;
                    Dictionary<string, int> table = tables[scoreTables[type]];
                    table.TryGetValue(avatar, out int old);
                    table[avatar] = type == 5 ? (table.ContainsKey(avatar) ? Math.Max(old, score) : score) : type == 4 ? score : old + (score == 0 ? 1 : score);
                }
                return Json(HighScoreJson(key, tables));
            }
            case "GetScores":
            {
                var answer = new JsonObject();
                if (a("Type") != "")
                {
                    if (scores.TryGetValue(key, out var tables)) answer[key] = HighScoreJson(key, tables);
                    return Json(answer);
                }
                var ofGame = scores.Where(s => s.Key == game || s.Key.StartsWith(game + ".")).OrderBy(s => s.Key, StringComparer.Ordinal).ToList();
                if (ofGame.Count == 0) return Json(answer);
                var all = scoreTables.ToDictionary(t => t, t => new Dictionary<string, int>());
                foreach (var category in ofGame)
                    for (int type = 0; type < scoreTables.Length; type++)
                        foreach (var entry in category.Value[scoreTables[type]])
                        {
                            Dictionary<string, int> table = all[scoreTables[type]];
                            table[entry.Key] = !table.TryGetValue(entry.Key, out int old) ? entry.Value : type >= 4 ? Math.Max(old, entry.Value) : old + entry.Value;
                        }
                answer[game] = HighScoreJson(game, all);
                foreach (var category in ofGame)
                    if (category.Key != game) answer[category.Key] = HighScoreJson(category.Key, category.Value);
                return Json(answer);
            }
        }
        return null;
    }

    static int ScoreType(System.Text.Json.Nodes.JsonNode node)
    {
        if (node is JsonValue v && v.TryGetValue(out int n)) return n >= 0 && n < scoreTypes.Length ? n : -1;
        return node is JsonValue s && s.TryGetValue(out string name) ? System.Array.FindIndex(scoreTypes, t => t.Equals(name, StringComparison.OrdinalIgnoreCase)) : -1;
    }

    static JsonObject HighScoreJson(string key, Dictionary<string, Dictionary<string, int>> tables)
    {
        var json = new JsonObject { ["Game"] = key };
        foreach (string table in scoreTables)
        {
            var sorted = new JsonObject();
            foreach (var entry in tables[table].OrderByDescending(e => e.Value).ThenBy(e => e.Key, StringComparer.Ordinal)) sorted[entry.Key] = entry.Value;
            json[table] = sorted;
        }
        return json;
    }

    // ---------------------------------------------------------------- Chat.asmx

    static Answer Chat(string endpoint, Func<string, string> a)
    {
        switch (endpoint)
        {
            case "AddChatMessageExplicit":
                chat.Add(new JsonObject { ["Slot"] = chat.Count(m => Str(m, "RoomName") == a("RoomName")), ["RoomName"] = a("RoomName"), ["Sender"] = a("Sender"),
                    ["Receiver"] = a("Receiver"), ["Flags"] = a("Flags"), ["Message"] = a("Message") });
                return Text("true");
            case "GetChatRoomMessages":
            {
                // Nothing in src reads this answer: a JSON array of the room's messages to everyone or to the receiver.
                int.TryParse(a("StartingSlot"), out int first);
                int.TryParse(a("Count"), out int count);
                var found = chat.Where(m => Str(m, "RoomName") == a("RoomName") && (int)m["Slot"] >= first && (Str(m, "Receiver") == "" || Str(m, "Receiver") == a("Receiver")));
                return Json(ListOf(count > 0 ? found.Take(count) : found));
            }
        }
        return null;
    }

    // ---------------------------------------------------------------- helpers

    static Answer Text(string text) { return new Answer { Body = Encoding.UTF8.GetBytes(text ?? "") }; }
    static Answer Json(System.Text.Json.Nodes.JsonNode json) { return new Answer { ContentType = "application/json; charset=utf-8", Body = Encoding.UTF8.GetBytes(json.ToJsonString(jsonOptions)) }; }
    static Answer NotFound() { var answer = Text("Not Found"); answer.Status = 404; return answer; }

    static JsonArray ListOf(IEnumerable<JsonObject> items) { return new JsonArray(items.Select(i => (System.Text.Json.Nodes.JsonNode)i.DeepClone()).ToArray()); }
    static string Str(JsonObject o, string key) { return o[key] is JsonValue v && v.TryGetValue(out string s) ? s : null; }
    static bool Same(string x, string y) { return string.Equals(x, y, StringComparison.OrdinalIgnoreCase); }

    static System.Text.Json.Nodes.JsonNode ParseJson(string text)
    {
        try { return System.Text.Json.Nodes.JsonNode.Parse(text); }
        catch (Exception) { return null; }
    }

    static Dictionary<string, string> Parse(string encoded)
    {
        var values = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        foreach (string pair in encoded.Split('&'))
        {
            if (pair == "") continue;
            int eq = pair.IndexOf('=');
            values[WebUtility.UrlDecode(eq < 0 ? pair : pair.Substring(0, eq))] = eq < 0 ? "" : WebUtility.UrlDecode(pair.Substring(eq + 1));
        }
        return values;
    }

    static void ParseMultipart(byte[] body, string boundary, Dictionary<string, string> form, Dictionary<string, byte[]> files)
    {
        byte[] delimiter = Encoding.ASCII.GetBytes("--" + boundary);
        int at = IndexOf(body, delimiter, 0);
        while (at >= 0)
        {
            int start = at + delimiter.Length + 2;   // past the CRLF after the delimiter ("--" there ends the body)
            int next = IndexOf(body, delimiter, start);
            int headersEnd = IndexOf(body, Encoding.ASCII.GetBytes("\r\n\r\n"), start);
            if (next < 0 || headersEnd < 0 || headersEnd > next) break;
            string headers = Encoding.UTF8.GetString(body, start, headersEnd - start);
            byte[] content = body.Skip(headersEnd + 4).Take(Math.Max(0, next - 2 - headersEnd - 4)).ToArray();
            Match name = Regex.Match(headers, "name=\"([^\"]*)\""), file = Regex.Match(headers, "filename=\"([^\"]*)\"");
            if (name.Success)
            {
                if (file.Success) { files[name.Groups[1].Value] = content; form[name.Groups[1].Value] = file.Groups[1].Value; }
                else form[name.Groups[1].Value] = Encoding.UTF8.GetString(content);
            }
            at = next;
        }
    }

    static int IndexOf(byte[] data, byte[] pattern, int from)
    {
        for (int i = Math.Max(0, from); i <= data.Length - pattern.Length; i++)
        {
            int j = 0;
            while (j < pattern.Length && data[i + j] == pattern[j]) j++;
            if (j == pattern.Length) return i;
        }
        return -1;
    }
}
