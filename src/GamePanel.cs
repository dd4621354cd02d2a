/*
 * Runs a color-by-number game screen. InitGame loads the current TextureItem, replays its saved
 * part ids, and builds the number labels, the color buttons and dict_DigitalPart (parts grouped by
 * ColorId). A tap on the board goes from OnPointerUp to DoColor and then GetTouchPart, which fills
 * a part of the selected color. In raster mode (isPureVector false) a part is painted by writing
 * RGBA bytes into pixel buffers that are uploaded to RawImage textures; in pure-vector mode the
 * part's geometry color changes and its mesh group is refilled. Progress goes into HistoricalObj
 * and is saved on going back, on completion and on quit.
 */
using LitJson;
using System;
using System.IO;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using UnityEngine.Events;
using ICSharpCode.SharpZipLib.Zip;
using Unity.VectorGraphics;
using System.Linq;

namespace DigitalColoring
{
    /// <summary>
    /// 游戏面板
    /// </summary>
    public class GamePanel : BasePanel, IPointerDownHandler, IPointerUpHandler, IDragHandler
    {
        /// <summary>
        /// 涂色板
        /// </summary>
        private Transform coloringBoard;

        /// <summary>
        /// 涂色板涂色图像
        /// </summary>
        private RawImage rawImg_Coloring;

        /// <summary>
        /// 涂色板复盖层
        /// </summary>
        private RawImage rawImg_ColorfulColoring;

        /// <summary>
        /// 涂色板提示范围图像
        /// </summary>
        private RawImage rawImg_Prompt;

        /// <summary>
        /// 涂色板线条图像
        /// </summary>
        private RawImage rawImg_LineDraft;

        /// <summary>
        /// Second line-art layer. It gets the same downloaded texture as rawImg_LineDraft and is
        /// shown or hidden together with it.
        /// </summary>
        private RawImage rawImg_LineDraft1;

        /// <summary>
        /// 线条图像Mesh
        /// </summary>
        private MeshFilter meshFilter_LineDraft;

        /// <summary>
        /// 所有的Mash
        /// </summary>
        private List<MeshFilter> list_meshFilter;

        /// <summary>
        /// 游戏面板UI
        /// </summary>
        private GameObject gamePanelCanvas_GamePanel;

        /// <summary>
        /// ColoringBoard copy under the separate UI canvas. Update copies coloringBoard's scale and
        /// position onto it, and the number labels are spawned under its container_text_Digital, so
        /// they follow pan and zoom.
        /// </summary>
        private Transform gamePanelCanvas_GamePanel_ColoringBoard;

        /// <summary>
        /// 涂色进度百分比
        /// </summary>
        private Text text_ColoringProgress;

        /// <summary>
        /// 涂色进度条填充图片
        /// </summary>
        private Image img_ColoringProgress;

        /// <summary>
        /// 颜色按钮容器
        /// </summary>
        private Transform container_btn_Color;

        /// <summary>
        /// 提示按钮UI
        /// </summary>
        private Text text_NumberOfPrompts;

        /// <summary>
        /// 剩余颜色区域统计UI
        /// </summary>
        private Text text_RemaingPart;

        /// <summary>
        /// 存储涂色面板上的像素数据
        /// </summary>
        private byte[] pixels_Coloring;

        /// <summary>
        /// 存储提示范围面板上的像素数据
        /// </summary>
        private byte[] pixels_Prompt;

        /// <summary>
        /// Pure-vector mode only: the decoded RecolorPng pixels, read in GetTouchPart as y*1024+x
        /// and compared with Part.ColorIndex to find which part a texture position belongs to.
        /// </summary>
        private Color32[] pixels_RecolorPng;

        /// <summary>
        /// GlobalControl传过来的对象，用来获取图片名和bytes数据
        /// </summary>
        private TextureItem curGameTextureItem;

        /// <summary>
        /// 存储分类后的数字与颜色区域
        /// </summary>
        private Dictionary<int, List<Part>> dict_DigitalPart;

        /// <summary>
        /// 存储分类后的颜色区域与提示UI对象
        /// </summary>
        private Dictionary<Part, GameObject> dict_NumberText;

        /// <summary>
        /// 颜色按钮列表
        /// </summary>
        private List<GameObject> colorBtnList;

        /// <summary>
        /// 当前选择的颜色的数字Id
        /// </summary>
        private int selectedColorId;

        /// <summary>
        /// 当前选择的颜色
        /// </summary>
        private Color32 selectedColor;

        /// <summary>
        /// 已上色的颜色区域数量
        /// </summary>
        private int coloredPartCount;

        /// <summary>
        /// 选择后放大的颜色按钮
        /// </summary>
        private GameObject selectedColorBtnGameObject;

        /// <summary>
        /// 剩余的颜色区域数量
        /// </summary>
        private int remainPartCount;

        /// <summary>
        /// 是否单指触控
        /// </summary>
        private bool oneFingerDrag;

        /// <summary>
        /// 按下时的触控点
        /// </summary>
        private Vector2 pointerDownPos;

        /// <summary>
        /// 单指按下时的中心触控点的差值
        /// </summary>
        private Vector2 oneFingerDragOffset;

        /// <summary>
        /// 是否双指触控
        /// </summary>
        private bool twoFingerDrag;

        /// <summary>
        /// 双指按下时触控中心缩放大小的中心触控点
        /// </summary>
        private Vector2 twoFingerDragOffset;

        /// <summary>
        /// Radius, in board texture pixels, of the fallback search around a tap. It gives a 41x41
        /// grid (2*20+1 per side).
        /// </summary>
        private readonly int touchCircleRadius = 20;

        /// <summary>
        /// Scale change per screen pixel of change in finger distance. Fingers spreading by 50
        /// pixels in one frame add 0.5 to the board scale.
        /// </summary>
        private const float zoomSpeed = 0.01f;

        /// <summary>
        /// Upper scale bound used by the pinch zoom and by FindPart's zoom; the lower bound in both
        /// is 1.
        /// </summary>
        private const float scaleMax = 15f;

        /// <summary>
        /// Precomputed disc mask over the 41x41 grid, stored row by row (index = row*41 + column).
        /// An entry is true when that offset lies within touchCircleRadius of the centre.
        /// </summary>
        private bool[] touchCircle;

        public GamePanel() { }

        /// <summary>
        /// 初始化成员
        /// </summary>
        public override void Awake()
        {
            //加载通用方法
            base.Awake();

            // The UI widgets live under a separately found "GamePanelCanvas" hierarchy, while the
            // board layers below are found under this panel's own transform.
            gamePanelCanvas_GamePanel = GameObject.Find("GamePanelCanvas").transform.Find("GamePanel").gameObject;
            gamePanelCanvas_GamePanel_ColoringBoard = gamePanelCanvas_GamePanel.transform.Find("mask_ColoringBoard/ColoringBoard");

            //获取涂色面板上的UI组件
            coloringBoard = transform.Find("mask_ColoringBoard/ColoringBoard");
            // The four RawImage layers stack on the board: coloring, colorful overlay, prompt
            // highlight and line art. Only some are active, depending on the picture type chosen
            // in InitGame.
            rawImg_Coloring = coloringBoard.Find("rawImg_Coloring").GetComponent<RawImage>();
            rawImg_ColorfulColoring = coloringBoard.Find("rawImg_ColorfulColoring").GetComponent<RawImage>();
            rawImg_Prompt = coloringBoard.Find("rawImg_Prompt").GetComponent<RawImage>();
            rawImg_LineDraft = coloringBoard.Find("rawImg_LineDraft").GetComponent<RawImage>();
            rawImg_LineDraft1 = coloringBoard.Find("rawImg_LineDraft1").GetComponent<RawImage>();
            // Entry 0 of list_meshFilter. Pure-vector pictures clone it for extra geometry groups,
            // and RecyclingResources destroys those clones while keeping this one.
            meshFilter_LineDraft = coloringBoard.Find("container_MeshFilter_LineDraft/meshFilter_LineDraft").GetComponent<MeshFilter>();
            list_meshFilter = new List<MeshFilter>() { meshFilter_LineDraft };

            //获取UI面板上的UI组件
            text_ColoringProgress = gamePanelCanvas_GamePanel.transform.Find("img_ColoringProgressBg/text_ColoringProgress").GetComponent<Text>();
            img_ColoringProgress = gamePanelCanvas_GamePanel.transform.Find("img_ColoringProgressBg/img_ColoringProgress").GetComponent<Image>();

            //返回按钮注册事件
            gamePanelCanvas_GamePanel.transform.Find("btn_GoBack").GetComponent<Button>().onClick.AddListener(GoBack);
            // FindPart runs as a coroutine because it animates the pan and zoom over many frames.
            gamePanelCanvas_GamePanel.transform.Find("btn_FindPart").GetComponent<Button>().onClick.AddListener(() =>
            {
                StartCoroutine(FindPart());
            });

            //获取颜色按钮容器并初始化
            container_btn_Color = gamePanelCanvas_GamePanel.transform.Find("scroll_ColorBtn").GetComponent<ScrollRect>().content;
            text_NumberOfPrompts = gamePanelCanvas_GamePanel.transform.Find("btn_FindPart/img_NumberOfPromptsBg/text_NumberOfPrompts").GetComponent<Text>();
            text_RemaingPart = gamePanelCanvas_GamePanel.transform.Find("img_RemainingPartBg/text_RemaingPart").GetComponent<Text>();

            // Test button. TestButton colors the remaining parts color by color without any taps.
            gamePanelCanvas_GamePanel.transform.Find("btn_Test").GetComponent<Button>().onClick.AddListener(TestButton);

            //初始化涂色版（和复盖层）RawImage背景颜色
            rawImg_Coloring.texture = new Texture2D(1024, 1024, TextureFormat.RGBA32, false);
            // These 1024x1024 RGBA32 textures set the coordinate space that DoColor uses
            // (textureCoord times 1024) and that GetTouchPart bounds to 0..1023.
            rawImg_ColorfulColoring.texture = new Texture2D(1024, 1024, TextureFormat.RGBA32, false);
            rawImg_Prompt.texture = new Texture2D(1024, 1024, TextureFormat.RGBA32, false);

            // (2*20+1)^2 = 1681 entries, one per cell of the square around a tap.
            touchCircle = new bool[(int)Mathf.Pow(touchCircleRadius * 2 + 1, 2)];
            //图片经过缩放，点击一个像素可能获取到周围一圈还没着色的区域
            for (int i = 0; i <= touchCircleRadius * 2; i++)
            {
                for (int x = 0; x <= touchCircleRadius * 2; x++)
                {
                    // posX and posY are the offsets from the centre cell. For i=0, x=20 the offset
                    // is (0,-20) at distance 20, so it is inside the disc. For i=0, x=0 the offset
                    // is (-20,-20) at distance about 28.3, so it is outside.
                    int index = i * (touchCircleRadius * 2 + 1) + x;
                    int posX = x - touchCircleRadius;
                    int posY = i - touchCircleRadius;
                    float r = Mathf.Sqrt(Mathf.Pow(posX, 2) + Mathf.Pow(posY, 2));
                    touchCircle[index] = r <= touchCircleRadius;
                }
            }

            // Adds the board quad mesh and MeshCollider that Physics.Raycast in DoColor needs to
            // report a textureCoord.
            InitColoringBoard();
        }

        /// <summary>
        /// 初始化成员
        /// </summary>
        public override void Start()
        {
            //加载通用方法
            base.Start();

            // Shows the help panel on first launch only; the "HelpShow" key stops it from opening
            // again.
            if (!PlayerPrefs.HasKey("HelpShow"))
            {
                gamePanelCanvas_GamePanel.transform.Find("panel_Help").gameObject.SetActive(true);
                PlayerPrefs.SetInt("HelpShow", 1);
            }
            // Subscribes to global events. UpdateTapBarTopUI refreshes the hint count label, and
            // GamePanelJumpsToCompletedPanel moves on to the completed screen.
            globalControl.AddListener(MethodName.UpdateTapBarTopUI, UpdateTapBarTopUI);
            globalControl.AddListener(MethodName.GamePanelJumpsToCompletedPanel, GamePanelJumpsToCompletedPanel);
        }

        /// <summary>
        /// Runs every frame. It handles a two-finger pinch and then mirrors the board transform
        /// onto the UI-canvas copy.
        /// </summary>
        public override void Update()
        {
            base.Update();
            // twoFingerDrag is set only by OnPointerDown for pointerId 1, so a pinch counts only
            // when the second finger went down on the board.
            if(Input.touchCount==2 && twoFingerDrag)
            {
                // Cancels one-finger panning so OnDrag does not move the board during a pinch.
                oneFingerDrag = false;
                Touch touch0 = Input.GetTouch(0);
                Touch touch1 = Input.GetTouch(1);
                // 求出前后两帧之间的两指间的距离
                float deltaDistance = (touch0.position - touch1.position).magnitude - (touch0.position - touch0.deltaPosition - (touch1.position - touch1.deltaPosition)).magnitude;
                // deltaDistance is the current finger distance minus last frame's distance (each
                // position minus its deltaPosition). A gap growing from 300 to 320 pixels gives
                // +20, which becomes +0.2 scale.
                float scaleDelta = deltaDistance * zoomSpeed;
                // Only x and y are scaled; z stays as it was.
                coloringBoard.localScale += new Vector3(scaleDelta, scaleDelta);
                // 调整缩放比例,关键 否则缩放异常
                if (coloringBoard.localScale.x < 1)
                {
                    // Keeps the scale inside [1, scaleMax]. Going below 1 resets it to exactly
                    // one.
                    coloringBoard.localScale = Vector3.one;
                }
                if (coloringBoard.localScale.x > scaleMax)
                {
                    coloringBoard.localScale = new Vector3(scaleMax, scaleMax, 1);
                }
                // Largest offset allowed on each axis so the scaled board still covers its
                // unscaled frame: half of the extra width. With width 1024 at scale 3, the limit
                // is 1024*2/2 = 1024. The same width-based limit is applied to x and y.
                float clamper = coloringBoard.GetComponent<RectTransform>().sizeDelta.x * (coloringBoard.GetComponent<RectTransform>().localScale.x - 1) / 2;
                // Screen midpoint of the two touches, which is the pinch's anchor point.
                Vector2 screenMidpoint = new Vector2((Input.GetTouch(0).position.x + Input.GetTouch(1).position.x) / 2f, (Input.GetTouch(0).position.y + Input.GetTouch(1).position.y) / 2f);
                Vector2 pivot;
                // Converts the midpoint into the local space of the object named "Canvas", the
                // same space OnPointerDown used.
                RectTransformUtility.ScreenPointToLocalPointInRectangle(GameObject.Find("Canvas").transform as RectTransform, screenMidpoint, Camera.main, out pivot); 
                // Places the board at midpoint + offset*scale, with the offset stored divided by
                // the scale at pinch start. The board point under the fingers therefore stays
                // under them: an offset of (-10,0) taken at scale 2 is stored as (-5,0) and
                // becomes (-20,0) at scale 4. The result is then clamped.
                coloringBoard.GetComponent<RectTransform>().anchoredPosition = new Vector2(Mathf.Clamp((pivot + twoFingerDragOffset * coloringBoard.localScale.x).x, -clamper, clamper), Mathf.Clamp((pivot + twoFingerDragOffset * coloringBoard.localScale.x).y, -clamper, clamper));
            }

            // Copies only when scale or position differ, keeping the number labels aligned with
            // the board after pinch, drag or animations.
            if ((gamePanelCanvas_GamePanel_ColoringBoard.localScale != coloringBoard.localScale) || (gamePanelCanvas_GamePanel_ColoringBoard.GetComponent<RectTransform>().anchoredPosition != coloringBoard.GetComponent<RectTransform>().anchoredPosition))
            {
                gamePanelCanvas_GamePanel_ColoringBoard.localScale = coloringBoard.localScale;
                gamePanelCanvas_GamePanel_ColoringBoard.GetComponent<RectTransform>().anchoredPosition = coloringBoard.GetComponent<RectTransform>().anchoredPosition;
            }
        }

        /// <summary>
        /// 进入涂色面板调用此方法
        /// </summary>
        public override void OnEnter()
        {
            base.OnEnter();
            gamePanelCanvas_GamePanel.SetActive(true);
            // InitGame is a coroutine because it waits for frames and for the line-art download
            // callback.
            StartCoroutine(InitGame());
            // For one application identifier the banner appears on a 50% random draw; for every
            // other identifier it always appears.
            if (Application.identifier.Equals("com.caltevel.digitalcoloring.haiwai"))
            {
                float random = UnityEngine.Random.Range(0f, 1f);
                if (random < 0.5f)
                    globalControl.AddBannerAds();
            }
            else
            {
                globalControl.AddBannerAds();
            }
            // Prepares interstitial and rewarded-video ads in advance, for ColoringCompleted,
            // OnExit and the hint flow.
            globalControl.InitIntAds();
            globalControl.InitRewardVideo();
        }

        /// <summary>
        /// 游戏面板上显示弹框时调用此方法
        /// </summary>
        public override void OnPause()
        {
            base.OnPause();
            // Hides the UI canvas and banner while a popup covers the panel; OnResume restores
            // both.
            gamePanelCanvas_GamePanel.SetActive(false);
            globalControl.RemoveBannerAds();
        }

        /// <summary>
        /// 关闭弹出面板后调用此方法
        /// </summary>
        public override void OnResume()
        {
            base.OnResume();
            gamePanelCanvas_GamePanel.SetActive(true);
            // Same banner rule as OnEnter: a 50% chance for one identifier, always for the rest.
            if (Application.identifier.Equals("com.caltevel.digitalcoloring.haiwai"))
            {
                float random = UnityEngine.Random.Range(0f, 1f);
                if (random < 0.5f)
                    globalControl.AddBannerAds();
            }
            else
            {
                globalControl.AddBannerAds();
            }
        }

        /// <summary>
        /// 离开涂色面板调用此方法
        /// </summary>
        public override void OnExit()
        {
            base.OnExit();
            gamePanelCanvas_GamePanel.SetActive(false);
            globalControl.RemoveBannerAds();
            // The interstitial on exit shows on a 30% draw for one identifier and always for
            // others.
            if (Application.identifier.Equals("com.caltevel.digitalcoloring.haiwai"))
            {
                float random = UnityEngine.Random.Range(0f, 1f);
                if (random < 0.3f)
                    globalControl.ShowInt();
            }
            else
            {
                globalControl.ShowInt();
            }
        }

        /// <summary>
        /// Releases per-picture state so the next InitGame starts fresh. It nulls
        /// curGameTextureItem and dict_DigitalPart, so nothing that reads them should run
        /// afterwards.
        /// </summary>
        public override void RecyclingResources()
        {
            base.RecyclingResources();
            rawImg_LineDraft.texture = null;
            rawImg_LineDraft1.texture = null;
            //清理meshFilerList
            GameObject[] extraMeshObjects = new GameObject[list_meshFilter.Count - 1];
            // Collects the clones from index 1 on; index 0 is the scene's meshFilter_LineDraft,
            // which is kept.
            for (int i = 1; i < list_meshFilter.Count; i++)
            {
                extraMeshObjects[i - 1] = list_meshFilter[i].gameObject;
            }
            // The kept mesh is cleared rather than destroyed so the next picture can refill it.
            meshFilter_LineDraft.mesh.Clear();
            // The list is reset to just the original before the clones are destroyed, so no later
            // code uses a destroyed filter.
            list_meshFilter = new List<MeshFilter>() { meshFilter_LineDraft };
            foreach (GameObject go in extraMeshObjects)
            {
                Destroy(go);
            }
            extraMeshObjects = null;
            // Raster mode zeroes both byte buffers (transparent black) and uploads them, so the
            // textures do not show the previous picture. The coloring buffer is loaded into both
            // coloring layers.
            if (!curGameTextureItem.isPureVector)
            {
                Array.Clear(pixels_Coloring, 0, pixels_Coloring.Length);
                (rawImg_Coloring.texture as Texture2D).LoadRawTextureData(pixels_Coloring);
                (rawImg_Coloring.texture as Texture2D).Apply();
                (rawImg_ColorfulColoring.texture as Texture2D).LoadRawTextureData(pixels_Coloring);
                (rawImg_ColorfulColoring.texture as Texture2D).Apply();
                // Turns back on the Mask that ColoringCompleted disables for colorful pictures,
                // and drops the child's full-color texture.
                rawImg_ColorfulColoring.GetComponent<Mask>().enabled = true;
                rawImg_ColorfulColoring.transform.GetChild(0).GetComponent<RawImage>().texture = null;
                Array.Clear(pixels_Prompt, 0, pixels_Prompt.Length);
                (rawImg_Prompt.texture as Texture2D).LoadRawTextureData(pixels_Prompt);
                (rawImg_Prompt.texture as Texture2D).Apply();
            }

            //1个放大的按钮
            if (selectedColorBtnGameObject != null)
            {
                // Shrinks the enlarged color button back before it is returned to the pool.
                selectedColorBtnGameObject.transform.localScale = Vector3.one;
                selectedColorBtnGameObject.transform.Find("node_Selected").gameObject.SetActive(false);
            }

            //清理GameObjectPool
            globalControl.UnSpawnAll("GamePrefabs/text_Digital");
            globalControl.UnSpawnAll("GamePrefabs/btn_Color");

            // ClearParts pairs with ParseParts in InitGame, which also runs only for raster
            // pictures.
            if (!curGameTextureItem.isPureVector)
                curGameTextureItem.textureInfo.ClearParts();
            curGameTextureItem = null;
            dict_DigitalPart = null;
            globalControl.GameFieldManagerClear();
            // Frees assets that are no longer referenced, such as the per-picture textures dropped
            // above.
            Resources.UnloadUnusedAssets();
        }

        /// <summary>
        /// 返回涂色本面板
        /// </summary>
        public override void GoBack()
        {
            //保存历史记录List_HistoricalColoring.Count greater than 0
            base.GoBack();
            //防止涂色完成后还在保存过程中(isColored == false ?)，可以点击退回按钮
            if (canvasGroup.alpha == 0 || canvasGroup.blocksRaycasts == false || globalControl.GetLoadingPanel().gameObject.activeSelf)
                return;
            // Reached only when the panel is visible, accepts raycasts and no loading panel is
            // showing. Logs the picture as left incomplete.
            GlobalControl.Instance.UMEvent("picture", new Dictionary<string, string>()
            {
                { "picture_incomplete",curGameTextureItem.textureInfoName}
            });
            // Plain raster pictures save straight from the coloring texture and pop at once.
            // Colorful and pure-vector pictures capture the screen at end of frame, so the pop is
            // passed in as the callback.
            if (!curGameTextureItem.isPureVector)
            {
                if (!curGameTextureItem.isColorful)
                {
                    Save();
                    uIManager.PopPanel();
                }
                else
                {
                    StartCoroutine(SaveAsync_Colorful(uIManager.PopPanel));
                }
            }
            else
            {
                StartCoroutine(SaveAsync(uIManager.PopPanel));
            }
        }
        /// <summary>
        /// Debug helper. The round count is fixed at Count-1 when the loop starts; with 5 buttons
        /// it runs 4 rounds. Each round selects the lowest remaining color and fills its uncolored
        /// parts.
        /// </summary>
        public void TestButton()
        {
            for (int rounds = colorBtnList.Count - 1, round = 0; round < rounds; round++)
            {
                // AutoColorBtn picks the lowest-numbered remaining button, which sets
                // selectedColorId and selectedColor before the parts are filled.
                AutoColorBtn();
                foreach (Part part in dict_DigitalPart[selectedColorId])
                {
                    if (part.isColored)
                        continue;
                    // Filling the last part of a color removes its button and selects the next
                    // color inside TestDoColor.
                    TestDoColor(part);
                }
            }
        }
        /// <summary>
        /// 消息接收者，更新提示按钮UI
        /// </summary>
        /// <param name="objs"></param>
        private void UpdateTapBarTopUI(params object[] objs)
        {
            // Shows "+" when no hints are left (count zero or below); otherwise shows the count.
            text_NumberOfPrompts.text = globalControl.GetNumberOfProps() <= 0 ? "+" : globalControl.GetNumberOfProps().ToString();
        }

        /// <summary>
        /// 初始化涂色板的MeshFilter
        /// </summary>
        private void InitColoringBoard()
        {
            //通过脚本初始化挂载MeshFilter和MeshRenderer可自动覆盖编辑器模式上挂载的相同组件
            Mesh mesh = coloringBoard.gameObject.AddComponent<MeshFilter>().mesh;
            // The added MeshFilter's mesh is emptied before four corner vertices are written.
            mesh.Clear();
            //找到相对于父节点的世界坐标
            Vector3[] vertices = new Vector3[4];
            // The board is moved to the world origin while its local corners are read, then put
            // back.
            Vector3 originalPosition = coloringBoard.position;
            coloringBoard.position = Vector3.zero;
            coloringBoard.GetComponent<RectTransform>().GetLocalCorners(vertices);
            coloringBoard.position = originalPosition;
            // GetLocalCorners order is bottom-left, top-left, top-right, bottom-right. This
            // matches the UV list, so a raycast textureCoord of (0,0) is bottom-left and (1,1) is
            // top-right.
            mesh.vertices = vertices;

            mesh.uv = new Vector2[] {
                new Vector2 (0, 0),
                new Vector2 (0, 1),
                new Vector2(1, 1),
                new Vector2 (1, 0)
            };
            // Two triangles, 0-1-2 and 0-2-3, cover the quad.
            mesh.triangles = new int[] { 0, 1, 2, 0, 2, 3, };
            // A MeshCollider built from this mesh is what makes RaycastHit.textureCoord available
            // in DoColor.
            coloringBoard.gameObject.AddComponent<MeshCollider>();
        }

        /// <summary>
        /// 游戏面板上的图片对象获取当前需要加载的图片，并初始化数字及颜色按钮
        /// </summary>
        /// <returns></returns>
        IEnumerator InitGame()
        {
            // Waits one frame before resetting the view and reading the current item.
            yield return new WaitForEndOfFrame();
            // Resets zoom, pan and color selection left from a previous picture.
            coloringBoard.localScale = Vector3.one;
            coloringBoard.GetComponent<RectTransform>().anchoredPosition = Vector2.zero;
            selectedColorId = 0;
            selectedColor = new Color32();
            text_RemaingPart.text = "0";
            // The current item is taken from globalControl; every later step reads
            // curGameTextureItem.
            curGameTextureItem = globalControl.GetCurrentGameTextureItem() as TextureItem;
            // Raster pictures build their parts here; pure-vector parts are used without this
            // call.
            if (!curGameTextureItem.isPureVector)
                curGameTextureItem.textureInfo.ParseParts();
            
            // Refreshes the hint count label through the global event.
            globalControl.SendEvent(MethodName.UpdateTapBarTopUI, new object[0]);
            yield return new WaitForEndOfFrame();//等待一帧，等待进入动画结束
            //把底图转换成纹理
            if (string.IsNullOrEmpty(curGameTextureItem.textureInfo.SVGStr))
            {
                // No SVG string: the line art is a PNG shown on both line-draft layers and the
                // meshes are hidden. Only one coloring layer is active: rawImg_Coloring for plain
                // pictures, rawImg_ColorfulColoring for colorful ones.
                rawImg_LineDraft.gameObject.SetActive(true);
            rawImg_LineDraft1.gameObject.SetActive(true);
            rawImg_Coloring.gameObject.SetActive(!curGameTextureItem.isColorful);
                rawImg_Prompt.gameObject.SetActive(true);
                rawImg_ColorfulColoring.gameObject.SetActive(curGameTextureItem.isColorful);
                foreach (var item in list_meshFilter)
                {
                    item.gameObject.SetActive(false);
                }
                // savePath is the local cache location and resPath the remote source, both keyed
                // by folder and picture name.
                string savePath = string.Format("Album/{0}/LineDraft/{1}", curGameTextureItem.textureInfoFolderName, curGameTextureItem.textureInfoName);
                string resPath = string.Format("https://assets.example/V2/TextureInfoFolder_v4/{0}/LineDraft/{1}.png", curGameTextureItem.textureInfoFolderName, curGameTextureItem.textureInfoName);
                
                globalControl.LoadTexture2D(savePath, resPath, (string error, Texture2D texture2D) =>
                {
                    // On a download error the failure is logged and the line-art textures stay
                    // unset.
                    if (!string.IsNullOrEmpty(error))
                    {
                        Debug.LogError(error);
                        return;
                    }
                    rawImg_LineDraft.texture = texture2D;
                    rawImg_LineDraft1.texture = texture2D;
                });
            }
            else
            {
                // An SVG is present. Raster pictures hide the PNG line art and draw the SVG
                // outline as a mesh. Pure-vector pictures hide every RawImage layer and draw
                // everything as meshes.
                if(!curGameTextureItem.isPureVector)
                {
                    rawImg_LineDraft.gameObject.SetActive(false);
                    rawImg_LineDraft1.gameObject.SetActive(false);
                    rawImg_Coloring.gameObject.SetActive(!curGameTextureItem.isColorful);
                    rawImg_Prompt.gameObject.SetActive(true);
                    rawImg_ColorfulColoring.gameObject.SetActive(curGameTextureItem.isColorful);
                    rawImg_ColorfulColoring.GetComponent<Mask>().enabled = true;
                }
                else
                {
                    rawImg_LineDraft.gameObject.SetActive(false);
                    rawImg_LineDraft1.gameObject.SetActive(false);
                    rawImg_Coloring.gameObject.SetActive(false);
                    rawImg_ColorfulColoring.gameObject.SetActive(false);
                    rawImg_Prompt.gameObject.SetActive(false);
                }
                foreach (MeshFilter meshFilter in list_meshFilter)
                {
                    meshFilter.gameObject.SetActive(true);
                }
                // Tessellates only when this texture info has no cached geometry yet (SVGGeometry
                // for raster, List_PureVectorGeometrys for pure vector). Reopening the same
                // picture reuses the result.
                if ((!curGameTextureItem.isPureVector && curGameTextureItem.textureInfo.SVGGeometry == null)|| (curGameTextureItem.isPureVector && curGameTextureItem.textureInfo.List_PureVectorGeometrys==null))
                {
                    using (var sr = new StringReader(curGameTextureItem.textureInfo.SVGStr))
                    {
                        var sceneInfo = SVGParser.ImportSVG(sr);
                        // Pure-vector pictures use a finer SamplingStepSize (0.1 instead of 1)
                        // when turning curves into triangles.
                        var options = new VectorUtils.TessellationOptions()
                        {
                            StepDistance = 1.0f,
                            SamplingStepSize = !curGameTextureItem.isPureVector?1:0.1f
                        };

                        var geos = VectorUtils.TessellateScene(sceneInfo.Scene, options);
                        curGameTextureItem.textureInfo.SetSVGGeometry(geos);
                    }
                }
                if (!curGameTextureItem.isPureVector)
                {
                    // The last FillMesh argument is SVG pixels per unit. scale = SVGWidth/1024, or
                    // 1 when the width is 0, so a 2048-wide SVG gives 2 and fits 1024 units.
                    float scale = curGameTextureItem.textureInfo.SVGWidth != 0 ? (float)(curGameTextureItem.textureInfo.SVGWidth) / 1024 : 1;
                    VectorUtils.FillMesh(meshFilter_LineDraft.mesh, curGameTextureItem.textureInfo.SVGGeometry, scale);
                }
                else
                {
                    // Uncolored parts start white; parts already marked colored keep their color.
                    foreach(Part item in curGameTextureItem.textureInfo.PartsList)
                    {
                        if (item.isColored)
                            continue;
                        item.Geom.Color = Color.white;
                    }
                    // When the filter count differs from the geometry group count, clones of
                    // filter 0 are added, each at its own depth offset (-1, -2, ...). Filter i
                    // later shows geometry group i.
                    if (list_meshFilter.Count != curGameTextureItem.textureInfo.List_PureVectorGeometrys.Count)
                    {
                        for (int j = 0; j < curGameTextureItem.textureInfo.List_PureVectorGeometrys.Count - 1; j++)
                        {
                            GameObject go = UnityEngine.Object.Instantiate(list_meshFilter[0].gameObject, list_meshFilter[0].transform.parent,false);
                            go.transform.GetComponent<RectTransform>().anchoredPosition3D = new Vector3(0, 0, -(j+1));
                            list_meshFilter.Add(go.GetComponent<MeshFilter>());
                        }
                    }
                    yield return null;
                    for (int i=0;i< curGameTextureItem.textureInfo.List_PureVectorGeometrys.Count; i++)
                    {
                        // Fills each mesh filter i with geometry group i at 1 SVG pixel per unit.
                        VectorUtils.FillMesh(list_meshFilter[i].mesh, curGameTextureItem.textureInfo.List_PureVectorGeometrys[i], 1);
                    }
                }
            }
            if (!curGameTextureItem.isPureVector)
            {
                //如果需要将图片分成多份区域需要修改此处
                pixels_Coloring = new byte[curGameTextureItem.textureInfo.TexWidth * curGameTextureItem.textureInfo.TexHeight * 4];
                // Both buffers hold 4 bytes (RGBA) per pixel and start zeroed, i.e. fully
                // transparent.
                pixels_Prompt = new byte[curGameTextureItem.textureInfo.TexWidth * curGameTextureItem.textureInfo.TexHeight * 4];
                // The full-color image is decoded into the overlay's child RawImage. It shows
                // through rawImg_ColorfulColoring's Mask until ColoringCompleted turns the Mask
                // off.
                Texture2D texture2D = new Texture2D(1024, 1024, TextureFormat.RGBA32, false);
                texture2D.LoadImage(curGameTextureItem.textureInfo.ColorfulPng);
                rawImg_ColorfulColoring.transform.GetChild(0).GetComponent<RawImage>().texture = texture2D;
            }
            else
            {
                // Pure-vector pictures decode RecolorPng only to get pixels_RecolorPng for hit
                // testing.
                Texture2D texture2D = new Texture2D(1024, 1024, TextureFormat.RGBA32, false);
                texture2D.LoadImage(curGameTextureItem.textureInfo.RecolorPng);
                pixels_RecolorPng = texture2D.GetPixels32();
            }
            #region 加载历史记录
            // Replays the saved part ids to rebuild the painted state and coloredPartCount.
            coloredPartCount = 0;
            if(curGameTextureItem.HistoricalObj.List_HistoricalColoring.Count>0)
            {
                // Ids with no matching part in the current texture info are collected first and
                // removed afterwards, because the list cannot be changed while it is being
                // enumerated.
                List<int> missingPartIds = new List<int>();
                foreach (int partId in curGameTextureItem.HistoricalObj.List_HistoricalColoring)
                {
                    if (curGameTextureItem.textureInfo.ContainsPartId(partId))
                        continue;
                    missingPartIds.Add(partId);
                }
                if(missingPartIds.Count>0)
                {
                    Debug.Log("历史记录与当前textureinfo存在不匹配");
                    foreach (var partId in missingPartIds)
                    {
                        curGameTextureItem.HistoricalObj.List_HistoricalColoring.Remove(partId);
                    }
                    missingPartIds.Clear();
                    missingPartIds = null;
                }
                // A raster part writes its color at byte (y*TexWidth + x)*4; pixel (3,2) with
                // TexWidth 1024 starts at (2*1024+3)*4 = 8204. A pure-vector part has its geometry
                // color set instead.
                foreach (int partId in curGameTextureItem.HistoricalObj.List_HistoricalColoring)
                {
                    foreach (Part part in curGameTextureItem.textureInfo.PartsList)
                    {
                        if (part.PartId.Equals(partId))
                        {
                            if (!curGameTextureItem.isPureVector)
                            {
                                foreach (Vec2 vec2 in part.PixelsVectors)
                                {
                                    int start = (vec2.y * curGameTextureItem.textureInfo.TexWidth + vec2.x) * 4;
                                    pixels_Coloring[start] = part.PartColor.r;
                                    pixels_Coloring[start + 1] = part.PartColor.g;
                                    pixels_Coloring[start + 2] = part.PartColor.b;
                                    pixels_Coloring[start + 3] = part.PartColor.a;
                                }
                            }
                            else
                            {
                                part.Geom.Color = part.PartColor;
                            }
                            // Marking the part colored makes the label, button and hit-test loops
                            // skip it. The break stops at the first part with the matching id.
                            part.isColored = true;
                            coloredPartCount++;
                            break;
                        }
                    }
                }
            }
            #endregion
            //同步涂色和提前两个像素数据数组，并应用在rawImg上
            if (!curGameTextureItem.isPureVector)
            {
                // Uploads the buffer to whichever coloring layer is active for this picture type;
                // the prompt layer starts empty.
                if (!curGameTextureItem.isColorful)
                {
                    (rawImg_Coloring.texture as Texture2D).LoadRawTextureData(pixels_Coloring);
                    (rawImg_Coloring.texture as Texture2D).Apply();
                }
                else
                {
                    (rawImg_ColorfulColoring.texture as Texture2D).LoadRawTextureData(pixels_Coloring);
                    (rawImg_ColorfulColoring.texture as Texture2D).Apply();
                }
                (rawImg_Prompt.texture as Texture2D).LoadRawTextureData(pixels_Prompt);
                (rawImg_Prompt.texture as Texture2D).Apply();
            }
            else
            {
                // Rebuilds every mesh so the replayed geometry colors appear.
                for (int i = 0; i < curGameTextureItem.textureInfo.List_PureVectorGeometrys.Count; i++)
                {
                    VectorUtils.FillMesh(list_meshFilter[i].mesh, curGameTextureItem.textureInfo.List_PureVectorGeometrys[i], 1);
                }
            }
            // Percentage is rounded down: 7 of 30 parts gives 23.33, shown as 23%. The fill amount
            // uses the same ratio without rounding.
            text_ColoringProgress.text = string.Format("{0}%", Mathf.FloorToInt((float)coloredPartCount / curGameTextureItem.textureInfo.PartsList.Count * 100));
            img_ColoringProgress.fillAmount = (float)coloredPartCount / curGameTextureItem.textureInfo.PartsList.Count;

            //初始化
            dict_DigitalPart = new Dictionary<int, List<Part>>();
            // Rebuilt on every InitGame; RecyclingResources returns the pooled objects these refer
            // to.
            colorBtnList = new List<GameObject>();
            dict_NumberText = new Dictionary<Part, GameObject>();

            //设置数字UI，设置可点区域并对数字按照颜色分类
            foreach (Part part in curGameTextureItem.textureInfo.PartsList)
            {
                // Parts already colored get neither a label nor a slot in dict_DigitalPart, so
                // remainPartCount only counts work still open.
                if (part.isColored)//已经涂色过的不再显示颜色按钮和数字
                    continue;

                //生成提示用的UI
                GameObject go_Num = globalControl.Spawn("GamePrefabs/text_Digital", gamePanelCanvas_GamePanel_ColoringBoard.Find("container_text_Digital"));

                //对存储数字UI的字典结构初始化
                dict_NumberText.Add(part, go_Num);

                //设置数字UI的数字，位置，缩放
                go_Num.GetComponent<Text>().text = part.ColorId.ToString();
                // Label size is 100 when MaxR > 3 and 200 otherwise, with scale MaxR/100. MaxR 40
                // gives 100 at 0.4, shown as 40 units. MaxR 2 gives 200 at 0.02, shown as 4 units.
                RectTransform rt = go_Num.transform as RectTransform;
                float size = part.MaxR > 3 ? 100f : 200f;
                rt.sizeDelta = new Vector2(size, size);
                float labelScale = part.MaxR / 100f;
                rt.localScale = new Vector2(labelScale, labelScale);
                // Pure-vector centre points have y flipped against 1024; raster centre points are
                // used as they are.
                rt.anchoredPosition = new Vector2(part.CenterPoint.x, curGameTextureItem.isPureVector?1024 - part.CenterPoint.y:part.CenterPoint.y);

                //存储两个字典结构数据
                if (!dict_DigitalPart.ContainsKey(part.ColorId))
                {

                    //生成颜色按钮
                    GameObject colorbtn = globalControl.Spawn("GamePrefabs/btn_Color", container_btn_Color);
                    //先移除所有监听，防止多次响应
                    colorbtn.GetComponent<Button>().onClick.RemoveAllListeners();
                    //添加监听，设置将要显示的颜色
                    colorbtn.GetComponent<Button>().onClick.AddListener(() => SelectColor(part.ColorId, part.PartColor, colorbtn));
                    //设置颜色按钮的颜色和别名
                    colorbtn.GetComponent<Image>().color = part.PartColor;
                    // The button label shows the numeric ColorId, which the sort below parses back
                    // with int.Parse.
                    colorbtn.transform.Find("text_ColorId").GetComponent<Text>().text = part.ColorId.ToString();
                    // Label color follows lightness (max+min)/2 in integer math. For (255,200,0)
                    // this is (255+0)/2 = 127, not above 128, so the text is white.
                    int max = Mathf.Max(new int[] { part.PartColor.r, part.PartColor.g, part.PartColor.b});
                    int min = Mathf.Min(new int[] { part.PartColor.r, part.PartColor.g, part.PartColor.b });
                    colorbtn.transform.Find("text_ColorId").GetComponent<Text>().color = (max + min) / 2 > 128 ? Color.black : Color.white;

                    // The first part seen for a ColorId creates its list and button, and the
                    // button's captured color comes from that part. Later parts with the same
                    // ColorId only join the list.
                    dict_DigitalPart.Add(part.ColorId, new List<Part>());
                    colorBtnList.Add(colorbtn);
                }
                dict_DigitalPart[part.ColorId].Add(part);
            }
            // Sorts buttons by ColorId in descending order. For ids 3,1,2 the result is 3,2,1.
            colorBtnList.Sort((GameObject left, GameObject right) => {
                int leftId = int.Parse(left.transform.Find("text_ColorId").GetComponent<Text>().text);
                int rightId = int.Parse(right.transform.Find("text_ColorId").GetComponent<Text>().text);
                return leftId < rightId ? 1 : (leftId == rightId ? 0 : -1);
            });
            foreach (GameObject go in colorBtnList)
            {
                // Moving each to first sibling in descending order leaves the container ascending
                // (1,2,3). The last list element is the smallest id, which AutoColorBtn selects.
                go.transform.SetAsFirstSibling();
            }
            // Starts with the lowest-numbered remaining color selected.
            AutoColorBtn();
            //关闭加载面板
            globalControl.GetLoadingPanel().HideLoading();
        }

        /// <summary>
        /// 自动点击最后一个按钮
        /// </summary>
        private void AutoColorBtn()
        {
            // No buttons left means every color is done, so nothing is selected.
            if (colorBtnList.Count <= 0)
                return;
            // Invokes the last button's click, i.e. SelectColor for the smallest remaining
            // ColorId, because InitGame sorted the list in descending order.
            colorBtnList[colorBtnList.Count - 1].GetComponent<Button>().onClick.Invoke();
        }

        /// <summary>
        /// 选择颜色通过点击颜色按钮触发此方法
        /// </summary>
        /// <param name="colorId"></param>
        /// <param name="color"></param>
        /// <param name="btnColorGameObject"></param>
        private void SelectColor(int colorId, Color32 color, GameObject btnColorGameObject)
        {
            // Selection state read by DoColor, GetTouchPart and FindPart.
            selectedColorId = colorId;
            selectedColor = color;
            // Only one button is enlarged at a time; the previous one is shrunk and unmarked
            // first.
            if (selectedColorBtnGameObject != null)
            {
                selectedColorBtnGameObject.transform.localScale = Vector3.one;
                selectedColorBtnGameObject.transform.Find("node_Selected").gameObject.SetActive(false);
            }
            selectedColorBtnGameObject = btnColorGameObject;
            // Enlarges the chosen button to 1.3 and marks it selected.
            btnColorGameObject.transform.localScale = new Vector3(1.3f, 1.3f, 1.3f);
            btnColorGameObject.transform.Find("node_Selected").gameObject.SetActive(true);
            //变暗已涂色的区域，亮显正在涂色的区域
            List<int> meshIndices = new List<int>();
            if (!curGameTextureItem.isPureVector)
            {
                // Raster mode clears all highlight pixels, then paints only this color's open
                // parts below.
                Array.Clear(pixels_Prompt, 0, pixels_Prompt.Length);
            }
            else
            {
                // Pure-vector mode turns uncolored parts of other colors back to white and records
                // which mesh groups changed. The group is GeomIndex divided by ten, rounded down:
                // GeomIndex 37 is group 3.
                foreach (int id in dict_DigitalPart.Keys)
                {
                    if (id.Equals(colorId))
                        continue;
                    foreach (Part item in dict_DigitalPart[id])
                    {
                        if (item.isColored)
                            continue;
                        item.Geom.Color = Color.white;
                        int index = Mathf.FloorToInt(item.GeomIndex / 10);
                        if (!meshIndices.Contains(index))
                        {
                            meshIndices.Add(index);
                        }
                    }
                }
            }
            // Refills only the groups that changed, not every mesh.
            foreach (int index in meshIndices)
            {
                VectorUtils.FillMesh(list_meshFilter[index].mesh, curGameTextureItem.textureInfo.List_PureVectorGeometrys[index], 1);
            }
            // Starts a fresh group list for the highlight pass.
            meshIndices=new List<int>();
            // Counts open parts of this color. DoColor decrements it, and at zero it removes the
            // button.
            remainPartCount = 0;
            foreach (Part item in dict_DigitalPart[colorId])
            {
                if (item.isColored)
                    continue;
                if (!curGameTextureItem.isPureVector)
                {
                    foreach (Vec2 vec2 in item.PixelsVectors)
                    {
                        int start = (vec2.y * curGameTextureItem.textureInfo.TexWidth + vec2.x) * 4;
                        // Highlight pixels are opaque gray (100,100,100,255) over each open part
                        // of this color.
                        pixels_Prompt[start] = 100;
                        pixels_Prompt[start + 1] = 100;
                        pixels_Prompt[start + 2] = 100;
                        pixels_Prompt[start + 3] = 255;
                    }
                }
                else if (item.PartColor.Equals(selectedColor))
                {
                    // Only parts whose PartColor equals selectedColor turn gray, although every
                    // open part of this ColorId is counted in remainPartCount.
                    item.Geom.Color = new Color32(100, 100, 100, 255);
                    int index = Mathf.FloorToInt(item.GeomIndex / 10);
                    if (!meshIndices.Contains(index))
                    {
                        meshIndices.Add(index);
                    }
                }
                remainPartCount++;
            }
            // Raster highlights are uploaded once after all parts are written.
            if (!curGameTextureItem.isPureVector)
            {
                (rawImg_Prompt.texture as Texture2D).LoadRawTextureData(pixels_Prompt);
                (rawImg_Prompt.texture as Texture2D).Apply();
            }
            else
            {
                foreach (int index in meshIndices)
                {
                    VectorUtils.FillMesh(list_meshFilter[index].mesh, curGameTextureItem.textureInfo.List_PureVectorGeometrys[index], 1);
                }
            }
            meshIndices = null;
            text_RemaingPart.text = remainPartCount.ToString();
        }

        /// <summary>
        /// 涂色处理
        /// </summary>
        private void DoColor()
        {
            // Id 0 with a zero color means nothing is selected, which is the state after the last
            // color finishes. The Color32 is cast to Color to compare with default.
            if (selectedColorId == 0 || (Color)selectedColor == default(Color))
                return;
            // Input.mousePosition carries the touch position on touch devices, since Unity
            // simulates the mouse from touches by default.
            Ray ray = Camera.main.ScreenPointToRay(Input.mousePosition);
            // Hits the MeshCollider added in InitColoringBoard. Anything else, or no hit at all,
            // ends the tap.
            bool isCollider = Physics.Raycast(ray, out RaycastHit hit);
            if (!isCollider)
                return;
            if (hit.collider.gameObject != coloringBoard.gameObject)
                return;

            //伪点击取点
            Vec2 pixelsPos = new Vec2((int)(hit.textureCoord.x * 1024), (int)(hit.textureCoord.y * 1024));
            // The tap's textureCoord times 1024 gives the board pixel: (0.5, 0.25) becomes (512,
            // 256). GetTouchPart then searches only open parts of the selected color.
            Part touchPart = GetTouchPart(pixelsPos);
            
            // A null part colors nothing, but the completion check at the end still runs.
            if (touchPart != null)
            {
                if (!curGameTextureItem.isPureVector)
                {
                    // Removes the part's label from the dictionary and the pool so it no longer
                    // shows.
                    GameObject go_Num = dict_NumberText[touchPart];
                    dict_NumberText.Remove(touchPart);
                    globalControl.UnSpawn(go_Num);

                    // Writes the selected color into every pixel of the part, at byte (y*TexWidth
                    // + x)*4, then uploads the whole buffer.
                    foreach (Vec2 vec2 in touchPart.PixelsVectors)
                    {
                        //画板位置
                        int start = (vec2.y * curGameTextureItem.textureInfo.TexWidth + vec2.x) * 4;
                        pixels_Coloring[start] = selectedColor.r;
                        pixels_Coloring[start + 1] = selectedColor.g;
                        pixels_Coloring[start + 2] = selectedColor.b;
                        pixels_Coloring[start + 3] = selectedColor.a;
                    }
                    if (!curGameTextureItem.isColorful)
                    {
                        (rawImg_Coloring.texture as Texture2D).LoadRawTextureData(pixels_Coloring);
                        (rawImg_Coloring.texture as Texture2D).Apply();
                    }
                    else
                    {
                        (rawImg_ColorfulColoring.texture as Texture2D).LoadRawTextureData(pixels_Coloring);
                        (rawImg_ColorfulColoring.texture as Texture2D).Apply();
                    }

                    // Keeps the counters in step: one more colored part, one less open part of
                    // this color.
                    touchPart.isColored = true;
                    coloredPartCount++;
                    remainPartCount--;

                    // Last part of this color: clears the selection, removes and unspawns the
                    // button, selects the next lowest color, and vibrates if vibration is enabled.
                    if (remainPartCount <= 0)
                    {
                        selectedColorId = 0;
                        selectedColor = new Color32();
                        //1个放大的按钮
                        selectedColorBtnGameObject.transform.localScale = Vector3.one;
                        selectedColorBtnGameObject.transform.Find("node_Selected").gameObject.SetActive(false);
                        colorBtnList.Remove(selectedColorBtnGameObject);
                        globalControl.UnSpawn(selectedColorBtnGameObject);
                        AutoColorBtn();

                        //较长震动
                        if (Setting_panel.Vibration)
                            Setting_panel.VibrationLong();
                    }

                    text_RemaingPart.text = remainPartCount.ToString();
                    text_ColoringProgress.text = string.Format("{0}%", Mathf.FloorToInt((float)coloredPartCount / curGameTextureItem.textureInfo.PartsList.Count * 100));
                    img_ColoringProgress.fillAmount = (float)coloredPartCount / curGameTextureItem.textureInfo.PartsList.Count;
                    // The record stores the shown percentage string and appends the part id. Save
                    // later serializes both, and InitGame replays the ids.
                    curGameTextureItem.HistoricalObj.SetColoringProgress(text_ColoringProgress.text);
                    curGameTextureItem.HistoricalObj.List_HistoricalColoring.Add(touchPart.PartId);
                }
                else
                {
                    // Pure-vector mode gives the geometry its own PartColor and refills only its
                    // mesh group (GeomIndex/10).
                    GameObject go_Num = dict_NumberText[touchPart];
                    dict_NumberText.Remove(touchPart);
                    globalControl.UnSpawn(go_Num);
                    touchPart.Geom.Color = touchPart.PartColor;
                    int index = Mathf.FloorToInt(touchPart.GeomIndex / 10);
                    VectorUtils.FillMesh(list_meshFilter[index].mesh, curGameTextureItem.textureInfo.List_PureVectorGeometrys[index], 1);
                    
                    touchPart.isColored = true;
                    coloredPartCount++;
                    remainPartCount--;

                    // Same end-of-color handling as the raster branch, without the vibration.
                    if (remainPartCount <= 0)
                    {
                        selectedColorId = 0;
                        selectedColor = new Color32();
                        //1个放大的按钮
                        selectedColorBtnGameObject.transform.localScale = Vector3.one;
                        selectedColorBtnGameObject.transform.Find("node_Selected").gameObject.SetActive(false);
                        colorBtnList.Remove(selectedColorBtnGameObject);
                        globalControl.UnSpawn(selectedColorBtnGameObject);
                        AutoColorBtn();
                    }

                    text_RemaingPart.text = remainPartCount.ToString();
                    text_ColoringProgress.text = string.Format("{0}%", Mathf.FloorToInt((float)coloredPartCount / curGameTextureItem.textureInfo.PartsList.Count * 100));
                    img_ColoringProgress.fillAmount = (float)coloredPartCount / curGameTextureItem.textureInfo.PartsList.Count;
                    curGameTextureItem.HistoricalObj.SetColoringProgress(text_ColoringProgress.text);
                    curGameTextureItem.HistoricalObj.List_HistoricalColoring.Add(touchPart.PartId);
                }
            }

            //涂满区域判断
            if (img_ColoringProgress.fillAmount != 1)
                return;

            // Completion needs fillAmount to be exactly 1, i.e. coloredPartCount equal to
            // PartsList.Count (30/30 = 1).
            StartCoroutine(ColoringCompleted());
        }

        /// <summary>
        /// Colors a given part with the same steps as DoColor, but with no raycast, no selection
        /// check and no vibration. Used by TestButton.
        /// </summary>
        private void TestDoColor(Part touchPart)
        {
            if (touchPart != null)
            {
                if (!curGameTextureItem.isPureVector)
                {
                    // Assumes the part still has a label in dict_NumberText, which holds for open
                    // parts taken from dict_DigitalPart.
                    GameObject go_Num = dict_NumberText[touchPart];
                    dict_NumberText.Remove(touchPart);
                    globalControl.UnSpawn(go_Num);

                    foreach (Vec2 vec2 in touchPart.PixelsVectors)
                    {
                        //画板位置
                        int start = (vec2.y * curGameTextureItem.textureInfo.TexWidth + vec2.x) * 4;
                        pixels_Coloring[start] = selectedColor.r;
                        pixels_Coloring[start + 1] = selectedColor.g;
                        pixels_Coloring[start + 2] = selectedColor.b;
                        pixels_Coloring[start + 3] = selectedColor.a;
                    }
                    if (!curGameTextureItem.isColorful)
                    {
                        (rawImg_Coloring.texture as Texture2D).LoadRawTextureData(pixels_Coloring);
                        (rawImg_Coloring.texture as Texture2D).Apply();
                    }
                    else
                    {
                        (rawImg_ColorfulColoring.texture as Texture2D).LoadRawTextureData(pixels_Coloring);
                        (rawImg_ColorfulColoring.texture as Texture2D).Apply();
                    }

                    // Counter updates match DoColor, so the progress and record stay consistent
                    // for test fills.
                    touchPart.isColored = true;
                    coloredPartCount++;
                    remainPartCount--;

                    // At zero the next color is auto-selected, changing selectedColor for
                    // TestButton's following round.
                    if (remainPartCount <= 0)
                    {
                        selectedColorId = 0;
                        selectedColor = new Color32();
                        //1个放大的按钮
                        selectedColorBtnGameObject.transform.localScale = Vector3.one;
                        selectedColorBtnGameObject.transform.Find("node_Selected").gameObject.SetActive(false);
                        colorBtnList.Remove(selectedColorBtnGameObject);
                        globalControl.UnSpawn(selectedColorBtnGameObject);
                        AutoColorBtn();
                    }

                    text_RemaingPart.text = remainPartCount.ToString();
                    text_ColoringProgress.text = string.Format("{0}%", Mathf.FloorToInt((float)coloredPartCount / curGameTextureItem.textureInfo.PartsList.Count * 100));
                    img_ColoringProgress.fillAmount = (float)coloredPartCount / curGameTextureItem.textureInfo.PartsList.Count;
                    curGameTextureItem.HistoricalObj.SetColoringProgress(text_ColoringProgress.text);
                    curGameTextureItem.HistoricalObj.List_HistoricalColoring.Add(touchPart.PartId);
                }
                else
                {
                    GameObject go_Num = dict_NumberText[touchPart];
                    dict_NumberText.Remove(touchPart);
                    globalControl.UnSpawn(go_Num);
                    // Recolors the geometry and refills only its mesh group, as in DoColor.
                    touchPart.Geom.Color = touchPart.PartColor;
                    int index = Mathf.FloorToInt(touchPart.GeomIndex / 10);
                    VectorUtils.FillMesh(list_meshFilter[index].mesh, curGameTextureItem.textureInfo.List_PureVectorGeometrys[index], 1);

                    touchPart.isColored = true;
                    coloredPartCount++;
                    remainPartCount--;

                    if (remainPartCount <= 0)
                    {
                        selectedColorId = 0;
                        selectedColor = new Color32();
                        //1个放大的按钮
                        selectedColorBtnGameObject.transform.localScale = Vector3.one;
                        selectedColorBtnGameObject.transform.Find("node_Selected").gameObject.SetActive(false);
                        colorBtnList.Remove(selectedColorBtnGameObject);
                        globalControl.UnSpawn(selectedColorBtnGameObject);
                        AutoColorBtn();
                    }

                    text_RemaingPart.text = remainPartCount.ToString();
                    text_ColoringProgress.text = string.Format("{0}%", Mathf.FloorToInt((float)coloredPartCount / curGameTextureItem.textureInfo.PartsList.Count * 100));
                    img_ColoringProgress.fillAmount = (float)coloredPartCount / curGameTextureItem.textureInfo.PartsList.Count;
                    curGameTextureItem.HistoricalObj.SetColoringProgress(text_ColoringProgress.text);
                    curGameTextureItem.HistoricalObj.List_HistoricalColoring.Add(touchPart.PartId);
                }
            }

            //涂满区域判断
            if (img_ColoringProgress.fillAmount != 1)
                return;

            // Completion starts the same finishing sequence as a real tap.
            StartCoroutine(ColoringCompleted());
        }
        /// <summary>
        /// 处理压着目标色块某个点染色
        /// </summary>
        /// <param name="pixelsPos"></param>
        private Part GetTouchPart(Vec2 pixelsPos)
        {
            // First pass: the exact tap pixel. Second pass: pixels in the disc around it. The
            // first open part of the selected color that matches is returned.
            Part touchPart = null;
            foreach (Part part in dict_DigitalPart[selectedColorId])
            {
                if (part.isColored)
                    continue;
                if (!curGameTextureItem.isPureVector)
                {
                    // A cheap bounding-box test runs before the linear Contains scan over the
                    // part's pixel list.
                    if (pixelsPos.x >= part.PosXMin
                        && pixelsPos.x <= part.PosXMax
                        && pixelsPos.y >= part.PosYMin
                        && pixelsPos.y <= part.PosYMax
                        && part.PixelsVectors.Contains(pixelsPos))
                    {
                        touchPart = part;
                        break;
                    }
                }
                else
                {
                    // Pure-vector mode compares the RecolorPng pixel at the tap with the part's
                    // ColorIndex.
                    Color32 recolorPixel = pixels_RecolorPng[pixelsPos.y * 1024 + pixelsPos.x];
                    if (part.ColorIndex.Equals(recolorPixel))
                    {
                        touchPart = part;
                        break;
                    }
                }
            }
            if (touchPart != null)
            {
                return touchPart;
            }
            //伪点击后半段
            List<Vec2> nearbyPixels = new List<Vec2>();
            // Collects disc offsets row by row, starting at y offset -20. The centre pixel and
            // anything outside 0..1023 are skipped.
            for (int i = 0; i <= touchCircleRadius * 2; i++)
            {
                for (int x = 0; x <= touchCircleRadius * 2; x++)
                {
                    int index = i * (touchCircleRadius * 2 + 1) + x;
                    if (!touchCircle[index])
                        continue;
                    int posX = pixelsPos.x + (x - touchCircleRadius);
                    int posY = pixelsPos.y + (i - touchCircleRadius);
                    Vec2 pos = new Vec2(posX, posY);
                    if (pixelsPos.Equals(pos) || pos.x < 0 || pos.x > 1023 || pos.y < 0 || pos.y > 1023)
                        continue;
                    nearbyPixels.Add(pos);
                }
            }
            // Positions are tried in collection order, so the first matching position wins, not
            // necessarily the closest. Every candidate scans all open parts of the color.
            foreach (Vec2 nearbyPos in nearbyPixels)
            {
                foreach (Part part in dict_DigitalPart[selectedColorId])
                {
                    if (part.isColored)
                        continue;
                    if (!curGameTextureItem.isPureVector)
                    {
                        if (nearbyPos.x >= part.PosXMin
                            && nearbyPos.x <= part.PosXMax
                            && nearbyPos.y >= part.PosYMin
                            && nearbyPos.y <= part.PosYMax
                            && part.PixelsVectors.Contains(nearbyPos))
                        {
                            touchPart = part;
                            break;
                        }
                    }
                    else
                    {
                        Color32 recolorPixel = pixels_RecolorPng[nearbyPos.y * 1024 + nearbyPos.x];
                        if (part.ColorIndex.Equals(recolorPixel))
                        {
                            touchPart = part;
                            break;
                        }
                    }
                }
                if (touchPart != null)
                {
                    return touchPart;
                }
            }
            // Neither the tap nor any nearby pixel belongs to an open part of the selected color.
            return null;
        }
        /// <summary>
        /// 涂色完成通过此方法
        /// </summary>
        /// <returns></returns>
        IEnumerator ColoringCompleted()
        {
            // Logs completion, shows an interstitial and blocks board input for the rest of the
            // sequence.
            GlobalControl.Instance.UMEvent("picture", new Dictionary<string, string>()
            {
                { "picture_complete",curGameTextureItem.textureInfoName}
            });
            globalControl.ShowInt();
            canvasGroup.blocksRaycasts = false;
            yield return new WaitForEndOfFrame();//等待一帧，数字显示完全
            Vector2 lastPos = coloringBoard.GetComponent<RectTransform>().anchoredPosition;
            // Speeds are set so the zoom-out takes about 30 frames at the current frame time.
            // Offset (300,0) with deltaTime 0.02 gives 500 units/s, i.e. 10 per frame.
            float posSpeed = (lastPos - Vector2.zero).magnitude / (30 * Time.deltaTime);
            Vector3 lastScale = coloringBoard.localScale;
            float scaleSpeed = (lastScale - Vector3.one).magnitude / (30 * Time.deltaTime);
            // When the remaining distance is at most one step, the value snaps to the target; this
            // guarantees both exact comparisons end the loop.
            while ((coloringBoard.GetComponent<RectTransform>().anchoredPosition != Vector2.zero) || (coloringBoard.localScale != Vector3.one))
            {
                if ((coloringBoard.GetComponent<RectTransform>().anchoredPosition - Vector2.zero).magnitude <= posSpeed * Time.deltaTime)
                {
                    coloringBoard.GetComponent<RectTransform>().anchoredPosition = Vector2.zero;
                }
                else
                {
                    coloringBoard.GetComponent<RectTransform>().anchoredPosition += (Vector2.zero - lastPos).normalized * posSpeed * Time.deltaTime;
                }

                if ((coloringBoard.localScale - Vector3.one).magnitude <= scaleSpeed * Time.deltaTime)
                {
                    coloringBoard.localScale = Vector3.one;
                }
                else
                {
                    coloringBoard.localScale += (Vector3.one - lastScale).normalized * scaleSpeed * Time.deltaTime;
                }
                yield return new WaitForEndOfFrame();
            }
            // Colorful pictures reveal the whole full-color image by disabling the Mask, and clear
            // the SVG outline mesh.
            if (curGameTextureItem.isColorful)
            {
                rawImg_ColorfulColoring.GetComponent<Mask>().enabled = false;
                meshFilter_LineDraft.mesh.Clear();
            }
            //等一会开始播特效
            yield return new WaitForSeconds(0.15f);

            //播放特效
            gamePanelCanvas_GamePanel.transform.Find("effects_Completed").gameObject.SetActive(true);
            // The particle effect plays for 2 seconds before it is stopped and hidden.
            gamePanelCanvas_GamePanel.transform.Find("effects_Completed/ effects").GetComponent<ParticleSystem>().Play();
            yield return new WaitForSeconds(2f);
            gamePanelCanvas_GamePanel.transform.Find("effects_Completed/ effects").GetComponent<ParticleSystem>().Stop();
            gamePanelCanvas_GamePanel.transform.Find("effects_Completed").gameObject.SetActive(false);
            // Saves according to picture type. A first completion is marked and shows the reward
            // tips panel; otherwise the game goes straight to the completed panel.
            if (!curGameTextureItem.isPureVector)
            {
                if (!curGameTextureItem.isColorful)
                {
                    Save();
                    if (globalControl.IsTextureItemFirstDone(curGameTextureItem.textureInfoName))
                    {
                        globalControl.SetTextureItemFirstDone(curGameTextureItem.textureInfoName);
                        globalControl.GetTipsPanel().ShowColoringCompleted(ShowRewardVideoEventsName.AddDiamondsWithGameCompleted);
                    }
                    else
                    {
                        GamePanelJumpsToCompletedPanel();
                    }
                }
                else
                {
                    StartCoroutine(SaveAsync_Colorful(()=> {
                        if (globalControl.IsTextureItemFirstDone(curGameTextureItem.textureInfoName))
                        {
                            globalControl.SetTextureItemFirstDone(curGameTextureItem.textureInfoName);
                            globalControl.GetTipsPanel().ShowColoringCompleted(ShowRewardVideoEventsName.AddDiamondsWithGameCompleted);
                        }
                        else
                        {
                            GamePanelJumpsToCompletedPanel();
                        }
                    }));
                }
            }
            else
            {
                StartCoroutine(SaveAsync(() => {
                    if (globalControl.IsTextureItemFirstDone(curGameTextureItem.textureInfoName))
                    {
                        globalControl.SetTextureItemFirstDone(curGameTextureItem.textureInfoName);
                        globalControl.GetTipsPanel().ShowColoringCompleted(ShowRewardVideoEventsName.AddDiamondsWithGameCompleted);
                    }
                    else
                    {
                        GamePanelJumpsToCompletedPanel();
                    }
                }));
            }
        }

        /// <summary>
        /// 接收TipPanel的消息event
        /// </summary>
        /// <param name="objs"></param>
        private void GamePanelJumpsToCompletedPanel(params object[] objs)
        {
            // The item is kept in a local before PopPanel so it can be set again as current for
            // CompletedPanel.
            TextureItem temp = curGameTextureItem;
            uIManager.PopPanel();
            globalControl.SetCurrentGameTextureItem(temp);
            uIManager.PushPanel(PanelType.CompletedPanel);
        }

        /// <summary>
        /// 调用此方法存储HistoricalObject历史记录
        /// </summary>
        private void Save()
        {
            // Skips saving with no item, no record, or no colored part ids.
            if (curGameTextureItem == null)
                return;
            if (curGameTextureItem.HistoricalObj == null)
                return;
            if (curGameTextureItem.HistoricalObj.List_HistoricalColoring.Count <= 0)
                return;
            curGameTextureItem.HistoricalObj.UpdateStorageTime();
            string json = JsonMapper.ToJson(curGameTextureItem.HistoricalObj);
            globalControl.SaveHistoricalObject(curGameTextureItem.textureInfoName, json);
            // Saves the plain raster layer's texture as the picture's progress image.
            globalControl.SaveHistoricalColoring(curGameTextureItem.textureInfoName, (rawImg_Coloring.texture as Texture2D));
        }

        /// <summary>
        /// Pure-vector save: writes the record, then captures the board from the screen as the
        /// progress image. A null item or record exits without callBack; an empty record calls it
        /// without saving.
        /// </summary>
        IEnumerator SaveAsync(Action callBack)
        {
            if (curGameTextureItem == null)
                yield break;
            if (curGameTextureItem.HistoricalObj == null)
                yield break;
            if (curGameTextureItem.HistoricalObj.List_HistoricalColoring.Count <= 0)
            {
                //退出处理
                callBack();
                yield break;
            }
            curGameTextureItem.HistoricalObj.UpdateStorageTime();
            string json = JsonMapper.ToJson(curGameTextureItem.HistoricalObj);
            globalControl.SaveHistoricalObject(curGameTextureItem.textureInfoName, json);

            // Stores the view, then resets to scale 1 at the origin so the capture covers the
            // whole board.
            Vector3 tempScale = coloringBoard.localScale;
            Vector2 tempVector = coloringBoard.GetComponent<RectTransform>().anchoredPosition;
            coloringBoard.localScale = Vector3.one;
            coloringBoard.GetComponent<RectTransform>().anchoredPosition = Vector2.zero;

            // Hides the number labels and resets gray-highlighted open parts to white so they are
            // not in the image.
            gamePanelCanvas_GamePanel_ColoringBoard.Find("container_text_Digital").gameObject.SetActive(false);

            Dictionary<Part, Color32> tempDict = new Dictionary<Part, Color32>();
            foreach (Part item in curGameTextureItem.textureInfo.PartsList)
            {
                if (item.isColored)
                    continue;
                tempDict.Add(item, item.Geom.Color);
                item.Geom.Color = Color.white;
            }
            for (int i = 0; i < curGameTextureItem.textureInfo.List_PureVectorGeometrys.Count; i++)
            {
                VectorUtils.FillMesh(list_meshFilter[i].mesh, curGameTextureItem.textureInfo.List_PureVectorGeometrys[i], 1);
            }
            // Waits for end of frame so ReadPixels reads the fully rendered frame.
            yield return new WaitForEndOfFrame();
            Rect rect = new Rect();
            Vector3[] corners = new Vector3[4];
            ((RectTransform)coloringBoard.transform).GetWorldCorners(corners);
            // World corners 0, 1 and 2 (bottom-left, top-left, top-right) are mapped to screen
            // space. Width is x2-x0 and height is y1-y0.
            var rectPos = new Vector2(Camera.main.WorldToScreenPoint(corners[0]).x, Camera.main.WorldToScreenPoint(corners[0]).y);
            var rectSize = new Vector2(Camera.main.WorldToScreenPoint(corners[2]).x - Camera.main.WorldToScreenPoint(corners[0]).x,
                Camera.main.WorldToScreenPoint(corners[1]).y - Camera.main.WorldToScreenPoint(corners[0]).y);
            rect.position = rectPos;
            rect.size = rectSize;
            // The screen rectangle is copied into a new RGB24 texture.
            Texture2D tex = new Texture2D((int)rect.width, (int)rect.height, TextureFormat.RGB24, true);
            tex.ReadPixels(rect, 0, 0, false);
            tex.Apply();

            // Restores the user's zoom and pan, the labels and the highlight colors, and rebuilds
            // the meshes.
            coloringBoard.localScale = tempScale;
            coloringBoard.GetComponent<RectTransform>().anchoredPosition = tempVector;

            gamePanelCanvas_GamePanel_ColoringBoard.Find("container_text_Digital").gameObject.SetActive(true);
            foreach (KeyValuePair<Part, Color32> item in tempDict)
            {
                item.Key.Geom.Color = item.Value;
            }
            for (int i = 0; i < curGameTextureItem.textureInfo.List_PureVectorGeometrys.Count; i++)
            {
                VectorUtils.FillMesh(list_meshFilter[i].mesh, curGameTextureItem.textureInfo.List_PureVectorGeometrys[i], 1);
            }
            tempDict = null;
            // The saved image is the clean capture; callBack then runs, e.g. popping the panel.
            globalControl.SaveHistoricalColoring(curGameTextureItem.textureInfoName, tex);

            callBack();
        }

        /// <summary>
        /// Colorful raster save: the same screen capture, but only the labels and the prompt layer
        /// are hidden during it.
        /// </summary>
        IEnumerator SaveAsync_Colorful(Action callBack)
        {
            if (curGameTextureItem == null)
                yield break;
            if (curGameTextureItem.HistoricalObj == null)
                yield break;
            if (curGameTextureItem.HistoricalObj.List_HistoricalColoring.Count <= 0)
            {
                //退出处理
                callBack();
                yield break;
            }
            curGameTextureItem.HistoricalObj.UpdateStorageTime();
            string json = JsonMapper.ToJson(curGameTextureItem.HistoricalObj);
            globalControl.SaveHistoricalObject(curGameTextureItem.textureInfoName, json);

            Vector3 tempScale = coloringBoard.localScale;
            Vector2 tempVector = coloringBoard.GetComponent<RectTransform>().anchoredPosition;
            coloringBoard.localScale = Vector3.one;
            coloringBoard.GetComponent<RectTransform>().anchoredPosition = Vector2.zero;

            gamePanelCanvas_GamePanel_ColoringBoard.Find("container_text_Digital").gameObject.SetActive(false);
            // The prompt layer is hidden so gray highlights are not captured.
            rawImg_Prompt.gameObject.SetActive(false);

            yield return new WaitForEndOfFrame();
            Rect rect = new Rect();
            Vector3[] corners = new Vector3[4];
            ((RectTransform)coloringBoard.transform).GetWorldCorners(corners);
            var rectPos = new Vector2(Camera.main.WorldToScreenPoint(corners[0]).x, Camera.main.WorldToScreenPoint(corners[0]).y);
            var rectSize = new Vector2(Camera.main.WorldToScreenPoint(corners[2]).x - Camera.main.WorldToScreenPoint(corners[0]).x,
                Camera.main.WorldToScreenPoint(corners[1]).y - Camera.main.WorldToScreenPoint(corners[0]).y);
            rect.position = rectPos;
            rect.size = rectSize;
            Texture2D tex = new Texture2D((int)rect.width, (int)rect.height, TextureFormat.RGB24, true);
            tex.ReadPixels(rect, 0, 0, false);
            tex.Apply();

            coloringBoard.localScale = tempScale;
            coloringBoard.GetComponent<RectTransform>().anchoredPosition = tempVector;

            gamePanelCanvas_GamePanel_ColoringBoard.Find("container_text_Digital").gameObject.SetActive(true);
            rawImg_Prompt.gameObject.SetActive(true);
            // Saves the captured image, then runs the callback.
            globalControl.SaveHistoricalColoring(curGameTextureItem.textureInfoName, tex);

            callBack();
        }

        /// <summary>
        /// 提示按钮上监听的事件
        /// </summary>
        private IEnumerator FindPart()
        {
            // With no hints left, the add-props panel opens (except on the first day) and nothing
            // else happens.
            if (globalControl.GetNumberOfProps() <= 0)
            {
                if(!GlobalControl.Instance.IsFirstDay())
                    globalControl.GetTipsPanel().ShowAddProps();
                yield break;
            }
            globalControl.UMEvent("point_amount");
            // No active selection means no target.
            if (selectedColorId == 0 || (Color)selectedColor == default(Color))
                yield break;
            // One hint is spent and the label is refreshed before the target is searched.
            globalControl.UpdateNumberOfProps(-1);
            globalControl.SendEvent(MethodName.UpdateTapBarTopUI, new object[0]);
            Part targetPart = null;
            // Keeps the last open part of the selected color in list order.
            foreach (Part item in dict_DigitalPart[selectedColorId])
            {
                if (item.isColored)
                    continue;
                targetPart = item;
            }
            if (targetPart == null)
                yield break;
            //防止点击
            canvasGroup.blocksRaycasts = false;
            //放大倍数
            float scaleFactor = Mathf.Clamp(targetPart.PartWidth > targetPart.PartHeight ? Screen.width * 0.8f / targetPart.PartWidth : Screen.height * 0.8f / targetPart.PartHeight, 1f, scaleMax);

            //向选中的局部偏移
            Vector2 lastPos = coloringBoard.GetComponent<RectTransform>().anchoredPosition;

            //偏移量和最大偏移量控制
            float clamper = coloringBoard.GetComponent<RectTransform>().sizeDelta.x * (scaleFactor-1) / 2;
            // Zoom fits the part's larger side into 80% of the screen, clamped to [1, 15]. Width
            // 100 on a 1080-wide screen gives 8.64. The target is the part centre's offset from
            // board centre, negated and scaled. On a 1024 board, start (700,600) with size 100x50
            // gives centre (750,625), offset (238,113), and target (-2056.3, -976.3) within the
            // 3911.7 clamp.
            Vector2 unclampedPos = (Vector2.zero - new Vector2(targetPart.PartStartPoint.x + targetPart.PartWidth / 2 - coloringBoard.GetComponent<RectTransform>().sizeDelta.x / 2, targetPart.PartStartPoint.y + targetPart.PartHeight / 2 - coloringBoard.GetComponent<RectTransform>().sizeDelta.y / 2)) * scaleFactor;
            Vector2 targetPos = new Vector2(Mathf.Clamp(unclampedPos.x, -clamper, clamper), Mathf.Clamp(unclampedPos.y, -clamper, clamper));
            
            // Same roughly 30-frame timing as ColoringCompleted.
            float posSpeed = (lastPos - targetPos).magnitude / (30 * Time.deltaTime);
            
            Vector3 lastScale = coloringBoard.localScale;
            Vector3 targetScale = new Vector3(scaleFactor, scaleFactor, 1);
            float scaleSpeed = (lastScale - targetScale).magnitude / (30 * Time.deltaTime);
            // Snapping to the target when within one step lets the exact comparisons end the loop.
            while ((coloringBoard.GetComponent<RectTransform>().anchoredPosition != targetPos) || (coloringBoard.localScale != targetScale))
            {
                if ((coloringBoard.GetComponent<RectTransform>().anchoredPosition - targetPos).magnitude <= posSpeed * Time.deltaTime)
                {
                    coloringBoard.GetComponent<RectTransform>().anchoredPosition = targetPos;
                }
                else
                {
                    coloringBoard.GetComponent<RectTransform>().anchoredPosition += (targetPos - lastPos).normalized * posSpeed * Time.deltaTime;
                }

                if ((coloringBoard.localScale - targetScale).magnitude <= scaleSpeed * Time.deltaTime)
                {
                    coloringBoard.localScale = targetScale;
                }
                else
                {
                    coloringBoard.localScale += (targetScale - lastScale).normalized * scaleSpeed * Time.deltaTime;
                }
                yield return new WaitForEndOfFrame();
            }
            // Board input is turned back on once the zoom reaches the part.
            canvasGroup.blocksRaycasts = true;
        }

        public void AddPromptProps()
        {
            // Adds one hint and refreshes the count label.
            globalControl.UpdateNumberOfProps(1);
            globalControl.SendEvent(MethodName.UpdateTapBarTopUI, new object[0]);
        }

        /// <summary>
        /// 点击触发
        /// </summary>
        public void OnPointerDown(PointerEventData eventData)
        {
            //点击涂色区域令oneFingerDrag为true
            if (eventData.pointerCurrentRaycast.gameObject != coloringBoard.gameObject)
                return;
            // Panning starts only when the press lands on the board itself.
            oneFingerDrag = true;
            pointerDownPos = eventData.position;
            Vector2 pivot;
            RectTransformUtility.ScreenPointToLocalPointInRectangle(GameObject.Find("Canvas").transform as RectTransform, eventData.position, Camera.main, out pivot);
            // Stores the board position minus the pointer position, so OnDrag moves the board with
            // the finger without snapping it under the pointer.
            oneFingerDragOffset = coloringBoard.GetComponent<RectTransform>().anchoredPosition - pivot;
            // pointerId 1 is the second finger. The offset from the two-finger midpoint is stored
            // divided by the current scale for Update's pinch math.
            if (eventData.pointerId == 1)
            {
                twoFingerDrag = true;
                Vector2 screenMidpoint = new Vector2((Input.GetTouch(0).position.x + Input.GetTouch(1).position.x) / 2f, (Input.GetTouch(0).position.y + Input.GetTouch(1).position.y) / 2f);
                Vector2 midpointPivot;
                RectTransformUtility.ScreenPointToLocalPointInRectangle(GameObject.Find("Canvas").transform as RectTransform, screenMidpoint, Camera.main, out midpointPivot);
                twoFingerDragOffset = (coloringBoard.GetComponent<RectTransform>().anchoredPosition-(midpointPivot-Vector2.zero))/ coloringBoard.localScale.x;
            }
        }

        /// <summary>
        /// 上键触发
        /// </summary>
        public void OnPointerUp(PointerEventData eventData)
        {
            if (eventData.pointerCurrentRaycast.gameObject != coloringBoard.gameObject)
                return;
            // Lifting a pointer on the board ends both pan and pinch.
            oneFingerDrag = false;
            twoFingerDrag = false;
            // Only presses that moved 20 screen pixels or less count as taps: a 15-pixel move
            // colors, a 25-pixel move does not.
            if (Vector2.Distance(pointerDownPos, eventData.position) > 20f)
                return;
            DoColor();
        }

        /// <summary>
        /// 拖拽响应
        /// </summary>
        public void OnDrag(PointerEventData eventData)
        {
            if (eventData.pointerCurrentRaycast.gameObject != coloringBoard.gameObject)
                return;
            // Ignored during a pinch, because Update clears oneFingerDrag.
            if (!oneFingerDrag)
                return;
            Vector2 pivot;
            //找到点击点的世界坐标Vector2
            RectTransformUtility.ScreenPointToLocalPointInRectangle(GameObject.Find("Canvas").transform as RectTransform, eventData.position, Camera.main, out pivot);
            // Same clamp as the pinch: half the extra scaled width on each axis.
            float clamper = coloringBoard.GetComponent<RectTransform>().sizeDelta.x * (coloringBoard.GetComponent<RectTransform>().localScale.x - 1) / 2;
            coloringBoard.GetComponent<RectTransform>().anchoredPosition = new Vector2(Mathf.Clamp(((oneFingerDragOffset + pivot)).x, -clamper, clamper), Mathf.Clamp(((oneFingerDragOffset + pivot)).y, -clamper, clamper));
        }

        private void OnApplicationQuit()
        {
            // On quit the tips panel is closed first, then the picture is saved by type, with
            // empty callbacks.
            if (curGameTextureItem == null)
                return;
            if (curGameTextureItem.HistoricalObj == null)
                return;
            globalControl.SendEvent(MethodName.TipsPanelClose, new object[0]);
            if (!curGameTextureItem.isPureVector)
            {
                if (!curGameTextureItem.isColorful)
                {
                    // Plain raster pictures save synchronously; colorful and pure-vector pictures
                    // use the end-of-frame capture coroutines.
                    Save();
                }
                else
                {
                    StartCoroutine(SaveAsync_Colorful(() => {
                        //退出处理
                    }));
                }
            }
            else
            {
                StartCoroutine(SaveAsync(() => {
                    //退出处理
                }));
            }
        }
    }
}
