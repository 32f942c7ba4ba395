using System.Linq;
using ExitGames.Client.Photon;
using UnityEngine;
using Xunit;

namespace Program.Tests
{
    public class NetworkTests
    {
        const string Tester2 = "{\"name\":\"tester2\",\"gender\":\"female\",\"role\":\"Player\",\"heritage\":\"base\"}";

        /// <summary>The ship scene as a player arrives: connected, in the scene's room, the avatar placed (about 6 seconds).</summary>
        static Game Arrive()
        {
            var game = new Game("greathall");
            game.Do("wait 320");
            return game;
        }

        [Fact]
        public void JoiningTheShipAnnouncesTheAvatarAndNpcsAndShowsWhoComesAndGoes()
        {
            var game = Arrive();
            Assert.StartsWith("greathall_", PhotonNetwork.room.name);
            Assert.Equal("tester1", Hotspot.hotSunavi.name);
            Assert.True(Hotspot.hotSunavi.bInitialized);
            Assert.Equal(HotelServices.AvatarJson, PhotonNetwork.player.customProperties["avi"]);
            Assert.Equal("crew1", PhotonNetwork.room.customProperties["npcs"]);
            Assert.NotNull(GameObject.Find("/Avatars/crew1"));
            Assert.Contains("Hey there tester1, welcome to Surreal...", game.Screen);

            PhotonPlayer remote = PhotonNetwork.AddRemotePlayer("tester2");
            remote.SetCustomProperties(new Hashtable { { "avi", Tester2 } });
            game.Do("wait 100");
            Assert.NotNull(GameObject.Find("/Avatars/tester2"));
            Assert.Contains("tester2 entered the room...", game.Screen);

            PhotonNetwork.RemoveRemotePlayer(remote);
            game.Do("wait 100");
            Assert.Null(GameObject.Find("/Avatars/tester2"));
            Assert.Empty(Engine.Errors);
        }

        [Fact]
        public void TypedChatShowsInThePanelWithItsKeywordsTakenOut()
        {
            var game = Arrive();
            game.Do("type hi *wave there");
            Assert.Contains("\"hi *wave there|\"", game.Screen);

            game.Do("key Return");
            Assert.Contains("Label \"tester1: \"", game.Screen);
            Assert.Contains("Label \"hi  there\"", game.Screen);
            Assert.Empty(Engine.Errors);
        }

        [Fact]
        public void TheTalkBoxFollowsTheRecorder()
        {
            var game = Arrive();
            var echo = GameObject.Find("tester1-echo").GetComponent<PhotonVoiceEchoManager>();
            var recorder = echo.GetComponent<PhotonVoiceRecorder>();
            Animator animator = Hotspot.hotSunavi.animator;

            recorder.SetTransmitMode(true);
            game.Do("wait 2");
            Assert.Same(echo.TalkingTexture, echo.talkBoxRenderer.material.mainTexture);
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
        public void ArrowKeysWalkTheAvatarAndTellTheRoom()
        {
            var game = Arrive();
            Transform avatar = Hotspot.hotSunavi.transform;
            Vector3 start = avatar.position;

            game.Do("hold UpArrow 30");
            Assert.True(Vector3.Distance(start, avatar.position) > 1f);
            PhotonNetwork.SentRpc[] moves = PhotonNetwork.SentRpcs.Where(r => r.method == "SetWASD").ToArray();
            Assert.Equal("/Avatars/tester1", moves[0].args[0]);
            Assert.Equal(1f, moves[0].args[2]);
            Assert.Null(moves[0].to);
            Assert.Equal(0f, moves.Last().args[2]);

            Vector3 stop = avatar.position;
            game.Do("wait 10");
            Assert.Equal(stop, avatar.position);
            Assert.Equal(0f, Hotspot.hotSunavi.animator.GetFloat("Speed"));
            Assert.Empty(Engine.Errors);
        }
    }
}
