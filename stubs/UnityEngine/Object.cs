// Stand-in for UnityEngine.Object: names, Unity's null semantics for destroyed objects, Find*, Instantiate (deep copy), Destroy.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        static int lastId;
        readonly int instanceId = ++lastId;
        string objectName = "";
        internal bool destroyed;

        public virtual string name { get { return objectName; } set { objectName = value ?? ""; } }
        public int GetInstanceID() { return instanceId; }

        static bool IsNull(Object o) { return ReferenceEquals(o, null) || o.destroyed; }
        public static bool operator ==(Object a, Object b)
        {
            bool an = IsNull(a), bn = IsNull(b);
            if (an || bn) return an == bn;
            return ReferenceEquals(a, b);
        }
        public static bool operator !=(Object a, Object b) { return !(a == b); }
        public static implicit operator bool(Object o) { return !IsNull(o); }
        public override bool Equals(object other) { return other is Object o ? this == o : (other == null && destroyed); }
        public override int GetHashCode() { return instanceId; }
        public override string ToString() { return name + " (" + GetType().FullName + ")"; }

        public static void Destroy(Object obj) { Destroy(obj, 0f); }
        public static void Destroy(Object obj, float t) { if (!IsNull(obj)) Engine.DestroyLater(obj, t); }
        public static void DestroyImmediate(Object obj) { DestroyImmediate(obj, false); }
        public static void DestroyImmediate(Object obj, bool allowDestroyingAssets) { if (!IsNull(obj)) Engine.DestroyNow(obj); }
        public static void DontDestroyOnLoad(Object target)
        {
            GameObject go = target as GameObject ?? (target as Component)?.gameObject;
            if (go != null) go.transform.root.gameObject.keepOnLoad = true;
        }

        public static T FindObjectOfType<T>() where T : Object { return (T)FindObjectOfType(typeof(T)); }
        public static Object FindObjectOfType(Type type) { return FindObjectsOfType(type).FirstOrDefault(); }
        public static T[] FindObjectsOfType<T>() where T : Object { return FindObjectsOfType(typeof(T)).Cast<T>().ToArray(); }
        // The array's element type is the type asked for (code casts the result to T[], as Unity allows).
        public static Object[] FindObjectsOfType(Type type)
        {
            var found = new List<Object>();
            foreach (GameObject go in Engine.AllGameObjects())
            {
                if (!go.activeInHierarchy) continue;
                if (type.IsAssignableFrom(typeof(GameObject))) found.Add(go);
                foreach (Component c in go.components)
                    if (type.IsInstanceOfType(c) && !(c is Behaviour b && !b.enabled)) found.Add(c);
            }
            var typed = (Object[])Array.CreateInstance(typeof(Object).IsAssignableFrom(type) ? type : typeof(Object), found.Count);
            found.CopyTo(typed);
            return typed;
        }

        public static T Instantiate<T>(T original) where T : Object { return (T)Instantiate((Object)original); }
        public static Object Instantiate(Object original, Vector3 position, Quaternion rotation)
        {
            Object copy = Instantiate(original);
            Transform t = copy is GameObject g ? g.transform : (copy as Component)?.transform;
            if (t != null) { t.position = position; t.rotation = rotation; }
            return copy;
        }
        public static Object Instantiate(Object original)
        {
            if (IsNull(original)) throw new ArgumentException("The Object you want to instantiate is null.");
            if (original is Component comp)
            {
                GameObject goCopy = (GameObject)Instantiate(comp.gameObject);
                int index = comp.gameObject.components.IndexOf(comp);
                return goCopy.components[index];
            }
            if (!(original is GameObject source))
            {
                // Any other object is copied shallowly here, so its arrays, lists and other
                // reference fields stay shared with the original. Unity's Instantiate copies
                // serialised fields by value instead.
                Object asset = (Object)original.MemberwiseClone();
                asset.destroyed = false;
                typeof(Object).GetField("instanceId", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(asset, ++lastId);
                return asset;
            }
            var map = new Dictionary<Object, Object>();
            GameObject clone = CloneHierarchy(source, null, map);
            clone.name = source.name + "(Clone)";
            foreach (var pair in map)
                if (pair.Key is Component && !(pair.Key is Transform)) Remap(pair.Value, map);
            // A clone starts its life cycle afresh, with no coroutines of its own.
            foreach (MonoBehaviour mb in map.Values.OfType<MonoBehaviour>())
            {
                mb.awoken = mb.started = mb.enableCalled = false;
                mb.coroutines.Clear();
            }
            clone.AwakeHierarchy();
            return clone;
        }

        static GameObject CloneHierarchy(GameObject source, Transform parent, Dictionary<Object, Object> map)
        {
            var go = new GameObject(source.name, false);
            go.tag = source.tag; go.layer = source.layer; go.activeSelfValue = source.activeSelf;
            map[source] = go;
            Transform st = source.transform, t = go.transform;
            map[st] = t;
            t.SetParent(parent, false);
            t.localPosition = st.localPosition; t.localRotation = st.localRotation; t.localScale = st.localScale;
            foreach (Component c in source.components)
            {
                if (c is Transform) continue;
                // Every field is copied here, including private fields that are not serialised,
                // and Remap then repoints the copied values. A Unity clone gets only serialised
                // fields, so its other fields keep the values its construction gave them.
                var cc = (Component)c.MemberwiseClone();
                cc.destroyed = false;
                typeof(Object).GetField("instanceId", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(cc, ++lastId);
                cc.Attach(go);
                map[c] = cc;
            }
            foreach (Transform child in st.children.ToArray())
                CloneHierarchy(child.gameObject, t, map);
            return go;
        }

        // Fields of the copy that point into the original hierarchy are pointed at the copies; arrays, lists and
        // [Serializable] plain objects are copied too (Unity serialises them by value).
        static void Remap(object copy, Dictionary<Object, Object> map)
        {
            Type stop = copy is Component ? typeof(Component) : typeof(object);
            for (Type type = copy.GetType(); type != null && type != stop; type = type.BaseType)
                foreach (FieldInfo f in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    f.SetValue(copy, CopyValue(f.GetValue(copy), map, 0));
        }

        static object CopyValue(object v, Dictionary<Object, Object> map, int depth)
        {
            if (v == null || depth > 8 || v is string || v is Delegate || v is Type) return v;
            if (v is Object o) return map.TryGetValue(o, out Object mapped) ? mapped : o;
            Type t = v.GetType();
            if (v is Array arr)
            {
                if (t.GetElementType().IsPrimitive) return arr.Clone();
                var a = (Array)arr.Clone();
                for (int i = 0; i < a.Length; i++) a.SetValue(CopyValue(a.GetValue(i), map, depth + 1), i);
                return a;
            }
            if (v is IList list && t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
            {
                var l = (IList)Activator.CreateInstance(t);
                foreach (object e in list) l.Add(CopyValue(e, map, depth + 1));
                return l;
            }
            if (!t.IsPrimitive && !t.IsEnum && t.IsDefined(typeof(SerializableAttribute), false) && t.Namespace != "System")
            {
                object c = typeof(object).GetMethod("MemberwiseClone", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(v, null);
                foreach (FieldInfo f in AllFields(t)) f.SetValue(c, CopyValue(f.GetValue(c), map, depth + 1));
                return c;
            }
            return v;
        }

        static IEnumerable<FieldInfo> AllFields(Type type)
        {
            for (Type t = type; t != null && t != typeof(object); t = t.BaseType)
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    yield return f;
        }
    }

    [AttributeUsage(AttributeTargets.Field)] public class HeaderAttribute : Attribute { public HeaderAttribute(string header) { } }
    [AttributeUsage(AttributeTargets.Field)] public class TooltipAttribute : Attribute { public TooltipAttribute(string tooltip) { } }
    [AttributeUsage(AttributeTargets.Field)] public class RangeAttribute : Attribute { public RangeAttribute(float min, float max) { } }
    [AttributeUsage(AttributeTargets.Method)] public class ContextMenu : Attribute { public ContextMenu(string itemName) { } }
    [AttributeUsage(AttributeTargets.Class)] public class ExecuteInEditMode : Attribute { }
}
