// Stand-in of the Unity engine: objects, game objects, components, transforms with rect layout,
// behaviours with their lifecycle messages. Written from the game's calls; no engine code.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    [AttributeUsage(AttributeTargets.Field)] public class SerializeField : Attribute { }
    [AttributeUsage(AttributeTargets.Class)]
    public class CreateAssetMenuAttribute : Attribute { public string fileName; public string menuName; }

    public class Object
    {
        public string name;
        internal bool destroyed;

        public static implicit operator bool(Object o) => !IsNull(o);
        static bool IsNull(Object o) => ReferenceEquals(o, null) || o.destroyed;
        public static bool operator ==(Object a, Object b) => IsNull(a) ? IsNull(b) : !IsNull(b) && ReferenceEquals(a, b);
        public static bool operator !=(Object a, Object b) => !(a == b);
        public override bool Equals(object o) => o is Object other ? this == other : o == null && IsNull(this);
        public override int GetHashCode() => base.GetHashCode();
        public override string ToString() => name;

        public static T Instantiate<T>(T original) where T : Object => Instantiate(original, null, false);
        /// <summary>
        /// worldPositionStays is ignored in this stub, while Unity uses it to decide whether the
        /// copy keeps its world position under the new parent.
        /// </summary>
        public static T Instantiate<T>(T original, Transform parent, bool worldPositionStays) where T : Object
        {
            GameObject go = original is Component c ? c.gameObject : (GameObject)(Object)original;
            GameObject copy = Cloner.Clone(go, parent);
            if (original is Component comp)
                return (T)(Object)copy.components[go.components.IndexOf(comp)];
            return (T)(Object)copy;
        }
        /// <summary>
        /// Destruction happens at once in this stub, whereas Unity only destroys the object after
        /// the current frame's Update loop.
        /// </summary>
        public static void Destroy(Object o)
        {
            if (o is GameObject go) go.DestroyTree();
            else if (o is Component c && !(c is Transform)) { c.gameObject.RemoveComponent(c); }
            else if (!ReferenceEquals(o, null)) o.destroyed = true;
        }
        /// <summary>
        /// Does nothing in this stub; in Unity it keeps the object alive when a new scene loads.
        /// </summary>
        public static void DontDestroyOnLoad(Object o) { }
    }

    public class ScriptableObject : Object
    {
        public static T CreateInstance<T>() where T : ScriptableObject, new() => new T();
    }

    public class TextAsset : Object
    {
        public string text;
        public byte[] bytes;
    }

    public class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        internal bool activeSelf_ = true;
        internal bool isAsset;
        public GameObject() : this("New Game Object") { }
        public GameObject(string name)
        {
            this.name = name;
            components.Add(new RectTransform { gameObject = this });
            if (!World.LoadingAsset) World.roots.Add(this);
            else isAsset = true;
        }

        public Transform transform => (Transform)components[0];
        public bool activeSelf => activeSelf_;
        public bool activeInHierarchy => activeSelf_ && !isAsset && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

        public void SetActive(bool value)
        {
            if (activeSelf_ == value) return;
            bool was = activeInHierarchy;
            activeSelf_ = value;
            bool now = activeInHierarchy;
            if (was != now) World.ActivationChanged(this, now);
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));
        public Component AddComponent(Type type)
        {
            var c = (Component)Activator.CreateInstance(type, true);
            c.gameObject = this;
            components.Add(c);
            if (c is MonoBehaviour mb) Binder.BindSerializedReferences(mb);
            if (activeInHierarchy) World.Awaken(c);
            return c;
        }
        internal void RemoveComponent(Component c)
        {
            if (c is Behaviour b && b.enabled && activeInHierarchy) World.Send(c, "OnDisable");
            c.destroyed = true;
            components.Remove(c);
            World.StopAll(c);
        }

        public T GetComponent<T>() where T : Component
        {
            var found = components.OfType<T>().FirstOrDefault();
            // A missing component is added and returned in this stub; Unity's GetComponent returns
            // null instead.
            if (found == null && !typeof(T).IsAbstract && !typeof(T).IsInterface) found = AddComponent<T>();
            return found;
        }
        public Component GetComponent(Type t) => components.FirstOrDefault(t.IsInstanceOfType);
        public T GetComponentInChildren<T>() where T : Component
        {
            var found = FindInChildren<T>(this);
            return found ?? GetComponent<T>();
        }
        static T FindInChildren<T>(GameObject go) where T : Component
        {
            if (!go.activeInHierarchy && !go.isAsset && go.transform.parent != null) return null;
            var own = go.components.OfType<T>().FirstOrDefault();
            if (own != null) return own;
            foreach (var child in go.transform.children)
            {
                var f = FindInChildren<T>(child.gameObject);
                if (f != null) return f;
            }
            return null;
        }
        public T[] GetComponents<T>() where T : Component => components.OfType<T>().ToArray();

        public void SendMessage(string method, object arg = null) => World.Send(this, method, arg);
        public void BroadcastMessage(string method, object arg = null)
        {
            World.Send(this, method, arg);
            foreach (var c in transform.children.ToList()) c.gameObject.BroadcastMessage(method, arg);
        }

        public static GameObject Find(string name)
        {
            foreach (var r in World.roots.ToList())
            {
                var f = FindActive(r, name);
                if (f != null) return f;
            }
            // A name with no active match creates a new root object in this stub; Unity's
            // GameObject.Find returns null.
            return new GameObject(name);
        }
        static GameObject FindActive(GameObject go, string name)
        {
            if (!go.activeInHierarchy) return null;
            if (go.name == name) return go;
            foreach (var c in go.transform.children)
            {
                var f = FindActive(c.gameObject, name);
                if (f != null) return f;
            }
            return null;
        }

        internal void DestroyTree()
        {
            if (destroyed) return;
            if (activeInHierarchy) World.ActivationChanged(this, false);
            foreach (var c in transform.children.ToList()) c.gameObject.DestroyTree();
            foreach (var c in components) { c.destroyed = true; World.StopAll(c); }
            transform.SetParent(null, false);
            World.roots.Remove(this);
            destroyed = true;
        }
    }

    public class Component : Object
    {
        [NonSerialized] internal GameObject gameObject_;
        public GameObject gameObject { get => gameObject_; internal set { gameObject_ = value; name = value.name; } }
        public Transform transform => gameObject.transform;
        public string tag = "Untagged";
        public T GetComponent<T>() where T : Component => gameObject.GetComponent<T>();
        public T GetComponentInChildren<T>() where T : Component => gameObject.GetComponentInChildren<T>();
        public T[] GetComponents<T>() where T : Component => gameObject.GetComponents<T>();
        public void SendMessage(string method, object arg = null) => gameObject.SendMessage(method, arg);
        public void BroadcastMessage(string method, object arg = null) => gameObject.BroadcastMessage(method, arg);
    }

    public class Behaviour : Component
    {
        internal bool enabled_ = true;
        public bool enabled
        {
            get => enabled_;
            set
            {
                if (enabled_ == value) return;
                enabled_ = value;
                if (gameObject.activeInHierarchy) { if (value) World.Awaken(this); else World.Send(this, "OnDisable"); }
            }
        }
        public bool isActiveAndEnabled => enabled && gameObject.activeInHierarchy;
    }

    public class MonoBehaviour : Behaviour
    {
        public Coroutine StartCoroutine(IEnumerator routine) => World.Start(this, routine);
        public Coroutine StartCoroutine(string methodName)
        {
            var m = GetType().GetMethod(methodName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
            return World.Start(this, (IEnumerator)m.Invoke(this, null), methodName);
        }
        public void StopCoroutine(Coroutine c) { if (c != null) c.stopped = true; }
        public void StopCoroutine(string methodName) => World.StopByName(this, methodName);
    }

    public class Transform : Component, IEnumerable
    {
        [NonSerialized] internal Transform parent_;
        [NonSerialized] internal readonly List<Transform> children = new List<Transform>();
        public Vector3 localScale = Vector3.one;
        public Quaternion localRotation = Quaternion.identity;
        internal float z;

        public Transform parent { get => parent_; set => SetParent(value, false); }
        public int childCount => children.Count;
        public Transform GetChild(int i) => children[i];
        public IEnumerator GetEnumerator() => children.ToList().GetEnumerator();
        public Transform root => parent_ == null ? this : parent_.root;
        public int GetSiblingIndex() => parent_ == null ? World.roots.IndexOf(gameObject) : parent_.children.IndexOf(this);
        public void SetAsLastSibling() { if (parent_ != null) { parent_.children.Remove(this); parent_.children.Add(this); } }
        public void SetAsFirstSibling() { if (parent_ != null) { parent_.children.Remove(this); parent_.children.Insert(0, this); } }

        public void SetParent(Transform p) => SetParent(p, true);
        public void SetParent(Transform p, bool worldPositionStays)
        {
            if (p == parent_) return;
            Vector3 world = position;
            bool was = gameObject.activeInHierarchy;
            if (parent_ != null) parent_.children.Remove(this); else World.roots.Remove(gameObject);
            parent_ = p;
            if (p != null) p.children.Add(this);
            else if (!gameObject.isAsset && !gameObject.destroyed) World.roots.Add(gameObject);
            if (p != null && p.gameObject.isAsset != gameObject.isAsset) SetAsset(gameObject, p.gameObject.isAsset);
            if (worldPositionStays) position = world;
            bool now = gameObject.activeInHierarchy;
            if (was != now) World.ActivationChanged(gameObject, now);
        }
        static void SetAsset(GameObject go, bool asset)
        {
            go.isAsset = asset;
            foreach (var c in go.transform.children) SetAsset(c.gameObject, asset);
        }

        /// <summary>Finds the child on the path; a missing child on the path is created (a blank placeholder).</summary>
        public Transform Find(string path)
        {
            Transform cur = this;
            foreach (var part in path.Split('/'))
            {
                Transform next = cur.children.FirstOrDefault(c => c.gameObject.name == part);
                // Unity's Transform.Find returns null when a path part is missing; this stub
                // creates the child instead.
                if (next == null)
                {
                    World.LoadingAsset = gameObject.isAsset;
                    try { next = new GameObject(part).transform; } finally { World.LoadingAsset = false; }
                    next.SetParent(cur, false);
                }
                cur = next;
            }
            return cur;
        }

        // Layout: every transform is a RectTransform; see RectTransform for the rect rules.
        internal virtual Vector3 LocalPos { get => Vector3.zero; set { } }
        public Vector3 localPosition { get => LocalPos; set => LocalPos = value; }
        public Vector3 position
        {
            get => parent_ == null ? LocalPos : parent_.TransformPoint(LocalPos);
            set => LocalPos = parent_ == null ? value : parent_.InverseTransformPoint(value);
        }
        public Vector3 TransformPoint(Vector3 p)
        {
            Vector3 local = LocalPos + Vector3.Scale(localScale, p);
            return parent_ == null ? local : parent_.TransformPoint(local);
        }
        public Vector3 InverseTransformPoint(Vector3 w)
        {
            Vector3 inParent = parent_ == null ? w : parent_.InverseTransformPoint(w);
            Vector3 d = inParent - LocalPos;
            return new Vector3(Div(d.x, localScale.x), Div(d.y, localScale.y), Div(d.z, localScale.z));
        }
        static float Div(float a, float b) => b == 0 ? 0 : a / b;
        public Vector3 localEulerAngles { get => localRotation.eulerAngles; set => localRotation = Quaternion.Euler(value.x, value.y, value.z); }
        /// <summary>
        /// Returns the local rotation and ignores the parents, unlike Unity, where rotation is the
        /// world rotation.
        /// </summary>
        public Quaternion rotation { get => localRotation; set => localRotation = value; }
        public void Rotate(Vector3 euler) => localRotation = localRotation * Quaternion.Euler(euler.x, euler.y, euler.z);
        public void Rotate(float x, float y, float z) => Rotate(new Vector3(x, y, z));
    }

    public class RectTransform : Transform
    {
        public Vector2 anchorMin = Vector2.zero, anchorMax = Vector2.one, anchoredPosition = Vector2.zero, sizeDelta = Vector2.zero;
        public Vector2 pivot = new Vector2(0.5f, 0.5f);
        public Vector3 anchoredPosition3D { get => new Vector3(anchoredPosition.x, anchoredPosition.y, z); set { anchoredPosition = value; z = value.z; } }

        Vector2 ParentSize => parent_ is RectTransform p ? p.rect.size : new Vector2(Screen.width, Screen.height);
        Vector2 ParentMin => parent_ is RectTransform p ? p.rect.position : Vector2.zero;
        public Rect rect
        {
            get
            {
                Vector2 ps = ParentSize;
                float w = ps.x * (anchorMax.x - anchorMin.x) + sizeDelta.x, h = ps.y * (anchorMax.y - anchorMin.y) + sizeDelta.y;
                return new Rect(-pivot.x * w, -pivot.y * h, w, h);
            }
        }
        Vector2 AnchorPoint
        {
            get
            {
                Vector2 ps = ParentSize, pm = ParentMin;
                float ax = anchorMin.x + (anchorMax.x - anchorMin.x) * pivot.x, ay = anchorMin.y + (anchorMax.y - anchorMin.y) * pivot.y;
                return new Vector2(pm.x + ps.x * ax, pm.y + ps.y * ay);
            }
        }
        internal override Vector3 LocalPos
        {
            get { Vector2 a = AnchorPoint + anchoredPosition; return new Vector3(a.x, a.y, z); }
            set { anchoredPosition = (Vector2)value - AnchorPoint; z = value.z; }
        }
        public void GetLocalCorners(Vector3[] corners)
        {
            Rect r = rect;
            corners[0] = new Vector3(r.xMin, r.yMin); corners[1] = new Vector3(r.xMin, r.yMax);
            corners[2] = new Vector3(r.xMax, r.yMax); corners[3] = new Vector3(r.xMax, r.yMin);
        }
        public void GetWorldCorners(Vector3[] corners)
        {
            GetLocalCorners(corners);
            for (int i = 0; i < 4; i++) corners[i] = TransformPoint(corners[i]);
        }
    }

    public static class RectTransformUtility
    {
        public static bool ScreenPointToLocalPointInRectangle(RectTransform rect, Vector2 screenPoint, Camera cam, out Vector2 localPoint)
        {
            // The camera is ignored and the result is always true in this stub; Unity projects
            // through the camera and returns false when the point cannot hit the rectangle's
            // plane.
            localPoint = rect.InverseTransformPoint(screenPoint);
            return true;
        }
    }
}
