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
            foreach (string ball in BallTypes)
                if (!Engine.Resources.ContainsKey(ball))
                    Engine.Resources[ball] = Engine.MakeAsset(ball, go =>
                    {
                        go.AddComponent<SphereCollider>().radius = 0.12f;
                        go.AddComponent<Rigidbody>();
                        go.AddComponent<PhotonView>();
                        go.AddComponent<BallThrower>();
                    });
            // The target pops up 4 m in front of the player, hidden until the game shows it.
            var target = new GameObject("decktarget");
            target.transform.localScale = Vector3.zero;
            target.AddComponent<BoxCollider>();
            DeckBallGame game = target.AddComponent<DeckBallGame>();
            game.XMinMax = new Vector2(-0.2f, 0.2f);
            game.YMinMax = new Vector2(0.8f, 1.0f);
            game.ZMinMax = new Vector2(4f, 4f);
            game.TargetVisibleSeconds = 6f;
            game.TimeBetweenTargetsSeconds = 2f;
            // The target practice sign shown after the first hit.
            NavBone(new GameObject("PoolGameStarter").transform, "targetpractice", Vector3.zero).gameObject.AddComponent<MeshRenderer>().enabled = false;
        }

        // The gym: a treadmill (facing the length of the gym) whose handle the player clicks to walk up to it, then clicks again to use
        // it.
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
        }

        /// <summary>The VR rig the location manager binds (its head throws the balls), at the player's eyes looking along +z.</summary>
        static GameObject DeckRig()
        {
            var rig = new GameObject("SurrealVRSetup");
            NavBone(NavBone(rig.transform, "TrackingSpace", Vector3.zero), "CenterEyeAnchor", new Vector3(0f, 1.7f, 0f));
            return rig;
        }
    }
}
