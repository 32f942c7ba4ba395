using UnityEngine;
using Xunit;

namespace Program.Tests
{
    public class DeckTests
    {
        static Game Start(string scene)
        {
            var game = new Game(scene);
            game.Do("wait 300");
            return game;
        }

        // Waits (up to a limit) until the condition holds.
        static bool Until(Game game, System.Func<bool> condition, int frames = 1000)
        {
            for (int i = 0; i < frames / 10 && !condition(); i++) game.Do("wait 10");
            return condition();
        }

        static string Tap(Vector3 point)
        {
            Vector3 s = Camera.main.WorldToScreenPoint(point);
            return "tap " + s.x + " " + (Screen.height - s.y);
        }

        // The treadmill's spot faces along +z, as the player does when he walks up to it: the facing check used to compare
        // Euler angle triples and refused the spot at yaw 0.
        [Fact]
        public void WalkingUpToAGymMachineAndUsingIt()
        {
            var game = Start("gym");
            SurrealNavAgent star = Hotspot.hotSunavi;
            Animator machine = GameObject.Find("treadmill_000").GetComponent<Animator>();
            string handle = Tap(new Vector3(0f, 1.1f, 4.6f));
            game.Do(handle);
            game.Do("wait 300");
            Assert.True(Vector3.Distance(star.transform.position, new Vector3(0f, 0f, 4f)) < 0.2f);
            Assert.Equal(0, star.animator.GetInteger("gym"));

            game.Do(handle);
            Assert.Equal((int)SurrealNavAgent.GymMove.treadmill_start, star.animator.GetInteger("gym"));
            Assert.Equal((int)SurrealNavAgent.GymMove.treadmill_start, machine.GetInteger("gym"));

            game.Do("wait 60");
            game.Do(handle);
            Assert.Equal(0, star.animator.GetInteger("gym"));
            Assert.Empty(Engine.Errors);
        }

        // Another player's use of the machine reaches this client, and the machine is then his.
        [Fact]
        public void AGymMachineInUseByAnotherPlayer()
        {
            var game = Start("gym");
            PhotonPlayer buddy = PhotonNetwork.AddRemotePlayer("gymbuddy_2");
            buddy.SetCustomProperties(new ExitGames.Client.Photon.Hashtable { { "avi", "{\"name\":\"gymbuddy_2\",\"gender\":\"male\",\"role\":\"Player\",\"heritage\":\"base\",\"prefab\":\"bundle0/characters/deckhand\"}" } });
            game.Do("wait 200");
            Hotspot.Router.ReceiveRpc("GymMoveBroadcast", buddy, "/GymEquipment/treadmill_000", (int)SurrealNavAgent.GymMove.treadmill_start);
            Assert.Equal((int)SurrealNavAgent.GymMove.treadmill_start, GameObject.Find("/Avatars/gymbuddy_2").GetComponent<Animator>().GetInteger("gym"));

            string handle = Tap(new Vector3(0f, 1.1f, 4.6f));
            game.Do(handle);
            game.Do("wait 300");
            game.Do(handle);
            Assert.Equal(0, Hotspot.hotSunavi.animator.GetInteger("gym"));
        }

        [Fact]
        public void ThrownBallsHitThePopUpTargetAndCountInTheRoom()
        {
            var game = Start("elitepool_surreal2_vr");
            PelriRa.Menu menu = Hotspot.hotSunavi.menu;
            game.Do("key M");
            game.Do("wait 60");
            game.Do("key RightArrow");
            game.Do("key Return");
            Assert.Equal("snowball", Hotspot.CurrentBallType);
            game.Do("key M");

            Transform target = GameObject.Find("decktarget").transform;
            Assert.True(Until(game, () => target.localScale != Vector3.zero));
            game.Do("key Joystick1Button0");
            game.Do("wait 50");
            Assert.Equal(1, PhotonNetwork.room.customProperties["BallsHitDuringGame"]);
            Assert.Equal(1, menu.CurrentGameLevel);
            Assert.True(GameObject.Find("PoolGameStarter/targetpractice").GetComponent<Renderer>().enabled);
            Assert.Equal(Vector3.zero, target.localScale);

            Assert.True(Until(game, () => target.localScale != Vector3.zero, 600));
            Assert.Empty(Engine.Errors);
        }
    }
}
