// Stand-in for UnityEngine's animation types: the legacy Animation (a clip plays for its length in game time, queued clips, clip
// events), AnimationCurve (real Hermite evaluation) and the Animator (parameters; the current state of each layer with its
// normalized time; IK, look-at and bone look-ups; StateMachineBehaviour enter/exit when a layer's state changes; OnAnimatorMove and
// OnAnimatorIK sent to the scripts beside it; root motion where DefineRootMotion says what the controller's motions give). Nothing
// is posed.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace UnityEngine
{
    public enum WrapMode { Default = 0, Once = 1, Clamp = 1, Loop = 2, PingPong = 4, ClampForever = 8 }
    public enum AvatarIKGoal { LeftFoot = 0, RightFoot = 1, LeftHand = 2, RightHand = 3 }
    public enum AvatarTarget { Root, Body, LeftFoot, RightFoot, LeftHand, RightHand }
    public enum HumanBodyBones
    {
        Hips, LeftUpperLeg, RightUpperLeg, LeftLowerLeg, RightLowerLeg, LeftFoot, RightFoot, Spine, Chest, Neck, Head,
        LeftShoulder, RightShoulder, LeftUpperArm, RightUpperArm, LeftLowerArm, RightLowerArm, LeftHand, RightHand, LeftToes, RightToes,
        LeftEye, RightEye, Jaw,
        LeftThumbProximal, LeftThumbIntermediate, LeftThumbDistal, LeftIndexProximal, LeftIndexIntermediate, LeftIndexDistal,
        LeftMiddleProximal, LeftMiddleIntermediate, LeftMiddleDistal, LeftRingProximal, LeftRingIntermediate, LeftRingDistal,
        LeftLittleProximal, LeftLittleIntermediate, LeftLittleDistal,
        RightThumbProximal, RightThumbIntermediate, RightThumbDistal, RightIndexProximal, RightIndexIntermediate, RightIndexDistal,
        RightMiddleProximal, RightMiddleIntermediate, RightMiddleDistal, RightRingProximal, RightRingIntermediate, RightRingDistal,
        RightLittleProximal, RightLittleIntermediate, RightLittleDistal, LastBone
    }

    public struct Keyframe
    {
        public float time, value, inTangent, outTangent;
        public Keyframe(float time, float value, float inTangent, float outTangent) { this.time = time; this.value = value; this.inTangent = inTangent; this.outTangent = outTangent; }
    }

    public class AnimationCurve
    {
        readonly Keyframe[] keys;
        public AnimationCurve(params Keyframe[] keys) { this.keys = (keys ?? new Keyframe[0]).OrderBy(k => k.time).ToArray(); }

        // Cubic Hermite between neighbouring keys with their tangents; an infinite tangent holds the value (a step); clamped outside.
        public float Evaluate(float time)
        {
            if (keys.Length == 0) return 0f;
            if (time <= keys[0].time) return keys[0].value;
            if (time >= keys[keys.Length - 1].time) return keys[keys.Length - 1].value;
            int i = 1;
            while (keys[i].time < time) i++;
            Keyframe a = keys[i - 1], b = keys[i];
            float dt = b.time - a.time;
            if (dt <= 0f) return b.value;
            if (float.IsInfinity(a.outTangent) || float.IsInfinity(b.inTangent)) return a.value;
            float t = (time - a.time) / dt, t2 = t * t, t3 = t2 * t;
            return (2f * t3 - 3f * t2 + 1f) * a.value + (t3 - 2f * t2 + t) * a.outTangent * dt + (-2f * t3 + 3f * t2) * b.value + (t3 - t2) * b.inTangent * dt;
        }
    }

    public class AnimationEvent
    {
        public string functionName = "";
        public float time;
        public SendMessageOptions messageOptions = SendMessageOptions.RequireReceiver;
    }

    public class AnimationClip : Object
    {
        internal readonly List<AnimationEvent> eventList = new List<AnimationEvent>();
        // Settable here (a stand-in control for the Player): Unity works the length out from the clip's curves.
        public float length { get; set; } = 1f;
        public float frameRate = 60f;
        public void AddEvent(AnimationEvent evt) { eventList.Add(evt); }
        public AnimationEvent[] events { get { return eventList.ToArray(); } set { eventList.Clear(); eventList.AddRange(value); } }
    }

    public class AnimationState
    {
        public AnimationState(AnimationClip clip, string name) { this.clip = clip; this.name = name; }
        public AnimationClip clip { get; private set; }
        public string name;
        public int layer;
        public float time, speed = 1f, weight;
        public bool enabled;
        public WrapMode wrapMode;
        public float length { get { return clip == null ? 0f : clip.length; } }
        public float normalizedTime { get { return length > 0f ? time / length : 0f; } set { time = value * length; } }
        /// <summary>
        /// Ignored in this stub, which poses nothing; in Unity the state then animates only that
        /// transform and, by default, its children.
        /// </summary>
        public void AddMixingTransform(Transform mix) { }
        // Unity's AnimationState is a TrackedReference: it tests as a bool.
        public static implicit operator bool(AnimationState s) { return !ReferenceEquals(s, null); }
        internal AnimationState Copy() { return (AnimationState)MemberwiseClone(); }
        internal bool Loops { get { return wrapMode == WrapMode.Loop || wrapMode == WrapMode.PingPong; } }
    }

    public class Animation : Behaviour
    {
        static Animation() { Engine.PhysicsStep += StepAll; }
        public Animation() { owner = GetInstanceID(); }

        // Instantiate copies fields only: a copy takes its own states on first use.
        int owner;
        bool autoPlayed;
        Dictionary<string, AnimationState> states = new Dictionary<string, AnimationState>();
        List<string> queue = new List<string>();
        AnimationClip defaultClip;
        public bool playAutomatically = true;

        Dictionary<string, AnimationState> States
        {
            get
            {
                if (owner != GetInstanceID())
                {
                    owner = GetInstanceID();
                    states = states.ToDictionary(p => p.Key, p => p.Value.Copy());
                    queue = new List<string>(queue);
                    autoPlayed = false;
                }
                return states;
            }
        }

        // The default clip plays when the component first runs in the scene.
        void AutoPlay()
        {
            _ = States;
            if (autoPlayed || !isActiveAndEnabled || Engine.IsAsset(gameObject)) return;
            autoPlayed = true;
            if (playAutomatically && defaultClip != null) Start(defaultClip.name);
        }

        public AnimationClip clip
        {
            get { return defaultClip; }
            set { defaultClip = value; if (value != null && !States.ContainsKey(value.name)) AddClip(value, value.name); }
        }
        public void AddClip(AnimationClip clip, string newName) { States[newName] = new AnimationState(clip, newName); }
        public void RemoveClip(string clipName) { States.Remove(clipName); }
        public AnimationClip GetClip(string name) { return States.TryGetValue(name, out AnimationState s) ? s.clip : null; }
        public AnimationState this[string name] { get { AutoPlay(); return States.TryGetValue(name, out AnimationState s) ? s : null; } }

        public bool isPlaying { get { AutoPlay(); return States.Values.Any(s => s.enabled); } }
        public bool IsPlaying(string name) { AutoPlay(); return States.TryGetValue(name, out AnimationState s) && s.enabled; }

        // Other states of the same layer stop; a state already playing goes on without rewinding.
        bool Start(string name)
        {
            if (!States.TryGetValue(name, out AnimationState state))
            {
                Debug.LogWarning("The animation state " + name + " could not be played because it couldn't be found!");
                return false;
            }
            foreach (AnimationState other in States.Values)
                if (other != state && other.layer == state.layer && other.enabled) { other.enabled = false; other.time = 0f; }
            state.enabled = true;
            state.weight = 1f;
            return true;
        }
        public bool Play(string animation) { AutoPlay(); return Start(animation); }
        /// <summary>
        /// This stub plays the clip at once; Unity's CrossFade fades the clip in, and the others of
        /// its layer out, over 0.3 seconds by default.
        /// </summary>
        public void CrossFade(string animation) { Play(animation); }
        // Queued clips start, one after another, once nothing else plays.
        public AnimationState PlayQueued(string animation)
        {
            AutoPlay();
            if (!States.ContainsKey(animation)) return null;
            queue.Add(animation);
            // This stub returns the clip's own state; Unity plays a queued clip through a
            // duplicate state and returns that copy.
            return States[animation];
        }
        /// <summary>
        /// There is no fade here, so the queued clip starts outright when its turn comes, where
        /// Unity cross-fades into it.
        /// </summary>
        public AnimationState CrossFadeQueued(string animation) { return PlayQueued(animation); }

        static void StepAll()
        {
            float dt = Time.deltaTime;
            foreach (GameObject go in Engine.AllGameObjects())
                if (go.activeInHierarchy)
                    foreach (Animation a in go.GetComponents<Animation>())
                        if (a.enabled) a.Step(dt);
        }

        void Step(float dt)
        {
            AutoPlay();
            foreach (AnimationState s in States.Values.ToArray())
            {
                if (!s.enabled) continue;
                float before = s.time;
                s.time += dt * s.speed;
                if (s.clip != null && s.length > 0f)
                    foreach (AnimationEvent e in s.clip.eventList.ToArray())
                        for (int k = s.Loops ? Mathf.FloorToInt(before / s.length) : 0; k <= (s.Loops ? Mathf.FloorToInt(s.time / s.length) : 0); k++)
                        {
                            float at = e.time + k * s.length;
                            if (at >= before && at < s.time) gameObject.SendMessage(e.functionName, null, e.messageOptions);
                        }
                if (!s.Loops && s.wrapMode != WrapMode.ClampForever && s.time >= s.length) { s.enabled = false; s.time = 0f; }
            }
            if (queue.Count > 0 && !States.Values.Any(s => s.enabled))
            {
                string next = queue[0];
                queue.RemoveAt(0);
                Start(next);
            }
        }
    }

    public struct AnimatorStateInfo
    {
        internal int m_Full, m_Short, m_Tag;
        internal float m_Time;
        // True for the state's name or its full path ("Base Layer.name").
        public bool IsName(string name) { int h = Animator.StringToHash(name); return m_Full != 0 && (h == m_Full || h == m_Short); }
        public bool IsTag(string tag) { return m_Tag != 0 && Animator.StringToHash(tag) == m_Tag; }
        public int nameHash { get { return m_Full; } }
        public float normalizedTime { get { return m_Time; } }
    }

    public struct AnimatorTransitionInfo
    {
        /// <summary>
        /// This is always false because no transition ever runs in this stub; Unity compares the
        /// name with the user name given to the current transition.
        /// </summary>
        public bool IsUserName(string name) { return false; }
        public float normalizedTime { get { return 0f; } }
    }

    public struct MatchTargetWeightMask
    {
        public Vector3 positionXYZWeight;
        public float rotationWeight;
        public MatchTargetWeightMask(Vector3 positionXYZWeight, float rotationWeight) { this.positionXYZWeight = positionXYZWeight; this.rotationWeight = rotationWeight; }
    }

    public class RuntimeAnimatorController : Object { }

    public class AnimatorOverrideController : RuntimeAnimatorController
    {
        readonly Dictionary<string, AnimationClip> overrides = new Dictionary<string, AnimationClip>();
        public RuntimeAnimatorController runtimeAnimatorController;
        public AnimationClip this[string name]
        {
            get { return overrides.TryGetValue(name, out AnimationClip c) ? c : null; }
            set { overrides[name] = value; }
        }
    }

    // Unity's is a ScriptableObject; the Animator calls these (virtual) methods.
    public class StateMachineBehaviour : Object
    {
        public virtual void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) { }
        public virtual void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) { }
    }

    public class Animator : Behaviour
    {
        static Animator() { Engine.PhysicsStep += StepAll; }
        public Animator() { owner = GetInstanceID(); }

        sealed class State
        {
            internal int full, shrt, tag, serial;
            internal float time, length;
            internal State Copy() { return (State)MemberwiseClone(); }
        }

        // Instantiate copies fields only: a copy takes its own parameters, states and behaviours on first use.
        sealed class Data
        {
            internal Dictionary<int, object> parameters = new Dictionary<int, object>();
            internal List<string> layers = new List<string> { "Base Layer" };
            internal Dictionary<int, float> weights = new Dictionary<int, float>();
            internal Dictionary<int, State> current = new Dictionary<int, State>(), entered = new Dictionary<int, State>();
            internal Dictionary<string, KeyValuePair<float, string>> defined = new Dictionary<string, KeyValuePair<float, string>>();
            internal List<StateMachineBehaviour> behaviours = new List<StateMachineBehaviour>();
            internal Func<Animator, Vector3> rootVelocity;
            internal Data Clone()
            {
                return new Data
                {
                    parameters = new Dictionary<int, object>(parameters), layers = new List<string>(layers), weights = new Dictionary<int, float>(weights),
                    current = current.ToDictionary(p => p.Key, p => p.Value.Copy()), entered = entered.ToDictionary(p => p.Key, p => p.Value.Copy()),
                    defined = new Dictionary<string, KeyValuePair<float, string>>(defined), rootVelocity = rootVelocity,
                    behaviours = behaviours.Select(b => (StateMachineBehaviour)Instantiate(b)).ToList()
                };
            }
        }
        int owner;
        Data data = new Data();
        Data D { get { if (owner != GetInstanceID()) { owner = GetInstanceID(); data = data.Clone(); } return data; } }
        static int serials;

        public RuntimeAnimatorController runtimeAnimatorController;
        public bool applyRootMotion, logWarnings = true;
        public float feetPivotActive, speed = 1f;

        // ---- stand-in controls (not Unity API): what the missing controller would give ----
        /// <summary>A behaviour told of every state change of every layer (stand-in control).</summary>
        public void AddBehaviour(StateMachineBehaviour b) { D.behaviours.Add(b); }
        /// <summary>The controller's layer names, base layer first (stand-in control; default one "Base Layer").</summary>
        public void SetLayers(params string[] names) { D.layers = names.ToList(); }
        /// <summary>A state's length in seconds (default 1) and tag (default none) (stand-in control).</summary>
        public void DefineState(string name, float length, string tag = null) { D.defined[name] = new KeyValuePair<float, string>(length, tag); }
        /// <summary>The root's velocity that the controller's motions give for its parameters (stand-in control; default none). With
        /// applyRootMotion the root moves so each update: deltaPosition and rootPosition, or the transform when no script takes OnAnimatorMove.</summary>
        public void DefineRootMotion(Func<Animator, Vector3> velocity) { D.rootVelocity = velocity; }
        /// <summary>The parameters set so far, by name, with their values (stand-in control: what the editor's Animator window shows).</summary>
        public IEnumerable<KeyValuePair<string, object>> ParameterValues
        {
            get { return D.parameters.Select(p => new KeyValuePair<string, object>(names.TryGetValue(p.Key, out string n) ? n : p.Key.ToString(), p.Value)); }
        }

        // ---- parameters, by name or by hash ----
        static readonly Dictionary<int, string> names = new Dictionary<int, string>();
        // CRC-32 of the UTF-8 bytes: the same int for the same string in every run.
        public static int StringToHash(string name)
        {
            uint crc = 0xFFFFFFFFu;
            foreach (byte b in Encoding.UTF8.GetBytes(name ?? ""))
            {
                crc ^= b;
                for (int k = 0; k < 8; k++) crc = (crc & 1) != 0 ? (crc >> 1) ^ 0xEDB88320u : crc >> 1;
            }
            int hash = (int)~crc;
            names[hash] = name ?? "";
            return hash;
        }
        T Get<T>(int id) { return D.parameters.TryGetValue(id, out object v) && v is T t ? t : default(T); }
        public void SetBool(string name, bool value) { D.parameters[StringToHash(name)] = value; }
        public bool GetBool(string name) { return Get<bool>(StringToHash(name)); }
        public void SetFloat(string name, float value) { D.parameters[StringToHash(name)] = value; }
        public float GetFloat(string name) { return Get<float>(StringToHash(name)); }
        public void SetInteger(string name, int value) { D.parameters[StringToHash(name)] = value; }
        public int GetInteger(string name) { return Get<int>(StringToHash(name)); }
        public void SetVector(string name, Vector3 value) { D.parameters[StringToHash(name)] = value; }
        public Vector3 GetVector(string name) { return Get<Vector3>(StringToHash(name)); }
        // No state machine consumes a trigger here: it stays set.
        public void SetTrigger(string name) { D.parameters[StringToHash(name)] = true; }

        // ---- layers and states ----
        public int layerCount { get { return D.layers.Count; } }
        public string GetLayerName(int layerIndex) { return layerIndex >= 0 && layerIndex < D.layers.Count ? D.layers[layerIndex] : ""; }
        public float GetLayerWeight(int layerIndex) { return D.weights.TryGetValue(layerIndex, out float w) ? w : layerIndex == 0 ? 1f : 0f; }
        public void SetLayerWeight(int layerIndex, float weight) { D.weights[layerIndex] = weight; }

        // A state named "name" or by full path "Layer.name"; an unknown hash is kept as it is. Playing the current state again
        // only moves its time (when one is given).
        void Enter(string name, int hash, int layer, float normalizedTime)
        {
            // A layer of -1 means the base layer in this stub; Unity instead plays the first layer
            // that holds a state of that name or hash.
            if (layer < 0) layer = 0;
            D.current.TryGetValue(layer, out State cur);
            if (name == null && hash == 0 && cur == null) return;
            int full = hash, shrt = hash;
            if (name == null && hash == 0) full = cur.full;
            string shortName = name == null ? null : name.Substring(name.LastIndexOf('.') + 1);
            if (name != null)
            {
                full = StringToHash(name.Contains(".") ? name : GetLayerName(layer) + "." + name);
                shrt = StringToHash(shortName);
            }
            if (cur != null && cur.full == full)
            {
                if (!float.IsNegativeInfinity(normalizedTime)) cur.time = normalizedTime;
                return;
            }
            var def = new KeyValuePair<float, string>(1f, null);
            if (shortName != null && !D.defined.TryGetValue(name, out def) && !D.defined.TryGetValue(shortName, out def)) def = new KeyValuePair<float, string>(1f, null);
            D.current[layer] = new State
            {
                full = full, shrt = shrt, serial = ++serials, length = def.Key > 0f ? def.Key : 1f, tag = def.Value == null ? 0 : StringToHash(def.Value),
                time = float.IsNegativeInfinity(normalizedTime) ? 0f : normalizedTime
            };
        }
        public void Play(string stateName, int layer = -1, float normalizedTime = float.NegativeInfinity) { Enter(stateName, 0, layer, normalizedTime); }
        public void Play(int stateNameHash, int layer = -1, float normalizedTime = float.NegativeInfinity)
        {
            Enter(names.TryGetValue(stateNameHash, out string n) && stateNameHash != 0 ? n : null, stateNameHash, layer, normalizedTime);
        }
        public void PlayInFixedTime(int stateNameHash, int layer = -1, float fixedTime = float.NegativeInfinity)
        {
            D.current.TryGetValue(layer < 0 ? 0 : layer, out State cur);
            Play(stateNameHash, layer, float.IsNegativeInfinity(fixedTime) ? fixedTime : fixedTime / (cur != null && stateNameHash == 0 ? cur.length : 1f));
        }

        static AnimatorStateInfo Info(State s) { return s == null ? new AnimatorStateInfo() : new AnimatorStateInfo { m_Full = s.full, m_Short = s.shrt, m_Tag = s.tag, m_Time = s.time }; }
        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex) { D.current.TryGetValue(layerIndex, out State s); return Info(s); }
        /// <summary>
        /// With no transitions there is never a next state, so this stub always answers an empty
        /// one and IsInTransition false; Unity reports the target state while a transition is under
        /// way.
        /// </summary>
        public AnimatorStateInfo GetNextAnimatorStateInfo(int layerIndex) { return new AnimatorStateInfo(); }
        public AnimatorTransitionInfo GetAnimatorTransitionInfo(int layerIndex) { return new AnimatorTransitionInfo(); }
        public bool IsInTransition(int layerIndex) { return false; }

        static void StepAll()
        {
            float dt = Time.deltaTime;
            foreach (GameObject go in Engine.AllGameObjects())
                if (go.activeInHierarchy)
                    foreach (Animator a in go.GetComponents<Animator>())
                        if (a.enabled) a.Step(dt);
        }

        // Behaviours hear of a layer's state change on the animator's next update; then the state's time advances.
        void Step(float dt)
        {
            bodyPos = null; bodyRot = null;
            delta = applyRootMotion && D.rootVelocity != null ? D.rootVelocity(this) * dt : Vector3.zero;
            foreach (int layer in D.current.Keys.ToArray())
            {
                State cur = D.current[layer];
                D.entered.TryGetValue(layer, out State was);
                if (was == null || was.serial != cur.serial)
                {
                    D.entered[layer] = cur;
                    if (was != null) Tell(false, was, layer);
                    Tell(true, cur, layer);
                }
            }
            foreach (State s in D.current.Values) s.time += dt * speed / s.length;
            // The scripts beside the animator hear of its update as in Unity: OnAnimatorMove, then OnAnimatorIK for each layer.
            MonoBehaviour[] scripts = GetComponents<MonoBehaviour>().Where(mb => mb.isActiveAndEnabled).ToArray();
            foreach (MonoBehaviour mb in scripts) Engine.CallMethod(mb, "OnAnimatorMove", new object[0]);
            if (!scripts.Any(mb => Engine.HasMethod(mb, "OnAnimatorMove", 0))) transform.position += delta;
            for (int layer = 0; layer < layerCount; layer++)
                foreach (MonoBehaviour mb in scripts) Engine.CallMethod(mb, "OnAnimatorIK", new object[] { layer });
        }
        void Tell(bool enter, State s, int layer)
        {
            foreach (StateMachineBehaviour b in D.behaviours.ToArray())
            {
                try { if (enter) b.OnStateEnter(this, Info(s), layer); else b.OnStateExit(this, Info(s), layer); }
                catch (Exception e) { Engine.Report(e); }
            }
        }

        // ---- root, body, bones, IK: no pose is computed; set values hold for the frame ----
        public Vector3 rootPosition { get { return transform.position + delta; } set { transform.position = value; } }
        Vector3 delta;
        public Quaternion rootRotation { get { return transform.rotation; } set { transform.rotation = value; } }
        Vector3? bodyPos; Quaternion? bodyRot;
        // The hips bone if there is one, else a metre above the root.
        public Vector3 bodyPosition
        {
            get { Transform hips = GetBoneTransform(HumanBodyBones.Hips); return bodyPos ?? (hips != null ? hips.position : transform.position + transform.up); }
            set { bodyPos = value; }
        }
        public Quaternion bodyRotation { get { return bodyRot ?? transform.rotation; } set { bodyRot = value; } }
        public Vector3 deltaPosition { get { return delta; } }

        // A descendant named after the bone (case-insensitive), else one whose name contains it.
        public Transform GetBoneTransform(HumanBodyBones humanBoneId)
        {
            // This stub finds the bone by object name; Unity looks it up in the humanoid avatar's
            // bone mapping and gives null on a generic rig.
            string bone = humanBoneId.ToString();
            Transform[] all = transform.SelfAndDescendants().Skip(1).ToArray();
            return all.FirstOrDefault(t => string.Equals(t.name, bone, StringComparison.OrdinalIgnoreCase))
                ?? all.FirstOrDefault(t => t.name.IndexOf(bone, StringComparison.OrdinalIgnoreCase) >= 0);
        }

        Vector3?[] ikPosition = new Vector3?[4];
        Quaternion?[] ikRotation = new Quaternion?[4];
        float[] ikPositionWeight = new float[4], ikRotationWeight = new float[4];
        Vector3 lookAtPosition;
        float lookAtWeight;
        static readonly HumanBodyBones[] goalBones = { HumanBodyBones.LeftFoot, HumanBodyBones.RightFoot, HumanBodyBones.LeftHand, HumanBodyBones.RightHand };
        public void SetIKPosition(AvatarIKGoal goal, Vector3 goalPosition) { ikPosition[(int)goal] = goalPosition; }
        public void SetIKRotation(AvatarIKGoal goal, Quaternion goalRotation) { ikRotation[(int)goal] = goalRotation; }
        public void SetIKPositionWeight(AvatarIKGoal goal, float value) { ikPositionWeight[(int)goal] = value; }
        public void SetIKRotationWeight(AvatarIKGoal goal, float value) { ikRotationWeight[(int)goal] = value; }
        // What was set, else where the limb's bone is (else the root).
        public Vector3 GetIKPosition(AvatarIKGoal goal)
        {
            Transform bone = GetBoneTransform(goalBones[(int)goal]);
            return ikPosition[(int)goal] ?? (bone != null ? bone.position : transform.position);
        }
        public Quaternion GetIKRotation(AvatarIKGoal goal)
        {
            Transform bone = GetBoneTransform(goalBones[(int)goal]);
            return ikRotation[(int)goal] ?? (bone != null ? bone.rotation : transform.rotation);
        }
        /// <summary>
        /// Look-at values are stored but never read, since nothing is posed; in Unity they turn the
        /// head and body toward the point during the IK pass.
        /// </summary>
        public void SetLookAtPosition(Vector3 lookAtPosition) { this.lookAtPosition = lookAtPosition; }
        public void SetLookAtWeight(float weight) { lookAtWeight = weight; }
        /// <summary>
        /// Both do nothing in this stub; Unity's MatchTarget moves the root so the chosen body part
        /// reaches the position and rotation between the two normalized times.
        /// </summary>
        public void MatchTarget(Vector3 matchPosition, Quaternion matchRotation, AvatarTarget targetBodyPart, MatchTargetWeightMask weightMask, float startNormalizedTime, float targetNormalizedTime = 1f) { }
        public void InterruptMatchTarget(bool completeMatch = true) { }
    }
}
