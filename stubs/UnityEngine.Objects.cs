// Stand-in for UnityEngine's object model: Object (with Unity's null for destroyed objects),
// GameObject, Component, Behaviour, MonoBehaviour, Transform with its hierarchy, ScriptableObject,
// the inspector attributes, Debug, Application, Cursor and Gizmos. Not Unity's code: written from
// what the game's scripts call; what a player would see is printed by PlayerLoop.Print.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class Object
    {
        internal bool destroyed;
        public virtual string name { get; set; }

        static bool IsNull(Object o) => ReferenceEquals(o, null) || o.destroyed;
        public static bool operator ==(Object a, Object b) => IsNull(a) ? IsNull(b) : !IsNull(b) && ReferenceEquals(a, b);
        public static bool operator !=(Object a, Object b) => !(a == b);
        public static implicit operator bool(Object o) => !IsNull(o);
        public override bool Equals(object other) => ReferenceEquals(this, other);
        public override int GetHashCode() => base.GetHashCode();

        /// <summary>Copies a GameObject with its children and components, placed under parent.</summary>
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent) where T : Object
        {
            // Only a GameObject can be copied here, and a component passed as original throws
            // InvalidCastException. Unity instead copies that component's GameObject and returns
            // the matching component of the copy.
            var copy = ((GameObject)(Object)original).Copy(parent, "(Clone)");
            copy.transform.SetPositionAndRotation(position, rotation);
            return (T)(Object)copy;
        }

        /// <summary>
        /// Only a GameObject can be destroyed here, and no OnDisable or OnDestroy is sent. Unity
        /// also accepts a single component and sends those messages.
        /// </summary>
        public static void DestroyImmediate(Object obj) => ((GameObject)obj).Destroy();
    }

    public class ScriptableObject : Object { }

    public class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        bool _active = true;
        public int layer;
        public string tag = "Untagged";
        public Transform transform { get; }

        /// <summary>
        /// A GameObject made with no name keeps a null name here, unlike Unity, which names it "New
        /// Game Object".
        /// </summary>
        public GameObject(string name = null)
        {
            this.name = name;
            transform = Attach(new Transform());
            PlayerLoop.objects.Add(this);
        }

        T Attach<T>(T component) where T : Component
        {
            component.gameObject = this;
            components.Add(component);
            return component;
        }

        public bool activeSelf => _active;
        public bool activeInHierarchy => _active && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

        public void SetActive(bool value)
        {
            if (_active == value) return;
            _active = value;
            // No OnEnable or OnDisable reaches the scripts here, unlike Unity, so only the printed
            // line marks the change.
            if (!PlayerLoop.loading && !string.IsNullOrEmpty(name)) PlayerLoop.Print($"{name} {(value ? "shown" : "hidden")}");
        }

        public T AddComponent<T>() where T : Component, new() => Attach(new T());
        public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();

        public T[] GetComponentsInChildren<T>() =>
            !activeInHierarchy ? new T[0] :
            components.OfType<T>().Concat(transform.children.SelectMany(c => c.gameObject.GetComponentsInChildren<T>())).ToArray();

        internal GameObject Copy(Transform parent, string suffix)
        {
            var copy = new GameObject(name + suffix) { _active = _active, layer = layer, tag = tag };
            copy.transform.SetParent(parent);
            copy.transform.localPosition = transform.localPosition;
            copy.transform.localRotation = transform.localRotation;
            copy.transform.localScale = transform.localScale;
            // Components are copied shallowly, so a field that points into the source hierarchy
            // still points there in the copy. Unity redirects such references to the copied
            // objects.
            foreach (var c in components.Where(c => !(c is Transform))) copy.Attach(c.Clone());
            foreach (var child in transform.children) child.gameObject.Copy(copy.transform, "");
            return copy;
        }

        internal void Destroy()
        {
            foreach (var child in transform.children.ToArray()) child.gameObject.Destroy();
            transform.SetParent(null);
            destroyed = true;
            foreach (var c in components) c.destroyed = true;
            PlayerLoop.objects.Remove(this);
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;
        public override string name { get => gameObject.name; set => gameObject.name = value; }
        public T GetComponent<T>() => gameObject.GetComponent<T>();

        /// <summary>Calls the named method on every script of this GameObject, as Unity does.</summary>
        public void SendMessage(string methodName)
        {
            foreach (var b in gameObject.components.OfType<MonoBehaviour>().ToArray()) PlayerLoop.Send(b, methodName);
        }

        /// <summary>A copy that has not been awoken or started, as a new instance's scripts are not.</summary>
        internal Component Clone()
        {
            var copy = (Component)MemberwiseClone();
            if (copy is Behaviour b) b.awoken = b.started = false;
            return copy;
        }
    }

    public class Behaviour : Component
    {
        internal bool awoken, started;
        bool _enabled = true;

        public bool enabled
        {
            get => _enabled;
            set
            {
                if (_enabled == value) return;
                _enabled = value;
                if (awoken && gameObject.activeInHierarchy) PlayerLoop.Send(this, value ? "OnEnable" : "OnDisable");
            }
        }
    }

    public class MonoBehaviour : Behaviour
    {
        public Coroutine StartCoroutine(IEnumerator routine) => PlayerLoop.StartCoroutine(this, routine);
        public void StopCoroutine(Coroutine routine) => PlayerLoop.coroutines.Remove(routine);
    }

    public class Transform : Component
    {
        internal readonly List<Transform> children = new List<Transform>();
        public Vector3 localPosition;
        public Quaternion localRotation = Quaternion.identity;
        public Vector3 localScale = Vector3.one;
        public Transform parent { get; private set; }

        /// <summary>Keeps the local position, rotation and scale, as SetParent(parent, false) does.</summary>
        public void SetParent(Transform newParent)
        {
            parent?.children.Remove(this);
            parent = newParent;
            parent?.children.Add(this);
        }

        public int childCount => children.Count;
        public Transform GetChild(int index) => children[index];

        public Vector3 position
        {
            get => parent == null ? localPosition : parent.localToWorldMatrix.MultiplyPoint3x4(localPosition);
            set => localPosition = parent == null ? value : parent.worldToLocalMatrix.MultiplyPoint3x4(value);
        }

        public Quaternion rotation
        {
            get => parent == null ? localRotation : parent.rotation * localRotation;
            set => localRotation = parent == null ? value : Quaternion.Inverse(parent.rotation) * value;
        }

        public void SetPositionAndRotation(Vector3 position, Quaternion rotation)
        {
            this.position = position;
            this.rotation = rotation;
        }

        public Vector3 right => rotation * Vector3.right;
        public Vector3 up => rotation * Vector3.up;
        public Vector3 forward => rotation * Vector3.forward;

        public Matrix4x4 localToWorldMatrix =>
            (parent == null ? Matrix4x4.identity : parent.localToWorldMatrix) * Matrix4x4.TRS(localPosition, localRotation, localScale);

        public Matrix4x4 worldToLocalMatrix =>
            Matrix4x4.TRS(Vector3.zero, Quaternion.identity, new Vector3(1 / localScale.x, 1 / localScale.y, 1 / localScale.z))
            * Matrix4x4.TRS(Vector3.zero, Quaternion.Inverse(localRotation), Vector3.one)
            * Matrix4x4.TRS(-localPosition, Quaternion.identity, Vector3.one)
            * (parent == null ? Matrix4x4.identity : parent.worldToLocalMatrix);

        public Vector3 TransformPoint(Vector3 position) => localToWorldMatrix.MultiplyPoint3x4(position);
        public Vector3 InverseTransformPoint(Vector3 position) => worldToLocalMatrix.MultiplyPoint3x4(position);
    }

    [AttributeUsage(AttributeTargets.Field)]
    public class SerializeField : Attribute { }

    public class HeaderAttribute : Attribute { public HeaderAttribute(string header) { } }
    public class TooltipAttribute : Attribute { public TooltipAttribute(string tooltip) { } }
    public class RangeAttribute : Attribute { public RangeAttribute(float min, float max) { } }
    public class ContextMenu : Attribute { public ContextMenu(string itemName) { } }

    public static class Debug
    {
        public static void Log(object message) => PlayerLoop.Print(message?.ToString());
        public static void LogError(object message) => PlayerLoop.Print($"Error: {message}");
        /// <summary>
        /// The context is ignored here, whereas Unity uses it to point at that object in the
        /// editor.
        /// </summary>
        public static void LogError(object message, Object context) => LogError(message);
        public static void LogException(Exception exception) => LogError($"{exception.GetType().Name}: {exception.Message}");
    }

    public static class Application
    {
        /// <summary>
        /// This is always true here, while in Unity it is false in the editor outside Play mode.
        /// </summary>
        public static bool isPlaying => true;
        public static event Action quitting;

        public static void Quit()
        {
            PlayerLoop.Print("Application.Quit");
            quitting?.Invoke();
        }
    }

    public enum CursorLockMode { None, Locked, Confined }

    public static class Cursor
    {
        public static bool visible { get; set; } = true;
        public static CursorLockMode lockState { get; set; }
    }

    /// <summary>Prints what the editor would draw.</summary>
    public static class Gizmos
    {
        public static Color color { get; set; }

        static string ColorName =>
            color.Equals(Color.yellow) ? "yellow" : color.Equals(Color.green) ? "green" :
            color.Equals(Color.red) ? "red" : color.Equals(Color.cyan) ? "cyan" : color.ToString();

        public static void DrawWireSphere(Vector3 center, float radius) =>
            PlayerLoop.Print($"gizmo {ColorName} wire sphere at {center} radius {radius}");

        public static void DrawLine(Vector3 from, Vector3 to) => PlayerLoop.Print($"gizmo {ColorName} line {from} to {to}");
    }
}
