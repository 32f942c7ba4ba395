// Objects that many scenes hold: the game's hub and a camera. Missing art is a blank placeholder registered by path.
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

        /// <summary>The networking hub Hotspot with its PhotonView (it keeps itself across level loads, so it is made once).</summary>
        public static Hotspot Network()
        {
            Hotspot hotspot = Object.FindObjectOfType<Hotspot>();
            if (hotspot != null) return hotspot;
            var go = new GameObject("Hotspot");
            go.AddComponent<PhotonView>();
            return go.AddComponent<Hotspot>();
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
}
