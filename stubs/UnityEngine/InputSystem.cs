// Stand-in for the Unity engine (not Unity's code): Input System package (devices, controls, state events, settings) and the EventSystems placeholders.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using UnityEngine.InputSystem.Controls;
using UnityEngine.InputSystem.LowLevel;

namespace UnityEngine.InputSystem
{
    /// <summary>
    /// This enum holds only a small subset of keys, and its numeric values do not match Unity's Key
    /// enum, so casting a Key to or from int gives different results than in Unity.
    /// </summary>
    public enum Key
    {
        None, Space, Enter, Tab,
        A, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
        Digit1, Digit2, Digit3, Digit4, Digit5, Digit6, Digit7, Digit8, Digit9, Digit0,
        LeftShift, RightShift, LeftAlt, LeftCtrl, RightCtrl, Escape,
        LeftArrow, RightArrow, UpArrow, DownArrow
    }

    public enum MouseButton { Left, Right, Middle, Forward, Back }

    public class InputDevice
    {
        public int deviceId { get; internal set; }
        public bool added { get; internal set; }
        public virtual void MakeCurrent() { }
        internal virtual void EngineSavePrevious() { }
        internal virtual bool EngineAccepts(object state) => false;
        internal virtual void EngineApply(object state) { }
        internal virtual void EngineRemoved() { }
    }

    public class Keyboard : InputDevice
    {
        public static Keyboard current { get; private set; }
        internal KeyboardState state, previous;
        private readonly Dictionary<Key, KeyControl> keys = new Dictionary<Key, KeyControl>();

        public Keyboard()
        {
            foreach (Key k in Enum.GetValues(typeof(Key)))
                if (k != Key.None) { var key = k; keys[k] = new KeyControl(prev => (prev ? previous : state).Get(key)); }
            ctrlKey = new ButtonControl(prev => { var s = prev ? previous : state; return s.Get(Key.LeftCtrl) || s.Get(Key.RightCtrl); });
            shiftKey = new ButtonControl(prev => { var s = prev ? previous : state; return s.Get(Key.LeftShift) || s.Get(Key.RightShift); });
        }

        public KeyControl this[Key key] => keys.TryGetValue(key, out var c) ? c : throw new ArgumentOutOfRangeException(nameof(key));
        /// <summary>
        /// Only these named key properties exist in this stub. Unity's Keyboard has a property for
        /// every key; other keys are reached here only through the indexer.
        /// </summary>
        public KeyControl aKey => keys[Key.A]; public KeyControl bKey => keys[Key.B]; public KeyControl dKey => keys[Key.D];
        public KeyControl fKey => keys[Key.F]; public KeyControl hKey => keys[Key.H]; public KeyControl mKey => keys[Key.M];
        public KeyControl pKey => keys[Key.P]; public KeyControl sKey => keys[Key.S]; public KeyControl wKey => keys[Key.W];
        public KeyControl xKey => keys[Key.X]; public KeyControl escapeKey => keys[Key.Escape];
        public KeyControl leftArrowKey => keys[Key.LeftArrow]; public KeyControl rightArrowKey => keys[Key.RightArrow];
        public KeyControl upArrowKey => keys[Key.UpArrow]; public KeyControl downArrowKey => keys[Key.DownArrow];

        public ButtonControl ctrlKey { get; }
        public ButtonControl shiftKey { get; }

        public override void MakeCurrent() => current = this;
        internal override void EngineSavePrevious() => previous = state;
        internal override bool EngineAccepts(object s) => s is KeyboardState;
        internal override void EngineApply(object s) => state = (KeyboardState)s;
        internal override void EngineRemoved() { if (current == this) current = InputSystem.EngineLast<Keyboard>(); }
    }

    public class Mouse : InputDevice
    {
        public static Mouse current { get; private set; }
        internal MouseState state, previous;

        public Mouse()
        {
            position = new Vector2Control(() => state.position);
            scroll = new Vector2Control(() => state.scroll);
            leftButton = Button(MouseButton.Left); rightButton = Button(MouseButton.Right); middleButton = Button(MouseButton.Middle);
        }

        private ButtonControl Button(MouseButton b) => new ButtonControl(prev => ((prev ? previous : state).buttons & (1 << (int)b)) != 0);
        public Vector2Control position { get; }
        public Vector2Control scroll { get; }
        public ButtonControl leftButton { get; }
        public ButtonControl rightButton { get; }
        public ButtonControl middleButton { get; }

        public override void MakeCurrent() => current = this;
        internal override void EngineSavePrevious() { previous = state; state.scroll = Vector2.zero; }
        internal override bool EngineAccepts(object s) => s is MouseState;
        internal override void EngineApply(object s) => state = (MouseState)s;
        internal override void EngineRemoved() { if (current == this) current = InputSystem.EngineLast<Mouse>(); }
    }

    public class InputSettings
    {
        public enum UpdateMode { ProcessEventsInDynamicUpdate = 1, ProcessEventsInFixedUpdate, ProcessEventsManually }
        public UpdateMode updateMode { get; set; } = UpdateMode.ProcessEventsInDynamicUpdate;
    }

    public static class InputSystem
    {
        private static readonly List<InputDevice> deviceList = new List<InputDevice>();
        private static readonly List<(InputDevice device, object state)> queue = new List<(InputDevice, object)>();
        private static InputSettings currentSettings = new InputSettings();
        private static int nextDeviceId = 1;

        public static ReadOnlyCollection<InputDevice> devices { get; } = deviceList.AsReadOnly();

        public static InputSettings settings
        {
            get => currentSettings;
            set => currentSettings = value ?? throw new ArgumentNullException(nameof(value));
        }

        public static T AddDevice<T>() where T : InputDevice, new()
        {
            var d = new T { deviceId = nextDeviceId++, added = true };
            deviceList.Add(d); d.MakeCurrent(); return d;
        }

        public static void RemoveDevice(InputDevice device)
        {
            if (device == null) throw new ArgumentNullException(nameof(device));
            if (!deviceList.Remove(device)) return;
            device.added = false; device.EngineRemoved();
        }

        /// <summary>
        /// The time argument is ignored in this stub, unlike Unity, which stamps the queued event
        /// with it. Events are applied only on the next InputSystem.Update.
        /// </summary>
        public static void QueueStateEvent<TState>(InputDevice device, TState state, double time = -1) where TState : struct, IInputStateTypeInfo
        {
            if (device == null) throw new ArgumentNullException(nameof(device));
            if (!device.added) throw new InvalidOperationException($"Cannot queue a state event for device {device.deviceId}: it has not been added");
            if (!device.EngineAccepts(state)) throw new ArgumentException($"{typeof(TState).Name} does not match {device.GetType().Name}", nameof(state));
            queue.Add((device, state));
        }

        public static void Update()
        {
            foreach (var d in deviceList) d.EngineSavePrevious();
            var events = queue.ToArray(); queue.Clear();
            foreach (var (device, state) in events) if (device.added) device.EngineApply(state);
        }

        internal static T EngineLast<T>() where T : InputDevice
        {
            for (int i = deviceList.Count - 1; i >= 0; i--) if (deviceList[i] is T t) return t;
            return null;
        }

        internal static void EngineReset()
        {
            while (deviceList.Count > 0) RemoveDevice(deviceList[deviceList.Count - 1]);
            queue.Clear(); currentSettings = new InputSettings(); nextDeviceId = 1;
        }
    }
}

namespace UnityEngine.InputSystem.Controls
{
    public class ButtonControl
    {
        private readonly Func<bool, bool> read; // argument: read the state before the latest update
        internal ButtonControl(Func<bool, bool> read) { this.read = read; }
        public bool isPressed => read(false);
        public bool wasPressedThisFrame => read(false) && !read(true);
        public bool wasReleasedThisFrame => !read(false) && read(true);
    }

    public class KeyControl : ButtonControl { internal KeyControl(Func<bool, bool> read) : base(read) { } }

    public class Vector2Control
    {
        private readonly Func<Vector2> read;
        internal Vector2Control(Func<Vector2> read) { this.read = read; }
        public Vector2 ReadValue() => read();
    }
}

namespace UnityEngine.InputSystem.LowLevel
{
    public interface IInputStateTypeInfo { }

    public struct KeyboardState : IInputStateTypeInfo
    {
        private ulong low, high;
        public KeyboardState(params Key[] pressed) { low = high = 0; if (pressed != null) foreach (var k in pressed) Press(k); }
        public void Press(Key key) { if (key == Key.None) return; int i = (int)key; if (i < 64) low |= 1UL << i; else high |= 1UL << (i - 64); }
        public void Release(Key key) { int i = (int)key; if (i < 64) low &= ~(1UL << i); else high &= ~(1UL << (i - 64)); }
        public bool Get(Key key) { int i = (int)key; return key != Key.None && ((i < 64 ? low >> i : high >> (i - 64)) & 1) != 0; }
    }

    public struct MouseState : IInputStateTypeInfo
    {
        public Vector2 position, scroll;
        public ushort buttons;
        public MouseState WithButton(MouseButton button, bool state = true)
        {
            var bit = (ushort)(1 << (int)button);
            if (state) buttons |= bit; else buttons &= (ushort)~bit;
            return this;
        }
    }
}

namespace UnityEngine.InputSystem.UI
{
    public class InputSystemUIInputModule : UnityEngine.EventSystems.BaseInputModule { }
}

namespace UnityEngine.EventSystems
{
    public abstract class BaseInputModule : MonoBehaviour { }

    public class EventSystem : MonoBehaviour
    {
        private static readonly List<EventSystem> enabledSystems = new List<EventSystem>();
        public static EventSystem current => enabledSystems.Count > 0 ? enabledSystems[0] : null;
        protected virtual void OnEnable() { if (!enabledSystems.Contains(this)) enabledSystems.Add(this); }
        protected virtual void OnDisable() => enabledSystems.Remove(this);
        /// <summary>
        /// This stub always returns false, unlike Unity, which reports whether the pointer is over
        /// an object hit by the event system's raycasters.
        /// </summary>
        public bool IsPointerOverGameObject() => false;
    }
}
