/*
 * One tile in a grid of past coloring works, kept as a lightweight record of parent and position
 * so its GameObject exists only between TextureItemShow and TextureItemHide. Show spawns the
 * prefab and pins it to the parent's top-left corner. It then requests the line draft and the
 * saved coloring, whose callbacks fill the two raw images and set a loaded flag each, and it fills
 * the progress badge. A click proceeds only when both flags are set. It fetches texture info once
 * (regular JSON, or JSON plus SVG plus recolor PNG for pure-vector works), caches it, and raises
 * the static historicalTextureItemClick event. Hide clears images, listeners and flags so a later
 * Show starts fresh.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

namespace DigitalColoring
{
    public class HistoricalTextureItem
    {
        /// <summary>
        /// (0, 1) is the top-left corner; using it for both anchorMin and anchorMax makes
        /// anchoredPosition an offset from the parent's top-left.
        /// </summary>
        public static readonly Vector2 anchors = new Vector2(0f, 1f);
        public const int size = 500;//本身的大小
        public const int spacing = 20;//item之间的间距
        public const int padding = 30;

        /// <summary>
        /// Placement is fixed at construction; the same values are reapplied on every Show.
        /// </summary>
        public readonly Transform parent;//父物体
        public readonly Vector2 anchoredPosition;//锚点相对位置
        public readonly Vector3 localPosition;//本地坐标
        //RectTansform.localPosition 相对于锚点，如下：
        public readonly float rectXMin;//左边界
        public readonly float rectXMax;//右边界
        public readonly float rectYMin;//下边界
        public readonly float rectYMax;//上边界

        /// <summary>
        /// Static, so every tile shares one subscriber list; arguments are the texture info, the
        /// historical record, the line-draft texture and the coloring texture.
        /// </summary>
        public static Action<TextureInfo, HistoricalObject, Texture2D, Texture2D> historicalTextureItemClick;

        /// <summary>
        /// Null until the first successful load after a click; Hide does not clear it, so later
        /// clicks reuse it without downloading again.
        /// </summary>
        private TextureInfo textureInfo;
        private HistoricalObject historicalObject;

        private GameObject textureItemGameObject;

        /// <summary>
        /// isTextureItemShow guards against double spawn; the two load flags gate clicks and stop a
        /// late callback from overwriting an image.
        /// </summary>
        private bool isTextureItemShow;
        private bool isLineDarftLoaded;
        private bool isHistoricalColoringLoaded;

        public HistoricalTextureItem(HistoricalObject historicalObject, Transform parent, Vector2 anchoredPosition, Vector3 localPosition)
        {
            this.historicalObject = historicalObject;
            this.parent = parent;
            this.anchoredPosition = anchoredPosition;
            this.localPosition = localPosition;
            // Bounds are half the tile size on each side: 500 / 2 = 250, so the tile spans
            // -250..250 around its local position on both axes.
            rectXMin = -250;//左边界
            rectXMax = 250;//右边界
            rectYMin = -250;//下边界
            rectYMax = 250;//上边界
        }

        /// <summary>
        /// 历史颜色作品item显示
        /// </summary>
        public void TextureItemShow()
        {
            // A second Show while visible would spawn a duplicate tile, so it returns early.
            if (isTextureItemShow)
            {
                return;
            }
            isTextureItemShow = true;

            // Returns the GameObject that every later Find call on this tile works against.
            textureItemGameObject = GlobalControl.Instance.Spawn("SelectionPrefabs/item_Texture", parent);//生成预设体

            (textureItemGameObject.transform as RectTransform).sizeDelta = new Vector2(size, size);// 设置本身大小
            (textureItemGameObject.transform as RectTransform).anchorMin = anchors;//设置两个锚点在左上角
            (textureItemGameObject.transform as RectTransform).anchorMax = anchors;
            (textureItemGameObject.transform as RectTransform).anchoredPosition = anchoredPosition;//设置相对于其父物体锚点的相对位置

            // Removed again in Hide before UnSpawn, so a respawned object does not collect
            // duplicate click handlers.
            textureItemGameObject.GetComponent<Button>().onClick.AddListener(HistoricalTextureItemClick);

            //设置具体参数
            string lineDraftLocalFilePath = string.Format("Album/{0}/LineDraft/{1}", historicalObject.TextureInfoFolderName, historicalObject.TextureInfoName);
            string lineDraftWebFilePath = string.Format("https://assets.example/TextureInfoFolder_v2/{0}/LineDraft/{1}.png", historicalObject.TextureInfoFolderName, historicalObject.TextureInfoName);
            // The callback may run after this method returns or after Hide, which is why it checks
            // textureItemGameObject again.
            GlobalControl.Instance.LoadLineDarft(lineDraftLocalFilePath, lineDraftWebFilePath, LoadLineDarftCallBack);

            //设置历史颜色作品
            GlobalControl.Instance.LoadHistoricalColoring(historicalObject.TextureInfoName, LoadHistoricalColoringCallBack);

            // Must run after the spawn above, since it looks up children of textureItemGameObject.
            ShowColoringProgress();
        }

        /// <summary>
        /// 历史颜色作品item消失
        /// </summary>
        public void TextureItemHide()
        {
            // Makes Hide a no-op when called twice or before Show.
            if (textureItemGameObject == null || !isTextureItemShow)
            {
                return;
            }
            // Flags reset so the callbacks of the next Show assign their textures instead of being
            // skipped.
            isLineDarftLoaded = false;
            isHistoricalColoringLoaded = false;
            (textureItemGameObject.transform.Find("rawImg_LineDraft")).GetComponent<RawImage>().texture = null;
            (textureItemGameObject.transform.Find("rawImg_HistoricalColoring")).GetComponent<RawImage>().texture = null;
            // Listeners and textures are cleared before UnSpawn so the object carries nothing from
            // this tile if it is handed out again.
            textureItemGameObject.GetComponent<Button>().onClick.RemoveAllListeners();
            GlobalControl.Instance.UnSpawn(textureItemGameObject);
            textureItemGameObject = null;
            isTextureItemShow = false;
        }

        /// <summary>
        /// 设置线稿
        /// </summary>
        private void LoadLineDarftCallBack(string error, Texture2D texture2D)
        {
            // On error the flag stays false, so clicks on this tile remain blocked.
            if (!string.IsNullOrEmpty(error))
            {
                Debug.LogError(error);
                return;
            }
            // Skips when the tile is hidden or the image was already set during this showing.
            if (textureItemGameObject == null || isLineDarftLoaded)
            {
                return;
            }
            (textureItemGameObject.transform.Find("rawImg_LineDraft")).GetComponent<RawImage>().texture = texture2D;
            isLineDarftLoaded = true;
        }

        private void LoadHistoricalColoringCallBack(Texture2D texture2D)
        {
            if (textureItemGameObject == null || isHistoricalColoringLoaded)
            {
                return;
            }
            (textureItemGameObject.transform.Find("rawImg_LineDraft")).gameObject.SetActive(historicalObject.IsPureVector ? texture2D == null : true);

            (textureItemGameObject.transform.Find("rawImg_HistoricalColoring")).GetComponent<RawImage>().texture = texture2D;
            isHistoricalColoringLoaded = true;
        }

        private void ShowColoringProgress()
        {
            //添加进度显示
            (textureItemGameObject.transform.Find("img_ColoringProgressBg")).gameObject.SetActive(!string.IsNullOrEmpty(historicalObject.ColoringProgress));
            (textureItemGameObject.transform.Find("img_ColoringProgressBg/text_ColoringProgress")).GetComponent<Text>().text = historicalObject.ColoringProgress;
            (textureItemGameObject.transform.Find("img_ColoringProgressBg/img_ColoringProgress")).GetComponent<Image>().fillAmount = string.IsNullOrEmpty(historicalObject.ColoringProgress) ? 0.0f : float.Parse(historicalObject.ColoringProgress.Replace("%", string.Empty)) * 0.01f;
            (textureItemGameObject.transform.Find("img_ColoringProgressBg/img_Completed")).gameObject.SetActive("100%".Equals(historicalObject.ColoringProgress));
            (textureItemGameObject.transform.Find("img_NewIcon")).gameObject.SetActive(false);//暂时关闭NewIcon
        }

        private void HistoricalTextureItemClick()
        {
            // Both images must be present, because the event hands their textures on.
            if (!isLineDarftLoaded || historicalObject == null || !isHistoricalColoringLoaded)
            {
                return;
            }

            // A cached texture info raises the event at once without loading.
            if (textureInfo != null)
            {
                historicalTextureItemClick((textureInfo), historicalObject,
                    (Texture2D)((textureItemGameObject.transform.Find("rawImg_LineDraft")).GetComponent<RawImage>().texture),
                    (Texture2D)((textureItemGameObject.transform.Find("rawImg_HistoricalColoring")).GetComponent<RawImage>().texture));
            }
            else
            {
                // When the album dictionary has an entry for this texture and its pure-vector flag
                // differs, the record is updated first so the branch below picks the matching
                // loader.
                if (GlobalControl.Instance.GetAlbumDict().ContainsKey(historicalObject.AlbumName) && GlobalControl.Instance.GetAlbumDict()[historicalObject.AlbumName].Dict_TextureItem.ContainsKey(historicalObject.TextureInfoName) && GlobalControl.Instance.GetAlbumDict()[historicalObject.AlbumName].Dict_TextureItem[historicalObject.TextureInfoName].isPureVector != historicalObject.IsPureVector)
                {
                    historicalObject.SetIsPureVector(GlobalControl.Instance.GetAlbumDict()[historicalObject.AlbumName].Dict_TextureItem[historicalObject.TextureInfoName].isPureVector);
                }

                if (!historicalObject.IsPureVector)
                {
                    // Regular works load a zipped JSON, using a local path and a web path.
                    string localFilePath = string.Format("Album/{0}/Json/{1}", historicalObject.TextureInfoFolderName, historicalObject.TextureInfoName);
                    string webFilePath = string.Format("https://assets.example/TextureInfoFolder_v2/{0}/Json/{1}.zip", historicalObject.TextureInfoFolderName, historicalObject.TextureInfoName);
                    GlobalControl.Instance.LoadTextureInfo(localFilePath, webFilePath, (string error, string textureinfoJson) =>
                    {
                        if (!string.IsNullOrEmpty(error))
                        {
                            Debug.LogError(error);
                            return;
                        }
                        // The callback reads textureItemGameObject when it runs; if the tile was
                        // hidden during the download, the texture info is kept and the click dropped.
                        textureInfo = GlobalControl.Instance.ParseTextureInfo(textureinfoJson);
                        if (textureItemGameObject == null)
                            return;
                        historicalTextureItemClick((textureInfo), historicalObject,
                            (Texture2D)((textureItemGameObject.transform.Find("rawImg_LineDraft")).GetComponent<RawImage>().texture),
                            (Texture2D)((textureItemGameObject.transform.Find("rawImg_HistoricalColoring")).GetComponent<RawImage>().texture));
                    });
                }
                else
                {
                    // Pure-vector works need three web resources: zipped JSON, zipped SVG and a
                    // recolor PNG.
                    string webJsonFilePath = string.Format("https://assets.example/TextureInfoFolder_v2/{0}/Json/{1}.zip", historicalObject.TextureInfoFolderName, historicalObject.TextureInfoName);
                    string webSVGFilePath = string.Format("https://assets.example/TextureInfoFolder_v2/{0}/SVG/{1}.zip", historicalObject.TextureInfoFolderName, historicalObject.TextureInfoName);
                    string webRecolorPngPath = string.Format("https://assets.example/TextureInfoFolder_v2/{0}/Recolor/{1}.png", historicalObject.TextureInfoFolderName, historicalObject.TextureInfoName);
                    GlobalControl.Instance.LoadPureVectorTextureInfo(webJsonFilePath, webSVGFilePath, webRecolorPngPath, (string error, string json, string svgtext, byte[] recolorPng) =>
                       {
                           if (!string.IsNullOrEmpty(error))
                           {
                               Debug.LogError(error);
                               return;
                           }
                           // Built directly from the three downloads with the pure-vector flag set
                           // to true, rather than parsed like the regular branch.
                           textureInfo = new TextureInfo(historicalObject.TextureInfoName, json, svgtext, recolorPng, true);
                           // As in the regular branch, the info stays cached but the click is
                           // dropped if the tile was hidden meanwhile.
                           if (textureItemGameObject == null)
                               return;
                           historicalTextureItemClick((textureInfo), historicalObject,
                               (Texture2D)((textureItemGameObject.transform.Find("rawImg_LineDraft")).GetComponent<RawImage>().texture),
                               (Texture2D)((textureItemGameObject.transform.Find("rawImg_HistoricalColoring")).GetComponent<RawImage>().texture));
                       });
                }
            }
        }
    }
}
