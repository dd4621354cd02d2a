using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using DigitalColoring;
using System;
using System.Text;
using System.IO;
using System.Security.Cryptography;
using ICSharpCode.SharpZipLib.Zip;
using UnityEngine.Networking;
using System.IO.Compression;

namespace DigitalColoring
{
    public class ResourceLoaderManager : BaseManager
    {
        public ResourceLoaderManager(GlobalControl globalControl) : base(globalControl)
        {
        }

        public override void Awake() {
            base.Awake();
        }
        public override void Start() {
            base.Start();
        }
        public override void Update() {
            base.Update();
        }

        public void LoadServerAlbumData(string path, Action<string, string> callBack)
        {
            // The coroutine runs on globalControl; this call returns at once and the result
            // arrives later through callBack.
            globalControl.StartCoroutine(LoadServerAlbumDataIEnumerator(path, callBack));
        }

        public IEnumerator LoadServerAlbumDataIEnumerator(string path, Action<string, string> callBack)
        {
            // Waits one frame before sending, so the callback never runs inside the call that
            // started the load.
            yield return null;
            using UnityWebRequest www = UnityWebRequest.Get(path);
            // The coroutine resumes when the request finishes, whether it succeeds or fails.
            yield return www.SendWebRequest();
            // On an HTTP or network error the callback gets the error, as the other loaders do.
            if (www.isHttpError || www.isNetworkError)
            {
                callBack.Invoke(www.error, null);
            }
            else
            {
                // On success the response body is passed as text with a null error.
                callBack.Invoke(null, www.downloadHandler.text);
            }
        }

        public void LoadServerTextureItem(string path, Action<string, string> callBack)
        {
            globalControl.StartCoroutine(LoadServerTextureItemIEnumerator(path, callBack));
        }

        public IEnumerator LoadServerTextureItemIEnumerator(string path, Action<string, string> callBack)
        {
            // Same flow as LoadServerAlbumDataIEnumerator: no cache, the text body on success, the
            // error string otherwise.
            yield return null;
            using UnityWebRequest www = UnityWebRequest.Get(path);
            yield return www.SendWebRequest();
            if (www.isHttpError || www.isNetworkError)
            {
                callBack.Invoke(www.error, null);
            }
            else
            {
                callBack.Invoke(null, www.downloadHandler.text);
            }
        }

        /// <summary>
        /// 加载纹理信息
        /// </summary>
        public void LoadTextureInfo(string path_local, string path_Server, Action<string, string> callBack)
        {
            globalControl.StartCoroutine(LoadTextureInfoIEnumerator(path_local, path_Server, callBack));
        }
        private IEnumerator LoadTextureInfoIEnumerator(string path_local, string path_Server, Action<string, string> callBack)
        {
            // The cache file name is the 32-character lowercase hex MD5 of the server URL, so the
            // same URL always maps to the same file.
            string md5Str = GetMd5String(path_Server);
            string cachePath = Application.persistentDataPath + "/Cache/";
            if (System.IO.File.Exists(System.IO.Path.Combine(cachePath, md5Str)))
            {
                string filePath = "file:///" + System.IO.Path.Combine(cachePath, md5Str);
                using UnityWebRequest www = UnityWebRequest.Get(filePath);
                yield return www.SendWebRequest();
                if (www.isHttpError || www.isNetworkError)
                {
                    // On failure the callback gets both the error and whatever text the handler
                    // holds.
                    callBack.Invoke(www.error, www.downloadHandler.text);
                }
                else
                {
                    callBack.Invoke(null, www.downloadHandler.text);
                }
            }
            else
            {
                using UnityWebRequest www = UnityWebRequest.Get(path_Server);
                yield return www.SendWebRequest();
                if (www.isHttpError || www.isNetworkError)
                {
                    // On a download error the zip is not parsed and nothing is cached.
                    callBack.Invoke(www.error, www.downloadHandler.text);
                }
                else
                {
                    // The download is a zip archive held in memory; GetNextEntry positions the
                    // stream at the first entry, and only that entry is read.
                    ZipInputStream zipInputStream = new ZipInputStream(new System.IO.MemoryStream(www.downloadHandler.data));
                    ZipEntry entry = zipInputStream.GetNextEntry();
                    // An archive with no entries is reported as a failure instead of producing
                    // empty JSON.
                    if (entry == null)
                    {
                        callBack.Invoke("Unzip the zip file failed.", null);
                        yield break;
                    }
                    List<byte> tempBytesList = new List<byte>();
                    try
                    {
                        // Reads in 1024-byte chunks until Read returns 0 at the end of the entry;
                        // a 2500-byte entry takes reads of 1024, 1024 and 452, then 0.
                        byte[] readBytes = new byte[1024];
                        while (true)
                        {
                            int len = zipInputStream.Read(readBytes, 0, readBytes.Length);
                            if (len > 0)
                            {
                                for (int j = 0; j < len; j++)
                                {
                                    tempBytesList.Add(readBytes[j]);
                                }
                            }
                            else
                            {
                                break;
                            }
                        }
                    }
                    catch (System.Exception e)
                    {
                        // Any exception while inflating ends the coroutine with the exception text
                        // in the error, and nothing is cached.
                        callBack.Invoke("Unzip the zip file failed:" + e.ToString(), null);
                        yield break;
                    }
                    // An entry that inflates to zero bytes is also treated as a failure.
                    if (tempBytesList.Count <= 0)
                    {
                        callBack.Invoke("Unzip the zip file failed.", null);
                        yield break;
                    }
                    zipInputStream.Close();
                    byte[] dataBytes = tempBytesList.ToArray();
                    string json = Encoding.UTF8.GetString(dataBytes, 0, dataBytes.Length);
                    // The callback runs before the cache file is written, and the one-frame yield
                    // after it delays the write; if the write throws, the caller already has the
                    // data.
                    callBack.Invoke(null, json);
                    yield return null;
                    // The cache folder is created on the first write; WriteAllText replaces any
                    // existing file with the same name.
                    if (!System.IO.Directory.Exists(cachePath))
                    {
                        System.IO.Directory.CreateDirectory(cachePath);
                    }
                    System.IO.File.WriteAllText(System.IO.Path.Combine(cachePath, md5Str), json);
                }
            }
        }

        /// <summary>
        /// 加载着色信息
        /// </summary>
        public void LoadColorfulTextureInfo(string path_json, string path_colorful, Action<string, string, byte[]> callBack)
        {
            // The coroutine reports an error, the JSON text and the coloring image bytes.
            globalControl.StartCoroutine(LoadColorfulTextureInfoIEnumerator(path_json, path_colorful, callBack));
        }
        private IEnumerator LoadColorfulTextureInfoIEnumerator(string path_json, string path_colorful, Action<string, string, byte[]> callBack)
        {
            // Two one-frame yields come before any work, so the callback cannot fire inside the
            // starting call.
            yield return null;
            string md5Str = GetMd5String(path_json);
            string cachePath = Application.persistentDataPath + "/Cache/";

            yield return null;

            // json is filled from the cache or from the unzipped download; every path that leaves
            // it unset ends the coroutine first.
            string json;
            if (System.IO.File.Exists(System.IO.Path.Combine(cachePath, md5Str)))
            {
                string filePath = "file:///" + System.IO.Path.Combine(cachePath, md5Str);
                using UnityWebRequest www = UnityWebRequest.Get(filePath);
                yield return www.SendWebRequest();
                if (www.isHttpError || www.isNetworkError)
                {
                    // A failed cache read ends the coroutine, and the second file is not
                    // attempted.
                    callBack.Invoke(www.error, null, null);
                    yield break;
                }
                else
                {
                    json = www.downloadHandler.text;
                }
            }
            else
            {
                using UnityWebRequest www = UnityWebRequest.Get(path_json);
                yield return www.SendWebRequest();
                if (www.isHttpError || www.isNetworkError)
                {
                    callBack.Invoke(www.error, null, null);
                    yield break;
                }
                else
                {
                    // The JSON download is unzipped as in LoadTextureInfoIEnumerator: first entry
                    // only, read in 1024-byte chunks, decoded as UTF-8.
                    ZipInputStream zipInputStream = new ZipInputStream(new System.IO.MemoryStream(www.downloadHandler.data));
                    ZipEntry entry = zipInputStream.GetNextEntry();
                    if (entry == null)
                    {
                        callBack.Invoke("Unzip the zip file failed.", null, null);
                        yield break;
                    }
                    List<byte> tempBytesList = new List<byte>();
                    try
                    {
                        byte[] readBytes = new byte[1024];
                        while (true)
                        {
                            int len = zipInputStream.Read(readBytes, 0, readBytes.Length);
                            if (len > 0)
                            {
                                for (int j = 0; j < len; j++)
                                {
                                    tempBytesList.Add(readBytes[j]);
                                }
                            }
                            else
                            {
                                break;
                            }
                        }
                    }
                    catch (System.Exception e)
                    {
                        callBack.Invoke("Unzip the zip file failed:" + e.ToString(), null, null);
                        yield break;
                    }
                    if (tempBytesList.Count <= 0)
                    {
                        callBack.Invoke("Unzip the zip file failed.", null, null);
                        yield break;
                    }
                    zipInputStream.Close();
                    byte[] dataBytes = tempBytesList.ToArray();
                    json = Encoding.UTF8.GetString(dataBytes, 0, dataBytes.Length);
                    //保存文件
                    if (!System.IO.Directory.Exists(cachePath))
                    {
                        System.IO.Directory.CreateDirectory(cachePath);
                    }
                    // Unlike LoadTextureInfo, the JSON is cached before any callback, and the
                    // callback runs only after the second file has also loaded.
                    System.IO.File.WriteAllText(System.IO.Path.Combine(cachePath, md5Str), json);
                }
            }

            yield return null;
            // The second file has its own cache entry, named by the MD5 of its own URL.
            string colorfulMd5Str = GetMd5String(path_colorful);

            if (System.IO.File.Exists(System.IO.Path.Combine(cachePath, colorfulMd5Str)))
            {
                string filePath = "file:///" + System.IO.Path.Combine(cachePath, colorfulMd5Str);
                using UnityWebRequest www = UnityWebRequest.Get(filePath);
                yield return www.SendWebRequest();
                if (www.isHttpError || www.isNetworkError)
                {
                    // A failed cache read of the second file passes the plain error, with no
                    // prefix.
                    callBack.Invoke(www.error, null, null);
                }
                else
                {
                    // Success needs both files: the callback gets the JSON from the first step and
                    // the raw bytes of the second.
                    callBack.Invoke(null, json, www.downloadHandler.data);
                }
            }
            else
            {
                using UnityWebRequest www = UnityWebRequest.Get(path_colorful);
                yield return www.SendWebRequest();
                if (www.isHttpError || www.isNetworkError)
                {
                    // Download errors for this file are prefixed with 'recolorpng', which sets
                    // them apart from errors of the JSON step.
                    callBack.Invoke("recolorpng" + www.error, null, null);
                }
                else
                {
                    //保存文件
                    if (!System.IO.Directory.Exists(cachePath))
                    {
                        System.IO.Directory.CreateDirectory(cachePath);
                    }
                    // The raw downloaded bytes are written with no unzip step, and they are cached
                    // before the callback runs.
                    System.IO.File.WriteAllBytes(System.IO.Path.Combine(cachePath, colorfulMd5Str), www.downloadHandler.data);

                    callBack.Invoke(null, json, www.downloadHandler.data);
                }
            }
        }

        /// <summary>
        /// 纯矢量图
        /// </summary>
        public void LoadPureVectorTextureInfo(string path_json, string path_svg, string path_recolor, Action<string, string, string, byte[]> callBack)
        {
            // The coroutine reports an error, the JSON text, the SVG text and the recolor image
            // bytes, loaded in that order.
            globalControl.StartCoroutine(LoadPureVectorTextureInfoIEnumerator(path_json, path_svg, path_recolor, callBack));
        }
        private IEnumerator LoadPureVectorTextureInfoIEnumerator(string path_json, string path_svg, string path_recolor, Action<string, string, string, byte[]> callBack)
        {
            yield return null;
            string md5Str = GetMd5String(path_json);
            string cachePath = Application.persistentDataPath + "/Cache/";
            string json;
            if (System.IO.File.Exists(System.IO.Path.Combine(cachePath, md5Str)))
            {
                string filePath = "file:///" + System.IO.Path.Combine(cachePath, md5Str);
                using UnityWebRequest www = UnityWebRequest.Get(filePath);
                yield return www.SendWebRequest();
                if (www.isHttpError || www.isNetworkError)
                {
                    callBack.Invoke(www.error, null, null, null);
                    yield break;
                }
                else
                {
                    json = www.downloadHandler.text;
                }
            }
            else
            {
                using UnityWebRequest www = UnityWebRequest.Get(path_json);
                yield return www.SendWebRequest();
                if (www.isHttpError || www.isNetworkError)
                {
                    callBack.Invoke(www.error, null, null, null);
                    yield break;
                }
                else
                {
                    ZipInputStream zipInputStream = new ZipInputStream(new System.IO.MemoryStream(www.downloadHandler.data));
                    ZipEntry entry = zipInputStream.GetNextEntry();
                    if (entry == null)
                    {
                        callBack.Invoke("Unzip the zip file failed.", null, null, null);
                        yield break;
                    }
                    List<byte> tempBytesList = new List<byte>();
                    try
                    {
                        byte[] readBytes = new byte[1024];
                        while (true)
                        {
                            int len = zipInputStream.Read(readBytes, 0, readBytes.Length);
                            if (len > 0)
                            {
                                for (int j = 0; j < len; j++)
                                {
                                    tempBytesList.Add(readBytes[j]);
                                }
                            }
                            else
                            {
                                break;
                            }
                        }
                    }
                    catch (System.Exception e)
                    {
                        callBack.Invoke("Unzip the zip file failed:" + e.ToString(), null, null, null);
                        yield break;
                    }
                    if (tempBytesList.Count <= 0)
                    {
                        callBack.Invoke("Unzip the zip file failed.", null, null, null);
                        yield break;
                    }
                    zipInputStream.Close();
                    byte[] dataBytes = tempBytesList.ToArray();
                    json = Encoding.UTF8.GetString(dataBytes, 0, dataBytes.Length);
                    //保存文件
                    if (!System.IO.Directory.Exists(cachePath))
                    {
                        System.IO.Directory.CreateDirectory(cachePath);
                    }
                    System.IO.File.WriteAllText(System.IO.Path.Combine(cachePath, md5Str), json);
                }
            }

            yield return null;
            // The SVG step follows the JSON step exactly: a cache lookup by URL hash, otherwise a
            // download, the first zip entry unzipped, UTF-8 decoding, and the text cached.
            string svgMd5Str = GetMd5String(path_svg);

            string svgtext;
            if (System.IO.File.Exists(System.IO.Path.Combine(cachePath, svgMd5Str)))
            {
                string filePath = "file:///" + System.IO.Path.Combine(cachePath, svgMd5Str);
                using UnityWebRequest www = UnityWebRequest.Get(filePath);
                yield return www.SendWebRequest();
                if (www.isHttpError || www.isNetworkError)
                {
                    callBack.Invoke(www.error, null, null, null);
                    yield break;
                }
                else
                {
                    svgtext = www.downloadHandler.text;
                }
            }
            else
            {
                using UnityWebRequest www = UnityWebRequest.Get(path_svg);
                yield return www.SendWebRequest();
                if (www.isHttpError || www.isNetworkError)
                {
                    callBack.Invoke(www.error, null, null, null);
                    yield break;
                }
                else
                {
                    ZipInputStream zipInputStream = new ZipInputStream(new System.IO.MemoryStream(www.downloadHandler.data));
                    ZipEntry entry = zipInputStream.GetNextEntry();
                    if (entry == null)
                    {
                        callBack.Invoke("Unzip the zip file failed.", null, null, null);
                        yield break;
                    }
                    List<byte> tempBytesList = new List<byte>();
                    try
                    {
                        byte[] readBytes = new byte[1024];
                        while (true)
                        {
                            int len = zipInputStream.Read(readBytes, 0, readBytes.Length);
                            if (len > 0)
                            {
                                for (int j = 0; j < len; j++)
                                {
                                    tempBytesList.Add(readBytes[j]);
                                }
                            }
                            else
                            {
                                break;
                            }
                        }
                    }
                    catch (System.Exception e)
                    {
                        callBack.Invoke("Unzip the zip file failed:" + e.ToString(), null, null, null);
                        yield break;
                    }
                    if (tempBytesList.Count <= 0)
                    {
                        callBack.Invoke("Unzip the zip file failed.", null, null, null);
                        yield break;
                    }
                    zipInputStream.Close();
                    byte[] dataBytes = tempBytesList.ToArray();
                    svgtext = Encoding.UTF8.GetString(dataBytes, 0, dataBytes.Length);
                    //保存文件
                    if (!System.IO.Directory.Exists(cachePath))
                    {
                        System.IO.Directory.CreateDirectory(cachePath);
                    }
                    System.IO.File.WriteAllText(System.IO.Path.Combine(cachePath, svgMd5Str), svgtext);
                }
            }

            yield return null;
            // The last file is handled like the coloring image in LoadColorfulTextureInfo: raw
            // bytes, cached on download, with 'recolorpng' prefixing download errors.
            string recolorMd5Str = GetMd5String(path_recolor);

            if (System.IO.File.Exists(System.IO.Path.Combine(cachePath, recolorMd5Str)))
            {
                string filePath = "file:///" + System.IO.Path.Combine(cachePath, recolorMd5Str);
                using UnityWebRequest www = UnityWebRequest.Get(filePath);
                yield return www.SendWebRequest();
                if (www.isHttpError || www.isNetworkError)
                {
                    callBack.Invoke(www.error, null, null, null);
                }
                else
                {
                    // Only at this point, after all three parts have loaded, does the callback
                    // receive data.
                    callBack.Invoke(null, json, svgtext, www.downloadHandler.data);
                }
            }
            else
            {
                using UnityWebRequest www = UnityWebRequest.Get(path_recolor);
                yield return www.SendWebRequest();
                if (www.isHttpError || www.isNetworkError)
                {
                    callBack.Invoke("recolorpng" + www.error, null, null, null);
                }
                else
                {
                    //保存文件
                    if (!System.IO.Directory.Exists(cachePath))
                    {
                        System.IO.Directory.CreateDirectory(cachePath);
                    }
                    System.IO.File.WriteAllBytes(System.IO.Path.Combine(cachePath, recolorMd5Str), www.downloadHandler.data);

                    callBack.Invoke(null, json, svgtext, www.downloadHandler.data);
                }
            }
        }

        public void LoadTexture2D(string path_local, string path_Server, Action<string, Texture2D> callBack)
        {
            // The coroutine reports an error and the decoded texture.
            globalControl.StartCoroutine(LoadTexture2DIEnumerator(path_local, path_Server, callBack));
        }

        /// <summary>
        /// 加载Texture2D
        /// </summary>
        public IEnumerator LoadTexture2DIEnumerator(string path_local, string path_Server, Action<string, Texture2D> callBack)
        {
            yield return null;
            string md5Str = GetMd5String(path_Server);
            string cachePath = Application.persistentDataPath + "/Cache/";

            yield return null;
            if (System.IO.File.Exists(System.IO.Path.Combine(cachePath, md5Str)))
            {
                string filePath = "file:///" + System.IO.Path.Combine(cachePath, md5Str);
                using UnityWebRequest www = UnityWebRequestTexture.GetTexture(filePath, true);
                yield return www.SendWebRequest();
                if (www.isHttpError || www.isNetworkError)
                {
                    // A failed read of a cached file is reported as an error; the server copy is
                    // not tried in its place.
                    callBack.Invoke(www.error, null);
                    yield break;
                }
                else
                {
                    // DownloadHandlerTexture.GetContent returns the decoded texture, and a cached
                    // file is decoded the same way as a download.
                    callBack.Invoke(null, DownloadHandlerTexture.GetContent(www));
                }
                yield return null;
            }
            else
            {
                using UnityWebRequest www = UnityWebRequestTexture.GetTexture(path_Server, true);
                yield return www.SendWebRequest();
                if (www.isHttpError || www.isNetworkError)
                {
                    callBack.Invoke(www.error, null);
                    yield break;
                }
                else
                {
                    // The callback runs first, then a one-frame wait, and then the raw image
                    // bytes, not the decoded texture, are written to the cache.
                    callBack.Invoke(null, DownloadHandlerTexture.GetContent(www));
                    yield return null;
                    //保存文件
                    if (!System.IO.Directory.Exists(cachePath))
                    {
                        System.IO.Directory.CreateDirectory(cachePath);
                    }
                    System.IO.File.WriteAllBytes(System.IO.Path.Combine(cachePath, md5Str), www.downloadHandler.data);
                    yield return null;
                }
            }
        }

        /// <summary>
        /// Hashes the UTF-8 bytes of the string with MD5 and writes each of the 16 bytes as two
        /// lowercase hex digits, giving 32 characters; in this file the result is used only as a
        /// cache file name.
        /// </summary>
        private string GetMd5String(string fullName) {
            using MD5 md5Hash = MD5.Create();
            byte[] hashBytes = md5Hash.ComputeHash(Encoding.UTF8.GetBytes(fullName));
            StringBuilder sb = new StringBuilder();
            for (int i = 0; i < hashBytes.Length; i++)
            {
                sb.Append(hashBytes[i].ToString("x2"));
            }
            return sb.ToString();
        }
    }
}
