/*
 * Shows the screen reached after a picture is finished, in one of three sub-panels: a replay of
 * the player's coloring, a view of an unfinished puzzle, or a view of a finished puzzle. OnEnter
 * picks the sub-panel from the runtime type of the current game item. For a coloring item,
 * DisplayProcess prepares raster textures or vector meshes, and a coroutine then repaints each
 * saved part in turn; StopDisplayProcess does the same work in one step when the player leaves,
 * saves, shares or continues. The flag isDisplayed links that replay to the save and share
 * coroutines, which wait on it before reading screen pixels. Saving writes a PNG to storage, and
 * sharing captures the picture under an overlay and passes the file to an Android share chooser.
 */
using System.IO;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using UnityEngine.SocialPlatforms;
using UnityEngine.Networking;
using Unity.VectorGraphics;
using Random = UnityEngine.Random;
using Application = UnityEngine.Application;

namespace DigitalColoring
{
    /// <summary>
    /// Which of curTextureItem and curPuzzleItem is set decides the branch taken in
    /// ShowPuzzleDonePanel, PuzzleDoneAnimationEvent, SaveAsPicture and Share, and curTextureItem
    /// is checked first in each of them.
    /// </summary>
    public class CompletedPanel : BasePanel
    {
        #region Normal
        private Transform panel_normal;
        private Transform panel_normal_picture;
        /// <summary>
        /// Template MeshFilter for vector pictures. It stays at index 0 of list_meshFilter and is
        /// cloned when more meshes are needed.
        /// </summary>
        private MeshFilter meshFilter_lineDraft;
        /// <summary>
        /// Holds one MeshFilter per entry of List_PureVectorGeometrys, at the same index.
        /// HideNormalPanel shrinks it back to the template alone.
        /// </summary>
        private List<MeshFilter> list_meshFilter;
        /// <summary>
        /// Holds the RGBA32 bytes of the coloring layer for raster pictures, four per pixel. The
        /// replay and StopDisplayProcess write into it, and after each change the whole buffer is
        /// uploaded into the visible texture.
        /// </summary>
        private byte[] pixels_coloring;
        /// <summary>
        /// Handle of the running replay, kept so StopDisplayProcess can stop it; it is null when no
        /// replay runs.
        /// </summary>
        private Coroutine DisplayProcessCoroutine;
        #endregion

        #region PuzzleUndone
        private Transform panel_puzzle_undone;
        private Transform panel_puzzle_undone_picture;
        #endregion

        #region PuzzleDone
        private Transform panel_puzzle_done;
        private Transform panel_puzzle_done_picture;
        #endregion

        private BaseItem curBaseItem;
        private TextureItem curTextureItem;
        private PuzzleItem curPuzzleItem;

        #region GamePanelCanvas
        /// <summary>
        /// Overlay under the separate GamePanelCanvas. It is active only while Share lays it over
        /// the picture and captures the screen.
        /// </summary>
        private GameObject gamePanelCanvas_completedPanel;
        private RectTransform gamePanelCanvas_completedPanel_picture;
        #endregion

        public override void Awake()
        {
            base.Awake();

            #region Normal
            // Every child node is looked up by its path under this panel. A missing node makes
            // Find return null, and the call that follows then throws.
            panel_normal = transform.Find("panel_normal");
            panel_normal_picture = panel_normal.Find("picture");
            meshFilter_lineDraft = panel_normal_picture.Find("mask/container_meshFilter_lineDraft/meshFilter_lineDraft").GetComponent<MeshFilter>();
            // The list starts with the template alone; DisplayProcess adds clones to it.
            list_meshFilter = new List<MeshFilter>
            {
                meshFilter_lineDraft
            };
            #endregion

            #region PuzzleUndone
            panel_puzzle_undone = transform.Find("panel_puzzle_undone");
            panel_puzzle_undone_picture = panel_puzzle_undone.Find("picture");
            #endregion

            #region PuzzleDone
            panel_puzzle_done = transform.Find("panel_puzzle_done");
            panel_puzzle_done_picture = panel_puzzle_done.Find("picture");
            #endregion

            #region GamePanelCanvas
            // Found by name in the scene, so a GamePanelCanvas with a CompletedPanel child must
            // exist when this panel wakes.
            gamePanelCanvas_completedPanel = GameObject.Find("GamePanelCanvas").transform.Find("CompletedPanel").gameObject;
            gamePanelCanvas_completedPanel_picture = gamePanelCanvas_completedPanel.transform.Find("picture") as RectTransform;
            // Only one of the two info nodes is shown, chosen by whether the app identifier
            // contains "obdevel". They appear on the shared image.
            gamePanelCanvas_completedPanel_picture.Find("mask/node_info").gameObject.SetActive(!Application.identifier.Contains("obdevel"));
            gamePanelCanvas_completedPanel_picture.Find("mask/node_info1").gameObject.SetActive(Application.identifier.Contains("obdevel"));
            #endregion

            // Save captures the mask node, which is the picture area. Share also passes the
            // picture node so the overlay can be laid out to match it.
            panel_normal.Find("tapBar/btn_saveAsPicture").GetComponent<Button>().onClick.AddListener(() => { SaveAsPicture(panel_normal_picture.Find("mask") as RectTransform); });
            panel_normal.Find("tapBar/btn_share").GetComponent<Button>().onClick.AddListener(() => { Share(panel_normal_picture.Find("mask") as RectTransform, panel_normal_picture as RectTransform); });
            panel_normal.Find("tapBar/btn_continue").GetComponent<Button>().onClick.AddListener(Continue);
            panel_normal.Find("tapBar/btn_goBack").GetComponent<Button>().onClick.AddListener(GoBack);

            // The unfinished-puzzle view offers only back and next, so it has no save or share
            // handlers.
            panel_puzzle_undone.Find("tapBar/btn_goBack").GetComponent<Button>().onClick.AddListener(GoBack);
            panel_puzzle_undone.Find("tapBar/btn_next").GetComponent<Button>().onClick.AddListener(NextPuzzle);

            panel_puzzle_done.Find("tapBar/btn_saveAsPicture").GetComponent<Button>().onClick.AddListener(() => { SaveAsPicture(panel_puzzle_done_picture.Find("mask") as RectTransform); });
            panel_puzzle_done.Find("tapBar/btn_share").GetComponent<Button>().onClick.AddListener(() => { Share(panel_puzzle_done_picture.Find("mask") as RectTransform, panel_puzzle_done_picture as RectTransform); });
            panel_puzzle_done.Find("tapBar/btn_goBack").GetComponent<Button>().onClick.AddListener(GoBack);
        }

        public override void Start()
        {
            base.Start();

            // Through these messages other code can close this panel or jump straight to the
            // finished-puzzle view.
            globalControl.AddListener(MethodName.CompletedPanelGoBack, CompletedPanelGoBack);
            globalControl.AddListener(MethodName.DirectJumpPuzzleDonePanel, DirectJumpPuzzleDonePanel);
        }

        public override void Update()
        {
            base.Update();
        }

        public override void OnEnter()
        {
            base.OnEnter();

            // For one particular application identifier, the banner appears with a one-in-two
            // chance on each entry; every other build shows it each time.
            if (Application.identifier.Equals("com.caltevel.digitalcoloring.haiwai"))
            {//国际服
                float probability = Random.Range(0.0f, 1.0f);//生成0.0到1.0之间的随机浮点数
                if (probability < 0.5f)
                {//有50%的概率实现
                    globalControl.AddBannerAds();
                }
            }
            else
            {
                globalControl.AddBannerAds();
            }


            // The current item's runtime type picks the sub-panel. A TextureItem gets the coloring
            // replay, and a PuzzleItem goes straight to the finished-puzzle view. For any other
            // type, or null, neither sub-panel is shown.
            if (globalControl.GetCurrentGameTextureItem() is TextureItem)
            {
                curTextureItem = globalControl.GetCurrentGameTextureItem() as TextureItem;
                ShowNormalPanel();
            }
            else if (globalControl.GetCurrentGameTextureItem() is PuzzleItem)
            {
                curPuzzleItem = globalControl.GetCurrentGameTextureItem() as PuzzleItem;
                ShowPuzzleDonePanel();
            }
        }

        public override void OnPause()
        {
            base.OnPause();

            // The banner is removed while another panel covers this one. OnResume adds it again
            // under the same rule as OnEnter.
            globalControl.RemoveBannerAds();
        }

        public override void OnResume()
        {
            base.OnResume();

            if (Application.identifier.Equals("com.caltevel.digitalcoloring.haiwai"))
            {//国际服
                float probability = Random.Range(0.0f, 1.0f);//生成0.0到1.0之间的随机浮点数
                if (probability < 0.5f)
                {//有50%的概率实现
                    globalControl.AddBannerAds();
                }
            }
            else
            {
                globalControl.AddBannerAds();
            }
        }

        public override void OnExit()
        {
            base.OnExit();

            globalControl.RemoveBannerAds();
        }

        public override void RecyclingResources()
        {
            base.RecyclingResources();

            // Both item references and the coloring buffer are released before the game field is
            // cleared and unused assets are unloaded.
            curTextureItem = null;
            curPuzzleItem = null;

            pixels_coloring = null;

            globalControl.GameFieldManagerClear();
            Resources.UnloadUnusedAssets();
        }

        public override void GoBack()
        {
            base.GoBack();

            // base.GoBack still runs first, but when the panel is invisible or does not block
            // raycasts, the request stops here and no panel is popped.
            if (canvasGroup.alpha == 0 || !canvasGroup.blocksRaycasts)
            {
                return;
            }

            // All three sub-panels are hidden before the pop. Hiding the normal one also completes
            // and saves an unfinished replay.
            HideNormalPanel();
            HidePuzzleUndonePanel();
            HidePuzzleDonePanel();

            uIManager.PopPanel();
        }

        #region Normal
        private void ShowNormalPanel()
        {
            panel_normal.gameObject.SetActive(true);
            // Continue is offered only when the picture belongs to a puzzle, because Continue
            // reads ThisPuzzle.
            panel_normal.Find("tapBar/btn_continue").gameObject.SetActive(curTextureItem.ThisPuzzle != null);
            if (curTextureItem != null)
            {
                DisplayProcess();
            }
        }

        private void HideNormalPanel()
        {
            // A running replay is finished at once here, so a repaired history is still saved when
            // the player leaves early.
            if (curTextureItem != null)
            {
                StopDisplayProcess();
            }
            // The textures are detached from all four images, including the colorful child, before
            // the panel is hidden.
            panel_normal_picture.Find("mask/rawImg_lineDraft").GetComponent<RawImage>().texture = null;
            panel_normal_picture.Find("mask/rawImg_coloring").GetComponent<RawImage>().texture = null;
            panel_normal_picture.Find("mask/rawImg_colorfulColoring").GetComponent<RawImage>().texture = null;
            panel_normal_picture.Find("mask/rawImg_colorfulColoring").GetChild(0).GetComponent<RawImage>().texture = null;

            // The clones from index 1 on are collected before the list is reset and are destroyed
            // afterwards, while the template at index 0 has only its mesh cleared so it can be
            // reused. With three entries, objs holds the two clones.
            GameObject[] objs = new GameObject[list_meshFilter.Count - 1];
            for (int index = 1; index < list_meshFilter.Count; index += 1)
            {
                objs[index - 1] = list_meshFilter[index].gameObject;
            }
            meshFilter_lineDraft.mesh.Clear();
            list_meshFilter = new List<MeshFilter>
            {
                meshFilter_lineDraft
            };
            foreach (GameObject obj in objs)
            {
                Destroy(obj);
            }
            objs = null;

            // The continue button is hidden again; ShowNormalPanel sets it anew on the next entry.
            panel_normal.Find("tapBar/btn_continue").gameObject.SetActive(false);

            panel_normal.gameObject.SetActive(false);
        }

        private void DisplayProcess()
        {
            // Cleared first, so Save and Share wait until this replay ends or StopDisplayProcess
            // finishes it.
            isDisplayed = false;
            if (!curTextureItem.isPureVector)
            {
                // The coloring buffer starts all zero and is filled part by part from history. Its
                // length must match the width * height * 4 that LoadRawTextureData expects for
                // RGBA32.
                pixels_coloring = new byte[curTextureItem.textureInfo.TexWidth * curTextureItem.textureInfo.TexHeight * 4];
                panel_normal_picture.Find("mask/rawImg_lineDraft").gameObject.SetActive(true);
                // The line draft is requested by a local album path and a remote address. An error
                // is only logged, and the line image then stays without a texture.
                string localFilePath_lineDraft = string.Format("Album/{0}/LineDraft/{1}", curTextureItem.textureInfoFolderName, curTextureItem.textureInfoName);
                string cloudFileURL_lineDraft = string.Format("https://assets.example/V2/TextureInfoFolder_v4/{0}/LineDraft/{1}.png", curTextureItem.textureInfoFolderName, curTextureItem.textureInfoName);
                globalControl.LoadTexture2D(localFilePath_lineDraft, cloudFileURL_lineDraft, (error, texture2D) =>
                {
                    if (!string.IsNullOrEmpty(error))
                    {
                        Debug.LogError(error);
                    }
                    else
                    {
                        panel_normal_picture.Find("mask/rawImg_lineDraft").GetComponent<RawImage>().texture = texture2D;
                    }
                });
                // A plain picture paints parts straight into rawImg_coloring. A colorful picture
                // paints into rawImg_colorfulColoring instead; its Mask is enabled, so its child,
                // which shows the decoded ColorfulPng, is limited by the painted parent image.
                if (!curTextureItem.isColorful)
                {
                    panel_normal_picture.Find("mask/rawImg_coloring").gameObject.SetActive(true);
                    panel_normal_picture.Find("mask/rawImg_colorfulColoring").gameObject.SetActive(false);
                    panel_normal_picture.Find("mask/rawImg_coloring").GetComponent<RawImage>().texture = new Texture2D(curTextureItem.textureInfo.TexWidth, curTextureItem.textureInfo.TexHeight, TextureFormat.RGBA32, false);
                }
                else
                {
                    panel_normal_picture.Find("mask/rawImg_coloring").gameObject.SetActive(false);
                    panel_normal_picture.Find("mask/rawImg_colorfulColoring").gameObject.SetActive(true);
                    panel_normal_picture.Find("mask/rawImg_colorfulColoring").GetComponent<Mask>().enabled = true;
                    panel_normal_picture.Find("mask/rawImg_colorfulColoring").GetComponent<RawImage>().texture = new Texture2D(curTextureItem.textureInfo.TexWidth, curTextureItem.textureInfo.TexHeight, TextureFormat.RGBA32, false);
                    // The 1024 by 1024 size is only a starting size, because LoadImage resizes the
                    // texture to the size of the PNG.
                    Texture2D tex = new Texture2D(1024, 1024, TextureFormat.ARGB32, false);
                    tex.LoadImage(curTextureItem.textureInfo.ColorfulPng);
                    panel_normal_picture.Find("mask/rawImg_colorfulColoring").transform.GetChild(0).GetComponent<RawImage>().texture = tex;
                }
                // ParseParts runs before the coroutine starts, because the coroutine reads
                // PartsList and each part's PixelsVectors.
                curTextureItem.textureInfo.ParseParts();
            }
            else
            {//pureVector
                // The SVG is tessellated once per textureInfo, and later visits reuse the stored
                // geometry. Inside this branch isPureVector is true, so SamplingStepSize is 0.1.
                if (curTextureItem.textureInfo.List_PureVectorGeometrys == null)
                {
                    TextReader textReader = new StringReader(curTextureItem.textureInfo.SVGStr);
                    SVGParser.SceneInfo sceneInfo = SVGParser.ImportSVG(textReader);
                    VectorUtils.TessellationOptions tessellationOptions = new VectorUtils.TessellationOptions
                    {
                        StepDistance = 1.0f,
                        SamplingStepSize = curTextureItem.isPureVector ? .1f : 1f
                    };
                    curTextureItem.textureInfo.SetSVGGeometry(VectorUtils.TessellateScene(sceneInfo.Scene, tessellationOptions));
                }
                // Each part's geometry is set to white so the meshes first show the picture
                // uncolored; the replay then gives each saved part its PartColor.
                foreach (Part partCopy in curTextureItem.textureInfo.PartsList)
                {
                    partCopy.Geom.Color = Color.white;
                }
                // After HideNormalPanel the list holds just the template, so Count − 1 clones are
                // added. For 3 geometry entries, clones at z −1 and −2 join the template and give
                // 3 entries, each at its own depth.
                if (list_meshFilter.Count != curTextureItem.textureInfo.List_PureVectorGeometrys.Count)
                {
                    for (int i = 0; i < curTextureItem.textureInfo.List_PureVectorGeometrys.Count - 1; i += 1)
                    {
                        GameObject go = Instantiate(list_meshFilter[0].gameObject, list_meshFilter[0].transform.parent, false);
                        (go.transform as RectTransform).anchoredPosition3D = new Vector3(0, 0, -(i + 1));
                        list_meshFilter.Add(go.GetComponent<MeshFilter>());
                    }
                }
                // Every mesh is filled once here, so the uncolored picture is present before the
                // first replay frame.
                for (int i = 0; i < curTextureItem.textureInfo.List_PureVectorGeometrys.Count; i += 1)
                {
                    VectorUtils.FillMesh(list_meshFilter[i].mesh, curTextureItem.textureInfo.List_PureVectorGeometrys[i], 1.0f);
                }
            }

            // The coroutine's repair step runs before StartCoroutine returns, because it comes
            // before the first yield.
            DisplayProcessCoroutine = StartCoroutine(DisplayProcessIEnumerator());
        }

        /// <summary>
        /// Replays the saved coloring one part at a time, so the picture fills in over several
        /// frames instead of all at once.
        /// </summary>
        IEnumerator DisplayProcessIEnumerator()
        {
            // isResave is set when the number of saved part IDs differs from the number of parts.
            // The repair below runs before the first yield, so it is already done whenever
            // StopDisplayProcess stops this coroutine.
            isResave = !(curTextureItem.HistoricalObj.List_HistoricalColoring.Count == curTextureItem.textureInfo.PartsList.Count);
            if (isResave)
            {
                // When there are fewer saved IDs than parts, each missing part ID is appended, so
                // the picture is treated as fully colored. With 10 parts and 8 saved IDs, the 2
                // absent IDs are added, giving 10.
                if (curTextureItem.HistoricalObj.List_HistoricalColoring.Count < curTextureItem.textureInfo.PartsList.Count)
                {
                    foreach (Part part in curTextureItem.textureInfo.PartsList)
                    {
                        if (curTextureItem.HistoricalObj.List_HistoricalColoring.Contains(part.PartId))
                        {
                            continue;
                        }
                        curTextureItem.HistoricalObj.List_HistoricalColoring.Add(part.PartId);
                    }
                }
                else if (curTextureItem.HistoricalObj.List_HistoricalColoring.Count > curTextureItem.textureInfo.PartsList.Count)
                {
                    // When there are more saved IDs than parts, IDs with no part in this
                    // textureInfo are collected first and removed afterwards, because removing
                    // items while enumerating the same list would throw.
                    List<int> staleIds = new List<int>();
                    foreach (int id in curTextureItem.HistoricalObj.List_HistoricalColoring)
                    {
                        if (curTextureItem.textureInfo.ContainsPartId(id))
                        {
                            continue;
                        }
                        staleIds.Add(id);
                    }
                    if (staleIds.Count > 0)
                    {
                        Debug.Log("历史记录与当前textureinfo存在不匹配");
                        foreach (int id in staleIds)
                        {
                            curTextureItem.HistoricalObj.List_HistoricalColoring.Remove(id);
                        }
                        staleIds.Clear();
                        staleIds = null;
                    }
                }
            }

            // One frame passes after the panel is shown and before painting starts.
            yield return new WaitForEndOfFrame();

            foreach (int id in curTextureItem.HistoricalObj.List_HistoricalColoring)
            {
                // Each saved ID is matched by a linear search of PartsList, and an ID with no
                // matching part is skipped without a frame wait.
                Part matchedPart = null;
                foreach (Part part in curTextureItem.textureInfo.PartsList)
                {
                    if (part.PartId.Equals(id))
                    {
                        matchedPart = part;
                        break;
                    }
                }
                if (matchedPart == null)
                {
                    continue;
                }
                yield return new WaitForEndOfFrame();
                if (!curTextureItem.isPureVector)
                {
                    foreach (Vec2 index_coloring in matchedPart.PixelsVectors)
                    {
                        // Each pixel takes four bytes in row-major order. With TexWidth 512, the
                        // pixel at x 3, y 2 starts at (2 × 512 + 3) × 4 = 4108, and bytes 4108 to
                        // 4111 take r, g, b and a.
                        int index = (index_coloring.y * curTextureItem.textureInfo.TexWidth + index_coloring.x) * 4;
                        pixels_coloring[index] = matchedPart.PartColor.r;
                        pixels_coloring[index + 1] = matchedPart.PartColor.g;
                        pixels_coloring[index + 2] = matchedPart.PartColor.b;
                        pixels_coloring[index + 3] = matchedPart.PartColor.a;
                    }
                    // The whole buffer is uploaded and applied after every part, which makes the
                    // picture fill in one part at a time.
                    if (!curTextureItem.isColorful)
                    {
                        (panel_normal_picture.Find("mask/rawImg_coloring").GetComponent<RawImage>().texture as Texture2D).LoadRawTextureData(pixels_coloring);
                        (panel_normal_picture.Find("mask/rawImg_coloring").GetComponent<RawImage>().texture as Texture2D).Apply();
                    }
                    else
                    {
                        (panel_normal_picture.Find("mask/rawImg_colorfulColoring").GetComponent<RawImage>().texture as Texture2D).LoadRawTextureData(pixels_coloring);
                        (panel_normal_picture.Find("mask/rawImg_colorfulColoring").GetComponent<RawImage>().texture as Texture2D).Apply();
                    }
                }
                else
                {//pureVector
                    // For a vector picture, the part's geometry takes its color and only the mesh
                    // at floor(GeomIndex / 10) is refilled. GeomIndex 23, for example, refills
                    // entry 2.
                    matchedPart.Geom.Color = matchedPart.PartColor;
                    int vmIndex = Mathf.FloorToInt(matchedPart.GeomIndex / 10f);
                    VectorUtils.FillMesh(list_meshFilter[vmIndex].mesh, curTextureItem.textureInfo.List_PureVectorGeometrys[vmIndex], 1.0f);
                }
                // A second frame passes after each part, so every part gets frames of its own.
                yield return new WaitForEndOfFrame();
            }
            yield return new WaitForEndOfFrame();
            // Once the replay is done, a colorful picture hides the line draft and disables the
            // mask, so the whole colorful image shows.
            if (curTextureItem.isColorful)
            {
                panel_normal_picture.Find("mask/rawImg_lineDraft").gameObject.SetActive(false);
                panel_normal_picture.Find("mask/rawImg_colorfulColoring").GetComponent<Mask>().enabled = false;
            }
            // A repaired history gets a new storage time and is saved as JSON. Only plain raster
            // pictures also save the painted texture.
            if (isResave)
            {
                Debug.Log("重新保存历史记录");
                curTextureItem.HistoricalObj.UpdateStorageTime();
                string jsonStr = LitJson.JsonMapper.ToJson(curTextureItem.HistoricalObj);
                globalControl.SaveHistoricalObject(curTextureItem.textureInfoName, jsonStr);
                if (!curTextureItem.isColorful && !curTextureItem.isPureVector)
                    globalControl.SaveHistoricalColoring(curTextureItem.textureInfoName, panel_normal_picture.Find("mask/rawImg_coloring").GetComponent<RawImage>().texture as Texture2D);
            }
            // Marks the replay as done. Save and Share can then proceed, and StopDisplayProcess
            // returns at once.
            isDisplayed = true;
            DisplayProcessCoroutine = null;
        }

        /// <summary>
        /// True once the coloring is fully shown. The Save and Share coroutines poll it each frame
        /// before capturing.
        /// </summary>
        private bool isDisplayed;
        /// <summary>
        /// True when the saved history had to be repaired and so must be written back.
        /// </summary>
        private bool isResave;
        /// <summary>
        /// Finishes an unfinished replay in one step: it stops the coroutine, repeats the repair,
        /// paints every saved part, uploads once, refills every mesh and saves as the coroutine
        /// would.
        /// </summary>
        private void StopDisplayProcess()
        {
            if (isDisplayed)
            {
                return;
            }
            if (DisplayProcessCoroutine != null)
            {
                StopCoroutine(DisplayProcessCoroutine);
                DisplayProcessCoroutine = null;
            }

            // The replay may already have repaired the list, so its own finding is kept.
            isResave = isResave || !(curTextureItem.HistoricalObj.List_HistoricalColoring.Count == curTextureItem.textureInfo.PartsList.Count);
            if (isResave)
            {
                if (curTextureItem.HistoricalObj.List_HistoricalColoring.Count < curTextureItem.textureInfo.PartsList.Count)
                {
                    foreach (Part part in curTextureItem.textureInfo.PartsList)
                    {
                        if (curTextureItem.HistoricalObj.List_HistoricalColoring.Contains(part.PartId))
                        {
                            continue;
                        }
                        curTextureItem.HistoricalObj.List_HistoricalColoring.Add(part.PartId);
                    }
                }
                else if (curTextureItem.HistoricalObj.List_HistoricalColoring.Count > curTextureItem.textureInfo.PartsList.Count)
                {
                    List<int> staleIds = new List<int>();
                    foreach (int id in curTextureItem.HistoricalObj.List_HistoricalColoring)
                    {
                        if (curTextureItem.textureInfo.ContainsPartId(id))
                        {
                            continue;
                        }
                        staleIds.Add(id);
                    }
                    if (staleIds.Count > 0)
                    {
                        Debug.Log("历史记录与当前textureinfo存在不匹配");
                        foreach (int id in staleIds)
                        {
                            curTextureItem.HistoricalObj.List_HistoricalColoring.Remove(id);
                        }
                        staleIds.Clear();
                        staleIds = null;
                    }
                }
            }

            // Every saved part is painted again, including those the stopped replay already drew;
            // writing the same bytes and colors again leaves them unchanged.
            foreach (int id in curTextureItem.HistoricalObj.List_HistoricalColoring)
            {
                Part matchedPart = null;
                foreach (Part part in curTextureItem.textureInfo.PartsList)
                {
                    if (part.PartId.Equals(id))
                    {
                        matchedPart = part;
                        break;
                    }
                }
                if (matchedPart == null)
                {
                    continue;
                }
                if (!curTextureItem.isPureVector)
                {
                    foreach (Vec2 index_coloring in matchedPart.PixelsVectors)
                    {
                        int index = (index_coloring.y * curTextureItem.textureInfo.TexWidth + index_coloring.x) * 4;
                        pixels_coloring[index] = matchedPart.PartColor.r;
                        pixels_coloring[index + 1] = matchedPart.PartColor.g;
                        pixels_coloring[index + 2] = matchedPart.PartColor.b;
                        pixels_coloring[index + 3] = matchedPart.PartColor.a;
                    }
                }
                else
                {//pureVector
                    matchedPart.Geom.Color = matchedPart.PartColor;
                }
            }
            // One upload of the full buffer takes the place of the replay's per-part uploads.
            if (!curTextureItem.isPureVector)
            {
                if (!curTextureItem.isColorful)
                {
                    (panel_normal_picture.Find("mask/rawImg_coloring").GetComponent<RawImage>().texture as Texture2D).LoadRawTextureData(pixels_coloring);
                    (panel_normal_picture.Find("mask/rawImg_coloring").GetComponent<RawImage>().texture as Texture2D).Apply();
                }
                else
                {
                    (panel_normal_picture.Find("mask/rawImg_colorfulColoring").GetComponent<RawImage>().texture as Texture2D).LoadRawTextureData(pixels_coloring);
                    (panel_normal_picture.Find("mask/rawImg_colorfulColoring").GetComponent<RawImage>().texture as Texture2D).Apply();
                }
            }
            else
            {
                // Every mesh is refilled, because any of them may hold a part colored above.
                for (int i = 0; i < list_meshFilter.Count; i++)
                {
                    VectorUtils.FillMesh(list_meshFilter[i].mesh, curTextureItem.textureInfo.List_PureVectorGeometrys[i], 1.0f);
                }
            }
            if (curTextureItem.isColorful)
            {
                panel_normal_picture.Find("mask/rawImg_lineDraft").gameObject.SetActive(false);
                panel_normal_picture.Find("mask/rawImg_colorfulColoring").GetComponent<Mask>().enabled = false;
            }
            if (isResave)
            {
                Debug.Log("重新保存历史记录");
                curTextureItem.HistoricalObj.UpdateStorageTime();
                string jsonStr = LitJson.JsonMapper.ToJson(curTextureItem.HistoricalObj);
                globalControl.SaveHistoricalObject(curTextureItem.textureInfoName, jsonStr);
                if (!curTextureItem.isColorful && !curTextureItem.isPureVector)
                    globalControl.SaveHistoricalColoring(curTextureItem.textureInfoName, panel_normal_picture.Find("mask/rawImg_coloring").GetComponent<RawImage>().texture as Texture2D);
            }
            // Set after painting and saving, so a second call, for example from HideNormalPanel
            // after SaveAsPicture, does nothing.
            isDisplayed = true;
        }
        #endregion

        #region PuzzleUndone
        private void ShowPuzzleUndonePanel(string progress)
        {
            panel_puzzle_undone.gameObject.SetActive(true);
            // The text is a fixed prefix followed by the progress string that IsCompleted gave to
            // Continue.
            panel_puzzle_undone.Find("Text").GetComponent<Text>().text = "这幅拼图已完成" + progress;
            // The puzzle draws its current state into this view's picture node, and
            // HidePuzzleUndonePanel asks it to hide again.
            curTextureItem.ThisPuzzle.PuzzleItemCompletedPanelToShow(panel_puzzle_undone_picture);
        }

        private void HidePuzzleUndonePanel()
        {
            // The puzzle is hidden only when the current coloring item belongs to one.
            if (curTextureItem != null && curTextureItem.ThisPuzzle != null)
            {
                curTextureItem.ThisPuzzle.PuzzleItemCompletedPanelHide();
            }

            panel_puzzle_undone.gameObject.SetActive(false);
        }
        #endregion

        #region PuzzleDone
        private void ShowPuzzleDonePanel()
        {
            panel_puzzle_done.gameObject.SetActive(true);

            // When curTextureItem is set, the puzzle comes from its ThisPuzzle; otherwise
            // curPuzzleItem is shown.
            if (curTextureItem != null)
            {
                curTextureItem.ThisPuzzle.PuzzleItemCompletedPanelToShow(panel_puzzle_done_picture);
                // The activity reward tip appears only when IsActivityPuzzleFirstDone reports a
                // first completion within the puzzle's event dates, and that completion is
                // recorded right away. Only this branch also sends the analytics event tagged with
                // the event date range.
                if (curTextureItem.ThisPuzzle.IsActivityPuzzle && globalControl.IsActivityPuzzleFirstDone(curTextureItem.ThisPuzzle.eventStartDate, curTextureItem.ThisPuzzle.eventEndDate))
                {
                    globalControl.SetActivityPuzzleFirstDone(curTextureItem.ThisPuzzle.eventStartDate, curTextureItem.ThisPuzzle.eventEndDate);
                    globalControl.GetTipsPanel().ShowColoringCompleted(ShowRewardVideoEventsName.AddDiamondsWithActivityPuzzleCompleted);
                    globalControl.UMEvent("puzzle_amount", string.Format("{0}-{1}", curTextureItem.ThisPuzzle.eventStartDate.ToShortDateString(), curTextureItem.ThisPuzzle.eventEndDate.ToShortDateString()));
                }
            }
            else if (curPuzzleItem != null)
            {
                curPuzzleItem.PuzzleItemCompletedPanelToShow(panel_puzzle_done_picture);
                if (curPuzzleItem.IsActivityPuzzle && globalControl.IsActivityPuzzleFirstDone(curPuzzleItem.eventStartDate, curPuzzleItem.eventEndDate))
                {
                    globalControl.SetActivityPuzzleFirstDone(curPuzzleItem.eventStartDate, curPuzzleItem.eventEndDate);
                    globalControl.GetTipsPanel().ShowColoringCompleted(ShowRewardVideoEventsName.AddDiamondsWithActivityPuzzleCompleted);
                }
            }
            // Plays the puzzleDone animation state; HidePuzzleDonePanel sets the animator back to
            // Normal.
            gameObject.GetComponent<Animator>().Play("puzzleDone");
        }

        /// <summary>
        /// Loads the puzzle's completion picture from its album, puzzle and diagram names and shows
        /// it in the finished-puzzle view.
        /// </summary>
        private void PuzzleDoneAnimationEvent()
        {
            if (curTextureItem != null)
            {
                // A coloring item that belongs to no puzzle has nothing to load.
                if (curTextureItem.ThisPuzzle == null)
                {
                    return;
                }
                string cloudURL = string.Format("https://assets.example/V2/TextureInfoFolder_v4/{0}/{1}/{2}.png", curTextureItem.ThisPuzzle.albumFolderName, curTextureItem.ThisPuzzle.puzzleFolderName, curTextureItem.ThisPuzzle.completionDiagramName);
                // An empty local path is passed, so only the remote address is given for this
                // image.
                GlobalControl.Instance.LoadTexture2D(string.Empty, cloudURL, (error, texture2D) =>
                {
                    if (!string.IsNullOrEmpty(error))
                    {
                        Debug.LogError(error);
                    }
                    else
                    {
                        // The load completes later, so the image is set only if the
                        // finished-puzzle view is still open; otherwise the texture is dropped.
                        if (panel_puzzle_done.gameObject.activeSelf)
                        {
                            GameObject go = panel_puzzle_done_picture.transform.Find("mask/rawImg_completionDiagram").gameObject;
                            go.SetActive(true);
                            go.GetComponent<RawImage>().texture = texture2D;
                        }
                    }
                });
            }
            else if (curPuzzleItem != null)
            {
                string cloudURL = string.Format("https://assets.example/V2/TextureInfoFolder_v4/{0}/{1}/{2}.png", curPuzzleItem.albumFolderName, curPuzzleItem.puzzleFolderName, curPuzzleItem.completionDiagramName);
                GlobalControl.Instance.LoadTexture2D(string.Empty, cloudURL, (error, texture2D) =>
                {
                    if (!string.IsNullOrEmpty(error))
                    {
                        Debug.LogError(error);
                    }
                    else
                    {
                        if (panel_puzzle_done.gameObject.activeSelf)
                        {
                            GameObject go = panel_puzzle_done_picture.transform.Find("mask/rawImg_completionDiagram").gameObject;
                            go.SetActive(true);
                            go.GetComponent<RawImage>().texture = texture2D;
                        }
                    }
                });
            }
        }

        private void HidePuzzleDonePanel()
        {
            // Whichever puzzle was drawn into the view is told to hide, whether it came through
            // curTextureItem or curPuzzleItem.
            if (curTextureItem != null && curTextureItem.ThisPuzzle != null)
            {
                curTextureItem.ThisPuzzle.PuzzleItemCompletedPanelHide();
            }
            if (curPuzzleItem != null)
            {
                curPuzzleItem.PuzzleItemCompletedPanelHide();
            }
            // Resets the animator before the view is deactivated, so the next show starts from the
            // Normal state.
            gameObject.GetComponent<Animator>().Play("Normal");
            panel_puzzle_done.gameObject.SetActive(false);
        }

        private void DirectJumpPuzzleDonePanel(params object[] objs)
        {
            // The message arguments are ignored; the current item, whichever it is, is shown as a
            // finished puzzle after the other two views are hidden.
            HideNormalPanel();
            HidePuzzleUndonePanel();
            ShowPuzzleDonePanel();
        }
        #endregion

        #region 
        private void SaveAsPicture(RectTransform targetNode)
        {
            // For a coloring item, the replay is finished at once so the capture shows every part.
            // A puzzle item has no replay, so it is marked as displayed directly.
            if (curTextureItem != null)
            {
                StopDisplayProcess();
            }
            else if (curPuzzleItem != null)
            {
                isDisplayed = true;
            }
            StartCoroutine(SaveAsPictureIEnumerator(targetNode));
        }

        IEnumerator SaveAsPictureIEnumerator(RectTransform targetNode)
        {
            // Waits until the coloring is complete and then for the end of a frame, when
            // ReadPixels can read the rendered screen.
            while (!isDisplayed)
            {
                yield return new WaitForEndOfFrame();
            }
            yield return new WaitForEndOfFrame();

            Rect rect = new Rect();

            // The screen rect comes from the node's world corners, where corner 0 is bottom-left,
            // 1 top-left and 2 top-right. Width is x of corner 2 minus x of corner 0, and height
            // is y of corner 1 minus y of corner 0, so a node from (100, 200) to (740, 840) gives
            // a 640 by 640 rect.
            Vector3[] corners = new Vector3[4];
            targetNode.GetWorldCorners(corners);
            Vector2 rectPos = new Vector2(Camera.main.WorldToScreenPoint(corners[0]).x, Camera.main.WorldToScreenPoint(corners[0]).y);
            Vector2 rectSize = new Vector2(Camera.main.WorldToScreenPoint(corners[2]).x - Camera.main.WorldToScreenPoint(corners[0]).x, Camera.main.WorldToScreenPoint(corners[1]).y - Camera.main.WorldToScreenPoint(corners[0]).y);
            rect.position = rectPos;
            rect.size = rectSize;

            // Sizes are truncated to whole pixels, and ReadPixels copies the rect into the texture
            // starting at its origin.
            Texture2D tex = new Texture2D((int)rect.width, (int)rect.height, TextureFormat.RGB24, true);
            tex.ReadPixels(rect, 0, 0, false);
            tex.Apply();

            string folder = Application.persistentDataPath;
            System.DateTime currentDateTime = System.DateTime.Now;
            // Date parts are zero-padded, so each second gives a name of its own.
            string fileNameByDate = currentDateTime.Year.ToString() + currentDateTime.Month.ToString("00") + currentDateTime.Day.ToString("00") + "_" + currentDateTime.Hour.ToString("00") + currentDateTime.Minute.ToString("00") + currentDateTime.Second.ToString("00");
            // Off Android the PNG goes to persistentDataPath. On Android it goes into a subfolder
            // of the gallery folder, which is created if missing.
            string fullName = Path.Combine(Application.persistentDataPath, fileNameByDate + ".png");
            bool isError;
            // Any exception while building the path, writing the file or refreshing the gallery
            // only sets isError, which the tips panel then reports.
            try
            {
                if (Application.platform == RuntimePlatform.Android)
                {
                    folder = Path.Combine(ReturnGalleryFolder(), "填色画册");
                    fullName = Path.Combine(folder, fileNameByDate + ".png");
                    if (!Directory.Exists(folder))
                    {
                        Directory.CreateDirectory(folder);
                    }
                }
                File.WriteAllBytes(fullName, tex.EncodeToPNG());
                // Tells the gallery about the new file; off Android this call does nothing.
                RefreshGalleryFolder(fullName);
                isError = false;
            }
            catch (System.Exception)
            {
                isError = true;
            }
            globalControl.GetTipsPanel().ShowSavePicture(isError);
            yield break;
        }

        private void Screenshot()
        {
        }

        private void Share(RectTransform targetNode, RectTransform targetInfoAlignedNode)
        {
            // Uses the same readiness rule as SaveAsPicture before the share capture.
            if (curTextureItem != null)
            {
                StopDisplayProcess();
            }
            else if (curPuzzleItem != null)
            {
                isDisplayed = true;
            }
            StartCoroutine(ShareIEnumerator(targetNode, targetInfoAlignedNode));
        }

        IEnumerator ShareIEnumerator(RectTransform targetNode, RectTransform targetInfoAlignedNode)
        {
            while (!isDisplayed)
            {
                yield return new WaitForEndOfFrame();
            }
            yield return new WaitForEndOfFrame();

            #region
            // The overlay on GamePanelCanvas carries the info node chosen in Awake. It is laid
            // over the picture by copying the size and position of the picture node and its mask,
            // then given a frame to render before the capture.
            gamePanelCanvas_completedPanel.SetActive(true);
            gamePanelCanvas_completedPanel_picture.sizeDelta = targetInfoAlignedNode.sizeDelta;
            gamePanelCanvas_completedPanel_picture.anchoredPosition = targetInfoAlignedNode.anchoredPosition;
            (gamePanelCanvas_completedPanel_picture.Find("mask").GetComponent<RectTransform>()).sizeDelta = (targetInfoAlignedNode.Find("mask").GetComponent<RectTransform>()).sizeDelta;
            (gamePanelCanvas_completedPanel_picture.Find("mask").GetComponent<RectTransform>()).anchoredPosition = (targetInfoAlignedNode.Find("mask").GetComponent<RectTransform>()).anchoredPosition;
            yield return new WaitForEndOfFrame();
            #endregion

            #region
            // Captures the same screen rect as SaveAsPictureIEnumerator, but now with the overlay
            // drawn.
            Rect rect = new Rect();

            Vector3[] corners = new Vector3[4];
            targetNode.GetWorldCorners(corners);
            Vector2 rectPos = new Vector2(Camera.main.WorldToScreenPoint(corners[0]).x, Camera.main.WorldToScreenPoint(corners[0]).y);
            Vector2 rectSize = new Vector2(Camera.main.WorldToScreenPoint(corners[2]).x - Camera.main.WorldToScreenPoint(corners[0]).x, Camera.main.WorldToScreenPoint(corners[1]).y - Camera.main.WorldToScreenPoint(corners[0]).y);
            rect.position = rectPos;
            rect.size = rectSize;

            Texture2D tex = new Texture2D((int)rect.width, (int)rect.height, TextureFormat.RGB24, true);
            tex.ReadPixels(rect, 0, 0, false);
            tex.Apply();
            #endregion

            #region
            // The overlay is hidden once captured. Every share writes the same shareImage.png and
            // replaces the previous file.
            gamePanelCanvas_completedPanel.SetActive(false);
            string fullName = Path.Combine(Application.persistentDataPath, "shareImage.png");
            File.WriteAllBytes(fullName, tex.EncodeToPNG());

            // Only Android builds hand the file on; on other platforms the written file is not
            // used further here.
            ShareScreenshot(fullName);
            #endregion
        }

        /// <summary>
        /// 填色界面按下『继续』
        /// </summary>
        private void Continue()
        {
            // The normal panel is hidden first, which completes and saves an unfinished replay.
            // IsCompleted then picks between the two puzzle views and supplies the progress text
            // for the unfinished one.
            HideNormalPanel();
            string progress;
            if (curTextureItem.ThisPuzzle.IsCompleted(out progress))
            {
                ShowPuzzleDonePanel();
            }
            else
            {
                ShowPuzzleUndonePanel(progress);
            }
        }

        /// <summary>
        /// 拼图界面按下『下一张』
        /// </summary>
        private void NextPuzzle()
        {
            // A null next item shows the ShowNextPuzzleOpensTomorrow tip and nothing else.
            TextureItem nextTextureItem = curTextureItem.ThisPuzzle.GetNext();
            if (nextTextureItem == null)
            {
                globalControl.GetTipsPanel().ShowNextPuzzleOpensTomorrow();
            }
            else
            {
                // A locked item is stored as the one to unlock, and the reward-video flow is
                // started. On iPhone, RewardVideoFailsToLoad is called with the event name instead
                // of ShowRewardVideo.
                if (nextTextureItem.GetIsLock())
                {
                    GlobalControl.Instance.InitRewardVideo();
                    GlobalControl.Instance.SetUseUnlockTextureItem(nextTextureItem);
                    if (Application.platform == RuntimePlatform.IPhonePlayer)
                    {
                        GlobalControl.Instance.RewardVideoFailsToLoad(ShowRewardVideoEventsName.CompletedPanelNextPuzzle.ToString());
                    }
                    else
                    {
                        GlobalControl.Instance.ShowRewardVideo(ShowRewardVideoEventsName.CompletedPanelNextPuzzle);
                    }
                }
                else
                {
                    // This panel is popped before the next picture's game starts.
                    GoBack();
                    nextTextureItem.PlayGame();
                }
            }
        }
        #endregion

        #region msg
        private void CompletedPanelGoBack(params object[] objs)
        {
            // Message handler for CompletedPanelGoBack; it ignores its arguments and follows the
            // same visibility rule as a button press.
            GoBack();
        }
        #endregion

        #region android
        private string ReturnGalleryFolder()
        {
            // Gets the current Unity activity, binds a Java utility object to it through
            // setContext, and asks that object for the gallery folder path. Off Android, or when
            // the class object is null, it returns an empty string.
            if (Application.platform == RuntimePlatform.Android)
            {
                AndroidJavaObject activity;
                using (AndroidJavaClass unityPlayer = new AndroidJavaClass("com.unity3d.player.UnityPlayer"))
                {
                    activity = unityPlayer.GetStatic<AndroidJavaObject>("currentActivity");
                }
                using (AndroidJavaClass jc = new AndroidJavaClass("com.webelinx.androidutils.Utils"))
                {
                    if (jc != null)
                    {
                        AndroidJavaObject jo = jc.CallStatic<AndroidJavaObject>("CreateInstance");
                        jo.Call("setContext", activity);
                        return jo.Call<string>("returnGalleryFolder");
                    }
                }
            }
            return string.Empty;
        }

        private void RefreshGalleryFolder(string path)
        {
            if (Application.platform == RuntimePlatform.Android)
            {
                AndroidJavaObject activity;
                using (AndroidJavaClass unityPlayer = new AndroidJavaClass("com.unity3d.player.UnityPlayer"))
                {
                    activity = unityPlayer.GetStatic<AndroidJavaObject>("currentActivity");
                }
                using (AndroidJavaClass jc = new AndroidJavaClass("com.webelinx.androidutils.Utils"))
                {
                    if (jc != null)
                    {
                        AndroidJavaObject jo = jc.CallStatic<AndroidJavaObject>("CreateInstance");
                        jo.Call("setContext", activity);

                        // RefreshGallery is queued on the Android UI thread through runOnUiThread,
                        // so this method returns before the refresh runs.
                        activity.Call("runOnUiThread", new AndroidJavaRunnable(() =>
                        {
                            jo.Call("RefreshGallery", path);
                        }));
                    }
                }
            }
        }

        private void ShareScreenshot(string destination)
        {
            if (Application.platform == RuntimePlatform.Android)
            {
                // Builds an ACTION_SEND intent with the PNG as EXTRA_STREAM, a text, a subject and
                // the type image/png, and starts it through a chooser with a title. Off Android
                // nothing is shared.
                AndroidJavaClass intentClass = new AndroidJavaClass("android.content.Intent");
                AndroidJavaObject intentObject = new AndroidJavaObject("android.content.Intent");

                intentObject.Call<AndroidJavaObject>("setAction", intentClass.GetStatic<string>("ACTION_SEND"));

                AndroidJavaClass uriClass = new AndroidJavaClass("android.net.Uri");
                AndroidJavaObject uriObject = uriClass.CallStatic<AndroidJavaObject>("parse", "file://" + destination);

                intentObject.Call<AndroidJavaObject>("putExtra", intentClass.GetStatic<string>("EXTRA_STREAM"), uriObject);
                intentObject.Call<AndroidJavaObject>("putExtra", intentClass.GetStatic<string>("EXTRA_TEXT"), "Check out my new design!");
                intentObject.Call<AndroidJavaObject>("putExtra", intentClass.GetStatic<string>("EXTRA_SUBJECT"), "DOLL HOUSE");
                intentObject.Call<AndroidJavaObject>("setType", "image/png");

                AndroidJavaClass unity = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
                AndroidJavaObject currentActivity = unity.GetStatic<AndroidJavaObject>("currentActivity");

                AndroidJavaObject jChooser = intentClass.CallStatic<AndroidJavaObject>("createChooser", intentObject, "SHARE IMAGE USING:");
                currentActivity.Call("startActivity", jChooser);
            }
        }
        #endregion
    }
}
