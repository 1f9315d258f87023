// Stand-in for the Unity engine (not Unity's code): navigation on the active terrain less carving obstacles, paths and agents.
using System;
using System.Collections.Generic;

namespace UnityEngine.AI
{
    public enum NavMeshPathStatus { PathComplete, PathPartial, PathInvalid }
    public enum NavMeshObstacleShape { Capsule, Box }

    public struct NavMeshHit
    {
        public Vector3 position { get; set; }
        public bool hit { get; set; }
        public float distance { get; set; }
    }

    public struct NavMeshQueryFilter
    {
        public int agentTypeID { get; set; }
        public int areaMask { get; set; }
    }

    public sealed class NavMeshPath
    {
        internal Vector3[] points = new Vector3[0];
        public NavMeshPathStatus status { get; internal set; } = NavMeshPathStatus.PathInvalid;
        public Vector3[] corners => (Vector3[])points.Clone();
        public void ClearCorners() { points = new Vector3[0]; status = NavMeshPathStatus.PathInvalid; }
    }

    public static class NavMesh
    {
        public const int AllAreas = -1;

        static bool Blocked(Vector3 p, out NavMeshObstacle by)
        {
            foreach (var o in Engine.Live<NavMeshObstacle>())
                if (o.carving && o.EngineContains(p)) { by = o; return true; }
            by = null; return false;
        }

        /// <summary>
        /// The filter's agentTypeID is dropped here and only its areaMask is used, while Unity also
        /// matches the filter's agent type.
        /// </summary>
        public static bool SamplePosition(Vector3 sourcePosition, out NavMeshHit hit, float maxDistance, NavMeshQueryFilter filter)
            => SamplePosition(sourcePosition, out hit, maxDistance, filter.areaMask);

        public static bool SamplePosition(Vector3 sourcePosition, out NavMeshHit hit, float maxDistance, int areaMask)
        {
            var inf = new Vector3(float.PositiveInfinity, float.PositiveInfinity, float.PositiveInfinity);
            hit = new NavMeshHit { position = inf, distance = float.PositiveInfinity };
            var t = Terrain.activeTerrain;
            if (!t || t.terrainData == null || (areaMask & 1) == 0) return false;
            var origin = t.transform.position; var size = t.terrainData.size;
            Vector3 Clamp(Vector3 p) => new Vector3(Math.Clamp(p.x, origin.x, origin.x + size.x), 0f, Math.Clamp(p.z, origin.z, origin.z + size.z));
            Vector3 Surface(Vector3 p) { p.y = t.SampleHeight(p) + origin.y; return p; }

            var start = Clamp(sourcePosition);
            bool found = false; Vector3 best = default; float bestDistance = float.PositiveInfinity;
            if (!Blocked(start, out var by)) { best = Surface(start); bestDistance = Vector3.Distance(best, sourcePosition); found = true; }
            else
            {
                // Push out of the covering footprint to its edges; a few rounds for overlapping footprints.
                var frontier = new List<(Vector3 p, NavMeshObstacle o)> { (start, by) };
                var exits = new List<Vector3>();
                for (int round = 0; round < 3 && frontier.Count > 0; round++)
                {
                    var next = new List<(Vector3, NavMeshObstacle)>();
                    foreach (var (p, o) in frontier)
                    {
                        exits.Clear(); o.EngineExits(p, exits);
                        foreach (var e in exits)
                        {
                            var c = Clamp(e);
                            if (Blocked(c, out var other)) { if (round < 2) next.Add((c, other)); continue; }
                            var s = Surface(c); float d = Vector3.Distance(s, sourcePosition);
                            if (d < bestDistance) { best = s; bestDistance = d; found = true; }
                        }
                    }
                    if (found) break;
                    frontier = next;
                }
            }
            if (!found || bestDistance > maxDistance) return false;
            hit = new NavMeshHit { position = best, hit = true, distance = bestDistance };
            return true;
        }

        public static bool CalculatePath(Vector3 sourcePosition, Vector3 targetPosition, int areaMask, NavMeshPath path)
        {
            path.points = new Vector3[0]; path.status = NavMeshPathStatus.PathInvalid;
            // Unity searches the mesh for a route around carved obstacles, can report a partial
            // path and may return many corners. This stub only snaps both ends within 0.5 and
            // always gives a straight two-corner path marked complete.
            if (!SamplePosition(sourcePosition, out var a, 0.5f, areaMask) || !SamplePosition(targetPosition, out var b, 0.5f, areaMask)) return false;
            path.points = new[] { a.position, b.position }; path.status = NavMeshPathStatus.PathComplete;
            return true;
        }
    }

    public class NavMeshObstacle : Behaviour
    {
        public NavMeshObstacleShape shape = NavMeshObstacleShape.Capsule;
        public Vector3 center = Vector3.zero, size = Vector3.one;
        public bool carving, carveOnlyStationary = true;
        Vector3 Local(Vector3 p, Transform t) { p.y = t.position.y; return t.InverseTransformPoint(p) - center; }

        internal bool EngineContains(Vector3 p)
        {
            var l = Local(p, transform);
            return Math.Abs(l.x) < size.x * 0.5f && Math.Abs(l.z) < size.z * 0.5f;
        }
        // Points just outside the footprint (0.01 beyond the edge), straight out from p.
        internal void EngineExits(Vector3 p, List<Vector3> exits)
        {
            var t = transform; var l = Local(p, t); var s = t.lossyScale;
            float ex = 0.01f / Math.Max(Math.Abs(s.x), 1e-6f), ez = 0.01f / Math.Max(Math.Abs(s.z), 1e-6f);
            float hx = size.x * 0.5f + ex, hz = size.z * 0.5f + ez;
            foreach (var q in new[] { new Vector3(-hx, l.y, l.z), new Vector3(hx, l.y, l.z), new Vector3(l.x, l.y, -hz), new Vector3(l.x, l.y, hz) })
            {
                var w = t.TransformPoint(q + center); w.y = p.y; exits.Add(w);
            }
        }
    }

    public class NavMeshAgent : Behaviour
    {
        /// <summary>
        /// stoppingDistance, radius, autoBraking and updateRotation are stored but never read in
        /// this stub. Unity uses them to brake before the goal, keep clearance and turn the agent.
        /// </summary>
        public float speed = 3.5f, stoppingDistance, radius = 0.5f, baseOffset;
        public bool updateRotation = true, autoBraking = true, isStopped;
        public int agentTypeID, areaMask = -1;
        Vector3[] route; int corner; bool onMesh; Vector3 _velocity;

        public bool hasPath => route != null;
        /// <summary>
        /// This is always false because paths here are set at once. In Unity it is true while a
        /// requested path is still being computed.
        /// </summary>
        public bool pathPending => false;
        public bool isOnNavMesh
        {
            get
            {
                if (!isActiveAndEnabled) return false;
                if (!onMesh) onMesh = NavMesh.SamplePosition(NavPosition(), out _, 1f, areaMask);
                return onMesh;
            }
        }
        public Vector3 velocity { get => isStopped || route == null ? Vector3.zero : _velocity; set => _velocity = value; }
        public Vector3 steeringTarget => route != null ? route[corner] : NavPosition();
        public Vector3 desiredVelocity
        {
            get
            {
                if (route == null) return Vector3.zero;
                var d = route[corner] - NavPosition(); float m = d.magnitude;
                return m < 1e-5f ? Vector3.zero : d * (speed / m);
            }
        }
        public float remainingDistance
        {
            get
            {
                if (route == null) return 0f;
                float r = Vector3.Distance(NavPosition(), route[corner]);
                for (int i = corner + 1; i < route.Length; i++) r += Vector3.Distance(route[i - 1], route[i]);
                return r;
            }
        }

        Vector3 NavPosition() { var p = transform.position; p.y -= baseOffset; return p; }

        internal override void EngineEnable()
        {
            base.EngineEnable();
            route = null; _velocity = Vector3.zero;
            onMesh = NavMesh.SamplePosition(NavPosition(), out _, 1f, areaMask);
        }
        internal override void EngineDisable() { base.EngineDisable(); route = null; _velocity = Vector3.zero; onMesh = false; }

        public bool CalculatePath(Vector3 targetPosition, NavMeshPath path)
        {
            if (!isOnNavMesh) { path.ClearCorners(); return false; }
            return NavMesh.CalculatePath(NavPosition(), targetPosition, areaMask, path);
        }
        public bool SetPath(NavMeshPath path)
        {
            if (!isOnNavMesh || path == null || path.status != NavMeshPathStatus.PathComplete || path.points.Length == 0) return false;
            route = (Vector3[])path.points.Clone(); corner = route.Length > 1 ? 1 : 0;
            return true;
        }
        public void ResetPath() { route = null; _velocity = Vector3.zero; }
        public bool Warp(Vector3 newPosition)
        {
            if (!isActiveAndEnabled || !NavMesh.SamplePosition(newPosition, out var h, 1f, areaMask)) return false;
            transform.position = h.position + Vector3.up * baseOffset;
            route = null; _velocity = Vector3.zero; onMesh = true;
            return true;
        }

        static readonly List<NavMeshAgent> tickList = new List<NavMeshAgent>();
        internal static void EngineTickAll()
        {
            tickList.Clear();
            foreach (var a in Engine.Live<NavMeshAgent>()) tickList.Add(a);
            float dt = Time.deltaTime;
            var terrain = Terrain.activeTerrain;
            float terrainY = terrain ? terrain.transform.position.y : 0f;
            foreach (var a in tickList) a.Tick(dt, terrain, terrainY);
        }

        void Tick(float dt, Terrain terrain, float terrainY)
        {
            if (route == null) { _velocity = Vector3.zero; return; }
            if (isStopped || dt <= 0f) { _velocity = Vector3.zero; return; }
            var before = transform.position; var p = NavPosition();
            // The agent moves at a constant speed with no acceleration, turning or avoidance of
            // other agents, unlike Unity's steering.
            float step = speed * dt;
            while (step > 0f)
            {
                var d = route[corner] - p; float m = d.magnitude;
                if (m <= step) { p = route[corner]; step -= m; if (corner < route.Length - 1) corner++; else break; }
                else { p += d * (step / m); step = 0f; }
            }
            if (terrain) p.y = terrain.SampleHeight(p) + terrainY;
            var now = p + Vector3.up * baseOffset;
            transform.position = now;
            var last = route[route.Length - 1];
            if (corner == route.Length - 1 && Vector3.Distance(new Vector3(p.x, 0, p.z), new Vector3(last.x, 0, last.z)) < 0.01f)
            { route = null; _velocity = Vector3.zero; return; }
            _velocity = (now - before) / dt;
        }
    }
}
