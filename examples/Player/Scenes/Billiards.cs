// The billiards hall ("breakers": its Photon room's name must start with it, BilliardTable.OnGameStateChanged) and the
// billiards lobby. The hall holds four simple tables (BilliardTable0..3, each with its top PoolTable<i>Top for the physics),
// the one detailed table that is moved to the table being played (BilliardGameTable, with its cue, cameras, pockets and
// markers), the ball model the physics copies, the hall's first-person camera and the object holding GameBoss.
// Sizes are a real table's: a 2.54 x 1.27 m playing surface, 0.8 m high, its long side along x, the kitchen at +x.
using UnityEngine;

namespace Player
{
    public static partial class Scenes
    {
        [Scene("BilliardLobby", 111)]
        static void BilliardLobby()
        {
            Hub();
            new GameObject("Lobby").AddComponent<global::Lobby>();
        }

        [Scene("breakers", 110)]
        static void BilliardHall()
        {
            // The hall's art comes from bundle0, which start-up has loaded by the time the game reaches a scene.
            Bundle0();
            Hub();
            Network();
            // The player's avatar plays its billiards moves (its controller's billiards states, missing art).
            GameObject me = GameObject.Find("Avatars/" + FBRouter.SuggestedAvatarName);
            if (me.GetComponent<BilliardClips>() == null) me.AddComponent<BilliardClips>();
            // The corner menu cuts 128-pixel icons from its atlas: four in a row, two rows.
            Art(512, 256, "bundle0/UI/Menu/BilliardsAtlas");
            Art("bundle0/ui/Billiard/Textures/billiard_gui", "bundle0/UI/modalDialog");
            new GameObject("DebugDirectInput").AddComponent<DebugDirectInput>();

            var ballModel = new GameObject("billiards_balls_multires");
            ballModel.transform.position = new Vector3(0f, -10f, 0f);
            Part(ballModel, "ball_high", Vector3.zero, Vector3.one * 0.0657f, Shape.Sphere);

            for (int i = 0; i < BilliardHallConstants.NUM_BILLIARD_TABLES; i++)
            {
                var table = new GameObject("BilliardTable" + i);
                table.transform.position = new Vector3(i * 5f, 0f, 0f);
                var group = Part(table, "TableGroupSimple", Vector3.zero, Vector3.one);
                Part(group, "outsideCollider", new Vector3(0f, 0.4f, 0f), new Vector3(2.9f, 0.8f, 1.6f), Shape.Box);
                Part(table, "PoolTable" + i + "Top", new Vector3(0f, 0.78f, 0f), new Vector3(2.54f, 0.04f, 1.27f), Shape.Renderer);
            }

            // The hall's floor, where the players walk to the tables.
            NavBox(null, "breakers_floor", SurrealNavAgent.ciLayerFloor, new Vector3(7.5f, -0.05f, 0f), new Vector3(30f, 0.1f, 20f));

            var hallCamera = Part(new GameObject("FirstPersonController"), "FirstPersonCamera", new Vector3(7.5f, 1.7f, -6f), Vector3.one);
            hallCamera.tag = "MainCamera";
            hallCamera.transform.rotation = Quaternion.Euler(20f, 0f, 0f);
            hallCamera.AddComponent<Camera>();

            GameTable();

            new GameObject("Scores").AddComponent<Scores>().game = Scores.Game.billiards;
            // Facebook invitations go out through it (FBRouter.FBInviteFriends).
            if (GameObject.Find("FBRouter") == null) new GameObject("FBRouter").AddComponent<FBRouter>();
            var boss = new GameObject("GameBoss");
            boss.AddComponent<PhotonView>();
            var gameBoss = boss.AddComponent<GameBoss>();
            // The drag's gain by its speed (screen sizes a second, either way): slow drags turn little, fast ones fully.
            gameBoss.mouseInputCurve = new AnimationCurve(new Keyframe(-1f, 1f, -1f, -1f), new Keyframe(0f, 0f, -1f, 1f), new Keyframe(1f, 1f, 1f, 1f));
            gameBoss.maleBilliardProps = Part(boss, "billiards_male_props", Vector3.zero, Vector3.one).transform;
            gameBoss.femaleBilliardProps = Part(boss, "billiards_female_props", Vector3.zero, Vector3.one).transform;
            gameBoss.maleBilliardProps.gameObject.SetActive(false);
            gameBoss.femaleBilliardProps.gameObject.SetActive(false);
        }

        /// <summary>The detailed table, its cue, cameras and markers, in the table's own coordinates.</summary>
        static void GameTable()
        {
            var root = new GameObject("BilliardGameTable");
            float top = 0.8f, x = 1.27f, z = 0.635f;
            var group = Part(root, "TableGroup", Vector3.zero, Vector3.one);
            Part(group, "outsideCollider", new Vector3(0f, 0.4f, 0f), new Vector3(2.9f, 0.8f, 1.6f), Shape.Box);
            Part(group, "bordersForCueHitsCollider", new Vector3(0f, top + 0.05f, 0f), new Vector3(2.8f, 0.1f, 1.5f), Shape.Box);
            Part(group, "tableCushionsRendererAndCollider", new Vector3(0f, top + 0.02f, 0f), new Vector3(2.6f, 0.04f, 1.33f), Shape.Box | Shape.Renderer);
            Part(group, "tableWithLegsRendererAndCollider", new Vector3(0f, top / 2f, 0f), new Vector3(2.9f, top, 1.6f), Shape.Box | Shape.Renderer);
            Part(root, "cushionsCollider", new Vector3(0f, top + 0.03f, 0f), new Vector3(2.6f, 0.06f, 1.33f), Shape.Box);
            Part(root, "tableBordersCollider", new Vector3(0f, top + 0.03f, 0f), new Vector3(2.8f, 0.06f, 1.5f), Shape.Box);
            Part(root, "FreeCamInitialCenter", new Vector3(0f, top, 0f), Vector3.one);
            Part(root, "TableMinHelper", new Vector3(-x, top, -z), Vector3.one);
            Part(root, "TableMaxHelper", new Vector3(x, top, z), Vector3.one);
            var display = Part(Part(root, "ActiveGameMarker", new Vector3(0f, 2f, 0f), Vector3.one), "TextStatusDisplay", Vector3.zero, Vector3.one);
            Part(Part(display, "BackgroundBack", Vector3.zero, Vector3.one), "statusback", Vector3.zero, Vector3.one).AddComponent<TextMesh>();
            Part(Part(display, "BackgroundFront", Vector3.zero, Vector3.one), "statusfront", Vector3.zero, Vector3.one).AddComponent<TextMesh>();
            // In the order of BilliardBoss.GetPocketGameObjects: right is -z, far is -x.
            Part(root, "PocketRightFar", new Vector3(-x, top, -z), Vector3.one);
            Part(root, "PocketLeftFar", new Vector3(-x, top, z), Vector3.one);
            Part(root, "PocketRightClose", new Vector3(x, top, -z), Vector3.one);
            Part(root, "PocketLeftClose", new Vector3(x, top, z), Vector3.one);
            Part(root, "PocketRightCenter", new Vector3(0f, top, -z), Vector3.one);
            Part(root, "PocketLeftCenter", new Vector3(0f, top, z), Vector3.one);

            // The cameras of the game view; one is on at a time. The top camera looks down on the table.
            foreach (string name in new[] { "CueCamera", "FreeCamera", "TopCamera", "HitPointPickingCamera", "ShotViewCamera" })
            {
                var camera = Part(root, name, new Vector3(2.5f, top + 1.5f, 0f), Vector3.one);
                camera.tag = "MainCamera";
                camera.AddComponent<Camera>().enabled = false;
            }
            Transform topCamera = GameObject.Find("TopCamera").transform;
            topCamera.localPosition = new Vector3(0f, top + 3f, 0f);
            topCamera.rotation = Quaternion.Euler(90f, -90f, 0f);
            Part(root, "FreeCamCenter", new Vector3(0f, top, 0f), Vector3.one);

            // The cue: the group follows the white ball; the force origin points along the shot; the cue lies along -z from it.
            var cueGroup = Part(root, "CueGroup", Vector3.zero, Vector3.one);
            var forceOrigin = Part(cueGroup, "CueForceOrigin", new Vector3(0f, 0f, -0.742f), Vector3.one);
            Part(forceOrigin, "cue", new Vector3(0f, 0f, 0.7f), new Vector3(0.03f, 0.03f, 1.45f), Shape.Box);
            Part(forceOrigin, "cueTipHelper", new Vector3(0f, 0f, 0.7f), Vector3.one);
            Part(forceOrigin, "cueCenterHelper", new Vector3(0f, 0f, 0f), Vector3.one);
            Part(forceOrigin, "cueEndHelper", new Vector3(0f, 0f, -0.75f), Vector3.one);
            foreach (string name in new[] { "CueRendererNormal", "CueRendererHilite", "CueHiliteUnreachableWhiteball" })
                Part(forceOrigin, name, Vector3.zero, Vector3.one, Shape.Renderer);

            // Ball in hand: the marker starts in the kitchen.
            var marker = Part(root, "BallInHandMarker", new Vector3(0.8f, top + 0.03f, 0f), Vector3.one * 0.0657f, Shape.Sphere);
            foreach (string name in new[] { "valid", "invalid", "fakeWhiteball" })
                Part(marker, name, Vector3.zero, Vector3.one, Shape.Renderer);

            // The hit-point picker rides with the cue camera (its own camera takes the cue camera's place when it opens): a big
            // ball over the white ball, a metre ahead, and the plane its cursor moves on.
            var picker = Part(GameObject.Find("CueCamera"), "HitPointPicker", Vector3.zero, Vector3.one);
            var pickerCamera = GameObject.Find("HitPointPickingCamera");
            pickerCamera.transform.SetParent(picker.transform, false);
            pickerCamera.transform.localPosition = Vector3.zero;
            Part(picker, "HitPointMarkerBall", new Vector3(0f, 0f, 1f), Vector3.one * 0.57f, Shape.Renderer);
            Part(picker, "HitPointPickingRaycastPlane", new Vector3(0f, 0f, 0.8f), new Vector3(1f, 1f, 0.01f), Shape.Box);
            var cursor = Part(picker, "HitPointCursor", new Vector3(0f, 0f, 0.7f), Vector3.one);
            Part(cursor, "HitPointCursorCross", Vector3.zero, Vector3.one, Shape.Renderer);
            Part(cursor, "HitPointMarkerGreenSphere", Vector3.zero, Vector3.one, Shape.Renderer);

            foreach (string name in new[] { "AimLine1", "AimLine2", "AimLine3" })
                Part(root, name, Vector3.zero, Vector3.one, Shape.Renderer).AddComponent<MeshFilter>();
            Part(root, "BallShadow", new Vector3(0f, top + 0.001f, 0f), Vector3.one * 0.06f, Shape.Renderer);
            Part(root, "GeneratedBallShadows", Vector3.zero, Vector3.one);
        }

        [System.Flags]
        enum Shape { None = 0, Box = 1, Sphere = 2, Renderer = 4 }

        /// <summary>A child at a local position and scale, with a collider and/or a renderer.</summary>
        static GameObject Part(GameObject parent, string name, Vector3 localPosition, Vector3 localScale, Shape shape = Shape.None)
        {
            var go = new GameObject(name);
            go.transform.SetParent(parent.transform, false);
            go.transform.localPosition = localPosition;
            go.transform.localScale = localScale;
            if ((shape & Shape.Box) != 0) go.AddComponent<BoxCollider>();
            if ((shape & Shape.Sphere) != 0) go.AddComponent<SphereCollider>();
            if ((shape & (Shape.Renderer | Shape.Sphere)) != 0) go.AddComponent<MeshRenderer>();
            return go;
        }
    }

    /// <summary>
    /// The billiards part of the avatar's animator controller (missing art): while "billiards" holds a move, the standing avatar
    /// plays it on the base layer. The idle with the cue is tagged "LocomotionComplete.billiards"; a stroke or the white-ball
    /// placement ("billiardshot") raises the billiardshot event at the point of its clip the code gives
    /// (BilliardActorAnimation.GetPercentForAnimationEvent); the other moves are "billiards_nonreentrant". A move played, its clip
    /// ends (billiardshotended) and the avatar holds the cue again (blrd_idle), as the code's transition check has it.
    /// </summary>
    public class BilliardClips : MonoBehaviour
    {
        public float ClipLength = 1.5f;
        Animator animator;
        NavLocomotionStates states;
        bool hit;

        void Update()
        {
            if (animator == null)
            {
                animator = GetComponent<Animator>();
                states = GetComponent<NavLocomotionStates>();
                foreach (SurrealNavAgent.BilliardMoves move in System.Enum.GetValues(typeof(SurrealNavAgent.BilliardMoves)))
                    animator.DefineState("billiards." + move, ClipLength, move == SurrealNavAgent.BilliardMoves.blrd_idle ? "LocomotionComplete.billiards"
                        : new BilliardActorAnimation(move).IsAnActionAnimation() ? "billiardshot" : "billiards_nonreentrant");
            }
            var playing = (SurrealNavAgent.BilliardMoves)animator.GetInteger("billiards");
            states.GameState = playing == SurrealNavAgent.BilliardMoves.no_billiard ? null : "billiards." + playing;
            AnimatorStateInfo state = animator.GetCurrentAnimatorStateInfo(0);
            if (playing <= SurrealNavAgent.BilliardMoves.blrd_idle || !state.IsName(states.GameState)) { hit = false; return; }
            if (!hit && state.IsTag("billiardshot") && state.normalizedTime >= BilliardActorAnimation.GetPercentForAnimationEvent(playing))
            {
                hit = true;
                SendMessage("billiardshot", (int)playing);
            }
            if (state.normalizedTime < 1f) return;
            SendMessage("billiardshotended", (int)playing);
            animator.SetInteger("billiards", (int)SurrealNavAgent.BilliardMoves.blrd_idle);
        }
    }
}
