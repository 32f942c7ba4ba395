// Stand-in for UnityEngine.AssetBundle: the game's art is missing, so a loaded bundle is a placeholder (LoadAsset answers the blank
// placeholder art the Player registered under the bundle's paths, else null; LoadAllAssets an empty array). LoadFromFile answers
// null when the file does not exist, as Unity does. A placeholder scene bundle's bytes name the scenes it streams, a line each: while
// it is loaded, Application can load them (the Player builds them).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace UnityEngine
{
    public class AssetBundle : Object
    {
        /// <summary>Made by a script (not loaded), a bundle has nothing behind it and compares equal to null, as in Unity.</summary>
        public AssetBundle() { destroyed = true; }

        /// <summary>A loaded placeholder, named like Unity's bundles after its file (without extension, lower case).</summary>
        internal static AssetBundle Placeholder(string path, byte[] content = null)
        {
            string file = path;
            int cut = file.IndexOfAny(new[] { '?', '#' });
            if (cut >= 0) file = file.Substring(0, cut);
            var bundle = new AssetBundle();
            bundle.destroyed = false;
            bundle.name = Path.GetFileNameWithoutExtension(file).ToLowerInvariant();
            bundle.scenes = System.Text.Encoding.UTF8.GetString(content ?? new byte[0]).Split('\n').Select(l => l.Trim()).Where(l => l != "").ToArray();
            if (bundle.scenes.Length > 0) loaded.Add(bundle);
            return bundle;
        }

        static readonly List<AssetBundle> loaded = new List<AssetBundle>();
        static AssetBundle() { Engine.ResetHooks += loaded.Clear; }
        string[] scenes;

        /// <summary>A loaded scene bundle (not unloaded since) streams this scene.</summary>
        internal static bool Streams(string scene)
        {
            return loaded.Any(b => !b.destroyed && b.scenes.Contains(scene, StringComparer.OrdinalIgnoreCase));
        }

        public static AssetBundle LoadFromFile(string path)
        {
            return path != null && File.Exists(path) ? Placeholder(path) : null;
        }

        /// <summary>The placeholder art the Player registered (Engine.Resources) under a path in this bundle, else nothing.</summary>
        public Object LoadAsset(string name)
        {
            Object art;
            return name != null && name.StartsWith(this.name + "/", StringComparison.OrdinalIgnoreCase) && Engine.Resources.TryGetValue(name, out art) ? art : null;
        }
        public Object[] LoadAllAssets() { return new Object[0]; }
        public Object[] LoadAllAssets(Type type) { return new Object[0]; }

        /// <summary>The bundle is freed (it compares equal to null afterwards); objects loaded from it are kept either way.</summary>
        public void Unload(bool unloadAllLoadedObjects) { destroyed = true; }
    }
}
