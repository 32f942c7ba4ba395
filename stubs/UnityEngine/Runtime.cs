// Stand-ins for UnityEngine's Time, Application, Screen, Debug, PlayerPrefs, Resources and the coroutine yield instructions.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace UnityEngine
{
    /// <summary>
    /// Routes Time, Screen, Application, PlayerPrefs, Resources and Debug to shared Engine state,
    /// where frame time, platform, scenes, prefs and the log all live. Level loads go through
    /// Engine.RequestLevel, either at once or through an AsyncOperation handed to Engine.Pending
    /// whose onDone requests the level.
    /// </summary>
    public enum RuntimePlatform
    {
        OSXEditor = 0, OSXPlayer = 1, WindowsPlayer = 2, OSXWebPlayer = 3, OSXDashboardPlayer = 4, WindowsWebPlayer = 5,
        WindowsEditor = 7, IPhonePlayer = 8, Android = 11, LinuxPlayer = 13, LinuxEditor = 16, WebGLPlayer = 17
    }
    public enum DeviceType { Unknown, Handheld, Console, Desktop }
    public enum UserAuthorization { WebCam = 1, Microphone = 2 }

    public static class Time
    {
        public static float time { get { return Engine.time; } }
        public static float deltaTime { get { return Engine.fixedPhase ? fixedDeltaTime : Engine.FrameTime * timeScale; } }
        /// <summary>
        /// The setter ignores the value, while Unity changes the fixed step with it; here the fixed
        /// step is the frame time scaled by timeScale.
        /// </summary>
        public static float fixedDeltaTime { get { return Engine.FrameTime * timeScale; } set { } }
        public static float timeScale = 1f;
        public static int frameCount { get { return Engine.frameCount; } }
        /// <summary>
        /// Gives the same value as Time.time, while in Unity this is real time that timeScale
        /// doesn't change.
        /// </summary>
        public static float realtimeSinceStartup { get { return Engine.time; } }
        public static float timeSinceLevelLoad { get { return Engine.time - Engine.levelLoadTime; } }
    }

    public static class Screen
    {
        public static int width { get { return Engine.ScreenWidth; } }
        public static int height { get { return Engine.ScreenHeight; } }
        public static float dpi { get { return 96f; } }
    }

    public class AsyncOperation : YieldInstruction
    {
        internal int readyFrame;
        internal Action onDone;
        internal bool done;
        public bool allowSceneActivation = true;
        public bool isDone { get { return done; } }
        public float progress { get { return done ? 1f : (Time.frameCount >= readyFrame ? 0.9f : 0f); } }
        internal override bool KeepWaiting { get { return !done; } }
    }

    public static class Application
    {
        public static bool isEditor { get { return false; } }
        public static bool isWebPlayer { get { return Engine.Platform == RuntimePlatform.WindowsWebPlayer || Engine.Platform == RuntimePlatform.OSXWebPlayer; } }
        public static bool isMobilePlatform { get { return Engine.Platform == RuntimePlatform.Android || Engine.Platform == RuntimePlatform.IPhonePlayer; } }
        public static RuntimePlatform platform { get { return Engine.Platform; } }
        public static bool runInBackground;
        public static string absoluteURL { get { return ""; } }
        public static string dataPath { get { return AppContext.BaseDirectory.TrimEnd('/', '\\'); } }
        /// <summary>
        /// A folder under the system temp path, created on each read, while Unity uses a
        /// per-platform application data location.
        /// </summary>
        public static string persistentDataPath { get { string p = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "Program-persistent"); System.IO.Directory.CreateDirectory(p); return p; } }

        public static int loadedLevel { get { return Engine.loadedLevel; } }
        public static string loadedLevelName { get { return Engine.loadedLevel >= 0 ? Engine.Scenes[Engine.loadedLevel].Name : ""; } }
        public static int levelCount { get { return Engine.Scenes.Count; } }
        public static bool isLoadingLevel { get { return Engine.LevelPending; } }
        public static void LoadLevel(int index) { Engine.RequestLevel(index); }
        public static void LoadLevel(string name) { Engine.RequestLevel(Engine.SceneIndex(name)); }
        public static AsyncOperation LoadLevelAsync(int index)
        {
            if (index < 0 || index >= Engine.Scenes.Count) { Debug.LogError("Level " + index + " couldn't be loaded because it has not been added to the build settings."); return null; }
            return Engine.Pending(new AsyncOperation { readyFrame = Time.frameCount + 1, onDone = () => Engine.RequestLevel(index) });
        }
        public static AsyncOperation LoadLevelAsync(string name) { return LoadLevelAsync(Engine.SceneIndex(name)); }
        public static bool CanStreamedLevelBeLoaded(string name)
        {
            int i = Engine.SceneIndex(name);
            return i >= 0 && (!Engine.Scenes[i].InBundle || AssetBundle.Streams(Engine.Scenes[i].Name));
        }
        /// <summary>Outside the web player this is always 1, as in Unity.</summary>
        public static float GetStreamProgressForLevel(string name) { return !isWebPlayer || CanStreamedLevelBeLoaded(name) ? 1f : 0f; }

        public static void Quit() { Engine.quitRequested = true; }
        public static void OpenURL(string url) { Debug.Log("OpenURL " + url); }
        public static void ExternalCall(string functionName, params object[] args) { Debug.Log("ExternalCall " + functionName); }
        public static void ExternalEval(string script) { Debug.Log("ExternalEval"); }
        public static bool HasUserAuthorization(UserAuthorization mode) { return false; }
        public static AsyncOperation RequestUserAuthorization(UserAuthorization mode) { return new AsyncOperation { done = true }; }
    }

    public static class SystemInfo
    {
        public static DeviceType deviceType { get { return Application.isMobilePlatform ? DeviceType.Handheld : DeviceType.Desktop; } }
    }

    public static class Debug
    {
        static string Text(object message) { return message == null ? "Null" : Convert.ToString(message, CultureInfo.InvariantCulture); }
        public static void Log(object message) { Engine.Log(Text(message)); }
        public static void Log(object message, Object context) { Log(message); }
        public static void LogWarning(object message) { Engine.Log("Warning: " + Text(message)); }
        public static void LogWarning(object message, Object context) { LogWarning(message); }
        public static void LogError(object message) { Engine.Log("Error: " + Text(message)); }
        public static void LogError(object message, Object context) { LogError(message); }
        public static void LogException(Exception exception) { Engine.Report(exception); }
        public static void LogException(Exception exception, Object context) { Engine.Report(exception); }
        public static void DrawLine(Vector3 start, Vector3 end) { }
        public static void DrawLine(Vector3 start, Vector3 end, Color color) { }
        public static void DrawLine(Vector3 start, Vector3 end, Color color, float duration) { }
        public static void DrawLine(Vector3 start, Vector3 end, Color color, float duration, bool depthTest) { }
        public static void DrawRay(Vector3 start, Vector3 dir) { }
        public static void DrawRay(Vector3 start, Vector3 dir, Color color) { }
        public static void DrawRay(Vector3 start, Vector3 dir, Color color, float duration) { }
        public static void DrawRay(Vector3 start, Vector3 dir, Color color, float duration, bool depthTest) { }
        public static void Break() { }
        public static void DebugBreak() { }
    }

    public static class PlayerPrefs
    {
        public static bool HasKey(string key) { return Engine.Prefs.ContainsKey(key); }
        public static void DeleteKey(string key) { Engine.Prefs.Remove(key); }
        public static void Save() { Engine.SavePrefs(); }
        public static void SetString(string key, string value) { Engine.Prefs[key] = value; }
        public static string GetString(string key) { return GetString(key, ""); }
        public static string GetString(string key, string defaultValue) { return Engine.Prefs.TryGetValue(key, out string v) ? v : defaultValue; }
        public static void SetInt(string key, int value) { Engine.Prefs[key] = value.ToString(CultureInfo.InvariantCulture); }
        public static int GetInt(string key) { return GetInt(key, 0); }
        /// <summary>
        /// A key set with SetString whose text is a whole number is read back as that number here;
        /// Unity keeps the stored type and gives the default for a string key.
        /// </summary>
        public static int GetInt(string key, int defaultValue) { return Engine.Prefs.TryGetValue(key, out string v) && int.TryParse(v, NumberStyles.Integer, CultureInfo.InvariantCulture, out int i) ? i : defaultValue; }
    }

    public static class Resources
    {
        /// <summary>Answers what the Player registered under this path (Engine.Resources); null where nothing is (or for no path).</summary>
        public static Object Load(string path) { return path != null && Engine.Resources.TryGetValue(path, out Object o) ? o : null; }
        /// <summary>
        /// Returns only what FindObjectsOfType finds, while Unity's version also returns inactive
        /// objects and loaded assets.
        /// </summary>
        public static Object[] FindObjectsOfTypeAll(Type type) { return Object.FindObjectsOfType(type); }
        public static T[] FindObjectsOfTypeAll<T>() where T : Object { return FindObjectsOfTypeAll(typeof(T)).Cast<T>().ToArray(); }
        public static AsyncOperation UnloadUnusedAssets() { return new AsyncOperation { done = true }; }
    }

    public class YieldInstruction
    {
        internal virtual bool KeepWaiting { get { return false; } }
    }
    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float seconds; internal float until;
        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }
    public sealed class WaitForEndOfFrame : YieldInstruction { }
    public sealed class WaitForFixedUpdate : YieldInstruction { }
}
