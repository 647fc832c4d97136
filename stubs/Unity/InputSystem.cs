// Stands in for the input system package (UnityEngine.InputSystem and its .LowLevel, .Controls and
// .Layouts namespaces): actions found by "Map/Action" name that the host presses, releases and sets;
// devices whose controls take their values from the state structs given to InputState.Change; the mouse.
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine.InputSystem.Controls;
using UnityEngine.InputSystem.LowLevel;

namespace UnityEngine.InputSystem
{
    /// <summary>An action with the value of its control, which the host drives with Press, Release and SetValue.</summary>
    public sealed class InputAction
    {
        private const float PressPoint = 0.5f;

        private readonly string _path;
        private object _value;
        private int _pressedFrame = -1;

        public InputAction(string name = null)
        {
            _path = name;
            this.name = name?.Substring(name.IndexOf('/') + 1);
        }

        public string name { get; }
        public bool enabled { get; private set; }

        public event Action<CallbackContext> started;
        public event Action<CallbackContext> performed;
        public event Action<CallbackContext> canceled;

        /// <summary>The action "Map/Action" of the project's actions, made when first asked for.</summary>
        public static InputAction Find(string path) => InputActionAsset.FindOrCreate(path);

        public void Enable()
        {
            if (enabled) return;
            enabled = true;
            // A control already actuated when the action is enabled starts it, as the engine's initial state check does.
            if (Magnitude(_value) > 0f) Actuate(null, _value);
        }

        /// <summary>Disabling an action in progress cancels it.</summary>
        public void Disable()
        {
            if (!enabled) return;
            if (Magnitude(_value) > 0f) canceled?.Invoke(new CallbackContext());
            enabled = false;
        }

        public void Press() => SetValue(1f);
        public void Release() => SetValue(0f);

        /// <summary>Sets the control's value (a float, Vector2 or Vector3) and raises the callbacks.</summary>
        public void SetValue(object value)
        {
            object old = _value;
            if (Equals(old, value)) return;
            _value = value;
            // The engine reads input at the start of a frame, so a press is seen in the next frame.
            if (Magnitude(old) < PressPoint && Magnitude(value) >= PressPoint) _pressedFrame = Time.frameCount + 1;
            if (enabled) Actuate(old, value);
        }

        private void Actuate(object old, object value)
        {
            var context = new CallbackContext();
            if (Magnitude(value) > 0f)
            {
                if (Magnitude(old) == 0f) started?.Invoke(context);
                performed?.Invoke(context);
            }
            else if (Magnitude(old) > 0f)
            {
                canceled?.Invoke(context);
            }
        }

        public bool IsPressed() => enabled && Magnitude(_value) >= PressPoint;
        public bool WasPressedThisFrame() => enabled && _pressedFrame == Time.frameCount;
        public TValue ReadValue<TValue>() where TValue : struct => enabled ? Convert<TValue>(_value) : default;

        public override string ToString() => _path;

        internal static TValue Convert<TValue>(object value) where TValue : struct
        {
            if (value == null) return default;
            if (value is TValue v) return v;
            if (value is IConvertible && typeof(IConvertible).IsAssignableFrom(typeof(TValue)))
                return (TValue)System.Convert.ChangeType(value, typeof(TValue));
            throw new InvalidOperationException($"Cannot read value of type '{typeof(TValue).Name}' from a value of type '{value.GetType().Name}'");
        }

        /// <summary>How far a value is actuated: the absolute value of a number, the length of a vector.</summary>
        private static float Magnitude(object value) => value switch
        {
            null => 0f,
            Vector2 v => v.magnitude,
            Vector3 v => v.magnitude,
            IConvertible c => Math.Abs(c.ToSingle(null)),
            _ => 1f
        };

        public readonly struct CallbackContext { }
    }

    /// <summary>The project's actions: every asset reads the one set the stand-in keeps.</summary>
    public class InputActionAsset : ScriptableObject
    {
        private static readonly Dictionary<string, InputAction> s_Actions = new Dictionary<string, InputAction>(StringComparer.OrdinalIgnoreCase);

        /// <summary>"Map/Action", or a lone action name matching an action of any map.</summary>
        public InputAction FindAction(string actionNameOrId) => FindOrCreate(actionNameOrId);

        /// <summary>A new scene starts with new actions and no devices, as a new run of the engine does.</summary>
        internal static void Reset()
        {
            lock (s_Actions) s_Actions.Clear();
            InputSystem.RemoveAll();
        }

        internal static InputAction FindOrCreate(string path)
        {
            lock (s_Actions)
            {
                if (s_Actions.TryGetValue(path, out var action)) return action;
                if (!path.Contains('/'))
                {
                    foreach (var known in s_Actions.Values)
                    {
                        if (string.Equals(known.name, path, StringComparison.OrdinalIgnoreCase)) return known;
                    }
                }
                return s_Actions[path] = new InputAction(path);
            }
        }
    }

    public class InputActionReference : ScriptableObject
    {
        [SerializeField] private InputAction m_Action;

        public InputAction action => m_Action;

        public static InputActionReference Create(InputAction action) =>
            new InputActionReference { m_Action = action, name = action?.ToString() };

        public static implicit operator InputAction(InputActionReference reference) => reference?.action;
    }

    /// <summary>An action held directly.</summary>
    [Serializable]
    public struct InputActionProperty
    {
        [SerializeField] private InputAction m_Action;

        public InputActionProperty(InputAction action)
        {
            m_Action = action;
        }

        public InputAction action => m_Action;
    }

    /// <summary>A value, or a part of one, of an input device. Child controls are made when first asked for.</summary>
    public abstract class InputControl
    {
        private readonly List<InputControl> _children = new List<InputControl>();

        public string name { get; internal set; }

        public TControl GetChildControl<TControl>(string path) where TControl : InputControl
        {
            var child = FindChild(path) ?? AddChild(path, typeof(TControl));
            if (child is TControl typed) return typed;
            throw new InvalidOperationException($"Expected control '{path}' to be of type '{typeof(TControl).Name}' but is of type '{child.GetType().Name}' instead!");
        }

        internal InputControl FindChild(string childName)
        {
            lock (_children) return _children.Find(c => string.Equals(c.name, childName, StringComparison.OrdinalIgnoreCase));
        }

        internal InputControl AddChild(string childName, Type controlType)
        {
            var child = (InputControl)Activator.CreateInstance(controlType);
            child.name = childName;
            lock (_children) _children.Add(child);
            return child;
        }

        /// <summary>Called once when the device is added, to look up child controls.</summary>
        protected virtual void FinishSetup() { }

        internal void CallFinishSetup() => FinishSetup();

        internal abstract void WriteValueFromObject(object value);
    }

    public abstract class InputControl<TValue> : InputControl where TValue : struct
    {
        private TValue _value;

        public TValue value => _value;

        internal override void WriteValueFromObject(object newValue) => _value = InputAction.Convert<TValue>(newValue);
    }

    public class InputDevice : InputControl
    {
        private object _state;
        protected int _stateFrame = -1; // the frame that first reads the state (input is read at the start of a frame)

        /// <summary>The state last given to InputState.Change.</summary>
        public void CopyState<TState>(out TState state) where TState : struct
        {
            lock (this) state = ReadState(_state) is TState s ? s : default;
        }

        internal virtual object ReadState(object state) => state;

        internal override void WriteValueFromObject(object state) => ApplyState(state);

        /// <summary>Keeps a new state and gives each field's value to the child control of the same name.</summary>
        internal virtual void ApplyState(object state)
        {
            lock (this) { _state = state; _stateFrame = Time.frameCount + 1; }
            foreach (var field in state.GetType().GetFields(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance))
            {
                var controlType = ControlTypeFor(field.FieldType);
                if (controlType == null) continue;
                var control = FindChild(field.Name) ?? AddChild(field.Name, controlType);
                control.WriteValueFromObject(field.GetValue(state));
            }
        }

        private static Type ControlTypeFor(Type valueType)
        {
            if (valueType == typeof(float) || valueType == typeof(bool)) return typeof(ButtonControl);
            if (valueType == typeof(int)) return typeof(IntegerControl);
            if (valueType == typeof(Vector2)) return typeof(Vector2Control);
            if (valueType == typeof(Vector3)) return typeof(Vector3Control);
            if (valueType == typeof(Quaternion)) return typeof(QuaternionControl);
            return null;
        }

        protected virtual unsafe long ExecuteCommand(InputDeviceCommand* commandPtr) => InputDeviceCommand.GenericFailure;
    }

    /// <summary>The mouse; the host adds it, sets its state with InputState.Change, and CopyState reads it back.</summary>
    public class Mouse : InputDevice
    {
        /// <summary>Movement and scroll count only in the frame that reads them first, as the engine resets them each frame.</summary>
        internal override object ReadState(object state) =>
            state is MouseState m && _stateFrame != Time.frameCount ? m with { delta = Vector2.zero, scroll = Vector2.zero } : state;
    }

    public static class InputSystem
    {
        private static readonly List<InputDevice> s_Devices = new List<InputDevice>();

        public static IReadOnlyList<InputDevice> devices { get { lock (s_Devices) return s_Devices.ToArray(); } }

        /// <summary>The device of that type added last.</summary>
        public static TDevice GetDevice<TDevice>() where TDevice : InputDevice
        {
            lock (s_Devices) return (TDevice)s_Devices.FindLast(d => d is TDevice);
        }

        public static TDevice AddDevice<TDevice>(string name = null) where TDevice : InputDevice
        {
            var device = Activator.CreateInstance<TDevice>();
            device.name = name ?? typeof(TDevice).Name;
            device.CallFinishSetup();
            lock (s_Devices) s_Devices.Add(device);
            return device;
        }

        public static void RemoveDevice(InputDevice device)
        {
            lock (s_Devices) s_Devices.Remove(device);
        }

        internal static void RemoveAll()
        {
            lock (s_Devices) s_Devices.Clear();
        }
    }
}

namespace UnityEngine.InputSystem.Controls
{
    public class ButtonControl : InputControl<float> { }
    public class IntegerControl : InputControl<int> { }
    public class Vector2Control : InputControl<Vector2> { }
    public class Vector3Control : InputControl<Vector3> { }
    public class QuaternionControl : InputControl<Quaternion> { }
}

namespace UnityEngine.InputSystem.LowLevel
{
    public struct InputDeviceCommand
    {
        public const long GenericFailure = -1;
    }

    /// <summary>The mouse state: position and delta in pixels, buttons as bits (left = 0).</summary>
    public struct MouseState
    {
        public Vector2 position;
        public Vector2 delta;
        public Vector2 scroll;
        public ushort buttons;
        public ushort clickCount;
    }

    public static class InputState
    {
        /// <summary>Gives the device a whole new state; its controls take the values of the state's fields.</summary>
        public static void Change<TState>(InputDevice device, TState state) where TState : struct => device.ApplyState(state);
    }
}

namespace UnityEngine.InputSystem.Layouts
{
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct, Inherited = false)]
    public sealed class InputControlLayoutAttribute : Attribute
    {
        public Type stateType { get; set; }
        public string[] commonUsages { get; set; }
        public bool isGenericTypeOfDevice { get; set; }
        public string displayName { get; set; }
    }
}
