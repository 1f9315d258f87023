// Stand-in for the Unity engine (not Unity's code): rendering objects that hold data only (Shader, Resources, Material, MaterialPropertyBlock, Renderer family, Mesh, MeshFilter, LineRenderer, Light, LODGroup, Texture2D, QualitySettings, GraphicsSettings, URP asset, Profiler, UnityEngine.UI placeholder).
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.RegularExpressions;

namespace UnityEngine
{
    public enum LightType { Spot, Directional, Point, Area }
    public enum LightShadows { None, Hard, Soft }
    public enum TextureWrapMode { Repeat, Clamp, Mirror, MirrorOnce }
    public enum FilterMode { Point, Bilinear, Trilinear }
    public enum TextureFormat { RGB24 = 3, RGBA32 = 4, ARGB32 = 5 }

    // Named property values shared by Material and MaterialPropertyBlock (colours and vectors share storage).
    internal sealed class RenderProps
    {
        internal sealed class Prop { public string name; public int kind; public Vector4 v; public float f; public Texture t; }
        public List<Prop> items = new List<Prop>();
        Prop Find(string n) { foreach (var p in items) if (p.name == n) return p; return null; }
        Prop Slot(string n, int kind) { var p = Find(n); if (p == null) { p = new Prop { name = n }; items.Add(p); } p.kind = kind; return p; }
        public bool Has(string n) => Find(n) != null;
        public void SetVector(string n, Vector4 v) => Slot(n, 0).v = v;
        public void SetFloat(string n, float f) => Slot(n, 1).f = f;
        public void SetTexture(string n, Texture t) => Slot(n, 2).t = t;
        public Vector4 GetVector(string n) { var p = Find(n); return p == null ? new Vector4(0, 0, 0, 0) : p.kind == 1 ? new Vector4(p.f, p.f, p.f, p.f) : p.v; }
        public float GetFloat(string n) { var p = Find(n); return p == null ? 0 : p.kind == 0 ? p.v.x : p.f; }
        public Texture GetTexture(string n) { var p = Find(n); return p != null && p.kind == 2 ? p.t : null; }
        public void CopyFrom(RenderProps o) { items.Clear(); foreach (var p in o.items) items.Add(new Prop { name = p.name, kind = p.kind, v = p.v, f = p.f, t = p.t }); }
    }

    public sealed class Shader : Object
    {
        internal string[] declared = new string[0];
        static readonly Dictionary<string, Shader> byName = new Dictionary<string, Shader>();
        internal Shader(string name) { this.name = name; }
        /// <summary>
        /// This is always true here, whereas Unity reports false for shaders that the current
        /// hardware or pipeline cannot run.
        /// </summary>
        public bool isSupported => true;
        /// <summary>
        /// Unlike Unity, which gives null for an unknown shader name, this stub creates and caches
        /// a Shader for any non-null name. The result is never null unless the name is null, and
        /// its declared property list is empty.
        /// </summary>
        public static Shader Find(string name)
        {
            if (name == null) return null;
            if (!byName.TryGetValue(name, out var s) || s == null) byName[name] = s = new Shader(name);
            return s;
        }
        internal static Shader FromFile(string path, string fallbackName)
        {
            var text = File.ReadAllText(path);
            var m = Regex.Match(text, "^\\s*Shader\\s+\"([^\"]+)\"", RegexOptions.Multiline);
            var s = new Shader(m.Success ? m.Groups[1].Value : fallbackName);
            int at = text.IndexOf("Properties", StringComparison.Ordinal), open = at < 0 ? -1 : text.IndexOf('{', at);
            if (open >= 0)
            {
                int depth = 0, end = open;
                for (; end < text.Length; end++) { if (text[end] == '{') depth++; else if (text[end] == '}' && --depth == 0) break; }
                var names = new List<string>();
                foreach (Match p in Regex.Matches(text.Substring(open + 1, Math.Max(0, end - open - 1)), "^\\s*(?:\\[[^\\]]*\\]\\s*)*(\\w+)\\s*\\(\\s*\"", RegexOptions.Multiline))
                    names.Add(p.Groups[1].Value);
                s.declared = names.ToArray();
            }
            byName[s.name] = s;
            return s;
        }
    }

    public static class Resources
    {
        static readonly Dictionary<string, Shader> shaders = new Dictionary<string, Shader>();
        static readonly Dictionary<string, Object> builtins = new Dictionary<string, Object>();
        /// <summary>
        /// Only Shader, or a base type it can be assigned to, is loaded, from a Resources folder
        /// under the app or working directory with a .shader file. Every other type gives null
        /// here, unlike Unity, which loads any asset type from Resources.
        /// </summary>
        public static T Load<T>(string path) where T : Object
        {
            if (path == null || !typeof(T).IsAssignableFrom(typeof(Shader))) return null;
            if (shaders.TryGetValue(path, out var cached) && cached != null) return cached as T;
            foreach (var root in new[] { AppContext.BaseDirectory, Directory.GetCurrentDirectory() })
            {
                var file = Path.Combine(root, "Resources", path + ".shader");
                if (File.Exists(file)) return (shaders[path] = Shader.FromFile(file, path)) as T;
            }
            return null;
        }
        /// <summary>
        /// This stub serves only Font, making a new one per path. Any other type gives null, unlike
        /// Unity, which also has built-in meshes and other built-in assets.
        /// </summary>
        public static T GetBuiltinResource<T>(string path) where T : Object
        {
            if (typeof(T) != typeof(Font)) return null;
            if (!builtins.TryGetValue(path, out var f) || f == null) builtins[path] = f = new Font(path);
            return (T)f;
        }
    }

    public class Material : Object
    {
        Shader shaderValue;
        internal RenderProps props = new RenderProps();
        List<string> keywords = new List<string>();
        int queue = -1;
        public Material(Shader shader) { shaderValue = shader; }
        public Material(Material source)
        {
            shaderValue = source.shaderValue; name = source.name; props.CopyFrom(source.props);
            keywords = new List<string>(source.keywords); queue = source.queue;
        }
        public Shader shader { get => shaderValue; set => shaderValue = value; }
        /// <summary>
        /// Unity answers only from the shader's declared properties. This stub also returns true
        /// for any name already set on the material, so once SetFloat("_X") has run,
        /// HasProperty("_X") is true even if the shader lacks _X.
        /// </summary>
        public bool HasProperty(string n) => props.Has(n) || (shaderValue != null && Array.IndexOf(shaderValue.declared, n) >= 0);
        string ColorName => HasProperty("_BaseColor") || !HasProperty("_Color") ? "_BaseColor" : "_Color";
        string TextureName => HasProperty("_BaseMap") || !HasProperty("_MainTex") ? "_BaseMap" : "_MainTex";
        public Color color { get => GetColor(ColorName); set => SetColor(ColorName, value); }
        public Texture mainTexture { get => GetTexture(TextureName); set => SetTexture(TextureName, value); }
        /// <summary>
        /// An unset queue reads as a fixed 2000, whereas Unity falls back to the queue named by the
        /// shader.
        /// </summary>
        public int renderQueue { get => queue >= 0 ? queue : 2000; set => queue = value; }
        public string[] shaderKeywords { get => keywords.ToArray(); set { keywords.Clear(); if (value != null) foreach (var k in value) EnableKeyword(k); } }
        public void EnableKeyword(string k) { if (!keywords.Contains(k)) keywords.Add(k); }
        public bool IsKeywordEnabled(string k) => keywords.Contains(k);
        public Color GetColor(string n) => props.GetVector(n);
        public void SetColor(string n, Color c) => props.SetVector(n, c);
        public float GetFloat(string n) => props.GetFloat(n);
        public void SetFloat(string n, float f) => props.SetFloat(n, f);
        public Vector4 GetVector(string n) => props.GetVector(n);
        public void SetVector(string n, Vector4 v) => props.SetVector(n, v);
        public Texture GetTexture(string n) => props.GetTexture(n);
        public void SetTexture(string n, Texture t) => props.SetTexture(n, t);
    }

    public sealed class MaterialPropertyBlock
    {
        internal RenderProps props = new RenderProps();
        public void Clear() => props.items.Clear();
        public void SetColor(string n, Color c) => props.SetVector(n, c);
        public Color GetColor(string n) => props.GetVector(n);
        public void SetFloat(string n, float f) => props.SetFloat(n, f);
        public float GetFloat(string n) => props.GetFloat(n);
        public void SetVector(string n, Vector4 v) => props.SetVector(n, v);
        public Vector4 GetVector(string n) => props.GetVector(n);
        public void SetTexture(string n, Texture t) => props.SetTexture(n, t);
    }

    public class Renderer : Component
    {
        bool enabledValue = true;
        Material[] shared = new Material[0];
        Material[] instances = new Material[0];
        MaterialPropertyBlock block;
        MaterialPropertyBlock[] slotBlocks = new MaterialPropertyBlock[0];
        public UnityEngine.Rendering.ShadowCastingMode shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.On;
        public bool receiveShadows = true;
        public bool enabled { get => enabledValue; set { if (enabledValue == value) return; enabledValue = value; if (owner != null) Engine.Refresh(owner); } }
        internal override bool EnabledFlag => enabledValue;
        public Material sharedMaterial
        {
            get => shared.Length > 0 ? shared[0] : null;
            set { if (shared.Length == 0) Resize(1); shared[0] = value; }
        }
        public Material[] sharedMaterials { get => (Material[])shared.Clone(); set { shared = value == null ? new Material[0] : (Material[])value.Clone(); instances = new Material[shared.Length]; } }
        public Material material
        {
            get => shared.Length > 0 ? Instance(0) : null;
            set { sharedMaterial = value; instances[0] = value; }
        }
        void Resize(int n) { Array.Resize(ref shared, n); Array.Resize(ref instances, n); }
        Material Instance(int i)
        {
            if (shared[i] == null) return null;
            if (!ReferenceEquals(instances[i], shared[i])) { shared[i] = new Material(shared[i]) { name = shared[i].name + " (Instance)" }; instances[i] = shared[i]; }
            return shared[i];
        }
        public Bounds bounds => WorldBounds();
        internal virtual Bounds WorldBounds() => new Bounds(transform.position, Vector3.zero);
        internal static Bounds Through(Transform t, Bounds local)
        {
            Vector3 c = local.center, e = local.extents, min = default, max = default;
            for (int i = 0; i < 8; i++)
            {
                var p = t.TransformPoint(new Vector3(c.x + ((i & 1) == 0 ? -e.x : e.x), c.y + ((i & 2) == 0 ? -e.y : e.y), c.z + ((i & 4) == 0 ? -e.z : e.z)));
                if (i == 0) min = max = p; else { min = Min(min, p); max = Max(max, p); }
            }
            return FromMinMax(min, max);
        }
        internal static Vector3 Min(Vector3 a, Vector3 b) => new Vector3(Math.Min(a.x, b.x), Math.Min(a.y, b.y), Math.Min(a.z, b.z));
        internal static Vector3 Max(Vector3 a, Vector3 b) => new Vector3(Math.Max(a.x, b.x), Math.Max(a.y, b.y), Math.Max(a.z, b.z));
        internal static Bounds FromMinMax(Vector3 min, Vector3 max) => new Bounds((min + max) * .5f, max - min);
        static MaterialPropertyBlock Copy(MaterialPropertyBlock b) { if (b == null) return null; var c = new MaterialPropertyBlock(); c.props.CopyFrom(b.props); return c; }
        static void Into(MaterialPropertyBlock stored, MaterialPropertyBlock dest) { dest.Clear(); if (stored != null) dest.props.CopyFrom(stored.props); }
        public void SetPropertyBlock(MaterialPropertyBlock properties) => block = Copy(properties);
        public void SetPropertyBlock(MaterialPropertyBlock properties, int materialIndex)
        {
            if (materialIndex >= slotBlocks.Length) Array.Resize(ref slotBlocks, materialIndex + 1);
            slotBlocks[materialIndex] = Copy(properties);
        }
        public void GetPropertyBlock(MaterialPropertyBlock dest) => Into(block, dest);
        public void GetPropertyBlock(MaterialPropertyBlock dest, int materialIndex) => Into(materialIndex < slotBlocks.Length ? slotBlocks[materialIndex] : null, dest);
    }

    public class MeshRenderer : Renderer
    {
        internal override Bounds WorldBounds()
        {
            var f = GetComponent<MeshFilter>();
            return f != null && f.sharedMesh != null ? Through(transform, f.sharedMesh.bounds) : base.WorldBounds();
        }
    }

    public class SkinnedMeshRenderer : Renderer
    {
        public Mesh sharedMesh;
        public bool updateWhenOffscreen;
        internal override Bounds WorldBounds() => sharedMesh != null ? Through(transform, sharedMesh.bounds) : base.WorldBounds();
    }

    public class LineRenderer : Renderer
    {
        Vector3[] points = new Vector3[0];
        public bool useWorldSpace = true, loop;
        public float widthMultiplier = 1;
        public int positionCount { get => points.Length; set => Array.Resize(ref points, Math.Max(0, value)); }
        public void SetPosition(int index, Vector3 position) => points[index] = position;
        internal override Bounds WorldBounds()
        {
            if (points.Length == 0) return base.WorldBounds();
            Vector3 min = default, max = default;
            for (int i = 0; i < points.Length; i++)
            {
                var p = useWorldSpace ? points[i] : transform.TransformPoint(points[i]);
                if (i == 0) min = max = p; else { min = Min(min, p); max = Max(max, p); }
            }
            float h = widthMultiplier * .5f; var pad = new Vector3(h, h, h);
            return FromMinMax(min - pad, max + pad);
        }
    }

    public class MeshFilter : Component
    {
        public Mesh sharedMesh;
    }

    public sealed class Mesh : Object
    {
        Vector3[] verts = new Vector3[0];
        Vector2[][] uvs = new Vector2[8][];
        Color[] cols = new Color[0];
        int[][] subs = { new int[0] };
        Bounds box;
        public Mesh() { }
        static T[] Copy<T>(T[] a) => a == null ? new T[0] : (T[])a.Clone();
        public Vector3[] vertices { get => Copy(verts); set { verts = Copy(value); RecalculateBounds(); } }
        public Vector2[] uv2 { get => Copy(uvs[1]); set => uvs[1] = Copy(value); }
        public Color[] colors { get => Copy(cols); set => cols = Copy(value); }
        public int[] triangles
        {
            get { var all = new List<int>(); foreach (var s in subs) all.AddRange(s); return all.ToArray(); }
            set { subs = new[] { Copy(value) }; }
        }
        public int vertexCount => verts.Length;
        public int subMeshCount
        {
            get => subs.Length;
            set { int old = subs.Length; Array.Resize(ref subs, Math.Max(0, value)); for (int i = old; i < subs.Length; i++) subs[i] = new int[0]; }
        }
        public uint GetIndexCount(int submesh) => (uint)subs[submesh].Length;
        public Bounds bounds { get => box; set => box = value; }
        public void MarkDynamic() { }
        public void Clear() { verts = new Vector3[0]; uvs = new Vector2[8][]; cols = new Color[0]; subs = new[] { new int[0] }; box = default; }
        public void SetVertices(List<Vector3> inVertices) { verts = inVertices.ToArray(); RecalculateBounds(); }
        public void SetUVs(int channel, List<Vector2> inUVs) => uvs[channel] = inUVs.ToArray();
        public void SetColors(List<Color32> inColors) { cols = new Color[inColors.Count]; for (int i = 0; i < cols.Length; i++) cols[i] = inColors[i]; }
        public void SetTriangles(List<int> inTriangles, int submesh, bool calculateBounds = true) => SetTriangles(inTriangles.ToArray(), submesh, calculateBounds);
        public void SetTriangles(int[] inTriangles, int submesh, bool calculateBounds = true)
        {
            if (submesh < 0 || submesh >= subs.Length) throw new ArgumentOutOfRangeException(nameof(submesh));
            subs[submesh] = Copy(inTriangles);
            if (calculateBounds) RecalculateBounds();
        }
        public void RecalculateBounds()
        {
            if (verts.Length == 0) { box = default; return; }
            Vector3 min = verts[0], max = verts[0];
            foreach (var v in verts) { min = Renderer.Min(min, v); max = Renderer.Max(max, v); }
            box = Renderer.FromMinMax(min, max);
        }
        internal static Mesh EngineQuad()
        {
            var m = new Mesh { name = "Quad" };
            m.vertices = new[] { new Vector3(-.5f, -.5f, 0), new Vector3(.5f, -.5f, 0), new Vector3(-.5f, .5f, 0), new Vector3(.5f, .5f, 0) };
            m.triangles = new[] { 0, 3, 1, 3, 0, 2 };
            return m;
        }
    }

    public static class QualitySettings { public static int vSyncCount = 1; }

    public sealed class Light : Behaviour
    {
        public LightType type = LightType.Point;
        public Color color = new Color(1, 1, 1, 1);
        public float range = 10, intensity = 1;
        public LightShadows shadows = LightShadows.None;
    }

    public struct LOD
    {
        public float screenRelativeTransitionHeight;
        public Renderer[] renderers;
        public LOD(float screenRelativeTransitionHeight, Renderer[] renderers) { this.screenRelativeTransitionHeight = screenRelativeTransitionHeight; this.renderers = renderers; }
    }

    public class LODGroup : Component
    {
        LOD[] lods = new LOD[0];
        public LOD[] GetLODs() => (LOD[])lods.Clone();
        public void SetLODs(LOD[] scenes) => lods = scenes == null ? new LOD[0] : (LOD[])scenes.Clone();
    }

    public class Texture : Object
    {
        public int width { get; protected set; }
        public int height { get; protected set; }
        public TextureWrapMode wrapMode = TextureWrapMode.Repeat;
        public FilterMode filterMode = FilterMode.Bilinear;
        public int mipmapCount { get; protected set; } = 1;
    }

    public sealed class Texture2D : Texture
    {
        Color32[] pixels;
        internal TextureFormat format;
        static Texture2D white;
        public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true) { }
        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain)
        {
            this.width = width; this.height = height; format = textureFormat;
            mipmapCount = mipChain ? (int)Math.Floor(Math.Log2(Math.Max(1, Math.Max(width, height)))) + 1 : 1;
        }
        public static Texture2D whiteTexture
        {
            get
            {
                if (white == null)
                {
                    white = new Texture2D(4, 4, TextureFormat.RGBA32, false) { name = "UnityWhite" };
                    var px = new Color32[16]; for (int i = 0; i < 16; i++) px[i] = new Color32(255, 255, 255, 255);
                    white.SetPixels32(px);
                }
                return white;
            }
        }
        Color32[] Pixels => pixels ??= new Color32[width * height];
        public void SetPixels32(Color32[] colors, int miplevel = 0)
        {
            // Writes to any mip level but 0 are silently dropped here, unlike Unity, which stores
            // them in that level.
            if (miplevel != 0) return;
            if (colors == null || colors.Length != width * height) throw new ArgumentException("SetPixels32: array size does not match the texture");
            pixels = (Color32[])colors.Clone();
        }
        public Color32[] GetPixels32() => (Color32[])Pixels.Clone();
        /// <summary>
        /// Apply does nothing in this stub, so no mip levels are ever built from level 0. Unity
        /// uploads the pixels and can rebuild the mipmaps here.
        /// </summary>
        public void Apply(bool updateMipmaps = true, bool makeNoLongerReadable = false) { }
    }
}

namespace UnityEngine.Rendering
{
    public enum ShadowCastingMode { Off, On, TwoSided, ShadowsOnly }
    public enum RenderQueue { Background = 1000, Geometry = 2000, AlphaTest = 2450, GeometryLast = 2500, Transparent = 3000, Overlay = 4000 }
    public abstract class RenderPipelineAsset : Object { }
    public static class GraphicsSettings { public static RenderPipelineAsset currentRenderPipeline { get; set; } }
}

namespace UnityEngine.Rendering.Universal
{
    public class UniversalRenderPipelineAsset : RenderPipelineAsset
    {
        public int msaaSampleCount { get; set; } = 1;
        public UniversalRenderPipelineAsset() { name = "UniversalRenderPipelineAsset"; }
    }
}

namespace UnityEngine.Profiling
{
    public static class Profiler
    {
        /// <summary>
        /// Unity measures any object's native memory, but this stub gives 0 for everything except
        /// Texture2D. For a texture it sums width × height × bytes per pixel over each mip level.
        /// For example, a 256×256 RGBA32 texture with mips has 9 levels, so 4 × (65536 + 16384 + …
        /// + 1) = 349524 bytes.
        /// </summary>
        public static long GetRuntimeMemorySizeLong(Object o)
        {
            if (!(o is Texture2D t)) return 0;
            long bpp = t.format == TextureFormat.RGB24 ? 3 : 4, total = 0;
            for (int i = 0; i < t.mipmapCount; i++) total += Math.Max(1, t.width >> i) * (long)Math.Max(1, t.height >> i) * bpp;
            return total;
        }
    }
}

namespace UnityEngine.UI
{
    public abstract class Graphic : MonoBehaviour { }
}
