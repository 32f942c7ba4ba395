// Stand-in for UnityEngine.AssetBundle: the game's art is missing, so a loaded bundle is an empty placeholder (LoadAsset answers
// the placeholder art the Player registered under that name in Engine.Resources, else null; LoadAllAssets an empty array).
// LoadFromFile answers null when the file does not exist, as Unity does.
using System;
using System.IO;

namespace UnityEngine
{
    public class AssetBundle : Object
    {
        /// <summary>Made by a script (not loaded), a bundle has nothing behind it and compares equal to null, as in Unity.</summary>
        public AssetBundle() { destroyed = true; }

        /// <summary>A loaded placeholder, named like Unity's bundles after its file (without extension, lower case). Also a stand-in
        /// control: the Player gives it for a bundle the asset loader has loaded before a scene is entered.</summary>
        public static AssetBundle Placeholder(string path)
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

        public Object LoadAsset(string name) { return Engine.Resources.TryGetValue(name, out Object art) ? art : null; }
        public Object[] LoadAllAssets() { return new Object[0]; }
        public Object[] LoadAllAssets(Type type) { return new Object[0]; }

        /// <summary>The bundle is freed (it compares equal to null afterwards); objects loaded from it are kept either way.</summary>
        public void Unload(bool unloadAllLoadedObjects) { destroyed = true; }
    }
}
