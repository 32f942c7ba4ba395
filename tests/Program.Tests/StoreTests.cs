using System.Linq;
using System.Text.RegularExpressions;
using UnityEngine;
using Xunit;

namespace Program.Tests
{
    public class StoreTests
    {
        /// <summary>The images of that name the last frame drew, as rects.</summary>
        static Rect[] Images(Game game, string name)
        {
            return Regex.Matches(game.Screen, "Image \"" + name + "\" \\((-?\\d+),(-?\\d+),(\\d+),(\\d+)\\)")
                .Select(m => new Rect(float.Parse(m.Groups[1].Value), float.Parse(m.Groups[2].Value), float.Parse(m.Groups[3].Value), float.Parse(m.Groups[4].Value))).ToArray();
        }

        static string Tap(Rect r, float dx = 0f) { return "tap " + (r.center.x + dx) + " " + r.center.y; }

        /// <summary>The star walked up to a display: its click handler opens the rack.</summary>
        static void Browse(Game game, string display)
        {
            GameObject.Find(display).GetComponent<Interactor>().OnClick(null);
            game.Do("wait 30");
        }

        /// <summary>The clothing store, its rack of tops open.</summary>
        static Game AtTheTopRack()
        {
            var game = new Game("storebristolfashion");
            game.Do("wait 50");
            Browse(game, "TopRack");
            return game;
        }

        static Material Worn(string path) { return Surreal.FindChild(Surreal.Star.go, path).GetComponent<Renderer>().sharedMaterial; }

        static bool Wears(string path) { GameObject go = Surreal.FindChild(Surreal.Star.go, path); return go != null && go.activeSelf; }

        [Fact]
        public void ClothingStoreTriesOnBuysAndPutsOn()
        {
            Game game = AtTheTopRack();
            // The swatch left of the centre one (the first colour) is the item's pattern; TRY (the last atlas button) shows it.
            Rect first = Images(game, "white").OrderByDescending(r => r.width).First();
            game.Do(Tap(first, -first.width / 2f - 5f));
            game.Do(Tap(Images(game, "StoreAtlas").Last()));
            game.Do("wait 30");
            Assert.True(Wears("clothing/top2"));
            Assert.False(Wears("clothing/top1"));
            Assert.Equal("stripes", Worn("clothing/top2").GetTexture("_Detail").name);

            // Buying (the corner's second button while trying on) is refused: the account holds no Reals.
            game.Do(Tap(Images(game, "LeftCornerAtlas")[1]));
            game.Do("wait 30");
            Assert.Contains("Label \"Let's Get Reals\"", game.Screen);
            game.Do("click Cancel");

            // Credited, bought from the rack and put on.
            GameServer.Credit(global::Player.Scenes.AvatarPlayerName, 100);
            Browse(game, "TopRack");
            Assert.False(Wears("clothing/top2"));   // the try-on is over
            game.Do(Tap(Images(game, "StoreAtlas").Reverse().Skip(1).First()));
            game.Do("wait 30");
            Assert.Contains("Label \"Put It On?\"", game.Screen);
            game.Do("click Yes");
            game.Do("wait 30");
            Assert.True(Wears("clothing/top2"));
            Assert.Equal("stripes", Worn("clothing/top2").GetTexture("_Detail").name);
            Assert.Contains(GameServer.Requests, r => r.Path.EndsWith("DebitUserBySKU") && r.Form["SKUName"] == "clothing_male_top2");
            Assert.Empty(Engine.Errors);
        }

        [Fact]
        public void PatternNamedWithAHashIsWoven()
        {
            Game game = AtTheTopRack();
            // The next item (right of the selected one), the Tee: white, or the pattern "flowers#2".
            Rect item = Images(game, "thumb_selected").OrderByDescending(r => r.width).First();
            game.Do(Tap(item, item.width / 2f + 20f));
            Rect first = Images(game, "white").OrderByDescending(r => r.width).First();
            game.Do(Tap(first, first.width / 2f + 5f));
            game.Do(Tap(Images(game, "StoreAtlas").Last()));
            game.Do("wait 30");
            Assert.Equal("flowers", Worn("clothing/top3").GetTexture("_Detail").name);
            Assert.Empty(Engine.Errors);
        }

        [Fact]
        public void BuyMoreRealsBuysReals()
        {
            Game game = AtTheTopRack();
            game.Do(Tap(Images(game, "StoreAtlas").Reverse().Skip(1).First()));
            game.Do("wait 30");
            game.Do("click Buy More Reals");
            game.Do("wait 30");
            Assert.Single(GameServer.Requests, r => r.Path.EndsWith("DebitUserBySKU"));
            Assert.Contains(GameServer.Requests, r => r.Path.EndsWith("GetPurchaseToken"));
            Assert.Empty(Engine.Errors);
        }

        [Fact]
        public void ClosetWearsWhatWasBoughtAndGoesBack()
        {
            // Bought in the store (credited) and not put on there.
            Game game = AtTheTopRack();
            GameServer.Credit(global::Player.Scenes.AvatarPlayerName, 100);
            Rect first = Images(game, "white").OrderByDescending(r => r.width).First();
            game.Do(Tap(first, -first.width / 2f - 5f));
            game.Do(Tap(Images(game, "StoreAtlas").Reverse().Skip(1).First()));
            game.Do("wait 30");
            game.Do("click No");
            Assert.False(Wears("clothing/top2"));

            // To the closet (the avatar's menu command), where the shelf of tops holds it, in its pattern, to wear.
            Hotspot.hotSunavi.PerformSpecialCommand((int)SurrealNavAgent.SpecialStates.teleportcloset);
            game.Do("wait 30");
            game.Do("click Yes");
            game.Do("wait 400");
            Assert.Equal("closet", Application.loadedLevelName);
            Browse(game, "TopShelf");
            game.Do("tap 640 351");   // its colour row's one swatch (the pattern it was bought in): without it, it would be dyed green
            game.Do(Tap(Images(game, "StoreAtlas").Last()));
            game.Do("wait 30");
            Assert.True(Wears("clothing/top2"));
            Assert.Equal("stripes", Worn("clothing/top2").GetTexture("_Detail").name);
            Assert.Equal("clothing_male_top2", Worn("clothing/top2").mainTexture.name);

            // The corner button goes back where the player came from.
            game.Do(Tap(Images(game, "LeftCornerAtlas")[0]));
            game.Do("wait 30");
            game.Do("click Yes");
            game.Do("wait 400");
            Assert.Equal("storebristolfashion", Application.loadedLevelName);
            Assert.Empty(Engine.Errors);
        }

        [Fact]
        public void CostumeChangeOfAnAvatarNotHereFinishesQuietly()
        {
            // A player who just came in (their avatar not made yet) tries something on: the room hears of it.
            Game game = AtTheTopRack();
            PhotonPlayer newcomer = PhotonNetwork.AddRemotePlayer("tester2");
            Hotspot.Router.ReceiveRpc("BroadcastDramaticCostumeChange", newcomer, 0, 0, 0, -1, -1, false);
            game.Do("wait 40");
            Assert.Empty(Engine.Errors);
        }
    }
}
