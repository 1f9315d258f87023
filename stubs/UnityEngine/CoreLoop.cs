// Stand-in for the Unity engine (not Unity's code): the frame loop, lifecycle messages, coroutines,
// Instantiate and Destroy, and the stand-in-only host API (scene builders, stepping frames).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine.InputSystem;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public class YieldInstruction { }
    public sealed class WaitForSeconds : YieldInstruction { internal readonly float seconds; public WaitForSeconds(float seconds) { this.seconds = seconds; } }
    public sealed class WaitForEndOfFrame : YieldInstruction { }
    public class WaitForSecondsRealtime : YieldInstruction { internal readonly float seconds; public WaitForSecondsRealtime(float time) { seconds = time; } }
    public sealed class Coroutine : YieldInstruction
    {
        internal readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
        internal MonoBehaviour owner; internal bool done;
        internal int kind, frame; internal double until; // kind: 0 next frame, 1 game time, 2 real time, 3 end of frame, 4 another coroutine
        internal Coroutine awaited;
    }

    public static class Time
    {
        static float scale = 1;
        internal static double gameTime, realTime;
        public static float timeScale { get => scale; set => scale = Mathf.Max(0, value); }
        public static float deltaTime => unscaledDeltaTime * scale;
        public static float unscaledDeltaTime { get; private set; }
        public static float time => (float)gameTime;
        public static float realtimeSinceStartup => (float)realTime;
        public static int frameCount { get; private set; }
        internal static void Advance()
        {
            // Every frame here lasts exactly 1/60 second, so deltaTime, time and
            // realtimeSinceStartup move by fixed steps of a simulated clock rather than by
            // measured wall-clock time as in Unity; at timeScale 0.5, for example, game time gains
            // 1/120 per frame while real time still gains 1/60.
            unscaledDeltaTime = 1f / 60f;
            gameTime += deltaTime; realTime += unscaledDeltaTime; frameCount++;
        }
        internal static void Reset() { scale = 1; gameTime = realTime = 0; unscaledDeltaTime = 0; frameCount = 0; }
    }

    public static class Application
    {
        public static int targetFrameRate = -1;
        /// <summary>
        /// These are fixed values in this stub; Unity reports whether the player window actually
        /// has focus.
        /// </summary>
        public static bool isFocused => true;
        public static bool isPlaying => true;
        public static string dataPath => System.IO.Path.Combine(System.IO.Directory.GetCurrentDirectory(), "Assets");
        /// <summary>
        /// This stub only sets a flag that RunUntilQuit checks before starting the next frame; the
        /// process does not exit and no OnApplicationQuit message is sent, unlike Unity.
        /// </summary>
        public static void Quit() { Engine.QuitRequested = true; }
    }

    public static class Debug
    {
        public static void LogError(object message) => Console.Error.WriteLine("Error: " + message);
        public static void LogException(Exception e) => Console.Error.WriteLine("Exception: " + e);
    }

    /// Stand-in-only: what the host (example/) and the tests use to run the game.
    public static class Engine
    {
        internal static readonly List<GameObject> objects = new List<GameObject>();
        static readonly List<Component> components = new List<Component>();
        static readonly List<MonoBehaviour> scripts = new List<MonoBehaviour>();
        static readonly List<Coroutine> coroutines = new List<Coroutine>();
        static readonly List<(Object target, double at)> doomed = new List<(Object, double)>();
        static readonly Dictionary<Type, IList> liveCache = new Dictionary<Type, IList>();
        static readonly List<(string name, Action build)> scenes = new List<(string, Action)>();
        static long seq; static int loading; static int version, cacheVersion = -1;
        static int? pendingScene;
        internal static int activeScene = -1;
        public static bool QuitRequested { get; internal set; }
        /// Uncaught exceptions from game code during the run (they are logged and the run goes on, as in Unity).
        public static readonly List<Exception> Errors = new List<Exception>();

        public static void RegisterScene(string name, Action build) => scenes.Add((name, build));
        internal static string SceneName(int index) => index >= 0 && index < scenes.Count ? scenes[index].name : "";
        internal static int SceneIndex(string name) => scenes.FindIndex(s => s.name == name);
        internal static void RequestScene(int index) { if (index < 0 || index >= scenes.Count) Debug.LogError("Scene not in build: " + index); else pendingScene = index; }

        /// Loads a registered scene at once (the host's first load).
        public static void LoadScene(int index) { pendingScene = index; LoadPending(); }

        /// Clears every object, scene, time, input and quit state (tests start from here).
        public static void Reset()
        {
            foreach (var go in objects.ToArray()) if (!go.destroyed && go.transform.parent == null) DestroyNow(go);
            objects.Clear(); components.Clear(); scripts.Clear(); coroutines.Clear(); doomed.Clear(); scenes.Clear();
            pendingScene = null; activeScene = -1; QuitRequested = false; Errors.Clear(); version++;
            Time.Reset(); AudioListener.volume = 1; AudioListener.pause = false; UnityEngine.InputSystem.InputSystem.EngineReset();
        }

        /// Runs one frame.
        public static void Step()
        {
            // This stub sends no FixedUpdate and runs no physics step in a frame, unlike Unity.
            Time.Advance();
            if (UnityEngine.InputSystem.InputSystem.settings.updateMode != InputSettings.UpdateMode.ProcessEventsManually) UnityEngine.InputSystem.InputSystem.Update();
            foreach (var s in scripts.ToArray()) if (s.live && !s.started && !s.destroyed) { s.started = true; Send(s, "Start"); }
            foreach (var s in scripts.ToArray()) if (s.live && s.started) Send(s, "Update");
            RunCoroutines(false);
            Guard(NavMeshAgentTick); Guard(AnimatorTick);
            foreach (var s in scripts.ToArray()) if (s.live && s.started) Send(s, "LateUpdate");
            GUI.EngineBeginFrame();
            foreach (var s in scripts.ToArray()) if (s.live && s.started) Send(s, "OnGUI");
            GUI.EngineEndFrame();
            RunCoroutines(true);
            Guard(ScreenCapture.EngineProcess); Guard(AudioSource.EngineTickAll);
            foreach (var d in doomed.ToArray()) if (d.at <= Time.gameTime) { doomed.Remove(d); if (d.target) DestroyNow(d.target); }
            LoadPending();
        }
        static void NavMeshAgentTick() => UnityEngine.AI.NavMeshAgent.EngineTickAll();
        static void AnimatorTick() => Animator.EngineTickAll();
        static void Guard(Action a) { try { a(); } catch (Exception e) { Report(e); } }

        /// Runs frames until Application.Quit() or the frame limit; returns the frames run.
        public static int RunUntilQuit(int maxFrames)
        {
            int n = 0; while (!QuitRequested && n < maxFrames) { Step(); n++; }
            return n;
        }

        static void LoadPending()
        {
            if (pendingScene == null) return;
            int index = pendingScene.Value; pendingScene = null;
            foreach (var go in objects.ToArray()) if (!go.destroyed && go.transform.parent == null) DestroyNow(go);
            objects.RemoveAll(o => o.destroyed); doomed.Clear();
            activeScene = index; loading++;
            try { scenes[index].build(); }
            finally { loading--; }
            foreach (var c in components.ToArray()) if (!(c is MonoBehaviour) && !c.destroyed) Wake(c);
            foreach (var s in scripts.ToArray()) if (!s.destroyed) Wake(s);
        }

        internal static void Report(Exception e)
        {
            if (e is TargetInvocationException t && t.InnerException != null) e = t.InnerException;
            Errors.Add(e); Debug.LogException(e);
        }

        // ---- lifecycle ----
        static readonly Dictionary<(Type, string), MethodInfo> messages = new Dictionary<(Type, string), MethodInfo>();
        static MethodInfo Message(Type type, string name)
        {
            if (messages.TryGetValue((type, name), out var m)) return m;
            for (var t = type; t != null && t != typeof(MonoBehaviour) && m == null; t = t.BaseType)
                m = t.GetMethod(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
            return messages[(type, name)] = m;
        }
        static void Send(MonoBehaviour s, string name)
        {
            var m = Message(s.GetType(), name); if (m == null) return;
            try { var r = m.Invoke(s, null); if (r is IEnumerator e && name == "Start") StartCoroutine(s, e); }
            catch (Exception e) { Report(e); }
        }
        static int Order(Type t) => t.GetCustomAttribute<DefaultExecutionOrder>()?.order ?? 0;

        internal static void Attach(GameObject go, Component c)
        {
            c.owner = go; c.seq = ++seq; go.components.Add(c); components.Add(c); version++;
            if (c is MonoBehaviour s)
            {
                int order = Order(s.GetType()), i = scripts.Count;
                while (i > 0 && Order(scripts[i - 1].GetType()) > order) i--;
                scripts.Insert(i, s);
            }
        }
        internal static Component Add(GameObject go, Type type)
        {
            foreach (RequireComponent r in type.GetCustomAttributes(typeof(RequireComponent), true))
                foreach (var t in r.types) if (go.GetComponent(t) == null) Add(go, t);
            var c = (Component)Activator.CreateInstance(type, true);
            Attach(go, c);
            if (loading == 0) Wake(c); else if (!(c is MonoBehaviour)) { c.awoken = true; c.EngineAwake(); }
            return c;
        }
        static void Wake(Component c)
        {
            if (!c.awoken && !(c is MonoBehaviour)) { c.awoken = true; c.EngineAwake(); }
            else if (!c.awoken && c.owner.activeInHierarchy) { c.awoken = true; Send((MonoBehaviour)c, "Awake"); }
            Live(c);
        }
        static void Live(Component c)
        {
            bool should = !c.destroyed && c.awoken && c.owner != null && c.owner.activeInHierarchy && c.EnabledFlag;
            if (should == c.live) return;
            c.live = should; version++;
            if (c is MonoBehaviour s) Send(s, should ? "OnEnable" : "OnDisable");
            else try { if (should) c.EngineEnable(); else c.EngineDisable(); } catch (Exception e) { Report(e); }
        }
        internal static void Refresh(GameObject go)
        {
            if (loading > 0) return;
            var all = new List<Component>(); Gather(go.transform, all);
            foreach (var c in all) if (!(c is MonoBehaviour)) Wake(c);
            foreach (var c in all) if (c is MonoBehaviour) Wake(c);
            if (!go.activeInHierarchy) foreach (var co in coroutines) if (!co.done && co.owner && !co.owner.owner.activeInHierarchy) co.done = true;
        }
        static void Gather(Transform t, List<Component> all) { all.AddRange(t.gameObject.components); foreach (var child in t.children) Gather(child, all); }

        internal static IEnumerable<Component> AllComponents() => components.Where(c => !c.destroyed);
        internal static List<T> Live<T>() where T : Component
        {
            if (cacheVersion != version) { liveCache.Clear(); cacheVersion = version; }
            if (liveCache.TryGetValue(typeof(T), out var list)) return (List<T>)list;
            var found = new List<T>();
            foreach (var c in components) if (c.live && !c.destroyed && c is T t) found.Add(t);
            liveCache[typeof(T)] = found; return found;
        }

        // ---- destruction ----
        internal static void ScheduleDestroy(Object o, float t) => doomed.Add((o, Time.gameTime + t));
        internal static void DestroyNow(Object o)
        {
            if (o.destroyed) return;
            if (o is GameObject go)
            {
                var all = new List<Component>(); Gather(go.transform, all);
                var tree = all.OfType<Transform>().Select(t => t.gameObject).ToList();
                foreach (var c in all) { if (c.live) { c.live = false; if (c is MonoBehaviour s) Send(s, "OnDisable"); else c.EngineDisable(); } }
                foreach (var c in all) { if (c is MonoBehaviour s) { if (c.awoken) Send(s, "OnDestroy"); } else c.EngineDestroy(); c.destroyed = true; }
                foreach (var x in tree) x.destroyed = true;
                go.transform.parent?.children.Remove(go.transform);
                components.RemoveAll(c => c.destroyed); scripts.RemoveAll(c => c.destroyed); objects.RemoveAll(x => x.destroyed);
                foreach (var co in coroutines) if (co.owner && co.owner.destroyed) co.done = true;
                version++;
            }
            else if (o is Component c)
            {
                // Destroying a Transform silently does nothing in this stub, where Unity logs an
                // error instead.
                if (c is Transform) return;
                if (c.live) { c.live = false; if (c is MonoBehaviour s) Send(s, "OnDisable"); else c.EngineDisable(); }
                if (c is MonoBehaviour m) { if (c.awoken) Send(m, "OnDestroy"); StopCoroutines(m); } else c.EngineDestroy();
                c.destroyed = true; c.owner.components.Remove(c); components.Remove(c); if (c is MonoBehaviour ms) scripts.Remove(ms); version++;
            }
            else o.destroyed = true;
        }

        // ---- coroutines ----
        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            if (!owner.gameObject.activeInHierarchy) { Debug.LogError("Coroutine couldn't be started because the game object is inactive: " + owner.name); return null; }
            var co = new Coroutine { owner = owner }; co.stack.Push(routine); coroutines.Add(co);
            Advance(co); return co;
        }
        internal static void StopCoroutines(MonoBehaviour owner) { foreach (var co in coroutines) if (co.owner == (object)owner) co.done = true; }
        static void RunCoroutines(bool endOfFrame)
        {
            coroutines.RemoveAll(c => c.done);
            foreach (var co in coroutines.ToArray())
            {
                if (co.done) continue;
                bool due = co.kind switch
                {
                    0 => !endOfFrame && co.frame < Time.frameCount,
                    1 => !endOfFrame && co.frame < Time.frameCount && Time.gameTime >= co.until,
                    2 => !endOfFrame && co.frame < Time.frameCount && Time.realTime >= co.until,
                    3 => endOfFrame && co.frame <= Time.frameCount,
                    _ => co.awaited == null || co.awaited.done,
                };
                if (due) Advance(co);
            }
        }
        static void Advance(Coroutine co)
        {
            while (!co.done)
            {
                var top = co.stack.Peek(); bool more;
                try { more = top.MoveNext(); }
                catch (Exception e) { Report(e); co.done = true; return; }
                if (!more) { co.stack.Pop(); if (co.stack.Count == 0) { co.done = true; return; } continue; }
                var y = top.Current; co.frame = Time.frameCount; co.awaited = null;
                switch (y)
                {
                    case WaitForSeconds w: co.kind = 1; co.until = Time.gameTime + w.seconds - 1e-7; return;
                    case WaitForSecondsRealtime r: co.kind = 2; co.until = Time.realTime + r.seconds - 1e-7; return;
                    case WaitForEndOfFrame _: co.kind = 3; return;
                    case Coroutine other: co.kind = 4; co.awaited = other; if (other.done) continue; return;
                    case IEnumerator nested: co.stack.Push(nested); continue;
                    default: co.kind = 0; return;
                }
            }
        }

        // ---- Instantiate ----
        internal static T Clone<T>(T original, Transform parent, bool placed, Vector3 position, Quaternion rotation) where T : Object
        {
            GameObject source = original is GameObject g ? g : (original as Component)?.gameObject;
            if (source == null) throw new ArgumentException("Instantiate needs a GameObject or component");
            var map = new Dictionary<Object, Object>(); var pairs = new List<(Component from, Component to)>();
            loading++;
            GameObject root;
            try
            {
                root = CloneTree(source.transform, map, pairs); root.name = source.name + "(Clone)";
                if (parent != null) root.transform.SetParent(parent, false);
                if (placed) root.transform.SetPositionAndRotation(position, rotation);
                else if (parent == null) { root.transform.localPosition = source.transform.position; root.transform.localRotation = source.transform.rotation; }
                var memo = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
                foreach (var (from, to) in pairs) CopyFields(from, to, map, memo);
            }
            finally { loading--; }
            if (loading == 0)
            {
                foreach (var (_, to) in pairs) if (!(to is MonoBehaviour)) Wake(to);
                foreach (var (_, to) in pairs) if (to is MonoBehaviour) Wake(to);
            }
            return original is GameObject ? (T)(Object)root : (T)map[original];
        }
        static GameObject CloneTree(Transform t, Dictionary<Object, Object> map, List<(Component, Component)> pairs)
        {
            var src = t.gameObject; var go = new GameObject(src.name) { layer = src.layer, tag = src.tag };
            go.activeSelfValue = src.activeSelfValue;
            go.transform.localPosition = t.localPosition; go.transform.localRotation = t.localRotation; go.transform.localScale = t.localScale;
            map[src] = go; map[t] = go.transform;
            foreach (var c in src.components)
            {
                if (c is Transform || c.destroyed) continue;
                var copy = (Component)Activator.CreateInstance(c.GetType(), true);
                if (c is Behaviour b) ((Behaviour)copy).enabled = b.enabled;
                Attach(go, copy); map[c] = copy; pairs.Add((c, copy));
            }
            foreach (var child in t.children.ToArray()) CloneTree(child, map, pairs).transform.SetParent(go.transform, false);
            return go;
        }
        static void CopyFields(Component from, Component to, Dictionary<Object, Object> map, Dictionary<object, object> memo)
        {
            bool script = from is MonoBehaviour;
            for (var t = from.GetType(); t != typeof(MonoBehaviour) && t != typeof(Behaviour) && t != typeof(Component); t = t.BaseType)
                foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (script && !Serialized(f)) continue;
                    f.SetValue(to, CopyValue(f.GetValue(from), map, memo, script));
                }
        }
        static bool Serialized(FieldInfo f) => !f.IsInitOnly && !f.IsDefined(typeof(NonSerializedAttribute)) && (f.IsPublic || f.IsDefined(typeof(SerializeField)));
        static object CopyValue(object v, Dictionary<Object, Object> map, Dictionary<object, object> memo, bool script)
        {
            if (v == null) return null;
            if (v is Object o) return map.TryGetValue(o, out var m) ? m : o;
            var type = v.GetType();
            // For scripts, delegate fields are copied by reference into the clone; Unity does not
            // serialize delegates, so a Unity clone keeps whatever its field initializer gave.
            if (type.IsPrimitive || type.IsEnum || v is string || v is Type || v is Delegate || type.Namespace == "UnityEngine" && type.IsValueType) return v;
            // Because of this memo, a plain object shared by two fields stays shared in the clone,
            // and cycles survive; Unity serializes plain classes inline, so without
            // SerializeReference each field gets its own copy.
            if (!type.IsValueType && memo.TryGetValue(v, out var seen)) return seen;
            if (v is Array a)
            {
                var copy = Array.CreateInstance(type.GetElementType(), a.Length); memo[v] = copy;
                for (int i = 0; i < a.Length; i++) copy.SetValue(CopyValue(a.GetValue(i), map, memo, script), i);
                return copy;
            }
            if (v is IList list && type.IsGenericType)
            {
                var copy = (IList)Activator.CreateInstance(type); memo[v] = copy;
                foreach (var item in list) copy.Add(CopyValue(item, map, memo, script));
                return copy;
            }
            // Dictionaries are deep-copied here even for scripts; Unity does not serialize
            // dictionaries, so a Unity clone keeps the value from its field initializer.
            if (v is IDictionary dict)
            {
                var copy = (IDictionary)Activator.CreateInstance(type); memo[v] = copy;
                foreach (DictionaryEntry e in dict) copy[CopyValue(e.Key, map, memo, script)] = CopyValue(e.Value, map, memo, script);
                return copy;
            }
            // A public or SerializeField script field whose class lacks Serializable is set to
            // null on the clone in this stub, overwriting its field initializer; in Unity such a
            // field is not serialized and keeps the initializer's value.
            if (script && !type.IsDefined(typeof(SerializableAttribute), false)) return null;
            var clone = MemberwiseCloneMethod.Invoke(v, null); if (!type.IsValueType) memo[v] = clone;
            for (var t = type; t != null && t != typeof(object); t = t.BaseType)
                foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if (!script || Serialized(f)) f.SetValue(clone, CopyValue(f.GetValue(v), map, memo, script));
            return clone;
        }
        static readonly MethodInfo MemberwiseCloneMethod = typeof(object).GetMethod("MemberwiseClone", BindingFlags.Instance | BindingFlags.NonPublic);
    }
}

namespace UnityEngine.SceneManagement
{
    public struct Scene
    {
        public int buildIndex { get; internal set; }
        public string name => Engine.SceneName(buildIndex);
    }
    public static class SceneManager
    {
        public static Scene GetActiveScene() => new Scene { buildIndex = Engine.activeScene };
        public static void LoadScene(int sceneBuildIndex) => Engine.RequestScene(sceneBuildIndex);
        public static void LoadScene(string sceneName) => Engine.RequestScene(Engine.SceneIndex(sceneName));
    }
}
