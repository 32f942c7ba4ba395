/*
 * Plays the hotel scenes end to end: the aft promenade corridor with its door signs, and the
 * single stateroom. Tests cover cabins reserved for friends, the invites sent, and how an arranged
 * cabin is saved to the game's server and put back. Click and OnScreen turn an object's world
 * position into a GUI tap, and Go answers a "Going to" prompt and waits for the next level. Post
 * replays another player's earlier requests against the same server, so the corridor has friends'
 * cabins to show. GameServer.Requests, FB.StandIn.AppRequests and PhotonNetwork.SentRpcs record
 * what the game sent, and the assertions read them back.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using JsonFx.Json;
using UnityEngine;
using Xunit;
using Scenes = Player.Scenes;

namespace Program.Tests
{
    public class StateroomTests
    {
        /// <summary>
        /// Level names, compared with Application.loadedLevelName and passed to LoadLevel.
        /// </summary>
        const string Corridor = "promenadecorridoraft", Cabin = "stateroomsingleinteriorpromenade";
        /// <summary>
        /// Friend1 and Friend3 are the user IDs the server stores rooms under. Friend1Avatar is the
        /// avatar name Friend1 registers in Visit, which its door sign and the friend's RPCs then
        /// carry.
        /// </summary>
        const string Friend1 = "100000000000011", Friend1Avatar = "vr_leap_male_01", Friend3 = "100000000000013";

        /// <summary>A hotel scene as the player arrives: signed in, given a room on a deck, the avatar in the scene's room.</summary>
        static Game Arrive(string scene)
        {
            var game = new Game(scene);
            // 100 frames let the scene load, sign the player in and place the avatar before a test
            // taps anything.
            game.Do("wait 100");
            return game;
        }

        /// <summary>The player's tap on a thing, where it shows on the screen (taps closer than 30 frames count as one).</summary>
        static void Click(Game game, string path)
        {
            game.Do("tap " + OnScreen(path));
            game.Do("wait 30");
        }

        /// <summary>Where a thing shows on the screen (GUI coordinates, as the Player's tap and drag take them).</summary>
        static string OnScreen(string path)
        {
            // WorldToScreenPoint measures y from the bottom of the screen, while taps measure it
            // from the top, so y is flipped. For example, screen y 200 on a 720-pixel-high screen
            // becomes 520. Both values are rounded to whole pixels.
            Vector3 at = Camera.main.WorldToScreenPoint(GameObject.Find(path).transform.position);
            return Mathf.RoundToInt(at.x) + " " + Mathf.RoundToInt(Screen.height - at.y);
        }

        /// <summary>Answers Yes to "Going to ...?" and waits for the area to load and the room to be put as saved.</summary>
        static void Go(Game game)
        {
            // The current level is remembered so the loop below can tell when the next one has
            // loaded.
            string from = Application.loadedLevelName;
            game.Do("wait 25");
            game.Do("click Yes");
            // Polls in 10-frame steps, at most 100 times (1000 frames), until the level name
            // changes. If it never changes, the loop simply ends.
            for (int i = 0; i < 100 && Application.loadedLevelName == from; i++) game.Do("wait 10");
            // 200 frames after the load, for the avatar to arrive and the saved room to be put
            // back.
            game.Do("wait 200");
        }

        /// <summary>Comes back to the cabin (the loader's last step) after leaving it.</summary>
        static void ComeBack(Game game)
        {
            // Loads the cabin directly, without a door or prompt, as the area loader finally does.
            Application.LoadLevel(Cabin);
            game.Do("wait 200");
        }

        /// <summary>Runs one of the game's service coroutines as the game does, until it is done.</summary>
        static void Run(Game game, IEnumerator routine)
        {
            // The coroutine runs on the player's avatar, inside the frames that the waits step.
            // Only five frames are given, so it must finish within them.
            Hotspot.hotSunavi.StartCoroutine(routine);
            game.Do("wait 5");
        }

        /// <summary>A later login: start-up stores the avatar again and reads the deck back; then the corridor.</summary>
        static void LaterLogin(Game game)
        {
            // Stores the avatar again, as start-up does. The corridor load then reads the deck's
            // cabins back from the server.
            Run(game, HotelServices.SetAvatar(HotelServices.AvatarJson));
            Application.LoadLevel(Corridor);
            game.Do("wait 100");
        }

        /// <summary>
        /// Signs are numbered with three digits, so cabin 3 is UserDoorSign_003.
        /// </summary>
        static FBImageSetter Plate(int cabin) { return GameObject.Find("UserDoorSigns/UserDoorSign_" + cabin.ToString("D3") + "/door_name_tag").GetComponent<FBImageSetter>(); }
        static string Shown(int cabin) { return Plate(cabin).GetComponent<TextMesh>().text; }
        static string Lock(int cabin) { return "UserDoorSigns/UserDoorSign_" + cabin.ToString("D3") + "/lock/default"; }
        /// <summary>
        /// The "data" field of the request's JSON, followed by its recipients. For example, an
        /// invite to Friend3 reads "RoomInvite " plus Friend3.
        /// </summary>
        static string Invited(FB.StandIn.AppRequest request) { return new JsonReader(request.Data).Deserialize<FBRouter.FBAppRequestUserData>().data + " " + string.Join(",", request.To); }
        /// <summary>
        /// Three kits, kit_0 to kit_2. Each is true while its "inside" child is active.
        /// </summary>
        static bool[] Kits(string set) { return Enumerable.Range(0, 3).Select(k => GameObject.Find(set + "/kit_" + k).transform.Find("inside").gameObject.activeSelf).ToArray(); }
        static bool AmbientOn() { return Object.FindObjectOfType<RoomAmbientLightSwitches>().AmbientLights.gameObject.activeSelf; }
        /// <summary>
        /// Counts cabin saves, meaning requests whose path ends in UpdateRoomDetails.
        /// </summary>
        static int Saves() { return GameServer.Requests.Count(r => r.Path.EndsWith("UpdateRoomDetails")); }

        /// <summary>A request to the game's server as another player's game made it (an earlier session of theirs).</summary>
        static string Post(string endpoint, params (string, string)[] form)
        {
            // The form becomes a url-encoded body, and the call blocks on Result to return the
            // reply's text. That text is an empty string when, for example, a friend has no room.
            using (var client = new HttpClient())
                return client.PostAsync(HotelServices.ServiceDomainURL + "/" + HotelServices.ServiceName + "/" + endpoint,
                    new FormUrlEncodedContent(form.ToDictionary(f => f.Item1, f => f.Item2))).Result.Content.ReadAsStringAsync().Result;
        }

        /// <summary>
        /// Friend 1 played before (their avatar got a cabin on the deck, arranged as given), a later login shows it in the corridor,
        /// and the friend is there too; the player knocks at the friend's cabin, is let in and goes in.
        /// </summary>
        static HotelServices.Lodging Visit(Game game, HotelServices.RoomDetails arranged)
        {
            // Friend 1 registers an avatar, reads back the room this gives them, and saves it with
            // the arranged details in place of its own.
            Post("SetAvatar", ("FBUserID", Friend1), ("AvatarDescriptor", "{\"name\":\"" + Friend1Avatar + "\",\"gender\":\"male\"}"));
            var cabin = new JsonReader(Post("GetOtherAvatarRoom", ("FBUserID", Friend1))).Deserialize<HotelServices.Lodging>();
            cabin.RoomDetail = arranged;
            Post("UpdateRoomDetails", ("FBUserID", Friend1), ("RoomJson", JsonWriter.Serialize(cabin)));
            LaterLogin(game);
            // The friend joins the session, so the knock can reach them.
            PhotonPlayer friend = PhotonNetwork.AddRemotePlayer(Friend1Avatar);
            game.Do("wait 20");
            // The room number is padded to the sign's three digits, so "2" becomes "002". Tapping
            // the friend's door knocks.
            Click(game, "UserDoorSigns/UserDoorSign_" + cabin.RoomNumber.PadLeft(3, '0') + "/Door_" + Cabin);
            // The knock is sent only to the friend, as a RemoteShowMessageBox RPC.
            Assert.Contains(PhotonNetwork.SentRpcs, r => r.method == "RemoteShowMessageBox" && r.to == friend);
            // The friend answers 0 through the response RPC, keyed "player|friend". That answer
            // lets the player in, and Go then enters the cabin.
            Hotspot.Router.ReceiveRpc("RemoteShowMessageBoxResponseReceiver", friend, Hotspot.SurrealPlayerName + "|" + Friend1Avatar, 0);
            Go(game);
            return cabin;
        }

        // The corridor's door out to the promenade deck; the deck's door back in leads to the corridor of the player's own deck.
        [Fact]
        public void FromTheCorridorToThePromenadeDeckAndBackThroughItsExit()
        {
            var game = Arrive(Corridor);
            Click(game, "Door_promenadedeck");
            Go(game);
            Assert.Equal("promenadedeck", Application.loadedLevelName);
            Click(game, "Door_PromenadeCorridorAft");
            Go(game);
            Assert.Equal(Corridor, Application.loadedLevelName);
            Assert.Empty(Engine.Errors);
        }

        // ---------------------------------------------------------------- reserve a cabin for a friend

        [Fact]
        public void AFreeCabinIsReservedForTheFriendShownWhoIsInvitedAndCancellingFreesIt()
        {
            var game = Arrive(Corridor);
            // Signs 1 to 5 show these names, and sign 1 is occupied by the player's own cabin.
            Assert.Equal(new[] { "vr_leap_male_04", "SampleF1", "SampleF2", "SampleF3", "TestPartner" }, Enumerable.Range(1, 5).Select(Shown));
            Assert.True(Plate(1).bOccupied);

            // The right arrow on sign 2 changes the friend offered on sign 3 from SampleF2 to
            // SampleF3.
            Click(game, "UserDoorSigns/UserDoorSign_002/3darrowRight/default");
            Assert.Equal("SampleF3", Shown(3));
            // Tapping the lock reserves cabin 3 for the friend shown there and sends them a single
            // RoomInvite.
            Click(game, Lock(3));
            Assert.Equal(new[] { "RoomInvite " + Friend3 }, FB.StandIn.AppRequests.Select(Invited));
            Assert.True(Plate(3).bOccupied);
            Assert.Equal("003", new JsonReader(Post("GetOtherAvatarRoom", ("FBUserID", Friend3))).Deserialize<HotelServices.Lodging>().RoomNumber);
            // A second tap on the same lock cancels the reservation.
            Click(game, Lock(3));

            Assert.False(Plate(3).bOccupied);
            // After the cancel, the server has no room for Friend3 and replies with an empty body.
            Assert.Equal("", Post("GetOtherAvatarRoom", ("FBUserID", Friend3)));
            // Each request is reduced to the last path segment, the friend ID and the room number,
            // so the reserve and cancel must appear in that order.
            Assert.Equal(new[] { "ReserveRoomForFriend " + Friend3 + " 003", "CancelRoomForFriend " + Friend3 + " 003" },
                GameServer.Requests.Where(r => r.Path.EndsWith("RoomForFriend")).Select(r => r.Path.Substring(r.Path.LastIndexOf('/') + 1) + " " + r.Query["FBFriendID"] + " " + r.Query["RoomNumber"]));
            Assert.Empty(Engine.Errors);
        }

        [Fact]
        public void OnALaterVisitTheSignsShowWhoHasACabinOnTheDeck()
        {
            var game = Arrive(Corridor);
            // Cabin 3 is reserved for SampleF2, the friend shown there at arrival.
            Click(game, Lock(3));
            Post("SetAvatar", ("FBUserID", Friend1), ("AvatarDescriptor", "{\"name\":\"" + Friend1Avatar + "\",\"gender\":\"male\"}"));

            LaterLogin(game);

            // The reserved friend's cabin, and friend 1's (given room 2: the signs pad the deck's numbers to their names).
            Assert.Equal(new[] { Friend1Avatar, "SampleF2" }, new[] { 2, 3 }.Select(Shown));
            Assert.True(Plate(2).bOccupied && Plate(3).bOccupied);
            // Across every cabin on the deck, SampleF2 is named exactly once.
            Assert.Single(Enumerable.Range(1, Scenes.Cabins).Select(Shown), "SampleF2");
            Assert.Empty(Engine.Errors);
        }

        [Theory]
        [InlineData("Yes", "SignificantOtherRoomInvite", false)]
        [InlineData("No", "RoomInvite", true)]
        public void ThePartnersCabinOffersToShareARoomOrInvitesThemToTheirOwn(string answer, string invite, bool reserved)
        {
            var game = Arrive(Corridor);
            // Sign 5 offers the partner, TestPartner, and tapping its lock asks whether they
            // should share a room.
            Click(game, Lock(5));
            game.Do("wait 25");
            Assert.Contains("Invite TestPartner to share rooms and get a free room upgrade when they join!", game.Screen);

            game.Do("click " + answer);

            // Yes sends the partner a SignificantOtherRoomInvite and reserves nothing. No sends a
            // RoomInvite and reserves cabin 5, as a friend's reservation does.
            Assert.Equal(new[] { invite + " " + FBRouter.FacebokIdentity.significant_other.id }, FB.StandIn.AppRequests.Select(Invited));
            Assert.Equal(reserved, Plate(5).bOccupied);
            Assert.Equal(reserved, GameServer.Requests.Any(r => r.Path.EndsWith("ReserveRoomForFriend")));
            Assert.Empty(Engine.Errors);
        }

        [Fact]
        public void TheRoomOfferInvitesThePartnerWhoIsThenNoLongerSuggestedForACabin()
        {
            var game = Arrive(Cabin);
            // The cabin's upgrade offer sends the partner a SignificantOtherRoomInvite.
            Click(game, "upgradeoffer");
            Assert.Equal(new[] { "SignificantOtherRoomInvite " + FBRouter.FacebokIdentity.significant_other.id }, FB.StandIn.AppRequests.Select(Invited));

            Application.LoadLevel(Corridor);
            game.Do("wait 100");

            // After the invite, no sign on the deck suggests TestPartner.
            Assert.DoesNotContain("TestPartner", Enumerable.Range(1, Scenes.Cabins).Select(Shown));
            Assert.Empty(Engine.Errors);
        }

        [Theory]
        [InlineData("Upgrade", "RoomInviteWithUpgrade", "got you an upgraded room on Surreal!")]
        [InlineData("Send Them Free Invite", "RoomInvite", "is inviting you to Surreal!")]
        public void OnTheEliteDeckReservingACabinOffersTheFriendAnUpgradeOrAFreeInvite(string answer, string invite, string message)
        {
            var game = Arrive(Corridor);
            // The elite deck, with its door signs, floor and camera (the elite deck's builder holds none yet).
            Application.LoadLevel("elitedeck");
            game.Do("wait 1");
            // Builds the floor, camera and door signs into the loaded elite deck, and the wait
            // after lets the signs fill in.
            Engine.Build(() => { Scenes.FloorAndCamera(); Scenes.DoorSigns(); });
            game.Do("wait 100");
            Click(game, Lock(3));
            game.Do("wait 25");
            // On the elite deck, reserving cabin 3 for SampleF2 asks whether to pay 100 Reals for
            // an upgrade.
            Assert.Contains("Invite SampleF2 and upgrade their room for 100 Reals?", game.Screen);

            game.Do("click " + answer);

            // Either answer sends one request to the same friend and reserves the cabin. Only the
            // request type and the message's ending differ.
            Assert.Equal(new[] { invite + " 100000000000012" }, FB.StandIn.AppRequests.Select(Invited));
            Assert.EndsWith(message, FB.StandIn.AppRequests.Single().Message);
            Assert.True(Plate(3).bOccupied);
            Assert.Empty(Engine.Errors);
        }

        // ---------------------------------------------------------------- arrange and restore the cabin

        [Fact]
        public void TheArrangedCabinIsSavedAndPutBackWhenThePlayerComesBack()
        {
            var game = Arrive(Cabin);
            // The two switches light the ambient light and the room lamps, and the bedside lamp's
            // own switch then turns that lamp off again.
            Click(game, "AmbientLightSwitch");
            Click(game, "RoomLightSwitch");
            Click(game, "cabin/lamp_bedside/lampswitch");
            // Drags the bedside lamp from where it shows to where the bed's right seat shows.
            game.Do("drag " + OnScreen("cabin/lamp_bedside") + " " + OnScreen("bed/seatright_001"));
            Vector3 lamp = GameObject.Find("cabin/lamp_bedside").transform.position;
            Assert.InRange(lamp.x, 0.5f, 1.5f);   // dragged from x = 2.5 to the bed
            Click(game, "window/curtainsmall");
            Click(game, "cabin/closetdoor");
            Click(game, "bathroom/shaver_set");
            Click(game, "cabin/television");
            // 150 frames for the television and the last moves to finish before the player leaves.
            game.Do("wait 150");

            // Out to the corridor (the corner icon takes the player through the cabin's door), and back in through it.
            game.Do("tap 28 28");
            Go(game);
            Assert.Equal(Corridor, Application.loadedLevelName);
            // The player's own cabin is behind sign 1.
            Click(game, "UserDoorSigns/UserDoorSign_001/Door_" + Cabin);
            Go(game);

            Assert.Equal(Cabin, Application.loadedLevelName);
            Assert.True(AmbientOn());
            // The lamp is put back exactly where it was dragged.
            Assert.Equal(lamp, GameObject.Find("cabin/lamp_bedside").transform.position);
            // The room lamps stay on while the bedside bulb stays off, so each lamp's state is
            // restored separately.
            Assert.True(GameObject.Find("cabin/lamp_desk/bulb").GetComponent<Light>().enabled);
            Assert.False(GameObject.Find("cabin/lamp_bedside/bulb").GetComponent<Light>().enabled);
            Assert.False(Object.FindObjectOfType<CurtainOpener>().bOpen);
            Assert.InRange(GameObject.Find("cabin/closetdoor").transform.eulerAngles.y, 269f, 271f);   // open: swung 90 degrees
            // An unused kit shows its inside, so one tap leaves the third kit used.
            Assert.Equal(new[] { true, true, false }, Kits("bathroom/shaver_set"));
            Assert.True(Object.FindObjectOfType<TVRemote>().On);
            // The record is read from the server under the test user's ID, as another player would
            // read it.
            var saved = new JsonReader(Post("GetOtherAvatarRoom", ("FBUserID", Scenes.TestUser))).Deserialize<HotelServices.Lodging>();
            Assert.True(saved.RoomDetail.AmbientLightOn && saved.RoomDetail.RoomLampsLightOn && saved.RoomDetail.tvs.Single().On);
            Assert.Empty(Engine.Errors);
        }

        [Theory]
        [InlineData(false, "Facebook")]
        [InlineData(true, "Ship")]
        public void TheTvShowsFacebookOnlyToAPlayerAloneInTheCabin(bool visited, string channel)
        {
            var game = Arrive(Cabin);
            if (visited) PhotonNetwork.AddRemotePlayer(Friend1Avatar);
            Click(game, "cabin/television");
            game.Do("wait 25");

            game.Do("click Facebook");
            game.Do("click OK");
            game.Do("wait 300");

            // With a visitor present, the Facebook choice is not kept and the television shows
            // Ship.
            Assert.Equal(channel, Object.FindObjectOfType<TVRemote>().Channel);
            Assert.Empty(Engine.Errors);
        }

        [Fact]
        public void ACabinWithNothingSavedIsAsBuiltWithItsLightsOutAndSavesNothing()
        {
            var game = Arrive(Cabin);

            Assert.False(AmbientOn());
            Assert.False(GameObject.Find("cabin/lamp_desk/bulb").GetComponent<Light>().enabled);
            Assert.True(Object.FindObjectOfType<CurtainOpener>().bOpen);
            // The closet door is closed, at 0 degrees.
            Assert.Equal(0f, GameObject.Find("cabin/closetdoor").transform.eulerAngles.y);
            Assert.False(Object.FindObjectOfType<TVRemote>().On);
            Assert.Equal(new[] { true, true, true }, Kits("vanity/shaver_set"));
            // Not a single save is sent while nothing has been changed.
            Assert.Equal(0, Saves());
            Assert.Empty(Engine.Errors);
        }

        [Fact]
        public void ALampMovedLitBeforeItHasARecordComesBackLit()
        {
            var game = Arrive(Cabin);
            // The room lamps are lit, then the lamp is moved before it has any saved record.
            Click(game, "RoomLightSwitch");
            game.Do("drag " + OnScreen("cabin/lamp_bedside") + " " + OnScreen("bed/seatright_001"));
            game.Do("wait 30");

            ComeBack(game);

            // The moved lamp comes back with its bulb still lit.
            Assert.True(GameObject.Find("cabin/lamp_bedside/bulb").GetComponent<Light>().enabled);
            Assert.Empty(Engine.Errors);
        }

        [Fact]
        public void AMovableThingHandsItsOwnerToTheOtherHandlerOnIt()
        {
            var game = Arrive(Cabin);
            GameObject lamp = GameObject.Find("cabin/lamp_bedside");
            // A second UsableObjectHandler is added to the lamp.
            var other = lamp.AddComponent<UsableObjectHandler>();
            lamp.GetComponent<MoveableSceneObject>().goObjectOwner = Hotspot.hotSunavi.gameObject;
            // Setting the owner on MoveableSceneObject passes the same owner to the other handler.
            Assert.Same(Hotspot.hotSunavi.gameObject, other.goObjectOwner);
            Assert.Empty(Engine.Errors);
        }

        [Fact]
        public void TwoDoorsOpenedInTheCabinAreBothPutBack()
        {
            var game = Arrive(Cabin);
            Click(game, "cabin/bathroomdoor");
            game.Do("wait 150");
            Click(game, "cabin/closetdoor");
            game.Do("wait 150");

            ComeBack(game);

            // Both doors are recorded, in the order they were opened, and both come back open.
            Assert.Equal(new[] { "bathroomdoor", "closetdoor" }, HotelServices.myRoom.RoomDetail.doors.Select(d => d.name));
            Assert.InRange(GameObject.Find("cabin/bathroomdoor").transform.eulerAngles.y, 269f, 271f);
            Assert.InRange(GameObject.Find("cabin/closetdoor").transform.eulerAngles.y, 269f, 271f);
            Assert.Empty(Engine.Errors);
        }

        [Fact]
        public void KitsUsedAtOneSinkArePutBackAndTheOtherSinksKitsRaiseNoError()
        {
            var game = Arrive(Cabin);
            Click(game, "bathroom/shaver_set");
            Click(game, "floor");   // a step back: standing at the sink, the avatar is in the way of the set
            Click(game, "bathroom/shaver_set");

            ComeBack(game);

            // Two taps used two kits, so only the first still shows its inside.
            Assert.Equal(new[] { true, false, false }, Kits("bathroom/shaver_set"));
            // The vanity's set counts its own kits only: a tap there uses its first of three.
            Click(game, "vanity/shaver_set");
            // The vanity's own first kit used leaves [true, true, false], whatever the bathroom's
            // set shows.
            Assert.Equal(new[] { true, true, false }, Kits("vanity/shaver_set"));
            Assert.Empty(Engine.Errors);
        }

        [Fact]
        public void VisitingAFriendsCabinShowsItAsTheyArrangedIt()
        {
            var game = Arrive(Corridor);

            // Friend 1 arranged the cabin with the ambient light on and the small curtain closed.
            Visit(game, new HotelServices.RoomDetails { AmbientLightOn = true, curtains = new List<HotelServices.Curtain> { new HotelServices.Curtain { name = "curtainsmall", parentpath = "/window", open = false } } });

            Assert.Equal(Cabin, Application.loadedLevelName);
            // The visited room belongs to Friend1.
            Assert.Equal(Friend1, HotelServices.myVisitingRoom.FBUserID);
            Assert.True(AmbientOn());
            Assert.False(Object.FindObjectOfType<CurtainOpener>().bOpen);
            Assert.Empty(Engine.Errors);
        }

        [Fact]
        public void AVisitorMayNotUseTheOwnersKits()
        {
            var game = Arrive(Corridor);
            Visit(game, new HotelServices.RoomDetails());
            // The save count before the tap, so the test can show the refused tap adds none.
            int saves = Saves();

            Click(game, "bathroom/shaver_set");
            game.Do("wait 25");

            Assert.Contains("You can only use shavers that belong to you.", game.Screen);
            // After the refusal, all three kits are still unused, no save is sent, and the
            // player's own room gets no kit record.
            Assert.Equal(new[] { true, true, true }, Kits("bathroom/shaver_set"));
            Assert.Equal(saves, Saves());
            Assert.Null(HotelServices.myRoom.RoomDetail.shaverkits);
            Assert.Empty(Engine.Errors);
        }

        // ---------------------------------------------------------------- beds

        static int Seat(string seat) { return Animator.StringToHash("/bed/" + seat); }

        /// <summary>Taps the bed: the player walks to a seat of it and sits, on the one expected.</summary>
        static Animator SitOnTheBed(Game game, string seat)
        {
            // The bed's mattress is tapped, and 200 frames later the avatar must be sitting on the
            // seat expected.
            Animator me = Hotspot.hotSunavi.animator;
            Click(game, "bed/mattress");
            game.Do("wait 200");
            Assert.True(me.GetBool("sit"));
            // CurrentInteractor holds the hash of the seat's path, which Seat computes the same
            // way.
            Assert.Equal(Seat(seat), me.GetInteger("CurrentInteractor"));
            return me;
        }

        [Fact]
        public void AlonePlayerSitsOnTheNearestSeatOfTheBedAndLiesDownThere()
        {
            var game = Arrive(Cabin);
            // Alone in the cabin, the player is sent to the left seat seatleft_000.
            Animator me = SitOnTheBed(game, "seatleft_000");

            Click(game, "bed/seatleft_000");
            game.Do("wait 50");

            // A tap on that same seat while sitting lies the player down to the left, from the
            // sitting pose.
            Assert.Equal((int)SurrealNavAgent.LieDownStages.liedown_left_from_sit, me.GetInteger("liedown"));
            Assert.Empty(Engine.Errors);
        }

        /// <summary>Friends in the cabin with the player (their avatars made and placed).</summary>
        static PhotonPlayer[] Friends(Game game, params string[] avatars)
        {
            // Each friend joins the session and publishes an "avi" property describing their
            // avatar. The 400 frames let their avatars be built and placed.
            PhotonPlayer[] friends = avatars.Select(PhotonNetwork.AddRemotePlayer).ToArray();
            foreach (PhotonPlayer friend in friends)
                friend.SetCustomProperties(new ExitGames.Client.Photon.Hashtable { { "avi", "{\"name\":\"" + friend.name + "\",\"gender\":\"male\",\"role\":\"Player\",\"heritage\":\"base\"}" } });
            game.Do("wait 400");
            return friends;
        }

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void WithAFriendOnTheBedThePlayerSitsBesideThemThenLiesDownOnTheOtherSide(bool anotherFriendStanding)
        {
            var game = Arrive(Cabin);
            // The second friend, when present, only stands in the cabin.
            PhotonPlayer friend = Friends(game, anotherFriendStanding ? new[] { Friend1Avatar, "vr_leap_male_02" } : new[] { Friend1Avatar })[0];
            // The friend clicks the bed in their game, which sends them to its right seat.
            Hotspot.Router.ReceiveRpc("BroadcastGotoCollider", friend, "/bed/seatright_000", Friend1Avatar);
            game.Do("wait 200");
            Assert.Equal(Seat("seatright_000"), GameObject.Find("/Avatars/" + Friend1Avatar).GetComponent<Animator>().GetInteger("CurrentInteractor"));

            // With seatright_000 taken, the player's tap on the bed seats them beside it, on
            // seatright_001.
            Animator me = SitOnTheBed(game, "seatright_001");   // beside the friend
            Click(game, "bed/seatleft_000");
            game.Do("wait 200");

            Assert.Equal(Seat("seatleft_000"), me.GetInteger("CurrentInteractor"));
            // A tap on the free left seat moves the player there and lies them down on that side.
            Assert.Equal((int)SurrealNavAgent.LieDownStages.liedown_left_idle_to_masculine, me.GetInteger("liedown"));
            Assert.Empty(Engine.Errors);
        }
    }
}
