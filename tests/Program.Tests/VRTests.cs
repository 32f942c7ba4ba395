/*
 * Drives VR scenes through the Game harness and checks the results. Each test builds a scene by
 * name, steers it with scripted commands (look, wait, key), fake head poses and Leap frames, and
 * then checks scene objects, sent Photon RPCs and server requests. Arrive and RemotePlayer hold
 * the shared setup for the snow area: Arrive waits until the local player is placed, and
 * RemotePlayer adds a second player and waits for that player's avatar. Remote behaviour is tested
 * by passing this client's own sent RPC arguments to Hotspot.Router.ReceiveRpc as if the remote
 * player had sent them. Each test ends by requiring Engine.Errors to be empty.
 */
using System.Linq;
using System.Threading;
using ExitGames.Client.Photon;
using UnityEngine;
using Xunit;

namespace Program.Tests
{
    public class VRTests
    {
        /// <summary>
        /// Avatar description for the remote player, set as its "avi" custom property. Its name,
        /// tester2, is also the player name that the later lookups rely on (/Avatars/tester2 and
        /// SurrealRemoteOculusFollower_tester2).
        /// </summary>
        const string Tester2 = "{\"name\":\"tester2\",\"gender\":\"female\",\"role\":\"Player\",\"heritage\":\"fuse-vr_leap_female_04\",\"bTracked\":true}";

        [Fact]
        public void LookingAtAnAvatarChoosesItAndStartsTheGame()
        {
            var game = new Game("vr_character_selection_test2");
            Transform male = GameObject.Find("vr_leap_male_05").transform;
            // Turning the view 27 degrees to the side puts the gaze on the male avatar, which must
            // grow past a local scale of 11 while it is looked at.
            game.Do("look 27 0");
            game.Do("wait 100");
            Assert.True(male.localScale.x > 11f);

            // Looking straight ahead again must shrink it back to about its resting scale, below
            // 10.1.
            game.Do("look 0 0");
            game.Do("wait 100");
            Assert.True(male.localScale.x < 10.1f);
            Assert.NotNull(GameObject.Find("SurrealReticle").GetComponent<Renderer>().material.mainTexture);
            // After 570 waits in all, the chosen avatar is the female one ahead, the last one
            // looked at, not the male one looked at earlier.
            game.Do("wait 370");
            Assert.Equal("vr_leap_female_01", Actor.PreselectedVRAvi);
            Assert.Equal("female", AssetLoaderOptions.TestUserGenderStatic);
            Assert.Equal("LogoPlayer", Application.loadedLevelName);
            Assert.Empty(Engine.Errors);
        }

        [Fact]
        public void TheOlderReticleChoosesTooWithTheEyesItFinds()
        {
            // The scene with the other choice of its reticle.
            var game = new Game("vr_character_selection_test2", () =>
            {
                // The original Build is captured in a local variable before Build is replaced.
                // Without that step the new lambda would call itself instead of building the
                // scene.
                Engine.Scene selection = Engine.Scenes[Engine.SceneIndex("vr_character_selection_test2")];
                System.Action build = selection.Build;
                // Runs after the normal build, so AddReticleForAviChoice already exists when
                // NewAvatars is switched off.
                selection.Build = () => { build(); Object.FindObjectOfType<AddReticleForAviChoice>().NewAvatars = false; };
            });
            // No look command is given here, so the gaze stays ahead and the same avatar as in the
            // first test must be chosen.
            game.Do("wait 470");
            Assert.Equal("vr_leap_female_01", Actor.PreselectedVRAvi);
            Assert.Equal("LogoPlayer", Application.loadedLevelName);
            Assert.Empty(Engine.Errors);
        }

        [Fact]
        public void TheRecentringAtTheStartPutsTheMiddleAvatarAheadWhereverTheHeadWasTurned()
        {
            // The head is already turned 27 degrees when the scene starts, which the first test
            // shows is toward the male avatar. Getting the female avatar ahead therefore shows
            // that the start recentres the view.
            var game = new Game("vr_character_selection_test2", () => OVRManager.SetHeadPose(Vector3.zero, Quaternion.Euler(0f, 27f, 0f)));
            game.Do("wait 470");
            Assert.Equal("vr_leap_female_01", Actor.PreselectedVRAvi);
            Assert.Empty(Engine.Errors);
        }

        /// <summary>The VR area as a player arrives (connected, in the room, the avatar placed), with a Leap frame if given.</summary>
        static Game Arrive(Leap.Frame leap = null)
        {
            // The frame is handed over in the setup callback, so it is in place before the scene's
            // first update. A null frame means no hands are tracked.
            var game = new Game("elitepool_snow_vr", () => Leap.Controller.Give(leap));
            game.Do("wait 330");
            return game;
        }

        static PhotonPlayer RemotePlayer(Game game)
        {
            // Sets the avatar description under "avi" right after the player joins.
            PhotonPlayer remote = PhotonNetwork.AddRemotePlayer("tester2");
            remote.SetCustomProperties(new Hashtable { { "avi", Tester2 } });
            // The avatar waits for the player's state for about 6 s, then takes a place of its own.
            game.Do("wait 340");
            return remote;
        }

        [Fact]
        public void StartedByItselfTheAreaGetsThePlayersCameraAndFinishesLoading()
        {
            // Loads the area directly, without the character selection scene first. The Director
            // must still exist and the level-load flag must still be cleared, as the log line
            // shows.
            var game = new Game("elitepool_snow_vr");
            game.Do("wait 10");
            Assert.NotNull(GameObject.Find("/Director"));
            Assert.Contains(game.Log, line => line.Contains("in elitepool_snow_vr setting in level load to false"));
            Assert.Empty(Engine.Errors);
        }

        [Fact]
        public void TheHeadPoseTurnsTheAvatarsHeadRecentringResetsItAndTheRoomHearsIt()
        {
            var game = Arrive();
            Transform head = Hotspot.hotSunavi.headFollow.headEffector.transform;
            game.Do("look 30 0");
            game.Do("wait 5");
            // The avatar's head must follow the look yaw exactly, to two decimal places.
            Assert.Equal(30f, head.rotation.eulerAngles.y, 2);
            // The pose RPC has a null recipient, so it goes to the room rather than to one player.
            // Its fourth argument holds the head rotation as Euler angles.
            PhotonNetwork.SentRpc pose = PhotonNetwork.SentRpcs.Last(r => r.method == "UpdateOculusCameraClone");
            Assert.Null(pose.to);
            Assert.Equal(30f, ((Vector3)pose.args[3]).y, 2);

            // After R recentres the view, the head's rotation matches the avatar body's rotation
            // again.
            game.Do("key R");
            Assert.Equal(0f, Quaternion.Angle(Hotspot.hotSunavi.transform.rotation, head.rotation), 2);
            Assert.Empty(Engine.Errors);
        }

        [Fact]
        public void ARemotePlayersHeadPoseMovesTheirAvatarsHead()
        {
            var game = Arrive();
            // The pose, a 0.1 sideways offset and a 30 degree yaw, is set before any remote player
            // exists. The RPC captured next therefore carries only this client's pose.
            OVRManager.SetHeadPose(new Vector3(0.1f, 0f, 0f), Quaternion.Euler(0f, 30f, 0f));
            game.Do("wait 5");
            object[] pose = PhotonNetwork.SentRpcs.Last(r => r.method == "UpdateOculusCameraClone").args;
            PhotonPlayer remote = RemotePlayer(game);

            // What this player sent is what the other player's client sends: their head turns and leans 10 cm to the side.
            Hotspot.Router.ReceiveRpc("UpdateOculusCameraClone", remote, pose);
            game.Do("wait 10");
            // The remote head follower is named after the remote player. Its offset must equal the
            // offset this client sent.
            var follower = GameObject.Find("/SurrealRemoteOculusFollower_tester2").GetComponent<PelriRa.Head.OculusFollowProvider>();
            Assert.Equal(new Vector3(0.1f, 0f, 0f), follower.vRemoteHeadOffset);
            PelriRa.Head.HeadFollow head = GameObject.Find("/Avatars/tester2").GetComponent<PelriRa.Head.HeadFollow>();
            // The remote avatar's HeadFollow must take its pose from that follower, not from the
            // local headset.
            Assert.Same(follower, head.FollowProvider);
            Assert.Equal(30f, head.headEffector.transform.rotation.eulerAngles.y, 2);
            Assert.True(head.fActualHeadEffectorHeight < 2f);
            Assert.Empty(Engine.Errors);
        }

        [Fact]
        public void AHandIsSharedWithTheRoomAndTheArmFollowsIt()
        {
            // The right hand, 20 cm above the device.
            var hand = new Leap.Hand(false, new Leap.Vector(50f, 200f, -100f));
            // Arrive runs with one right hand in view, so the hand RPC has been sent by the time
            // the scene settles.
            var game = Arrive(new Leap.Frame(hand));
            PhotonNetwork.SentRpc shared = PhotonNetwork.SentRpcs.Last(r => r.method == "UpdateLeapHands");
            Assert.Null(shared.to);
            PhotonPlayer remote = RemotePlayer(game);

            // The other player's client sends the same: their avatar's hand goes to the tracked hand, the elbow toward the
            // tracked elbow, the upper arm keeping its length.
            Transform arm = GameObject.Find("/Avatars/tester2").transform.Find("RightShoulder/RightArm");
            Transform elbow = arm.Find("RightElbow"), wrist = elbow.Find("RightHand");
            float upperArm = Vector3.Distance(arm.position, elbow.position);
            Hotspot.Router.ReceiveRpc("UpdateLeapHands", remote, shared.args);
            game.Do("wait 1");
            // (The arm eases out over the real milliseconds that pass; almost none have.)
            Transform controller = GameObject.Find("HeadMountedHandController").transform;
            // Tracked positions are scaled into Unity units and placed through
            // HeadMountedHandController. The avatar's wrist must end up within 10 cm of the
            // tracked wrist.
            Assert.True(Vector3.Distance(controller.TransformPoint(hand.WristPosition.ToUnityScaled()), wrist.position) < 0.1f);
            Vector3 towardElbow = (controller.TransformPoint(hand.Arm.ElbowPosition.ToUnityScaled()) - arm.position).normalized;
            // The expected elbow lies on the line from the shoulder toward the tracked elbow, at
            // the measured upper-arm distance. For example, if the tracked elbow is 1 unit away
            // and the upper arm is 0.3 long, the elbow sits 0.3 along that line.
            Assert.True(Vector3.Distance(arm.position + towardElbow * upperArm, elbow.position) < 0.1f);
            Assert.Empty(Engine.Errors);
        }

        [Fact]
        public void ALostHandIsNoLongerShared()
        {
            // The scene starts with a left hand tracked, and an empty frame follows at once.
            var game = Arrive(new Leap.Frame(new Leap.Hand(true, new Leap.Vector(-50f, 200f, -100f))));
            Leap.Controller.Give(new Leap.Frame());
            game.Do("wait 5");
            // Sends made while the hand was still tracked make the count nonzero. The count must
            // then stay the same over the next 50 waits.
            int sent = PhotonNetwork.SentRpcs.Count(r => r.method == "UpdateLeapHands");
            Assert.NotEqual(0, sent);
            game.Do("wait 50");
            Assert.Equal(sent, PhotonNetwork.SentRpcs.Count(r => r.method == "UpdateLeapHands"));
            Assert.Empty(Engine.Errors);
        }

        [Fact]
        public void WithoutAHeadsetRigTheHeadIsNeitherFollowedNorSent()
        {
            // This area has no headset rig. Looking around must leave GoOvrPlayer null and must
            // send no head pose.
            var game = new Game("greathall");
            game.Do("wait 330");
            game.Do("look 30 0");
            game.Do("wait 5");
            Assert.Null(Hotspot.hotSunavi.monoLocationManager.GoOvrPlayer);
            Assert.DoesNotContain(PhotonNetwork.SentRpcs, r => r.method == "UpdateOculusCameraClone");
            Assert.Empty(Engine.Errors);
        }

        [Fact]
        public void BringingTheHandsTogetherAndApartOpensTheMenu()
        {
            // Both helpers build hands at the same height and depth that differ only in x.
            // Left(-40) and Right(40) are 80 apart, which counts as together, and -200 and 200 are
            // 400 apart.
            Leap.Hand Left(float x) { return new Leap.Hand(true, new Leap.Vector(x, 200f, -100f)); }
            Leap.Hand Right(float x) { return new Leap.Hand(false, new Leap.Vector(x, 200f, -100f)); }
            var game = Arrive(new Leap.Frame(Left(-40f), Right(40f)));
            PelriRa.Menu menu = Hotspot.hotSunavi.menu;
            // The hold time is measured on the real clock, not by harness waits, so the thread
            // sleeps longer than the quarter second required.
            Thread.Sleep(300);   // the hands stay together a quarter of a second
            game.Do("wait 1");
            // Hands held together do not open the menu by themselves; only the later parting does.
            Assert.Equal(PelriRa.Menu.MenuPage.None, menu.vCurrPage);

            Leap.Controller.Give(new Leap.Frame(Left(-200f), Right(200f)));
            game.Do("wait 1");
            Assert.Equal(PelriRa.Menu.MenuPage.Main, menu.vCurrPage);
            Assert.Empty(Engine.Errors);
        }

        [Fact]
        public void TheMenuPicksTheThrowBallType()
        {
            var game = Arrive();
            PelriRa.Menu menu = Hotspot.hotSunavi.menu;
            // Snowball is the starting ball type.
            Assert.Equal("snowball", Hotspot.CurrentBallType);
            game.Do("key M");
            // Waits about a second so the menu answers keys.
            game.Do("wait 60");
            game.Do("key RightArrow");
            // Each Return on this item moves to the next ball type: the first gives happy, the
            // second gives sad.
            game.Do("key Return");
            Assert.Equal("emojihappyball", Hotspot.CurrentBallType);
            game.Do("key Return");
            Assert.Equal("emojisadball", Hotspot.CurrentBallType);
            // The Club button's texture shows the type that is now chosen.
            Assert.Equal(menu.icon_sad, menu.vMenuButtonClub.GetComponent<Renderer>().material.mainTexture);
            game.Do("key M");
            Assert.Equal(PelriRa.Menu.MenuPage.None, menu.vCurrPage);
            Assert.Empty(Engine.Errors);
        }

        // A throw: the ball of the type chosen (a snowball here) leaves the head ahead at the throw's power (the head is level).
        [Fact]
        public void AThrownBallFliesOffAhead()
        {
            var game = Arrive();
            // This button throws a ball of the current type.
            game.Do("key Joystick1Button0");
            game.Do("wait 2");
            BallThrower thrown = Object.FindObjectOfType<BallThrower>();
            Assert.Contains("snowball", thrown.name);
            Rigidbody ball = thrown.GetComponent<Rigidbody>();
            // The speed falls in 6.5 to 7.5, with more than 6 of it along z. So the ball goes
            // mostly straight ahead of the level head.
            Assert.InRange(ball.velocity.magnitude, 6.5f, 7.5f);
            Assert.True(ball.velocity.z > 6f);
            Assert.Empty(Engine.Errors);
        }

        /// <summary>The menu opened (its keys answer a second after), "dinos" chosen: the page asking to confirm the trip.</summary>
        static PelriRa.Menu ConfirmDinos(Game game)
        {
            // Opens the menu, then waits the second the keys need before they respond.
            game.Do("key M");
            game.Do("wait 60");
            game.Do("key LeftArrow");
            game.Do("key Return");
            return Hotspot.hotSunavi.menu;
        }

        [Fact]
        public void TheMenuTravelsToAnotherAreaOnceConfirmed()
        {
            var game = Arrive();
            PelriRa.Menu menu = ConfirmDinos(game);
            // On the Confirm page the Social button shows the yes icon.
            Assert.Equal(PelriRa.Menu.MenuPage.Confirm, menu.vCurrPage);
            Assert.Equal(menu.icon_yes, menu.vMenuButtonSocial.GetComponent<Renderer>().material.mainTexture);

            // Yes: the player leaves the room, the view fades and the area loads (in about 6 s), and the avatar arrives there.
            game.Do("key RightArrow");
            game.Do("key Return");
            game.Do("wait 400");
            Assert.Equal("ticketlostisland", Application.loadedLevelName);
            // The new room's name starts with the area name and an underscore.
            Assert.StartsWith("ticketlostisland_", PhotonNetwork.room.name);
            Assert.True(Hotspot.hotSunavi.bInitialized);
            Assert.Empty(Engine.Errors);
        }

        [Fact]
        public void BackLeavesTheConfirmPageForTheMainPage()
        {
            var game = Arrive();
            PelriRa.Menu menu = ConfirmDinos(game);
            // Backspace leaves the trip unconfirmed: the main page returns with Social selected,
            // the button shows the pool icon, and the level stays loaded.
            game.Do("key Backspace");
            Assert.Equal(PelriRa.Menu.MenuPage.Main, menu.vCurrPage);
            Assert.True(menu.vMenuButtonSocial.IsCurrentSelection);
            Assert.Equal(menu.icon_pool, menu.vMenuButtonSocial.GetComponent<Renderer>().material.mainTexture);
            Assert.Equal("elitepool_snow_vr", Application.loadedLevelName);
            Assert.Empty(Engine.Errors);
        }

        [Fact]
        public void ThePhoneRingsInFrontOfThePlayerAndATouchAnswersIt()
        {
            var game = Arrive();
            Transform ringer = Hotspot.hotSunavi.menu.trPhoneRinger;
            game.Do("key P");
            // Someone calls this character.
            Hotspot.hotSunavi.StartCoroutine(HotelServices.UpdateCharacterPhoneCallStatus("vr_leap_male_05", "ringing", "5550100"));
            game.Do("wait 200");
            // After 200 waits the ringer is shown.
            Assert.True(ringer.gameObject.activeSelf);

            // The object is named like the right hand and carries RigidHand, a 5 cm sphere
            // collider and a rigidbody without gravity. Because it has no gravity, it stays where
            // it is placed on the ringer, so the contact registers.
            var touch = new GameObject("RigidRoundHand_R");
            touch.AddComponent<RigidHand>();
            touch.AddComponent<SphereCollider>().radius = 0.05f;
            touch.AddComponent<Rigidbody>().useGravity = false;
            touch.transform.position = ringer.position;
            game.Do("wait 50");
            Assert.False(ringer.gameObject.activeSelf);
            // Answering must send a pickup status to the server for the same character that was
            // called.
            Assert.Contains(GameServer.Requests, r => r.Path.EndsWith("UpdateCharacterPhoneCallStatus")
                && r.Query["FuseChar"] == "vr_leap_male_05" && r.Query["PhoneCallStatus"] == "pickup");
            Assert.Empty(Engine.Errors);
        }

        [Fact]
        public void TheHandEmulatorScrollsTheShopAndChangesThePhonesWallpaper()
        {
            var game = Arrive();
            var emulator = Object.FindObjectOfType<HandEmulatorForTesting>();
            PelriRa.Table.ShopScroller shop = emulator.menu.vShopScroller;
            Renderer phone = shop.VirtualPhone.GetComponent<Renderer>();
            // The emulator's flags drive the menu without Leap frames. One right arrow scrolls the
            // catalog so the phone shows PhoneTextures[2].
            emulator.RightCatalogArrow = true;
            game.Do("wait 1");
            // The scroll animation runs on real time, so the thread sleeps past its half second.
            Thread.Sleep(600);   // the scroll takes half a second
            game.Do("wait 1");
            Assert.Same(shop.PhoneTextures[2], phone.material.mainTexture);

            // Touching the social item swaps in the first contact texture.
            emulator.TouchSocialItem = true;
            game.Do("wait 1");
            Assert.Same(shop.PhoneContactTextures[0], phone.material.mainTexture);
            Assert.Empty(Engine.Errors);
        }

        [Fact]
        public void TheAvatarBlinksBothEyes()
        {
            var game = Arrive();
            var body = Hotspot.hotSunavi.transform.Find("Body").GetComponent<SkinnedMeshRenderer>();
            // Blend shapes 0 and 1 are the two eyes. A blink must begin within 300, close both
            // eyes by the same amount, and open again within 20.
            Assert.True(game.Until(() => body.GetBlendShapeWeight(0) > 0f, 300));
            Assert.Equal(body.GetBlendShapeWeight(0), body.GetBlendShapeWeight(1));
            Assert.True(game.Until(() => body.GetBlendShapeWeight(0) == 0f, 20));
            Assert.Empty(Engine.Errors);
        }

        [Fact]
        public void ABallHitRaisesTheBallLevelOnceNotWithEveryChangeOfTheRoom()
        {
            var game = Arrive();
            PelriRa.Menu menu = Hotspot.hotSunavi.menu;
            // A ball thrown as the room's target pops up hits it: the thrower counts it in the room.
            Transform target = Object.FindObjectOfType<DeckBallGame>().transform;
            // The target counts as popped up once its scale is no longer zero. Throwing before
            // that would miss.
            Assert.True(game.Until(() => target.localScale != Vector3.zero));
            game.Do("key Joystick1Button0");
            game.Do("wait 50");
            // The thrower records the hit in the room property, and the menu's game level rises to
            // 1.
            Assert.Equal(1, PhotonNetwork.room.customProperties["BallsHitDuringGame"]);
            Assert.Equal(1, menu.CurrentGameLevel);

            // Other room state changes (a table's details, say).
            PhotonNetwork.room.SetCustomProperties(new Hashtable { { "RoomDetails", "table1" } });
            Assert.Equal(1, menu.CurrentGameLevel);
            Assert.Equal(1, PlayerPrefs.GetInt("MyBallTargetsHit"));
            Assert.Empty(Engine.Errors);
        }
    }
}
