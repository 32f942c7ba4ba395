// The engine stand-in's own controls (not a Unity type): the object registry, the frame loop that calls the MonoBehaviour
// life cycle by reflection as Unity does, coroutines, scenes built by the Player's builders, scripted input,
// the record of what OnGUI drew, registered resources, the host mapping used by WWW and the file PlayerPrefs are kept in.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public static class Engine
    {
        // ---- settings ----
        public static float FrameTime = 0.02f;
        public static int ScreenWidth = 1280, ScreenHeight = 800;
        public static RuntimePlatform Platform = RuntimePlatform.WindowsPlayer;
        /// <summary>Maps a host named by the code ("services.example") to the authority that answers it here ("127.0.0.1:5000").</summary>
        public static readonly Dictionary<string, string> HostMap = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        /// <summary>The layers whose colliders' tops are the baked navigation mesh (the scenes' walkable floors).</summary>
        public static int NavMeshLayers;
        /// <summary>Where log lines go (standard output by default).</summary>
        public static Action<string> Log = Console.WriteLine;
        /// <summary>Exceptions thrown by scripts (Unity logs them and goes on).</summary>
        public static readonly List<Exception> Errors = new List<Exception>();

        // ---- scenes and assets ----
        /// <summary>A scene of the build settings, or (InBundle) one that comes in a scene bundle: Application.CanStreamedLevelBeLoaded
        /// answers true for it only while a bundle streaming it is loaded.</summary>
        public class Scene { public string Name; public Action Build; public bool InBundle; }
        public static readonly List<Scene> Scenes = new List<Scene>();
        public static readonly Dictionary<string, Object> Resources = new Dictionary<string, Object>(StringComparer.OrdinalIgnoreCase);
        public static void AddScene(string name, Action build) { Scenes.Add(new Scene { Name = name, Build = build }); }
        public static int SceneIndex(string name) { return Scenes.FindIndex(s => string.Equals(s.Name, name, StringComparison.OrdinalIgnoreCase)); }

        /// <summary>A loaded placeholder bundle, as a download of this file gives (a scene reached after start-up finds its bundles so).</summary>
        public static AssetBundle Bundle(string file) { return AssetBundle.Placeholder(file); }
        /// <summary>Builds a prefab or other asset: the objects created inside are not in the scene and are not awoken.</summary>
        public static GameObject MakeAsset(string name, Action<GameObject> build)
        {
            bool was = buildingAsset;
            buildingAsset = true;
            try { var go = new GameObject(name); build?.Invoke(go); return go; }
            finally { buildingAsset = was; }
        }

        // ---- state ----
        static readonly List<GameObject> gameObjects = new List<GameObject>();
        static readonly HashSet<GameObject> assets = new HashSet<GameObject>();
        static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
        static readonly List<Coroutine> coroutines = new List<Coroutine>();
        static readonly List<KeyValuePair<Object, float>> toDestroy = new List<KeyValuePair<Object, float>>();
        static readonly List<AsyncOperation> asyncOperations = new List<AsyncOperation>();
        static List<MonoBehaviour> deferredAwake;
        static bool buildingAsset;
        static int pendingLevel = -1;
        internal static readonly Dictionary<string, string> Prefs = new Dictionary<string, string>();
        static string prefsFile;
        internal static int frameCount;
        internal static float time, levelLoadTime;
        internal static int loadedLevel = -1;
        internal static bool quitRequested;
        internal static bool fixedPhase;
        public static bool QuitRequested { get { return quitRequested; } }

        /// <summary>The file PlayerPrefs are kept in, as Unity keeps them on disk (none after Reset: in memory only): what it holds
        /// is loaded as it is named; PlayerPrefs.Save writes it.</summary>
        public static string PrefsFile
        {
            get { return prefsFile; }
            set
            {
                prefsFile = value;
                if (value != null && System.IO.File.Exists(value))
                    foreach (var pref in System.Text.Json.JsonSerializer.Deserialize<Dictionary<string, string>>(System.IO.File.ReadAllText(value))) Prefs[pref.Key] = pref.Value;
            }
        }
        internal static void SavePrefs() { if (prefsFile != null) System.IO.File.WriteAllText(prefsFile, System.Text.Json.JsonSerializer.Serialize(Prefs)); }

        /// <summary>Forgets every object, scene, resource, preference and input: a fresh player.</summary>
        public static void Reset()
        {
            gameObjects.Clear(); assets.Clear(); asyncOperations.Clear(); behaviours.Clear(); coroutines.Clear(); toDestroy.Clear();
            Scenes.Clear(); Resources.Clear(); Prefs.Clear(); Errors.Clear(); HostMap.Clear();
            deferredAwake = null; buildingAsset = false; pendingLevel = -1; mousePressed = null; prefsFile = null;
            frameCount = 0; time = levelLoadTime = 0f; loadedLevel = -1; quitRequested = false;
            Time.timeScale = 1f;
            Input.Reset(); GUI.Reset();
            ResetHooks?.Invoke();
        }
        /// <summary>Other stand-ins (networking, physics) clear their own state here.</summary>
        public static event Action ResetHooks;
        /// <summary>Called once per frame after FixedUpdate (the physics stand-ins step here).</summary>
        public static event Action PhysicsStep;

        internal static void Register(GameObject go)
        {
            if (buildingAsset) assets.Add(go); else gameObjects.Add(go);
        }
        internal static bool IsAsset(GameObject go) { return assets.Contains(go.transform.root.gameObject); }
        public static IEnumerable<GameObject> AllGameObjects() { return gameObjects.Where(g => !g.destroyed).ToArray(); }

        // ---- life cycle ----
        internal static void Awaken(MonoBehaviour mb)
        {
            if (mb.awoken || IsAsset(mb.gameObject)) return;
            if (deferredAwake != null) { if (!deferredAwake.Contains(mb)) deferredAwake.Add(mb); return; }
            mb.awoken = true;
            behaviours.Add(mb);
            Call(mb, "Awake");
            if (mb.enabled && !mb.destroyed && mb.gameObject.activeInHierarchy) { mb.enableCalled = true; Call(mb, "OnEnable"); }
        }

        internal static void ActiveChanged(GameObject go, bool active)
        {
            foreach (Transform t in go.transform.SelfAndDescendants().ToArray())
            {
                if (t != go.transform && !t.gameObject.activeSelf) continue;
                foreach (Component c in t.gameObject.components.ToArray())
                {
                    if (!(c is MonoBehaviour mb) || mb.destroyed) continue;
                    if (active)
                    {
                        if (!mb.awoken) Awaken(mb);
                        else if (mb.enabled && !mb.enableCalled) { mb.enableCalled = true; Call(mb, "OnEnable"); }
                    }
                    else
                    {
                        StopAll(mb);
                        if (mb.enableCalled) { mb.enableCalled = false; Call(mb, "OnDisable"); }
                    }
                }
            }
        }

        internal static void EnabledChanged(MonoBehaviour mb, bool enabled)
        {
            if (!mb.awoken || mb.destroyed || !mb.gameObject.activeInHierarchy) return;
            if (enabled && !mb.enableCalled) { mb.enableCalled = true; Call(mb, "OnEnable"); }
            else if (!enabled && mb.enableCalled) { mb.enableCalled = false; Call(mb, "OnDisable"); }
        }

        static void StopAll(MonoBehaviour mb) { foreach (Coroutine c in mb.coroutines) c.done = true; }

        static bool Runs(MonoBehaviour mb) { return mb.awoken && !mb.destroyed && mb.enabled && mb.gameObject.activeInHierarchy; }

        static void CallStarts()
        {
            foreach (MonoBehaviour mb in behaviours.ToArray())
            {
                if (mb.started || !Runs(mb)) continue;
                mb.started = true;
                object r = Call(mb, "Start");
                if (r is IEnumerator e) StartCoroutine(mb, e);
            }
        }

        static void CallAll(string method)
        {
            foreach (MonoBehaviour mb in behaviours.ToArray())
                if (mb.started && Runs(mb)) Call(mb, method);
        }

        /// <summary>Calls a method on every live MonoBehaviour that has it (as Unity does for OnLevelWasLoaded and the networking callbacks).</summary>
        public static void Broadcast(string method, params object[] args)
        {
            foreach (MonoBehaviour mb in behaviours.ToArray())
                if (mb.awoken && !mb.destroyed && mb.gameObject.activeInHierarchy) CallMethod(mb, method, args);
        }

        static readonly Dictionary<(Type, string, int), MethodInfo> methodCache = new Dictionary<(Type, string, int), MethodInfo>();
        static MethodInfo FindMethod(Type type, string name, int argc)
        {
            var key = (type, name, argc);
            if (methodCache.TryGetValue(key, out MethodInfo m)) return m;
            for (Type t = type; t != null && m == null; t = t.BaseType)
            {
                MethodInfo[] candidates = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                    .Where(x => x.Name == name && !x.IsAbstract).ToArray();
                m = candidates.FirstOrDefault(x => x.GetParameters().Length == argc)
                    ?? (argc == 1 ? candidates.FirstOrDefault(x => x.GetParameters().Length == 0) : null);
            }
            return methodCache[key] = m;
        }

        static object Call(MonoBehaviour mb, string name) { return CallMethod(mb, name, new object[0]); }

        /// <summary>Calls a method by name as Unity's messages do; script exceptions are logged and recorded, not thrown.</summary>
        public static object CallMethod(object target, string name, object[] args)
        {
            MethodInfo m = FindMethod(target.GetType(), name, args.Length);
            if (m == null) return null;
            try { return m.Invoke(target, m.GetParameters().Length == 0 ? null : args); }
            catch (TargetInvocationException e) { Report(e.InnerException); return null; }
        }
        internal static bool HasMethod(object target, string name, int argc) { return FindMethod(target.GetType(), name, argc) != null; }

        public static void Report(Exception e)
        {
            Errors.Add(e);
            Log("Exception: " + e.GetType().Name + ": " + e.Message + "\n" + e.StackTrace);
        }

        internal static bool Message(GameObject go, string method, object value)
        {
            bool received = false;
            foreach (Component c in go.components.ToArray())
            {
                if (!(c is MonoBehaviour mb) || mb.destroyed) continue;
                int argc = value == null && FindMethod(mb.GetType(), method, 1) == null ? 0 : 1;
                if (FindMethod(mb.GetType(), method, argc) == null) continue;
                received = true;
                CallMethod(mb, method, argc == 0 ? new object[0] : new[] { value });
            }
            return received;
        }

        // ---- coroutines ----
        internal static Coroutine StartCoroutine(MonoBehaviour mb, IEnumerator routine)
        {
            if (routine == null) return null;
            if (!mb.gameObject.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the the game object '" + mb.name + "' is inactive!");
                return null;
            }
            var c = new Coroutine(mb, routine);
            mb.coroutines.Add(c);
            coroutines.Add(c);
            Step(c);
            return c;
        }

        static void Step(Coroutine c)
        {
            bool more;
            try { more = c.routine.MoveNext(); }
            catch (Exception e) { Report(e); more = false; }
            if (!more) { c.done = true; return; }
            object y = c.routine.Current;
            if (y is IEnumerator nested) y = StartCoroutine(c.owner, nested);
            if (y is WaitForSeconds w) w.until = time + w.seconds;
            c.waitingFor = y;
        }

        enum Phase { Fixed, Update, EndOfFrame }
        static void RunCoroutines(Phase phase)
        {
            foreach (Coroutine c in coroutines.ToArray())
            {
                if (c.done || c.owner.destroyed) { c.done = true; continue; }
                object w = c.waitingFor;
                bool ready;
                if (w is WaitForFixedUpdate) ready = phase == Phase.Fixed;
                else if (w is WaitForEndOfFrame) ready = phase == Phase.EndOfFrame;
                else if (phase != Phase.Update) ready = false;
                else if (w is WaitForSeconds s) ready = time >= s.until - 1e-5f;
                else if (w is Coroutine inner) ready = inner.done;
                else if (w is YieldInstruction yi) ready = !yi.KeepWaiting;
                else ready = true;
                if (ready) Step(c);
            }
            coroutines.RemoveAll(c => c.done);
            foreach (MonoBehaviour mb in behaviours) mb.coroutines.RemoveAll(c => c.done);
        }

        // ---- destroying ----
        internal static void DestroyLater(Object obj, float delay) { toDestroy.Add(new KeyValuePair<Object, float>(obj, time + delay)); }

        internal static void DestroyNow(Object obj)
        {
            if (obj.destroyed) return;
            if (obj is GameObject go)
            {
                foreach (Transform t in go.transform.SelfAndDescendants().Reverse().ToArray())
                {
                    foreach (Component c in t.gameObject.components.ToArray()) DestroyComponent(c);
                    t.gameObject.destroyed = true;
                    assets.Remove(t.gameObject);
                }
                go.transform.parent?.children.Remove(go.transform);
                gameObjects.RemoveAll(g => g.destroyed);
            }
            else if (obj is Transform) Debug.LogError("Destroying the transform component is not permitted. Destroy the GameObject instead.");
            else if (obj is Component comp) { DestroyComponent(comp); comp.gameObject.components.Remove(comp); }
            else obj.destroyed = true;
        }

        static void DestroyComponent(Component c)
        {
            if (c.destroyed) return;
            if (c is MonoBehaviour mb)
            {
                StopAll(mb);
                if (mb.enableCalled) { mb.enableCalled = false; Call(mb, "OnDisable"); }
                if (mb.awoken) Call(mb, "OnDestroy");
                behaviours.Remove(mb);
            }
            c.destroyed = true;
        }

        // ---- scenes ----
        internal static void RequestLevel(int index)
        {
            if (index < 0 || index >= Scenes.Count) { Debug.LogError("Level " + index + " couldn't be loaded because it has not been added to the build settings."); return; }
            pendingLevel = index;
        }
        internal static AsyncOperation Pending(AsyncOperation op) { asyncOperations.Add(op); return op; }
        internal static bool LevelPending { get { return pendingLevel >= 0; } }

        /// <summary>Loads a scene at once: everything not kept on load is destroyed, the builder runs, then Awake/OnEnable and OnLevelWasLoaded.</summary>
        public static void LoadScene(int index)
        {
            pendingLevel = -1;
            foreach (GameObject go in gameObjects.Where(g => g.transform.parent == null && !g.keepOnLoad).ToArray()) DestroyNow(go);
            loadedLevel = index;
            levelLoadTime = time;
            Build(Scenes[index].Build);
            Broadcast("OnLevelWasLoaded", index);
        }

        /// <summary>Runs a builder as a scene load does: inspector values are set before Awake runs.</summary>
        public static void Build(Action build)
        {
            var outer = deferredAwake;
            deferredAwake = new List<MonoBehaviour>();
            List<MonoBehaviour> list = deferredAwake;
            try { build?.Invoke(); }
            finally { deferredAwake = outer; }
            foreach (MonoBehaviour mb in list)
                if (!mb.destroyed && mb.gameObject.activeInHierarchy) Awaken(mb);
        }

        // ---- the frame ----
        /// <summary>Runs one frame: Start, FixedUpdate, physics, OnMouseDown, Update, coroutines, LateUpdate, OnGUI, end of frame, destroy, level load.</summary>
        public static void Frame()
        {
            frameCount++;
            Input.BeginFrame(frameCount);
            CallStarts();
            fixedPhase = true;
            CallAll("FixedUpdate");
            PhysicsStep?.Invoke();
            RunCoroutines(Phase.Fixed);
            fixedPhase = false;
            CallStarts();
            if (Input.GetMouseButtonDown(0)) MouseDown();
            else if (Input.GetMouseButton(0) && mousePressed != null) Message(mousePressed, "OnMouseDrag", null);
            if (Input.GetMouseButtonUp(0) && mousePressed != null) { Message(mousePressed, "OnMouseUp", null); mousePressed = null; }
            CallAll("Update");
            RunCoroutines(Phase.Update);
            CallAll("LateUpdate");
            GUI.BeginFrame();
            foreach (MonoBehaviour mb in behaviours.ToArray())
                if (mb.started && Runs(mb) && HasMethod(mb, "OnGUI", 0)) { GUI.BeginCall(); Call(mb, "OnGUI"); }
            GUI.EndFrame();
            RunCoroutines(Phase.EndOfFrame);
            foreach (var pair in toDestroy.ToArray())
                if (time >= pair.Value - 1e-5f) { toDestroy.Remove(pair); DestroyNow(pair.Key); }
            foreach (AsyncOperation op in asyncOperations.ToArray())
                if (frameCount >= op.readyFrame && op.allowSceneActivation) { asyncOperations.Remove(op); op.onDone?.Invoke(); op.done = true; }
            if (pendingLevel >= 0) LoadScene(pendingLevel);
            time += FrameTime * Time.timeScale;
        }

        /// <summary>As Unity does on a click: OnMouseDown goes to the collider under the mouse, seen from the main camera; that
        /// collider hears OnMouseDrag each frame the button stays down and OnMouseUp when it is released.</summary>
        static void MouseDown()
        {
            Camera camera = Camera.main;
            if (camera != null && Physics.Raycast(camera.ScreenPointToRay(Input.mousePosition), out RaycastHit hit))
                Message(mousePressed = hit.collider.gameObject, "OnMouseDown", null);
        }
        static GameObject mousePressed;

        public static void Run(int frames) { for (int i = 0; i < frames && !quitRequested; i++) Frame(); }

        // ---- the player's input ----
        /// <summary>Clicks what the last frame drew with this text (a button or a label): a mouse press and release at its centre (a label's: its text's).</summary>
        public static bool Click(string label)
        {
            Vector2? at = GUI.FindDrawn(label);
            if (at == null) return false;
            Tap(at.Value);
            return true;
        }
        /// <summary>Presses and releases the left mouse button at a point in GUI coordinates (origin top left), over the next two frames.</summary>
        public static void Tap(Vector2 guiPoint) { Input.ScheduleTap(frameCount + 1, guiPoint); }
        /// <summary>Presses a mouse button (0 left, 1 right) at one point, moves it to the other over the frames, and releases it.</summary>
        public static void Drag(Vector2 fromGui, Vector2 toGui, int frames, int button = 0) { Input.ScheduleDrag(frameCount + 1, fromGui, toGui, frames, button); }
        /// <summary>Turns the mouse wheel for one frame (Input.GetAxis("Mouse ScrollWheel")).</summary>
        public static void Scroll(float amount) { Input.ScheduleScroll(frameCount + 1, amount); }
        public static void Press(KeyCode key, int frames = 1) { Input.ScheduleKey(frameCount + 1, key, frames); }
        public static void Type(string text) { Input.ScheduleText(frameCount + 1, text); }
        /// <summary>What OnGUI drew in the last frame, a line per item.</summary>
        public static string Screen { get { return GUI.LastScreen; } }
    }
}
