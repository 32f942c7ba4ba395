// The game's scenes, in build order. No scene files came with the scripts: each builder creates that scene's objects with
// the components and inspector values that the scripts need and look up, and nothing else.
using UnityEngine;

namespace Player
{
    public static partial class Scenes
    {
        public static void Register()
        {
            Engine.AddScene("FirstScene", FirstScene);
            Engine.AddScene("LogoPlayer", LogoPlayer);
        }

        // Scene 0: a button that loads scene 1.
        static void FirstScene()
        {
            new GameObject("FirstScene").AddComponent<global::FirstScene>();
        }

        // Scene 1: the logo loader (filled by the start-up scripts).
        static void LogoPlayer()
        {
        }
    }
}
