// Stand-in of the Unity engine: Debug, Application, Input, PlayerPrefs, and the binding and
// copying of objects (serialized references, Instantiate). Written from the game's calls.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.Json;

namespace UnityEngine
{
    public static class Debug
    {
        /// <summary>Every error and exception logged since the last Reset (tests read it).</summary>
        public static readonly List<string> Errors = new List<string>();
        public static bool Quiet;
        public static void Log(object message) { if (!Quiet) Console.Error.WriteLine("[log] " + message); }
        public static void LogWarning(object message) { if (!Quiet) Console.Error.WriteLine("[warning] " + message); }
        public static void LogError(object message) { Errors.Add(message?.ToString()); if (!Quiet) Console.Error.WriteLine("[error] " + message); }
        public static void LogException(Exception e) { Errors.Add(e.ToString()); Console.Error.WriteLine("[exception] " + e); }
    }

    public enum RuntimePlatform { WindowsEditor, LinuxPlayer, Android, IPhonePlayer }

    public static class Application
    {
        public static string persistentDataPath
        {
            get
            {
                // The folder comes from the PERSISTENT_DATA_PATH variable, or else a folder under
                // the user's home, and is created if missing; Unity picks a path per platform and
                // reads no variable.
                string p = Environment.GetEnvironmentVariable("PERSISTENT_DATA_PATH");
                if (string.IsNullOrEmpty(p)) p = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".digitalcoloring");
                Directory.CreateDirectory(p);
                return p;
            }
        }
        /// <summary>
        /// This is read from an environment variable and is empty when unset, whereas Unity gives
        /// the identifier set for the build.
        /// </summary>
        public static string identifier => Environment.GetEnvironmentVariable("APPLICATION_IDENTIFIER") ?? string.Empty;
        /// <summary>
        /// This is always LinuxPlayer, whatever machine runs it.
        /// </summary>
        public static RuntimePlatform platform => RuntimePlatform.LinuxPlayer;
        /// <summary>
        /// This only sets a flag and the process keeps running, unlike a Unity player, which quits.
        /// </summary>
        public static void Quit() => World.QuitRequested = true;
    }

    public enum KeyCode { None, Escape, Space, Return }
    public enum TouchPhase { Began, Moved, Stationary, Ended, Canceled }

    public struct Touch
    {
        public int fingerId;
        public Vector2 position, deltaPosition;
        public TouchPhase phase;
    }

    public static class Input
    {
        internal static readonly HashSet<KeyCode> down = new HashSet<KeyCode>();
        internal static readonly List<Touch> touches = new List<Touch>();
        public static Vector3 mousePosition { get; internal set; }
        public static bool GetKeyDown(KeyCode key) => down.Contains(key);
        public static int touchCount => touches.Count;
        public static Touch GetTouch(int i) => touches[i];
        internal static void Reset() { down.Clear(); touches.Clear(); mousePosition = Vector3.zero; }
        internal static void EndFrame() { down.Clear(); }
    }

    /// <summary>Kept in PlayerPrefs.json under Application.persistentDataPath, written on each change.</summary>
    public static class PlayerPrefs
    {
        static Dictionary<string, JsonElement> values;
        static string FilePath => Path.Combine(Application.persistentDataPath, "PlayerPrefs.json");
        internal static void Reload() => values = null;
        static Dictionary<string, JsonElement> Values
        {
            get
            {
                if (values == null)
                    values = File.Exists(FilePath) ? JsonSerializer.Deserialize<Dictionary<string, JsonElement>>(File.ReadAllText(FilePath)) : new Dictionary<string, JsonElement>();
                return values;
            }
        }
        static void Set(string key, object v)
        {
            Values[key] = JsonSerializer.SerializeToElement(v);
            File.WriteAllText(FilePath, JsonSerializer.Serialize(values, new JsonSerializerOptions { WriteIndented = true, Encoder = System.Text.Encodings.Web.JavaScriptEncoder.UnsafeRelaxedJsonEscaping }));
        }
        public static bool HasKey(string key) => Values.ContainsKey(key);
        public static void SetInt(string key, int v) => Set(key, v);
        public static void SetString(string key, string v) => Set(key, v);
        public static int GetInt(string key, int d = 0) => Values.TryGetValue(key, out var e) && e.ValueKind == JsonValueKind.Number ? (int)e.GetDouble() : d;
        public static string GetString(string key, string d = "") => Values.TryGetValue(key, out var e) && e.ValueKind == JsonValueKind.String ? e.GetString() : d;
    }

    /// <summary>Binds a new behaviour's serialized single references that are null to the child named like the field.</summary>
    internal static class Binder
    {
        internal static IEnumerable<FieldInfo> SerializedFields(Type type, bool all)
        {
            for (Type t = type; t != null && t != typeof(MonoBehaviour) && t != typeof(Behaviour) && t != typeof(Component); t = t.BaseType)
                foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if (!f.IsInitOnly && !f.IsDefined(typeof(NonSerializedAttribute)) && (all || f.IsPublic || f.IsDefined(typeof(SerializeField))))
                        yield return f;
        }

        /// <summary>
        /// Unity leaves an unassigned serialized reference null, but this stub fills each null
        /// GameObject or Component field from the child found under the field's name. It skips
        /// behaviours defined in its own assembly.
        /// </summary>
        internal static void BindSerializedReferences(MonoBehaviour mb)
        {
            if (mb.GetType().Assembly == typeof(Binder).Assembly) return;
            foreach (var f in SerializedFields(mb.GetType(), false))
            {
                bool isGo = f.FieldType == typeof(GameObject);
                if (!isGo && !typeof(Component).IsAssignableFrom(f.FieldType)) continue;
                if (f.GetValue(mb) != null) continue;
                Transform child = mb.transform.Find(f.Name);
                f.SetValue(mb, isGo ? (object)child.gameObject : GetOrAdd(child.gameObject, f.FieldType));
            }
        }

        internal static Component GetOrAdd(GameObject go, Type t)
        {
            if (t == typeof(Transform) || t == typeof(RectTransform)) return go.transform;
            return go.GetComponent(t) ?? (t.IsAbstract ? null : go.AddComponent(t));
        }
    }

    /// <summary>Instantiate: a deep copy of a tree, references inside the tree pointed at the copies.</summary>
    internal static class Cloner
    {
        internal static GameObject Clone(GameObject src, Transform parent)
        {
            var map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
            GameObject root;
            World.LoadingAsset = true;
            try { root = Copy(src, map); } finally { World.LoadingAsset = false; }
            foreach (var kv in map.ToList())
                if (kv.Key is Component c && !(c is Transform)) CopyFields(c, (Component)kv.Value, map);
            root.name = src.name + "(Clone)";
            MarkScene(root);
            if (parent != null) { root.transform.parent_ = parent; parent.children.Add(root.transform); if (parent.gameObject.isAsset) MarkAsset(root); }
            else World.roots.Add(root);
            if (root.activeInHierarchy) World.ActivationChanged(root, true);
            return root;
        }
        static void MarkScene(GameObject go) { go.isAsset = false; foreach (var c in go.transform.children) MarkScene(c.gameObject); }
        static void MarkAsset(GameObject go) { go.isAsset = true; foreach (var c in go.transform.children) MarkAsset(c.gameObject); }

        static GameObject Copy(GameObject src, Dictionary<object, object> map)
        {
            var go = new GameObject(src.name) { activeSelf_ = src.activeSelf_ };
            map[src] = go;
            var st = (RectTransform)src.transform; var dt = (RectTransform)go.transform;
            dt.anchorMin = st.anchorMin; dt.anchorMax = st.anchorMax; dt.anchoredPosition = st.anchoredPosition;
            dt.sizeDelta = st.sizeDelta; dt.pivot = st.pivot; dt.localScale = st.localScale; dt.localRotation = st.localRotation; dt.z = st.z;
            map[st] = dt;
            foreach (var c in src.components.Skip(1))
            {
                var n = (Component)Activator.CreateInstance(c.GetType(), true);
                n.gameObject = go;
                if (c is Behaviour b) ((Behaviour)n).enabled_ = b.enabled_;
                go.components.Add(n);
                map[c] = n;
            }
            foreach (var child in src.transform.children)
            {
                var cc = Copy(child.gameObject, map);
                cc.transform.parent_ = dt; dt.children.Add(cc.transform);
            }
            return go;
        }

        static void CopyFields(Component src, Component dst, Dictionary<object, object> map)
        {
            bool all = src.GetType().Assembly == typeof(Cloner).Assembly;
            foreach (var f in Binder.SerializedFields(src.GetType(), all))
                f.SetValue(dst, CopyValue(f.GetValue(src), map));
        }

        static object CopyValue(object v, Dictionary<object, object> map)
        {
            switch (v)
            {
                case null: return null;
                // A Mesh held in a field is copied for each clone, whereas Unity's Instantiate
                // keeps a reference to the same mesh asset.
                case Mesh m: return m.Copy();
                case Object o: return map.TryGetValue(o, out var mapped) ? mapped : o;
                // Each event comes back as a new, empty instance, so listeners added at run time
                // are not carried over, as in Unity. This stub event has no persistent listeners
                // to copy.
                case Events.UnityEventBase e: return Activator.CreateInstance(e.GetType());
                case Array a:
                    var arr = Array.CreateInstance(a.GetType().GetElementType(), a.Length);
                    for (int i = 0; i < a.Length; i++) arr.SetValue(CopyValue(a.GetValue(i), map), i);
                    return arr;
                case IList l when v.GetType().IsGenericType:
                    var list = (IList)Activator.CreateInstance(v.GetType());
                    foreach (var item in l) list.Add(CopyValue(item, map));
                    return list;
                default: return v;
            }
        }
    }
}
