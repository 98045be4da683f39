using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace Play
{
    /// <summary>
    /// Small helpers that build scene objects the way an editor would lay them out.
    /// </summary>
    public static class Ui
    {
        static readonly Dictionary<string, Sprite> _sprites = new Dictionary<string, Sprite>();

        public static void Reset() => _sprites.Clear();

        /// <summary>A plain scene object (world space).</summary>
        public static GameObject Obj(string name, Transform parent = null, float x = 0f, float y = 0f)
        {
            var go = new GameObject(name);
            if (parent != null) go.transform.SetParent(parent, false);
            go.transform.localPosition = new Vector3(x, y, 0f);
            return go;
        }

        /// <summary>A UI object with a RectTransform of the given size, placed at (x, y) in its parent.</summary>
        public static GameObject Rect(string name, Transform parent, float x = 0f, float y = 0f, float w = 200f, float h = 100f)
        {
            var go = new GameObject(name);
            var rt = go.AddComponent<RectTransform>();
            if (parent != null) go.transform.SetParent(parent, false);
            rt.sizeDelta = new Vector2(w, h);
            rt.anchoredPosition = new Vector2(x, y);
            return go;
        }

        /// <summary>A root object of the scene; the scene's Awake calls wait until the whole scene is built.</summary>
        public static GameObject Root(string name, bool rect = false) => rect ? Rect(name, null, 0f, 0f, 1080f, 1920f) : Obj(name);

        /// <summary>A prefab: kept out of the scene (no messages, not found), cloned by Instantiate.</summary>
        public static GameObject Prefab(string name, bool rect = false) => EngineLoop.MakePrefab(rect ? Rect(name, null) : Obj(name));

        public static T Add<T>(this GameObject go) where T : Component => go.AddComponent<T>();

        public static T Add<T>(this GameObject go, Action<T> init) where T : Component
        {
            var c = go.AddComponent<T>();
            init(c);
            return c;
        }

        public static GameObject Child(this GameObject go, string name, float x = 0f, float y = 0f) => Obj(name, go.transform, x, y);

        public static GameObject RectChild(this GameObject go, string name, float x = 0f, float y = 0f, float w = 200f, float h = 100f) =>
            Rect(name, go.transform, x, y, w, h);

        public static GameObject Inactive(this GameObject go)
        {
            go.SetActive(false);
            return go;
        }

        public static Text Text(string name, Transform parent, string text = "", float x = 0f, float y = 0f)
        {
            var t = Rect(name, parent, x, y).AddComponent<Text>();
            t.text = text;
            return t;
        }

        public static Image Image(string name, Transform parent, string sprite = null, float x = 0f, float y = 0f, float w = 100f, float h = 100f)
        {
            var img = Rect(name, parent, x, y, w, h).AddComponent<Image>();
            img.sprite = Sprite(sprite ?? name);
            return img;
        }

        /// <summary>A button with an optional caption; the listener is what the inspector's OnClick list holds.</summary>
        public static Button Button(string name, Transform parent, UnityAction action, string caption = null, float x = 0f, float y = 0f, float w = 300f, float h = 120f)
        {
            var go = Rect(name, parent, x, y, w, h);
            go.AddComponent<Image>().sprite = Sprite(name);
            var b = go.AddComponent<Button>();
            if (action != null) b.onClick.AddListener(action);
            if (caption != null) Text("Text", go.transform, caption);
            return b;
        }

        public static CanvasGroup Group(this GameObject go) => go.AddComponent<CanvasGroup>();

        public static SpriteRenderer Renderer(string name, Transform parent, string sprite = null, float x = 0f, float y = 0f)
        {
            var sr = Obj(name, parent, x, y).AddComponent<SpriteRenderer>();
            sr.sprite = Sprite(sprite ?? name);
            return sr;
        }

        /// <summary>A blank placeholder sprite with the name the code asks for (art is missing).</summary>
        public static Sprite Sprite(string name)
        {
            if (!_sprites.TryGetValue(name, out var s)) _sprites[name] = s = Resources.Load<Sprite>(name);
            return s;
        }

        /// <summary>Sets a private [SerializeField] field, as a scene file does.</summary>
        public static void SetPrivate(object target, string field, object value) =>
            target.GetType().GetField(field, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).SetValue(target, value);

        public static Sprite[] Sprites(string prefix, int count)
        {
            var arr = new Sprite[count];
            for (int i = 0; i < count; i++) arr[i] = Sprite(prefix + i);
            return arr;
        }
    }
}
