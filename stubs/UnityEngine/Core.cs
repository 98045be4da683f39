// Stand-in for Unity's engine API (UnityEngine): Object, GameObject, Component, Behaviour, MonoBehaviour,
// Transform/RectTransform, attributes, Debug, Time, Screen, settings, ScriptableObject and TextAsset.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
    public class Object
    {
        string _name;
        internal bool _destroyed;

        public virtual string name { get => _name; set => _name = value; }

        internal static bool IsAlive(Object o) => !ReferenceEquals(o, null) && !o._destroyed;

        // A destroyed object compares equal to null and converts to false.
        public static bool operator ==(Object x, Object y)
        {
            bool a = IsAlive(x), b = IsAlive(y);
            return a && b ? ReferenceEquals(x, y) : a == b;
        }
        public static bool operator !=(Object x, Object y) => !(x == y);
        public static implicit operator bool(Object exists) => IsAlive(exists);
        public override bool Equals(object other) => other is Object o ? this == o : other == null && !IsAlive(this);
        public override int GetHashCode() => RuntimeHelpers.GetHashCode(this);
        /// <summary>
        /// The type appears by its short name here, whereas Unity gives the full name, as in "Cube
        /// (UnityEngine.GameObject)".
        /// </summary>
        public override string ToString() => name + " (" + GetType().Name + ")";

        public static Object Instantiate(Object original, Transform parent) => Cloner.Clone(original, parent, null);
        public static T Instantiate<T>(T original, Transform parent) where T : Object => (T)Cloner.Clone(original, parent, null);
        /// <summary>
        /// In this overload and the next, the rotation argument is ignored, whereas Unity gives the
        /// copy that rotation.
        /// </summary>
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object => (T)Cloner.Clone(original, null, position);
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent) where T : Object => (T)Cloner.Clone(original, parent, position);

        // Deferred to the end of the frame (or t seconds later).
        public static void Destroy(Object obj) => Destroy(obj, 0f);
        public static void Destroy(Object obj, float t) { if (IsAlive(obj)) EngineLoop._destroys.Add((obj, Time.time + t)); }
        // The object's root is kept when a scene loads.
        public static void DontDestroyOnLoad(Object target)
        {
            var go = target as GameObject ?? (target as Component)?.gameObject;
            if (go != null) go.transform.root.gameObject._keepOnLoad = true;
        }
        // The first one on an active object.
        public static T FindObjectOfType<T>() where T : Object =>
            EngineLoop.AllObjects.Where(g => g.activeInHierarchy).SelectMany(g => g._components).OfType<T>().FirstOrDefault(c => IsAlive(c));
    }

    public sealed class GameObject : Object
    {
        internal List<Component> _components = new List<Component>();
        internal Transform _transform;
        internal bool _activeSelf = true, _asset, _keepOnLoad;
        /// <summary>
        /// Any string can be set here, whereas Unity throws when the tag is not defined in the
        /// project.
        /// </summary>
        public string tag = "Untagged";

        public GameObject() : this("New Game Object") { }
        public GameObject(string name)
        {
            this.name = name;
            _transform = new Transform { _gameObject = this };
            _components.Add(_transform);
            EngineLoop._objects.Add(this);
        }

        public GameObject gameObject => this;
        public Transform transform => _transform;
        public bool activeSelf => _activeSelf;
        internal bool IsAsset => _transform.root.gameObject._asset;
        // Active flags up the chain, prefabs included (for GetComponentsInChildren on a prefab).
        internal bool ActiveChain => _activeSelf && (_transform._parent == null || _transform._parent.gameObject.ActiveChain);
        public bool activeInHierarchy => !_destroyed && ActiveChain && !IsAsset;

        public void SetActive(bool value)
        {
            if (_activeSelf == value) return;
            var tree = EngineLoop.Tree(this).Select(g => (g, g.activeInHierarchy)).ToList();
            _activeSelf = value;
            EngineLoop.ActivationChanged(tree);
        }

        /// <summary>
        /// Only an exact name matches here. Unity also reads a name containing '/' as a path down
        /// the hierarchy, which finds nothing in this stub.
        /// </summary>
        public static GameObject Find(string name) =>
            EngineLoop.AllObjects.FirstOrDefault(g => g.name == name && g.activeInHierarchy);

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));
        public Component AddComponent(Type componentType)
        {
            if (typeof(Transform).IsAssignableFrom(componentType)) {
                if (componentType == typeof(RectTransform) && !(_transform is RectTransform)) ReplaceTransform();
                return _transform;
            }
            foreach (RequireComponent r in componentType.GetCustomAttributes(typeof(RequireComponent), true))
                foreach (var t in new[] { r.m_Type0, r.m_Type1 })
                    if (t != null && GetComponent(t) == null) AddComponent(t);
            var c = (Component)Activator.CreateInstance(componentType, true);
            c._gameObject = this;
            _components.Add(c);
            if (c is MonoBehaviour mb && activeInHierarchy && !EngineLoop._building) EngineLoop.Wake(mb);
            return c;
        }

        void ReplaceTransform()
        {
            var old = _transform;
            var rt = new RectTransform { _gameObject = this, _parent = old._parent, _children = old._children,
                _localPosition = old._localPosition, _localScale = old._localScale, _localEuler = old._localEuler };
            foreach (var ch in rt._children) ch._parent = rt;
            if (old._parent != null) old._parent._children[old._parent._children.IndexOf(old)] = rt;
            _components[_components.IndexOf(old)] = rt;
            _transform = rt;
        }

        public Component GetComponent(Type type) => _components.FirstOrDefault(c => type.IsInstanceOfType(c) && IsAlive(c));
        public T GetComponent<T>() => (T)(object)_components.FirstOrDefault(c => c is T && IsAlive(c));
        public T[] GetComponents<T>() => _components.Where(c => IsAlive(c)).OfType<T>().ToArray();
        public T[] GetComponentsInChildren<T>() =>
            EngineLoop.Tree(this).Where(g => g.ActiveChain).SelectMany(g => g.GetComponents<T>()).ToArray();
        /// <summary>
        /// Inactive parents are searched here too, whereas Unity's default call skips components on
        /// inactive objects.
        /// </summary>
        public T GetComponentInParent<T>()
        {
            for (var t = _transform; t != null; t = t._parent) {
                var c = t.gameObject.GetComponent<T>();
                if (c != null) return c;
            }
            return default;
        }
    }

    public class Component : Object
    {
        [NonSerialized] internal GameObject _gameObject;

        public GameObject gameObject => _gameObject;
        public Transform transform => _gameObject._transform;
        public override string name { get => _gameObject.name; set => _gameObject.name = value; }
        public T GetComponent<T>() => _gameObject.GetComponent<T>();
        public T[] GetComponents<T>() => _gameObject.GetComponents<T>();
        public T[] GetComponentsInChildren<T>() => _gameObject.GetComponentsInChildren<T>();
        public T GetComponentInParent<T>() => _gameObject.GetComponentInParent<T>();
    }

    public class Behaviour : Component
    {
        bool _enabled = true;

        public bool enabled
        {
            get => _enabled;
            set
            {
                if (_enabled == value) return;
                _enabled = value;
                if (this is MonoBehaviour mb && mb._awoken && gameObject.activeInHierarchy) {
                    if (value) EngineLoop.Wake(mb); else EngineLoop.Disable(mb);
                }
            }
        }
        public bool isActiveAndEnabled => _enabled && IsAlive(this) && gameObject.activeInHierarchy;
    }

    public class MonoBehaviour : Behaviour
    {
        [NonSerialized] internal bool _awoken, _started, _onEnabled;

        public Coroutine StartCoroutine(IEnumerator routine) => EngineLoop.StartRoutine(this, routine, null);
        public Coroutine StartCoroutine(string methodName)
        {
            var m = EngineLoop.FindMethod(GetType(), methodName, 0);
            if (m == null) { Debug.LogError("Coroutine '" + methodName + "' couldn't be started!"); return null; }
            return EngineLoop.StartRoutine(this, (IEnumerator)m.Invoke(this, null), methodName);
        }
        public void StopCoroutine(string methodName) { foreach (var c in EngineLoop._coroutines) if (c._owner == this && c._methodName == methodName) c.done = true; }

        public void Invoke(string methodName, float time) => EngineLoop._invokes.Add(new EngineLoop.Invocation { target = this, method = methodName, at = Time.time + time, rate = -1 });
        public void InvokeRepeating(string methodName, float time, float repeatRate) => EngineLoop._invokes.Add(new EngineLoop.Invocation { target = this, method = methodName, at = Time.time + time, rate = repeatRate });
        public void CancelInvoke(string methodName) => EngineLoop._invokes.RemoveAll(i => i.target == this && i.method == methodName);

        public static void print(object message) => Debug.Log(message);
    }

    public class YieldInstruction { }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal float _seconds;
        public WaitForSeconds(float seconds) { _seconds = seconds; }
    }

    // A running coroutine; nested IEnumerators yielded by it run on its own stack.
    public sealed class Coroutine : YieldInstruction
    {
        internal MonoBehaviour _owner;
        internal string _methodName;
        internal Stack<IEnumerator> _stack = new Stack<IEnumerator>();
        internal object _wait;
        internal float _resumeAt;
        internal int _lastFrame = -1;
        internal bool done;

        internal bool Ready()
        {
            switch (_wait) {
                case WaitForSeconds _: return Time.time + 1e-4f >= _resumeAt;
                case Coroutine c: return c.done;
                case AsyncOperation op: return op.isDone;
                default: return true;
            }
        }

        internal void Step()
        {
            _lastFrame = EngineLoop._inFrame ? Time.frameCount : Time.frameCount - 1;
            while (!done && _stack.Count > 0) {
                var top = _stack.Peek();
                bool more;
                try { more = top.MoveNext(); }
                catch (Exception e) { Debug.LogException(e); done = true; return; }
                if (done) return;
                if (!more) { _stack.Pop(); continue; }
                var y = top.Current;
                if (y is IEnumerator nested) { _stack.Push(nested); continue; }
                _wait = y;
                if (y is WaitForSeconds w) _resumeAt = Time.time + w._seconds;
                return;
            }
            done = true;
            // A coroutine waiting on this one goes on in the same frame.
            foreach (var c in EngineLoop._coroutines.ToList())
                if (c._wait == this && !c.done && EngineLoop._inFrame) { c._wait = null; c.Step(); }
        }
    }

    public class Transform : Component, IEnumerable
    {
        [NonSerialized] internal Transform _parent;
        [NonSerialized] internal List<Transform> _children = new List<Transform>();
        internal Vector3 _localPosition, _localScale = Vector3.one, _localEuler;

        public Transform parent => _parent;
        public Transform root => _parent == null ? this : _parent.root;
        public int childCount => _children.Count;
        public Transform GetChild(int index) => _children[index];
        public int GetSiblingIndex() => _parent == null ? 0 : _parent._children.IndexOf(this);
        public void SetSiblingIndex(int index)
        {
            if (_parent == null) return;
            _parent._children.Remove(this);
            _parent._children.Insert(Math.Clamp(index, 0, _parent._children.Count), this);
        }
        public void SetAsFirstSibling() => SetSiblingIndex(0);
        public void SetAsLastSibling() => SetSiblingIndex(int.MaxValue);
        public IEnumerator GetEnumerator() => _children.ToList().GetEnumerator();

        public void SetParent(Transform parent, bool worldPositionStays)
        {
            Vector3 pos = position, scale = lossyScale, euler = eulerAngles;
            var tree = EngineLoop.Tree(gameObject).Select(g => (g, g.activeInHierarchy)).ToList();
            _parent?._children.Remove(this);
            _parent = parent;
            parent?._children.Add(this);
            if (worldPositionStays) {
                position = pos;
                _localScale = parent == null ? scale : Vector3.Divide(scale, parent.lossyScale);
                eulerAngles = euler;
            }
            EngineLoop.ActivationChanged(tree);
        }

        // Translate and scale only; rotation is kept as angles and does not move children.
        public Vector3 localPosition { get => _localPosition; set => _localPosition = value; }
        public Vector3 localScale { get => _localScale; set => _localScale = value; }
        public Vector3 lossyScale => _parent == null ? _localScale : Vector3.Scale(_parent.lossyScale, _localScale);
        public Vector3 position
        {
            get => _parent == null ? _localPosition : _parent.TransformPoint(_localPosition);
            set => _localPosition = _parent == null ? value : _parent.InverseTransformPoint(value);
        }
        public Vector3 localEulerAngles { get => Wrap(_localEuler); set => _localEuler = value; }
        public Vector3 eulerAngles
        {
            get => Wrap(_parent == null ? _localEuler : _parent.eulerAngles + _localEuler);
            set => _localEuler = _parent == null ? value : value - _parent.eulerAngles;
        }
        static float Wrap(float a) => ((a % 360f) + 360f) % 360f;
        static Vector3 Wrap(Vector3 v) => new Vector3(Wrap(v.x), Wrap(v.y), Wrap(v.z));

        public Vector3 TransformPoint(Vector3 position) => this.position + Vector3.Scale(lossyScale, position);
        public Vector3 InverseTransformPoint(Vector3 position) => Vector3.Divide(position - this.position, lossyScale);

        // A direct child's name, or a path "a/b/c".
        public Transform Find(string n)
        {
            var t = this;
            foreach (var part in n.Split('/')) {
                t = t._children.FirstOrDefault(c => c.gameObject.name == part);
                if (t == null) return null;
            }
            return t;
        }
    }

    public class RectTransform : Transform
    {
        public enum Axis { Horizontal, Vertical }

        public Vector2 sizeDelta = new Vector2(100, 100);
        public Vector2 pivot = new Vector2(0.5f, 0.5f);
        public Vector2 anchorMin = new Vector2(0.5f, 0.5f);
        public Vector2 anchorMax = new Vector2(0.5f, 0.5f);

        // anchoredPosition is the local position (anchors are taken to sit at the parent's pivot).
        public Vector2 anchoredPosition { get => localPosition; set => localPosition = new Vector3(value.x, value.y, localPosition.z); }
        public Vector3 anchoredPosition3D { get => localPosition; set => localPosition = value; }
        /// <summary>
        /// Only sizeDelta sets the size here. In Unity the rect also spans the anchors' share of
        /// the parent, so the two agree only while anchorMin equals anchorMax.
        /// </summary>
        public Rect rect => new Rect(-pivot.x * sizeDelta.x, -pivot.y * sizeDelta.y, sizeDelta.x, sizeDelta.y);
        /// <summary>
        /// The same limit applies here: with stretched anchors, Unity would set sizeDelta to the
        /// size minus the anchored span, not to the size itself.
        /// </summary>
        public void SetSizeWithCurrentAnchors(Axis axis, float size)
        {
            if (axis == Axis.Horizontal) sizeDelta.x = size; else sizeDelta.y = size;
        }
    }

    [AttributeUsage(AttributeTargets.Field)] public sealed class SerializeField : Attribute { }
    [AttributeUsage(AttributeTargets.Field)] public sealed class HideInInspector : Attribute { }
    [AttributeUsage(AttributeTargets.Class)] public sealed class SelectionBaseAttribute : Attribute { }
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class RequireComponent : Attribute
    {
        public Type m_Type0, m_Type1;
        public RequireComponent(Type requiredComponent) { m_Type0 = requiredComponent; }
        public RequireComponent(Type requiredComponent, Type requiredComponent2) : this(requiredComponent) { m_Type1 = requiredComponent2; }
    }

    // Writes to the console only when the environment variable GAME_LOG is 1.
    public static class Debug
    {
        static readonly bool _on = Environment.GetEnvironmentVariable("GAME_LOG") == "1";
        public static void Log(object message) { if (_on) Console.WriteLine(message); }
        public static void LogWarning(object message) { if (_on) Console.WriteLine("Warning: " + message); }
        public static void LogError(object message) { if (_on) Console.Error.WriteLine("Error: " + message); }
        public static void LogException(Exception exception) { if (_on) Console.Error.WriteLine(exception); }
    }

    public static class Time
    {
        internal static float _time, _unscaledTime, _deltaTime = 1 / 60f, _unscaledDeltaTime = 1 / 60f;
        internal static int _frameCount;
        public static float time => _time;
        public static float deltaTime => _deltaTime;
        public static int frameCount => _frameCount;
        public static float timeScale = 1f;
    }

    public static class Screen
    {
        /// <summary>
        /// The size stays fixed at 1080 by 1920 until SetResolution, which also ignores its
        /// fullscreen flag, whereas Unity reports the actual window size.
        /// </summary>
        public static int width { get; private set; } = 1080;
        public static int height { get; private set; } = 1920;
        public static void SetResolution(int w, int h, bool fullscreen) { width = w; height = h; }
    }

    public static class Application
    {
        public static int targetFrameRate = -1;
    }

    public static class QualitySettings
    {
        public static int vSyncCount = 1;
    }

    public class ScriptableObject : Object
    {
        public static ScriptableObject CreateInstance(Type type)
        {
            var so = (ScriptableObject)Activator.CreateInstance(type, true);
            so.name = "";
            return so;
        }
    }

    public class TextAsset : Object
    {
        readonly string _text;
        public TextAsset(string text) { _text = text; }
        public string text => _text;
        public override string ToString() => _text;
    }
}
