// A ship deck for walking, NPC roles and pets: the local avatar walks where the floor is clicked, sits on a clicked seat,
// goes to a clicked table and through a clicked door; NPCs walk their tours; a pet follows its owner.
using System.Collections.Generic;
using PhatRobit;
using UnityEngine;

namespace Player
{
    public static partial class Scenes
    {
        [Scene("lidodeck", 110)]
        static void LidoDeck()
        {
            Transform colliders = NavShip("lidodeck");
            NavBox(colliders, "deck_floor", SurrealNavAgent.ciLayerFloor, new Vector3(0f, -0.05f, 0f), new Vector3(40f, 0.1f, 40f));
            NavBox(colliders, "deckchair_000", SurrealNavAgent.ciLayerSeat, new Vector3(6f, 0.25f, 4f), new Vector3(0.6f, 0.5f, 0.6f));
            NavBox(colliders, "cafetable_000", SurrealNavAgent.ciLayerTable, new Vector3(-6f, 0.4f, 4f), new Vector3(1.2f, 0.8f, 1.2f));
            NavBox(colliders, "Door_greathall", SurrealNavAgent.ciLayerDoor, new Vector3(0f, 1.1f, 8f), new Vector3(1.5f, 2.2f, 0.2f));
            // A door to the other end of this deck (its teleport lands the player at the far door) and the deck's elevator car.
            GameObject stern = NavBox(colliders, "Door_lidodeck_stern_bow", SurrealNavAgent.ciLayerDoor, new Vector3(8f, 1.1f, -6f), new Vector3(1.5f, 2.2f, 0.2f));
            stern.AddComponent<TeleportManager>().TargetLocation = NavBox(colliders, "Door_bow", SurrealNavAgent.ciLayerDoor, new Vector3(-12f, 1.1f, 12f), new Vector3(1.5f, 2.2f, 0.2f)).transform;
            stern.GetComponent<TeleportManager>().TargetAnimationState = string.Empty;
            NavBone(colliders, "elevator_car", new Vector3(12f, 0f, 0f)).gameObject.AddComponent<ElevatorManager>();
            // A deckhand NPC who walks a tour of two spots on the deck.
            SurrealNPCRoleSelector deckhand = NavNpc("npc_deckhand_1", SurrealNPCRoleSelector.NPCRoles.NPCPlayer, new Vector3(-4f, 0f, -4f));
            deckhand.NPCWayPoints = new List<SurrealNPCRoleSelector.NPCWayPoint>();
            foreach (Vector3 spot in new[] { new Vector3(-4f, 0f, -4f), new Vector3(4f, 0f, -4f) })
            {
                Transform point = NavBone(deckhand.transform, "tourspot_" + deckhand.NPCWayPoints.Count, Vector3.zero);
                point.position = spot;
                point.localScale = new Vector3(0.5f, 0.02f, 0.5f);
                deckhand.NPCWayPoints.Add(new SurrealNPCRoleSelector.NPCWayPoint { WayPoint = point, StayThere = 2f });
            }
            // The deck bar: its table (tagged for the bartender), the bartender's props and a serving point, with a
            // bartender NPC behind it.
            Transform bar = NavBone(colliders, "barset_000", new Vector3(-8f, 0f, -4f));
            GameObject table = NavBox(bar, "bar_table_000", SurrealNavAgent.ciLayerTable, new Vector3(-8f, 0.5f, -4f), new Vector3(3f, 1f, 0.6f));
            table.tag = "bartender";
            Transform props = NavBone(bar, "bartender_props", Vector3.zero);
            props.gameObject.AddComponent<Animator>();
            foreach (string glass in new[] { "beer1", "martini1", "smallglass1" }) NavBone(props, glass, Vector3.zero);
            NavBone(bar, "ServingPoint_0", new Vector3(1.5f, 0f, -1f));
            NavNpc("npc_bartender_1", SurrealNPCRoleSelector.NPCRoles.Bartender, new Vector3(-8f, 0f, -5f));
            // A passenger, suzie (not of the tour's NPCs, she walks the deckhand's tour with him), whose avatar the avatar loader
            // gives her pet: a dragon (missing art) that follows her.
            Engine.Resources["bundle0/pets/dragon"] = Engine.MakeAsset("dragon", go => go.AddComponent<MeshRenderer>());
            SurrealNPCRoleSelector suzie = NavNpc("suzie", SurrealNPCRoleSelector.NPCRoles.NPCPlayer, new Vector3(-4f, 0f, -4f));
            suzie.gender = "female";
            suzie.Json = "{\"name\":\"suzie\",\"gender\":\"female\",\"role\":\"NPCPlayer\",\"heritage\":\"base\"}";
            // A pet of the pack, on its animator controller (missing art): it walks as its leader, the player, does (walking
            // moves its root forward at the "Speed" parameter, which its agent takes as its velocity).
            var pet = new GameObject("surreal_pet");
            pet.transform.position = new Vector3(1f, 0f, -2f);
            Animator petAnimator = pet.AddComponent<Animator>();
            petAnimator.DefineRootMotion(a => a.transform.forward * a.GetFloat("Speed"));
            petAnimator.applyRootMotion = true;
            pet.AddComponent<NavMeshAgent>();
            pet.AddComponent<NavLocomotionStates>();
            pet.AddComponent<SurrealPet>();
        }

        /// <summary>
        /// What every ship scene of this area holds for walking: the hub; the character art of the player, NPCs and other
        /// players (the player's avatar is built from its JSON by Network()); the hand menu with its pages and icons; the
        /// location manager with the scene's collider tree (returned, for the scene's floors, seats, tables and doors); the
        /// stalking camera looking straight down on the deck from 16 m (a deck point (x, z) shows at screen point
        /// (640 + 43.3 x, 400 - 43.3 z)); and the networking hub (which keeps these).
        /// </summary>
        static Transform NavShip(string scene)
        {
            Hub();
            // The avatars walk, sit and turn on the decks: their characters are the rig with the locomotion controller (missing
            // art) the avatar loader gives them.
            foreach (string gender in new[] { "male", "female" })
            {
                NavCharacter("bundle0/characters/" + gender + "_highpoly_fbx");
                if (!Engine.Resources.ContainsKey("bundle0/controllers/Locomotion_" + gender))
                    Engine.Resources["bundle0/controllers/Locomotion_" + gender] = new RuntimeAnimatorController { name = "Locomotion_" + gender };
            }
            if (GameObject.Find("SceneVRUI") == null) NavMenu();
            GameObject manager = GameObject.Find("LocationManager") ?? new GameObject("LocationManager");
            if (manager.GetComponent<SurrealLocationManager>() == null) manager.AddComponent<SurrealLocationManager>();
            Transform colliders = new GameObject(scene + "_colliders").transform;
            colliders.parent = manager.transform;
            Camera cam = MainCamera(new Vector3(0f, 16f, 0f));
            cam.transform.rotation = Quaternion.Euler(90f, 0f, 0f);
            cam.gameObject.AddComponent<SimpleRpgCamera>();
            Network();
            // The asset loader the start-up leaves (it loads the area a door leads to, putting the player's camera, a Director,
            // in it).
            StartUpLoader();
            // The deckhand's character art.
            NavCharacter("bundle0/characters/deckhand_highpoly_fbx");
            return colliders;
        }

        // The hand menu (Network()'s) with what the ball game and the menu's pages need: the main buttons' pages, the icons,
        // the open/loop/shop/share/move clips (missing art).
        static void NavMenu()
        {
            SceneVRUI();
            var pages = new[] { PelriRa.Menu.MenuPage.Social, PelriRa.Menu.MenuPage.Club, PelriRa.Menu.MenuPage.Dinos, PelriRa.Menu.MenuPage.None };
            string[] main = { "social", "club", "dinos", "exit" };
            for (int i = 0; i < main.Length; i++) GameObject.Find("SceneVRUI/" + main[i]).GetComponent<PelriRa.Buttons.MenuButton>().GoToPage = pages[i];
            PelriRa.Menu menu = GameObject.Find("SceneVRUI").GetComponent<PelriRa.Menu>();
            foreach (System.Reflection.FieldInfo icon in typeof(PelriRa.Menu).GetFields())
                if (icon.Name.StartsWith("icon_")) icon.SetValue(menu, new Texture2D(8, 8) { name = icon.Name });
            Animation anim = menu.GetComponent<Animation>();
            foreach (string clip in new[] { "VR_UI_open", "VR_UI_loop_noscale", "VR_UI_shop_noscale", "VR_UI_share_noscale", "VR_UI_move_noscale" })
                anim.AddClip(new AnimationClip { name = clip }, clip);
        }

        // An NPC's role selector with the NPC's avatar JSON (made from the deckhand character art).
        static SurrealNPCRoleSelector NavNpc(string name, SurrealNPCRoleSelector.NPCRoles role, Vector3 position)
        {
            var selector = new GameObject(name + "_role").AddComponent<SurrealNPCRoleSelector>();
            selector.transform.position = position;
            selector.Role = role;
            selector.gender = "male";
            selector.NPCName = name;
            selector.InitialStateName = selector.PrefabName = selector.OverrideDressCode = string.Empty;
            selector.Json = "{\"name\":\"" + name + "\",\"gender\":\"male\",\"role\":\"" + role + "\",\"heritage\":\"base\",\"prefab\":\"bundle0/characters/deckhand\"}";
            return selector;
        }

        static GameObject NavBox(Transform parent, string name, int layer, Vector3 position, Vector3 size)
        {
            var go = new GameObject(name) { layer = layer };
            go.transform.parent = parent;
            go.transform.position = position;
            go.transform.localScale = size;
            go.AddComponent<BoxCollider>();
            return go;
        }

        /// <summary>A character prefab (missing art) that Actor assembles avatars from: the rig with head, body and eyes.</summary>
        static void NavCharacter(string path)
        {
            if (Engine.Resources.ContainsKey(path)) return;
            Engine.Resources[path] = Engine.MakeAsset(path.Substring(path.LastIndexOf('/') + 1), go =>
            {
                NavRig(go);
                foreach (string part in new[] { "head", "body", "left_eye", "right_eye" })
                    NavBone(go.transform, part, Vector3.zero).gameObject.AddComponent<SkinnedMeshRenderer>().sharedMesh = new Mesh { name = part };
            });
        }

        // The humanoid rig the nav agent looks its bones up in, with the animator and its controller's locomotion states.
        static void NavRig(GameObject go)
        {
            Animator animator = go.AddComponent<Animator>();
            animator.SetLayers("Base Layer", "Dance", "RightHandHoldDrink", "LeftHandHoldDrink", "UpperBodyExpression", "GameControl", "TalkingHead");
            LocomotionStates(animator);
            animator.AddBehaviour(new AdjustRootToNavmesh());
            Transform root = NavBone(go.transform, "ROOT", Vector3.zero);
            Transform hips = NavBone(root, "Hips", new Vector3(0f, 1f, 0f));
            foreach (string side in new[] { "Left", "Right" })
            {
                float x = side == "Left" ? -0.1f : 0.1f;
                Transform foot = NavBone(NavBone(NavBone(hips, side + "UpperLeg", new Vector3(x, -0.05f, 0f)), side + "LowerLeg", new Vector3(0f, -0.45f, 0f)), side + "Foot", new Vector3(0f, -0.4f, 0f));
                NavBone(foot, side + "Toes", new Vector3(0f, -0.08f, 0.15f));
            }
            Transform chest = NavBone(NavBone(hips, "Spine", new Vector3(0f, 0.15f, 0f)), "Chest", new Vector3(0f, 0.2f, 0f));
            NavBone(NavBone(chest, "Neck", new Vector3(0f, 0.2f, 0f)), "Head", new Vector3(0f, 0.12f, 0f));
            foreach (string side in new[] { "Left", "Right" })
            {
                float x = side == "Left" ? -0.2f : 0.2f;
                NavBone(NavBone(NavBone(chest, side + "UpperArm", new Vector3(x, 0.15f, 0f)), side + "LowerArm", new Vector3(x, -0.1f, 0f)), side + "Hand", new Vector3(x * 0.5f, -0.2f, 0f));
            }
        }

        static Transform NavBone(Transform parent, string name, Vector3 local)
        {
            var t = new GameObject(name).transform;
            t.parent = parent;
            t.localPosition = local;
            return t;
        }
    }
}
