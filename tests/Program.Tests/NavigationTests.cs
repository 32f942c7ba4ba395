using System.Collections.Generic;
using UnityEngine;
using Xunit;

namespace Program.Tests
{
    public class NavigationTests
    {
        // The deck with everyone in place (the cast of NPCs takes a few seconds).
        static Game Deck()
        {
            var game = new Game("lidodeck");
            game.Do("wait 300");
            return game;
        }

        // A tap on the screen where a point of the deck shows (the Player's taps are in GUI coordinates, origin top left).
        static string Tap(Vector3 point)
        {
            Vector3 s = Camera.main.WorldToScreenPoint(point);
            return "tap " + s.x + " " + (Screen.height - s.y);
        }

        static float Flat(Vector3 a, Vector3 b) { return Vector2.Distance(new Vector2(a.x, a.z), new Vector2(b.x, b.z)); }

        [Fact]
        public void ClickOnTheDeckWalksTheAvatarThereAndStops()
        {
            var game = Deck();
            SurrealNavAgent star = Hotspot.hotSunavi;
            game.Do(Tap(new Vector3(3f, 0f, 3f)));
            game.Do("wait 20");
            Assert.True(star.animator.GetFloat("Speed") > 1f);
            Assert.True(star.animator.GetCurrentAnimatorStateInfo(0).IsTag("walk"));

            game.Do("wait 200");
            Assert.True(Flat(star.transform.position, new Vector3(3f, 0f, 3f)) < 0.3f);
            Assert.Equal(0f, star.animator.GetFloat("Speed"));
            Assert.True(SurrealNavAgent.IsLocomotionComplete(star.animator));
            Assert.Empty(Engine.Errors);
        }

        [Fact]
        public void ClickOnASeatWalksThereAndSits()
        {
            var game = Deck();
            SurrealNavAgent star = Hotspot.hotSunavi;
            game.Do(Tap(new Vector3(6f, 0.5f, 4f)));
            game.Do("wait 400");

            Transform chair = GameObject.Find("deckchair_000").transform;
            Assert.True(Flat(star.transform.position, chair.position) < 0.6f);
            Assert.True(star.bSitting && star.animator.GetBool("sit"));
            Assert.Equal(Animator.StringToHash(star.GetPath(chair)), star.animator.GetInteger("CurrentInteractor"));
            Assert.Empty(Engine.Errors);
        }

        [Fact]
        public void ClickOnATableWalksToIt()
        {
            var game = Deck();
            SurrealNavAgent star = Hotspot.hotSunavi;
            game.Do(Tap(new Vector3(-6f, 0.8f, 4f)));
            game.Do("wait 300");

            Assert.True(Flat(star.transform.position, new Vector3(-6f, 0f, 4f)) < 2f);
            Assert.Equal(0f, star.animator.GetFloat("Speed"));
            Assert.Empty(Engine.Errors);
        }

        [Fact]
        public void ClickOnADoorAsksAndGoesToTheNextArea()
        {
            var game = Deck();
            game.Do(Tap(new Vector3(0f, 2.2f, 8f)));
            game.Do("wait 20");
            Assert.Contains("Going to Greathall?", game.Screen);

            game.Do("click Yes");
            game.Do("wait 500");
            Assert.Equal("greathall", Application.loadedLevelName);
            Assert.Empty(Engine.Errors);
        }

        // A door to another place of the same deck teleports the player there: a metre in front of the far door.
        [Fact]
        public void ADoorToThisDeckTeleports()
        {
            var game = Deck();
            game.Do(Tap(new Vector3(8f, 2.2f, -6f)));
            game.Do("wait 10");
            Assert.Equal(new Vector3(-12f, 0f, 13f), Hotspot.hotSunavi.transform.position);
            Assert.Empty(Engine.Errors);
        }

        // The deckhand's tour has two spots; he starts on the first. The random pick of the next spot used to leave out the
        // last one, so he never left the first spot.
        [Fact]
        public void RoleSelectorsCastTheirNpcsWhoWalkTheirTours()
        {
            var game = Deck();
            GameObject deckhand = GameObject.Find("/Avatars/npc_deckhand_1");
            Assert.True(deckhand.GetComponent<SurrealNavAgent>().bIsAnNPC);
            Assert.True(Flat(deckhand.transform.position, new Vector3(-4f, 0f, -4f)) < 0.5f);

            bool reachedSecondSpot = false;
            for (int i = 0; i < 40 && !reachedSecondSpot; i++)
            {
                game.Do("wait 100");
                reachedSecondSpot = Flat(deckhand.transform.position, new Vector3(4f, 0f, -4f)) < 0.5f;
            }
            Assert.True(reachedSecondSpot);
            Assert.Empty(Engine.Errors);
        }

        // The request a serving point's bartender sends for himself (RequestNPCInteraction "Walk" to serving point 0).
        [Fact]
        public void AnNpcRequestIsProcessed()
        {
            var game = Deck();
            GameObject bartender = GameObject.Find("/Avatars/npc_bartender_1");
            Assert.NotNull(bartender.GetComponent<Bartender>());

            Hotspot.Router.RPC("RequestNPCInteraction", PhotonTargets.All, "npc_bartender_1", "Walk", 0);
            game.Do("wait 200");
            Assert.True(Flat(bartender.transform.position, GameObject.Find("ServingPoint_0").transform.position) < 0.3f);
            Assert.Empty(Engine.Errors);
        }

        // A tap on one's own avatar takes its headshot and opens one's own menu (its corner names the player).
        [Fact]
        public void TappingOnesOwnAvatarOpensTheMenu()
        {
            var game = Deck();
            game.Do(Tap(Hotspot.hotSunavi.transform.position + Vector3.up));
            game.Do("wait 30");
            Assert.Contains("Label \"tester1\"", game.Screen);
            Assert.Empty(Engine.Errors);
        }

        // The avatar loader gives suzie her dragon: it follows her on the deckhand's tour and stays still while she stands.
        [Fact]
        public void APetFollowsItsOwnerAndStopsNearIt()
        {
            var game = Deck();
            DragonFollowOwner dragon = Object.FindObjectOfType<DragonFollowOwner>();
            GameObject suzie = GameObject.Find("/Avatars/suzie");
            Assert.Same(suzie, dragon.goOwner);
            Animator walker = suzie.GetComponent<Animator>();
            Assert.True(game.Until(() => Flat(suzie.transform.position, new Vector3(4f, 0f, -4f)) < 0.5f && walker.GetFloat("Speed") == 0f, 4000));
            Assert.True(Flat(dragon.transform.position, suzie.transform.position) < 2.5f);

            Vector3 resting = dragon.transform.position;
            game.Do("wait 20");
            Assert.Equal(resting, dragon.transform.position);
            Assert.Empty(Engine.Errors);
        }

        [Fact]
        public void APetOfThePackWalksWhileItsLeaderWalks()
        {
            var game = Deck();
            Animator pet = GameObject.Find("surreal_pet").GetComponent<Animator>();
            Vector3 start = pet.transform.position;
            game.Do(Tap(new Vector3(3f, 0f, 3f)));
            game.Do("wait 20");
            Assert.True(pet.GetFloat("Speed") > 1f && pet.GetCurrentAnimatorStateInfo(0).IsName("Locomotion.WalkRun"));
            Assert.True(Flat(pet.transform.position, start) > 0.5f);

            game.Do("wait 200");
            Assert.Equal(0f, pet.GetFloat("Speed"));
            Assert.True(pet.GetCurrentAnimatorStateInfo(0).IsName("Locomotion.Idle"));
            Assert.Empty(Engine.Errors);
        }

        // A new destination replaces the one being walked to: only the second arrival is told.
        [Fact]
        public void OnlyTheLatestDestinationIsNotifiedOnArrival()
        {
            var game = Deck();
            SurrealNavAgent star = Hotspot.hotSunavi;
            var arrivals = new List<object>();
            star.Goto(new Vector3(4f, 0f, 0f), Vector3.zero, false, arrivals.Add, "first");
            game.Do("wait 20");
            Assert.Empty(arrivals);

            star.Goto(new Vector3(0f, 0f, 4f), Vector3.zero, false, arrivals.Add, "second");
            game.Do("wait 300");
            Assert.Equal(new object[] { "second" }, arrivals);
        }

        // The self menu's special commands (the menu calls PlayMenuDrivenAnimation with the command's number).
        [Fact]
        public void SpecialCommandsOfTheSelfMenu()
        {
            var game = Deck();
            SurrealNavAgent star = Hotspot.hotSunavi;
            star.PlayMenuDrivenAnimation(star.gameObject, (int)SurrealNavAgent.SpecialStates.backgroundaudio);
            Assert.Equal(0, PlayerPrefs.GetInt(star.name + ".BackgroundAudioState"));
            star.PlayMenuDrivenAnimation(star.gameObject, (int)SurrealNavAgent.SpecialStates.backgroundaudiodefault);
            Assert.Equal(1, PlayerPrefs.GetInt(star.name + ".BackgroundAudioState"));

            star.PlayMenuDrivenAnimation(star.gameObject, (int)SurrealNavAgent.SpecialStates.teleporthome);
            game.Do("wait 20");
            Assert.Contains("Room is not ready yet", game.Screen);
            game.Do("click OK");
            game.Do("wait 20");

            star.PlayMenuDrivenAnimation(star.gameObject, (int)SurrealNavAgent.SpecialStates.teleportcloset);
            game.Do("wait 20");
            Assert.Contains("Going to Closet?", game.Screen);
            Assert.Empty(Engine.Errors);
        }

        // With one's own menu open (its corner tapped; four rows), a tap on the deck at the right edge below its last row walks
        // there: the menu's bounds used to grow over its empty rows, down to near the bottom of the screen, and kept the tap.
        [Fact]
        public void ATapBelowTheOpenMenuStillWalks()
        {
            var game = Deck();
            SurrealNavAgent star = Hotspot.hotSunavi;
            game.Do(Tap(star.transform.position + Vector3.up));
            game.Do("wait 30");
            game.Do("tap 1240 60");
            game.Do("wait 60");
            Assert.True(Surreal.menu.IsOpen());
            Vector3 start = star.transform.position;
            game.Do("tap 1200 700");
            game.Do("wait 100");
            Assert.True(Flat(star.transform.position, start) > 1f);
            Assert.Empty(Engine.Errors);
        }

        // Lying on the tattoo couch, a tap on the deck gets the player up and walking there (getting up used to clear a
        // misspelt parameter, so he stayed lying).
        [Fact]
        public void ATapGetsThePlayerUpFromTheTattooCouch()
        {
            var game = Deck();
            SurrealNavAgent star = Hotspot.hotSunavi;
            star.MakeTattooMove(SurrealNavAgent.TattooSit.tattooonback, null);
            game.Do("wait 10");
            game.Do(Tap(new Vector3(3f, 0f, 3f)));
            game.Do("wait 300");
            Assert.Equal(0, star.animator.GetInteger("tattoosit"));
            Assert.True(Flat(star.transform.position, new Vector3(3f, 0f, 3f)) < 0.3f);
            Assert.Empty(Engine.Errors);
        }

        // Two people are close enough for a two-person expression when both stand (or both sit) within 2.8 m.
        [Fact]
        public void TwoPersonExpressionsNeedBothCloseAndAlike()
        {
            var game = Deck();
            SurrealNavAgent star = Hotspot.hotSunavi;
            Animator deckhand = GameObject.Find("/Avatars/npc_deckhand_1").GetComponent<Animator>();
            star.transform.position = deckhand.transform.position + new Vector3(2f, 0f, 0f);
            Assert.True(star.CloseEnoughForAction(star.animator, deckhand));

            deckhand.SetBool("sit", true);
            Assert.False(star.CloseEnoughForAction(star.animator, deckhand));
            deckhand.SetBool("sit", false);

            star.transform.position = deckhand.transform.position + new Vector3(3f, 0f, 0f);
            Assert.False(star.CloseEnoughForAction(star.animator, deckhand));
        }
    }
}
