// Objects that many scenes hold: the game's hub, a camera, the avatars' locomotion states. Missing art is a blank placeholder
// registered by path.
using UnityEngine;

namespace Player
{
    public static partial class Scenes
    {
        /// <summary>The Surreal hub (it keeps itself across level loads, so it is made once).</summary>
        public static void Hub()
        {
            if (Object.FindObjectOfType<Surreal>() == null)
                new GameObject("Surreal").AddComponent<Surreal>();
            // The modal UI's art (message boxes, listbox, corner menu frames); the atlases are cut in 64-pixel cells.
            Art(256, 256, "bundle0/UI/DialogsAtlas");
            Art(64, 64, "bundle0/ui/ListboxAtlas");
            Art("bundle0/UI/Menu/SurrealMenuFrameCorner", "bundle0/UI/Menu/SurrealMenuFrameCornerSelected", "bundle0/UI/Menu/SurrealMenuFrame",
                "bundle0/UI/Menu/SurrealMenuFrameSelected");
        }

        /// <summary>
        /// The networking hub Hotspot with its PhotonView (it keeps itself across level loads, so it is made once), what each
        /// scene gives it (the location manager, the VR menu the avatars look up, the prefabs it makes in a room), and, made
        /// once as well, the avatar holder "Avatars" with the local player's avatar, built from the avatar JSON the game's server
        /// answered start-up, with its controller's locomotion states.
        /// </summary>
        public static Hotspot Network()
        {
            Hotspot hotspot = Object.FindObjectOfType<Hotspot>();
            if (hotspot == null)
            {
                var go = new GameObject("Hotspot");
                go.AddComponent<PhotonView>();
                hotspot = go.AddComponent<Hotspot>();
                // Its inspector values: the sign asking for a headset, and the marker of where the avatar is sent.
                Child<MeshRenderer>(go, "HeadphoneRequirement").enabled = false;
                hotspot.HeadphoneRequirement = go.transform.Find("HeadphoneRequirement");
                hotspot.GotoObject = Child<DestinationTarget>(go, "GotoObject").transform;
                Child<MeshRenderer>(hotspot.GotoObject.gameObject, "marker");
            }
            // The start-up scenes and the avatar creation scene hold the hub only (the player's avatar is not settled yet).
            string level = Application.loadedLevelName.ToLower();
            if (level == "logoplayer" || level == "assetloader" || level == "creation") return hotspot;
            ChatArt();
            FaceCam();
            if (GameObject.Find("LocationManager") == null) new GameObject("LocationManager").AddComponent<SurrealLocationManager>();
            if (GameObject.Find("SceneVRUI") == null) SceneVRUI();
            NetworkPrefabs();
            // The avatar holder and the local player's avatar stay from scene to scene (the avatar starts again in each).
            if (GameObject.Find("Avatars") != null) return hotspot;
            Object.DontDestroyOnLoad(new GameObject("Avatars"));
            PhotonNetwork.playerName = FBRouter.SuggestedAvatarName;
            AvatarArt();
            // (A VR avatar chosen at the start is its Fuse model, named after it.)
            if (AssetLoaderOptions.FuseAvatarSelected && Actor.PreselectedVRAvi != string.Empty) VRAvatarPrefab(AssetLoaderOptions.TestUserGenderStatic, Actor.PreselectedVRAvi);
            LocomotionStates(Surreal.OnNewActor(HotelServices.AvatarJson).go.GetComponent<Animator>());
            return hotspot;
        }

        /// <summary>The chat panel's art in bundle0 (missing art), which the hub's chat loads as it starts.</summary>
        static void ChatArt()
        {
            Art("bundle0/ui/chat/ChatBar", "bundle0/ui/chat/ChatBg1", "bundle0/ui/chat/ChatBg2", "bundle0/ui/chat/ChatBgEdit",
                "bundle0/ui/chat/ChatBgLine", "bundle0/ui/chat/ChatInputButton");
        }

        /// <summary>What the avatar's own menu (a click on an avatar) needs in each scene: the camera that takes the avatar's
        /// headshot, and the menu's icons' atlas (missing art, in 64-pixel cells).</summary>
        static void FaceCam()
        {
            Art(1024, 1024, "bundle0/UI/Menu/AnimationsAtlas");
            Art(64, 64, "bundle0/UI/Menu/nogameicon");
            if (GameObject.Find("FaceCam") != null) return;
            var go = new GameObject("FaceCam");
            go.AddComponent<Camera>();
            go.AddComponent<FaceCamMgr>();
        }

        /// <summary>The base layer of the avatars' animator controller (missing art): its idle, walk, sit and bartender idle states
        /// with the tags the code checks, played by NavLocomotionStates.</summary>
        static void LocomotionStates(Animator animator)
        {
            if (animator.GetComponent<NavLocomotionStates>() != null) return;   // the navigation rig has them already
            animator.DefineState("Idle", 1f, "LocomotionComplete");
            animator.DefineState("Locomotion.WalkRun", 1f, "walk");
            animator.DefineState("sit_idle.sit_idle", 1f, "LocomotionComplete.sit");
            animator.DefineState("bartender.bar_idle1", 1f, "bartender_idle");
            animator.DefineState("tattoo.tattoo_lie", 1f, "LocomotionComplete.tattoo");
            animator.gameObject.AddComponent<NavLocomotionStates>();
        }

        /// <summary>A camera tagged MainCamera at a position, looking along +z.</summary>
        public static Camera MainCamera(Vector3 position)
        {
            var go = new GameObject("Main Camera") { tag = "MainCamera" };
            go.transform.position = position;
            return go.AddComponent<Camera>();
        }

        /// <summary>Registers blank placeholder textures (missing art) under these resource paths, unless something is there.</summary>
        public static void Art(params string[] paths) { Art(8, 8, paths); }

        /// <summary>The same at a size, for atlases whose cells the code measures from the texture's size.</summary>
        public static void Art(int width, int height, params string[] paths)
        {
            foreach (string path in paths)
                if (!Engine.Resources.ContainsKey(path))
                    Engine.Resources[path] = new Texture2D(width, height) { name = path.Substring(path.LastIndexOf('/') + 1) };
        }
    }

    /// <summary>
    /// The avatars' animator controller (missing art), base layer only: the avatar idles (a bartender in his bar idle), walks
    /// while its speed is up, sits while "sit" is set (lies on a tattoo couch while "tattoosit" is) and, standing, plays the
    /// state a game's clips hold it in (GameState); standing, it turns on the spot toward the side "Direction" gives (right
    /// positive), as the controller's turn states do.
    /// </summary>
    public class NavLocomotionStates : MonoBehaviour
    {
        public float TurnSpeed = 120f;
        public string GameState;
        Animator animator;

        void Update()
        {
            if (animator == null) animator = GetComponent<Animator>();
            bool lying = animator.GetInteger("tattoosit") != 0, sitting = lying || animator.GetBool("sit");
            bool walking = !sitting && animator.GetFloat("Speed") > 0.1f;
            string state = lying ? "tattoo.tattoo_lie" : sitting ? "sit_idle.sit_idle" : walking ? "Locomotion.WalkRun" : GameState
                ?? (animator.GetInteger("bartender") != 0 ? "bartender.bar_idle1" : "Locomotion.Idle");
            if (!animator.GetCurrentAnimatorStateInfo(0).IsName(state)) animator.Play(state, 0);
            float direction = animator.GetFloat("Direction");
            if (!sitting && !walking && Mathf.Abs(direction) > 0.5f) transform.Rotate(0f, Mathf.Sign(direction) * TurnSpeed * Time.deltaTime, 0f);
        }
    }
}
