// Stand-in for Unity's Input System: InputActionMap, InputAction with its started, performed and
// canceled callbacks, key bindings and the 1DAxis and 2DVector composites, and a Keyboard whose
// key events the host queues. Not Unity's code: written from what the game's scripts call.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.InputSystem
{
    public enum InputActionType { Value, Button, PassThrough }

    public class InputActionMap : IDisposable
    {
        readonly List<InputAction> _actions = new List<InputAction>();
        public string name { get; }
        public InputActionMap(string name) => this.name = name;

        public InputAction AddAction(string name, InputActionType type = default, string binding = null)
        {
            var action = new InputAction(name, type, binding);
            _actions.Add(action);
            return action;
        }

        public void Enable() => _actions.ForEach(a => a.Enable());
        public void Disable() => _actions.ForEach(a => a.Disable());

        /// <summary>Releases the actions: disabled and no longer held by the map.</summary>
        public void Dispose()
        {
            Disable();
            _actions.Clear();
        }
    }

    public class InputAction
    {
        internal static readonly List<InputAction> enabledActions = new List<InputAction>();
        readonly InputActionType _type;
        readonly List<(string composite, Dictionary<string, string> parts)> _bindings = new List<(string, Dictionary<string, string>)>();
        Vector2 _value;

        public string name { get; }
        public bool enabled { get; private set; }
        public event Action<CallbackContext> started, performed, canceled;

        public InputAction(string name = null, InputActionType type = default, string binding = null)
        {
            this.name = name;
            _type = type;
            if (binding != null) AddCompositeBinding(null).With("", binding);
        }

        public CompositeSyntax AddCompositeBinding(string composite)
        {
            _bindings.Add((composite, new Dictionary<string, string>()));
            return new CompositeSyntax(_bindings[_bindings.Count - 1].parts);
        }

        public readonly struct CompositeSyntax
        {
            readonly Dictionary<string, string> _parts;
            internal CompositeSyntax(Dictionary<string, string> parts) => _parts = parts;

            public CompositeSyntax With(string name, string binding)
            {
                _parts[name] = binding;
                return this;
            }
        }

        public readonly struct CallbackContext
        {
            readonly Vector2 _value;
            internal CallbackContext(Vector2 value) => _value = value;
            public TValue ReadValue<TValue>() where TValue : struct =>
                typeof(TValue) == typeof(Vector2) ? (TValue)(object)_value : (TValue)(object)_value.x;
        }

        /// <summary>Keys held while the action is enabled count only once they change.</summary>
        public void Enable()
        {
            if (enabled) return;
            enabled = true;
            _value = Read();
            enabledActions.Add(this);
        }

        public void Disable()
        {
            enabled = false;
            enabledActions.Remove(this);
        }

        Vector2 Read()
        {
            var best = Vector2.zero;
            foreach (var (composite, parts) in _bindings)
            {
                float Key(string part) => parts.TryGetValue(part, out var path) && Keyboard.IsDown(path) ? 1f : 0f;
                var v = composite == "1DAxis" ? new Vector2(Key("Positive") - Key("Negative"), 0)
                    : composite == "2DVector" ? new Vector2(Key("Right") - Key("Left"), Key("Up") - Key("Down")).normalized
                    : new Vector2(Key(""), 0);
                if (v.sqrMagnitude > best.sqrMagnitude) best = v;
            }
            return best;
        }

        /// <summary>
        /// A button starts when its key goes down and is canceled when it goes up; a value starts
        /// and performs when it leaves zero, performs when it changes and is canceled at zero.
        /// </summary>
        internal void Evaluate()
        {
            var value = Read();
            if (value == _value) return;
            var wasZero = _value == Vector2.zero;
            _value = value;
            var context = new CallbackContext(value);
            if (value == Vector2.zero) canceled?.Invoke(context);
            else if (_type == InputActionType.Button) { if (wasZero) started?.Invoke(context); }
            else
            {
                if (wasZero) started?.Invoke(context);
                performed?.Invoke(context);
            }
        }
    }

    public static class Keyboard
    {
        static readonly string[] s_Keys = { "w", "a", "s", "d", "q", "e", "space", "escape" };
        static readonly HashSet<string> s_Down = new HashSet<string>();
        static readonly Queue<(string key, bool down)> s_Events = new Queue<(string, bool)>();

        /// <summary>Host: a key goes down or up before the next frame; false for a key it lacks.</summary>
        public static bool QueueKey(string key, bool down)
        {
            if (!s_Keys.Contains(key)) return false;
            s_Events.Enqueue((key, down));
            return true;
        }

        internal static bool IsDown(string path) => s_Down.Contains(path.Replace("<Keyboard>/", ""));

        /// <summary>Each event in turn reaches the actions that were enabled when it came.</summary>
        internal static void ProcessEvents()
        {
            while (s_Events.Count > 0)
            {
                var (key, down) = s_Events.Dequeue();
                if (down) s_Down.Add(key); else s_Down.Remove(key);
                foreach (var action in InputAction.enabledActions.ToArray()) action.Evaluate();
            }
        }

        internal static void Reset()
        {
            s_Down.Clear();
            s_Events.Clear();
            InputAction.enabledActions.Clear();
        }
    }
}
