/*
 * Follows the game's start from its first scenes to a ship scene. Starts come through scene 0's
 * logo loader button or the rig choice scene, then pass the logo player and its loading wheel, the
 * asset loader with its progress bar, login, the avatar fetch and the first level load. WaitFor
 * advances the game ten frames at a time until a named level is loaded, saving the screen after
 * each step if asked. Started hands back a game that has arrived in greathall. Other tests change
 * how the start begins (a saved last scene, a reset server with no user, a failing service URL, a
 * missing bundle) and check where it ends up.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

namespace Program.Tests
{
    public class StartUpTests
    {
        /// <summary>Runs the game until the scene is loaded (at most 1000 frames), keeping what each tenth frame drew.</summary>
        internal static void WaitFor(Game game, string scene, List<string> screens = null)
        {
            // The condition is checked before each step, so an already loaded scene costs no
            // frames; 100 steps of 10 frames give the 1000-frame limit.
            for (int i = 0; i < 100 && Application.loadedLevelName != scene; i++)
            {
                game.Do("wait 10");
                // Without a list, ?. skips the capture.
                screens?.Add(game.Screen);
            }
            // After the limit the assertion fails and reports the level actually loaded.
            Assert.Equal(scene, Application.loadedLevelName);
        }

        /// <summary>The game started from scene 0 as a player does, up to the first ship scene.</summary>
        internal static Game Started()
        {
            var game = new Game("0");
            game.Do("click Load logoloader");
            WaitFor(game, "greathall");
            return game;
        }

        [Fact]
        public void StartingTheGamePlaysTheLogoThenTheAssetLoaderLogsInAndLoadsTheFirstShipScene()
        {
            var screens = new List<string>();
            var game = new Game("0");
            // The JSON the server is expected to return for tester1; it is matched against the log
            // line and the avatar's final JSON.
            string account = global::Player.Scenes.AvatarJson("tester1", "male");
            game.Do("click Load logoloader");
            WaitFor(game, "greathall", screens);

            Assert.Contains(screens, s => s.Contains("Image \"progressbar\""));
            Assert.Contains(screens, s => s.Contains("Label \"assetloader 1 and bundle0 progress is"));
            string[] steps = { "allow scene load called", "Forced LoggedOnToFacebook to TRUE", "Bundle0 available", "AssetLoader variables loaded",
                "Logged on to Facebook", "In GetAvatarJson", "avatarjson:" + account, "loading background image",
                "going to greathall", "loading scene bundle", "level loaded was greathall" };
            // Index of the first log line containing each step, or -1 if none does.
            int[] at = steps.Select(step => game.Log.FindIndex(line => line.Contains(step))).ToArray();
            Assert.DoesNotContain(-1, at);
            // The indices must already be in order: [3,5,9] passes, [3,9,5] fails. Two steps on
            // the same line give equal indices, which still pass.
            Assert.Equal(at.OrderBy(i => i), at);
            // Only one travel to greathall is logged.
            Assert.Single(game.Log, line => line.Contains("going to greathall"));
            Assert.Equal("tester1", FBRouter.FacebokIdentity.id);
            // The loading screen's image came (the logo player is done with then) and is over with the level's load.
            Assert.Null(GameObject.Find("LogoPlayer"));
            Assert.Null(Surreal.t2dTransitionBackground);
            // Arrived, the player, dressed as the server holds them, is welcomed in the chat panel.
            Assert.True(game.Until(() => game.Screen.Contains("Label \"Hey there tester1, welcome to Surreal...\""), 500));
            Assert.Equal(account, Surreal.Star.JSON);
            Assert.DoesNotContain(game.Log, line => line.StartsWith("Error"));
            Assert.Empty(Engine.Errors);
        }

        // The logo player turns the VR loading wheel through its five frames while the game loads.
        [Fact]
        public void TheVRLoadingWheelTurnsWhileTheGameLoads()
        {
            var game = new Game("0");
            game.Do("click Load logoloader");
            Renderer wheel = GameObject.Find("LogoPlayer/VRLoadingWheel").GetComponent<Renderer>();
            var frames = new HashSet<Texture>();
            // The texture is read, then 2 frames pass, 20 times in all, so 40 frames have to show
            // all five textures.
            for (int i = 0; i < 20; i++, game.Do("wait 2")) frames.Add(wheel.material.mainTexture);
            Assert.Equal(5, frames.Count);
            WaitFor(game, "greathall");
            Assert.Empty(Engine.Errors);
        }

        [Fact]
        public void TheRigIsChosenByATapAndTheLogoAnimationThenAsksForTheAvatarSelection()
        {
            var game = new Game("MonoOrStereoCardboard");
            // This tap sets mode 1 and loads logo_anim in the same step.
            game.Do("tap 848 400");
            Assert.Equal(1, MonoOrStereoCardboard.iCardboardModeChosen);
            Assert.Equal("logo_anim", Application.loadedLevelName);

            game.Do("wait 200");
            Assert.True(CardboardDecide.bCardboard);
            Assert.Contains(game.Log, line => line.Contains("Presenting AVATAR LIST"));
            Assert.Empty(Engine.Errors);
        }

        [Fact]
        public void WithTheMonoRigTheAvatarLookedAtIsChosenAndTheGameStartsWithIt()
        {
            var game = new Game("MonoOrStereoCardboard");
            // This tap picks the mono rig; Until allows up to 3000 frames for greathall and a
            // placed avatar.
            game.Do("tap 432 400");
            Assert.True(game.Until(() => Application.loadedLevelName == "greathall" && Hotspot.hotSunavi != null, 3000));
            // The avatar is the demo character that was looked at, named as its object.
            Assert.Equal("vr_leap_female_01", Hotspot.hotSunavi.name);
            Assert.Equal("female", Surreal.Star.avi.gender);
            Assert.Empty(Engine.Errors);
        }

        [Fact]
        public void TravelToAnotherAreaLoadsItsSceneBundleAndIsRemembered()
        {
            var game = Started();
            // As a door or the menu asks (Movement.GotoNewScene): the loading background, then the load with its fade.
            Surreal.LoadingSurrealLevel("elitedeck", true, null);
            // The load coroutine runs on the scene's AssetBundleLoader instance.
            Object.FindObjectOfType<AssetBundleLoader>().StartCoroutine(AssetBundleLoader.LoadLevel("elitedeck", 0f, null));
            WaitFor(game, "elitedeck");
            game.Do("wait 10");

            Assert.Contains(game.Log, line => line.Contains("loading scene bundle") && line.Contains("elitedeck"));
            // The last area is saved under "<user>.lastscene", the key the next test sets before
            // starting.
            Assert.Equal("elitedeck", PlayerPrefs.GetString("tester1.lastscene"));
            Assert.Empty(Engine.Errors);
        }

        [Fact]
        public void AStartGoesBackToTheAreaLastVisited()
        {
            var game = new Game("0");
            // Set before the click, so the start reads it.
            PlayerPrefs.SetString("tester1.lastscene", "elitedeck");
            game.Do("click Load logoloader");
            WaitFor(game, "elitedeck");
        }

        [Fact]
        public void ANewUserIsSentToAvatarCreationWhichIsNotThereAndTheCodesMessageShows()
        {
            // GameServer.Reset is passed as setup; with it the account is new to the server.
            var game = new Game("0", GameServer.Reset);
            game.Do("click Load logoloader");
            WaitFor(game, "assetloader");
            game.Do("wait 400");

            Assert.Equal("assetloader", Application.loadedLevelName);
            Assert.Contains("Label \"Unable to load Creation\"", game.Screen);
            // The failed load leaves the progress at -1 and the game in assetloader.
            Assert.Equal(-1f, AssetBundleLoader.LevelLoadingProgress);
        }

        [Fact]
        public void AfterAnAreaFailsToLoadTheNextTravelStillLoadsItsScene()
        {
            var game = Started();
            var loader = Object.FindObjectOfType<AssetBundleLoader>();
            // A scene name with no bundle, to reach the failure path.
            loader.StartCoroutine(AssetBundleLoader.LoadLevel("nosuchdeck", 0f, null));
            Assert.True(game.Until(() => game.Screen.Contains("Label \"Unable to load nosuchdeck\""), 500));
            game.Do("click OK");

            // After OK dismisses the error, a valid load must still succeed.
            loader.StartCoroutine(AssetBundleLoader.LoadLevel("elitedeck", 0f, null));
            WaitFor(game, "elitedeck");
        }

        [Fact]
        public void WithoutTheBundleVersionsTheStartGoesOnWithoutItsProgressBar()
        {
            var screens = new List<string>();
            var game = new Game("0");
            string services = HotelServices.ServiceDomainURL;
            // Only the first 3 frames use this URL, so only the early bundle versions request
            // fails; the later requests go to the restored URL.
            HotelServices.ServiceDomainURL = "http://127.0.0.1:9/Hotel";
            game.Do("click Load logoloader");
            game.Do("wait 3");
            HotelServices.ServiceDomainURL = services;
            WaitFor(game, "greathall", screens);

            Assert.Contains("Warning: Did not get bundles versions!", game.Log);
            // None of the saved screens draws the progress bar's "past" image.
            Assert.DoesNotContain(screens, s => s.Contains("progressbar_past"));
            Assert.Empty(Engine.Errors);
        }

        [Fact]
        public void AFirstTimeTutorialShowsOnceTheAvatarIsReadyAndNotAgain()
        {
            var game = new Game("elitedeck");
            game.Do("wait 100");
            Assert.True(Hotspot.hotSunavi.bInitialized);
            // After 100 frames the avatar is ready and both tutorials show; 500 more frames hide
            // the main one.
            Assert.True(GameObject.Find("Tutorial").GetComponent<Renderer>().enabled);
            Assert.True(GameObject.Find("TargetPracticeTutorial").GetComponent<Renderer>().enabled);
            game.Do("wait 500");
            Assert.False(GameObject.Find("Tutorial").GetComponent<Renderer>().enabled);

            // Reloading the same level must not bring back either tutorial.
            Application.LoadLevel("elitedeck");
            game.Do("wait 100");
            Assert.True(Hotspot.hotSunavi.bInitialized);
            Assert.False(GameObject.Find("Tutorial").GetComponent<Renderer>().enabled);
            Assert.False(GameObject.Find("TargetPracticeTutorial").GetComponent<Renderer>().enabled);
            Assert.Empty(Engine.Errors);
        }
    }
}
