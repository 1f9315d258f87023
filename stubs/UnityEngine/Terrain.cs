// Stand-in for the Unity engine (not Unity's code): terrain heightmap data, terrain layers, Terrain and TerrainCollider.
using System;

namespace UnityEngine
{
    /// <summary>
    /// Heights sit in one row-major array of res × res values in 0..1 and are scaled by size.y when
    /// sampled bilinearly. TerrainCollider's raycast clips the ray to the size box, then marches
    /// along it and bisects against those same heights.
    /// </summary>
    public enum TerrainLayerSmoothnessSource { Constant, DiffuseAlphaChannel }

    public class TerrainLayer : Object
    {
        public Texture2D diffuseTexture, normalMapTexture;
        public float normalScale = 1f, smoothness;
        public TerrainLayerSmoothnessSource smoothnessSource = TerrainLayerSmoothnessSource.Constant;
    }

    public class TerrainData : Object
    {
        int res = 33;
        float[] heights = new float[33 * 33];
        Vector3 _size = new Vector3(1000, 600, 1000);
        public TerrainLayer[] terrainLayers = new TerrainLayer[0];

        public int heightmapResolution
        {
            get => res;
            set { res = Math.Max(2, value); heights = new float[res * res]; }
        }
        public Vector3 size { get => _size; set => _size = value; }

        public float[,] GetHeights(int xBase, int yBase, int width, int height)
        {
            if (xBase < 0 || yBase < 0 || width < 0 || height < 0 || xBase + width > res || yBase + height > res)
                throw new ArgumentException("Trying to access out-of-bounds terrain height information.");
            var r = new float[height, width];
            for (int z = 0; z < height; z++) for (int x = 0; x < width; x++) r[z, x] = heights[(yBase + z) * res + xBase + x];
            return r;
        }
        public void SetHeights(int xBase, int yBase, float[,] values)
        {
            int h = values.GetLength(0), w = values.GetLength(1);
            if (xBase < 0 || yBase < 0 || xBase + w > res || yBase + h > res)
                throw new ArgumentException("Trying to access out-of-bounds terrain height information.");
            for (int z = 0; z < h; z++) for (int x = 0; x < w; x++) heights[(yBase + z) * res + xBase + x] = Math.Clamp(values[z, x], 0f, 1f);
        }

        public float GetInterpolatedHeight(float u, float v)
        {
            float fx = Math.Clamp(u, 0f, 1f) * (res - 1), fz = Math.Clamp(v, 0f, 1f) * (res - 1);
            int x0 = Math.Min((int)fx, res - 2), z0 = Math.Min((int)fz, res - 2);
            float tx = fx - x0, tz = fz - z0;
            int i = z0 * res + x0;
            float a = heights[i] + (heights[i + 1] - heights[i]) * tx;
            float b = heights[i + res] + (heights[i + res + 1] - heights[i + res]) * tx;
            return (a + (b - a) * tz) * _size.y;
        }
        public Vector3 GetInterpolatedNormal(float u, float v)
        {
            float d = 1f / (res - 1);
            float dx = (GetInterpolatedHeight(u + d, v) - GetInterpolatedHeight(u - d, v)) / (2 * d * _size.x);
            float dz = (GetInterpolatedHeight(u, v + d) - GetInterpolatedHeight(u, v - d)) / (2 * d * _size.z);
            return new Vector3(-dx, 1f, -dz).normalized;
        }
        public float GetSteepness(float u, float v)
            => MathF.Acos(Math.Clamp(GetInterpolatedNormal(u, v).y, -1f, 1f)) * (180f / MathF.PI);

        // World-space ray against the heightfield placed at origin: march in 0.25 steps, refine by bisection.
        internal bool EngineRaycast(Vector3 origin, Ray ray, float maxDistance, out float distance, out Vector3 normal)
        {
            distance = 0; normal = Vector3.up;
            Vector3 o = ray.origin - origin, d = ray.direction.normalized;
            float t0 = 0f, t1 = maxDistance;
            if (!Clip(o.x, d.x, 0, _size.x, ref t0, ref t1) || !Clip(o.y, d.y, -0.001f, _size.y + 0.001f, ref t0, ref t1)
                || !Clip(o.z, d.z, 0, _size.z, ref t0, ref t1)) return false;
            const float step = 0.25f;
            float prev = t0, prevGap = Gap(o, d, t0);
            for (float t = Math.Min(t0 + step, t1); ;)
            {
                float gap = Gap(o, d, t);
                if (gap <= 0f && prevGap > 0f)
                {
                    float lo = prev, hi = t;
                    for (int k = 0; k < 24; k++) { float m = (lo + hi) * 0.5f; if (Gap(o, d, m) > 0f) lo = m; else hi = m; }
                    distance = hi;
                    var p = o + d * hi;
                    normal = GetInterpolatedNormal(p.x / _size.x, p.z / _size.z);
                    return true;
                }
                if (t >= t1) return false;
                prev = t; prevGap = gap; t = Math.Min(t + step, t1);
            }
        }
        float Gap(Vector3 o, Vector3 d, float t)
        {
            float x = o.x + d.x * t, y = o.y + d.y * t, z = o.z + d.z * t;
            return y - GetInterpolatedHeight(x / _size.x, z / _size.z);
        }
        static bool Clip(float o, float d, float min, float max, ref float t0, ref float t1)
        {
            if (Math.Abs(d) < 1e-9f) return o >= min && o <= max;
            float a = (min - o) / d, b = (max - o) / d;
            if (a > b) (a, b) = (b, a);
            t0 = Math.Max(t0, a); t1 = Math.Min(t1, b);
            return t0 <= t1;
        }
    }

    public class Terrain : Behaviour
    {
        public TerrainData terrainData;
        public float heightmapPixelError = 5f;

        public static Terrain activeTerrain { get { foreach (var t in Engine.Live<Terrain>()) return t; return null; } }

        public float SampleHeight(Vector3 worldPosition)
        {
            if (terrainData == null) return 0f;
            var o = transform.position; var s = terrainData.size;
            return terrainData.GetInterpolatedHeight((worldPosition.x - o.x) / s.x, (worldPosition.z - o.z) / s.z);
        }
        /// <summary>
        /// Flush has an empty body in this stub. In Unity it pushes pending terrain changes so that
        /// they take effect.
        /// </summary>
        public void Flush() { }
    }

    public class TerrainCollider : Collider
    {
        public TerrainData terrainData;
        internal override Bounds EngineBounds()
        {
            if (terrainData == null) return new Bounds(transform.position, Vector3.zero);
            var s = terrainData.size;
            return new Bounds(transform.position + s * 0.5f, s);
        }
        internal override bool EngineRaycast(Ray ray, float maxDistance, out RaycastHit hit)
        {
            hit = default;
            if (terrainData == null || !terrainData.EngineRaycast(transform.position, ray, maxDistance, out float d, out Vector3 n)) return false;
            hit = new RaycastHit { point = ray.origin + ray.direction.normalized * d, normal = n, distance = d, collider = this };
            return true;
        }
    }
}
