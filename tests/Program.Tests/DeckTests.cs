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

        // The yoga mat carries its handler itself; the player turns on its spot to face along the mat, then starts yoga, and
        // walking off ends it.
        [Fact]
        public void YogaOnTheMat()
        {
            var game = Start("gym");
            SurrealNavAgent star = Hotspot.hotSunavi;
            string mat = Tap(new Vector3(3.7f, 0.05f, 4f));
            game.Do(mat);
            game.Do("wait 300");
            Assert.InRange(star.transform.rotation.eulerAngles.y, 85f, 95f);
            game.Do(mat);
            Assert.Equal((int)SurrealNavAgent.GymMove.yoga_start, star.animator.GetInteger("gym"));

            game.Do("wait 60");
            game.Do(Tap(new Vector3(-3f, 0f, 0f)));
            game.Do("wait 5");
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
        public void ThePromenadeDecksAmbientLife()
        {
            var game = Start("promenadedeck");
            Transform dolphin = GameObject.Find("DolphinPod").transform.Find("dolphin_1");
            Assert.True(dolphin.gameObject.activeSelf && dolphin.position.y == -30f);

            Transform whale = GameObject.Find("WhalePod/whale").transform;
            Vector3 whaleStart = new Vector3(-20f, -2f, 20f);
            Assert.True(game.Until(() => whale.position.z > 40f));
            Assert.True(game.Until(() => Vector3.Distance(whale.position, whaleStart) < 1f, 600));

            game.Do(Tap(new Vector3(8f, 0f, 12f)));
            Assert.True(game.Until(() => GameObject.Find("gulls_close").transform.position == new Vector3(10f, 8f, 15f), 400));
            Assert.True(game.Until(() => GameObject.Find("ShipHorn").GetComponent<AudioSource>().isPlaying, 600));

            GameObject rain = GameObject.Find("SurrealVRSetup/Rain");
            Assert.True(rain.activeSelf && rain.GetComponentInChildren<ParticleSystem>().maxParticles > 0);
            Assert.True(game.Until(() => !rain.activeSelf, 4000));
            Assert.Empty(Engine.Errors);
        }

        // The three-ball challenge lists the friends that a corridor's door signs fetch: from the corridor, through its door to
        // the promenade deck and the deck's door to the billiards hall, a friend is challenged.
        [Fact]
        public void FromTheCorridorThroughThePromenadeDeckToTheBilliardsHallAFriendIsChallenged()
        {
            var game = new Game("promenadecorridoraft");
            game.Do("wait 100");
            foreach (string door in new[] { "Door_promenadedeck", "Door_breakers" })
            {
                game.Do(Tap(GameObject.Find(door).transform.position));
                game.Do("wait 20");
                game.Do("click Yes");
                game.Do("wait 600");
            }
            Assert.Equal("breakers", Application.loadedLevelName);
            game.Do(Tap(GameObject.Find("PoolTable1Top").transform.position));
            game.Do("wait 60");
            game.Do("click Three-Ball: Challenge a facebook friend");
            game.Do("wait 20");
            Assert.Contains("Sample Friend 1", game.Screen);
            game.Do("click Sample Friend 1");
            game.Do("click OK");
            Assert.Equal("100000000000011", BilliardGameState.FromJson((string)PhotonNetwork.room.customProperties["billiardGame1"]).threeballChallenge.inviteeId);
            Assert.Empty(Engine.Errors);
        }

        [Fact]
        public void TheWhaleBesideTheShipJumpsAgainFromItsStartEvery30Seconds()
        {
            var game = Start("promenadedeck");
            Transform whale = GameObject.Find("WhaleDemo/whale").transform;
            Vector3 start = new Vector3(20f, -2f, 20f);
            Assert.True(Vector3.Distance(whale.position, start) > 5f);
            Assert.True(game.Until(() => Vector3.Distance(whale.position, start) < 1f, 1500));
            Assert.True(whale.GetComponent<Animator>().GetCurrentAnimatorStateInfo(0).IsName("whalejump"));
            Assert.Empty(Engine.Errors);
        }

        // The pod picks one of the two surface areas at random; the surface area's height was read from the spawn areas, of
        // which there is one, so the second surface area failed.
        [Fact]
        public void DolphinsSurfaceAtEitherSurfaceArea()
        {
            for (int i = 0; i < 8; i++)
            {
                var game = new Game("promenadedeck");
                game.Do("wait 120");
                Assert.True(GameObject.Find("DolphinPod").transform.Find("dolphin_1").gameObject.activeSelf);
                Assert.Empty(Engine.Errors);
            }
            // A pod without whale spawn points still brings its dolphins up.
            var noWhale = new Game("promenadedeck");
            Object.FindObjectOfType<DolphinPod>().WhaleSpawnPoints = new Transform[0];
            noWhale.Do("wait 120");
            Assert.True(GameObject.Find("DolphinPod").transform.Find("dolphin_1").gameObject.activeSelf);
            Assert.Empty(Engine.Errors);
        }

        // The projector light switches on and off after a random 1 to 10 frames; it used to count the delay from the
        // start only, and switched every frame.
        [Fact]
        public void TheTheatersMovieAndFlickeringProjectorLight()
        {
            var game = new Game("theater");
            Assert.True(GameObject.Find("movie_screen").GetComponent<MMT.MobileMovieTexture>().isPlaying);
            Renderer light = GameObject.Find("projector_light").GetComponent<Renderer>();
            int switches = 0;
            bool on = light.enabled;
            for (int i = 0; i < 100; i++)
            {
                game.Do("wait 1");
                if (light.enabled != on) { switches++; on = light.enabled; }
            }
            Assert.InRange(switches, 5, 50);
            Assert.Contains("movies/ship_tour.ogv has finished ", game.Log);
            Assert.False(GameObject.Find("trailer_screen").GetComponent<AudioSource>().enabled);
            Assert.Empty(Engine.Errors);
        }

        [Fact]
        public void TheTRexRoarsWhenThePlayerComesNearAndTheDemoEnds()
        {
            var game = Start("dinodemo");
            game.Do(Tap(new Vector3(0f, 0f, 8f)));
            Assert.True(game.Until(() => GameObject.Find("trex").GetComponent<AudioSource>().isPlaying, 400));
            Assert.True(game.Until(() => Application.loadedLevelName == "demoend", 1000));
            Assert.Empty(Engine.Errors);
        }

        // The dinos' follow used to wait and then never set off (the destination was not given to the agent).
        [Fact]
        public void SmallDinosSetOffAfterThePlayer()
        {
            var game = Start("dinodemo");
            game.Do(Tap(new Vector3(0f, 0f, -6f)));
            game.Do("wait 400");
            Assert.True(Vector3.Distance(GameObject.Find("compy").transform.position, new Vector3(-3f, 0f, -2f)) > 2f);
            Assert.Empty(Engine.Errors);
        }

        // The herd moves once its run state tells it that it runs; the state machine's calls used to miss DinoRunning's
        // enter and exit (they did not override), so the herd never moved.
        [Fact]
        public void TheHerdRoams()
        {
            var game = Start("dinodemo");
            Transform leader = GameObject.Find("raptor_lead").transform;
            Assert.True(game.Until(() => Vector3.Distance(leader.position, new Vector3(0f, 0f, -15f)) > 2f, 600));
            Assert.Empty(Engine.Errors);
        }

        // The exit used to clear its interactor before using it, so the player never set off.
        [Fact]
        public void TheDemoExitLeadsBackToTheShip()
        {
            var game = Start("dinodemo");
            game.Do("key JoystickButton0");
            game.Do("wait 300");
            Assert.Contains("Going to Lidodeck?", game.Screen);
            Assert.Empty(Engine.Errors);
        }

        // The demo phone: P makes the player's demo character ready for calls; a caller rings it (the call the caller's game
        // makes); the phone rings on the hand menu in front of the eyes, and touching it (a thrown ball does) picks up.
        [Fact]
        public void AnsweringThePhone()
        {
            var game = Start("elitepool_surreal2_vr");
            game.Do("key P");
            Hotspot.hotSunavi.StartCoroutine(HotelServices.UpdateCharacterPhoneCallStatus("caller", "ringing", "5550100"));
            Transform phone = Hotspot.hotSunavi.menu.trPhoneRinger;
            Assert.True(game.Until(() => phone.gameObject.activeSelf, 300));

            game.Do("key Joystick1Button0");
            game.Do("wait 30");
            Assert.False(phone.gameObject.activeSelf);
            Assert.Contains(GameServer.Requests, r => r.Path.EndsWith("UpdateCharacterPhoneCallStatus") && r.Query["FuseChar"] == "tester1" && r.Query["PhoneCallStatus"] == "pickup");
            Assert.Empty(Engine.Errors);
        }

        // The player's spawn spot makes his networked drone (named after him) and seats him in it.
        [Fact]
        public void ThePlayerStartsInHisDrone()
        {
            var game = Start("cardemo");
            SurrealNavAgent star = Hotspot.hotSunavi;
            VehicleCoordinator drone = Object.FindObjectOfType<VehicleCoordinator>();
            Assert.Equal(star.name + "-drone_launch-drone", drone.name);
            Assert.Same(star, drone.sunavi);
            Assert.True(star.bInVehicle);
            Assert.Equal(drone.spawnPoint.position, star.transform.position);
            Assert.Empty(Engine.Errors);
        }

        // The arrow keys fly the player's drone, and he rides it.
        [Fact]
        public void TheArrowKeysFlyThePlayersDrone()
        {
            var game = Start("cardemo");
            Transform drone = Object.FindObjectOfType<FlyingDroneScript>().transform;
            Vector3 from = drone.position;
            game.Do("hold UpArrow 50");
            game.Do("hold RightArrow 25");
            game.Do("wait 5");
            Assert.InRange(Vector3.Dot(drone.position - from, drone.forward), 3f, 5f);
            Assert.InRange(Vector3.Dot(drone.position - from, drone.right), 1f, 3f);
            Assert.Equal(drone.GetComponent<VehicleCoordinator>().spawnPoint.position, Hotspot.hotSunavi.transform.position);
            Assert.Empty(Engine.Errors);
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

            // A throw as the target (the room's, made by the master client) pops up (it then stays up for 4 to 9 s).
            Transform target = Object.FindObjectOfType<DeckBallGame>().transform;
            Assert.Equal(0, target.GetComponent<PhotonView>().ownerId);
            Assert.True(game.Until(() => target.localScale == Vector3.zero));
            Assert.True(game.Until(() => target.localScale != Vector3.zero));
            game.Do("key Joystick1Button0");
            game.Do("wait 50");
            Assert.Equal(1, PhotonNetwork.room.customProperties["BallsHitDuringGame"]);
            Assert.Equal(1, menu.CurrentGameLevel);
            Assert.True(GameObject.Find("PoolGameStarter/targetpractice").GetComponent<Renderer>().enabled);
            Assert.Equal(Vector3.zero, target.localScale);

            Assert.True(game.Until(() => target.localScale != Vector3.zero, 600));
            Assert.Empty(Engine.Errors);
        }

        [Fact]
        public void ABallThatMissesTheTargetFloatsInThePool()
        {
            var game = Start("elitepool_surreal2_vr");
            Transform target = Object.FindObjectOfType<DeckBallGame>().transform;
            Assert.True(game.Until(() => target.localScale == Vector3.zero));
            game.Do("key Joystick1Button0");
            Rigidbody ball = UnityEngine.Object.FindObjectOfType<BallThrower>().GetComponent<Rigidbody>();
            Assert.True(game.Until(() => ball.constraints == RigidbodyConstraints.FreezePositionY, 100));
            float surface = ball.transform.position.y;
            game.Do("wait 50");
            Assert.Equal(surface, ball.transform.position.y);
            Assert.Empty(Engine.Errors);
        }
    }
}
