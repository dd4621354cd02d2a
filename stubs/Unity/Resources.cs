// Stand-in of the Unity engine: Resources.Load/LoadAll from the Resources folder beside the
// running program. Prefabs are JSON files: child path -> component type -> field values.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.Json;

namespace UnityEngine
{
    public static class Resources
    {
        static readonly Dictionary<string, Object> cache = new Dictionary<string, Object>();
        static string Root => Path.Combine(AppContext.BaseDirectory, "Resources");
        internal static void Clear() => cache.Clear();

        public static T Load<T>(string path) where T : Object => (T)Load(path, typeof(T));

        public static Object Load(string path, Type type)
        {
            path = path.Replace('\\', '/');
            string key = type.Name + ":" + path;
            if (cache.TryGetValue(key, out var hit)) return hit;
            Object result = null;
            string file = Path.Combine(Root, path);
            if (type == typeof(GameObject) || typeof(Component).IsAssignableFrom(type))
            {
                // Where no prefab file exists, this gives a blank GameObject named after the path
                // rather than null as in Unity.
                GameObject go = LoadPrefab(path);
                result = type == typeof(GameObject) ? go : Binder.GetOrAdd(go, type);
            }
            else if (type == typeof(TextAsset))
            {
                string f = new[] { ".csv", ".txt", ".json", ".bytes" }.Select(e => file + e).FirstOrDefault(File.Exists);
                if (f != null) result = new TextAsset { name = Path.GetFileName(path), text = File.ReadAllText(f), bytes = File.ReadAllBytes(f) };
            }
            else if (type == typeof(Texture2D) || type == typeof(Texture) || type == typeof(Sprite))
            {
                // A texture or sprite is made even without a .png beside the path, at 1 by 1,
                // where Unity's Resources.Load gives null for a missing asset. An AudioClip is
                // likewise made for any path, with no sound data.
                var tex = new Texture2D(1, 1) { name = Path.GetFileName(path) };
                if (File.Exists(file + ".png")) tex.LoadImage(File.ReadAllBytes(file + ".png"));
                result = type == typeof(Sprite) ? Sprite.Create(tex, new Rect(0, 0, tex.width, tex.height), new Vector2(0.5f, 0.5f)) : (Object)tex;
                result.name = Path.GetFileName(path);
            }
            else if (type == typeof(AudioClip)) result = new AudioClip { name = Path.GetFileName(path) };
            else if (typeof(ScriptableObject).IsAssignableFrom(type) && File.Exists(file + ".asset.json"))
                result = LoadAsset(file + ".asset.json", type);
            if (result != null) cache[key] = result;
            return result;
        }

        /// <summary>
        /// Only *.asset.json files in the folder are loaded, so prefabs, textures and text files
        /// there are left out, unlike Unity, which returns every asset of the type.
        /// </summary>
        public static T[] LoadAll<T>(string folder) where T : Object
        {
            string dir = Path.Combine(Root, folder);
            if (!Directory.Exists(dir)) return new T[0];
            return Directory.GetFiles(dir, "*.asset.json").OrderBy(f => f, StringComparer.Ordinal)
                .Select(f => Load(Path.Combine(folder, Path.GetFileName(f)[..^".asset.json".Length]), typeof(T))).OfType<T>().ToArray();
        }

        /// <summary>
        /// This frees nothing and keeps the cache of loaded objects, whereas Unity unloads assets
        /// no longer referenced.
        /// </summary>
        public static AsyncOperation UnloadUnusedAssets() => new AsyncOperation();

        static Object LoadAsset(string file, Type type)
        {
            var so = (ScriptableObject)Activator.CreateInstance(type);
            so.name = Path.GetFileName(file)[..^".asset.json".Length];
            using var doc = JsonDocument.Parse(File.ReadAllText(file));
            foreach (var p in doc.RootElement.EnumerateObject()) SetMember(so, p.Name, p.Value, null);
            return so;
        }

        /// <summary>A prefab asset (not in the scene). A missing file gives a blank object named after it.</summary>
        static GameObject LoadPrefab(string path)
        {
            string key = "GameObject:" + path;
            if (cache.TryGetValue(key, out var hit)) return (GameObject)hit;
            GameObject root;
            World.LoadingAsset = true;
            try { root = new GameObject(Path.GetFileName(path)); } finally { World.LoadingAsset = false; }
            cache[key] = root;
            string file = Path.Combine(Root, path + ".json");
            if (!File.Exists(file)) return root;
            using var doc = JsonDocument.Parse(File.ReadAllText(file));
            var nodes = doc.RootElement.EnumerateObject().ToList();
            foreach (var n in nodes) Node(root, n.Name);
            foreach (var n in nodes)
                foreach (var c in n.Value.EnumerateObject())
                    if (c.Name != "GameObject" && c.Name != "RectTransform") Binder.GetOrAdd(Node(root, n.Name).gameObject, FindType(c.Name));
            foreach (var n in nodes)
            {
                GameObject go = Node(root, n.Name).gameObject;
                foreach (var c in n.Value.EnumerateObject())
                {
                    if (c.Name == "GameObject") { if (c.Value.TryGetProperty("active", out var a)) go.activeSelf_ = a.GetBoolean(); continue; }
                    object target = c.Name == "RectTransform" ? go.transform : go.GetComponent(FindType(c.Name));
                    foreach (var p in c.Value.EnumerateObject()) SetMember(target, p.Name, p.Value, root);
                }
            }
            return root;
        }

        static Transform Node(GameObject root, string path) => path == "" ? root.transform : root.transform.Find(path);

        static readonly Dictionary<string, Type> types = new Dictionary<string, Type>();
        static Type FindType(string name)
        {
            if (types.TryGetValue(name, out var t)) return t;
            t = AppDomain.CurrentDomain.GetAssemblies().SelectMany(a => { try { return a.GetTypes(); } catch { return new Type[0]; } })
                .FirstOrDefault(x => x.Name == name && typeof(Component).IsAssignableFrom(x));
            return types[name] = t ?? throw new InvalidOperationException("Unknown component type in prefab: " + name);
        }

        static void SetMember(object target, string name, JsonElement v, GameObject root)
        {
            for (Type t = target.GetType(); t != null; t = t.BaseType)
            {
                const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
                var f = t.GetField(name, flags);
                if (f != null) { f.SetValue(target, Convert(v, f.FieldType, root)); return; }
                var p = t.GetProperty(name, flags);
                if (p != null && p.CanWrite) { p.SetValue(target, Convert(v, p.PropertyType, root)); return; }
            }
            throw new InvalidOperationException("No member " + name + " on " + target.GetType().Name);
        }

        static object Convert(JsonElement v, Type type, GameObject root)
        {
            if (type.IsEnum) return v.ValueKind == JsonValueKind.String ? Enum.Parse(type, v.GetString()) : Enum.ToObject(type, v.GetInt32());
            if (type == typeof(string)) return v.GetString();
            if (type == typeof(bool)) return v.GetBoolean();
            if (type == typeof(int)) return v.GetInt32();
            if (type == typeof(float)) return v.GetSingle();
            if (type == typeof(double)) return v.GetDouble();
            float[] n() => v.EnumerateArray().Select(e => e.GetSingle()).ToArray();
            if (type == typeof(Vector2)) { var a = n(); return new Vector2(a[0], a[1]); }
            if (type == typeof(Vector3)) { var a = n(); return new Vector3(a[0], a[1], a.Length > 2 ? a[2] : 0); }
            if (type == typeof(Color)) { var a = n(); return new Color(a[0], a[1], a[2], a.Length > 3 ? a[3] : 1); }
            if (type == typeof(GameObject)) return Node(root, v.GetString()).gameObject;
            if (typeof(Component).IsAssignableFrom(type)) return Binder.GetOrAdd(Node(root, v.GetString()).gameObject, type);
            if (typeof(Object).IsAssignableFrom(type)) return Load(v.GetString(), type) ?? Load(v.GetString(), typeof(Texture2D));
            if (type.IsArray)
            {
                var items = v.EnumerateArray().ToList();
                var arr = Array.CreateInstance(type.GetElementType(), items.Count);
                for (int i = 0; i < items.Count; i++) arr.SetValue(Convert(items[i], type.GetElementType(), root), i);
                return arr;
            }
            if (typeof(IList).IsAssignableFrom(type) && type.IsGenericType)
            {
                var list = (IList)Activator.CreateInstance(type);
                foreach (var e in v.EnumerateArray()) list.Add(Convert(e, type.GetGenericArguments()[0], root));
                return list;
            }
            throw new InvalidOperationException("Can't read a " + type.Name + " from a prefab file");
        }
    }
}
