// Stand-in for the Unity engine (not Unity's code): AnimationClip, the placeholder RuntimeAnimatorController, Animator, AnimatorStateInfo.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class AnimationClip : Object
    {
        public AnimationClip() { }
        // Stand-in-only setters: the scene builder describes the placeholder clip.
        public float length { get; set; } = 1;
    }

    // The placeholder controller a scene supplies. Stand-in-only description (public fields and nested State):
    // rule: the layer-0 state is the LAST entry of `states` whose float `parameter` >= `minimum`
    // (an entry with no parameter always matches); if none matches, the first entry.
    public class RuntimeAnimatorController : Object
    {
        public sealed class State { public string name, parameter; public float minimum; public AnimationClip clip; }
        public string[] layerNames = { "Base Layer" };
        public float[] layerWeights = { 1 };
        public string[] floatParameters = new string[0], boolParameters = new string[0], triggerParameters = new string[0];
        public State[] states = new State[0];
        public RuntimeAnimatorController() { }
        public AnimationClip[] animationClips
        {
            get
            {
                var list = new List<AnimationClip>();
                foreach (State s in states) if (s != null && s.clip && !list.Contains(s.clip)) list.Add(s.clip);
                return list.ToArray();
            }
        }
    }

    public struct AnimatorStateInfo
    {
        internal int full, shortHash; internal float time;
        public int fullPathHash => full;
        public float normalizedTime => time;
        public bool IsName(string name) { int h = Animator.StringToHash(name); return full != 0 && (h == full || h == shortHash); }
    }

    public class Animator : Behaviour
    {
        class Parameter { public string name; public int kind; public float value; } // kind 0 float, 1 bool, 2 trigger
        RuntimeAnimatorController controller, bound;
        List<Parameter> parameters = new List<Parameter>();
        float[] weights = new float[0];
        int state = -1; float normalizedTime;
        public float speed = 1;

        public RuntimeAnimatorController runtimeAnimatorController { get => controller; set { controller = value; Bind(); } }

        void Bind()
        {
            if (ReferenceEquals(bound, controller)) return;
            bound = controller; parameters.Clear(); state = -1; normalizedTime = 0; weights = new float[0];
            if (!controller) return;
            foreach (string n in controller.floatParameters) parameters.Add(new Parameter { name = n, kind = 0 });
            foreach (string n in controller.boolParameters) parameters.Add(new Parameter { name = n, kind = 1 });
            foreach (string n in controller.triggerParameters) parameters.Add(new Parameter { name = n, kind = 2 });
            weights = new float[controller.layerNames.Length];
            for (int i = 0; i < weights.Length; i++) weights[i] = i == 0 ? 1 : i < controller.layerWeights.Length ? controller.layerWeights[i] : 0;
        }
        Parameter Find(string name, int kind)
        {
            Bind();
            foreach (Parameter p in parameters) if (p.name == name && p.kind == kind) return p;
            return null;
        }

        public void SetFloat(string name, float value) { Parameter p = Find(name, 0); if (p != null) p.value = value; }
        public void SetFloat(string name, float value, float dampTime, float deltaTime)
        {
            Parameter p = Find(name, 0); if (p == null) return;
            p.value = dampTime <= 0 ? value : p.value + (value - p.value) * (1 - (float)Math.Exp(-Math.Max(0, deltaTime) / dampTime));
        }
        public float GetFloat(string name) { Parameter p = Find(name, 0); return p != null ? p.value : 0; }
        public void SetBool(string name, bool value) { Parameter p = Find(name, 1); if (p != null) p.value = value ? 1 : 0; }
        public void SetTrigger(string name) { Parameter p = Find(name, 2); if (p != null) p.value = 1; }
        public void ResetTrigger(string name) { Parameter p = Find(name, 2); if (p != null) p.value = 0; }

        public int GetLayerIndex(string layerName)
        {
            Bind(); if (!controller) return -1;
            return Array.IndexOf(controller.layerNames, layerName);
        }
        public void SetLayerWeight(int layerIndex, float weight) { Bind(); if (layerIndex > 0 && layerIndex < weights.Length) weights[layerIndex] = Math.Clamp(weight, 0f, 1f); }
        /// <summary>
        /// Always false here: this Animator switches states at once with no blending, whereas Unity
        /// reports true while a transition runs.
        /// </summary>
        public bool IsInTransition(int layerIndex) => false;

        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex)
        {
            Bind();
            if (layerIndex != 0 || !controller) return default;
            if (state < 0) state = Pick();
            if (state < 0) return default;
            RuntimeAnimatorController.State s = controller.states[state];
            return new AnimatorStateInfo
            {
                full = StringToHash(controller.layerNames[0] + "." + s.name), shortHash = StringToHash(s.name),
                time = normalizedTime
            };
        }

        public static int StringToHash(string name)
        {
            uint h = 2166136261;
            foreach (char c in name ?? "") { h ^= c; h *= 16777619; }
            return (int)h;
        }

        static float ClipLength(RuntimeAnimatorController.State s) => s.clip && s.clip.length > 0 ? s.clip.length : 1;
        int Pick()
        {
            RuntimeAnimatorController.State[] states = controller.states;
            for (int i = states.Length - 1; i >= 0; i--)
            {
                RuntimeAnimatorController.State s = states[i];
                if (s == null) continue;
                if (string.IsNullOrEmpty(s.parameter) || GetFloat(s.parameter) >= s.minimum) return i;
            }
            return states.Length > 0 ? 0 : -1;
        }

        /// <summary>
        /// Here the state is re-picked on every update and normalizedTime restarts at 0 on a
        /// change, with no transitions, exit times or blending as in Unity's state machine.
        /// </summary>
        public void Update(float deltaTime)
        {
            Bind(); if (!controller) return;
            int next = Pick();
            if (next != state) { state = next; normalizedTime = 0; }
            if (state >= 0) normalizedTime += deltaTime * speed / ClipLength(controller.states[state]);
        }

        internal static void EngineTickAll()
        {
            foreach (Animator a in new List<Animator>(Engine.Live<Animator>())) a.Update(Time.deltaTime);
        }
    }
}
