// The open decks and the demo scenes: the VR pool deck with its ball throwing and target game, the gym, the promenade deck
// with the sea life, gulls and rain, the theater, and the dinosaur demo.
using UnityEngine;

namespace Player
{
    public static partial class Scenes
    {
        /// <summary>The balls the hub can throw (Hotspot.CurrentBallType names their prefabs).</summary>
        static readonly string[] BallTypes = {
            "beachball", "tennisball", "baseball", "basketball", "soccerball", "snowball", "balloonball", "paperplaneball",
            "woodplaneball", "rocketball", "emojihappyball", "emojisadball", "emojiloveball", "emojiangryball" };

        // The VR pool deck: the player throws balls from the head of the VR rig at the deck target of the ball game.
        [Scene("elitepool_surreal2_vr", 120)]
        static void ElitePool()
        {
            Transform colliders = NavShip("elitepool_surreal2_vr");
            NavBox(colliders, "pooldeck_floor", SurrealNavAgent.ciLayerFloor, new Vector3(0f, -0.05f, 0f), new Vector3(40f, 0.1f, 40f));
            DeckRig();
            DeckPoolGame(colliders);

            // The phone demo: the player's avatar here is a VR one whose head follows the headset (its head effector names the
            // demo character), and the hand menu holds the phone that rings; touching it (anything hitting it) answers.
            GameObject star = GameObject.Find("Avatars/" + FBRouter.SuggestedAvatarName);
            if (star.GetComponent<PelriRa.Head.HeadFollow>() == null)
            {
                var head = star.AddComponent<PelriRa.Head.HeadFollow>();
                head.Head = star.GetComponent<Animator>().GetBoneTransform(HumanBodyBones.Head);
                head.fbb = star.AddComponent<RootMotion.FinalIK.FullBodyBipedIK>();
                head.headEffector = NavBone(head.Head, star.name + "_headeffector", Vector3.zero).gameObject.AddComponent<RootMotion.FinalIK.FBBIKHeadEffector>();
                star.GetComponent<SurrealNavAgent>().headFollow = head;
            }
            PelriRa.Menu menu = GameObject.Find("SceneVRUI").GetComponent<PelriRa.Menu>();
            menu.trPhoneRinger = NavBox(menu.transform, "phoneringer", 0, Vector3.zero, new Vector3(0.4f, 0.4f, 0.4f)).transform;
            menu.trPhoneRinger.localPosition = new Vector3(-0.5f, 0.2f, -0.4f);
            menu.trPhoneRinger.gameObject.AddComponent<AnswerThePhone>();
            menu.trPhoneRinger.gameObject.AddComponent<DemoPhonePickup>();
            menu.trPhoneRinger.gameObject.SetActive(false);
        }

        // The gym: a treadmill (facing the length of the gym) whose handle the player clicks to walk up to it, then clicks again to use
        // it, and a yoga mat beside it.
        [Scene("gym", 121)]
        static void Gym()
        {
            Transform colliders = NavShip("gym");
            NavBox(colliders, "gym_floor", SurrealNavAgent.ciLayerFloor, new Vector3(0f, -0.05f, 0f), new Vector3(30f, 0.1f, 30f));
            Transform treadmill = NavBone(new GameObject("GymEquipment").transform, "treadmill_000", new Vector3(0f, 0f, 4f));
            treadmill.gameObject.AddComponent<Animator>();
            GameObject handle = NavBox(treadmill, "treadmill_handle", SurrealNavAgent.ciLayerInteractor, new Vector3(0f, 1f, 4.6f), new Vector3(0.8f, 0.2f, 0.2f));
            Interactor interactor = handle.AddComponent<Interactor>();
            interactor.TransformIdealInteractionLocation = NavBone(treadmill, "treadmill_spot", Vector3.zero);
            handle.AddComponent<GymHandler>().gymMove = SurrealNavAgent.GymMove.treadmill_start;
            // A yoga mat beside it, laid across the gym (its spot faces +x, where the player turns on it): the mat itself is
            // clicked, walked onto and clicked again for yoga.
            GameObject mat = NavBox(treadmill.parent, "gymmat_000", SurrealNavAgent.ciLayerInteractor, new Vector3(3f, 0.025f, 4f), new Vector3(0.8f, 0.05f, 1.8f));
            mat.AddComponent<Interactor>().TransformIdealInteractionLocation = NavBone(mat.transform, "gymmat_spot", Vector3.zero);
            mat.transform.rotation = Quaternion.Euler(0f, 90f, 0f);
            mat.GetComponent<Interactor>().TransformIdealInteractionLocation.position = new Vector3(3f, 0f, 4f);
            mat.AddComponent<GymHandler>().gymMove = SurrealNavAgent.GymMove.yoga_start;
        }

        // The promenade deck by the sea: a dolphin pod and its whale, the whale that paces the ship, gulls that roam about the
        // player, rain that comes and goes, the ship's horn, Santa and trees, the door back in to the player's corridor and the door
        // to the billiards hall.
        [Scene("promenadedeck", 122)]
        static void PromenadeDeck()
        {
            Transform colliders = NavShip("promenadedeck");
            NavBox(colliders, "promenade_floor", SurrealNavAgent.ciLayerFloor, new Vector3(0f, -0.05f, 0f), new Vector3(40f, 0.1f, 40f));
            Transform player = GameObject.Find("Avatars/" + FBRouter.SuggestedAvatarName).transform;
            SurrealLocationManager manager = GameObject.Find("LocationManager").GetComponent<SurrealLocationManager>();
            manager.OddsOfRain = 100;
            manager.SecondsItRainsPlusThirty = 30f;
            // The rain is the VR rig's: its particles under a "Rain" object, and its sound.
            GameObject rig = DeckRig();
            RainFrequencyManager rain = rig.AddComponent<RainFrequencyManager>();
            rain.rainrain = NavBone(NavBone(rig.transform, "Rain", Vector3.zero), "raindrops", Vector3.zero).gameObject.AddComponent<ParticleSystem>();
            rain.rainsound = rig.AddComponent<AudioSource>();
            rain.rainsound.clip = AudioClip.Create("rain", 44100 * 10, 1, 44100, false);

            // The way back in: the door to the corridor, which leads to the player's own deck.
            NavBox(colliders, "Door_PromenadeCorridor", SurrealNavAgent.ciLayerDoor, new Vector3(0f, 1.1f, -6f), new Vector3(1.5f, 2.2f, 0.2f)).AddComponent<PromenadeDeckExit>();
            // The door to the billiards hall.
            NavBox(colliders, "Door_breakers", SurrealNavAgent.ciLayerDoor, new Vector3(0f, 1.1f, 8f), new Vector3(1.5f, 2.2f, 0.2f));

            // The dolphin pod: two dolphins rising from one spawn area to two surface areas, and its whale.
            var pod = new GameObject("DolphinPod").AddComponent<DolphinPod>();
            foreach (string name in new[] { "dolphin_1", "dolphin_2" })
            {
                Transform dolphin = NavBone(pod.transform, name, Vector3.zero);
                dolphin.gameObject.AddComponent<Animator>();
                NavBone(NavBone(NavBone(dolphin, "dolphin_full", Vector3.zero), "main", Vector3.zero), "spline", Vector3.zero);
                dolphin.gameObject.SetActive(false);
            }
            pod.DolphinSpawnPoints = new[] { DeckSea("dolphin_spawn", new Vector3(0f, -30f, 40f)) };
            pod.DolphinSurfacePoints = new[] { DeckSea("surface_port", new Vector3(-30f, 0f, 30f)), DeckSea("surface_starboard", new Vector3(30f, 0f, 30f)) };
            pod.WhaleSpawnPoints = new[] { DeckSea("whale_spawn", new Vector3(0f, -40f, 60f)) };
            pod.twhale = NavBone(pod.transform, "pod_whale", Vector3.zero);
            pod.twhale.gameObject.AddComponent<Animator>();
            pod.twhale.gameObject.SetActive(false);

            // The whale that paces alongside the ship (the master restarts its journey every 20 s).
            Transform whale = NavBone(new GameObject("WhalePod").transform, "whale", new Vector3(-20f, -2f, 20f));
            whale.gameObject.AddComponent<Animator>();
            whale.gameObject.AddComponent<NavWhaleSwims>();
            NavBone(whale, "whale_mesh", Vector3.zero).gameObject.AddComponent<SkinnedMeshRenderer>();
            whale.gameObject.AddComponent<WhalePacer>().StartTime = 20f;

            // A whale that jumps beside the ship: its jump starts again from its start pose every 30 s (the reset's default).
            Transform jumper = NavBone(new GameObject("WhaleDemo").transform, "whale", new Vector3(20f, -2f, 20f));
            jumper.gameObject.AddComponent<Animator>();
            jumper.gameObject.AddComponent<NavWhaleSwims>();
            jumper.gameObject.AddComponent<WhaleDemoReset>().animatedWhale = NavBone(jumper, "whale_mesh", Vector3.zero);

            // Gulls roaming about the player between a near and a far waypoint.
            var gulls = new GameObject("Seagulls").AddComponent<RoamingSeagulls>();
            gulls.playerTransform = player;
            foreach (Vector3 at in new[] { new Vector3(-10f, 8f, 10f), new Vector3(10f, 8f, 15f) }) NavBone(gulls.transform, "seagull", at);
            gulls.closeWaypoint = new GameObject("gulls_close").transform;
            gulls.farWaypoint = new GameObject("gulls_far").transform;

            // The ship's horn, sounded now and then by the master for everyone.
            var horn = new GameObject("ShipHorn");
            horn.AddComponent<AudioSource>().clip = AudioClip.Create("horn", 44100 * 2, 1, 44100, false);
            RandomSoundPlayer sounder = horn.AddComponent<RandomSoundPlayer>();
            sounder.initialDelay = 1f;

            // Santa, who laughs now and then.
            var santa = new GameObject("Santa");
            Animation clips = santa.AddComponent<Animation>();
            foreach (string clip in new[] { "santa_idle", "santa_hoho" }) clips.AddClip(new AnimationClip { name = clip, length = 3f }, clip);
            santa.AddComponent<SantaHo>().HoHoSource = santa.AddComponent<AudioSource>();
            santa.GetComponent<AudioSource>().clip = AudioClip.Create("hoho", 44100 * 3, 1, 44100, false);

            // Palm trees that change to their far materials away from the camera.
            new GameObject("Trees").AddComponent<SurrealTreeLODS>();
            foreach (Vector3 at in new[] { new Vector3(-8f, 0f, -8f), new Vector3(8f, 0f, -30f) })
            {
                Transform tree = NavBone(GameObject.Find("Trees").transform, "palm", at);
                tree.gameObject.AddComponent<MeshRenderer>().materials = new[] { new Material(Shader.Find("Standard")) { name = "palm" } };
                tree.gameObject.AddComponent<SurrealTreeLOD>().LODMaterials = new[] { new Material(Shader.Find("Standard")) { name = "palm_far" } };
            }
        }

        // The theater: the movie on the screen, the silenced trailer screen, the projector's flickering light and the curtain
        // that sways from a random start.
        [Scene("theater", 123)]
        static void Theater()
        {
            Transform colliders = NavShip("theater");
            NavBox(colliders, "theater_floor", SurrealNavAgent.ciLayerFloor, new Vector3(0f, -0.05f, 0f), new Vector3(20f, 0.1f, 20f));
            var screen = new GameObject("movie_screen");
            screen.AddComponent<MMT.MobileMovieTexture>().Path = "movies/ship_tour.ogv";
            screen.AddComponent<MovieStarter>();
            var trailer = new GameObject("trailer_screen");
            trailer.AddComponent<AudioSource>();
            trailer.AddComponent<MovieSilencer>();
            new GameObject("webcam_screen").AddComponent<MeshRenderer>().gameObject.AddComponent<RecursiveMovie>();
            var light = new GameObject("projector_light");
            light.AddComponent<MeshRenderer>();
            MovieProjectorFlicker flicker = light.AddComponent<MovieProjectorFlicker>();
            flicker.LightFade1 = new Texture2D(8, 8) { name = "LightFade1" };
            flicker.LightFade2 = new Texture2D(8, 8) { name = "LightFade2" };
            flicker.LightFade3 = new Texture2D(8, 8) { name = "LightFade3" };
            flicker.LightFade4 = new Texture2D(8, 8) { name = "LightFade4" };
            var curtain = new GameObject("curtain");
            curtain.AddComponent<Animation>().clip = new AnimationClip { name = "curtain_sway", length = 4f };
            curtain.AddComponent<RandomAnimationStart>();
        }

        // The dinosaur demo: a T-rex that walks up and roars when the player comes near (then the demo ends), another that
        // roars now and then, small dinos that follow the player, a herd that roams, and the sign back to the ship.
        [Scene("dinodemo", 124)]
        static void DinoDemo()
        {
            Transform colliders = NavShip("dinodemo");
            NavBox(colliders, "jungle_floor", SurrealNavAgent.ciLayerFloor, new Vector3(0f, -0.05f, 0f), new Vector3(60f, 0.1f, 60f));
            GameObject trex = DeckDino("trex", new Vector3(0f, 0f, 20f), "trex_roar");
            trex.AddComponent<TRexRoar>();
            GameObject zone = NavBox(null, "trex_trigger", 0, new Vector3(0f, 1f, 8f), new Vector3(6f, 2f, 4f));
            zone.GetComponent<BoxCollider>().isTrigger = true;
            zone.AddComponent<demotrexactiontrigger>().myTRex = trex.GetComponent<Animator>();
            GameObject roarer = DeckDino("trex_far", new Vector3(-20f, 0f, 25f), "trex_roar");
            roarer.AddComponent<TrexRandomRoar>().trLookAt = GameObject.Find("Avatars/" + FBRouter.SuggestedAvatarName).transform;
            DeckDino("brachio", new Vector3(25f, 0f, 25f), null).AddComponent<ShowLargeScaleCharacter>();

            // Small dinos that follow the player about.
            var followers = new System.Collections.Generic.List<FollowHumanForSmallDinos>();
            foreach (Vector3 at in new[] { new Vector3(-3f, 0f, -2f), new Vector3(3f, 0f, -2f) })
            {
                GameObject dino = DeckDino("compy", at, null);
                dino.AddComponent<NavMeshAgent>();
                followers.Add(dino.AddComponent<FollowHumanForSmallDinos>());
            }

            // A herd: a leader wandering between waypoints and a follower (their run state tells them they run).
            var waypoints = new System.Collections.Generic.List<Transform> { NavBone(colliders, "herd_a", new Vector3(-15f, 0f, -15f)), NavBone(colliders, "herd_b", new Vector3(15f, 0f, -15f)) };
            GameObject leader = DeckDino("raptor_lead", new Vector3(0f, 0f, -15f), null);
            leader.AddComponent<NavMeshAgent>();
            leader.AddComponent<SimpletonAI>().WayPoints = waypoints;
            GameObject follower = DeckDino("raptor", new Vector3(2f, 0f, -16f), null);
            follower.AddComponent<NavMeshAgent>();
            follower.AddComponent<SimpletonAI>().Leader = leader.transform;
            foreach (GameObject raptor in new[] { leader, follower }) raptor.GetComponent<Animator>().AddBehaviour(new DinoRunning());

            // The sign back to the ship: the player walks to its spot, then through the door.
            GameObject sign = NavBox(null, "return_to_ship_sign", SurrealNavAgent.ciLayerInteractor, new Vector3(-6f, 1.5f, 0f), new Vector3(1f, 1f, 0.1f));
            Interactor interactor = sign.AddComponent<Interactor>();
            interactor.TransformIdealInteractionLocation = NavBone(sign.transform, "sign_spot", Vector3.zero);
            interactor.TransformIdealInteractionLocation.position = new Vector3(-6f, 0f, -1f);
            DemoEscapeTiMall exit = sign.AddComponent<DemoEscapeTiMall>();
            exit.icOurInteractor = interactor;
            exit.followers = followers.ToArray();
            exit.trDoor = NavBox(colliders, "Door_lidodeck", SurrealNavAgent.ciLayerDoor, new Vector3(-8f, 1.1f, 0f), new Vector3(0.2f, 2.2f, 1.5f)).transform;

            // A celebrity greeting.
            var shaq = new GameObject("shaq");
            shaq.AddComponent<Animator>();
            shaq.AddComponent<ShaqTalk>().asrc = shaq.AddComponent<AudioSource>();
        }

        // The end of the demo (TRexRoar loads it), a networked scene like the others.
        [Scene("demoend", 125)]
        static void DemoEnd()
        {
            Hub();
            Network();
        }

        // The vehicle demo: the player starts in a flying drone (the networked vehicle its spawn spot makes) and rides it.
        [Scene("cardemo", 126)]
        static void CarDemo()
        {
            // The headset's rig and the VR avatar it follows, as the VR decks have: the rig seats the player in his vehicle.
            VRPlayer();
            Transform colliders = NavShip("cardemo");
            NavBox(colliders, "landing_floor", SurrealNavAgent.ciLayerFloor, new Vector3(0f, -0.05f, 0f), new Vector3(40f, 0.1f, 40f));
            var spot = new GameObject("drone_launch").AddComponent<SurrealNPCRoleSelector>();
            spot.transform.position = new Vector3(2f, 0f, 2f);
            spot.Role = SurrealNPCRoleSelector.NPCRoles.Player;
            spot.NPCName = spot.Json = spot.InitialStateName = spot.OverrideDressCode = string.Empty;
            spot.PrefabName = "drone";
            spot.IsVehicle = true;
            if (!Engine.Resources.ContainsKey("drone"))
                Engine.Resources["drone"] = Engine.MakeAsset("drone", go =>
                {
                    go.AddComponent<Rigidbody>().useGravity = false;
                    go.AddComponent<PhotonView>();
                    go.AddComponent<FlyingDroneScript>();
                    go.AddComponent<VehicleCoordinator>().spawnPoint = NavBone(go.transform, "SpawnPoint", new Vector3(0f, 0.5f, 0f));
                });
        }

        // A dinosaur with its animator controller (missing art), and its roar when it has one.
        static GameObject DeckDino(string name, Vector3 at, string roar)
        {
            var dino = new GameObject(name);
            dino.transform.position = at;
            dino.AddComponent<Animator>();
            dino.AddComponent<NavDinoStates>();
            if (roar != null) dino.AddComponent<AudioSource>().clip = AudioClip.Create(roar, 44100 * 3, 1, 44100, false);
            return dino;
        }

        // An area of the sea (its renderer's bounds are the area).
        static Transform DeckSea(string name, Vector3 at)
        {
            var area = new GameObject(name);
            area.transform.position = at;
            area.transform.localScale = new Vector3(20f, 0.1f, 20f);
            area.AddComponent<MeshRenderer>();
            return area.transform;
        }

        /// <summary>The VR pool decks' ball game: the room's shared target, the pool beyond it, and the game's starter.</summary>
        static void DeckPoolGame(Transform colliders)
        {
            // The room's shared target (the master client makes it from its prefab, missing art): it pops up 4 m in front of the
            // player, hidden until the game shows it.
            if (!Engine.Resources.ContainsKey("target"))
                Engine.Resources["target"] = Engine.MakeAsset("target", target =>
                {
                    target.transform.localScale = Vector3.zero;
                    target.AddComponent<BoxCollider>();
                    target.AddComponent<PhotonView>();
                    DeckBallGame game = target.AddComponent<DeckBallGame>();
                    game.XMinMax = new Vector2(-0.2f, 0.2f);
                    game.YMinMax = new Vector2(0.8f, 1.0f);
                    game.ZMinMax = new Vector2(4f, 4f);
                    game.TargetVisibleSeconds = 6f;
                    game.TimeBetweenTargetsSeconds = 2f;
                });
            // The pool beyond the target, where a ball that misses floats (or a snowball stays).
            NavBox(colliders, "pool_water", 0, new Vector3(0f, -0.45f, 7f), new Vector3(8f, 1f, 6f)).AddComponent<DrowningBall>();
            // The ball game's starter, with the target practice sign shown after the first hit.
            var starter = new GameObject("PoolGameStarter");
            starter.AddComponent<PoolBallGameStarter>();
            NavBone(starter.transform, "targetpractice", Vector3.zero).gameObject.AddComponent<MeshRenderer>().enabled = false;
        }

        /// <summary>The VR rig the location manager binds (its head throws the balls), at the player's eyes looking along +z.</summary>
        static GameObject DeckRig()
        {
            var rig = new GameObject("SurrealVRSetup");
            NavBone(NavBone(rig.transform, "TrackingSpace", Vector3.zero), "CenterEyeAnchor", new Vector3(0f, 1.7f, 0f));
            return rig;
        }
    }

    /// <summary>The swim clip of the whale's animator controller (missing art): while the animator runs, the whale swims ahead.</summary>
    public class NavWhaleSwims : MonoBehaviour
    {
        public float Speed = 2f;

        void Update()
        {
            if (GetComponent<Animator>().enabled) transform.position += transform.forward * Speed * Time.deltaTime;
        }
    }

    /// <summary>
    /// The dinosaurs' animator controller (missing art): "Walk_Start" walks the T-rex up for 2 s and "TriggerRoar" starts
    /// the roar at once, both ending in the roar clip's event TrexScreamOutLoud; "Moving" runs the herd.
    /// </summary>
    public class NavDinoStates : MonoBehaviour
    {
        Animator animator;
        bool walked;
        float roarAt = -1f;

        void Update()
        {
            if (animator == null) animator = GetComponent<Animator>();
            if (animator.GetInteger("Walk_Start") == 1 && !walked) { walked = true; roarAt = Time.time + 2f; }
            if (animator.GetBool("TriggerRoar")) { animator.SetBool("TriggerRoar", false); roarAt = Time.time; }
            if (roarAt >= 0f && Time.time >= roarAt) { roarAt = -1f; SendMessage("TrexScreamOutLoud", SendMessageOptions.DontRequireReceiver); }
            string state = animator.GetBool("Moving") ? "run" : "idle";
            if (!animator.GetCurrentAnimatorStateInfo(0).IsName(state)) animator.Play(state, 0);
        }
    }
}
