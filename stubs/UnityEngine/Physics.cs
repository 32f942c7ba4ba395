// Stand-in for UnityEngine's physics: colliders (world bounds from their shapes), Rigidbody moving by its velocity (no collision
// response), ray/line/sphere casts against box colliders in their own space and other colliders' world bounds, overlaps against
// world bounds, and trigger/collision messages when bounds overlap.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public enum ForceMode { Force = 0, Impulse = 1, VelocityChange = 2, Acceleration = 5 }

    [Flags]
    public enum RigidbodyConstraints
    {
        None = 0, FreezePositionX = 2, FreezePositionY = 4, FreezePositionZ = 8, FreezeRotationX = 16, FreezeRotationY = 32,
        FreezeRotationZ = 64, FreezePosition = 14, FreezeRotation = 112, FreezeAll = 126
    }

    public struct RaycastHit
    {
        internal Collider m_Collider;
        public Vector3 point { get; set; }
        public Vector3 normal { get; set; }
        public float distance { get; set; }
        /// <summary>
        /// None of these casts ever sets this, so it stays zero. In Unity it is filled in for hits
        /// on mesh colliders.
        /// </summary>
        public Vector3 barycentricCoordinate { get; set; }
        public Collider collider { get { return m_Collider; } }
        // Unity: the transform of the rigidbody that was hit, else of the collider.
        public Transform transform { get { return m_Collider == null ? null : (m_Collider.Body ?? (Component)m_Collider).transform; } }
    }

    /// <summary>
    /// Only the other collider and its GameObject are carried. Unity's Collision also gives contact
    /// points, the relative velocity and the rigidbody.
    /// </summary>
    public class Collision
    {
        readonly Collider other;
        internal Collision(Collider other) { this.other = other; }
        public Collider collider { get { return other; } }
        // Unity: the GameObject of the other rigidbody, else of the other collider.
        public GameObject gameObject { get { return (other.Body ?? (Component)other).gameObject; } }
    }

    /// <summary>
    /// Empty here. Unity's carries the collider that was hit and the contact point and normal.
    /// </summary>
    public class ControllerColliderHit { }

    public class Collider : Component
    {
        public Collider() { Physics.Hook(); }
        public bool enabled { get; set; } = true;
        public bool isTrigger;

        internal bool Live { get { return !destroyed && enabled && gameObject != null && !gameObject.destroyed && gameObject.activeInHierarchy; } }
        // Unity answers empty bounds for a disabled collider.
        public Bounds bounds { get { return Live ? WorldBounds() : new Bounds(); } }
        internal virtual Bounds WorldBounds() { return Box(Vector3.zero, Vector3.one); }

        internal Bounds Box(Vector3 center, Vector3 size)
        {
            Matrix4x4 m = transform.localToWorldMatrix;
            var b = new Bounds(m.MultiplyPoint3x4(center), Vector3.zero);
            for (int i = 0; i < 8; i++)
                b.Encapsulate(m.MultiplyPoint3x4(center + Vector3.Scale(size * 0.5f, new Vector3((i & 1) == 0 ? -1 : 1, (i & 2) == 0 ? -1 : 1, (i & 4) == 0 ? -1 : 1))));
            return b;
        }

        internal Rigidbody Body
        {
            get
            {
                for (Transform t = transform; t != null; t = t.parent)
                {
                    var rb = t.gameObject.GetComponent<Rigidbody>();
                    if (rb != null) return rb;
                }
                return null;
            }
        }

        public bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance)
        {
            hitInfo = new RaycastHit();
            return Live && Physics.Cast(this, ray, 0f, maxDistance, out hitInfo);
        }
    }

    public class BoxCollider : Collider
    {
        public Vector3 center = Vector3.zero, size = Vector3.one;
        internal override Bounds WorldBounds() { return Box(center, size); }
    }

    public class SphereCollider : Collider
    {
        public Vector3 center = Vector3.zero;
        public float radius = 0.5f;
        internal override Bounds WorldBounds()
        {
            Vector3 s = transform.lossyScale;
            float r = radius * Mathf.Max(Mathf.Abs(s.x), Mathf.Abs(s.y), Mathf.Abs(s.z));
            return new Bounds(transform.TransformPoint(center), Vector3.one * 2f * r);
        }
    }

    public class CapsuleCollider : Collider
    {
        public Vector3 center = Vector3.zero;
        public float radius = 0.5f, height = 2f;
        public int direction = 1;
        internal override Bounds WorldBounds() { return Capsule(this, center, radius, height, direction); }

        // The radius scales with the larger of the two other axes' scales, the height with its own axis' scale.
        internal static Bounds Capsule(Collider c, Vector3 center, float radius, float height, int direction)
        {
            Vector3 s = c.transform.lossyScale, axis = Vector3.zero;
            axis[direction] = 1f;
            float r = radius * Mathf.Max(Mathf.Abs(s[(direction + 1) % 3]), Mathf.Abs(s[(direction + 2) % 3]));
            float half = Mathf.Max(height * Mathf.Abs(s[direction]) * 0.5f, r);
            Vector3 w = c.transform.TransformPoint(center), seg = c.transform.rotation * axis * (half - r);
            var b = new Bounds(w + seg, Vector3.one * 2f * r);
            b.Encapsulate(new Bounds(w - seg, Vector3.one * 2f * r));
            return b;
        }
    }

    public class MeshCollider : Collider
    {
        public Mesh sharedMesh;
        internal override Bounds WorldBounds()
        {
            return sharedMesh != null && sharedMesh.bounds.size != Vector3.zero ? Box(sharedMesh.bounds.center, sharedMesh.bounds.size) : Box(Vector3.zero, Vector3.one);
        }
    }

    /// <summary>
    /// Only the capsule's bounds are modelled. Unlike Unity's, this class has no Move, SimpleMove
    /// or isGrounded, and it is never stopped by other colliders.
    /// </summary>
    public class CharacterController : Collider
    {
        public Vector3 center = Vector3.zero;
        public float radius = 0.5f, height = 2f;
        internal override Bounds WorldBounds() { return CapsuleCollider.Capsule(this, center, radius, height, 1); }
    }

    public class Rigidbody : Component
    {
        public Rigidbody() { Physics.Hook(); }
        Vector3 v, w, pendingV, pendingW;
        bool asleep;
        public float mass = 1f, drag = 0f, angularDrag = 0.05f, maxAngularVelocity = 7f;
        public bool useGravity = true, isKinematic, useConeFriction;
        /// <summary>
        /// solverIterationCount and useConeFriction are only stored, and Step reads neither. In
        /// Unity, solverIterationCount sets how many iterations the solver runs for this body.
        /// </summary>
        public int solverIterationCount = 6;
        public RigidbodyConstraints constraints;

        // Setting a non-zero velocity wakes the body, as PhysX does.
        public Vector3 velocity { get { return v; } set { v = value; if (value != Vector3.zero) asleep = false; } }
        public Vector3 angularVelocity { get { return w; } set { w = value; if (value != Vector3.zero) asleep = false; } }
        public bool freezeRotation
        {
            get { return (constraints & RigidbodyConstraints.FreezeRotation) == RigidbodyConstraints.FreezeRotation; }
            set { constraints = value ? constraints | RigidbodyConstraints.FreezeRotation : constraints & ~RigidbodyConstraints.FreezeRotation; }
        }

        // Forces are gathered and applied at the next physics step. Torque takes a unit inertia per unit of mass.
        static Vector3 Change(Vector3 f, ForceMode mode, float m)
        {
            float dt = Time.fixedDeltaTime;
            switch (mode)
            {
                case ForceMode.Force: return f * dt / m;
                case ForceMode.Acceleration: return f * dt;
                case ForceMode.Impulse: return f / m;
                default: return f;
            }
        }
        public void AddForce(Vector3 force) { AddForce(force, ForceMode.Force); }
        public void AddForce(Vector3 force, ForceMode mode) { pendingV += Change(force, mode, mass); asleep = false; }
        public void AddForce(float x, float y, float z) { AddForce(new Vector3(x, y, z), ForceMode.Force); }
        public void AddForce(float x, float y, float z, ForceMode mode) { AddForce(new Vector3(x, y, z), mode); }
        public void AddTorque(Vector3 torque) { AddTorque(torque, ForceMode.Force); }
        public void AddTorque(Vector3 torque, ForceMode mode) { pendingW += Change(torque, mode, mass); asleep = false; }

        public void Sleep() { asleep = true; v = w = pendingV = pendingW = Vector3.zero; }
        public bool IsSleeping() { return asleep || (v.sqrMagnitude < 1e-4f && w.sqrMagnitude < 1e-4f && pendingV == Vector3.zero && pendingW == Vector3.zero); }

        internal void Step(float dt)
        {
            if (isKinematic || asleep) { pendingV = pendingW = Vector3.zero; return; }
            v += pendingV; w += pendingW;
            pendingV = pendingW = Vector3.zero;
            if (useGravity) v += Physics.gravity * dt;
            v *= Mathf.Max(0f, 1f - drag * dt);
            w *= Mathf.Max(0f, 1f - angularDrag * dt);
            for (int i = 0; i < 3; i++)
            {
                if (((int)constraints & (2 << i)) != 0) v[i] = 0f;
                if (((int)constraints & (16 << i)) != 0) w[i] = 0f;
            }
            if (w.magnitude > maxAngularVelocity) w = w.normalized * maxAngularVelocity;
            if (v != Vector3.zero) transform.position += v * dt;
            if (w != Vector3.zero) transform.rotation = Quaternion.AngleAxis(w.magnitude * dt * Mathf.Rad2Deg, w.normalized) * transform.rotation;
        }
    }

    public static class Physics
    {
        const int DefaultRaycastLayers = ~(1 << 2);
        public static Vector3 gravity = new Vector3(0f, -9.81f, 0f);

        // ---- the step: bodies move, then trigger and collision messages for overlapping bounds ----
        static bool hooked;
        static Dictionary<(int, int, bool), (Collider, Collider)> touching = new Dictionary<(int, int, bool), (Collider, Collider)>();
        internal static void Hook()
        {
            if (hooked) return;
            hooked = true;
            Engine.PhysicsStep += Step;
            Engine.ResetHooks += () => { touching.Clear(); gravity = new Vector3(0f, -9.81f, 0f); };
        }

        internal static List<Collider> SceneColliders()
        {
            var list = new List<Collider>();
            foreach (GameObject go in Engine.AllGameObjects())
                if (go.activeInHierarchy)
                    foreach (Component c in go.components)
                        if (c is Collider col && col.Live && col.bounds.size != Vector3.zero) list.Add(col); // a collider scaled to nothing touches nothing
            return list;
        }

        static void Step()
        {
            float dt = Time.fixedDeltaTime;
            foreach (GameObject go in Engine.AllGameObjects())
                if (go.activeInHierarchy)
                    foreach (Component c in go.components.ToArray())
                        if (c is Rigidbody rb && !rb.destroyed) rb.Step(dt);

            // Unity's rules: triggers need a rigidbody (or, here, a character controller) on either side; solid contacts need a
            // non-kinematic rigidbody on either side. Colliders of one body never touch each other.
            List<Collider> all = SceneColliders();
            var bounds = all.ToDictionary(c => c, c => c.bounds);
            var bodies = all.ToDictionary(c => c, c => c.Body);
            var now = new Dictionary<(int, int, bool), (Collider, Collider)>();
            foreach (Collider a in all.Where(c => bodies[c] != null || c is CharacterController).ToArray())
                foreach (Collider b in all)
                {
                    if (b == a) continue;
                    Rigidbody ra = bodies[a], rb = bodies[b];
                    if ((ra != null && ra == rb) || !bounds[a].Intersects(bounds[b])) continue;
                    bool trigger = a.isTrigger || b.isTrigger;
                    bool counts = trigger ? ra != null || rb != null || a is CharacterController || b is CharacterController
                                          : (ra != null && !ra.isKinematic) || (rb != null && !rb.isKinematic);
                    if (!counts) continue;
                    int ia = a.GetInstanceID(), ib = b.GetInstanceID();
                    now[(Math.Min(ia, ib), Math.Max(ia, ib), trigger)] = (a, b);
                }
            var before = touching;
            touching = now;
            // A pair that stopped touching because a collider was disabled or its object
            // deactivated still gets Exit here. A destroyed GameObject is skipped in Deliver.
            // Unity sends no exit message when a collider inside a trigger is deactivated or
            // destroyed.
            foreach (var pair in before) if (!now.ContainsKey(pair.Key)) Send(pair.Value, pair.Key.Item3, "Exit");
            foreach (var pair in now) Send(pair.Value, pair.Key.Item3, before.ContainsKey(pair.Key) ? "Stay" : "Enter");
        }

        static void Send((Collider, Collider) pair, bool trigger, string phase)
        {
            Deliver(pair.Item1, pair.Item2, trigger, phase);
            Deliver(pair.Item2, pair.Item1, trigger, phase);
        }

        // To the collider's GameObject and, when the collider is a child, to its rigidbody's GameObject.
        static void Deliver(Collider self, Collider other, bool trigger, string phase)
        {
            object arg = trigger ? (object)other : new Collision(other);
            string method = (trigger ? "OnTrigger" : "OnCollision") + phase;
            GameObject go = self.gameObject;
            if (go == null || go.destroyed) return;
            go.SendMessage(method, arg, SendMessageOptions.DontRequireReceiver);
            Rigidbody rb = self.Body;
            if (rb != null && rb.gameObject != go) rb.gameObject.SendMessage(method, arg, SendMessageOptions.DontRequireReceiver);
        }

        // ---- queries: against enabled colliders of active objects, triggers included (Unity 5's default): a box collider in its
        // own space (its center and size through its transform), other shapes as their world bounds; a collider that the ray
        // starts inside is not hit, as in Unity ----
        internal static bool Cast(Collider c, Ray ray, float radius, float maxDistance, out RaycastHit hit)
        {
            hit = new RaycastHit();
            var box = c as BoxCollider;
            Matrix4x4 toWorld = box != null ? c.transform.localToWorldMatrix : Matrix4x4.identity, toLocal = toWorld.inverse;
            Bounds b = box != null ? new Bounds(box.center, box.size) : c.bounds;
            Vector3 d = toLocal.MultiplyVector(ray.direction), ext = b.extents;
            if (d == Vector3.zero) return false;   // no direction, or a box scaled to nothing
            for (int i = 0; i < 3; i++) ext[i] += radius * new Vector3(toLocal[i, 0], toLocal[i, 1], toLocal[i, 2]).magnitude;   // the radius in the box's own units
            b.extents = ext;
            if (!b.IntersectRay(new Ray(toLocal.MultiplyPoint3x4(ray.origin), d), out float tNear)) return false;
            tNear /= d.magnitude;   // in world units
            if (tNear < 0f || tNear > maxDistance) return false;
            // The face hit is the one on whose axis the point lies furthest out, relative to the box's size.
            Vector3 rel = toLocal.MultiplyPoint3x4(ray.GetPoint(tNear)) - b.center, n = Vector3.zero;
            int axis = 0;
            for (int i = 1; i < 3; i++)
                if (Math.Abs(rel[i]) * b.extents[axis] > Math.Abs(rel[axis]) * b.extents[i]) axis = i;
            // For spheres, capsules and meshes, this gives the face normal of their world bounds.
            // Unity gives the normal of the real surface, so the two can differ.
            n[axis] = d[axis] > 0f ? -1f : 1f;
            n = toLocal.transpose.MultiplyVector(n).normalized;
            hit = new RaycastHit { m_Collider = c, distance = tNear, normal = n, point = ray.GetPoint(tNear) - n * radius };
            return true;
        }

        static RaycastHit[] CastAll(Ray ray, float radius, float maxDistance, int layerMask)
        {
            var hits = new List<RaycastHit>();
            foreach (Collider c in SceneColliders())
                if ((layerMask & (1 << c.gameObject.layer)) != 0 && Cast(c, ray, radius, maxDistance, out RaycastHit h)) hits.Add(h);
            // Hits are sorted nearest first here. Unity's RaycastAll returns them in no defined
            // order.
            return hits.OrderBy(h => h.distance).ToArray();
        }

        static bool First(Ray ray, float radius, float maxDistance, int layerMask, out RaycastHit hitInfo)
        {
            RaycastHit[] hits = CastAll(ray, radius, maxDistance, layerMask);
            hitInfo = hits.Length > 0 ? hits[0] : new RaycastHit();
            return hits.Length > 0;
        }

        public static bool Raycast(Ray ray, out RaycastHit hitInfo) { return First(ray, 0f, float.PositiveInfinity, DefaultRaycastLayers, out hitInfo); }
        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance) { return First(ray, 0f, maxDistance, DefaultRaycastLayers, out hitInfo); }
        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance, int layerMask) { return First(ray, 0f, maxDistance, layerMask, out hitInfo); }
        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo) { return Raycast(new Ray(origin, direction), out hitInfo); }
        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance) { return Raycast(new Ray(origin, direction), out hitInfo, maxDistance); }
        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance, int layerMask) { return Raycast(new Ray(origin, direction), out hitInfo, maxDistance, layerMask); }
        public static RaycastHit[] RaycastAll(Ray ray) { return CastAll(ray, 0f, float.PositiveInfinity, DefaultRaycastLayers); }
        public static RaycastHit[] RaycastAll(Ray ray, float maxDistance) { return CastAll(ray, 0f, maxDistance, DefaultRaycastLayers); }
        public static bool Linecast(Vector3 start, Vector3 end, out RaycastHit hitInfo, int layerMask)
        {
            return Raycast(new Ray(start, end - start), out hitInfo, (end - start).magnitude, layerMask);
        }
        public static bool SphereCast(Ray ray, float radius, out RaycastHit hitInfo, float maxDistance, int layerMask) { return First(ray, radius, maxDistance, layerMask, out hitInfo); }
        public static Collider[] OverlapSphere(Vector3 position, float radius, int layerMask)
        {
            return SceneColliders().Where(c => (layerMask & (1 << c.gameObject.layer)) != 0 && c.bounds.SqrDistance(position) <= radius * radius).ToArray();
        }
    }
}
