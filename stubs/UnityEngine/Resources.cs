// Stand-in for Unity's engine API: Resources, PlayerPrefs, JsonUtility, RemoteSettings and scene loading
// (UnityEngine.SceneManagement); scenes are built by builders the host registers.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.Json;
using System.Text.Json.Nodes;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    // Files under Root: TextAssets from .txt/.json/.xml, ScriptableObjects from JSON; prefabs registered by the host;
    // sprites and audio clips are blank placeholders named by the path's last part (art and sound are missing).
    public static class Resources
    {
        public static string Root = Path.Combine(AppContext.BaseDirectory, "Resources");
        static readonly Dictionary<string, Object> _prefabs = new Dictionary<string, Object>();
        static readonly Dictionary<(string, Type), Object> _loaded = new Dictionary<(string, Type), Object>();

        static string Norm(string path) => path.Replace('\\', '/').Trim('/');

        public static void RegisterPrefab(string name, Object prefab)
        {
            _prefabs[Norm(name)] = prefab;
            if (prefab is GameObject go) EngineLoop.MakePrefab(go);
        }

        public static Object Load(string path) => Load(path, typeof(Object));
        public static T Load<T>(string path) where T : Object => (T)Load(path, typeof(T));
        static Object Load(string path, Type systemTypeInstance)
        {
            path = Norm(path);
            if (_prefabs.TryGetValue(path, out var p) && systemTypeInstance.IsInstanceOfType(p)) return p;
            var key = (path, systemTypeInstance);
            if (_loaded.TryGetValue(key, out var o)) return o;
            string name = Path.GetFileName(path);
            if (systemTypeInstance == typeof(Sprite)) o = new Sprite(name);
            else if (systemTypeInstance == typeof(AudioClip)) o = new AudioClip(name);
            else {
                // Only these three extensions are tried, with .json first. Unity also makes
                // TextAssets from other text extensions, such as .bytes and .csv.
                string file = new[] { ".json", ".txt", ".xml" }.Select(e => Path.Combine(Root, path + e)).FirstOrDefault(File.Exists);
                if (file == null) return null;
                string text = File.ReadAllText(file);
                if (typeof(ScriptableObject).IsAssignableFrom(systemTypeInstance)) {
                    o = ScriptableObject.CreateInstance(systemTypeInstance);
                    JsonUtility.FromJsonOverwrite(text, o);
                }
                else if (systemTypeInstance.IsAssignableFrom(typeof(TextAsset))) o = new TextAsset(text);
                else return null;
                o.name = name;
            }
            return _loaded[key] = o;
        }

        // Every .json file of the folder, sorted by name.
        public static Object[] LoadAll(string path, Type systemTypeInstance)
        {
            string dir = Path.Combine(Root, Norm(path));
            if (!Directory.Exists(dir)) return new Object[0];
            return Directory.GetFiles(dir, "*.json").Select(Path.GetFileNameWithoutExtension).OrderBy(n => n, StringComparer.Ordinal)
                .Select(n => Load(Norm(path) + "/" + n, systemTypeInstance)).Where(x => x != null).ToArray();
        }

        // Loaded assets are forgotten; registered prefabs stay.
        internal static void Reset() => _loaded.Clear();
    }

    // Kept in one JSON file in the folder named by GAME_PREFS_DIR (default ./prefs); written whenever a value changes.
    public static class PlayerPrefs
    {
        static Dictionary<string, string> _values;

        internal static string Folder => Environment.GetEnvironmentVariable("GAME_PREFS_DIR") is string d && d != "" ? d : Path.Combine(Directory.GetCurrentDirectory(), "prefs");
        static string FilePath => Path.Combine(Folder, "playerprefs.json");

        static Dictionary<string, string> Values
        {
            get
            {
                if (_values != null) return _values;
                _values = new Dictionary<string, string>();
                if (File.Exists(FilePath))
                    foreach (var kv in JsonNode.Parse(File.ReadAllText(FilePath)).AsObject())
                        _values[kv.Key] = (string)kv.Value;
                return _values;
            }
        }

        public static string GetString(string key, string defaultValue) => Values.TryGetValue(key, out var v) ? v : defaultValue;
        /// <summary>
        /// Unity keeps set values in memory until Save is called or the player quits; here each
        /// SetString rewrites the whole file.
        /// </summary>
        public static void SetString(string key, string value) { Values[key] = value; Save(); }

        public static void Save()
        {
            var o = new JsonObject();
            foreach (var kv in Values)
                o[kv.Key] = kv.Value;
            Directory.CreateDirectory(Folder);
            File.WriteAllText(FilePath, o.ToJsonString());
        }

        internal static void Reset() => _values = null;
    }

    // Unity's rules: public and [SerializeField] fields (not [NonSerialized]); lists, arrays, nested [Serializable]
    // classes and structs; enums as numbers.
    public static class JsonUtility
    {
        public static T FromJson<T>(string json)
        {
            // A ScriptableObject type is created and filled here. Unity's FromJson rejects types
            // derived from UnityEngine.Object and leaves them to FromJsonOverwrite.
            var o = typeof(ScriptableObject).IsAssignableFrom(typeof(T)) ? ScriptableObject.CreateInstance(typeof(T)) : New(typeof(T));
            FromJsonOverwrite(json, o);
            return (T)o;
        }
        public static void FromJsonOverwrite(string json, object objectToOverwrite)
        {
            if (string.IsNullOrWhiteSpace(json)) return;
            Fill(JsonNode.Parse(json) as JsonObject, objectToOverwrite);
        }
        public static string ToJson(object obj) => obj == null ? "" : Write(obj, 0).ToJsonString();

        static IEnumerable<FieldInfo> Fields(Type type)
        {
            var chain = new List<Type>();
            for (var t = type; t != null && t != typeof(object) && t != typeof(Object) && t.Assembly != typeof(Object).Assembly; t = t.BaseType) chain.Insert(0, t);
            if (type.Assembly == typeof(Object).Assembly && type.IsValueType) chain.Add(type);
            return chain.SelectMany(t => t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                .Where(f => (f.IsPublic || f.IsDefined(typeof(SerializeField))) && !f.IsNotSerialized && !f.IsInitOnly && Cloner.Serializable(f.FieldType)
                            && !typeof(Object).IsAssignableFrom(f.FieldType));
        }

        static object Empty(Type t) =>
            t == typeof(string) ? "" : t.IsArray ? Array.CreateInstance(t.GetElementType(), 0) : New(t);
        static object New(Type t) => t.IsValueType || t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, Type.EmptyTypes) != null
            ? Activator.CreateInstance(t, true) : System.Runtime.CompilerServices.RuntimeHelpers.GetUninitializedObject(t);

        static object Fill(JsonObject json, object target)
        {
            if (json == null) return target;
            foreach (var f in Fields(target.GetType()))
                if (json.TryGetPropertyValue(f.Name, out var node)) f.SetValue(target, Read(node, f.FieldType));
            return target;
        }

        static object Read(JsonNode node, Type t)
        {
            if (typeof(Object).IsAssignableFrom(t)) return null;
            if (node == null) return t == typeof(string) || !t.IsValueType ? null : Activator.CreateInstance(t);
            if (t == typeof(string)) return node.GetValueKind() == JsonValueKind.String ? (string)node : node.ToJsonString();
            if (t.IsEnum) return node.GetValueKind() == JsonValueKind.String ? Enum.Parse(t, (string)node) : Enum.ToObject(t, (long)node.AsValue().GetValue<double>());
            if (t == typeof(bool)) return node.GetValueKind() == JsonValueKind.True || node.GetValueKind() == JsonValueKind.Number && (double)node != 0;
            if (t.IsPrimitive) return Convert.ChangeType(node.GetValueKind() == JsonValueKind.String ? double.Parse((string)node, CultureInfo.InvariantCulture) : (double)node, t, CultureInfo.InvariantCulture);
            if (t.IsArray) {
                var items = node.AsArray().Select(n => Read(n, t.GetElementType())).ToArray();
                var a = Array.CreateInstance(t.GetElementType(), items.Length);
                for (int i = 0; i < items.Length; i++) a.SetValue(items[i], i);
                return a;
            }
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) {
                var l = (IList)Activator.CreateInstance(t);
                foreach (var n in node.AsArray()) l.Add(Read(n, t.GetGenericArguments()[0]));
                return l;
            }
            return Fill(node as JsonObject, New(t));
        }

        // A null string, list or class field is written empty, as Unity does.
        static JsonNode Write(object v, int depth)
        {
            switch (v) {
                case null: return null;
                case string s: return JsonValue.Create(s);
                case bool b: return JsonValue.Create(b);
                case Enum e: return JsonValue.Create(Convert.ToInt64(e));
                case float f: return JsonValue.Create(f);
                case double d: return JsonValue.Create(d);
                case IList l: return new JsonArray(l.Cast<object>().Select(x => Write(x, depth + 1)).ToArray());
            }
            if (v.GetType().IsPrimitive) return JsonValue.Create(Convert.ToInt64(v));
            var o = new JsonObject();
            if (depth > 10) return o;
            foreach (var f in Fields(v.GetType())) o[f.Name] = Write(f.GetValue(v) ?? Empty(f.FieldType), depth + 1);
            return o;
        }
    }

    // Remote values are never fetched: every key gives its default and Updated is never raised.
    public static class RemoteSettings
    {
        public delegate void UpdatedEventHandler();
#pragma warning disable CS0067
        public static event UpdatedEventHandler Updated;
#pragma warning restore CS0067
        public static int GetInt(string key, int defaultValue) => defaultValue;
    }

    public class AsyncOperation : YieldInstruction
    {
        internal string _scene;
        public bool allowSceneActivation = true;
        public float progress { get; internal set; }
        public bool isDone { get; internal set; }
    }
}

namespace UnityEngine.SceneManagement
{
    public static class SceneManager
    {
        static readonly Dictionary<string, Action> _builders = new Dictionary<string, Action>();
        static readonly List<AsyncOperation> _loading = new List<AsyncOperation>();
        static string _pending;

        // Host side: the code that builds a scene (objects, components, values); kept over EngineLoop.Reset.
        public static void Register(string name, Action build) => _builders[name] = build;

        // At once from the host; at the end of the frame when called during one.
        public static void LoadScene(string name)
        {
            // Unity defers the load to the next frame even when called outside one; here a call
            // from the host builds the scene at once.
            if (EngineLoop._inFrame) _pending = name; else Load(name);
        }

        // Progress rises by 0.3 a frame up to 0.9; the scene is built once allowSceneActivation is true.
        public static AsyncOperation LoadSceneAsync(string sceneName)
        {
            var op = new AsyncOperation { _scene = sceneName };
            _loading.Add(op);
            return op;
        }

        internal static void Tick()
        {
            foreach (var op in _loading.ToList()) {
                if (op.progress < 0.9f) op.progress = Math.Min(0.9f, op.progress + 0.3f);
                else if (op.allowSceneActivation) {
                    _loading.Remove(op);
                    Load(op._scene);
                    op.progress = 1f;
                    op.isDone = true;
                }
            }
            if (_pending != null) { var n = _pending; _pending = null; Load(n); }
        }

        // Destroys the previous scene's objects (not those kept by DontDestroyOnLoad), then builds the new one.
        static void Load(string name)
        {
            // An unregistered name throws here; Unity logs an error that the scene cannot be
            // loaded and does not throw.
            if (!_builders.TryGetValue(name, out var build)) throw new ArgumentException("Scene '" + name + "' is not registered.");
            foreach (var g in EngineLoop.AllObjects.Where(g => g.transform.parent == null && !g._keepOnLoad)) EngineLoop.DestroyNow(g);
            EngineLoop.Build(build);
        }

        internal static void Reset() { _loading.Clear(); _pending = null; }
    }
}
