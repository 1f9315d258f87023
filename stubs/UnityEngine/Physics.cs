// Stand-in for the Unity engine (not Unity's code): colliders, raycast hits and plain physics queries.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public struct RaycastHit
    {
        public Vector3 point { get; set; }
        public Vector3 normal { get; set; }
        public float distance { get; set; }
        public Collider collider { get; internal set; }
        public Transform transform => collider ? collider.transform : null;
    }

    public class Collider : Component
    {
        bool _enabled = true;
        public bool isTrigger;
        public bool enabled { get => _enabled; set => _enabled = value; }
        public Bounds bounds => EngineBounds();
        public bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance)
        {
            hitInfo = default;
            if (!EngineQueryable()) return false;
            return EngineRaycast(ray, maxDistance, out hitInfo);
        }
        internal bool EngineQueryable() => this && _enabled && gameObject.activeInHierarchy;
        internal virtual Bounds EngineBounds() => new Bounds(transform.position, Vector3.zero);
        internal virtual bool EngineRaycast(Ray ray, float maxDistance, out RaycastHit hit) { hit = default; return false; }

        // World AABB and ray test of a local-space box under this collider's transform.
        internal Bounds EngineBoxBounds(Vector3 center, Vector3 size)
        {
            var t = transform; var h = size * 0.5f;
            Vector3 ax = t.TransformVector(new Vector3(h.x, 0, 0)), ay = t.TransformVector(new Vector3(0, h.y, 0)), az = t.TransformVector(new Vector3(0, 0, h.z));
            var e = new Vector3(Math.Abs(ax.x) + Math.Abs(ay.x) + Math.Abs(az.x), Math.Abs(ax.y) + Math.Abs(ay.y) + Math.Abs(az.y), Math.Abs(ax.z) + Math.Abs(ay.z) + Math.Abs(az.z));
            return new Bounds(t.TransformPoint(center), e * 2f);
        }
        internal bool EngineBoxRaycast(Vector3 center, Vector3 size, Ray ray, float maxDistance, out RaycastHit hit)
        {
            hit = default;
            var t = transform; var dir = ray.direction.normalized;
            Vector3 o = t.InverseTransformPoint(ray.origin) - center, d = t.InverseTransformVector(dir), h = size * 0.5f;
            float t0 = 0f, t1 = maxDistance; int axis = -1; float sign = 0;
            for (int i = 0; i < 3; i++)
            {
                float oi = i == 0 ? o.x : i == 1 ? o.y : o.z, di = i == 0 ? d.x : i == 1 ? d.y : d.z, hi = i == 0 ? h.x : i == 1 ? h.y : h.z;
                if (Math.Abs(di) < 1e-12f) { if (oi < -hi || oi > hi) return false; continue; }
                float a = (-hi - oi) / di, b = (hi - oi) / di, s = -1f;
                if (a > b) { (a, b) = (b, a); s = 1f; }
                if (a > t0) { t0 = a; axis = i; sign = s; }
                if (b < t1) t1 = b;
                if (t0 > t1) return false;
            }
            if (axis < 0) return false; // origin inside the box
            var ln = axis == 0 ? new Vector3(sign, 0, 0) : axis == 1 ? new Vector3(0, sign, 0) : new Vector3(0, 0, sign);
            hit = new RaycastHit { point = ray.origin + dir * t0, normal = t.TransformDirection(ln).normalized, distance = t0, collider = this };
            return true;
        }
    }

    public class BoxCollider : Collider
    {
        public Vector3 center = Vector3.zero, size = Vector3.one;
        internal override Bounds EngineBounds() => EngineBoxBounds(center, size);
        internal override bool EngineRaycast(Ray ray, float maxDistance, out RaycastHit hit) => EngineBoxRaycast(center, size, ray, maxDistance, out hit);
    }

    public class MeshCollider : Collider
    {
        public Mesh sharedMesh;
        internal override Bounds EngineBounds() => sharedMesh ? EngineBoxBounds(sharedMesh.bounds.center, sharedMesh.bounds.size) : base.EngineBounds();
        /// <summary>
        /// Unlike Unity, which tests a ray against the mesh's triangles, this stub tests only the
        /// mesh's bounding box under the transform, so a ray through an empty part of that box
        /// still reports a hit on the box face.
        /// </summary>
        internal override bool EngineRaycast(Ray ray, float maxDistance, out RaycastHit hit)
        {
            hit = default;
            if (!sharedMesh) return false;
            var b = sharedMesh.bounds;
            return EngineBoxRaycast(b.center, b.size, ray, maxDistance, out hit);
        }
    }

    public static class Physics
    {
        public const int IgnoreRaycastLayer = 1 << 2, DefaultRaycastLayers = ~IgnoreRaycastLayer, AllLayers = ~0;

        static bool InMask(Collider c, int mask) => ((1 << c.gameObject.layer) & mask) != 0;

        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers)
        {
            hitInfo = default; bool found = false;
            if (!(maxDistance >= 0f)) return false;
            foreach (var c in Engine.Live<Collider>())
            {
                if (!c.enabled || !InMask(c, layerMask)) continue;
                if (c.EngineRaycast(ray, found ? hitInfo.distance : maxDistance, out var h) && (!found || h.distance < hitInfo.distance)) { hitInfo = h; found = true; }
            }
            return found;
        }
        public static bool Linecast(Vector3 start, Vector3 end, out RaycastHit hitInfo, int layerMask = DefaultRaycastLayers)
        {
            var delta = end - start; float length = delta.magnitude;
            if (length < 1e-6f) { hitInfo = default; return false; }
            return Raycast(new Ray(start, delta / length), out hitInfo, length, layerMask);
        }
        public static bool Linecast(Vector3 start, Vector3 end, int layerMask = DefaultRaycastLayers) => Linecast(start, end, out _, layerMask);

        /// <summary>
        /// Unity tests the exact oriented box against each collider's real shape, but this stub
        /// compares the world-axis box enclosing the query with each collider's world AABB. The
        /// enclosing box's extents e are the summed absolute parts of the rotated half-axes. It can
        /// therefore return colliders that Unity would not.
        /// </summary>
        public static Collider[] OverlapBox(Vector3 center, Vector3 halfExtents, Quaternion orientation, int layerMask = AllLayers)
        {
            Vector3 ax = orientation * new Vector3(halfExtents.x, 0, 0), ay = orientation * new Vector3(0, halfExtents.y, 0), az = orientation * new Vector3(0, 0, halfExtents.z);
            var e = new Vector3(Math.Abs(ax.x) + Math.Abs(ay.x) + Math.Abs(az.x), Math.Abs(ax.y) + Math.Abs(ay.y) + Math.Abs(az.y), Math.Abs(ax.z) + Math.Abs(ay.z) + Math.Abs(az.z));
            Vector3 qmin = center - e, qmax = center + e;
            var r = new List<Collider>();
            foreach (var c in Engine.Live<Collider>())
            {
                if (!c.enabled || !InMask(c, layerMask)) continue;
                var b = c.bounds; Vector3 mn = b.min, mx = b.max;
                if (mn.x <= qmax.x && mx.x >= qmin.x && mn.y <= qmax.y && mx.y >= qmin.y && mn.z <= qmax.z && mx.z >= qmin.z) r.Add(c);
            }
            return r.ToArray();
        }
        public static Collider[] OverlapBox(Vector3 center, Vector3 halfExtents) => OverlapBox(center, halfExtents, Quaternion.identity, AllLayers);

        /// <summary>
        /// The distance here is measured to each collider's world AABB rather than its shape,
        /// unlike Unity, so the empty corners of rotated box or mesh colliders still count as
        /// inside the sphere.
        /// </summary>
        public static Collider[] OverlapSphere(Vector3 position, float radius, int layerMask = AllLayers)
        {
            var r = new List<Collider>();
            foreach (var c in Engine.Live<Collider>())
            {
                if (!c.enabled || !InMask(c, layerMask)) continue;
                var b = c.bounds; Vector3 mn = b.min, mx = b.max;
                float dx = Math.Max(Math.Max(mn.x - position.x, 0), position.x - mx.x);
                float dy = Math.Max(Math.Max(mn.y - position.y, 0), position.y - mx.y);
                float dz = Math.Max(Math.Max(mn.z - position.z, 0), position.z - mx.z);
                if (dx * dx + dy * dy + dz * dz <= radius * radius) r.Add(c);
            }
            return r.ToArray();
        }
    }
}
