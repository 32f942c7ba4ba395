// Stand-in for Unity 5.3's navigation types (in namespace UnityEngine): the baked mesh is the tops of the scene's floors (the
// colliders on Engine.NavMeshLayers); a scene without one is walkable everywhere, at any height. A NavMeshAgent walks a straight
// line to its destination (the nearest point of the mesh) at its speed, on the floor under it; paths are that straight line. With
// no path, a velocity a script sets moves it.
namespace UnityEngine
{
    public enum NavMeshPathStatus { PathComplete = 0, PathPartial = 1, PathInvalid = 2 }

    public struct NavMeshHit
    {
        public Vector3 position { get; set; }
    }

    public class NavMeshPath
    {
        public Vector3[] corners { get; internal set; } = new Vector3[0];
        public NavMeshPathStatus status { get; internal set; } = NavMeshPathStatus.PathInvalid;
        internal bool Straight(Vector3 from, Vector3 to) { corners = new[] { from, to }; status = NavMeshPathStatus.PathComplete; return true; }
    }

    public static class NavMesh
    {
        public const int AllAreas = -1;
        // Unity answers a position at infinity when no point of the mesh is within maxDistance.
        public static bool SamplePosition(Vector3 sourcePosition, out NavMeshHit hit, float maxDistance, int areaMask)
        {
            bool found = Nearest(sourcePosition, maxDistance, false, out Vector3 onMesh);
            hit = new NavMeshHit { position = found ? onMesh : Vector3.one * float.PositiveInfinity };
            return found;
        }

        // The point of the mesh nearest p within maxDistance (under: straight above or below p); p itself in a scene without a floor.
        internal static bool Nearest(Vector3 p, float maxDistance, bool under, out Vector3 onMesh)
        {
            onMesh = p;
            bool floors = false, found = false;
            foreach (Collider c in Physics.SceneColliders())
            {
                if (c.isTrigger || (Engine.NavMeshLayers & (1 << c.gameObject.layer)) == 0) continue;
                floors = true;
                Bounds b = c.bounds;
                var top = new Vector3(Mathf.Clamp(p.x, b.min.x, b.max.x), b.max.y, Mathf.Clamp(p.z, b.min.z, b.max.z));
                if ((under && (top.x != p.x || top.z != p.z)) || Vector3.Distance(p, top) > maxDistance) continue;
                maxDistance = Vector3.Distance(p, top);
                onMesh = top;
                found = true;
            }
            return found || !floors;
        }
        public static bool FindClosestEdge(Vector3 sourcePosition, out NavMeshHit hit, int areaMask)
        {
            hit = new NavMeshHit { position = sourcePosition };
            return false;
        }
        public static bool CalculatePath(Vector3 sourcePosition, Vector3 targetPosition, int areaMask, NavMeshPath path) { return path.Straight(sourcePosition, targetPosition); }
    }

    public class OffMeshLink : Component { }

    public struct OffMeshLinkData
    {
        public bool valid { get; internal set; }
        public Vector3 startPos { get; internal set; }
        public Vector3 endPos { get; internal set; }
        public OffMeshLink offMeshLink { get; internal set; }
    }

    public class NavMeshObstacle : Behaviour { }

    public class NavMeshAgent : Behaviour
    {
        static NavMeshAgent() { Engine.PhysicsStep += StepAll; }

        public float speed = 3.5f, angularSpeed = 120f, stoppingDistance, radius = 0.5f, height = 2f;
        public bool updatePosition = true, updateRotation = true, autoBraking = true, autoRepath = true, autoTraverseOffMeshLink = true;
        public int avoidancePriority = 50;

        bool hasDestination, moving, stopped, placed, steered;
        Vector3 target, simulated, velocityValue;

        // Where the agent is: the transform, or its own simulated position while updatePosition is off.
        Vector3 Position
        {
            get
            {
                if (!placed || updatePosition) { simulated = transform.position; placed = true; }
                return simulated;
            }
        }

        // Unity refuses these calls on an agent that is not active.
        bool Usable(string call)
        {
            if (isActiveAndEnabled) return true;
            Debug.LogError("\"" + call + "\" can only be called on an active agent that has been placed on a NavMesh.");
            return false;
        }

        public bool SetDestination(Vector3 target)
        {
            // Unity refuses a destination with no point of the mesh within the agent's height.
            if (!Usable("SetDestination") || !NavMesh.Nearest(target, height, false, out Vector3 onMesh)) return false;
            this.target = onMesh;
            hasDestination = moving = true;
            return true;
        }
        public Vector3 destination { get { return hasDestination ? target : Position; } set { SetDestination(value); } }
        public Vector3 pathEndPosition { get { return destination; } }
        public Vector3 steeringTarget { get { return moving ? target : Position; } }
        public Vector3 nextPosition { get { return Position; } set { simulated = value; placed = true; } }
        public float remainingDistance { get { return hasDestination ? Vector3.Distance(Position, target) : 0f; } }
        public bool hasPath { get { return moving; } }
        public bool pathPending { get { return false; } }
        public NavMeshPathStatus pathStatus { get { return NavMeshPathStatus.PathComplete; } }
        public Vector3 velocity { get { return velocityValue; } set { velocityValue = value; steered = true; } }
        public Vector3 desiredVelocity { get { return moving && !stopped ? (target - Position).normalized * speed : Vector3.zero; } }
        public bool isOnNavMesh { get { return isActiveAndEnabled; } }
        public bool isOnOffMeshLink { get { return false; } }
        public OffMeshLinkData currentOffMeshLinkData { get { return new OffMeshLinkData(); } }
        public void ActivateCurrentOffMeshLink(bool activated) { }
        public void CompleteOffMeshLink() { }

        public void Stop() { Stop(false); }
        public void Stop(bool stopUpdates) { if (Usable("Stop")) { stopped = true; velocityValue = Vector3.zero; } }
        public void Resume() { if (Usable("Resume")) stopped = false; }
        public void ResetPath() { if (Usable("ResetPath")) hasDestination = moving = false; }
        public bool Warp(Vector3 newPosition)
        {
            simulated = transform.position = newPosition;
            placed = true;
            hasDestination = moving = false;
            velocityValue = Vector3.zero;
            return true;
        }
        public bool SetPath(NavMeshPath path)
        {
            if (path.corners.Length == 0) { ResetPath(); return false; }
            return SetDestination(path.corners[path.corners.Length - 1]);
        }
        public bool CalculatePath(Vector3 targetPosition, NavMeshPath path) { return Usable("CalculatePath") && path.Straight(Position, targetPosition); }
        // The point maxDistance along the path (its end if nearer); false: no boundary met on the way.
        public bool SamplePathPosition(int areaMask, float maxDistance, out NavMeshHit hit)
        {
            Vector3 p = Position, to = hasDestination ? target - p : Vector3.zero;
            hit = new NavMeshHit { position = p + to.normalized * Mathf.Min(maxDistance, to.magnitude) };
            return false;
        }

        static void StepAll()
        {
            float dt = Time.deltaTime;
            foreach (GameObject go in Engine.AllGameObjects())
                if (go.activeInHierarchy)
                    foreach (NavMeshAgent a in go.GetComponents<NavMeshAgent>())
                        if (a.enabled) a.Step(dt);
        }

        // Straight toward the destination at speed, turning at angularSpeed to face the way; done within stoppingDistance. With
        // no path, a velocity that a script set (manual control) moves the agent over the step, on the floor under it.
        void Step(float dt)
        {
            Vector3 p = Position, manual = steered && !moving && !stopped ? velocityValue : Vector3.zero;
            steered = false;
            velocityValue = Vector3.zero;
            if (manual != Vector3.zero)
            {
                NavMesh.Nearest(p + manual * dt, float.PositiveInfinity, true, out p);
                velocityValue = manual;
                simulated = p;
                if (updatePosition) transform.position = p;
                return;
            }
            if (!moving || stopped) return;
            Vector3 to = target - p;
            float distance = to.magnitude;
            if (distance <= Mathf.Max(stoppingDistance, 1e-4f)) { moving = false; return; }
            Vector3 dir = to / distance;
            p += dir * Mathf.Min(speed * dt, distance);
            NavMesh.Nearest(p, float.PositiveInfinity, true, out p);   // on the floor under it
            velocityValue = dir * speed;
            simulated = p;
            if (updatePosition) transform.position = p;
            var flat = new Vector3(dir.x, 0f, dir.z);
            if (updateRotation && flat.sqrMagnitude > 1e-8f)
                transform.rotation = Quaternion.RotateTowards(transform.rotation, Quaternion.LookRotation(flat), angularSpeed * dt);
            if (Vector3.Distance(p, target) <= Mathf.Max(stoppingDistance, 1e-4f)) moving = false;
        }
    }
}
