// Stand-in of the Unity engine's UI: events, pointer event data, graphics that hold their values,
// buttons and scroll rects (drags move the content, clamped to its extent). No renderer.
using System;
using System.Collections.Generic;

namespace UnityEngine.Events
{
    public delegate void UnityAction();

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
}

namespace UnityEngine.EventSystems
{
    public class EventSystem : UIBehaviour { }
    public class BaseEventData { public BaseEventData(EventSystem es) { } }
    public struct RaycastResult { public GameObject gameObject; }
    public class PointerEventData : BaseEventData
    {
        public PointerEventData(EventSystem es) : base(es) { }
        public int pointerId;
        public Vector2 position, delta;
        public RaycastResult pointerCurrentRaycast;
    }
    public interface IEventSystemHandler { }
    public interface IPointerDownHandler : IEventSystemHandler { void OnPointerDown(PointerEventData eventData); }
    public interface IPointerUpHandler : IEventSystemHandler { void OnPointerUp(PointerEventData eventData); }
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
        public RectTransform rectTransform => (RectTransform)transform;
    }
    public class MaskableGraphic : Graphic { }

    public class Image : MaskableGraphic
    {
        public enum Type { Simple, Sliced, Tiled, Filled }
        public Sprite sprite;
        public Type type;
        public float fillAmount = 1;
    }

    public class RawImage : MaskableGraphic
    {
        public Texture texture;
    }

    public class Text : MaskableGraphic
    {
        public string text = "";
    }

    /// <summary>Lays its active children left to right, each keeping its width, every frame.</summary>
    public class HorizontalLayoutGroup : UIBehaviour
    {
        public float spacing;
        /// <summary>
        /// Only spacing is applied: there is no padding, alignment or child size control as on
        /// Unity's layout group, and layout runs in LateUpdate each frame rather than on a layout
        /// rebuild.
        /// </summary>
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
        /// <summary>
        /// Only a horizontal fit exists, and it acts only through HorizontalLayoutGroup; Unity's
        /// fitter also has a vertical fit and works with any layout element.
        /// </summary>
        public FitMode horizontalFit;
    }

    public class Mask : UIBehaviour { }

    public class Selectable : UIBehaviour { public bool interactable = true; }

    /// <summary>
    /// No pointer click handler is implemented, so onClick runs only when code invokes it, and
    /// interactable is never checked; Unity's Button invokes it on a click when interactable.
    /// </summary>
    public class Button : Selectable
    {
        public class ButtonClickedEvent : UnityEvent { }
        public ButtonClickedEvent onClick = new ButtonClickedEvent();
    }

    /// <summary>Content is the child Viewport/Content, the viewport the child Viewport; drags move the content by the pointer delta on the enabled axis, clamped to its extent.</summary>
    public class ScrollRect : UIBehaviour, IBeginDragHandler, IDragHandler, IEndDragHandler
    {
        RectTransform content_, viewport_;
        public RectTransform content { get => content_ ??= (RectTransform)transform.Find("Viewport/Content"); set => content_ = value; }
        public RectTransform viewport { get => viewport_ ??= (RectTransform)transform.Find("Viewport"); set => viewport_ = value; }
        public bool horizontal = true, vertical = true;
        public Vector2 velocity;
        Vector2 dragStartPointer, dragStartContent;

        /// <summary>
        /// This is empty, so the velocity set by OnDrag never moves the content and there is no
        /// inertia, and drags are clamped hard with no elastic overscroll as in Unity.
        /// </summary>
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
