/*
 * Exercises the multiplayer side of the ship scenes against a simulated Photon network. Each test
 * builds a Game on a scene and lets frames pass with "wait" commands. It then acts as the other
 * clients by adding remote players or rooms, setting their custom properties or delivering RPCs
 * through Hotspot.Router. Results are read from the drawn screen text, from GameObjects under
 * /Avatars, and from PhotonNetwork.SentRpcs, which records each RPC this client sent with its
 * method, arguments and target. Arrive hands most tests a client that is already connected and
 * placed, and each test ends by requiring Engine.Errors to be empty.
 */
using System.Linq;
using ExitGames.Client.Photon;
using UnityEngine;
using Xunit;

namespace Program.Tests
{
    public class NetworkTests
    {
        /// <summary>
        /// Avatar JSON the simulated second player publishes under the "avi" key; setting it is
        /// what makes /Avatars/tester2 appear.
        /// </summary>
        const string Tester2 = "{\"name\":\"tester2\",\"gender\":\"female\",\"role\":\"Player\",\"heritage\":\"base\"}";

        /// <summary>The ship scene as a player arrives: connected, in the scene's room, the avatar placed (about 6 seconds).</summary>
        static Game Arrive()
        {
            var game = new Game("greathall");
            // Callers read Hotspot.hotSunavi and PhotonNetwork.room straight after, so the wait
            // has to cover connecting, joining the room and placing the avatar.
            game.Do("wait 320");
            return game;
        }

        [Fact]
        public void JoiningTheShipAnnouncesTheAvatarAndNpcsAndShowsWhoComesAndGoes()
        {
            var game = Arrive();
            // Only the prefix is fixed: room names are the scene name plus a suffix, as with
            // greathall_0001 further down.
            Assert.StartsWith("greathall_", PhotonNetwork.room.name);
            Assert.Equal("tester1", Hotspot.hotSunavi.name);
            Assert.True(Hotspot.hotSunavi.bInitialized);
            // The local avatar is published as the player's "avi" custom property, the same key a
            // remote player uses to be dressed here.
            Assert.Equal(HotelServices.AvatarJson, PhotonNetwork.player.customProperties["avi"]);
            // The crew member is cast from the game's roster, dressed as the roster holds her.
            Assert.Equal("crew1", PhotonNetwork.room.customProperties["npcs"]);
            Assert.NotNull(GameObject.Find("/Avatars/crew1"));
            Assert.Contains("female_tops/top1", Surreal.FindActor("crew1").JSON);
            Assert.Contains("Hey there tester1, welcome to Surreal...", game.Screen);

            // A remote player alone makes no avatar; it appears only once its "avi" property is
            // set and frames have run.
            PhotonPlayer remote = PhotonNetwork.AddRemotePlayer("tester2");
            remote.SetCustomProperties(new Hashtable { { "avi", Tester2 } });
            game.Do("wait 100");
            Assert.NotNull(GameObject.Find("/Avatars/tester2"));
            Assert.Contains("tester2 entered the room...", game.Screen);

            // The leaving player's avatar object is destroyed within the next 100 frames.
            PhotonNetwork.RemoveRemotePlayer(remote);
            game.Do("wait 100");
            Assert.Null(GameObject.Find("/Avatars/tester2"));
            Assert.Empty(Engine.Errors);
        }

        [Fact]
        public void TheHallGreetsTheArrivingPlayerInTheChatOnce()
        {
            var game = new Game("greathall");
            // Until polls frame by frame until the greeting shows; the 100 extra frames give a
            // repeated greeting time to appear.
            Assert.True(game.Until(() => game.Screen.Contains("Welcome to the Great Hall.")));
            game.Do("wait 100");
            // Splitting the screen into lines lets Single fail if the greeting was drawn twice.
            Assert.Single(game.Screen.Split('\n'), line => line.Contains("Welcome to the Great Hall."));
            Assert.Empty(Engine.Errors);
        }

        [Fact]
        public void TypedChatShowsInThePanelWithItsKeywordsTakenOut()
        {
            var game = Arrive();
            game.Do("type hi *wave there");
            // While typing, the chat field is drawn with a trailing "|" cursor.
            Assert.Contains("\"hi *wave there|\"", game.Screen);

            game.Do("key Return");
            Assert.Contains("Label \"tester1: \"", game.Screen);
            // The keyword "*wave" is cut out but the spaces on each side stay, so "hi " + " there"
            // becomes "hi  there" with two spaces.
            Assert.Contains("Label \"hi  there\"", game.Screen);
            Assert.Empty(Engine.Errors);
        }

        [Fact]
        public void AKnockFromARemotePlayerIsAnsweredBackToThem()
        {
            var game = Arrive();
            PhotonPlayer remote = PhotonNetwork.AddRemotePlayer("tester2");
            // Arguments after the sender are title, message, box type, level, icon and the
            // comma-separated button captions.
            Hotspot.Router.ReceiveRpc("RemoteShowMessageBox", remote, "You Have a Visitor", "tester2 asked to visit your room.",
                (int)MessageBox.MessageBoxType.Freeform, (int)MessageBox.MessageBoxLevel.Confirm, (int)MessageBox.MessageBoxIcon.Question,
                "Let tester2 In,Don't Let Them In");
            game.Do("wait 50");
            Assert.Contains("tester2 asked to visit your room.", game.Screen);

            game.Do("click Let tester2 In");
            // Single also requires that clicking sent exactly one response RPC.
            PhotonNetwork.SentRpc answer = PhotonNetwork.SentRpcs.Single(r => r.method == "RemoteShowMessageBoxResponseReceiver");
            Assert.Same(remote, answer.to);
            // The answer names the asker then this player, joined by "|", followed by the accept
            // code.
            Assert.Equal(new object[] { "tester2|tester1", Hotspot.REMOTE_MESSAGE_BOX_ACCEPT }, answer.args);
            Assert.Empty(Engine.Errors);
        }

        [Fact]
        public void APlayerWhoseBoxWasIgnoredGetsNoMoreBoxes()
        {
            var game = Arrive();
            PhotonPlayer remote = PhotonNetwork.AddRemotePlayer("tester2");
            // The same box arrives twice and is ignored both times.
            for (int i = 0; i < 2; i++)
            {
                Hotspot.Router.ReceiveRpc("RemoteShowMessageBox", remote, "Bowling?", "tester2 asks you to bowl.",
                    (int)MessageBox.MessageBoxType.Freeform, (int)MessageBox.MessageBoxLevel.Confirm, (int)MessageBox.MessageBoxIcon.Question, "Yes,No,Ignore");
                game.Do("wait 50");
                game.Do("click Ignore");
            }
            // The first Ignore is answered with IGNORE and the second with IGNORE_HARRASSMENT, so
            // a repeated ignore escalates.
            Assert.Equal(new[] { Hotspot.REMOTE_MESSAGE_BOX_IGNORE, Hotspot.REMOTE_MESSAGE_BOX_IGNORE_HARRASSMENT },
                PhotonNetwork.SentRpcs.Where(r => r.method == "RemoteShowMessageBoxResponseReceiver" && r.to == remote).Select(r => (int)r.args[1]));
            Assert.DoesNotContain("tester2 asks you to bowl.", game.Screen);
            Assert.Empty(Engine.Errors);
        }

        [Fact]
        public void TheTalkBoxFollowsTheRecorder()
        {
            var game = Arrive();
            // The echo object carries both the manager that draws the talk box and the recorder
            // that drives it.
            var echo = GameObject.Find("tester1-echo").GetComponent<PhotonVoiceEchoManager>();
            var recorder = echo.GetComponent<PhotonVoiceRecorder>();
            Animator animator = Hotspot.hotSunavi.animator;

            recorder.SetTransmitMode(true);
            game.Do("wait 2");
            Assert.Same(echo.TalkingTexture, echo.talkBoxRenderer.material.mainTexture);
            // Animator layer 6 holds the "talk" and "donttalk" states.
            Assert.True(animator.GetCurrentAnimatorStateInfo(6).IsTag("talk"));

            recorder.SetTransmitMode(false);
            game.Do("wait 2");
            Assert.Same(echo.SilentTalkture, echo.talkBoxRenderer.material.mainTexture);
            Assert.True(animator.GetCurrentAnimatorStateInfo(6).IsTag("donttalk"));

            // No headset: the room hears that this player is muted, and the talk box says so.
            game.Do("wait 300");
            Assert.Same(echo.MutedTexture, echo.talkBoxRenderer.material.mainTexture);
            Assert.Contains(PhotonNetwork.SentRpcs, r => r.method == "MuteUnmuteMe" && (bool)r.args[0] == false);
            Assert.Empty(Engine.Errors);
        }

        [Fact]
        public void TheHandMenuTravelsFromTheHallToThePool()
        {
            var game = Arrive();
            // After the menu opens, Left then Return and Right then Return is the path this test
            // expects to lead to the pool; 400 frames cover the level load and the room join.
            game.Do("key M");
            game.Do("wait 60");
            game.Do("key LeftArrow");
            game.Do("key Return");
            game.Do("key RightArrow");
            game.Do("key Return");
            game.Do("wait 400");
            // Travel both loads the pool scene and joins a room named after it.
            Assert.Equal("elitepool_surreal2_vr", Application.loadedLevelName);
            Assert.StartsWith("elitepool_surreal2_vr_", PhotonNetwork.room.name);
            Assert.Empty(Engine.Errors);
        }

        [Fact]
        public void ArrowKeysWalkTheAvatarAndTellTheRoom()
        {
            var game = Arrive();
            Transform avatar = Hotspot.hotSunavi.transform;
            Vector3 start = avatar.position;

            // The key is held for 30 frames, then released.
            game.Do("hold UpArrow 30");
            Assert.True(Vector3.Distance(start, avatar.position) > 1f);
            PhotonNetwork.SentRpc[] moves = PhotonNetwork.SentRpcs.Where(r => r.method == "SetWASD").ToArray();
            // Argument 0 is the avatar's path, argument 2 is 1 while walking, and the last SetWASD
            // after release carries 0; a null target means the whole room.
            Assert.Equal("/Avatars/tester1", moves[0].args[0]);
            Assert.Equal(1f, moves[0].args[2]);
            Assert.Null(moves[0].to);
            Assert.Equal(0f, moves.Last().args[2]);

            Vector3 stop = avatar.position;
            game.Do("wait 10");
            // Once the key is released the avatar does not drift, and its Speed parameter drops to
            // 0.
            Assert.Equal(stop, avatar.position);
            Assert.Equal(0f, Hotspot.hotSunavi.animator.GetFloat("Speed"));
            Assert.Empty(Engine.Errors);
        }

        /// <summary>
        /// Room property entry for one NPC: its Crew avatar JSON plus zeroed control state and time
        /// fields. The room lists names under "npcs" and keeps each table under the NPC's name.
        /// </summary>
        static Hashtable Npc(string name)
        {
            return new Hashtable
            {
                { "avi", "{\"name\":\"" + name + "\",\"gender\":\"female\",\"role\":\"Crew\",\"heritage\":\"base\"}" },
                { "basegamecontrolstate", 0 }, { "basegamecontroltime", 0f }, { "time", 0.0 }
            };
        }

        [Fact]
        public void ARoomWithSpaceIsJoinedAndFollowsItsMasterUntilTheMasterLeaves()
        {
            // Setup and Start are called directly so the remote rooms exist before the client
            // starts looking for one.
            global::Player.Player.Setup();
            // This room is full (4 of 4), so the client has to pick greathall_0002, where tester2
            // is master.
            PhotonNetwork.AddRemoteRoom("greathall_0001", 4, "a1", "a2", "a3", "a4");
            Room open = PhotonNetwork.AddRemoteRoom("greathall_0002", 4, "tester2");
            open.SetCustomProperties(new Hashtable { { "npcs", "crew1" }, { "crew1", Npc("crew1") } });
            global::Player.Player.Start("greathall");
            Engine.Run(320);
            Assert.Same(open, PhotonNetwork.room);
            Assert.False(PhotonNetwork.isMasterClient);
            Assert.NotNull(GameObject.Find("/Avatars/crew1"));

            // The master adds an NPC to the roster: this client makes its avatar.
            open.SetCustomProperties(new Hashtable { { "npcs", "crew1,crew2" }, { "crew2", Npc("crew2") } });
            Engine.Run(50);
            Assert.NotNull(GameObject.Find("/Avatars/crew2"));

            // The master leaves: this client is master before it hears of the leaving, so it frees the leaver's avatar slot.
            PhotonNetwork.RemoveRemotePlayer(PhotonNetwork.masterClient);
            Engine.Run(5);
            Assert.True(PhotonNetwork.isMasterClient);
            Assert.Equal("NO", open.customProperties["C7"]);
            Assert.Empty(Engine.Errors);
        }
    }
}
