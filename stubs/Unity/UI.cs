// Stand-in of the Unity engine's UI: events, pointer event data, graphics that hold their values,
// buttons and scroll rects (drags move the content, clamped to its extent). No renderer.
using System;
using System.Collections.Generic;

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);

    public abstract class UnityEventBase { }
    public class UnityEvent : UnityEventBase
    {
        readonly List<UnityAction> listeners = new List<UnityAction>();
        public void AddListener(UnityAction a) => listeners.Add(a);
        public void RemoveListener(UnityAction a) => listeners.Remove(a);
        public void RemoveAllListeners() => listeners.Clear();
        public int ListenerCount => listeners.Count;
        public void Invoke() { foreach (var l in listeners.ToArray()) l(); }
    }
    public class UnityEvent<T0> : UnityEventBase
    {
        readonly List<UnityAction<T0>> listeners = new List<UnityAction<T0>>();
        public void AddListener(UnityAction<T0> a) => listeners.Add(a);
        public void RemoveListener(UnityAction<T0> a) => listeners.Remove(a);
        public void RemoveAllListeners() => listeners.Clear();
        public void Invoke(T0 v) { foreach (var l in listeners.ToArray()) l(v); }
    }
}

namespace UnityEngine.EventSystems
{
    public class EventSystem : UIBehaviour { public static EventSystem current; }
    public class BaseEventData { public BaseEventData(EventSystem es) { } }
    public struct RaycastResult { public GameObject gameObject; public Vector2 screenPosition; }
    public class PointerEventData : BaseEventData
    {
        public PointerEventData(EventSystem es) : base(es) { }
        public int pointerId;
        public Vector2 position, delta, pressPosition;
        public RaycastResult pointerCurrentRaycast, pointerPressRaycast;
        public GameObject pointerPress, pointerDrag;
    }
    public interface IEventSystemHandler { }
    public interface IPointerDownHandler : IEventSystemHandler { void OnPointerDown(PointerEventData eventData); }
    public interface IPointerUpHandler : IEventSystemHandler { void OnPointerUp(PointerEventData eventData); }
    public interface IPointerClickHandler : IEventSystemHandler { void OnPointerClick(PointerEventData eventData); }
    public interface IBeginDragHandler : IEventSystemHandler { void OnBeginDrag(PointerEventData eventData); }
    public interface IDragHandler : IEventSystemHandler { void OnDrag(PointerEventData eventData); }
    public interface IEndDragHandler : IEventSystemHandler { void OnEndDrag(PointerEventData eventData); }

    public class UIBehaviour : MonoBehaviour
    {
        protected virtual void Awake() { }
        protected virtual void OnEnable() { }
        protected virtual void Start() { }
        protected virtual void OnDisable() { }
    }
}

namespace UnityEngine.UI
{
    using UnityEngine.Events;
    using UnityEngine.EventSystems;

    public class Graphic : UIBehaviour
    {
        public Color color = Color.white;
        public bool raycastTarget = true;
        public RectTransform rectTransform => (RectTransform)transform;
    }
    public class MaskableGraphic : Graphic { public bool maskable = true; }

    public class Image : MaskableGraphic
    {
        public enum Type { Simple, Sliced, Tiled, Filled }
        public Sprite sprite;
        public Sprite overrideSprite { get => sprite; set => sprite = value; }
        public Type type;
        public float fillAmount = 1;
        public bool preserveAspect;
        public void SetNativeSize() { }
    }

    public class RawImage : MaskableGraphic
    {
        public Texture texture;
        public Rect uvRect = new Rect(0, 0, 1, 1);
        public void SetNativeSize() { }
    }

    public class Text : MaskableGraphic
    {
        public string text = "";
        public int fontSize = 14;
    }

    /// <summary>Lays its active children left to right, each keeping its width, every frame.</summary>
    public class HorizontalLayoutGroup : UIBehaviour
    {
        public float spacing;
        void LateUpdate()
        {
            float x = 0;
            foreach (Transform t in transform)
            {
                if (!t.gameObject.activeSelf) continue;
                var c = (RectTransform)t;
                float w = c.rect.width;
                c.anchorMin = new Vector2(0, c.anchorMin.y); c.anchorMax = new Vector2(0, c.anchorMax.y);
                c.sizeDelta = new Vector2(w, c.sizeDelta.y);
                c.anchoredPosition = new Vector2(x + w * c.pivot.x, c.anchoredPosition.y);
                x += w + spacing;
            }
            var rt = (RectTransform)transform;
            foreach (var f in GetComponents<ContentSizeFitter>())
                if (f.horizontalFit == ContentSizeFitter.FitMode.PreferredSize)
                    rt.sizeDelta = new Vector2(rt.sizeDelta.x + Math.Max(0, x - spacing) - rt.rect.width, rt.sizeDelta.y);
        }
    }

    /// <summary>With a layout group beside it, sizes the object to its laid-out children.</summary>
    public class ContentSizeFitter : UIBehaviour
    {
        public enum FitMode { Unconstrained, MinSize, PreferredSize }
        public FitMode horizontalFit, verticalFit;
    }

    public class Mask : UIBehaviour { public bool showMaskGraphic = true; }

    public class Selectable : UIBehaviour { public bool interactable = true; }

    public class Button : Selectable
    {
        public class ButtonClickedEvent : UnityEvent { }
        public ButtonClickedEvent onClick = new ButtonClickedEvent();
    }

    /// <summary>Content is the child Viewport/Content, the viewport the child Viewport; drags move the content by the pointer delta on the enabled axis, clamped to its extent.</summary>
    public class ScrollRect : UIBehaviour, IBeginDragHandler, IDragHandler, IEndDragHandler
    {
        public enum MovementType { Unrestricted, Elastic, Clamped }
        RectTransform content_, viewport_;
        public RectTransform content { get => content_ ??= (RectTransform)transform.Find("Viewport/Content"); set => content_ = value; }
        public RectTransform viewport { get => viewport_ ??= (RectTransform)transform.Find("Viewport"); set => viewport_ = value; }
        public bool horizontal = true, vertical = true, inertia = true;
        public MovementType movementType = MovementType.Elastic;
        public Vector2 velocity;
        Vector2 dragStartPointer, dragStartContent;

        protected virtual void LateUpdate() { }

        Rect ContentBounds()
        {
            var c = new Vector3[4];
            content.GetWorldCorners(c);
            Vector2 a = viewport.InverseTransformPoint(c[0]), b = viewport.InverseTransformPoint(c[2]);
            return new Rect(a.x, a.y, b.x - a.x, b.y - a.y);
        }
        float Normalized(int axis)
        {
            Rect cb = ContentBounds(), vb = viewport.rect;
            float range = axis == 0 ? cb.width - vb.width : cb.height - vb.height;
            if (range <= 0) return 0;
            return axis == 0 ? (vb.xMin - cb.xMin) / range : (vb.yMin - cb.yMin) / range;
        }
        void SetNormalized(int axis, float value)
        {
            Rect cb = ContentBounds(), vb = viewport.rect;
            float range = axis == 0 ? cb.width - vb.width : cb.height - vb.height;
            if (range <= 0) return;
            Vector2 p = content.anchoredPosition;
            if (axis == 0) p.x += (vb.xMin - value * range) - cb.xMin;
            else p.y += (vb.yMin - value * range) - cb.yMin;
            content.anchoredPosition = p;
        }
        public float horizontalNormalizedPosition { get => Normalized(0); set => SetNormalized(0, value); }
        public float verticalNormalizedPosition { get => Normalized(1); set => SetNormalized(1, value); }
        public Vector2 normalizedPosition { get => new Vector2(Normalized(0), Normalized(1)); set { SetNormalized(0, value.x); SetNormalized(1, value.y); } }
        public void StopMovement() => velocity = Vector2.zero;

        public virtual void OnBeginDrag(PointerEventData eventData)
        {
            dragStartPointer = viewport.InverseTransformPoint(eventData.position);
            dragStartContent = content.anchoredPosition;
            velocity = Vector2.zero;
        }
        public virtual void OnDrag(PointerEventData eventData)
        {
            Vector2 d = (Vector2)viewport.InverseTransformPoint(eventData.position) - dragStartPointer;
            content.anchoredPosition = new Vector2(horizontal ? dragStartContent.x + d.x : dragStartContent.x, vertical ? dragStartContent.y + d.y : dragStartContent.y);
            Rect cb = ContentBounds(), vb = viewport.rect;
            Vector2 p = content.anchoredPosition;
            if (horizontal) p.x += cb.width > vb.width ? Mathf.Clamp(cb.xMin, vb.xMax - cb.width, vb.xMin) - cb.xMin : vb.xMin - cb.xMin;
            if (vertical) p.y += cb.height > vb.height ? Mathf.Clamp(cb.yMin, vb.yMax - cb.height, vb.yMin) - cb.yMin : vb.yMax - cb.yMax;
            content.anchoredPosition = p;
            velocity = eventData.delta / Time.deltaTime;
        }
        public virtual void OnEndDrag(PointerEventData eventData) { }
    }
}
