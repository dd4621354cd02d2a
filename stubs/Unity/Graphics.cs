// Stand-in of the Unity engine: textures (RGBA pixels, row 0 at the bottom; PNG/JPEG through
// StbImageSharp/StbImageWriteSharp), sprites, meshes, mesh colliders and raycasts, the camera, and
// the media and device components that record their state (an Animator also sends its clips'
// animation events named in prefab files). No renderer.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace UnityEngine
{
    public enum TextureFormat { RGB24 = 3, RGBA32 = 4, ARGB32 = 5 }

    public class Texture : Object
    {
        public virtual int width { get; protected set; }
        public virtual int height { get; protected set; }
    }

    public class Texture2D : Texture
    {
        internal Color32[] pixels;
        public TextureFormat format { get; private set; }
        public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true) { }
        /// <summary>
        /// The mipChain argument is ignored and no mip levels exist, whereas Unity builds a mip
        /// chain when it is true.
        /// </summary>
        public Texture2D(int width, int height, TextureFormat format, bool mipChain)
        {
            this.width = width; this.height = height; this.format = format;
            pixels = new Color32[Math.Max(0, width * height)];
            name = "";
        }

        public bool LoadImage(byte[] data)
        {
            if (data == null || data.Length == 0) return false;
            StbImageSharp.ImageResult img;
            try { img = StbImageSharp.ImageResult.FromMemory(data, StbImageSharp.ColorComponents.RedGreenBlueAlpha); }
            catch (Exception) { return false; }
            width = img.Width; height = img.Height;
            pixels = new Color32[width * height];
            for (int y = 0; y < height; y++)
                for (int x = 0; x < width; x++)
                {
                    int s = ((height - 1 - y) * width + x) * 4;
                    pixels[y * width + x] = new Color32(img.Data[s], img.Data[s + 1], img.Data[s + 2], img.Data[s + 3]);
                }
            format = TextureFormat.RGBA32;
            return true;
        }

        public void LoadRawTextureData(byte[] data)
        {
            int bpp = format == TextureFormat.RGB24 ? 3 : 4;
            for (int i = 0; i < pixels.Length && (i + 1) * bpp <= data.Length; i++)
            {
                int s = i * bpp;
                pixels[i] = format switch
                {
                    TextureFormat.ARGB32 => new Color32(data[s + 1], data[s + 2], data[s + 3], data[s]),
                    TextureFormat.RGB24 => new Color32(data[s], data[s + 1], data[s + 2], 255),
                    _ => new Color32(data[s], data[s + 1], data[s + 2], data[s + 3]),
                };
            }
        }

        public Color32[] GetPixels32() => (Color32[])pixels.Clone();
        /// <summary>
        /// Out-of-range coordinates are always clamped to the edge here, whereas Unity clamps or
        /// repeats them according to the texture's wrap mode.
        /// </summary>
        public Color GetPixel(int x, int y) => pixels[Mathf.Clamp(y, 0, height - 1) * width + Mathf.Clamp(x, 0, width - 1)];
        public void SetPixel(int x, int y, Color c) { if (x >= 0 && y >= 0 && x < width && y < height) pixels[y * width + x] = c; }
        public Color GetPixelBilinear(float u, float v)
        {
            float fx = u * width - 0.5f, fy = v * height - 0.5f;
            int x0 = Mathf.FloorToInt(fx), y0 = Mathf.FloorToInt(fy);
            float tx = fx - x0, ty = fy - y0;
            Color c00 = GetPixel(x0, y0), c10 = GetPixel(x0 + 1, y0), c01 = GetPixel(x0, y0 + 1), c11 = GetPixel(x0 + 1, y0 + 1);
            return Color.Lerp(Color.Lerp(c00, c10, tx), Color.Lerp(c01, c11, tx), ty);
        }
        /// <summary>
        /// Does nothing, because pixel changes already show in pixels; Unity needs Apply to upload
        /// them to the GPU.
        /// </summary>
        public void Apply() { }

        /// <summary>There is no renderer: the screen reads as an opaque white area.</summary>
        public void ReadPixels(Rect source, int destX, int destY, bool recalculateMipMaps = true)
        {
            for (int y = 0; y < (int)source.height; y++)
                for (int x = 0; x < (int)source.width; x++) SetPixel(destX + x, destY + y, Color.white);
        }

        public byte[] EncodeToPNG()
        {
            var data = new byte[width * height * 4];
            for (int y = 0; y < height; y++)
                for (int x = 0; x < width; x++)
                {
                    var p = pixels[y * width + x]; int d = ((height - 1 - y) * width + x) * 4;
                    data[d] = p.r; data[d + 1] = p.g; data[d + 2] = p.b; data[d + 3] = p.a;
                }
            using var ms = new MemoryStream();
            new StbImageWriteSharp.ImageWriter().WritePng(data, width, height, StbImageWriteSharp.ColorComponents.RedGreenBlueAlpha, ms);
            return ms.ToArray();
        }
    }

    public class Sprite : Object
    {
        public Texture2D texture { get; private set; }
        public Rect rect { get; private set; }
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot) => new Sprite { texture = texture, rect = rect, name = texture?.name };
    }

    public class Mesh : Object
    {
        /// <summary>
        /// These are plain fields, so editing an array read from one changes the mesh; Unity's
        /// vertices, uv, triangles and colors properties return and take copies.
        /// </summary>
        public Vector3[] vertices = new Vector3[0];
        public Vector2[] uv = new Vector2[0];
        public int[] triangles = new int[0];
        public Color[] colors = new Color[0];
        public void Clear() { vertices = new Vector3[0]; uv = new Vector2[0]; triangles = new int[0]; colors = new Color[0]; }
        internal Mesh Copy() => new Mesh { vertices = (Vector3[])vertices.Clone(), uv = (Vector2[])uv.Clone(), triangles = (int[])triangles.Clone(), colors = (Color[])colors.Clone(), name = name };
    }

    public class MeshFilter : Component
    {
        Mesh mesh_;
        public Mesh mesh { get => mesh_ ??= new Mesh(); set => mesh_ = value; }
        /// <summary>
        /// Both properties give the same Mesh object, whereas Unity's mesh getter makes a private
        /// copy of the shared mesh on first use.
        /// </summary>
        public Mesh sharedMesh { get => mesh; set => mesh = value; }
    }

    public class Collider : Component { public bool enabled = true; }
    public class MeshCollider : Collider
    {
        Mesh shared;
        public Mesh sharedMesh { get => shared ??= gameObject.GetComponent(typeof(MeshFilter)) is MeshFilter mf ? mf.mesh : null; set => shared = value; }
    }

    public struct RaycastHit
    {
        public Collider collider { get; internal set; }
        public Vector3 point { get; internal set; }
        public float distance { get; internal set; }
        public Vector2 textureCoord { get; internal set; }
        public Transform transform => collider?.transform;
    }

    public static class Physics
    {
        /// <summary>Tests the ray against the triangles of the active mesh colliders in world space; the nearest hit wins.</summary>
        public static bool Raycast(Ray ray, out RaycastHit hit)
        {
            hit = default;
            bool any = false;
            foreach (var root in World.Roots)
                foreach (var col in Colliders(root))
                {
                    Mesh m = col.sharedMesh;
                    if (m == null) continue;
                    var w = m.vertices.Select(v => col.transform.TransformPoint(v)).ToArray();
                    for (int i = 0; i + 2 < m.triangles.Length; i += 3)
                    {
                        int a = m.triangles[i], b = m.triangles[i + 1], c = m.triangles[i + 2];
                        if (!Intersect(ray, w[a], w[b], w[c], out float t, out float u, out float v)) continue;
                        if (any && t >= hit.distance) continue;
                        any = true;
                        Vector2 uv = m.uv.Length == m.vertices.Length ? m.uv[a] * (1 - u - v) + m.uv[b] * u + m.uv[c] * v : Vector2.zero;
                        hit = new RaycastHit { collider = col, distance = t, point = ray.origin + ray.direction * t, textureCoord = uv };
                    }
                }
            return any;
        }

        static IEnumerable<MeshCollider> Colliders(GameObject go)
        {
            if (!go.activeInHierarchy) yield break;
            foreach (var c in go.components.OfType<MeshCollider>()) if (c.enabled) yield return c;
            foreach (var ch in go.transform.children.ToList()) foreach (var c in Colliders(ch.gameObject)) yield return c;
        }

        static bool Intersect(Ray r, Vector3 p0, Vector3 p1, Vector3 p2, out float t, out float u, out float v)
        {
            t = u = v = 0;
            Vector3 e1 = p1 - p0, e2 = p2 - p0, p = Vector3.Cross(r.direction, e2);
            float det = Vector3.Dot(e1, p);
            // The absolute value of det lets a ray hit either face of a triangle, whereas Unity's
            // raycasts skip back faces by default.
            if (Math.Abs(det) < 1e-9f) return false;
            Vector3 s = r.origin - p0;
            u = Vector3.Dot(s, p) / det;
            if (u < 0 || u > 1) return false;
            Vector3 q = Vector3.Cross(s, e1);
            v = Vector3.Dot(r.direction, q) / det;
            if (v < 0 || u + v > 1) return false;
            t = Vector3.Dot(e2, q) / det;
            return t >= 0;
        }
    }

    public class Camera : Behaviour
    {
        internal static Camera main_;
        /// <summary>
        /// Never null here, because a camera is made on first use; Unity returns the enabled camera
        /// tagged MainCamera, or null if there is none.
        /// </summary>
        public static Camera main => main_ ??= new Camera { name = "Main Camera" };
        /// <summary>A ray along +z through the screen point.</summary>
        public Ray ScreenPointToRay(Vector3 p) => new Ray(new Vector3(p.x, p.y, -100000f), Vector3.forward);
        /// <summary>
        /// Returns the world point unchanged, with none of the camera projection Unity applies.
        /// </summary>
        public Vector3 WorldToScreenPoint(Vector3 w) => w;
    }

    public class CanvasGroup : Behaviour { public float alpha = 1; public bool blocksRaycasts = true; public bool interactable = true; }

    public class Animator : Behaviour
    {
        /// <summary>A clip's animation events, "state=Method" (set in prefab files): playing the state sends Method to the object.</summary>
        public string[] events = new string[0];
        public string CurrentState { get; private set; }
        public void Play(string stateName)
        {
            CurrentState = stateName;
            foreach (var e in events) if (e.StartsWith(stateName + "=")) gameObject.SendMessage(e.Substring(stateName.Length + 1));
        }
        public void Play(string stateName, int layer, float normalizedTime = 0) => Play(stateName);
    }

    public class ParticleSystem : Component
    {
        public bool isPlaying { get; private set; }
        public void Play() => isPlaying = true;
        public void Stop() => isPlaying = false;
    }

    public class AudioClip : Object { }
    public class AudioSource : Behaviour
    {
        public AudioClip clip;
        public bool loop;
        public float volume = 1;
        public bool isPlaying { get; private set; }
        public void Play() => isPlaying = clip != null;
        public void Stop() => isPlaying = false;
        public void Pause() => isPlaying = false;
    }

    /// <summary>Java calls do nothing off Android (the platform is never Android here): a Java object
    /// read from a field is a blank one, and each void call is recorded (Calls) so tests can see it.</summary>
    public class AndroidJavaObject : IDisposable
    {
        public static readonly List<string> Calls = new List<string>();
        public AndroidJavaObject(string className, params object[] args) { }
        public T Get<T>(string field) => GetStatic<T>(field);
        public T GetStatic<T>(string field) => typeof(T) == typeof(AndroidJavaObject) ? (T)(object)new AndroidJavaObject(field) : default;
        public T Call<T>(string method, params object[] args) => default;
        public void Call(string method, params object[] args) => Calls.Add(method);
        public T CallStatic<T>(string method, params object[] args) => default;
        public void CallStatic(string method, params object[] args) { }
        public void Dispose() { }
    }
    public class AndroidJavaClass : AndroidJavaObject { public AndroidJavaClass(string className) : base(className) { } }
    public delegate void AndroidJavaRunnable();
}
