// The billiards hall as the Player runs it: the hall scene "breakers", typed input, and remote players through
// the Photon stand-in (their clients' RPCs arrive on the hall's GameBoss view). The local player is tester1; the hall's
// first-person camera sees table 1 at (355, 306) on the screen.
using System.Linq;
using UnityEngine;
using Xunit;

namespace Program.Tests
{
    public class BilliardsHallTests
    {
        sealed class Hall
        {
            public readonly Game Game = new Game("breakers");
            public readonly GameBoss Boss;

            public Hall()
            {
                // Arrival: connected, in the hall's room, the avatar placed (about 6 seconds).
                Game.Do("wait 320");
                Boss = Object.FindObjectOfType<GameBoss>();
            }

            public BilliardGameState State(int table = 1)
            {
                return BilliardGameState.FromJson((string)PhotonNetwork.room.customProperties["billiardGame" + table]);
            }

            /// <summary>Clicks a button of the box that has opened (once it is fully open).</summary>
            public void Click(string button)
            {
                Game.Do("wait 20");
                Assert.Equal("", Game.Do("click " + button));
                Game.Do("wait 3");
            }

            /// <summary>An RPC from a remote player's client, arriving on the hall's view.</summary>
            public void From(PhotonPlayer player, string rpc, params object[] args)
            {
                Boss.photonView.ReceiveRpc(rpc, player, args);
                Game.Do("wait 3");
            }

            public void Op(PhotonPlayer player, BilliardClientOperation op, string parameter = null)
            {
                From(player, "OnRPC_SendBilliardClientOpWithStringParam", 1, player.name, op.ToString(), parameter);
            }

            /// <summary>The local player takes table 1: clicks it and picks the game on the box that opens.</summary>
            public void Take(string game)
            {
                Game.Do("tap 355 306");
                Game.Do("wait 20");
                Assert.Equal("", Game.Do("click " + game));
                Game.Do("wait 30");
            }

            public Vector3 OnScreen(string name) { return Camera.main.WorldToScreenPoint(GameObject.Find(name).transform.position); }
            public bool Shown(string name) { return GameObject.Find(name).GetComponent<Renderer>().enabled; }
        }

        [Fact]
        public void TakeATableAloneAndPlayATurn()
        {
            var hall = new Hall();
            hall.Take("Eight-Ball");
            BilliardGameState state = hall.State();
            Assert.Equal(BilliardGameState.Mode.singlePlayer, state.mode);
            Assert.Equal(BilliardGameState.GameType.eightball, state.gameType);
            Assert.Equal("tester1", state.players[0].name);
            Assert.Contains("Label \"[GAME] " + R.GetString(R.String.LOCAL_YOUR_TURN_WITH_BALL_IN_HAND) + "\"", hall.Game.Screen);
            // The free camera looks at the white ball in hand in the middle of the screen; dragged in the kitchen it may be placed.
            Assert.Equal("FreeCamera", Camera.main.name);
            Assert.True(Vector2.Distance(new Vector2(640f, 400f), hall.OnScreen("BallInHandMarker")) < 1f);
            hall.Game.Do("drag 640 400 600 420 10");
            Assert.True(hall.Shown("valid"));
            // Not into a pocket: the marker stays on the table (in the kitchen) and shows it can't be placed there.
            hall.Game.Do("drag 600 420 1279 799 20");
            Assert.True(hall.Shown("invalid") && !hall.Shown("valid"));
            Transform root = GameObject.Find("BilliardGameTable").transform;
            Vector3 marker = root.InverseTransformPoint(GameObject.Find("BallInHandMarker").transform.position);
            Assert.InRange(marker.x, 0.6f, 1.27f);
            Assert.InRange(Mathf.Abs(marker.z), 0f, 0.635f);

            // Dragged back to a valid spot and placed (once the avatar has walked over and put it down): the player's turn.
            Vector3 at = hall.OnScreen("BallInHandMarker");
            hall.Game.Do("drag " + (int)at.x + " " + (int)(Screen.height - at.y) + " 904 436 10");
            hall.Game.Do("tap 1231 671");
            hall.Game.Do("wait 300");
            Assert.False(hall.State().isBallInHand);
            Assert.Contains("Label \"[GAME] " + R.GetString(R.String.LOCAL_YOUR_TURN_STANDARD) + "\"", hall.Game.Screen);
            // Aim: a drag across the table turns the cue.
            Transform cue = GameObject.Find("CueForceOrigin").transform;
            Vector3 aim = cue.forward;
            hall.Game.Do("drag 600 300 640 300 10");
            Assert.InRange(Vector3.Angle(aim, cue.forward), 1f, 5f);
            // Spin: the corner menu's hit-point picker, its cursor dragged up (a hit above the ball's centre), OK.
            hall.Game.Do("tap 1234 43");
            hall.Game.Do("wait 50");
            hall.Game.Do("tap 1070 245");
            hall.Game.Do("wait 50");
            Assert.Equal("HitPointPickingCamera", Camera.main.name);
            hall.Game.Do("drag 640 400 640 350 10");
            Assert.True(GameObject.Find("HitPointCursor").transform.localPosition.y > 0f);
            hall.Game.Do("tap 1231 671");
            hall.Game.Do("wait 30");
            Assert.Equal("CueCamera", Camera.main.name);
            // Force: the wheel (turned down) adds to it.
            Assert.Contains("Label \"50%\"", hall.Game.Screen);
            hall.Game.Do("scroll -0.4");
            Assert.Contains("Label \"70%\"", hall.Game.Screen);
            // Shoot: the balls roll; the white ball ends in a pocket, so it is in hand again.
            int step = hall.State().step;
            hall.Game.Do("tap 1231 671");
            hall.Game.Do("wait 300");
            Assert.True(hall.State().step > step);
            Assert.True(hall.State().isBallInHand);
            Assert.Contains("Label \"[GAME] " + R.GetString(R.String.SINGLEPLAYER_SCRATCHED) + "\"", hall.Game.Screen);
            Assert.Empty(Engine.Errors);
        }

        [Fact]
        public void TheAvatarWalksToTheShotAndItsStrokeFiresTheShot()
        {
            var hall = new Hall();
            hall.Take("Eight-Ball");
            Transform me = Hotspot.hotSunavi.transform;
            // Ball in hand by the side cushion: the avatar walks to that side of the table, faces it and puts the ball down. (The
            // facing was handed to the walk as a direction where angles are read: every avatar ended up facing +z.)
            hall.Game.Do("drag 640 400 904 436 10");
            hall.Game.Do("tap 1231 671");
            hall.Game.Do("wait 300");
            Assert.False(hall.State().isBallInHand);
            Vector3 side = me.position;
            Assert.True(Vector3.Angle(Vector3.back, me.forward) < 2f);
            // Aimed, the avatar walks to where the shot is played from, behind the white ball, and faces along the shot.
            hall.Game.Do("drag 600 300 640 300 10");
            hall.Game.Do("wait 150");
            Vector3 shot = Vector3.ProjectOnPlane(GameObject.Find("CueForceOrigin").transform.forward, Vector3.up);
            Assert.True(Vector3.Distance(side, me.position) > 0.5f);
            Assert.True(Vector3.Angle(shot, me.forward) < 2f);
            // Shoot: the avatar plays the stroke; the balls lie still until its hit (the clip's billiardshot event), then roll.
            Transform white = Object.FindObjectsOfType<Transform>().First(t => t.name == "CueBall" && Mathf.Abs(t.position.x - 5f) < 2f);
            Vector3 still = white.position;
            hall.Game.Do("tap 1231 671");
            hall.Game.Do("wait 20");
            Assert.True(me.GetComponent<Animator>().GetCurrentAnimatorStateInfo(0).IsTag("billiardshot"));
            Assert.Equal(still, white.position);
            hall.Game.Do("wait 30");
            Assert.NotEqual(still, white.position);
            Assert.Empty(Engine.Errors);
        }
    
        // A drag to the left turns the cue back the way a drag to the right turned it (both used to turn it the same way).
        [Fact]
        public void DragsLeftAndRightTurnTheCueOppositeWays()
        {
            var hall = new Hall();
            hall.Take("Eight-Ball");
            hall.Game.Do("drag 640 400 904 436 10");
            hall.Game.Do("tap 1231 671");
            hall.Game.Do("wait 300");
            Transform cue = GameObject.Find("CueForceOrigin").transform;
            float yaw = cue.eulerAngles.y;
            hall.Game.Do("drag 600 300 640 300 10");
            Assert.InRange(Mathf.DeltaAngle(yaw, cue.eulerAngles.y), 1f, 5f);
            hall.Game.Do("drag 640 300 600 300 10");
            Assert.InRange(Mathf.DeltaAngle(yaw, cue.eulerAngles.y), -0.1f, 0.1f);
            Assert.Empty(Engine.Errors);
        }

        [Fact]
        public void CamerasSwitchAndFollowDragAndZoom()
        {
            var hall = new Hall();
            hall.Take("Eight-Ball");
            Transform center = GameObject.Find("FreeCamCenter").transform;
            System.Func<float> distance = () => Vector3.Distance(Camera.main.transform.position, center.position);
            float far = distance(), yaw = Camera.main.transform.eulerAngles.y;
            // The wheel zooms the free camera in; the right button held and dragged turns it about its centre.
            hall.Game.Do("scroll 1");
            Assert.True(distance() < far - 0.3f);
            hall.Game.Do("rdrag 200 300 400 300 10");
            Assert.True(Mathf.Abs(Mathf.DeltaAngle(yaw, Camera.main.transform.eulerAngles.y)) > 5f);
            // The corner menu (with the ball in hand: walk away and resign above, top view and free camera below): the top view, and back.
            hall.Game.Do("tap 1234 43");
            hall.Game.Do("wait 50");
            Assert.Equal(4, hall.Game.Screen.Split('\n').Count(line => line.StartsWith("Button \"BilliardsAtlas#")));
            hall.Game.Do("tap 1170 245");   // (the menu takes clicks only on the right part of the left icon)
            hall.Game.Do("wait 50");
            Assert.Equal("TopCamera", Camera.main.name);
            Assert.True(Vector2.Distance(new Vector2(640f, 400f), hall.OnScreen("FreeCamInitialCenter")) < 1f);   // it looks down on the table's centre
            hall.Game.Do("tap 1234 43");
            hall.Game.Do("wait 50");
            hall.Game.Do("tap 1234 245");
            hall.Game.Do("wait 50");
            Assert.Equal("FreeCamera", Camera.main.name);
            Assert.Empty(Engine.Errors);
        }
    
        /// <summary>What a shot's client sends when its shot is over: the balls where they lie (as the state has them) and nothing hit.</summary>
        static string Miss(BilliardGameState state)
        {
            return new BilliardsShot(state.step, state.balls, new TurnEvents()).Encode();
        }

        [Fact]
        public void PlayAnotherPlayerTurnsTimeoutAndRematch()
        {
            var hall = new Hall();
            PhotonPlayer bob = PhotonNetwork.AddRemotePlayer("Bob3");
            hall.Take("Eight-Ball");
            // Bob3 clicks the table and asks to join; tester1 allows it.
            hall.From(bob, "OnRPC_SendBilliardClientOp", 1, "Bob3", "tryToJoinGame");
            Assert.Contains("Label \"Allow\\nBob3\\nto join the game?\"", hall.Game.Screen);
            hall.Click("Allow");
            BilliardGameState state = hall.State();
            Assert.Equal(BilliardGameState.Mode.multiPlayer, state.mode);
            Assert.Equal(new[] { "tester1", "Bob3" }, state.players.Select(p => p.name));

            // tester1's break runs out of time (2:10): Bob3 has the turn with the ball in hand.
            hall.Game.Do("wait " + (int)(TimeoutController.TIME_LIMIT_PER_TURN_IN_SECONDS / Engine.FrameTime + 10));
            state = hall.State();
            Assert.Equal(BilliardGameState.Status._2turn, state.status);
            Assert.True(state.isBallInHand);
            Assert.Contains(R.GetString(R.String.LOCAL_OPPONENTS_TURN_WITH_BALL_IN_HAND), hall.Game.Screen);
            // Bob3 places the white ball and misses: the turn comes back to tester1.
            hall.Op(bob, BilliardClientOperation.whiteballPlacement, new BilliardsWhiteballPlacement(state.step, new Vector3(0.8f, 0f, 0f)).Encode());
            hall.Op(bob, BilliardClientOperation.applyShot, Miss(hall.State()));
            Assert.Equal(BilliardGameState.Status._1turn, hall.State().status);
            Assert.Contains(R.GetString(R.String.LOCAL_YOUR_TURN_STANDARD), hall.Game.Screen);

            // Bob3 resigns; tester1 is offered a rematch and takes it, so does Bob3: Bob3 breaks the new game.
            hall.Op(bob, BilliardClientOperation.resign);
            Assert.Contains("Do you want a rematch?", hall.Game.Screen);
            hall.Click("Rematch!");
            hall.Op(bob, BilliardClientOperation.requestRematch);
            state = hall.State();
            Assert.Equal(BilliardGameState.Status._1breakshot, state.status);
            Assert.Equal(new[] { "Bob3", "tester1" }, state.players.Select(p => p.name));
            Assert.Empty(Engine.Errors);
        }
    
        /// <summary>tester1 takes table 1, Bob3 (with his avatar, as the Player's join brings him, unless withAvatar is false) joins,
        /// and tester1's break is over (a miss, as her client sends it): Bob3's turn.</summary>
        static PhotonPlayer BobsTurn(Hall hall, bool withAvatar = true)
        {
            PhotonPlayer bob = PhotonNetwork.AddRemotePlayer("Bob3");
            if (withAvatar)
                bob.SetCustomProperties(new ExitGames.Client.Photon.Hashtable { { "avi", global::Player.Scenes.AvatarJson("Bob3", "female") } });
            hall.Take("Eight-Ball");
            hall.From(bob, "OnRPC_SendBilliardClientOp", 1, "Bob3", "tryToJoinGame");
            hall.Click("Allow");
            hall.Boss.rpc.CallRPC_SendBilliardClientOpWithStringParam(1, "tester1", BilliardClientOperation.whiteballPlacement,
                new BilliardsWhiteballPlacement(hall.State().step, new Vector3(0.8f, 0f, 0f)).Encode());
            hall.Boss.rpc.CallRPC_SendBilliardClientOpWithStringParam(1, "tester1", BilliardClientOperation.applyShot, Miss(hall.State()));
            Assert.Equal(BilliardGameState.Status._2turn, hall.State().status);
            return bob;
        }

        [Fact]
        public void APlayerWhoLeavesIsTimedOutAfterTheGracePeriod()
        {
            var hall = new Hall();
            PhotonPlayer bob = BobsTurn(hall);
            PhotonNetwork.RemoveRemotePlayer(bob);
            // Within the 15 s grace period (plus the 15 s and 5 s sweeps) nothing happens to Bob3's turn...
            hall.Game.Do("wait " + (int)(15f / Engine.FrameTime));
            Assert.Equal(BilliardGameState.Status._2turn, hall.State().status);
            // ...after it, his turn is timed out: tester1 plays with the ball in hand.
            hall.Game.Do("wait " + (int)(25f / Engine.FrameTime));
            BilliardGameState state = hall.State();
            Assert.Equal(BilliardGameState.Status._1turn, state.status);
            Assert.True(state.isBallInHand);
            // She places the white ball (her avatar walks there and puts it down) and plays on.
            hall.Game.Do("drag 640 400 904 436 10");
            hall.Game.Do("tap 1231 671");
            hall.Game.Do("wait 300");
            Assert.False(hall.State().isBallInHand);
            Assert.Empty(Engine.Errors);
        }

        [Fact]
        public void ANewMasterClientGoesOnWithTheTables()
        {
            var hall = new Hall();
            PhotonPlayer bob = PhotonNetwork.AddRemotePlayer("Bob3");
            hall.Take("Eight-Ball");
            // The master client left and Photon made tester1 the master: she reads the tables from the room's properties.
            Engine.Broadcast("OnMasterClientSwitched", PhotonNetwork.player);
            hall.From(bob, "OnRPC_SendBilliardClientOp", 1, "Bob3", "tryToJoinGame");
            Assert.Equal(new[] { "Bob3" }, hall.State().requesters);
            Assert.Empty(Engine.Errors);
        }

        [Fact]
        public void ARejectedJoinIsToldToThePlayer()
        {
            var hall = new Hall();
            PhotonPlayer bob = PhotonNetwork.AddRemotePlayer("Bob3");
            hall.From(bob, "OnRPC_StartSinglePlayerGame", 1, "Bob3", "eightball", null);
            hall.Game.Do("tap 355 306");
            Assert.Contains("Play a game of billiards with Bob3?", hall.Game.Screen);
            hall.Click("Yes");
            Assert.Equal(new[] { "tester1" }, hall.State().requesters);
            int step = hall.State().step;
            hall.Op(bob, BilliardClientOperation.rejectOpponent, "tester1");
            Assert.Equal(new[] { "tester1" }, hall.State().bannedPlayers);
            // The rejection is a newer state, and Bob3 still breaks from the kitchen.
            Assert.Equal(step + 1, hall.State().step);
            Assert.True(hall.State().needsToShootFromKitchen);
            Assert.Contains("Bob3 has rejected your request to join the game", hall.Game.Screen);
            Assert.Empty(Engine.Errors);
        }
    
        /// <summary>A three-ball run as the player's client reports it: three shots, each pocketing the next ball.</summary>
        static void ThreeballRun(Hall hall, System.Action<BilliardClientOperation, string> op, int table)
        {
            foreach (int ball in new[] { 1, 2, 3 })
            {
                BilliardGameState state = hall.State(table);
                state.SinkBall(ball);
                op(BilliardClientOperation.applyShot, new BilliardsShot(state.step, state.balls, new TurnEvents()).Encode());
            }
        }

        [Fact]
        public void ChallengeAFacebookFriendToThreeball()
        {
            var hall = new Hall();
            FB.StandIn.UserId = "1001";
            FB.StandIn.Friends.Add(new FB.StandIn.Friend { Id = "Zoe4", Name = "Zoe" });
            Object.FindObjectOfType<FBRouter>().GetFBFriends();
            hall.Take("Three-Ball: Challenge a facebook friend");
            Assert.Contains("Challenge a friend to a game of pool!", hall.Game.Screen);
            hall.Click("Zoe");
            hall.Click("OK");
            ThreeballChallenge challenge = hall.State().threeballChallenge;
            Assert.Equal("tester1", challenge.challengerId);
            Assert.Equal("Zoe4", challenge.inviteeId);
            // tester1 clears the table in three shots and sends the challenge to Zoe.
            ThreeballRun(hall, (op, parameter) => hall.Boss.rpc.CallRPC_SendBilliardClientOpWithStringParam(1, "tester1", op, parameter), 1);
            Assert.Equal(3, hall.State().threeballChallenge.challengerShotCount);
            hall.Game.Do("wait 20");
            hall.Click("OK");
            Assert.Equal(new[] { "Zoe4" }, FBRouter.FBOutgoingAppRequestList.to);

            // Zoe takes it up at the hall: her game is set up on an open table; she needs 3 shots too.
            PhotonPlayer zoe = PhotonNetwork.AddRemotePlayer("Zoe4");
            hall.From(zoe, "OnRPC_CreateChallengeResponseGame", "Zoe4", hall.State().threeballChallenge.ToJson());
            Assert.Equal("Zoe4", hall.State(0).players[0].name);
            ThreeballRun(hall, (op, parameter) => hall.From(zoe, "OnRPC_SendBilliardClientOpWithStringParam", 0, "Zoe4", op.ToString(), parameter), 0);
            // The result goes to tester1 on Facebook and in the scores: a draw.
            Assert.Equal(new[] { "tester1" }, FBRouter.FBOutgoingAppRequestList.to);
            hall.Game.Do("wait 5");
            Assert.Contains(GameServer.Requests, r => r.Path.EndsWith("UpdateScore") && r.Query["Type"] == "threeball" && r.Query["PlayersJson"].Contains("Zoe4"));
            // tester1, not at Zoe's table, isn't asked to send the challenge again.
            hall.Game.Do("wait 30");
            Assert.DoesNotContain("send the challenge", hall.Game.Screen);
            Assert.Empty(Engine.Errors);

            // Zoe challenges tester1 in turn (the app request her game sends from the hall). His next start-up, signed in to
            // Facebook (the test's own sign-in: the code's login bypass leaves Facebook uninitialised), takes the request in,
            // goes to the hall it came from and asks him to answer it; his game is set up.
            var next = new Game("0", () =>
            {
                FB.Init(null, FBRouter.FBAppID, true, true, true, false, true, null);
                FB.StandIn.UserId = "Zoe4";
                var challenge = new ThreeballChallenge { challengerId = "Zoe4", inviteeId = "tester1", challengerShotCount = 3 };
                FB.AppRequest("Zoe4 challenges you to three-ball", new[] { "tester1" }, "Three-ball challenge",
                    data: JsonFx.Json.JsonWriter.Serialize(new FBRouter.FBAppRequestUserData { levelName = "breakers", data = challenge.ToJson() }));
                FB.StandIn.UserId = "tester1";
            });
            next.Do("click Load logoloader");
            StartUpTests.WaitFor(next, "breakers");
            next.Do("wait 320");
            Assert.Contains("Zoe4 challenged you for a game of threeball.  Do you accept?", next.Screen);
            next.Do("wait 20");
            Assert.Equal("", next.Do("click Yes"));
            next.Do("wait 5");
            BilliardGameState challenged = BilliardGameState.FromJson((string)PhotonNetwork.room.customProperties["billiardGame0"]);
            Assert.Equal("tester1", challenged.players[0].name);
            Assert.Equal(3, challenged.threeballChallenge.challengerShotCount);
            // Taken in once: the start-up deleted it.
            Assert.Empty(FB.StandIn.AppRequests.Single().To);
            Assert.Empty(Engine.Errors);
        }

        // The aim line ends at the first ball on it, not at a farther one that comes first in the balls' order.
        [Fact]
        public void TheAimLineEndsAtTheNearestBall()
        {
            var hall = new Hall();
            hall.Take("Eight-Ball");
            hall.Game.Do("drag 640 400 904 436 10");
            hall.Game.Do("tap 1231 671");
            hall.Game.Do("wait 300");
            var tables = (BilliardTables)typeof(GameBoss).GetField("billiardTables", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(hall.Boss);
            BilliardTable table = tables.billiardBoss.GetBilliardTable();
            Vector3 white = table.GetBallPosition(0);
            Vector3 aim = Vector3.ProjectOnPlane(GameObject.Find("CueForceOrigin").transform.forward, Vector3.up).normalized;
            table.PlaceBall(2, white + aim * 0.6f);
            table.PlaceBall(9, white + aim * 0.3f);
            hall.Game.Do("wait 1");
            Vector3 near = table.GetBallPosition(9);
            Transform line = GameObject.Find("AimLine1").transform;
            Vector3[] corners = line.GetComponent<MeshFilter>().mesh.vertices;
            Vector3 end = line.position + (corners[2] + corners[3]) / 2f;
            Assert.True(Vector3.ProjectOnPlane(near - end, Vector3.up).magnitude < 0.05f);
            Assert.Empty(Engine.Errors);
        }

        // A remote player whose avatar isn't there (still loading) shoots: the walk never ends, so the shot is played when the
        // walk times out (10 s).
        [Fact]
        public void AShotWhoseAvatarCannotWalkIsPlayedAfterTheTimeout()
        {
            var hall = new Hall();
            PhotonPlayer bob = BobsTurn(hall, false);
            hall.Op(bob, BilliardClientOperation.whiteballPlacement, new BilliardsWhiteballPlacement(hall.State().step, new Vector3(0.8f, 0f, 0f)).Encode());
            Transform white = Object.FindObjectsOfType<Transform>().First(t => t.name == "CueBall" && Mathf.Abs(t.position.x - 5f) < 2f);
            Vector3 still = white.position;
            hall.From(bob, "OnRPC_SendActorDestination", 1, (byte)2, new Vector3(1.5f, 0f, 0f), Vector3.left,
                new BilliardActorAnimation(SurrealNavAgent.BilliardMoves.blrd_shooting1).Encode(), "regularShot", hall.State().step,
                Vector3.left, Vector2.zero, "female");
            hall.Game.Do("wait " + (int)(5f / Engine.FrameTime));
            Assert.Equal(still, white.position);
            hall.Game.Do("wait " + (int)(6f / Engine.FrameTime));
            Assert.NotEqual(still, white.position);
            Assert.Empty(Engine.Errors);
        }
    }
}
