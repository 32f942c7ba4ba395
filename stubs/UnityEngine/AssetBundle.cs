// Stand-in for UnityEngine.AssetBundle: the game's art is missing, so a loaded bundle is a placeholder (LoadAsset answers the blank
// placeholder art the Player registered under the bundle's paths, else null; LoadAllAssets an empty array). LoadFromFile answers
// null when the file does not exist, as Unity does.
using System;
using System.IO;

namespace UnityEngine
{
    public class AssetBundle : Object
    {
        /// <summary>Made by a script (not loaded), a bundle has nothing behind it and compares equal to null, as in Unity.</summary>
        public AssetBundle() { destroyed = true; }

        /// <summary>A loaded placeholder, named like Unity's bundles after its file (without extension, lower case).</summary>
        internal static AssetBundle Placeholder(string path)
        {
            string file = path;
            int cut = file.IndexOfAny(new[] { '?', '#' });
            if (cut >= 0) file = file.Substring(0, cut);
            var bundle = new AssetBundle();
            bundle.destroyed = false;
            bundle.name = Path.GetFileNameWithoutExtension(file).ToLowerInvariant();
            return bundle;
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
