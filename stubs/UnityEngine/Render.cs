// Stand-in for Unity's engine API (UnityEngine): camera, renderers, sprites, canvas, 2D colliders, particles, audio.
using System;
using System.Linq;

namespace UnityEngine
{
    // Orthographic only; the view is centred on the camera's position.
    public class Camera : Behaviour
    {
        public float orthographicSize = 5f;

        public static Camera main => EngineLoop.Components<Camera>().FirstOrDefault(c => c.isActiveAndEnabled && c.gameObject.tag == "MainCamera");
        public float aspect => (float)Screen.width / Screen.height;

        public Vector3 ScreenToWorldPoint(Vector3 position)
        {
            var p = transform.position;
            float unit = 2f * orthographicSize / Screen.height;
            // Camera rotation is ignored here and in the viewport and screen methods below; Unity
            // takes it into account.
            return new Vector3(p.x + (position.x - Screen.width / 2f) * unit, p.y + (position.y - Screen.height / 2f) * unit, p.z + position.z);
        }
        public Vector3 WorldToViewportPoint(Vector3 position)
        {
            var p = transform.position;
            return new Vector3((position.x - p.x) / (2f * orthographicSize * aspect) + 0.5f, (position.y - p.y) / (2f * orthographicSize) + 0.5f, position.z - p.z);
        }
        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            var v = WorldToViewportPoint(position);
            return new Vector3(v.x * Screen.width, v.y * Screen.height, v.z);
        }
    }

    public class Material : Object
    {
        public Vector2 mainTextureOffset;
    }

    public class Renderer : Component
    {
        public bool enabled = true;
        [NonSerialized] Material _material;
        [NonSerialized] bool _visible;

        /// <summary>
        /// This gives a blank Material, created once and given the renderer's name. Unity's getter
        /// returns a copy of the shared material instead.
        /// </summary>
        public Material material => _material ??= new Material { name = name };
        internal virtual Vector2 WorldSize => Vector2.zero;

        internal bool InView(Camera cam)
        {
            if (cam == null || !enabled || !IsAlive(this) || !gameObject.activeInHierarchy) return false;
            var c = cam.transform.position; var p = transform.position; var s = WorldSize;
            float h = cam.orthographicSize, w = h * cam.aspect;
            return Mathf.Abs(p.x - c.x) <= w + Mathf.Abs(s.x) / 2 && Mathf.Abs(p.y - c.y) <= h + Mathf.Abs(s.y) / 2;
        }

        // OnBecameVisible/OnBecameInvisible when the renderer enters or leaves Camera.main's view.
        internal void SetVisible(bool v)
        {
            if (_visible == v) return;
            _visible = v;
            foreach (var mb in gameObject._components.OfType<MonoBehaviour>().ToList())
                EngineLoop.Send(mb, v ? "OnBecameVisible" : "OnBecameInvisible");
        }
    }

    public class Sprite : Object
    {
        public Rect rect = new Rect(0, 0, 100, 100);
        internal Sprite(string name) { this.name = name; }
    }

    public class SpriteRenderer : Renderer
    {
        public Color color = Color.white;
        public Sprite sprite;
        [SerializeField] Vector2? _size;

        // The sprite's size in units (100 pixels a unit) unless set.
        public Vector2 size
        {
            get => _size ?? (sprite == null ? new Vector2(1, 1) : new Vector2(sprite.rect.width, sprite.rect.height) / 100f);
            set => _size = value;
        }
        internal override Vector2 WorldSize => Vector3.Scale(size, transform.lossyScale);
    }

    public class SpriteMask : Renderer
    {
        public Sprite sprite;
    }

    // Only remembers that it was played.
    public class ParticleSystem : Component
    {
        [NonSerialized] bool _playing;
        public bool isPlaying => _playing;
        public void Play() { _playing = true; }
    }

    public class Canvas : Behaviour
    {
        public int sortingOrder;
        public string sortingLayerName = "Default";
    }

    public class CanvasGroup : Behaviour
    {
        public float alpha = 1f;
        public bool interactable = true;
        public bool blocksRaycasts = true;
    }

    public class Collider : Component { }

    public class Collider2D : Behaviour
    {
        /// <summary>
        /// Any Collider2D type that does not override this never overlaps a point.
        /// </summary>
        public virtual bool OverlapPoint(Vector2 point) => false;
    }

    public class BoxCollider2D : Collider2D
    {
        public Vector2 size = new Vector2(1, 1);

        public override bool OverlapPoint(Vector2 point)
        {
            if (!isActiveAndEnabled) return false;
            Vector3 s = transform.lossyScale;
            Vector2 c = transform.position;
            // The collider's offset and any rotation are ignored here; Unity applies both.
            return Mathf.Abs(point.x - c.x) <= Mathf.Abs(size.x * s.x) / 2 && Mathf.Abs(point.y - c.y) <= Mathf.Abs(size.y * s.y) / 2;
        }
    }

    public struct RaycastHit2D
    {
        public Collider2D collider;
        public Transform transform => collider == null ? null : collider.transform;
        public static implicit operator bool(RaycastHit2D hit) => hit.collider != null;
    }

    // Raycasts are point queries at the origin over the active colliders.
    public static class Physics2D
    {
        public static RaycastHit2D Raycast(Vector2 origin, Vector2 direction, float distance) =>
            new RaycastHit2D { collider = OverlapPoint(origin) };
        public static Collider2D OverlapPoint(Vector2 point) =>
            EngineLoop.Components<Collider2D>().FirstOrDefault(c => c.OverlapPoint(point));
    }

    // Sounds are names only.
    public class AudioClip : Object
    {
        internal AudioClip(string name) { this.name = name; }
    }

    public class AudioSource : Behaviour
    {
        public AudioClip clip;
        public float volume = 1f;
        public bool loop;

        /// <summary>
        /// Both calls do nothing in this stub, where Unity plays the clip.
        /// </summary>
        public void Play() { }
        public void PlayOneShot(AudioClip clip) { }
    }
}
