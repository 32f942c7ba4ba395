// Pin Drop, the ship's bowling alley: one lane with its ball machine, ball, ten pins, pin setter, score display, the
// bowling UI manager, the shop kiosks and the high-score board, as the bowling scripts look them up.
using System.Collections.Generic;
using UnityEngine;

namespace Player
{
    public static partial class Scenes
    {
        [Scene("pindrop", 110)]
        static void PinDrop()
        {
            Hub();
            Network();
            SignedIn();
            Bowler();
            // The player's stalking camera behind the lane.
            MainCamera(new Vector3(0f, 1.7f, -3f)).gameObject.AddComponent<PhatRobit.SimpleRpgCamera>();
            // The bowling art in bundle0 is missing: the atlas at its size (the UI cuts its slices and menu icons from it), the
            // score card and its font.
            Bundle0();
            Art(1024, 1024, "bundle0/ui/Bowling/bowling_ui_map");
            Art("bundle0/ui/Bowling/bowling_scorecard");
            if (!Engine.Resources.ContainsKey("bundle0/ui/Fonts/Acme-Regular"))
                Engine.Resources["bundle0/ui/Fonts/Acme-Regular"] = new Font("Acme-Regular");

            var ui = new GameObject("BowlingUIManager").AddComponent<BowlingUIManager>();
            var lanes = new GameObject("BowlingLanes").transform;
            var laneRoot = Child(lanes, "LaneActivator_1", Vector3.zero);
            var activatorGo = Child(laneRoot, "LaneActivator", new Vector3(1.2f, 0.5f, 0.5f)).gameObject;
            activatorGo.AddComponent<BoxCollider>();
            activatorGo.layer = 16;
            var interactor = activatorGo.AddComponent<Interactor>();
            interactor.TransformIdealInteractionLocation = Child(laneRoot, "BallPickupSpot", new Vector3(1.2f, 0f, 0.2f));
            var activator = activatorGo.AddComponent<BowlingAlleyActivator>();

            var track = Child(laneRoot, "BallTrack", new Vector3(1.2f, 0.3f, 0f));
            track.gameObject.AddComponent<BoxCollider>().size = new Vector3(0.3f, 0.2f, 2f);
            var bumpers = Child(laneRoot, "Bumpers_1", Vector3.zero);
            var left = Child(bumpers, "BumperLeft_1", new Vector3(-0.55f, 0.1f, 10f));
            left.gameObject.AddComponent<MeshRenderer>();
            var right = Child(bumpers, "BumperRight_1", new Vector3(0.55f, 0.1f, 10f));
            right.gameObject.AddComponent<MeshRenderer>();
            var corridor = Child(laneRoot, "CorridorRight", new Vector3(0.9f, 0f, 10.5f));
            corridor.gameObject.AddComponent<BoxCollider>().size = new Vector3(0.3f, 0.2f, 21f);
            var foulLine = Child(laneRoot, "FoulLine", new Vector3(0f, 0f, 1.5f));
            // The lane's surface between the foul line and the pins, on the layer the aim's taps are cast against.
            var surface = Child(laneRoot, "Lane_1", new Vector3(0f, -0.05f, 10.5f)).gameObject;
            surface.layer = SurrealNavAgent.ciLayerFloor;
            surface.AddComponent<BoxCollider>().size = new Vector3(1.1f, 0.1f, 18f);

            var setter = Child(laneRoot, "PinSetter_1", new Vector3(0f, 1f, 20f));
            setter.gameObject.AddComponent<Animator>();
            var pinsSetter = setter.gameObject.AddComponent<BowlingPinsSetter>();
            var pinGroup = Child(setter, "PinGroup_1", Vector3.zero);

            // The ball is a root object (its usable-object name is "/" + its name).
            var ballGo = new GameObject("ball_1");
            ballGo.transform.position = new Vector3(0f, 0.11f, 2f);
            ballGo.AddComponent<SphereCollider>().radius = 0.11f;
            ballGo.AddComponent<MeshFilter>().mesh = StoreBox(new Vector3(0.22f, 0.22f, 0.22f));
            ballGo.AddComponent<MeshRenderer>();
            // The arrow on the lane ahead of the ball that shows where it is aimed (shown while the ball is aimed).
            var pointer = Child(ballGo.transform, "DirectionPointer", new Vector3(0f, -0.1f, 0.5f)).gameObject;
            pointer.AddComponent<MeshFilter>().mesh = StoreBox(new Vector3(0.1f, 0.01f, 0.6f));
            pointer.AddComponent<MeshRenderer>();
            pointer.SetActive(false);
            var ballBody = ballGo.AddComponent<Rigidbody>();
            ballBody.useGravity = false;
            ballBody.isKinematic = true;
            var ball = ballGo.AddComponent<BowlingBallController>();

            for (int i = 0; i < 10; i++)
            {
                var pin = Child(pinGroup, "pin_" + i, PinSpot(i));
                pin.gameObject.AddComponent<CapsuleCollider>().radius = 0.06f;
                pin.gameObject.AddComponent<MeshRenderer>();
                pin.gameObject.AddComponent<Rigidbody>().useGravity = false;
                pin.gameObject.AddComponent<BowlingPinController>().BowlingBall = ballGo.transform;
            }

            var display = Child(laneRoot, "ScoreDisplay_1", new Vector3(0f, 2.5f, 1f)).gameObject;
            display.AddComponent<BoxCollider>();
            display.layer = 16;
            display.AddComponent<Interactor>();
            var scoreDisplay = display.AddComponent<BowlingScoreDisplay>();
            scoreDisplay.MyPinSetter = setter;
            scoreDisplay.trBowlingUIManager = ui.transform;

            activator.trBowlingUIManager = ui.transform;
            activator.trLaneBall = ballGo.transform;
            activator.trLanePinSetter = setter;
            activator.trBallTrack = track;

            pinsSetter.PinGroup = pinGroup;
            pinsSetter.MySweeper = Child(setter, "Sweeper", new Vector3(0f, 0f, -1f));
            pinsSetter.MyBall = ballGo.transform;
            pinsSetter.MyScoreDisplay = display.transform;
            pinsSetter.MyLane = activatorGo.transform;

            ball.trBowlingUIManager = ui.transform;
            ball.trMyPinSetter = setter;
            ball.trMyMachineBallTrack = track;
            ball.trMyLane = activatorGo.transform;
            ball.trMyTakeBallPosition = foulLine;
            ball.trMyLeftBumper = left;
            ball.trMyRightBumper = right;
            ball.trMyRightCorridor = corridor;
            ball.trMyDirectionPointer = pointer.transform;
            ball.Velocity = new Vector3(0f, 0f, 8f);
            ball.ballState = BowlingBallController.BowlingBallState.InMachine;
            ballGo.AddComponent<BallReturnStop>().Track = track;
            setter.gameObject.AddComponent<PinSetterClip>();
            pinGroup.gameObject.AddComponent<PinDeck>().Ball = ballGo.transform;
            laneRoot.gameObject.AddComponent<LaneBumpers>().Ball = ball;


            new GameObject("Scores").AddComponent<Scores>().game = Scores.Game.bowling;
            foreach (var board in new[] { HighScoreDisplay.ScoreBoardId.bowling_nobumpers, HighScoreDisplay.ScoreBoardId.bowling_bumpers })
            {
                ScoreBoard("HighScores_" + board, board);
                GameObject.Find("HighScores_" + board).GetComponent<HighScoreDisplay>().scoreType = Scores.ScoreType.HighScore;
            }
            Kiosk("BallKiosk", BowlingCustomBallStore.BowlingStoreType.ShowBalls, new Vector3(-1.5f, 1f, 2f));
            Kiosk("ShoeKiosk", BowlingCustomBallStore.BowlingStoreType.ShowShoes, new Vector3(-3f, 1f, 2f));

            ui.Bumpers = new List<Transform> { left, right };
            // The lane cameras behind the foul line: the high one looks down on the ball at the foul line and the lane ahead.
            ui.GameModeCameras = new List<Camera> { LaneCamera(laneRoot, "Camera_1", 3f, 30f), LaneCamera(laneRoot, "Camera_1_low", 0.5f, 0f) };
        }

        /// <summary>The player's avatar as bowling needs it (missing art): hands that hold (Hands) and the game-control states of
        /// the AUX layer, tagged with their names (IsInGameControlState reads the tags).</summary>
        static void Bowler()
        {
            GameObject me = Hands();
            if (me == null) return;
            var animator = me.GetComponent<Animator>();
            foreach (string state in new[] { "notplaying", "pickupball", "putdownball", "bowl", "betweenrolls", "walking" })
                animator.DefineState(state, 1f, state);
        }

        /// <summary>The player's avatar with hands that hold (missing art): the joints of its hands (the thumbs and ring fingers a
        /// held object is placed between, eight children in all: a hand with more holds something), the controller's layers (the
        /// right and left hand holding layers 2 and 3, the game-control layer 5) and the clip events of AvatarClips. Made once, as
        /// the avatar is.</summary>
        static GameObject Hands()
        {
            GameObject me = GameObject.Find("Avatars/" + FBRouter.SuggestedAvatarName);
            if (me == null || me.GetComponent<AvatarClips>() != null) return me;
            Animator animator = me.GetComponent<Animator>();
            animator.SetLayers("Base Layer", "Base Layer 1", "righthandhold", "lefthandhold", "Base Layer 4", "AUX", "Talking");
            me.AddComponent<AvatarClips>();
            foreach (string side in new[] { "left", "right" })
            {
                Transform hand = me.transform.Find(side == "left" ? "LeftHand" : "RightHand");
                Transform thumb = hand;
                for (int i = 1; i <= 4; i++) thumb = Child(thumb, side + "thumb" + i + "_joint", Vector3.zero);
                foreach (string joint in new[] { "indexfinger1", "middlefinger1", "ringfinger1", "pinkyfinger1", "cup1", "cup2", "palm" })
                    Child(hand, side + joint + "_joint", Vector3.zero);
            }
            return me;
        }

        /// <summary>Start-up has loaded bundle0 by the time the game reaches a scene (a placeholder: its art is missing).</summary>
        static void Bundle0()
        {
            if (!AssetBundleLoader.IsBundleAvailable("bundle0"))
                AssetBundleLoader.ourbundles["bundle0"] = new AssetBundleLoader.ProcessedBundle { assetBundle = Engine.Bundle("bundle0.unity3d"), ra = AssetBundleLoader.ResourceAvailability.Available };
        }

        static void Kiosk(string name, BowlingCustomBallStore.BowlingStoreType type, Vector3 position)
        {
            var go = new GameObject(name) { layer = 16 };
            go.transform.position = position;
            go.AddComponent<BoxCollider>();
            go.AddComponent<Interactor>();
            go.AddComponent<BowlingCustomBallStore>().bowlingStoreType = type;
        }

        static Camera LaneCamera(Transform lane, string name, float height, float pitch)
        {
            var go = Child(lane, name, new Vector3(0f, height, -1f)).gameObject;
            go.transform.localRotation = Quaternion.Euler(pitch, 0f, 0f);
            go.SetActive(false);
            return go.AddComponent<Camera>();
        }

        // The pin triangle: the head pin nearest the bowler, rows 0.26 apart, pins 0.3 apart in a row.
        static Vector3 PinSpot(int i)
        {
            int row = i < 1 ? 0 : i < 3 ? 1 : i < 6 ? 2 : 3;
            int first = row * (row + 1) / 2;
            return new Vector3((i - first) * 0.3f - row * 0.15f, 0.19f - 1f, row * 0.26f);
        }

        static Transform Child(Transform parent, string name, Vector3 localPosition)
        {
            var t = new GameObject(name).transform;
            t.parent = parent;
            t.localPosition = localPosition;
            return t;
        }
    }

    // ---- what the missing art would do: animator controllers' clip events and the collisions the physics stand-in leaves out ----

    /// <summary>The pin setter's animator controller: the "setpins" trigger plays the clip whose events call OnHandlePins with
    /// the pin setter's commands in order (lift the standing pins, sweep the fallen ones away, set the standing pins again).</summary>
    public class PinSetterClip : MonoBehaviour
    {
        public float FirstEvent = 1f, EventSpacing = 0.3f;
        Animator animator;
        int next;
        float at;

        void Update()
        {
            if (animator == null) animator = GetComponent<Animator>();
            if (next == 0 && animator.GetBool("setpins"))
            {
                animator.SetBool("setpins", false);
                next = 1;
                at = Time.time + FirstEvent;
            }
            if (next > 0 && Time.time >= at)
            {
                SendMessage("OnHandlePins", next);
                next = next == 4 ? 0 : next + 1;
                at = Time.time + EventSpacing;
            }
        }
    }

    /// <summary>The avatar's animator controller (missing art), for its bowling clips: the pick-up clip lifts the ball into the right hand
    /// (PickupBowlingBall), the throw clips swing it down to its aimed spot and let it go (ReleaseBowlingBall), the put-down clip
    /// sets it back (PutDownBowlingBall);
    /// each event comes when its clip has played.</summary>
    public partial class AvatarClips : MonoBehaviour
    {
        public float ClipLength = 0.5f;
        Animator animator;
        SurrealNavAgent sunavi;
        int playing;
        float at;

        void Update()
        {
            if (animator == null) { animator = GetComponent<Animator>(); sunavi = GetComponent<SurrealNavAgent>(); }
            Hold(2, "righthandhold", animator.GetInteger("bowling") != 0 ? SurrealNavAgent.HoldingPoseStates.holding_bowling_right : SurrealNavAgent.HoldingPoseStates.holding_drink_right);
            Hold(3, "lefthandhold", SurrealNavAgent.HoldingPoseStates.holding_drink_left);
            int move = animator.GetBool("bowlingballpickup") ? 2 : animator.GetInteger("bowling");
            if (move != playing) { playing = move; at = Time.time + ClipLength; }
            if (playing < 2 || Time.time < at) return;
            playing = 0;
            if (move == 2)
            {
                animator.SetBool("bowlingballpickup", false);
                animator.SetInteger("bowling", 1);
                animator.Play("holdingball", (int)AnimatorControllerLayers.AUX);
                sunavi.PickupBowlingBall(null);
            }
            else if (move == 3) sunavi.PutDownBowlingBall(null);
            else
            {
                // The throw swings the held ball down to the spot it was aimed from, where it is let go.
                var ball = animator.GetBoneTransform(HumanBodyBones.RightHand).GetComponentInChildren<BowlingBallController>();
                if (ball != null) ball.transform.position = ball.LastAimPosition;
                sunavi.ReleaseBowlingBall();
            }
        }
    }

    /// <summary>The holding layers' part of the avatar's controller: a hand told to hold (its "...handhold" parameter) plays its
    /// holding state, whose event says which holding pose the avatar is in (HoldingPoseEntered).</summary>
    public partial class AvatarClips
    {
        void Hold(int layer, string parameter, SurrealNavAgent.HoldingPoseStates pose)
        {
            bool holding = animator.GetCurrentAnimatorStateInfo(layer).IsTag(parameter);
            if (animator.GetInteger(parameter) != 0 && !holding)
            {
                animator.DefineState(parameter, 1f, parameter);
                animator.Play(parameter, layer);
                sunavi.HoldingPoseEntered((int)pose);
            }
            else if (animator.GetInteger(parameter) == 0 && holding)
                animator.Play("empty", layer);
        }
    }

    /// <summary>The end of the ball return: a ball rolled out of the machine stops there (the physics stand-in has no collisions).</summary>
    public class BallReturnStop : MonoBehaviour
    {
        public Transform Track;

        void Update()
        {
            var body = GetComponent<Rigidbody>();
            float end = Track.GetComponent<Collider>().bounds.max.z + 0.5f;
            if (!body.isKinematic && Mathf.Abs(transform.position.x - Track.position.x) < 0.5f && transform.position.z > end)
            {
                transform.position = new Vector3(transform.position.x, transform.position.y, end);
                body.Sleep();
            }
        }
    }

    /// <summary>The lane's bumpers (the physics stand-in has no collisions): while they are up, a rolling ball that reaches one
    /// is kept on the lane beside it instead of dropping into the gutter.</summary>
    public class LaneBumpers : MonoBehaviour
    {
        public BowlingBallController Ball;

        void Update()
        {
            if (Ball.ballState != BowlingBallController.BowlingBallState.Rolling || !Ball.trMyLeftBumper.gameObject.activeInHierarchy) return;
            float r = Ball.GetComponent<Collider>().bounds.extents.x, x = Ball.transform.position.x;
            float inside = Mathf.Clamp(x, Ball.trMyLeftBumper.position.x + r, Ball.trMyRightBumper.position.x - r);
            if (inside != x) Ball.transform.position = new Vector3(inside, Ball.transform.position.y, Ball.transform.position.z);
        }
    }

    /// <summary>The pin deck (the physics stand-in has no collisions): a ball rolling through the pins tips each pin it passes
    /// within reach, and a tipped pin tips the pins of the row behind it within reach.</summary>
    public class PinDeck : MonoBehaviour
    {
        public Transform Ball;
        public float BallReach = 0.17f, PinReach = 0.2f;

        void Update()
        {
            foreach (Transform pin in transform)
            {
                if (!pin.gameObject.activeSelf || Fallen(pin) || Ball.position.z < pin.position.z || Ball.position.z > pin.position.z + 0.5f) continue;
                if (Mathf.Abs(Ball.position.x - pin.position.x) < BallReach) Tip(pin);
            }
        }

        static bool Fallen(Transform pin) { return Vector3.Angle(pin.up, Vector3.up) > 45f; }

        void Tip(Transform pin)
        {
            pin.rotation = Quaternion.Euler(90f, 0f, 0f) * pin.rotation;
            foreach (Transform behind in transform)
                if (behind.gameObject.activeSelf && !Fallen(behind) && behind.position.z > pin.position.z + 0.1f && behind.position.z < pin.position.z + 0.4f
                    && Mathf.Abs(behind.position.x - pin.position.x) < PinReach)
                    Tip(behind);
        }
    }
}
