// Stand-in for Unity's engine API: uGUI (UnityEngine.UI), UnityEngine.Events, UnityEngine.EventSystems and RectTransformUtility.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.Events
{
    public delegate void UnityAction();

    [Serializable]
    public class UnityEvent
    {
        List<UnityAction> _calls = new List<UnityAction>();
        public void AddListener(UnityAction call) => _calls.Add(call);
        public void Invoke() { foreach (var c in _calls.ToList()) c(); }
    }
}

namespace UnityEngine.EventSystems
{
    public class UIBehaviour : MonoBehaviour
    {
        public bool IsActive() => isActiveAndEnabled;
    }

    public class EventSystem : UIBehaviour
    {
        static readonly EventSystem _fallback = new EventSystem();

        // Set by the host: whether the pointer is over a UI element.
        public static bool PointerOverUI;

        /// <summary>
        /// With no active EventSystem a shared fallback instance is returned, where Unity's current
        /// is null.
        /// </summary>
        public static EventSystem current => EngineLoop.Components<EventSystem>().FirstOrDefault(e => e.isActiveAndEnabled) ?? _fallback;
        public bool IsPointerOverGameObject() => PointerOverUI;
        public bool IsPointerOverGameObject(int pointerId) => PointerOverUI;
    }

    public class PointerEventData
    {
        public Vector2 position;
        public GameObject pointerDrag;
        public PointerEventData(EventSystem eventSystem) { }
    }

    public interface IEventSystemHandler { }
    public interface IBeginDragHandler : IEventSystemHandler { void OnBeginDrag(PointerEventData eventData); }
    public interface IDragHandler : IEventSystemHandler { void OnDrag(PointerEventData eventData); }
    public interface IEndDragHandler : IEventSystemHandler { void OnEndDrag(PointerEventData eventData); }
}

namespace UnityEngine
{
    public interface ICanvasRaycastFilter
    {
        bool IsRaycastLocationValid(Vector2 sp, Camera eventCamera);
    }

    // A RectTransform's rect sits at its world position, scaled; screen points go through the camera, or 1:1 without one.
    public static class RectTransformUtility
    {
        static Vector3 ToWorld(Vector2 screenPoint, Camera cam) => cam == null ? (Vector3)screenPoint : cam.ScreenToWorldPoint(screenPoint);

        public static bool ScreenPointToWorldPointInRectangle(RectTransform rect, Vector2 screenPoint, Camera cam, out Vector3 worldPoint)
        {
            worldPoint = ToWorld(screenPoint, cam);
            worldPoint.z = rect.position.z;
            // This always returns true, and the point takes the rect's z. Unity casts a ray onto
            // the rect's plane and returns false when it misses.
            return true;
        }

        public static bool RectangleContainsScreenPoint(RectTransform rect, Vector2 screenPoint, Camera cam)
        {
            var local = rect.InverseTransformPoint(ToWorld(screenPoint, cam));
            var r = rect.rect;
            return local.x >= r.xMin && local.x <= r.xMax && local.y >= r.yMin && local.y <= r.yMax;
        }
    }
}

namespace UnityEngine.UI
{
    public class Graphic : UIBehaviour
    {
        [SerializeField] Color _color = Color.white;

        public virtual Color color { get => _color; set => _color = value; }
        public RectTransform rectTransform => transform as RectTransform;
        public virtual void SetNativeSize() { }
    }

    public class MaskableGraphic : Graphic { }

    public class Image : MaskableGraphic
    {
        public Sprite sprite;

        // Sizes the rect to the sprite's pixel size.
        public override void SetNativeSize()
        {
            if (sprite != null && rectTransform != null) rectTransform.sizeDelta = new Vector2(sprite.rect.width, sprite.rect.height);
        }
    }

    public class Text : MaskableGraphic
    {
        public string text = "";
    }

    public struct Navigation
    {
        public enum Mode { None = 0, Horizontal = 1, Vertical = 2, Automatic = 3, Explicit = 4 }
        public Mode mode;
    }

    public class Selectable : UIBehaviour
    {
        public bool interactable = true;
        public Navigation navigation = new Navigation { mode = Navigation.Mode.Automatic };

        // Off when this or a CanvasGroup above it is not interactable.
        public virtual bool IsInteractable()
        {
            if (!interactable) return false;
            for (var t = transform; t != null; t = t.parent)
                if (t.GetComponents<CanvasGroup>().Any(g => g.enabled && !g.interactable)) return false;
            return true;
        }
    }

    public class Button : Selectable
    {
        [Serializable] public class ButtonClickedEvent : UnityEvent { }

        [SerializeField] ButtonClickedEvent _onClick = new ButtonClickedEvent();
        public ButtonClickedEvent onClick { get => _onClick; set => _onClick = value; }

        // A click reaches the listeners only on an active, interactable button.
        public virtual void OnPointerClick(PointerEventData eventData)
        {
            if (IsActive() && IsInteractable()) _onClick.Invoke();
        }
    }

    public class Slider : Selectable
    {
        [SerializeField] float _value;
        /// <summary>
        /// The value is clamped to a fixed 0 to 1 here; Unity clamps to minValue and maxValue,
        /// which default to 0 and 1.
        /// </summary>
        public float value { get => _value; set => _value = Mathf.Clamp01(value); }
    }

    public class GraphicRaycaster : UIBehaviour { }

    // Normalized positions map to the content's anchoredPosition inside this rect; velocity moves the content
    // each frame and decays.
    public class ScrollRect : UIBehaviour
    {
        public enum MovementType { Unrestricted, Elastic, Clamped }

        public RectTransform content;
        public MovementType movementType = MovementType.Elastic;
        public float elasticity = 0.1f;
        public Vector2 velocity;

        // Content size beyond the view, and the view's lower edge minus the content's, along x (0) or y (1).
        void Extent(int axis, out float slack, out float offset)
        {
            var v = ((RectTransform)transform).rect; var c = content.rect;
            float cs = axis == 0 ? c.width * content.localScale.x : c.height * content.localScale.y;
            float cMin = (axis == 0 ? content.anchoredPosition.x - content.pivot.x * cs : content.anchoredPosition.y - content.pivot.y * cs);
            slack = cs - (axis == 0 ? v.width : v.height);
            offset = (axis == 0 ? v.xMin : v.yMin) - cMin;
        }

        float Get(int axis)
        {
            Extent(axis, out float slack, out float offset);
            return slack <= 0 ? (offset > 0 ? 1 : 0) : offset / slack;
        }

        void Set(int axis, float n)
        {
            Extent(axis, out float slack, out float offset);
            var p = content.anchoredPosition;
            if (axis == 0) p.x += offset - n * slack; else p.y += offset - n * slack;
            content.anchoredPosition = p;
        }

        public float horizontalNormalizedPosition { get => Get(0); set => Set(0, value); }
        public float verticalNormalizedPosition { get => Get(1); set => Set(1, value); }
        public void StopMovement() { velocity = Vector2.zero; }

        void LateUpdate()
        {
            if (content == null || velocity == Vector2.zero) return;
            content.anchoredPosition += velocity * Time.deltaTime;
            // Only Clamped is enforced. With Elastic, elasticity is unused and content past the
            // edges is not pulled back as it is in Unity.
            if (movementType == MovementType.Clamped) {
                if (velocity.x != 0) horizontalNormalizedPosition = Mathf.Clamp01(horizontalNormalizedPosition);
                if (velocity.y != 0) verticalNormalizedPosition = Mathf.Clamp01(verticalNormalizedPosition);
            }
            // Unity's default decelerationRate of 0.135 is fixed here. The whole vector is zeroed
            // once its magnitude drops under 1, where Unity zeroes each axis under 1 on its own.
            velocity = velocity * MathF.Pow(0.135f, Time.deltaTime);
            if (velocity.magnitude < 1f) velocity = Vector2.zero;
        }
    }
}
