// Stand-in of the Unity engine's web requests. file:// reads the file; http(s)://HOST/PATH is served
// from the folder named by CONTENT_ROOT (default: content/ beside the program). No request leaves
// the machine.
using System;
using System.IO;
using System.Text;

namespace UnityEngine.Networking
{
    public class UnityWebRequestAsyncOperation : AsyncOperation { }

    public class DownloadHandler
    {
        public byte[] data { get; internal set; }
        public string text => data == null ? null : Encoding.UTF8.GetString(data);
    }

    public class DownloadHandlerTexture : DownloadHandler
    {
        public Texture2D texture
        {
            get
            {
                var tex = new Texture2D(1, 1);
                return tex.LoadImage(data) ? tex : null;
            }
        }
        public static Texture2D GetContent(UnityWebRequest www) => (www.downloadHandler as DownloadHandlerTexture)?.texture;
    }

    public class UnityWebRequest : IDisposable
    {
        public string url { get; set; }
        public DownloadHandler downloadHandler { get; set; } = new DownloadHandler();
        public bool isHttpError { get; private set; }
        public bool isNetworkError { get; private set; }
        public bool isDone { get; private set; }
        public string error { get; private set; }

        public static UnityWebRequest Get(string uri) => new UnityWebRequest { url = uri };

        public static string ContentRoot
        {
            get
            {
                string r = Environment.GetEnvironmentVariable("CONTENT_ROOT");
                return string.IsNullOrEmpty(r) ? Path.Combine(AppContext.BaseDirectory, "content") : r;
            }
        }

        /// <summary>
        /// Finishes before it returns, so isDone and the result are already set; in Unity the
        /// request runs over later frames.
        /// </summary>
        public UnityWebRequestAsyncOperation SendWebRequest()
        {
            string path;
            if (url.StartsWith("file://")) path = url.Substring("file://".Length);
            else
            {
                int scheme = url.IndexOf("://", StringComparison.Ordinal);
                string rest = scheme < 0 ? url : url.Substring(scheme + 3);
                int slash = rest.IndexOf('/');
                string root = ContentRoot;
                if (!Directory.Exists(root)) { isNetworkError = true; error = "Cannot resolve destination host"; }
                path = Path.Combine(root, slash < 0 ? "" : Uri.UnescapeDataString(rest.Substring(slash + 1)));
            }
            if (!isNetworkError)
            {
                if (File.Exists(path)) { downloadHandler.data = File.ReadAllBytes(path); }
                else if (url.StartsWith("file://")) { isNetworkError = true; error = "Cannot connect to destination host"; }
                else { isHttpError = true; error = "HTTP/1.1 404 Not Found"; downloadHandler.data = new byte[0]; }
            }
            isDone = true;
            return new UnityWebRequestAsyncOperation();
        }

        public void Dispose() { }
    }

    public static class UnityWebRequestTexture
    {
        public static UnityWebRequest GetTexture(string uri) => GetTexture(uri, false);
        public static UnityWebRequest GetTexture(string uri, bool nonReadable) => new UnityWebRequest { url = uri, downloadHandler = new DownloadHandlerTexture() };
    }
}
