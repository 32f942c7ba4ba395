/*
 * Plays the bar scene through the Game driver: the player sits at the first stool, opens the
 * bartender's menu and orders drinks by tapping screen coordinates read from the rendered screen
 * text, while the test server records requests and holds the user's Reals. Each test builds its
 * own Bar, which waits for the player's avatar and the bartender before anything is tapped. The
 * tests then check purchase prompts, drinks parented to the avatar's hand bones, put-down
 * placement, bartender expressions and props, and that no engine errors were logged.
 */
using System;
using System.Linq;
using System.Text.RegularExpressions;
using UnityEngine;
using Xunit;

namespace Program.Tests
{
    public class BarTests
    {
        /// <summary>The bar as the Player joins it, with the bartender cast behind the counter. The navigation stand-in does not
        /// walk avatars yet, so the player's avatar is in the code's non-navigating mode: it is put straight where it is sent.</summary>
        class Bar
        {
            /// <summary>
            /// Field initializers run in declaration order, so the game and its scene exist before
            /// Counter is looked up by its absolute path.
            /// </summary>
            public readonly Game Game = new Game("whitecaps");
            public SurrealNavAgent Me { get { return Hotspot.hotSunavi; } }
            public Bartender Bartender { get { return UnityEngine.Object.FindObjectOfType<Bartender>(); } }
            public readonly Transform Counter = GameObject.Find("/LocationManager/whitecaps_colliders/barset_1/bar_table_000").transform;

            public Bar()
            {
                // Me is null until the avatar exists, so the flag on the next line can only be set
                // after this wait has succeeded.
                Assert.True(Game.Until(() => Me != null && Me.bInitialized && Bartender != null));
                Me.bIsNavigatingMode = false;
                // Lets the scene settle for 200 frames before any tap.
                Game.Do("wait 200");
            }

            /// <summary>The player clicks the first stool, sits on it and opens the bartender's menu.</summary>
            public void SitDown()
            {
                // Fixed screen point of the first stool; sitting down is confirmed by the
                // bartender's name label appearing.
                Game.Do("tap 471 620");
                Assert.True(Game.Until(() => Game.Screen.Contains("Label \"barry1(NPC)\"")));
                OpenMenu();
            }

            /// <summary>Taps the corner menu's frame (it blinks between its two textures for a while after opening).</summary>
            public void OpenMenu()
            {
                // Group 1 is the optional "Selected" suffix, so groups 2, 3 and 4 are the frame's
                // x, y and width.
                Match corner = Regex.Match(Game.Screen, "Image \"SurrealMenuFrameCorner(Selected)?\" \\((\\d+),(\\d+),(\\d+),");
                // Taps the horizontal middle of the corner, 32 pixels below its top: a corner at
                // (100,200) with width 64 is tapped at 132 232.
                Game.Do("tap " + (int.Parse(corner.Groups[2].Value) + int.Parse(corner.Groups[4].Value) / 2) + " " + (int.Parse(corner.Groups[3].Value) + 32));
                Game.Do("wait 50");
            }

            /// <summary>Taps a drink in the open menu: its icons are the bartender's martini, beer and whiskey, in that order.</summary>
            public void Order(int drink)
            {
                // Matches are in screen order, so the drink index picks the icon; an index past
                // the last match throws.
                MatchCollection icons = Regex.Matches(Game.Screen, "Button \"#\\d+\" \\((\\d+),(\\d+),64,64\\)");
                // Taps the centre of the 64 by 64 icon: an icon at (300,400) is tapped at 332 432.
                Game.Do("tap " + (int.Parse(icons[drink].Groups[1].Value) + 32) + " " + (int.Parse(icons[drink].Groups[2].Value) + 32));
            }

            public DrinkObject[] Drinks { get { return UnityEngine.Object.FindObjectsOfType<DrinkObject>(); } }
        }

        /// <summary>
        /// Indexes into the menu's icons as Order expects.
        /// </summary>
        const int Martini = 0, Beer = 1, Whiskey = 2;

        [Fact]
        public void OrderADrinkRefusedUnpaidThenServedPickedUpAndPutDown()
        {
            // The test user starts without enough Reals, so the first beer must be refused.
            var bar = new Bar();
            bar.SitDown();
            Assert.Contains("Label \"[Bartender] Select a drink from the menu.  CLICK on my avatar if you don't see it.\"", bar.Game.Screen);
            bar.Order(Beer);
            Assert.True(bar.Game.Until(() => bar.Game.Screen.Contains("Label \"Let's Get Reals\"")));
            bar.Game.Do("wait 30");
            Assert.Contains("Label \"You need more Reals to complete this purchase\"", bar.Game.Screen);
            Assert.Contains("Label \"Buy More Reals\"", bar.Game.Screen);
            // The refusal still came from the server: a debit for the beer SKU was asked for.
            Assert.Contains(GameServer.Requests, r => r.Path.EndsWith("/DebitUserBySKU") && r.Form["SKUName"] == "beer");
            bar.Game.Do("click Cancel");
            bar.Game.Do("wait 30");
            // Cancelling the purchase prompt leaves no drink in the scene.
            Assert.Empty(bar.Drinks);

            GameServer.Credit(global::Player.Scenes.TestUser, 100);
            bar.OpenMenu();
            bar.Order(Beer);
            Transform hand = bar.Me.GetComponent<Animator>().GetBoneTransform(HumanBodyBones.RightHand);
            // After the credit the same order is served: exactly one drink, held by the avatar's
            // right-hand bone.
            Assert.True(bar.Game.Until(() => bar.Drinks.Length == 1 && bar.Drinks[0].transform.parent == hand));
            DrinkObject beer = bar.Drinks[0];
            Assert.Equal("tester1_DrinkObject_beer1_000", beer.name);
            Assert.Equal(SurrealNavAgent.HoldingPoseStates.holding_drink_right, bar.Me.HoldingPoseState);
            // Serving the drink also reports a score for the bar game.
            Assert.Contains(GameServer.Requests, r => r.Path.EndsWith("/UpdateScore") && r.Query["Game"] == "bar" && r.Query["Type"] == "beerchamp");

            // Clicking the counter next to you sets the drink down on it.
            Vector3 spot = bar.Counter.position + new Vector3(0.3f, 0f, -0.2f);
            // The spot is 0.3 units along x and 0.2 back along z from the counter's pivot, in
            // world space.
            bar.Me.DrinkInHand(true).PutDrinkObjectDown(bar.Counter, spot);
            Assert.Null(beer.transform.parent);
            // The drink is unparented and rests on the counter: its y is the collider's top plus
            // half the drink's height, compared to three decimal places.
            Assert.Equal(bar.Counter.GetComponent<Collider>().bounds.max.y + beer.GetComponent<Renderer>().bounds.extents.y, beer.transform.position.y, 3);
            Assert.Equal(0, bar.Me.GetComponent<Animator>().GetInteger("righthandhold"));
            Assert.Empty(Engine.Errors);
        }

        [Fact]
        public void BuyMoreRealsAsksForAPurchaseInsteadOfChargingAgain()
        {
            var bar = new Bar();
            bar.SitDown();
            bar.Order(Martini);
            Assert.True(bar.Game.Until(() => bar.Game.Screen.Contains("Label \"Buy More Reals\"")));
            bar.Game.Do("wait 30");
            bar.Game.Do("click Buy More Reals");
            bar.Game.Do("wait 60");
            // Buying more Reals must not send a second debit, only ask for a purchase token.
            Assert.Single(GameServer.Requests, r => r.Path.EndsWith("/DebitUserBySKU"));
            Assert.Contains(GameServer.Requests, r => r.Path.EndsWith("/GetPurchaseToken"));
            Assert.Empty(bar.Drinks);
            Assert.Empty(Engine.Errors);
        }

        [Fact]
        public void ASecondOrderWaitsForTheFirstDrink()
        {
            var bar = new Bar();
            GameServer.Credit(global::Player.Scenes.TestUser, 100);
            bar.SitDown();
            bar.Order(Beer);
            bar.OpenMenu();
            bar.Order(Whiskey);
            // Both orders are eventually served while the first is still held, one drink per hand
            // bone.
            Assert.True(bar.Game.Until(() => bar.Drinks.Length == 2 && bar.Drinks.All(d => d.transform.parent != null && d.transform.parent.name.EndsWith("Hand"))));
            Assert.Equal("RightHand", bar.Drinks.Single(d => d.name == "tester1_DrinkObject_beer1_000").transform.parent.name);
            Assert.Equal("LeftHand", bar.Drinks.Single(d => d.name == "tester1_DrinkObject_whiskey1_001").transform.parent.name);
            Assert.Empty(Engine.Errors);
        }

        [Fact]
        public void ABarWithoutItsBartenderPutsItsPropsAwayWhileTheStaffedBarShowsThem()
        {
            var bar = new Bar();
            Transform colliders = GameObject.Find("/LocationManager/whitecaps_colliders").transform;
            // The second bar set has no bartender, so its props are inactive while the staffed
            // first set shows them.
            Assert.False(colliders.Find("barset_2/bartender_props").gameObject.activeSelf);
            Assert.True(colliders.Find("barset_1/bartender_props").gameObject.activeSelf);
            Assert.Empty(Engine.Errors);
        }

        [Fact]
        public void TheBartenderFinishesHisExpressionBeforePouring()
        {
            var bar = new Bar();
            bar.SitDown();
            bar.Order(Beer);
            Assert.True(bar.Game.Until(() => bar.Game.Screen.Contains("Label \"Cancel\"")));
            bar.Game.Do("wait 30");
            bar.Game.Do("click Cancel");
            bar.Game.Do("wait 30");
            Animator bartender = bar.Bartender.GetComponent<Animator>();
            // After the cancelled order the bartender is left in the long-wait idle expression.
            Assert.Equal((int)SurrealNavAgent.IdleExpressions.idle_longwait, bartender.GetInteger("idleexpressions"));

            GameServer.Credit(global::Player.Scenes.TestUser, 100);
            bar.OpenMenu();
            bar.Order(Beer);
            // Stops at whichever comes first, a drink appearing or the expression returning to 0.
            Assert.True(bar.Game.Until(() => bar.Drinks.Length == 1 || bartender.GetInteger("idleexpressions") == 0));
            // No drink yet means the expression ended first; the next wait then requires the drink
            // to be served.
            Assert.Empty(bar.Drinks);
            Assert.True(bar.Game.Until(() => bar.Drinks.Length == 1));
            Assert.Empty(Engine.Errors);
        }
    }
}
