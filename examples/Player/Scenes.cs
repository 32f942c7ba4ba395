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

        // Scene 1: the logo loader (filled by the start-up scripts).
        [Scene("LogoPlayer", 1)]
        static void LogoPlayer()
        {
        }
    }
}
