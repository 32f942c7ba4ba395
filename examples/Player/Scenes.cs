// The game's scenes. No scene files came with the scripts: each builder creates that scene's objects with the components
// and inspector values that the scripts need and look up, and nothing else. A builder is a static method of Scenes marked
// [Scene(name, buildIndex)]; they are registered in build-index order (then by name).
using System;
using System.Linq;
using System.Reflection;
using UnityEngine;

namespace Player
{
    [AttributeUsage(AttributeTargets.Method)]
    public class SceneAttribute : Attribute
    {
        public readonly string Name;
        public readonly int Index;
        public SceneAttribute(string name, int index = 100) { Name = name; Index = index; }
    }

    public static partial class Scenes
    {
        public static void Register()
        {
            var builders = typeof(Scenes).GetMethods(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic)
                .Select(m => new { Method = m, Scene = m.GetCustomAttribute<SceneAttribute>() })
                .Where(b => b.Scene != null)
                .OrderBy(b => b.Scene.Index).ThenBy(b => b.Scene.Name, StringComparer.Ordinal);
            foreach (var b in builders)
            {
                MethodInfo method = b.Method;
                Engine.AddScene(b.Scene.Name, () => method.Invoke(null, null));
            }
        }

        // Scene 0: a button that loads scene 1.
        [Scene("FirstScene", 0)]
        static void FirstScene()
        {
            new GameObject("FirstScene").AddComponent<global::FirstScene>();
        }

        // Scene 1: the logo loader. The bar drops, the logo movie plays (the player is switched on when the bar is gone), then
        // the loading gears show until the asset loader has loaded the first ship scene.
        [Scene("LogoPlayer", 1)]
        static void LogoPlayer()
        {
            MainCamera(Vector3.zero);
            var go = new GameObject("LogoPlayer");
            go.AddComponent<MoviePlayer>().enabled = false;
            var logo = go.AddComponent<global::LogoPlayer>();
            logo.txProgressBar = LoaderTexture("progressbar", 400, 20);
            logo.t2dProgressBarPast = LoaderTexture("progressbar_past", 64, 24);
            logo.t2dProgressBarFuture = LoaderTexture("progressbar_future", 64, 24);
            logo.t2dProgressBarGear = LoaderTexture("progressbar_gear", 64, 64);
            logo.t2dProgressBarBlack = LoaderTexture("progressbar_black", 8, 8);
            logo.t2dProgressBarWhite = LoaderTexture("progressbar_white", 8, 8);
            logo.t2dNetworkConnectionError = LoaderTexture("network_connection_error", 256, 64);
            // The VR loading wheel the logo player turns (its five frames, missing art), kept with it across loads.
            var wheel = new GameObject("VRLoadingWheel");
            wheel.transform.parent = go.transform;
            wheel.AddComponent<MeshRenderer>();
            logo.vrWheel = wheel.AddComponent<VRLoadingWheel>();
            logo.vrWheel.WheelTextures = Enumerable.Range(1, 5).Select(i => LoaderTexture("vrwheel_" + i, 64, 64)).ToList();
        }
    }
}
