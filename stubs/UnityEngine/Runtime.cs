// Stand-ins for UnityEngine's Time, Application, Screen, Debug, PlayerPrefs, Resources and the coroutine yield instructions.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace UnityEngine
{
    public enum RuntimePlatform
    {
        OSXEditor = 0, OSXPlayer = 1, WindowsPlayer = 2, OSXWebPlayer = 3, OSXDashboardPlayer = 4, WindowsWebPlayer = 5,
        WindowsEditor = 7, IPhonePlayer = 8, Android = 11, LinuxPlayer = 13, LinuxEditor = 16, WebGLPlayer = 17
    }
    public enum DeviceType { Unknown, Handheld, Console, Desktop }
    public enum UserAuthorization { WebCam = 1, Microphone = 2 }
    public enum LogType { Error, Assert, Warning, Log, Exception }

    public static class Time
    {
        public static float time { get { return Engine.time; } }
        public static float deltaTime { get { return Engine.fixedPhase ? fixedDeltaTime : Engine.FrameTime * timeScale; } }
        public static float smoothDeltaTime { get { return deltaTime; } }
        public static float unscaledDeltaTime { get { return Engine.FrameTime; } }
        public static float fixedDeltaTime { get { return Engine.FrameTime * timeScale; } set { } }
        public static float fixedTime { get { return Engine.time; } }
        public static float unscaledTime { get { return Engine.time; } }
        public static float timeScale = 1f;
        public static int frameCount { get { return Engine.frameCount; } }
        public static float realtimeSinceStartup { get { return Engine.time; } }
        public static float timeSinceLevelLoad { get { return Engine.time - Engine.levelLoadTime; } }
    }

    public static class Screen
    {
        public static int width { get { return Engine.ScreenWidth; } }
        public static int height { get { return Engine.ScreenHeight; } }
        public static float dpi { get { return 96f; } }
        public static bool fullScreen;
        public static int sleepTimeout;
        public static bool showCursor = true;
        public static bool lockCursor;
    }

    public class AsyncOperation : YieldInstruction
    {
        internal int readyFrame;
        internal Action onDone;
        internal bool done;
        public bool allowSceneActivation = true;
        public int priority;
        public bool isDone { get { return done; } }
        public float progress { get { return done ? 1f : (Time.frameCount >= readyFrame ? 0.9f : 0f); } }
        internal override bool KeepWaiting { get { return !done; } }
    }

    public static class Application
    {
        public static bool isEditor { get { return false; } }
        public static bool isWebPlayer { get { return Engine.Platform == RuntimePlatform.WindowsWebPlayer || Engine.Platform == RuntimePlatform.OSXWebPlayer; } }
        public static bool isMobilePlatform { get { return Engine.Platform == RuntimePlatform.Android || Engine.Platform == RuntimePlatform.IPhonePlayer; } }
        public static bool isPlaying { get { return true; } }
        public static RuntimePlatform platform { get { return Engine.Platform; } }
        public static bool runInBackground;
        public static int targetFrameRate;
        public static string absoluteURL { get { return ""; } }
        public static string dataPath { get { return AppContext.BaseDirectory.TrimEnd('/', '\\'); } }
        public static string persistentDataPath { get { string p = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "Program-persistent"); System.IO.Directory.CreateDirectory(p); return p; } }
        public static string temporaryCachePath { get { return System.IO.Path.GetTempPath(); } }
        public static string streamingAssetsPath { get { return System.IO.Path.Combine(dataPath, "StreamingAssets"); } }
        public static string unityVersion { get { return "5.3.5f1"; } }
        public static string version { get { return "1.0"; } }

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
        public static bool CanStreamedLevelBeLoaded(int index) { return index >= 0 && index < Engine.Scenes.Count; }
        public static bool CanStreamedLevelBeLoaded(string name)
        {
            int i = Engine.SceneIndex(name);
            return i >= 0 && (!Engine.Scenes[i].InBundle || AssetBundle.Streams(Engine.Scenes[i].Name));
        }
        /// <summary>Outside the web player this is always 1, as in Unity.</summary>
        public static float GetStreamProgressForLevel(int index) { return !isWebPlayer || CanStreamedLevelBeLoaded(index) ? 1f : 0f; }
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
        public static string deviceUniqueIdentifier { get { return "standin-device"; } }
        public static string deviceModel { get { return "PC"; } }
        public static string operatingSystem { get { return Environment.OSVersion.ToString(); } }
        public static int systemMemorySize { get { return 8192; } }
        public static int graphicsMemorySize { get { return 1024; } }
    }

    public static class Debug
    {
        static string Text(object message) { return message == null ? "Null" : Convert.ToString(message, CultureInfo.InvariantCulture); }
        public static void Log(object message) { Engine.Log(Text(message)); }
        public static void Log(object message, Object context) { Log(message); }
        public static void LogFormat(string format, params object[] args) { Log(string.Format(format, args)); }
        public static void LogWarning(object message) { Engine.Log("Warning: " + Text(message)); }
        public static void LogWarning(object message, Object context) { LogWarning(message); }
        public static void LogWarningFormat(string format, params object[] args) { LogWarning(string.Format(format, args)); }
        public static void LogError(object message) { Engine.Log("Error: " + Text(message)); }
        public static void LogError(object message, Object context) { LogError(message); }
        public static void LogErrorFormat(string format, params object[] args) { LogError(string.Format(format, args)); }
        public static void LogException(Exception exception) { Engine.Report(exception); }
        public static void LogException(Exception exception, Object context) { Engine.Report(exception); }
        public static void Assert(bool condition) { if (!condition) LogError("Assertion failed"); }
        public static void Assert(bool condition, object message) { if (!condition) LogError(message); }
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
        public static bool isDebugBuild { get { return true; } }
    }

    public static class PlayerPrefs
    {
        public static bool HasKey(string key) { return Engine.Prefs.ContainsKey(key); }
        public static void DeleteKey(string key) { Engine.Prefs.Remove(key); }
        public static void DeleteAll() { Engine.Prefs.Clear(); }
        public static void Save() { Engine.SavePrefs(); }
        public static void SetString(string key, string value) { Engine.Prefs[key] = value; }
        public static string GetString(string key) { return GetString(key, ""); }
        public static string GetString(string key, string defaultValue) { return Engine.Prefs.TryGetValue(key, out string v) ? v : defaultValue; }
        public static void SetInt(string key, int value) { Engine.Prefs[key] = value.ToString(CultureInfo.InvariantCulture); }
        public static int GetInt(string key) { return GetInt(key, 0); }
        public static int GetInt(string key, int defaultValue) { return Engine.Prefs.TryGetValue(key, out string v) && int.TryParse(v, NumberStyles.Integer, CultureInfo.InvariantCulture, out int i) ? i : defaultValue; }
        public static void SetFloat(string key, float value) { Engine.Prefs[key] = value.ToString("R", CultureInfo.InvariantCulture); }
        public static float GetFloat(string key) { return GetFloat(key, 0f); }
        public static float GetFloat(string key, float defaultValue) { return Engine.Prefs.TryGetValue(key, out string v) && float.TryParse(v, NumberStyles.Float, CultureInfo.InvariantCulture, out float f) ? f : defaultValue; }
    }

    public static class Resources
    {
        /// <summary>Answers what the Player registered under this path (Engine.Resources); null where nothing is (or for no path).</summary>
        public static Object Load(string path) { return path != null && Engine.Resources.TryGetValue(path, out Object o) ? o : null; }
        public static Object Load(string path, Type systemTypeInstance) { Object o = Load(path); return systemTypeInstance.IsInstanceOfType(o) ? o : null; }
        public static T Load<T>(string path) where T : Object { return Load(path) as T; }
        public static Object[] LoadAll(string path) { return Engine.Resources.Where(p => p.Key.StartsWith(path.TrimEnd('/') + "/", StringComparison.OrdinalIgnoreCase)).Select(p => p.Value).ToArray(); }
        public static Object[] FindObjectsOfTypeAll(Type type) { return Object.FindObjectsOfType(type); }
        public static T[] FindObjectsOfTypeAll<T>() where T : Object { return FindObjectsOfTypeAll(typeof(T)).Cast<T>().ToArray(); }
        public static AsyncOperation UnloadUnusedAssets() { return new AsyncOperation { done = true }; }
        public static void UnloadAsset(Object assetToUnload) { }
    }

    public class YieldInstruction
    {
        internal virtual bool KeepWaiting { get { return false; } }
    }
    public abstract class CustomYieldInstruction : System.Collections.IEnumerator
    {
        public abstract bool keepWaiting { get; }
        public object Current { get { return null; } }
        public bool MoveNext() { return keepWaiting; }
        public void Reset() { }
    }
    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float seconds; internal float until;
        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }
    public sealed class WaitForEndOfFrame : YieldInstruction { }
    public sealed class WaitForFixedUpdate : YieldInstruction { }
}
