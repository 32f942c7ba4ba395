using System;
using System.Linq;
using System.Text.RegularExpressions;
using UnityEngine;
using Xunit;
using Xunit.Abstractions;

namespace Program.Tests
{
    public class BowlingTests
    {
        readonly ITestOutputHelper output;
        public BowlingTests(ITestOutputHelper output) { this.output = output; }

        /// <summary>Pin Drop's lane, played as the Player joins it: the avatar walks where the game sends it; the pins a throw
        /// knocks down are tipped by the test.</summary>
        class Lane
        {
            public readonly Game Game = new Game("pindrop");
            public readonly Interactor Activator = GameObject.Find("BowlingLanes/LaneActivator_1/LaneActivator").GetComponent<Interactor>();
            public readonly BowlingBallController Ball = GameObject.Find("ball_1").GetComponent<BowlingBallController>();
            public readonly BowlingPinsSetter Setter = GameObject.Find("BowlingLanes/LaneActivator_1/PinSetter_1").GetComponent<BowlingPinsSetter>();

            public Lane()
            {
                Game.Do("wait 60");
                Setter.PinGroup.GetComponent<Player.PinDeck>().enabled = false;
            }

            /// <summary>A click on the lane (as the avatar's input hands it to the lane's Interactor) and the game mode chosen.</summary>
            public void StartGame(string mode = "Bumpers Off")
            {
                Activator.OnClick(null);
                Game.Do("wait 30");
                Assert.Equal("", Game.Do("click " + mode));
                Game.Do("wait 30");
                Game.Do("click OK");
            }

            /// <summary>One throw: the avatar walks to the ball machine, picks the ball up, walks to the foul line, BOWL is
            /// pressed, the ball rolls and the given pins fall; returns when the pin setter has set the pins again.</summary>
            public void Throw(params int[] pins)
            {
                Vector2 bowl = Vector2.zero;
                Assert.True(Game.Until(() => (bowl = BowlButton()) != Vector2.zero));
                Game.Do("tap " + bowl.x + " " + bowl.y);
                Roll(pins);
            }

            /// <summary>A throw by another player at this lane as this client sees it: his throw move arrives (with his ball's
            /// settings, the ball at the spot he aimed from), his avatar's throw clip lets the ball go, the given pins fall;
            /// returns when the pin setter has set the pins again.</summary>
            public void RemoteThrow(PhotonPlayer remote, params int[] pins)
            {
                Assert.True(Game.Until(() => Setter.currentPinSetterCommand == BowlingPinsSetter.PinSetterCommand.SetStandingPins
                    && Ball.ballState == BowlingBallController.BowlingBallState.ReadyForPickup));
                ExitGames.Client.Photon.Hashtable settings = Ball.GetBallParameters();
                settings[(int)BowlingBallController.BallParameters.position] = settings[(int)BowlingBallController.BallParameters.lastaimposition] = Ball.LastAimPosition;
                Hotspot.Router.ReceiveRpc("BowlingMoveBroadcast", remote, remote.name, (int)SurrealNavAgent.BowlingMove.bowling_throw1, "/ball_1", settings);
                GameObject.Find("/Avatars/" + remote.name).GetComponent<SurrealNavAgent>().ReleaseBowlingBall();
                Roll(pins);
            }

            void Roll(int[] pins)
            {
                Assert.True(Game.Until(() => Ball.ballState == BowlingBallController.BowlingBallState.Rolling));
                foreach (int pin in pins)
                    Setter.PinGroup.Find("pin_" + pin).rotation = Quaternion.Euler(90f, 0f, 0f);
                PinsSet();
            }

            /// <summary>Waits for the pin setter's cycle: the standing pins lifted, then set again.</summary>
            public void PinsSet()
            {
                Assert.True(Game.Until(() => Setter.currentPinSetterCommand == BowlingPinsSetter.PinSetterCommand.LiftStandingPins));
                Assert.True(Game.Until(() => Setter.currentPinSetterCommand == BowlingPinsSetter.PinSetterCommand.SetStandingPins));
            }

            // The BOWL button: the bowling atlas's 133-pixel square slice, drawn at the screen's density.
            public Vector2 BowlButton()
            {
                int size = Mathf.RoundToInt(133 * Slice.GetScaleFactor());
                Match m = Regex.Match(Game.Screen, "Image \"bowling_ui_map\" \\((\\d+),(\\d+)," + size + "," + size + "\\)");
                return m.Success ? new Vector2(int.Parse(m.Groups[1].Value) + size / 2, int.Parse(m.Groups[2].Value) + size / 2) : Vector2.zero;
            }
        }

        /// <summary>Rolls a player's pin counts onto a score card as the pin setter does after each sweep (a new roll carries
        /// the frame position of the roll before it).</summary>
        static BowlingScoreCard.BowlingScore Rolled(params int[] counts)
        {
            return Rolled(new BowlingScoreCard("LaneActivator_1", "tester1", "").bowlingScores["tester1"], counts);
        }

        static BowlingScoreCard.BowlingScore Rolled(BowlingScoreCard.BowlingScore score, params int[] counts)
        {
            foreach (int count in counts)
                score.AddRoll(new BowlingScoreCard.Roll(score.rolls.Count == 0 ? 0 : score.rolls[score.rolls.Count - 1].iFramePosition)
                    { iKnockedPins = Enumerable.Range(0, count).ToList() });
            return score;
        }

        [Fact]
        public void TenPinsAfterAGutterBallAreASpare()
        {
            var score = Rolled(0, 10, 3, 4);
            Assert.Equal(1, score.iCurrentFrame);
            Assert.Equal(new[] { 13, 7 }, score.Score().Take(2));
        }

        [Fact]
        public void TenthFrameGivesExtraBallsOnlyForAStrikeOrSpare()
        {
            int[] nineOpen = Enumerable.Repeat(0, 18).ToArray();
            Assert.True(Rolled(nineOpen.Concat(new[] { 3, 4 }).ToArray()).IsGameComplete());
            Assert.False(Rolled(nineOpen.Concat(new[] { 7, 3 }).ToArray()).IsGameComplete());
            Assert.True(Rolled(nineOpen.Concat(new[] { 7, 3, 5 }).ToArray()).IsGameComplete());
            Assert.False(Rolled(nineOpen.Concat(new[] { 10, 10 }).ToArray()).IsGameComplete());
            var strikeOut = Rolled(nineOpen.Concat(new[] { 10, 10, 10 }).ToArray());
            Assert.True(strikeOut.IsGameComplete());
            Assert.Equal(30, strikeOut.Score()[9]);
            int[] strikeInTheNinth = Enumerable.Repeat(0, 16).Concat(new[] { 10 }).ToArray();
            Assert.False(Rolled(strikeInTheNinth.Concat(new[] { 7, 3 }).ToArray()).IsGameComplete());
            var spareAfterAStrike = Rolled(strikeInTheNinth.Concat(new[] { 7, 3, 5 }).ToArray());
            Assert.True(spareAfterAStrike.IsGameComplete());
            Assert.Equal(new[] { 20, 15 }, spareAfterAStrike.Score().Skip(8));
        }

        [Fact]
        public void BowlAGameAlone()
        {
            var lane = new Lane();
            Assert.Contains("[Pin Drop] To start a game, CLICK on one of the bowl machines.", lane.Game.Screen);
            lane.StartGame();
            for (int frame = 0; frame < 9; frame++)
            {
                lane.Throw(0, 1, 2, 3, 4, 5, 6, 7, 8, 9);
                Assert.True(lane.Setter.PinGroup.Cast<Transform>().All(pin => pin.gameObject.activeSelf && !pin.GetComponent<BowlingPinController>().PinDropped()));
            }
            // the 10th frame: a strike, then 6 leave the other 4 standing for the third ball, which takes them (a spare)
            lane.Throw(0, 1, 2, 3, 4, 5, 6, 7, 8, 9);
            lane.Throw(0, 1, 2, 3, 4, 5);
            Assert.Equal(new[] { false, false, false, false, false, false, true, true, true, true }, lane.Setter.PinGroup.Cast<Transform>().Select(pin => pin.gameObject.activeSelf));
            lane.Throw(6, 7, 8, 9);
            lane.Game.Do("wait 20");

            Assert.Contains("Label \"You bowled 286, play again?\"", lane.Game.Screen);
            Assert.Matches("Label \"X\"(.|\n)*Label \"6\"(.|\n)*Label \"/\"(.|\n)*Label \"286\"", lane.Game.Screen);
            // the 10th frame's first ball is drawn a frame (48 pixels) right of the 9th frame's strike, not in its second box
            var boxes = Regex.Matches(lane.Game.Screen, "Label \"X\" \\((\\d+),").Select(m => int.Parse(m.Groups[1].Value)).ToArray();
            Assert.Equal(48, boxes[9] - boxes[8]);
            Assert.Contains(GameServer.Requests, r => r.Path.EndsWith("/UpdateScore") && r.Query["Game"] == "bowling" && r.Query["Type"] == "nobumpers"
                && r.Query["PlayersJson"].Contains("\"Avatar\":\"tester1\",\"score\":286"));
            var board = GameObject.Find("HighScores_bowling_nobumpers").transform;
            Assert.True(lane.Game.Until(() => board.Find("ListTextHilite_Score").GetComponent<TextMesh>().text == "286"));
            Assert.Equal("TESTER1", board.Find("ListTextHilite_Name").GetComponent<TextMesh>().text);
            Assert.Empty(Engine.Errors);
        }

        [Fact]
        public void TheCardDrawsTenAfterAGutterBallAsASpare()
        {
            var lane = new Lane();
            lane.StartGame();
            lane.Throw();
            lane.Throw(0, 1, 2, 3, 4, 5, 6, 7, 8, 9);
            lane.Setter.MyScoreDisplay.GetComponent<Interactor>().OnClick(null);
            lane.Game.Do("wait 1");
            Assert.Matches("Label \"-\"(.|\n)*Label \"/\"", lane.Game.Screen);
            Assert.DoesNotContain("Label \"X\"", lane.Game.Screen);
            Assert.Empty(Engine.Errors);
        }

        // A tap on the lane above the ball (the high lane camera shows both) turns the ball toward the point tapped, its
        // pointer showing the aim.
        [Fact]
        public void ATapOnTheLaneAimsTheBall()
        {
            var lane = new Lane();
            lane.StartGame();
            Assert.True(lane.Game.Until(() => lane.Ball.trMyDirectionPointer.gameObject.activeSelf));
            Vector3 aim = UnityEngine.Object.FindObjectOfType<BowlingUIManager>().CurrentCamera().WorldToScreenPoint(new Vector3(-0.4f, 0f, 12f));
            lane.Game.Do("tap " + aim.x + " " + (Screen.height - aim.y));
            lane.Game.Do("wait 2");
            Assert.InRange(lane.Ball.transform.rotation.eulerAngles.y, 357f, 358.5f);
            Assert.Empty(Engine.Errors);
        }

        // With the bumpers up, a ball hooked to the left that reaches the left bumper stays on the lane, and the hook brings
        // it back to the pins.
        [Fact]
        public void TheBumpersKeepAHookedBallOutOfTheGutter()
        {
            var lane = new Lane();
            lane.StartGame("Bumpers On");
            int w = Mathf.RoundToInt(200 * Slice.GetScaleFactor()), h = Mathf.RoundToInt(194 * Slice.GetScaleFactor());
            Match dial = null;
            Assert.True(lane.Game.Until(() => (dial = Regex.Match(lane.Game.Screen, "Image \"bowling_ui_map\" \\((\\d+),(\\d+)," + w + "," + h + "\\)")).Success));
            lane.Game.Do("tap " + (int.Parse(dial.Groups[1].Value) + 5) + " " + (int.Parse(dial.Groups[2].Value) + 5));   // the most spin to the left
            Assert.Equal(-12f, lane.Ball.Drift);
            lane.Game.Do("wait 30");
            float least = 0f;
            Vector2 bowl = lane.BowlButton();
            lane.Game.Do("tap " + bowl.x + " " + bowl.y);
            Assert.True(lane.Game.Until(() => { least = Mathf.Min(least, lane.Ball.transform.position.x); return lane.Ball.transform.position.z > 19f; }));
            Assert.InRange(least, -0.45f, -0.4f);
            Assert.InRange(lane.Ball.transform.position.x, -0.4f, 0.4f);
            Assert.Empty(Engine.Errors);
        }

        [Fact]
        public void ShopKiosksAnswerThatTheyHaveNothingToSellYet()
        {
            var game = new Game("pindrop");
            GameObject.Find("BallKiosk").GetComponent<Interactor>().OnClick(null);
            game.Do("wait 30");
            Assert.Contains("Label \"Pin Drop Got Balls!\"", game.Screen);
            Assert.Contains("Label \"But, you can't have them yet.  Soon, we promise!\"", game.Screen);
            game.Do("click OK");
            game.Do("wait 30");
            Assert.DoesNotContain("Pin Drop Got Balls!", game.Screen);
            GameObject.Find("ShoeKiosk").GetComponent<Interactor>().OnClick(null);
            game.Do("wait 30");
            Assert.Contains("Label \"But, you can't have them yet.  Really soon, we promise!\"", game.Screen);
            Assert.Empty(Engine.Errors);
        }

        const string Tester2 = "{\"name\":\"tester2\",\"gender\":\"female\",\"role\":\"Player\",\"heritage\":\"base\"}";

        [Fact]
        public void TwoPlayersTakeTurnsAndOneWhoLeavesForfeits()
        {
            var lane = new Lane();
            lane.StartGame();
            PhotonPlayer remote = PhotonNetwork.AddRemotePlayer("tester2");
            remote.SetCustomProperties(new ExitGames.Client.Photon.Hashtable { { "avi", Tester2 } });
            lane.Game.Do("wait 100");

            // tester2 clicks the lane on his client, which asks tester1 to a match; tester1 accepts and tester2's client
            // starts the match on this lane.
            Hotspot.Router.ReceiveRpc("RemoteShowMessageBox", remote, "Bowl with tester2?", "tester2 has invited you to a match.",
                (int)MessageBox.MessageBoxType.Freeform, (int)MessageBox.MessageBoxLevel.Confirm, (int)MessageBox.MessageBoxIcon.Question, "Accept, Reject, Ignore");
            lane.Game.Do("wait 30");
            Assert.Equal("", lane.Game.Do("click Accept"));
            Assert.Contains(PhotonNetwork.SentRpcs, r => r.method == "RemoteShowMessageBoxResponseReceiver" && r.to == remote && (string)r.args[0] == "tester2|tester1" && (int)r.args[1] == 0);
            Hotspot.Router.ReceiveRpc("BowlingMultiplayerGameStart", remote, "/BowlingLanes/LaneActivator_1/PinSetter_1");
            lane.Game.Do("wait 5");
            Assert.Contains("[Pin Drop] You are now playing against tester2.  Good luck!", lane.Game.Screen);

            lane.PinsSet();
            lane.Throw(0, 1, 2, 3, 4, 5, 6, 7, 8, 9);
            Assert.Equal("tester2", lane.Setter.laneScoreCard.CurrentPlayer);
            Assert.Contains("[Pin Drop] tester2's turn.  The game will position your avatar in the sitting area.  tester2 has up to 2 minutes to complete their turn.", lane.Game.Screen);
            lane.RemoteThrow(remote, 0, 1, 2, 3, 4, 5, 6, 7, 8);
            lane.RemoteThrow(remote, 9);
            Assert.Equal(new[] { 9, 1 }, lane.Setter.laneScoreCard.bowlingScores["tester2"].rolls.Select(r => r.iKnockedPins.Count));
            Assert.Equal("tester1", lane.Setter.laneScoreCard.CurrentPlayer);
            Assert.Contains("[Pin Drop] Your turn to bowl! The game is positioning your avatar to pick up the ball.  You will have 2 minutes to complete your turn.", lane.Game.Screen);

            // tester1 bowls again, tester2 leaves; once his 2 minutes are up, tester1 claims the forfeit from the box the
            // timer shows (the timer counts wall-clock time, so the test claims it at once).
            lane.Throw(0, 1, 2, 3, 4, 5, 6, 7, 8, 9);
            PhotonNetwork.RemoveRemotePlayer(remote);
            lane.Game.Do("wait 100");
            lane.Activator.GetComponent<BowlingAlleyActivator>().BowlingMultiPlayerGameEndInitiate("tester2", true);
            lane.Game.Do("wait 100");
            Assert.Contains("[Pin Drop] tester2 has forfeited the game, so you win!  Check the High Scores Board to see if you've made the list.", lane.Game.Screen);
            Assert.False(lane.Activator.GetComponent<BowlingAlleyActivator>().bLaneActivated);
            Assert.Empty(Engine.Errors);
        }

        [Fact]
        public void AMatchReachingThisClientBeforeTheFirstPlayersAvatarStillStartsTheLane()
        {
            var lane = new Lane();
            // tester2's client has started a match against tester1 at this lane; his avatar has not arrived here yet.
            var card = new BowlingScoreCard("LaneActivator_1", "tester2", "tester1") { UpdatedBy = "tester2" };
            PhotonNetwork.room.SetCustomProperties(new ExitGames.Client.Photon.Hashtable { { PhotonNetwork.room.name + ".PinSetter_1", JsonFx.Json.JsonWriter.Serialize(card) } });
            lane.Game.Do("wait 30");
            Assert.True(lane.Activator.GetComponent<BowlingAlleyActivator>().bLaneActivated);
            Assert.NotNull(GameObject.Find("/Avatars/tester1").GetComponent<SurrealNavAgent>().CurrentGameExitHandler);
            Assert.Empty(Engine.Errors);
        }

        [Fact]
        public void TheLoserOfAMatchMayAskForARematch()
        {
            var lane = new Lane();
            PhotonPlayer remote = PhotonNetwork.AddRemotePlayer("tester2");
            remote.SetCustomProperties(new ExitGames.Client.Photon.Hashtable { { "avi", Tester2 } });
            lane.Game.Do("wait 100");
            var card = new BowlingScoreCard("LaneActivator_1", "tester1", "tester2");
            Rolled(card.bowlingScores["tester1"], Enumerable.Repeat(3, 20).ToArray());
            Rolled(card.bowlingScores["tester2"], Enumerable.Repeat(10, 12).ToArray());

            // The pin setter shows the final score when the last ball of the match is counted.
            lane.Setter.MyScoreDisplay.GetComponent<BowlingScoreDisplay>().ShowFinalScore(card, string.Empty);
            lane.Game.Do("wait 30");
            Assert.Contains("Label \"tester2 bowled 300 and you bowled 60.  Ask for a rematch?\"", lane.Game.Screen);
            Assert.Equal("", lane.Game.Do("click Yes"));
            Assert.Contains(PhotonNetwork.SentRpcs, r => r.method == "RemoteShowMessageBox" && r.to == remote && (string)r.args[0] == "Congrats on the win! Rematch?");

            Hotspot.Router.ReceiveRpc("RemoteShowMessageBoxResponseReceiver", remote, "tester1|tester2", 0);
            lane.Game.Do("wait 5");
            Assert.Contains("[Pin Drop] tester2 accepted your challenge!", lane.Game.Screen);
            Assert.Contains(PhotonNetwork.SentRpcs, r => r.method == "BowlingMultiplayerGameStart" && r.to == remote);
            Assert.Empty(Engine.Errors);
        }

        [Fact]
        public void PinSetterCountsRolledBallsOnlyAndLeavesFallenPinsDownForTheSecondBall()
        {
            var lane = new Lane();
            lane.StartGame();
            lane.PinsSet();
            Func<bool[]> standing = () => lane.Setter.PinGroup.Cast<Transform>().Select(pin => pin.gameObject.activeSelf).ToArray();
            Assert.Empty(lane.Setter.laneScoreCard.bowlingScores["tester1"].rolls);
            Assert.All(standing(), Assert.True);

            lane.Throw(0, 1, 2);
            Assert.Equal(new[] { false, false, false, true, true, true, true, true, true, true }, standing());
            Assert.Equal(3, lane.Setter.iDroppedPinsDuringFrame);
            lane.Throw(5);
            Assert.All(standing(), Assert.True);
            Assert.All(lane.Setter.PinGroup.Cast<Transform>(), pin => Assert.False(pin.GetComponent<BowlingPinController>().PinDropped()));
            Assert.Equal(new[] { 3, 1 }, lane.Setter.laneScoreCard.bowlingScores["tester1"].rolls.Select(r => r.iKnockedPins.Count));
            Assert.Equal(new[] { 0, 1 }, lane.Setter.laneScoreCard.bowlingScores["tester1"].rolls.Select(r => r.iFramePosition));
            Assert.Equal(0, lane.Setter.iDroppedPinsDuringFrame);
            Assert.Empty(Engine.Errors);
        }
    }
}
