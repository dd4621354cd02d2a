using LitJson;
using System.Collections;
using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using UnityEngine;
using UnityEngine.Networking;
using DigitalColoring;

namespace DigitalColoring
{
    /// <summary>
    /// Keeps no fields of its own; all state lives in the files on disk, and coroutines are started
    /// through globalControl.
    /// </summary>
    public class HistoricalManager : BaseManager
    {
        public HistoricalManager(GlobalControl globalControl)
            : base(globalControl)
        {

        }

        public override void Awake()
        {
            base.Awake();
        }

        public override void Start()
        {
            base.Start();
        }

        public override void Update()
        {
            base.Update();
        }

        /// <summary>
        /// 保存历史记录_绘制历史物体
        /// </summary>
        /// <param name="textureInfoName"></param>
        /// 图片信息脚本名称
        public void SaveHistoricalObject(string textureInfoName, string json)
        {
            // The folder is part of the hashed string, so the same textureInfoName maps to
            // different file names in Json and Picture. Changing this path format would leave
            // every previously saved file unreachable.
            string fullPath = string.Format("{0}/Historical/Json/{1}", Application.persistentDataPath, textureInfoName);
            string md5 = GetMd5String(fullPath);

            string savePath = string.Format("{0}/Historical/Json/{1}", Application.persistentDataPath, md5);

            // The folder is created on the first save, because File.WriteAllText cannot create
            // missing directories. WriteAllText replaces any existing file, so saving again for
            // the same name overwrites the earlier record.
            if (!Directory.Exists(string.Format("{0}/Historical/Json/", Application.persistentDataPath)))
                Directory.CreateDirectory(string.Format("{0}/Historical/Json/", Application.persistentDataPath));

            File.WriteAllText(savePath, json);
        }

        /// <summary>
        /// 读取历史记录_绘制历史物体
        /// </summary>
        /// <param name="textureInfoName"></param>
        /// <param name="callBack"></param>
        public void LoadHistoricalObject(string textureInfoName, Action<string> callBack)
        {
            // Returns at once; callBack runs on a later frame, once the coroutine has finished.
            globalControl.StartCoroutine(LoadHistoricalObjectIEnumerator(textureInfoName, callBack));
        }

        /// <summary>
        /// 读取历史记录_绘制历史物体
        /// </summary>
        /// <param name="textureInfoName"></param>
        /// <param name="callBack"></param>
        public IEnumerator LoadHistoricalObjectIEnumerator(string textureInfoName, Action<string> callBack)
        {
            // Waits one frame first, so even a missing file is reported asynchronously and never
            // inside the caller's own call.
            yield return null;

            string fullName = string.Format("{0}/Historical/Json/{1}", Application.persistentDataPath, textureInfoName);
            string md5Name = GetMd5String(fullName);
            string md5FullName = string.Format("{0}/Historical/Json/{1}", Application.persistentDataPath, md5Name);

            if(!File.Exists(md5FullName))
            {
                // A missing file is reported as null, the same value as a failed read, so callers
                // cannot tell the two apart.
                callBack(null);
                yield break;
            }

            using UnityWebRequest www = UnityWebRequest.Get("file:///" + md5FullName);

            // Suspends until the local read completes; the using declaration disposes the request
            // whenever the coroutine ends.
            yield return www.SendWebRequest();

            if (www.isHttpError || www.isNetworkError)
            {
                Debug.LogError(www.error);
                callBack(null);
                yield break;
            }

            // Delivers the raw JSON text; parsing is left to the caller.
            callBack(www.downloadHandler.text);
        }

        /// <summary>
        /// 异步读取一组历史记录
        /// </summary>
        /// <param name="textureInfoNames"></param>
        /// <param name="callBack"></param>
        public void LoadAlbumAllTextureItemHistoricalObject(string[] textureInfoNames, Action<Dictionary<string,string>> callBack)
        {
            // callBack receives a single dictionary, only after every name has been tried.
            globalControl.StartCoroutine(LoadAlbumAllTextureItemHistoricalObjectIEnumerator(textureInfoNames, callBack));
        }

        private IEnumerator LoadAlbumAllTextureItemHistoricalObjectIEnumerator(string[] textureInfoNames, Action<Dictionary<string, string>> callBack)
        {
            yield return null;

            // Maps each requested name to its JSON text, or to null when the file is missing or
            // the read fails. Dictionary.Add throws on a repeated name, so the array must not
            // contain duplicates.
            Dictionary<string, string> dict_texHistorical = new Dictionary<string, string>();

            foreach (string name in textureInfoNames)
            {
                string fullName = string.Format("{0}/Historical/Json/{1}", Application.persistentDataPath, name);
                string md5Name = GetMd5String(fullName);
                string md5FullName = string.Format("{0}/Historical/Json/{1}", Application.persistentDataPath, md5Name);

                if (!File.Exists(md5FullName))
                {
                    dict_texHistorical.Add(name, null);
                    continue;
                }

                using UnityWebRequest www = UnityWebRequest.Get("file:///" + md5FullName);

                // Files are read one after another, each waiting for its own request, so the total
                // time grows with the number of names.
                yield return www.SendWebRequest();

                if (www.isHttpError || www.isNetworkError)
                {
                    Debug.LogError(www.error);
                    dict_texHistorical.Add(name,null);
                }
                else
                {
                    dict_texHistorical.Add(name, www.downloadHandler.text);
                }
            }

            // An empty array still produces a callback, with an empty dictionary, after two
            // frames.
            yield return null;

            callBack(dict_texHistorical);
        }

        /// <summary>
        /// 保存历史记录_历史绘图
        /// </summary>
        /// <param name="textureInfoName"></param>
        /// 图片信息脚本名称
        /// <param name="texture2D"></param>
        /// 图片
        public void SaveHistoricalColoring(string textureInfoName, Texture2D texture2D)
        {
            string fullPath = string.Format("{0}/Historical/Picture/{1}", Application.persistentDataPath, textureInfoName);
            string md5 = GetMd5String(fullPath);

            string savePath = string.Format("{0}/Historical/Picture/{1}", Application.persistentDataPath, md5);

            if (!Directory.Exists(string.Format("{0}/Historical/Picture/", Application.persistentDataPath)))
                Directory.CreateDirectory(string.Format("{0}/Historical/Picture/", Application.persistentDataPath));

            // Integer division halves each side and drops any odd pixel; for example, a 1025×801
            // source gives a 512×400 snapshot.
            int width = texture2D.width / 2;
            int height = texture2D.height / 2;
            Texture2D texture2D_Smaller = new Texture2D(width, height, TextureFormat.RGBA32, false);
            for (int j = 0; j < height; ++j)
            {
                for (int i = 0; i < width; ++i)
                {
                    // GetPixelBilinear takes normalized coordinates, so target pixel (i, j)
                    // samples the source at (i/width, j/height); with width 512, i = 256 reads u =
                    // 0.5. The source texture must be readable for this call to work.
                    Color color = texture2D.GetPixelBilinear((float)i / width, (float)j / height);
                    texture2D_Smaller.SetPixel(i, j, color);
                }
            }
                
            // Commits the SetPixel writes before the texture is encoded.
            texture2D_Smaller.Apply();

            File.WriteAllBytes(savePath, texture2D_Smaller.EncodeToPNG());

            // The smaller texture exists only for encoding, so it is destroyed right away to
            // release its memory; the caller's texture2D is not touched.
            UnityEngine.Object.Destroy(texture2D_Smaller);
        }

        /// <summary>
        /// 读取历史记录_历史绘图
        /// </summary>
        /// <param name="textureInfoName"></param>
        /// 图片信息脚本名称
        ///  <param name="callBack"></param>
        /// 图片
        public void LoadHistoricalColoring(string textureInfoName, Action<Texture2D> callBack)
        {
            globalControl.StartCoroutine(LoadHistoricalColoringIEnumerator(textureInfoName, callBack));
        }

        public IEnumerator LoadHistoricalColoringIEnumerator(string textureInfoName, Action<Texture2D> callBack)
        {
            yield return null;

            // Builds the path and hash exactly as SaveHistoricalColoring does, so it finds the PNG
            // written there.
            string fullName = string.Format("{0}/Historical/Picture/{1}", Application.persistentDataPath, textureInfoName);
            string md5Name = GetMd5String(fullName);
            string md5FullName = string.Format("{0}/Historical/Picture/{1}", Application.persistentDataPath, md5Name);

            if (!File.Exists(md5FullName))
            {
                callBack(null);
                yield break;
            }

            using UnityWebRequest www = UnityWebRequestTexture.GetTexture("file:///" + md5FullName);


            // UnityWebRequestTexture decodes the PNG into a new Texture2D instead of returning raw
            // bytes.
            yield return www.SendWebRequest();

            if (www.isHttpError || www.isNetworkError)
            {
                Debug.LogError(www.error);
                callBack(null);
                yield break;
            }

            // Each successful load hands the callback a newly created Texture2D.
            callBack(DownloadHandlerTexture.GetContent(www));

            yield return null;
        }

        /// <summary>
        /// Hashes the UTF-8 bytes of fullName with MD5 and writes each of the 16 bytes as two
        /// lowercase hex digits ("x2"). The result is a 32-character file name with no path
        /// separators, whatever textureInfoName contains.
        /// </summary>
        private string GetMd5String(string fullName)
        {
            using MD5 mD5 = MD5.Create();
            byte[] bytes = mD5.ComputeHash(Encoding.UTF8.GetBytes(fullName));
            StringBuilder stringBuilder = new StringBuilder();
            foreach (byte b in bytes)
            {
                stringBuilder.Append(b.ToString("x2"));
            }

            return stringBuilder.ToString();
        }

        /// <summary>
        /// 读取所有历史记录
        /// </summary>
        /// <param name="callBack"></param>
        /// 把所有历史记录的对象返回给外部
        public void LoadAllHistorical(Action<List<HistoricalObject>> callBack)
        {
            // callBack receives the list only after every file in the folder has been tried.
            globalControl.StartCoroutine(LoadAllHistoricalIEnumerator(callBack));
        }

        /// <summary>
        /// 读取所有历史记录
        /// </summary>
        /// <param name="callBack"></param>
        /// 把所有历史记录的对象返回给外部
        private IEnumerator LoadAllHistoricalIEnumerator(Action<List<HistoricalObject>> callBack)
        {
            // Defers the disk scan until the next fixed update.
            yield return new WaitForFixedUpdate();

            string path = string.Format("{0}/Historical/Json/", Application.persistentDataPath);

            // With no folder nothing has been saved yet, so the caller gets an empty list.
            if (!Directory.Exists(path))
            {
                callBack(new List<HistoricalObject>());
                yield break;
            }

            // Every file in the folder is treated as a history record, whatever its name.
            DirectoryInfo directoryInfo = new DirectoryInfo(path);
            List<HistoricalObject> list_Historical = new List<HistoricalObject>();
            foreach (FileInfo fileInfo in directoryInfo.GetFiles())
            {
                //发送网络请求来读取
                using UnityWebRequest www = UnityWebRequest.Get("file:///" + fileInfo.FullName);

                yield return www.SendWebRequest();

                if (www.isHttpError || www.isNetworkError)
                {
                    // A failed read is logged and skipped, so the list can hold fewer entries than
                    // there are files.
                    Debug.LogError(www.error);
                }
                else
                {
                    //返回Json文本
                    string json = www.downloadHandler.text;

                    //解析Json文本
                    HistoricalObject historicalObject = globalControl.ParseHistoricalObject(json);

                    // Entries follow the order GetFiles returns, which is not tied to when they
                    // were saved.
                    list_Historical.Add(historicalObject);
                }

            }

            callBack(list_Historical);
        }

        /// <summary>
        /// 删除某条历史记录
        /// </summary>
        /// <param name="textureInfoName"></param>
        public void DeleteHistoricalObject(string textureInfoName)
        {
            // Removes both the JSON record and the PNG snapshot, recomputing each hash from its
            // own folder path. A missing file is skipped, so deleting an unknown name does
            // nothing.
            string fullName = string.Format("{0}/Historical/Json/{1}", Application.persistentDataPath, textureInfoName);
            string md5Name = GetMd5String(fullName);
            string md5FullName = string.Format("{0}/Historical/Json/{1}", Application.persistentDataPath, md5Name);

            if (File.Exists(md5FullName))
                File.Delete(md5FullName);

            string pictureFullName = string.Format("{0}/Historical/Picture/{1}", Application.persistentDataPath, textureInfoName);
            string pictureMd5Name = GetMd5String(pictureFullName);
            string pictureMd5FullName = string.Format("{0}/Historical/Picture/{1}", Application.persistentDataPath, pictureMd5Name);

            if (File.Exists(pictureMd5FullName))
                File.Delete(pictureMd5FullName);
        }

        /// <summary>
        /// 判断是否有历史记录
        /// </summary>
        /// <param name="textureInfoName"></param>
        /// <returns></returns>
        public bool IsThereHistory(string textureInfoName)
        {
            // Only the JSON record counts; a PNG snapshot with no JSON record still gives false.
            string fullName = string.Format("{0}/Historical/Json/{1}", Application.persistentDataPath, textureInfoName);
            string md5Name = GetMd5String(fullName);
            string md5FullName = string.Format("{0}/Historical/Json/{1}", Application.persistentDataPath, md5Name);

            return File.Exists(md5FullName);
        }
    }
}
