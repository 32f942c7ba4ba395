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

        /// <summary>Pin Drop's lane, played as the Player joins it. The avatar does not walk by itself: where the game sends
        /// it, the test arrives for it (the arrival callbacks a walk ends with); the BOWL button is pressed through the avatar's GUI
        /// callback, as the avatar's input handling hands it on; the pins a throw knocks down are tipped by the test.</summary>
        class Lane
        {
            public readonly Game Game = new Game("pindrop");
            public readonly Interactor Activator = GameObject.Find("BowlingLanes/LaneActivator_1/LaneActivator").GetComponent<Interactor>();
            public readonly BowlingBallController Ball = GameObject.Find("ball_1").GetComponent<BowlingBallController>();
            public readonly BowlingPinsSetter Setter = GameObject.Find("BowlingLanes/LaneActivator_1/PinSetter_1").GetComponent<BowlingPinsSetter>();
            public SurrealNavAgent Me { get { return Hotspot.hotSunavi; } }

            public Lane()
            {
                Game.Do("wait 60");
                Me.bIsNavigatable = false;
                Setter.PinGroup.GetComponent<Player.PinDeck>().enabled = false;
            }

            public bool Until(Func<bool> done, int frames = 1500)
            {
                for (int i = 0; i < frames && !done(); i++) Game.Do("wait 1");
                return done();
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

            /// <summary>One throw: the avatar reaches the ball machine, picks the ball up, reaches the foul line, BOWL is
            /// pressed, the ball rolls and the given pins fall; returns when the pin setter has set the pins again.</summary>
            public void Throw(params int[] pins)
            {
                Assert.True(Until(() => Setter.currentPinSetterCommand == BowlingPinsSetter.PinSetterCommand.SetStandingPins
                    && Ball.ballState == BowlingBallController.BowlingBallState.ReadyForPickup && !Me.IsInGameControlState("pickupball")));
                Activator.OnInteractorArrival(Me);
                Assert.True(Until(() => Ball.transform.parent != null));
                Ball.ArrivedAtBowlingLocation(Me);
                Vector2 bowl = Vector2.zero;
                Assert.True(Until(() => (bowl = BowlButton()) != Vector2.zero));
                PointingInput opi = Surreal.opi;
                opi.AddEvent(PointingInput.EventDown, new Vector2(bowl.x, Screen.height - bowl.y));
                Me.guiCallback(opi);
                opi.AddEvent(PointingInput.EventUp, new Vector2(bowl.x, Screen.height - bowl.y));
                Me.guiCallback(opi);
                Assert.True(Until(() => Ball.ballState == BowlingBallController.BowlingBallState.Rolling));
                foreach (int pin in pins)
                    Setter.PinGroup.Find("pin_" + pin).rotation = Quaternion.Euler(90f, 0f, 0f);
                Assert.True(Until(() => Setter.currentPinSetterCommand == BowlingPinsSetter.PinSetterCommand.LiftStandingPins));
                Assert.True(Until(() => Setter.currentPinSetterCommand == BowlingPinsSetter.PinSetterCommand.SetStandingPins));
            }

            // The BOWL button: the bowling atlas's 133-pixel square slice, drawn at the screen's density.
            Vector2 BowlButton()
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
            var score = new BowlingScoreCard("LaneActivator_1", "tester1", "").bowlingScores["tester1"];
            foreach (int count in counts)
                score.AddRoll(new BowlingScoreCard.Roll(score.rolls.Count == 0 ? 0 : score.rolls[score.rolls.Count - 1].iFramePosition)
                    { iKnockedPins = Enumerable.Range(0, count).ToList() });
            return score;
        }

        [Fact]
        public void PerfectGameScores300AndEndsAfterTwelveStrikes()
        {
            var score = Rolled(10, 10, 10, 10, 10, 10, 10, 10, 10, 10, 10);
            Assert.False(score.IsGameComplete());
            score = Rolled(10, 10, 10, 10, 10, 10, 10, 10, 10, 10, 10, 10);
            Assert.True(score.IsGameComplete());
            Assert.Equal(300, score.Score().Sum());
        }

        [Fact]
        public void AllSparesScore150WithOneBonusBall()
        {
            var score = Rolled(Enumerable.Repeat(5, 21).ToArray());
            Assert.True(score.IsGameComplete());
            Assert.Equal(Enumerable.Repeat(15, 10), score.Score());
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
            lane.Throw(0, 1, 2, 3, 4, 5, 6);
            Assert.Equal(new[] { false, false, false, false, false, false, false, true, true, true }, lane.Setter.PinGroup.Cast<Transform>().Select(pin => pin.gameObject.activeSelf));
            lane.Throw(7, 8, 9);
            lane.Throw(0, 1, 2, 3, 4);
            lane.Game.Do("wait 20");

            Assert.Contains("Label \"You bowled 272, play again?\"", lane.Game.Screen);
            Assert.Matches("Label \"X\"(.|\n)*Label \"7\"(.|\n)*Label \"/\"(.|\n)*Label \"5\"(.|\n)*Label \"272\"", lane.Game.Screen);
            Assert.Contains(GameServer.Requests, r => r.Path.EndsWith("/UpdateScore") && r.Query["Game"] == "bowling" && r.Query["Type"] == "nobumpers"
                && r.Query["PlayersJson"].Contains("\"Avatar\":\"tester1\",\"score\":272"));
            var board = GameObject.Find("HighScores_bowling_nobumpers").transform;
            Assert.True(lane.Until(() => board.Find("ListTextHilite_Score").GetComponent<TextMesh>().text == "272"));
            Assert.Equal("TESTER1", board.Find("ListTextHilite_Name").GetComponent<TextMesh>().text);
            Assert.Empty(Engine.Errors);
        }

    }
}
