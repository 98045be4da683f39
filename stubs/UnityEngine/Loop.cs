// Stand-in for Unity's engine API: the player loop. EngineLoop is this stand-in's own class (not Unity's):
// the host drives frames through it. Cloner does Object.Instantiate.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public static class EngineLoop
    {
        /// <summary>
        /// Every frame advances by this fixed step, unlike Unity, where Time.deltaTime follows the
        /// measured frame time; unscaled time uses it directly and scaled time multiplies it by
        /// Time.timeScale.
        /// </summary>
        public static float FixedDelta = 1 / 60f;

        internal static List<GameObject> _objects = new List<GameObject>();
        internal static List<Coroutine> _coroutines = new List<Coroutine>();
        internal static List<Invocation> _invokes = new List<Invocation>();
        internal static List<(Object obj, float at)> _destroys = new List<(Object, float)>();
        internal static bool _building, _inFrame;
        static HashSet<Renderer> _visible = new HashSet<Renderer>();
        static readonly Dictionary<(Type, string, int), MethodInfo> _methods = new Dictionary<(Type, string, int), MethodInfo>();

        internal class Invocation { public MonoBehaviour target; public string method; public float at, rate; }

        // Every live GameObject (prefabs excluded), in creation order.
        public static IEnumerable<GameObject> AllObjects => _objects.Where(g => !g._destroyed && !g.IsAsset).ToList();

        // Takes a GameObject tree out of the scene: no messages, not found, kept over scene loads.
        public static GameObject MakePrefab(GameObject go)
        {
            go._asset = true;
            return go;
        }

        public static void Reset()
        {
            // The game ends: every object is destroyed, awakened behaviours get OnDestroy (they leave
            // static events there); prefabs stay usable.
            foreach (var g in _objects.Where(g => !g.IsAsset).ToList()) {
                foreach (var mb in g._components.OfType<MonoBehaviour>().Where(m => m._awoken && !m._destroyed).ToList()) Send(mb, "OnDestroy");
                g._destroyed = true;
                g._components.ForEach(c => c._destroyed = true);
            }
            _objects.Clear(); _coroutines.Clear(); _visible.Clear(); _invokes.Clear(); _destroys.Clear();
            _building = _inFrame = false;
            Time._time = Time._unscaledTime = 0; Time._frameCount = 0; Time.timeScale = 1;
            Time._deltaTime = Time._unscaledDeltaTime = FixedDelta;
            Input.Reset(); Random.Reset(); PlayerPrefs.Reset(); Resources.Reset(); SceneManager.Reset();
            global::LeanTween.Reset();
            EventSystems.EventSystem.PointerOverUI = false;
        }

        public static void Run(float seconds)
        {
            float end = Time._unscaledTime + seconds;
            while (Time._unscaledTime + 1e-5f < end) Frame();
        }

        /// <summary>
        /// A frame sends only Start, Update and LateUpdate, and never FixedUpdate or any physics
        /// step, unlike Unity's player loop, which also runs FixedUpdate and the physics step.
        /// </summary>
        public static void Frame()
        {
            _inFrame = true;
            Time._unscaledDeltaTime = FixedDelta;
            Time._deltaTime = FixedDelta * Time.timeScale;
            Input.BeginFrame();
            var active = new List<GameObject>();
            foreach (var g in _objects) if (g._transform._parent == null && !g._asset) AddActive(g, active);
            var comps = active.SelectMany(g => g._components).ToList();
            var behaviours = comps.OfType<MonoBehaviour>().ToList();
            foreach (var b in behaviours)
                if (!b._started && b._awoken && b.isActiveAndEnabled) { b._started = true; Send(b, "Start"); }
            foreach (var b in behaviours) if (b._started && b.isActiveAndEnabled) Send(b, "Update");
            foreach (var c in _coroutines.ToList()) {
                if (c.done || c._lastFrame == Time.frameCount || !c.Ready()) continue;
                c.Step();
            }
            _coroutines.RemoveAll(c => c.done);
            foreach (var b in behaviours) if (b._started && b.isActiveAndEnabled) Send(b, "LateUpdate");
            foreach (var i in _invokes.Where(i => Time.time + 1e-4f >= i.at).ToList()) {
                if (!_invokes.Contains(i)) continue;
                if (!Object.IsAlive(i.target)) { _invokes.Remove(i); continue; }
                if (i.rate < 0) _invokes.Remove(i); else i.at += i.rate;
                Send(i.target, i.method);
            }
            global::LeanTween.Update();
            // Animators are ticked here, after LateUpdate, unlike Unity, which evaluates animation
            // before LateUpdate, so a LateUpdate here sees the previous frame's animated pose.
            foreach (var a in comps.OfType<Animator>()) if (a.isActiveAndEnabled) a.Tick();
            var cam = Camera.main;
            var visible = comps.OfType<Renderer>().Where(r => r.InView(cam)).ToHashSet();
            foreach (var r in _visible) if (!visible.Contains(r)) r.SetVisible(false);
            foreach (var r in visible) r.SetVisible(true);
            _visible = visible;
            foreach (var d in _destroys.Where(d => Time.time + 1e-4f >= d.at).ToList()) { _destroys.Remove(d); DestroyNow(d.obj); }
            SceneManager.Tick();
            _inFrame = false;
            Time._frameCount++;
            Time._time += Time._deltaTime;
            Time._unscaledTime += Time._unscaledDeltaTime;
        }

        static void AddActive(GameObject g, List<GameObject> list)
        {
            if (!g._activeSelf || g._destroyed) return;
            list.Add(g);
            foreach (var c in g._transform._children) AddActive(c.gameObject, list);
        }

        internal static IEnumerable<T> Components<T>() where T : Component =>
            _objects.Where(g => !g._destroyed).SelectMany(g => g._components).OfType<T>();

        // Self and descendants, depth first in sibling order.
        internal static IEnumerable<GameObject> Tree(GameObject go)
        {
            yield return go;
            foreach (var c in go._transform._children.ToList())
                foreach (var g in Tree(c.gameObject)) yield return g;
        }

        internal static void ActivationChanged(List<(GameObject g, bool was)> tree)
        {
            foreach (var (g, was) in tree) {
                if (g._destroyed) continue;
                bool now = g.activeInHierarchy;
                if (was == now) continue;
                foreach (var mb in g._components.OfType<MonoBehaviour>().ToList()) {
                    if (now) Wake(mb);
                    else {
                        Disable(mb);
                        foreach (var c in _coroutines) if (c._owner == mb) c.done = true;
                    }
                }
            }
        }

        // Awake on first activation, then OnEnable if enabled.
        internal static void Wake(MonoBehaviour mb)
        {
            if (_building || !Object.IsAlive(mb) || !mb.gameObject.activeInHierarchy) return;
            if (!mb._awoken) { mb._awoken = true; Send(mb, "Awake"); }
            if (mb.enabled && !mb._onEnabled && Object.IsAlive(mb) && mb.gameObject.activeInHierarchy) { mb._onEnabled = true; Send(mb, "OnEnable"); }
        }

        internal static void Disable(MonoBehaviour mb)
        {
            if (!mb._onEnabled) return;
            mb._onEnabled = false;
            Send(mb, "OnDisable");
        }

        internal static void WakeTree(GameObject root)
        {
            foreach (var g in Tree(root).ToList())
                foreach (var mb in g._components.OfType<MonoBehaviour>().ToList()) Wake(mb);
        }

        // Runs a scene builder with Awake/OnEnable held back until every object of it exists.
        internal static void Build(Action build)
        {
            int first = _objects.Count;
            _building = true;
            try { build(); } finally { _building = false; }
            foreach (var g in _objects.Skip(first).ToList())
                foreach (var mb in g._components.OfType<MonoBehaviour>().ToList()) Wake(mb);
        }

        internal static void DestroyNow(Object obj)
        {
            if (!Object.IsAlive(obj)) return;
            // Destroying a Transform does nothing in this stub, unlike Unity, which logs an error
            // saying that a Transform component can't be destroyed.
            if (obj is GameObject go) {
                foreach (var g in Tree(go).Reverse().ToList()) {
                    bool active = g.activeInHierarchy;
                    foreach (var c in g._components.ToList()) DestroyComponent(c, active);
                    g._destroyed = true;
                    _objects.Remove(g);
                }
                go._transform._parent?._children.Remove(go._transform);
            }
            else if (obj is Transform) { }
            else if (obj is Component c) { DestroyComponent(c, c.gameObject.activeInHierarchy); c.gameObject._components.Remove(c); }
            else obj._destroyed = true;
        }

        static void DestroyComponent(Component c, bool active)
        {
            if (c is MonoBehaviour mb) {
                if (active) Disable(mb);
                _coroutines.ForEach(r => { if (r._owner == mb) r.done = true; });
                _invokes.RemoveAll(i => i.target == mb);
                if (mb._awoken) Send(mb, "OnDestroy");
            }
            if (c is Renderer r2) r2.SetVisible(false);
            c._destroyed = true;
        }

        internal static Coroutine StartRoutine(MonoBehaviour owner, IEnumerator routine, string name)
        {
            if (routine == null) return null;
            if (!owner.gameObject.activeInHierarchy) {
                Debug.LogError("Coroutine couldn't be started because the the game object '" + owner.name + "' is inactive!");
                return null;
            }
            var c = new Coroutine { _owner = owner, _methodName = name };
            c._stack.Push(routine);
            _coroutines.Add(c);
            c.Step();
            return c;
        }

        // A method by name on the runtime type or its bases, private ones included (virtual dispatch).
        internal static MethodInfo FindMethod(Type type, string name, int paramCount)
        {
            var key = (type, name, paramCount);
            if (_methods.TryGetValue(key, out var m)) return m;
            for (var t = type; t != null && m == null; t = t.BaseType)
                m = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                    .FirstOrDefault(x => x.Name == name && x.GetParameters().Length == paramCount);
            return _methods[key] = m;
        }

        // Calls a message by name if the behaviour has it; an exception is logged and the frame goes on.
        internal static void Send(MonoBehaviour mb, string name, params object[] args)
        {
            var m = FindMethod(mb.GetType(), name, args.Length);
            if (m == null) return;
            try {
                var r = m.Invoke(mb, args.Length == 0 ? null : args);
                // Any message that returns an IEnumerator is started as a coroutine here, Awake
                // and Update included. In Unity only some messages, such as Start, can act as
                // coroutines.
                if (r is IEnumerator e && mb.gameObject.activeInHierarchy) StartRoutine(mb, e, name);
            }
            catch (Exception e) { Debug.LogException(e is TargetInvocationException t ? t.InnerException : e); }
        }
    }

    // Object.Instantiate: copies a GameObject tree with its components; references into the tree point at the clones.
    static class Cloner
    {
        internal static Object Clone(Object original, Transform parent, Vector3? position)
        {
            if (original is GameObject || original is Component) {
                var src = original as GameObject ?? ((Component)original).gameObject;
                var map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
                var root = CloneTree(src, map);
                root.name = src.name + "(Clone)";
                foreach (var pair in map.ToList())
                    if (pair.Key is Component sc && !(sc is Transform)) CopyFields(sc, pair.Value, sc.GetType(), map, true);
                if (parent != null) root._transform.SetParent(parent, false);
                if (position.HasValue) root._transform.position = position.Value;
                EngineLoop.WakeTree(root);
                return (Object)map[original];
            }
            var copy = (Object)RuntimeHelpers.GetUninitializedObject(original.GetType());
            CopyFields(original, copy, original.GetType(), new Dictionary<object, object>(ReferenceEqualityComparer.Instance), true);
            copy.name = original.name + "(Clone)";
            return copy;
        }

        static GameObject CloneTree(GameObject src, Dictionary<object, object> map)
        {
            var go = new GameObject(src.name) { tag = src.tag, _activeSelf = src._activeSelf };
            map[src] = go;
            if (src._transform is RectTransform srt) {
                go.AddComponent(typeof(RectTransform));
                var rt = (RectTransform)go._transform;
                rt.sizeDelta = srt.sizeDelta; rt.pivot = srt.pivot; rt.anchorMin = srt.anchorMin; rt.anchorMax = srt.anchorMax;
            }
            var t = go._transform;
            t._localPosition = src._transform._localPosition; t._localScale = src._transform._localScale; t._localEuler = src._transform._localEuler;
            map[src._transform] = t;
            foreach (var c in src._components) {
                if (c is Transform || c._destroyed) continue;
                var n = (Component)Activator.CreateInstance(c.GetType(), true);
                n._gameObject = go;
                go._components.Add(n);
                map[c] = n;
            }
            foreach (var ch in src._transform._children) {
                var cg = CloneTree(ch.gameObject, map);
                cg._transform._parent = t;
                t._children.Add(cg._transform);
            }
            return go;
        }

        static readonly Assembly Engine = typeof(Cloner).Assembly;

        // Unity's rule for script fields: public or [SerializeField], not [NonSerialized]; engine types copy all their state.
        internal static void CopyFields(object src, object dst, Type type, Dictionary<object, object> map, bool all)
        {
            for (var t = type; t != null && t != typeof(Object) && t != typeof(Component); t = t.BaseType) {
                bool engine = t.Assembly == Engine;
                foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)) {
                    if (f.IsNotSerialized || f.IsInitOnly && !engine) continue;
                    if (!engine && !(f.IsPublic || f.IsDefined(typeof(SerializeField))) || !engine && !Serializable(f.FieldType)) continue;
                    f.SetValue(dst, Copy(f.GetValue(src), map, 0));
                }
            }
        }

        internal static bool Serializable(Type t)
        {
            if (t.IsPrimitive || t.IsEnum || t == typeof(string) || typeof(Object).IsAssignableFrom(t)) return true;
            if (t.IsArray) return t.GetArrayRank() == 1 && Serializable(t.GetElementType());
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) return Serializable(t.GetGenericArguments()[0]);
            if (typeof(Delegate).IsAssignableFrom(t) || t.IsInterface || t.IsAbstract) return false;
            return t.Assembly == Engine && t.IsValueType || t.IsSerializable && !t.IsGenericType;
        }

        static object Copy(object v, Dictionary<object, object> map, int depth)
        {
            switch (v) {
                case null: return null;
                case Object o: return map.TryGetValue(o, out var m) ? m : o;
                case string _: return v;
                case Delegate _: return v;
                case Array a: {
                    var n = Array.CreateInstance(a.GetType().GetElementType(), a.Length);
                    for (int i = 0; i < a.Length; i++) n.SetValue(Copy(a.GetValue(i), map, depth + 1), i);
                    return n;
                }
                case IList l when v.GetType().IsGenericType: {
                    var n = (IList)Activator.CreateInstance(v.GetType());
                    foreach (var x in l) n.Add(Copy(x, map, depth + 1));
                    return n;
                }
                case IDictionary d: {
                    var n = (IDictionary)Activator.CreateInstance(v.GetType());
                    foreach (DictionaryEntry e in d) n[e.Key] = Copy(e.Value, map, depth + 1);
                    return n;
                }
            }
            var type = v.GetType();
            if (type.IsPrimitive || type.IsEnum || depth > 7 || !type.IsSerializable && type.Assembly != Engine) return v;
            if (type.IsValueType && type.Assembly == Engine) return v;
            var copy = RuntimeHelpers.GetUninitializedObject(type);
            for (var t = type; t != null && t != typeof(object); t = t.BaseType)
                foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    f.SetValue(copy, Copy(f.GetValue(v), map, depth + 1));
            return copy;
        }
    }
}
