// Start-up: the rig choice, the logo animation, the asset loader (and the game's installed asset bundles), and the travel area;
// what earlier sessions left on the game's server, and a scene started by itself signed in as start-up leaves the player.
// FirstScene (0) and LogoPlayer (1) are in Scenes.cs.
using System;
using System.IO;
using UnityEngine;

namespace Player
{
    public static partial class Scenes
    {
        /// <summary>A blank texture (missing art) for an inspector field.</summary>
        static Texture2D LoaderTexture(string name, int width, int height)
        {
            return new Texture2D(width, height) { name = name };
        }

        // The Cardboard rig choice: a click on "mono" or "stereo" records the choice and loads the logo animation.
        [Scene("MonoOrStereoCardboard", 100)]
        static void MonoOrStereoCardboard()
        {
            MainCamera(Vector3.zero);
            foreach (var choice in new[] { new { Name = "mono", X = -1.5f }, new { Name = "stereo", X = 1.5f } })
            {
                var go = new GameObject(choice.Name);
                go.transform.position = new Vector3(choice.X, 0f, 5f);
                go.AddComponent<BoxCollider>();
                go.AddComponent<global::MonoOrStereoCardboard>();
            }
        }

        // The logo animation with its gear sound; then the avatar selection scene is activated. The VR rig keeps the Oculus or
        // the Cardboard camera rig by the choice (CardboardDecide); the logo waits for it.
        [Scene("logo_anim", 101)]
        static void LogoAnim()
        {
            var rig = new GameObject("VRRig");
            new GameObject("OVRCameraRig").transform.parent = rig.transform;
            var cardboard = new GameObject("CardboardMain");
            cardboard.transform.parent = rig.transform;
            cardboard.AddComponent<Cardboard>();
            new GameObject("Head").AddComponent<CardboardHead>().transform.parent = cardboard.transform;
            rig.AddComponent<CardboardDecide>();
            var go = new GameObject("Logo");
            go.AddComponent<AudioSource>();
            var animation = go.AddComponent<Animation>();
            animation.clip = new AnimationClip { name = "logo_anim", length = 3f };
            go.AddComponent<CheckWhenLogoDone>().myanim = animation;
        }

        // The asset loader: it waits for bundle0, the loader options, the Facebook login and the avatar data, then loads the
        // first ship scene that the options name.
        [Scene("assetloader", 102)]
        static void AssetLoader()
        {
            Hub();
            ChatArt();   // the hub starts here, as bundle0 is loaded
            var options = new GameObject("AssetLoaderOptions").AddComponent<AssetLoaderOptions>();
            options.TestUser = "tester1";
            options.TestUserGender = "male";
            options.ourSceneName = AssetLoaderOptions.OurSceneNames.greathall;
            new GameObject("BundleLoader").AddComponent<AssetBundleLoader>().FirstScene = "greathall";
            // The VR build's options: a VR avatar chosen at the start is a Fuse model, which the code names and dresses by the
            // choice.
            options.FuseAvatar = Actor.PreselectedVRAvi != string.Empty;
            new GameObject("FBRouter").AddComponent<FBRouter>();
            DirectorPrefab();
        }

        /// <summary>The loader puts a Director (the player's camera) in each area it loads that has none.</summary>
        static void DirectorPrefab()
        {
            if (!Engine.Resources.ContainsKey("_Prefabs/Director"))
                Engine.Resources["_Prefabs/Director"] = Engine.MakeAsset("Director", director => MainCamera(Vector3.zero).transform.parent = director.transform);
        }

        /// <summary>The asset loader start-up leaves running, for a scene started by itself: the trips between areas go through it.</summary>
        static void StartUpLoader()
        {
            if (UnityEngine.Object.FindObjectOfType<AssetBundleLoader>() == null) new GameObject("BundleLoader").AddComponent<AssetBundleLoader>();
            DirectorPrefab();
        }

        /// <summary>The scenes of the start-up itself, which sign the player in on the way.</summary>
        public static readonly string[] StartUpScenes = { "FirstScene", "LogoPlayer", "MonoOrStereoCardboard", "logo_anim", "vr_character_selection_test2", "assetloader" };

        /// <summary>
        /// What earlier sessions left on the game's server (the Player's setup gives the stand-in): the code's test user is a
        /// returning player, whose avatar start-up fetches (so it goes on to the first ship scene, not to avatar creation, which
        /// isn't in src); and the crew's roster, which the great hall casts its crew from.
        /// </summary>
        public static void Accounts()
        {
            GameServer.Account(AvatarPlayerName, AvatarJson(AvatarPlayerName, "male"));
            GameServer.Account("npc_female_01", AvatarJson("crew1", "female", "Crew"));
        }

        /// <summary>
        /// Before a scene started by itself, the player as start-up leaves them: the code's test user signed in by FBRouter's
        /// login bypass (with the name the loader options give), and their avatar fetched from the game's server
        /// (HotelServices.GetAvatarJson). The router is then put away (a scene signs in anew as it needs).
        /// </summary>
        public static void ReturningPlayer(int frames = 100)
        {
            FBRouter router = null;
            Engine.Build(() =>
            {
                router = new GameObject("FBRouter").AddComponent<FBRouter>();
                new GameObject("AssetLoaderOptions").AddComponent<AssetLoaderOptions>().TestUser = AvatarPlayerName;
            });
            for (int i = 0; i < frames && !FBRouter.bLoggedOnToFacebook; i++) Engine.Frame();
            router.StartCoroutine(HotelServices.GetAvatarJson(null));
            for (int i = 0; i < frames && !HotelServices.bAvatarRequestComplete; i++) Engine.Frame();
            UnityEngine.Object.DestroyImmediate(router.gameObject);
        }

        // A ship area to travel to (the networking hub gives it its location manager, which sets the VR rig up) with the
        // first-time tutorial panels, which show in front of the local avatar once it is ready.
        [Scene("elitedeck", 103)]
        static void EliteDeck()
        {
            Hub();
            Network();
            StartUpLoader();
            var tutorial = new GameObject("Tutorial");
            tutorial.AddComponent<MeshRenderer>().enabled = false;
            var panel = tutorial.AddComponent<CheckTutorialRequirement>();
            panel.gear_tutorial = LoaderTexture("gear_tutorial", 512, 512);
            panel.android_tutorial = LoaderTexture("android_tutorial", 512, 512);
            panel.cardboard_tutorial = LoaderTexture("cardboard_tutorial", 512, 512);
            var target = new GameObject("TargetPracticeTutorial");
            target.AddComponent<MeshRenderer>().enabled = false;
            target.AddComponent<CheckTargetPracticeTutorialRequirement>();
        }

        // The FBTests test script's scene: stateroom doors whose name plates show friends' Facebook photos (FBTests puts its
        // test friends on them), and the invite dialog, which shows in a scene with staterooms. No code loads it.
        [Scene("FBTests", 104)]
        static void FBTests()
        {
            for (int i = 1; i <= 3; i++)
            {
                var door = new GameObject("UserDoorSign_00" + i) { tag = "stateroom_id" };
                var plate = new GameObject("door_name_tag");
                plate.transform.parent = door.transform;
                plate.AddComponent<TextMesh>();
                plate.AddComponent<FBImageSetter>();
                var photo = new GameObject("photo");
                photo.transform.parent = door.transform;
                photo.AddComponent<MeshRenderer>().sharedMaterials = new[] { new Material(Shader.Find("Standard")), new Material(Shader.Find("Standard")) };
            }
            Hub();
            Network();
            new GameObject("FBTests").AddComponent<global::FBTests>();
            new GameObject("InviteDialog").AddComponent<InviteDialog>();
        }

        /// <summary>
        /// The game's installed asset bundles, missing art: an empty bundle0 and, for each ship area the Player builds (the
        /// code's AssetLoaderOptions.OurSceneNames), a scene bundle that streams it, where the code reads them. Those areas
        /// are not in the build: they load once their bundle is loaded, as in the game.
        /// </summary>
        public static void InstallBundles()
        {
            string bundle0 = Application.dataPath + "/" + Application.platform.ToString().ToLower().Replace("editor", "player") + "/bundle0.unity3d";
            Directory.CreateDirectory(Path.GetDirectoryName(bundle0));
            if (!File.Exists(bundle0)) File.WriteAllBytes(bundle0, new byte[0]);
            Action<string> log = Engine.Log;
            Engine.Log = line => { };   // the path generator's own log lines
            try
            {
                foreach (Engine.Scene scene in Engine.Scenes)
                {
                    if (!Enum.IsDefined(typeof(AssetLoaderOptions.OurSceneNames), scene.Name)) continue;
                    scene.InBundle = true;
                    File.WriteAllText(AssetBundleLoader.ScenePathGenerator(scene.Name), scene.Name + "\n");
                }
            }
            finally { Engine.Log = log; }
        }
    }
}
