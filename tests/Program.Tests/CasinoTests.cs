/*
 * Runs the casino scene and checks its dealers' animation: one test samples each dealer's Animator
 * over many waits to see that moves vary and come back to idle, and the other calls each dealer
 * script's private random pick through reflection to see which moves it can return.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;
using Xunit;

namespace Program.Tests
{
    public class CasinoTests
    {
        /// <summary>
        /// Each table's dealer is found as "Avatars/&lt;game&gt;dealer1".
        /// </summary>
        static Animator Dealer(string game) { return GameObject.Find("Avatars/" + game + "dealer1").GetComponent<Animator>(); }

        [Fact]
        public void DealersCycleTheirMovesBetweenIdles()
        {
            var game = new Game("casino");
            // The code seeds Random from the clock (dealers, NPC casting), so the run is long enough for several picks.
            game.Do("wait 100");
            var moves = new Dictionary<string, HashSet<int>> { { "blackjack", new HashSet<int>() }, { "roulette", new HashSet<int>() } };
            var idle = new Dictionary<string, HashSet<bool>> { { "blackjack", new HashSet<bool>() }, { "roulette", new HashSet<bool>() } };
            for (int i = 0; i < 200; i++)
            {
                game.Do("wait 25");
                foreach (string table in moves.Keys)
                {
                    // The Animator integer named after the table holds the dealer's current move;
                    // only values above 100 count as picked moves below.
                    moves[table].Add(Dealer(table).GetInteger(table));
                    idle[table].Add(Dealer(table).GetCurrentAnimatorStateInfo(0).IsTag(table + "dealer_idle"));
                }
            }
            // Each dealer picks a move of its table's game every 5 to 14 seconds (about ten in 100 s), plays it and is back at its idle.
            Assert.All(moves.Values, m => Assert.True(m.Count(move => move > 100) > 1));
            // A count of 2 means the dealer was seen both in and out of its idle state.
            Assert.All(idle.Values, states => Assert.Equal(2, states.Count));
            // The poker dealer's move value is expected to stay at 100.
            Assert.Equal(100, Dealer("poker").GetInteger("poker"));
            Assert.Empty(Engine.Errors);
        }

        [Fact]
        public void RandomDealerMovesIncludeTheLastOne()
        {
            var game = new Game("casino");
            game.Do("wait 100");
            foreach (Type dealer in new[] { typeof(BlackJackDealer), typeof(RouletteDealer) })
            {
                var script = (MonoBehaviour)UnityEngine.Object.FindObjectOfType(dealer);
                MethodInfo pick = dealer.GetMethod("GetDealersRandomChoice", BindingFlags.Instance | BindingFlags.NonPublic);
                // 400 calls, reduced to the distinct moves in ascending order.
                var picked = Enumerable.Range(0, 400).Select(i => (int)pick.Invoke(script, null)).Distinct().OrderBy(m => m);
                Type dealing = dealer.GetNestedType("Dealing");
                // Every nonzero Dealing value, the highest included, must have been picked at
                // least once.
                Assert.Equal(Enum.GetValues(dealing).Cast<int>().Where(m => m != 0).OrderBy(m => m), picked);
            }
        }
    }
}
