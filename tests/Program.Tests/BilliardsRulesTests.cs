// Billiards rules and physics, through the classes as the hall uses them: a game is started and its
// shots are applied by the hall's master (GameBoss.billiardGameMaster, reached by the RPCs clients send), the balls move on
// the hall's table 1 (a BilliardTable, as BilliardTables makes it), and the shooter's TurnEventsRecorder hears the pockets
// and contacts the way BilliardBoss passes them on. Table 1 sits at x = 5; positions below are the table's own (x along
// its length, the kitchen at +x).
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using UnityEngine;
using Xunit;

namespace Program.Tests
{
    public class BilliardsRulesTests
    {
        /// <summary>The hall, with table 1 played by Ann and Bob as their clients play it.</summary>
        sealed class Hall
        {
            public readonly Game Game = new Game("breakers");
            public readonly GameBoss Boss;
            public readonly BilliardTable Table;
            BilliardGameState shot;
            TurnEventsRecorder recorder;
            bool stopped;

            public Hall()
            {
                // Arrival: connected, in the hall's room, the avatar placed (about 6 seconds).
                Game.Do("wait 320");
                PhotonNetwork.AddRemotePlayer("Ann");
                PhotonNetwork.AddRemotePlayer("Bob");
                Boss = Object.FindObjectOfType<GameBoss>();
                Table = new BilliardTable(null, "BilliardTable1", 1, new BilliardGameState());
                Table.SetPhysicsCallbacks(() => stopped = true, ball => recorder?.OnBallSunk(shot, ball), (ball, pocket) => { },
                    (a, b, strength) => { if (recorder != null && (a == 0 || b == 0)) recorder.OnWhiteballHitObjectball(shot, a + b); });
            }

            /// <summary>The table's state as the master keeps it in the room's properties.</summary>
            public BilliardGameState State
            {
                get { return BilliardGameState.FromJson((string)PhotonNetwork.room.customProperties["billiardGame1"]); }
            }

            public void Op(string nickname, BilliardClientOperation op, string parameter = null)
            {
                Boss.rpc.CallRPC_SendBilliardClientOpWithStringParam(1, nickname, op, parameter);
            }

            /// <summary>Ann starts a game; Bob asks to join and she accepts.</summary>
            public void Start(BilliardGameState.GameType type, bool withBob = true)
            {
                Boss.rpc.CallRPC_StartSinglePlayerGame(1, "Ann", type, null);
                if (!withBob) return;
                Op("Bob", BilliardClientOperation.tryToJoinGame);
                Op("Ann", BilliardClientOperation.acceptOpponent, "Bob");
            }

            /// <summary>The player in hand places the white ball at a table position (BilliardBoss.OnWhiteballPlaced, CompletePlacement).</summary>
            public void PlaceWhite(string nickname, float x, float z)
            {
                Table.PlaceBall(0, Table.GetRootGameObject().transform.TransformPoint(new Vector3(x, 0f, z)));
                Op(nickname, BilliardClientOperation.whiteballPlacement, new BilliardsWhiteballPlacement(State.step, new Vector3(x, 0f, z)).Encode());
            }

            /// <summary>The balls as the state has them (the table takes the new state); with balls given, those at table positions.</summary>
            public void Set(params float[] ballXZ)
            {
                Table.OnGameStateChanged(State);
                for (int i = 1; i < 16 && ballXZ.Length > 0; i++)
                    Table.DisableBall(i);
                for (int i = 0; i + 2 < ballXZ.Length; i += 3)
                    Table.PlaceBall((int)ballXZ[i], Table.GetRootGameObject().transform.TransformPoint(new Vector3(ballXZ[i + 1], 0f, ballXZ[i + 2])));
            }

            /// <summary>A shot whose events (the pockets and contacts BilliardBoss passes on) are given, sent to the master.</summary>
            public void Shot(string nickname, params int[] firstHitThenSunk)
            {
                shot = State;
                recorder = new TurnEventsRecorder(shot, new GameTextOutput(new ChatManager(), () => false).CreateEvent);
                recorder.OnWhiteballHitObjectball(shot, firstHitThenSunk[0]);
                foreach (int ball in firstHitThenSunk.Skip(1))
                    recorder.OnBallSunk(shot, ball);
                Op(nickname, BilliardClientOperation.applyShot, new BilliardsShot(shot.step, shot.balls, recorder.turnEvents).Encode());
                recorder = null;
            }

            /// <summary>
            /// A shot along the cue (its length is the force, 0..1) with spin: the table moves the balls until they stop, then
            /// the shot is sent to the master as the shooter's client sends it. Answers the turn's rating.
            /// </summary>
            public TurnEventsRecorder.TurnRating Shoot(string nickname, float x, float z, float force, Vector2 spin = default(Vector2))
            {
                shot = State;
                var text = new GameTextOutput(new ChatManager(), () => shot.mode == BilliardGameState.Mode.singlePlayer);
                recorder = new TurnEventsRecorder(shot, text.CreateEvent);
                var type = shot.status == BilliardGameState.Status._1breakshot ? BilliardsPlayerAction.ShotType.breakShot : BilliardsPlayerAction.ShotType.regularShot;
                Engine.CallMethod(Table, "Shoot", new object[] { new BilliardsPlayerAction(new Vector3(x, 0f, z).normalized * force, spin, type, shot.step, Gender.female) });
                stopped = false;
                for (int frame = 0; frame < 3000 && !stopped; frame++)
                {
                    Table.UpdatePhysics(false);
                    Engine.Frame();
                }
                Assert.True(stopped);
                shot.ReadPositionAndRotationFromScene(Table.GetBallGameObjects(), Table.GetRootGameObject().transform);
                Op(nickname, BilliardClientOperation.applyShot, new BilliardsShot(shot.step, shot.balls, recorder.turnEvents).Encode());
                TurnEventsRecorder.TurnRating rating;
                recorder.ApplyToGameState(new BilliardGameState(shot), out rating, null);
                recorder = null;
                return rating;
            }
        }

        [Fact]
        public void EightballBreakSuitsFoulsAndTheEightball()
        {
            var hall = new Hall();
            hall.Start(BilliardGameState.GameType.eightball);
            hall.PlaceWhite("Ann", 0.8f, 0f);
            hall.Set();
            // The break pockets the 15: Ann has the stripes and shoots again.
            Assert.Equal(TurnEventsRecorder.TurnRating.good, hall.Shoot("Ann", -1f, 0f, 1f));
            BilliardGameState state = hall.State;
            Assert.Equal(BilliardGameState.Suit.striped, state.players[0].suit);
            Assert.Equal(BilliardGameState.Suit.solid, state.players[1].suit);
            Assert.Equal(BilliardGameState.Status._1turn, state.status);
            Assert.Contains(R.GetString(R.String.LOCAL_FIRST_BALL_SUNK_STRIPED), hall.Game.Screen);

            // Ann's cue ball hits a solid first: a foul, Bob has the ball in hand.
            hall.Set(0, 0f, 0f, 1, -0.5f, 0f);
            hall.Shoot("Ann", -1f, 0f, 0.5f);
            state = hall.State;
            Assert.Equal(BilliardGameState.Status._2turn, state.status);
            Assert.True(state.isBallInHand);
            Assert.Contains(R.GetString(R.String.LOCAL_OPPONENTS_BALL_HIT_AS_FIRST_BALL), hall.Game.Screen);

            // Bob sinks the eight-ball before his solids: he loses, Ann wins, and the result goes to the scores service.
            hall.PlaceWhite("Bob", 0.819f, 0.2503f);
            hall.Set(0, 0.819f, 0.2503f, 8, 1.05f, 0.4417f);
            hall.Shoot("Bob", 0.770f, 0.638f, 0.3f);
            state = hall.State;
            Assert.Equal(BilliardGameState.Status.gameOver, state.status);
            Assert.Equal(BilliardGameState.Player.GameResult.win, state.players[0].gameResult);
            Assert.Equal(BilliardGameState.Player.GameResult.loss, state.players[1].gameResult);
            Assert.Contains(R.GetString(R.String.LOCAL_GAME_OVER_LOST), hall.Game.Screen);
            hall.Game.Do("wait 5");
            Assert.Contains(GameServer.Requests, r => r.Path.EndsWith("UpdateScore") && r.Query["Type"] == "eightball");
            Assert.Empty(Engine.Errors);
        }

        // A ball pocketed in the +x +z corner: white, ball and pocket on one line.
        static readonly float[] pot = { 0.819f, 0.2503f, 1.05f, 0.4417f, 0.770f, 0.638f, 0.3f };

        [Fact]
        public void ThreeballCountsShotsAndTheFewerWin()
        {
            var hall = new Hall();
            hall.Start(BilliardGameState.GameType.threeball);
            hall.PlaceWhite("Ann", pot[0], pot[1]);
            foreach (int ball in new[] { 1, 2, 3 })
            {
                hall.Set(0, pot[0], pot[1], ball, pot[2], pot[3]);
                hall.Shoot("Ann", pot[4], pot[5], pot[6]);
            }
            BilliardGameState state = hall.State;
            Assert.Equal(BilliardGameState.Status._2turn, state.status);
            Assert.Equal(3, state.players[0].threeballShotCount);

            // Bob's turn runs out: 20 shots are added, his half and the game are over.
            hall.Op("Bob", BilliardClientOperation.endTurnForTimeout);
            state = hall.State;
            Assert.Equal(BilliardGameState.Status.gameOver, state.status);
            Assert.Equal(21, state.players[1].threeballShotCount);
            Assert.Equal(BilliardGameState.Player.GameResult.win, state.players[0].gameResult);
            Assert.Equal(BilliardGameState.Player.GameResult.loss, state.players[1].gameResult);
            Assert.Empty(Engine.Errors);
        }
    
        [Fact]
        public void FoulsTheBreakAndTheLastBall()
        {
            var hall = new Hall();
            hall.Start(BilliardGameState.GameType.eightball);
            // The eight-ball pocketed on the break: the break is repeated.
            hall.Shot("Ann", 1, 8);
            BilliardGameState state = hall.State;
            Assert.Equal(BilliardGameState.Status._1breakshot, state.status);
            Assert.False(state.balls[8].IsSunk());
            // A stripe on the break; then Ann scratches: Bob has the ball in hand.
            hall.Shot("Ann", 1, 9);
            hall.PlaceWhite("Ann", 0.9f, -0.3f);
            hall.Set(0, 0.9f, -0.3f);
            hall.Shoot("Ann", 1f, -0.97f, 0.3f);
            state = hall.State;
            Assert.Equal(BilliardGameState.Status._2turn, state.status);
            Assert.True(state.isBallInHand && state.balls[0].IsSunk());
            Assert.Contains(R.GetString(R.String.LOCAL_SCRATCHED), hall.Game.Screen);
            // Bob pockets his last solids and then the eight-ball: he wins.
            hall.Shot("Bob", 1, 1, 2, 3, 4, 5, 6, 7, 8);
            state = hall.State;
            Assert.Equal(BilliardGameState.Status.gameOver, state.status);
            Assert.Equal(BilliardGameState.Player.GameResult.win, state.players[1].gameResult);
            // The hint to set the force by the cue is told to the player at the cue, and to no opponent.
            var text = new GameTextOutput(new ChatManager(), () => false);
            text.CreateEvent(GameTextOutput.GameEvent.PLEASE_ADJUST_FORCE_BY_TOUCHING_THE_CUE);
            text.PrintRemoteEventMessage(GameTextOutput.GameEvent.PLEASE_ADJUST_FORCE_BY_TOUCHING_THE_CUE);
            hall.Game.Do("wait 1");
            Assert.Single(Regex.Matches(hall.Game.Screen, Regex.Escape(R.GetString(R.String.PLEASE_ADJUST_FORCE_BY_TOUCHING_CUE_STICK))));
            Assert.Empty(Engine.Errors);
        }

        [Fact]
        public void PocketingAnOwnBallThenAnOpponentsKeepsTheTurn()
        {
            var hall = new Hall();
            hall.Start(BilliardGameState.GameType.eightball);
            hall.Shot("Ann", 1, 9);
            hall.Shot("Ann", 10, 10, 1);
            Assert.Equal(BilliardGameState.Status._1turn, hall.State.status);
        }

        [Fact]
        public void RematchRejected()
        {
            var hall = new Hall();
            hall.Start(BilliardGameState.GameType.eightball);
            hall.Op("Ann", BilliardClientOperation.resign);
            hall.Op("Bob", BilliardClientOperation.requestRematch);
            hall.Op("Ann", BilliardClientOperation.rejectRematch);
            Assert.Equal(BilliardGameState.Status.deadGame, hall.State.status);
            Assert.Empty(Engine.Errors);
        }

        [Fact]
        public void APlayerAloneAtTheTableMayResign()
        {
            var hall = new Hall();
            hall.Start(BilliardGameState.GameType.eightball, withBob: false);
            hall.Op("Ann", BilliardClientOperation.resign);
            BilliardGameState state = hall.State;
            Assert.Equal(BilliardGameState.Status.gameOver, state.status);
            Assert.Equal(BilliardGameState.Player.GameResult.forfeit, state.players[0].gameResult);
            Assert.Empty(Engine.Errors);
        }

        [Fact]
        public void RailsPocketsAndBallContacts()
        {
            var hall = new Hall();
            hall.Start(BilliardGameState.GameType.eightball, withBob: false);
            hall.PlaceWhite("Ann", 0.6f, 0f);
            // The white ball hit straight into the 9 stops and the 9 runs on; off the rail it comes back and hits the
            // white ball away.
            hall.Set(0, 0.6f, 0f, 9, 0.6f, 0.2f);
            hall.Shoot("Ann", 0f, 1f, 0.25f);
            Transform root = hall.Table.GetRootGameObject().transform;
            Vector3 white = root.InverseTransformPoint(hall.Table.GetBallPosition(0)), nine = root.InverseTransformPoint(hall.Table.GetBallPosition(9));
            Assert.InRange(nine.z, 0.19f, 0.21f);
            Assert.InRange(white.z, -0.6f, -0.3f);
            Assert.Equal(new[] { "Ann" }, hall.State.players.Select(p => p.name));
            Assert.Empty(Engine.Errors);
        }

        [Fact]
        public void BallPositionsSurviveACommaDecimalLocale()
        {
            // A player whose machine writes decimals with a comma (German, French...): the ball placed stays where it was put.
            CultureInfo culture = CultureInfo.CurrentCulture;
            var comma = (CultureInfo)CultureInfo.InvariantCulture.Clone();
            comma.NumberFormat.NumberDecimalSeparator = ",";
            CultureInfo.CurrentCulture = comma;
            try
            {
                var hall = new Hall();
                hall.Start(BilliardGameState.GameType.eightball, withBob: false);
                hall.PlaceWhite("Ann", 0.8f, 0.25f);
                Vector3 white = hall.State.balls[0].localPosition;
                Assert.InRange(white.x, 0.79f, 0.81f);
                Assert.InRange(white.z, 0.24f, 0.26f);
                // A client writing decimals with a dot reads the same time of the last change.
                string json = (string)PhotonNetwork.room.customProperties["billiardGame1"];
                double sent = hall.State.lastUpdatedTime;
                Assert.NotEqual(System.Math.Floor(sent), sent);
                CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
                Assert.Equal(sent, BilliardGameState.FromJson(json).lastUpdatedTime);
                Assert.Empty(Engine.Errors);
            }
            finally
            {
                CultureInfo.CurrentCulture = culture;
            }
        }
    }
}
