// The ship's shared public scene, where start-up arrives and players meet (networking hub, avatars, chat), and the objects
// that Network() (Common.cs) gives every scene with the game's networking.
using UnityEngine;

namespace Player
{
    public static partial class Scenes
    {
        [Scene("greathall", 100)]
        static void GreatHall()
        {
            Hub();
            Hotspot hotspot = Network();
            StartUpLoader();
            // The hall's floor, where its avatars stand and walk.
            NavBox(null, "greathall_floor", SurrealNavAgent.ciLayerFloor, new Vector3(0f, -0.05f, 0f), new Vector3(40f, 0.1f, 40f));
            // A crew member among the players, whose avatar the location manager casts from the game's roster (the selector
            // names none): the roster is fetched into its stacks (HotelServices.GetNPCs, which nothing in src starts), and the
            // master client announces the crew to the room.
            var crew = new GameObject("crew").AddComponent<SurrealNPCRoleSelector>();
            crew.Role = SurrealNPCRoleSelector.NPCRoles.NPCPlayer;
            crew.gender = "female";
            crew.NPCName = crew.Json = crew.InitialStateName = crew.PrefabName = crew.OverrideDressCode = string.Empty;
            hotspot.StartCoroutine(HotelServices.GetNPCs(null));
            // The hall's greeting in the chat panel once the player's avatar is in (the male one serves both).
            new GameObject("SpawnMessage").AddComponent<SpawnMessage>().InitialMaleMessage = "Welcome to the Great Hall.";
        }

        /// <summary>The prefabs that Hotspot makes for the local player once in a room (missing art): the voice echo with
        /// its talk box, the two hand streams, the footsteps, the auras of avatars coming and going, and the balls the player
        /// throws in the VR areas.</summary>
        static void NetworkPrefabs()
        {
            if (Engine.Resources.ContainsKey("PhotonVoiceEcho")) return;
            foreach (string ball in BallTypes)
                Engine.Resources[ball] = Engine.MakeAsset(ball, go =>
                {
                    go.AddComponent<SphereCollider>().radius = 0.12f;
                    go.AddComponent<Rigidbody>();
                    go.AddComponent<PhotonView>();
                    go.AddComponent<BallThrower>();
                });
            foreach (string aura in new[] { "bundle0/ui/selection/auraprefab", "bundle0/ui/selection/redauraprefab" })
                Engine.Resources[aura] = Engine.MakeAsset(aura.Substring(aura.LastIndexOf('/') + 1), null);
            Engine.Resources["PhotonVoiceEcho"] = Engine.MakeAsset("PhotonVoiceEcho", go =>
            {
                go.AddComponent<PhotonView>();
                go.AddComponent<PhotonVoiceRecorder>();
                go.AddComponent<PhotonVoiceSpeaker>();
                var echo = go.AddComponent<PhotonVoiceEchoManager>();
                echo.talkBox = Child<MeshRenderer>(go, "talkbox").transform;
                echo.talkBoxRenderer = echo.talkBox.GetComponent<Renderer>();
                echo.talkBoxRenderer.enabled = false;
                echo.TalkingTexture = new Texture2D(8, 8) { name = "talking" };
                echo.MutedTexture = new Texture2D(8, 8) { name = "muted" };
                echo.SilentTalkture = new Texture2D(8, 8) { name = "silent" };
            });
            Engine.Resources["PhotonHandLeaper"] = Engine.MakeAsset("PhotonHandLeaper", go =>
            {
                go.AddComponent<PhotonView>();
                go.AddComponent<HandCoordinator>();
            });
            Engine.Resources["Prefabs/MyFootSteps"] = Engine.MakeAsset("MyFootSteps", go =>
            {
                go.AddComponent<AudioSource>();
                go.AddComponent<EchoMyFootsteps>();
            });
        }

        /// <summary>The hand-gesture menu of the scene (the avatars look it up): the buttons and panels it finds by name.</summary>
        static void SceneVRUI()
        {
            var ui = new GameObject("SceneVRUI");
            // The main page's buttons and the pages they lead to.
            string[] main = { "social", "club", "dinos", "exit" };
            PelriRa.Menu.MenuPage[] pages =
                { PelriRa.Menu.MenuPage.Social, PelriRa.Menu.MenuPage.Club, PelriRa.Menu.MenuPage.Dinos, PelriRa.Menu.MenuPage.None };
            for (int i = 0; i < main.Length; i++) Child<PelriRa.Buttons.MenuButton>(ui, main[i]).GoToPage = pages[i];
            foreach (string b in new[] { "leftarrow_base", "rightarrow_base" }) Child<PelriRa.Buttons.ArrowButton>(ui, b);
            foreach (string b in new[] { "moveleft", "moveright", "moveforward", "movebackwards" }) Child<PelriRa.Buttons.NavButton>(ui, b);
            Child<PelriRa.Buttons.BackButton>(ui, "menuback");
            foreach (string p in new[] { "backimage", "backpanel", "leftsidebar", "rightsidebar" }) Child<MeshRenderer>(ui, p);
            Child<PelriRa.Table.SocialPhone>(ui, "phone");
            Child<PelriRa.Table.ShopScroller>(ui, "shop");
            Child<PelriRa.Table.ShareItem>(Child<PelriRa.Table.SharePusher>(ui, "share").gameObject, "shareitem");
            // Its open, loop, shop, share and move clips (missing art).
            Animation anim = ui.AddComponent<Animation>();
            foreach (string clip in new[] { "VR_UI_open", "VR_UI_loop_noscale", "VR_UI_shop_noscale", "VR_UI_share_noscale", "VR_UI_move_noscale" })
                anim.AddClip(new AnimationClip { name = clip }, clip);
            ui.AddComponent<PelriRa.Gestures.OpenMenuGesture>();
            ui.AddComponent<PelriRa.Gestures.SwipeShopGesture>();
            var menu = ui.AddComponent<PelriRa.Menu>();
            menu.OpenSelectClose = ui.AddComponent<AudioSource>();
            menu.ScrollItem = menu.OpenSelectClose;
            // Its icons (missing art): the phone, pool, dinos, yes/no and one per ball type, which the menu tells apart.
            foreach (System.Reflection.FieldInfo icon in typeof(PelriRa.Menu).GetFields())
                if (icon.Name.StartsWith("icon_")) icon.SetValue(menu, new Texture2D(8, 8) { name = icon.Name });
        }

        static T Child<T>(GameObject parent, string name) where T : Component
        {
            var go = new GameObject(name);
            go.transform.parent = parent.transform;
            if (typeof(PelriRa.Buttons.BaseButton).IsAssignableFrom(typeof(T))) go.AddComponent<MeshRenderer>();
            return go.GetComponent<T>() ?? go.AddComponent<T>();
        }

        /// <summary>An avatar model (missing art): the parts and components that Actor and SurrealNavAgent look up.</summary>
        static void AvatarPrefab(string path)
        {
            if (Engine.Resources.ContainsKey(path)) return;
            Engine.Resources[path] = Engine.MakeAsset(path.Substring(path.LastIndexOf('/') + 1), go =>
            {
                AvatarParts(go);
                foreach (string bone in new[] { "Head", "LeftUpperLeg", "LeftLowerLeg", "LeftFoot", "LeftToes", "RightUpperLeg", "RightLowerLeg",
                    "RightFoot", "LeftLowerArm", "LeftHand", "RightHand" })
                    new GameObject(bone).transform.parent = go.transform;
                // What the missing controller gives: walking moves the root forward at the "Speed" parameter; the talk layer
                // (6) starts silent.
                Animator animator = go.AddComponent<Animator>();
                animator.DefineRootMotion(a => a.transform.forward * a.GetFloat("Speed"));
                animator.DefineState("talk0", 1f, "donttalk");
                foreach (string talk in new[] { "talk1", "talk2", "talk3" }) animator.DefineState(talk, 1f, "talk");
                animator.Play("talk0", 6);
                go.AddComponent<SurrealNavAgent>();
            });
        }
    }
}
