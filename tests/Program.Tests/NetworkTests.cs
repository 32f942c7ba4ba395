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
    }
}
