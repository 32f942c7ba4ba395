using System;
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

        /// <summary>The player clicks the display on the left (the rack of tops; in the closet the shelf of tops) at its right end
        /// (clear of the avatar standing before it), steps up to it and its rack opens.</summary>
        static void Browse(Game game)
        {
            Assert.True(game.Until(() => Hotspot.hotSunavi != null && Hotspot.hotSunavi.bInitialized));
            game.Do("wait 50");
            game.Do("tap 478 423");
            game.Do("wait 40");
        }

        /// <summary>The clothing store, its rack of tops open.</summary>
        static Game AtTheTopRack()
        {
            var game = new Game("storebristolfashion");
            Browse(game);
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

            // Credited, bought from the rack with no swatch tapped and put on: worn in the colour bought, the Polo's first.
            game = AtTheTopRack();
            GameServer.Credit(global::Player.Scenes.AvatarPlayerName, 100);
            game.Do(Tap(Images(game, "StoreAtlas").Reverse().Skip(1).First()));
            game.Do("wait 30");
            Assert.Contains("Label \"Put It On?\"", game.Screen);
            game.Do("click Yes");
            game.Do("wait 30");
            Assert.True(Wears("clothing/top2"));
            Assert.Equal("RGBA(0.753, 0.125, 0.125, 1.000)", Worn("clothing/top2").color.ToString());   // #c02020
            Assert.Contains(GameServer.Requests, r => r.Path.EndsWith("DebitUserBySKU") && r.Form["SKUName"] == "clothing_male_top2" && r.Form["SKUJson"].Contains("\"c\":\"#c02020\""));
            // It cost its price in the store's file (the avatar's balance command asks the billing service).
            GameObject.Find("Avatars/" + global::Player.Scenes.AvatarPlayerName).GetComponent<SurrealNavAgent>().PerformSpecialCommand((int)SurrealNavAgent.SpecialStates.getbalance);
            game.Do("wait 30");
            Assert.Contains("Your current balance is 75 Reals", game.Screen);
            Assert.Empty(Engine.Errors);
        }

        [Fact]
        public void MannequinWearsTheJsonAndPoses()
        {
            var game = new Game("storebristolfashion");
            Transform mannequin = GameObject.Find("Mannequin").transform;
            game.Do("wait 1");
            Animator animator = mannequin.GetChild(0).GetComponent<Animator>();
            Assert.True(Surreal.FindChild(animator.gameObject, "clothing/top1").activeSelf);
            Assert.True(game.Until(() => animator.GetBool("wave"), 400));   // raised once its seconds have passed
            Assert.Equal(mannequin.position, animator.transform.position);
            Assert.Empty(Engine.Errors);
        }

        [Fact]
        public void RightClickShowsTheInventoryPanel()
        {
            var game = new Game("storebristolfashion");
            game.Do("rdrag 10 10 10 10 1");
            game.Do("screen");
            Assert.Contains("\"Bristol\"", game.Screen);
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
        public void GarmentsInTwoPartsAreStockedAndBrowsedTo()
        {
            var game = new Game("storebristolfashion");
            // The Chinos on the table come in two parts (base and detail, "mats"), the detail in two colours, and so does a
            // Shirt hung next to the Polo.
            string file = ((TextAsset)Engine.Resources["bundle0/Storebristolfashion"]).text;
            Func<string, string> twoParts = item => item.Replace("\"colors\":[",
                "\"mats\":[{\"n\":\"base\",\"c\":\"#ffffff\"},{\"n\":\"detail1\",\"c\":\"#202020\"}],\"colors\":[{\"c\":\"#404040\",\"p\":25,\"mat\":\"detail1\"},");
            string polo = Regex.Match(file, "\\{\"name\":\"Polo\".*?\\]\\}").Value;
            string chinos = Regex.Match(file, "\\{\"name\":\"Chinos\".*?\\]\\}").Value;
            file = file.Replace(polo, polo + "," + twoParts(polo.Replace("\"Polo\"", "\"Shirt\""))).Replace(chinos, twoParts(chinos));
            Engine.Resources["bundle0/Storebristolfashion"] = new TextAsset(file);
            Browse(game);
            Assert.Empty(Engine.Errors);   // the table is stocked with the Chinos in their colours

            Rect item = Images(game, "thumb_selected").OrderByDescending(r => r.width).First();
            game.Do(Tap(item, item.width / 2f + 20f));
            game.Do("wait 5");
            Assert.Empty(Engine.Errors);   // the Shirt's two rows of colours are drawn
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

            // To the closet (a tap on one's own avatar, its menu corner, the closet icon), where the shelf of tops holds it,
            // in its pattern, to wear.
            game.Do("wait 30");   // a tap within 30 frames of the last is not taken
            Vector3 star = Camera.main.WorldToScreenPoint(Hotspot.hotSunavi.animator.bodyPosition);
            game.Do("tap " + (int)star.x + " " + (int)(Screen.height - star.y));
            game.Do("wait 30");
            game.Do(Tap(Images(game, "SurrealMenuFrameCornerSelected")[0]));
            game.Do("wait 30");
            game.Do("tap 1053 141");
            game.Do("wait 30");
            game.Do("click Yes");
            game.Do("wait 400");
            Assert.Equal("closet", Application.loadedLevelName);
            Browse(game);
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

        /// <summary>The player goes to the salon's chair or the parlour's couch (a tap on its place on the screen) as the hairdresser
        /// or tattoo artist greets him, as the README's timing does; she walks over and opens her rack, which stays open.</summary>
        static Game Seated(string scene)
        {
            var game = new Game(scene);
            game.Do("wait 300");
            game.Do("tap 363 587");
            Assert.True(game.Until(() => game.Screen.Contains("DialogBackgroundDark")));
            game.Do("wait 300");
            Assert.Contains("DialogBackgroundDark", game.Screen);
            return game;
        }

        [Fact]
        public void HaircutTriedRefusedUnpaidThenBoughtKeptAndSaved()
        {
            Game game = Seated("storecutaways");
            Assert.Contains("Label \"[Hairdresser] Hi there, tester1, what will it be today?\"", game.Screen);
            Assert.True(Vector3.Distance(GameObject.Find("/Avatars/stylist_1").transform.position, GameObject.Find("point_1").transform.position) < 0.5f);
            // TRY (left of BUY) shows the style on the avatar; BUY is refused: the account holds no Reals.
            game.Do(Tap(Images(game, "StoreAtlas").Last()));
            Assert.True(Wears("hair/hair2") && !Wears("hair/hair1"));
            game.Do(Tap(Images(game, "StoreAtlas").Reverse().Skip(1).First()));
            game.Do("wait 30");
            Assert.Contains("Label \"Let's Get Reals\"", game.Screen);
            Assert.Contains("Label \"Buy More Reals\"", game.Screen);
            game.Do("click Cancel");
            game.Do("wait 30");
            Assert.True(Wears("hair/hair1") && !Wears("hair/hair2"));   // the style on trial came off with the rack

            // With Reals in the account the style bought is kept and the avatar saved.
            game = Seated("storecutaways");
            GameServer.Credit(global::Player.Scenes.AvatarPlayerName, 100);
            game.Do(Tap(Images(game, "StoreAtlas").Reverse().Skip(1).First()));
            game.Do("wait 30");
            Assert.True(Wears("hair/hair2") && !Wears("hair/hair1"));
            Assert.Contains(GameServer.Requests, r => r.Path.EndsWith("SetAvatar") && r.Form["AvatarDescriptor"].Contains("male_hair/hair2"));
            Assert.Empty(Engine.Errors);
        }

        // A tap on the hairdresser (on her seat, before she comes over) highlights her and opens the menu of her (its corner
        // names her).
        [Fact]
        public void TappingTheHairdresserOpensHerMenu()
        {
            var game = new Game("storecutaways");
            Assert.True(game.Until(() => Hotspot.hotSunavi != null && Hotspot.hotSunavi.bInitialized));
            Vector3 her = Camera.main.WorldToScreenPoint(GameObject.Find("/Avatars/stylist_1").transform.position + Vector3.up);
            game.Do("tap " + her.x + " " + (Screen.height - her.y));
            game.Do("wait 60");
            Assert.Contains("Label \"stylist_1(NPC)\"", game.Screen);
            Assert.Empty(Engine.Errors);
        }

        [Fact]
        public void TheHairdresserWaitsForACustomerStillWalkingToHisChair()
        {
            var game = new Game("storecutaways");
            Assert.True(game.Until(() => UnityEngine.Object.FindObjectOfType<Hairdresser>()?.sunaviCustomer != null));
            // Having greeted him she looks every 5 s whether her customer is up from his chair. The player, a slow walker
            // (seated 1.6 s after his tap, 1.1 s after she reaches her serving point), taps the chair 1 s before she looks.
            float looks = Time.time + 15f;
            Hotspot.hotSunavi.MaxAgentWalkSpeed = Hotspot.hotSunavi.MAX_WALK_SPEED = 2f;
            game.Until(() => Time.time >= looks - 1f);
            game.Do("tap 363 587");
            Assert.True(game.Until(() => game.Screen.Contains("DialogBackgroundDark")));
            Assert.Contains("Label \"[Hairdresser] Hi there, tester1, what will it be today?\"", game.Screen);
            Assert.Empty(Engine.Errors);
        }

        [Fact]
        public void TattooPickedRefusedUnpaidThenPaidAppliedAndSaved()
        {
            Game game = Seated("storetohu");
            Assert.Contains("Label \"[TattooArtist] Getting ink done, dude?\"", game.Screen);
            game.Do(Tap(Images(game, "StoreAtlas").Last()));   // BUY
            game.Do("wait 30");
            Assert.Contains("Label \"Let's Get Reals\"", game.Screen);
            // The rack opened again is modal again: the scene behind it takes no taps.
            game.Do("click Cancel");
            UnityEngine.Object.FindObjectOfType<SurrealTattooDialog>().OpenTheRack();
            game.Do("wait 30");
            Assert.True(Surreal.bInModalDialog);

            // Paid: the rose (the next style; its SKU ends in 7, so it goes on the back) is inked with the player lying on
            // the couch, and the avatar is saved with it.
            game = Seated("storetohu");
            GameServer.Credit(global::Player.Scenes.AvatarPlayerName, 100);
            Rect style = Images(game, "thumb_selected").OrderByDescending(r => r.width).First();
            game.Do(Tap(style, style.width / 2f + 20f));
            game.Do(Tap(Images(game, "StoreAtlas").Last()));
            Assert.True(game.Until(() => Hotspot.hotSunavi.animator.GetInteger("tattoosit") == (int)SurrealNavAgent.TattooSit.tattooonback));
            Func<bool> inked = () => Surreal.FindChild(Surreal.Star.go, "body").GetComponent<Renderer>().sharedMaterials
                .Any(m => m.name.Contains("tattoo") && m.mainTexture != null && m.mainTexture.name == "body_male_tattoo7");
            Assert.True(game.Until(inked));
            Assert.True(game.Until(() => GameServer.Requests.Any(r => r.Path.EndsWith("SetAvatar") && r.Form["AvatarDescriptor"].Contains("\"tattoo\":{\"t\":\"body_male_tattoo7\""))));
            // The service over (the player up from the couch, redressed in the aura), the tattoo stays.
            Assert.True(game.Until(() => Hotspot.hotSunavi.animator.GetInteger("tattoosit") == 0));
            game.Do("wait 200");
            Assert.True(inked());
            Assert.Empty(Engine.Errors);
        }

        [Fact]
        public void TattooBuyMoreRealsBuysReals()
        {
            Game game = Seated("storetohu");
            game.Do(Tap(Images(game, "StoreAtlas").Last()));
            game.Do("wait 30");
            game.Do("click Buy More Reals");
            game.Do("wait 30");
            Assert.Single(GameServer.Requests, r => r.Path.EndsWith("DebitUserBySKU"));
            Assert.Contains(GameServer.Requests, r => r.Path.EndsWith("GetPurchaseToken"));
        }

        [Fact]
        public void HaircutCancelledPutsTheOldStyleBack()
        {
            Game game = Seated("storecutaways");
            game.Do(Tap(Images(game, "StoreAtlas").Last()));   // TRY
            game.Do(Tap(Images(game, "StoreAtlas").First()));  // STOP
            game.Do("wait 30");
            Assert.True(Wears("hair/hair1") && !Wears("hair/hair2"));
            Assert.DoesNotContain("DialogBackgroundDark", game.Screen);
            Assert.Matches("Label \"\\[Hairdresser\\] No worries, \\w+, maybe next time...\"", game.Screen);
            Assert.DoesNotContain(GameServer.Requests, r => r.Path.Contains("Billing"));
        }

        [Fact]
        public void ClosetReachedFromNowhereGoesBackToTheCabin()
        {
            var game = new Game("closet");
            Assert.True(game.Until(() => Hotspot.hotSunavi != null && Hotspot.hotSunavi.bInitialized));
            game.Do(Tap(Images(game, "LeftCornerAtlas")[0]));
            game.Do("wait 30");
            game.Do("click Yes");
            game.Do("wait 400");
            Assert.Equal("stateroomsingleinteriorpromenade", Application.loadedLevelName);
            Assert.Empty(Engine.Errors);
        }
    }
}
