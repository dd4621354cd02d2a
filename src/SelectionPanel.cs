/*
 * Drives the main picture-selection screen: four bottom tabs (albums, history, themes, discover),
 * a sign-in reward dialog, a banner strip, a single view for one theme or special album, and an
 * action overlay for one history entry. Start loads the button sprites, then a coroutine fetches
 * the album config and each album's image lists through GlobalControl; each request sets a loaded
 * flag that later coroutines poll instead of being awaited. Once every flag is set, the history
 * lists are built and laid out as grids whose item positions are computed ahead of time, so no
 * live object is needed per item. History and single-view items are culled every LateUpdate, while
 * tab scrolls are culled from drag callbacks, and the isUpdateAlbumShow flag switches all of this
 * on and off. Other panels drive this one through GlobalControl events registered in Start.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using LitJson;
using UnityEngine;
using UnityEngine.UI;

namespace DigitalColoring
{
    public class SelectionPanel : BasePanel
    {
        //panel_Main
        private Transform panel_Main;
        /// <summary>
        /// Parent scroll of the Normal tab. It holds one child scroll per Normal album. Awake
        /// registers it as the Normal parent, sends its drags to AlbumParentScrollDragEvent and
        /// links it to the strip of tab buttons.
        /// </summary>
        private VHScrollRect panel_Main_Scroll_AlbumParent;
        private bool isPanelMainShow;
        //panel_Normal
        private Transform panel_Normal;
        private VHScrollRect panel_Normal_Scroll_AlbumParent;
        /// <summary>
        /// Set by OnEnter and ShowSelectionPanelNormal, and cleared by HideSelectionPanelNormal.
        /// AlbumParentScrollDragEvent ignores drags on the Normal tab while it is false.
        /// </summary>
        private bool isPanelNormalShow;
        private ScrollRect panel_Normal_Btn_Scroll;
        /// <summary>
        /// Button of the first Normal album that InjectAlbumScroll spawns. It stays set after that,
        /// so later calls never treat another button as the first one.
        /// </summary>
        private Button firstNormalAlbumButton;
        /// <summary>
        /// The tab button clicked last. The next click uses it to put that button back to its off
        /// sprite and grey text before it highlights the new button.
        /// </summary>
        private GameObject lastClickBtn_SlideToAlbumGameObject;
        //在双击按钮后更新相册界面时 锚定当前相册
        private string lastClickBtn_AlbumName;

        //panel_Historical
        private Transform panel_Historical;
        private ScrollRect panel_Historical_Scroll_HistoricalAlbum;
        private ScrollRect panel_Historical_Scroll_Completed;
        private ScrollRect panel_Historical_Scroll_Undone;
        /// <summary>
        /// True while the history tab is open. HistoricalScrollDragEvent does nothing while it is
        /// false, and HideHistoricalAlbum hides items only when it is true.
        /// </summary>
        private bool isHistoricalAlbumShow;
        private Transform panel_SelectedHistoricalPanel;
        /// <summary>
        /// Marks which history list is visible. ShowCompletedHistory and ShowUndoneHistory set this
        /// and isShowUndoneHistory as a pair, and culling and deletion both act on the list whose
        /// flag is set.
        /// </summary>
        private bool isShowCompletedHistory;
        private bool isShowUndoneHistory;
        /// <summary>
        /// Cleared when LoadHistoricalAlbumIEnumerator starts building the lists, and set one frame
        /// after the layout is finished. Culling and WaitForHistoryLoaded both poll it.
        /// </summary>
        private bool isLoadHistoricalAlbumDone;
        /// <summary>
        /// The running WaitForHistoryLoaded coroutine, or null. ShowHistoricalAlbum checks it, so
        /// repeated clicks on the history tab start one waiter at a time.
        /// </summary>
        private Coroutine waitForHistoryLoadedCoroutine;

        //panel_SignIn
        private Transform panel_SignIn;
        private Transform panel_SignIn_Content;
        //panel_Discover
        private Transform panel_DisCover;
        private VHScrollRect panel_scroll_discover;
        /// <summary>
        /// Nodes inside the Discover scroll content, found in Awake. InjectAlbumScroll hands them
        /// to the Puzzles and ActivityAlbum albums, and those albums draw into them.
        /// </summary>
        private Transform activityPuzzleNode;
        private Transform puzzleNode;
        private VHScrollRect scroll_puzzles;
        //activityAlbumNode
        private Transform activityAlbumNode;
        private VHScrollRect scroll_activityAlbum;

        private bool isDiscoverShow;
        //panel_Themes
        private Transform panel_Themes;
        private VHScrollRect scroll_themes;
        private bool isThemesShow;
        //panel_ShowAlone
        private bool isShowAlone;
        private Transform panel_ShowAlone;
        /// <summary>
        /// Scroll of whichever single-view node is active. Each ShowAlonePanel overload reassigns
        /// it and HideAlonePanel sets it back to null.
        /// </summary>
        private ScrollRect scroll_ShowAlone;
        /// <summary>
        /// The theme shown in the single view, or null. ShowAlonePanelDragEvent checks it before
        /// album_ShowAlone, so a stored theme takes precedence over a stored album.
        /// </summary>
        private ThemeItem themeItem_ShowAlone;
        private Album album_ShowAlone;

        /// <summary>
        /// The history entry that the overlay buttons act on. HistoricalTextureItemClick sets it
        /// and RecyclingResources clears it.
        /// </summary>
        private TextureItem selectedHistoricalTextureItem;
        private BannerScroll bannerScroll;
        //页面展示时 当前相册包含的可玩Texture
        private List<TextureItem> list_HistoricalTextureItem_Undone;
        /// <summary>
        /// Completed history entries, sorted newest first. It is null until the first history load
        /// and again after RecyclingResources, so every reader checks for null first.
        /// </summary>
        private List<TextureItem> list_HistoricalTextureItem_Completed;
        //按钮图片 无需重复Load
        private Dictionary<string, BtnImagesAsset> dict_BtnImagesAsset;
        //分批处理
        private Coroutine UnloadUnusedAssetsCoroutine;
        /// <summary>
        /// The history-load coroutine, kept so that OnPause can stop a load that is still running.
        /// </summary>
        private Coroutine LoadHistoricalAlbumCoroutine;
        /// <summary>
        /// Master switch for all culling. OnPause, OnExit and an open history overlay clear it.
        /// OnEnter, OnResume, Cancel and a completed delete set it again.
        /// </summary>
        private bool isUpdateAlbumShow;
        /// <summary>
        /// The Puzzles album bound by InjectAlbumScroll. The SignIn banner jump opens it in the
        /// single view.
        /// </summary>
        private Album puzzlealbum;
        /// <summary>
        /// Counts the Featured albums recorded so far and stops at 2. Only the first two Featured
        /// albums, in dictionary order, fill firstFeaturedAlbum and secondFeaturedAlbum, and banner
        /// jumps open those two.
        /// </summary>
        private int featuredAlbumCount = 0;
        private Album firstFeaturedAlbum;
        private Album secondFeaturedAlbum;


        public SelectionPanel()
        {

        }

        /// <summary>
        /// Finds child nodes by path and wires every static click listener once. If a node is
        /// renamed in the prefab, Find returns null and the GetComponent call after it throws.
        /// Nothing here reads dict_BtnImagesAsset, which only exists after Start, so the listeners
        /// that use it run later, on click.
        /// </summary>
        public override void Awake()
        {
            base.Awake();
            panel_Normal = transform.Find("panel_Normal");
            panel_Normal_Btn_Scroll = panel_Normal.transform.Find("btn_Scroll").GetComponent<ScrollRect>();
            panel_Normal_Scroll_AlbumParent = panel_Normal.Find("scroll_AlbumParent").GetComponent<VHScrollRect>();
            panel_Normal_Scroll_AlbumParent.SetAsParent(SelectionPanelEnum.Normal, true);
            // One AlbumParentScrollDragEvent serves all three parent scrolls. It receives the enum
            // of the panel that was dragged and branches on it.
            panel_Normal_Scroll_AlbumParent.InjectScroll_ParentDragEvent(AlbumParentScrollDragEvent);
            panel_Normal_Scroll_AlbumParent.SetBtn_Scroll(panel_Normal_Btn_Scroll);
            panel_Historical = transform.Find("panel_Historical");
            panel_Historical_Scroll_Completed = panel_Historical.Find("scroll_Completed").GetComponent<ScrollRect>();
            panel_Historical_Scroll_Undone = panel_Historical.Find("scroll_Undone").GetComponent<ScrollRect>();
            panel_SelectedHistoricalPanel = transform.Find("panel_SelectedHistorical");
            panel_SelectedHistoricalPanel.Find("btn_Delete").GetComponent<Button>().onClick.AddListener(HistoricalObject_Delete);
            panel_SelectedHistoricalPanel.Find("btn_Continue").GetComponent<Button>().onClick.AddListener(HistoricalObject_Continue);
            panel_SelectedHistoricalPanel.Find("btn_Share").GetComponent<Button>().onClick.AddListener(HistoricalObject_Share);
            panel_SelectedHistoricalPanel.Find("btn_Cancel").GetComponent<Button>().onClick.AddListener(HistoricalObject_Cancel);
            panel_SelectedHistoricalPanel.Find("btn_Replay").GetComponent<Button>().onClick.AddListener(HistoricalObject_Replay);
            panel_SelectedHistoricalPanel.Find("btn_Save").GetComponent<Button>().onClick.AddListener(HistoricalObject_Save);

            panel_Historical.transform.Find("tapBar/btn_showCompletedScroll").GetComponent<Button>().onClick.AddListener(ShowCompletedHistory);
            panel_Historical.transform.Find("tapBar/btn_showUndoneScroll").GetComponent<Button>().onClick.AddListener(ShowUndoneHistory);
            panel_Historical.transform.Find("tapBar/btn_signIn").GetComponent<Button>().onClick.AddListener(ShowSignInPanel);
            panel_SignIn = transform.Find("panel_SignIn");
            panel_SignIn_Content = panel_SignIn.Find("content");
            // In the Windows editor the double reward is granted at once. On other platforms a
            // reward video is requested under the DoubleSignIn name, and the DoubleSignIn event
            // handler registered in Start is what calls SignIn(true).
            panel_SignIn.Find("btn_DoubleReceipt").GetComponent<Button>().onClick.AddListener(() =>
            {
                if (Application.platform == RuntimePlatform.WindowsEditor)
                {
                    GlobalControl.Instance.DoubleSignIn();
                }
                else
                {
                    GlobalControl.Instance.ShowRewardVideo(ShowRewardVideoEventsName.DoubleSignIn);
                }
            });
            // A normal claim grants the single reward straight away, with no video.
            panel_SignIn.Find("btn_Receive").GetComponent<Button>().onClick.AddListener(() =>
            {
                SignIn(false);
            });
            panel_DisCover = transform.Find("panel_Discover");
            panel_scroll_discover = panel_DisCover.Find("scroll_Discover").GetComponent<VHScrollRect>();
            panel_scroll_discover.SetAsParent(SelectionPanelEnum.Discover, false);
            panel_scroll_discover.InjectScroll_ParentDragEvent(AlbumParentScrollDragEvent);
            activityPuzzleNode = panel_scroll_discover.content.Find("ActivityPuzzle");
            puzzleNode = panel_scroll_discover.content.Find("Puzzle");
            scroll_puzzles = puzzleNode.Find("scroll_Puzzles").GetComponent<VHScrollRect>();
            activityAlbumNode = panel_scroll_discover.content.Find("ActivityAlbum");
            scroll_activityAlbum = activityAlbumNode.Find("scroll_ActivityAlbum").GetComponent<VHScrollRect>();
            panel_Themes = transform.Find("panel_Themes");
            scroll_themes = panel_Themes.Find("scroll_Themes").GetComponent<VHScrollRect>();
            scroll_themes.SetAsParent(SelectionPanelEnum.Themes, false);
            scroll_themes.InjectScroll_ParentDragEvent(AlbumParentScrollDragEvent);
            bannerScroll = transform.Find("scroll_Banner").GetComponent<BannerScroll>();
            panel_ShowAlone = transform.Find("panel_ShowAlone");
            transform.Find("tapBar_top/btn_Audio").GetComponent<Button>().onClick.AddListener(AudioBtnClick);
            transform.Find("tapBar_top/diamond").GetComponentInChildren<Button>().onClick.AddListener(() =>
            {
                GlobalControl.Instance.GetTipsPanel().ShowAddDiamonds();
            });
            transform.Find("tapBar_top/promptProps").GetComponentInChildren<Button>().onClick.AddListener(() =>
            {
                GlobalControl.Instance.GetTipsPanel().ShowAddProps();
            });
            transform.Find("tapBar_bottom/btn_Album").GetComponent<Button>().onClick.AddListener(ShowSelectionPanelNormal);
            transform.Find("tapBar_bottom/btn_HistoricalAlbum").GetComponent<Button>().onClick.AddListener(ShowHistoricalAlbum);
            transform.Find("tapBar_bottom/btn_Themes").GetComponent<Button>().onClick.AddListener(ShowThemesPanel);
            transform.Find("tapBar_bottom/btn_Discover").GetComponent<Button>().onClick.AddListener(ShowDiscoverPanel);
            // Static delegates on ThemeItem and Album point at the two ShowAlonePanel overloads.
            // The compiler picks each overload from the delegate's parameter list, so code that
            // holds only a ThemeItem or an Album can open the single view.
            ThemeItem.showAlonePanel = ShowAlonePanel;
            Album.showAlonePanel = ShowAlonePanel;
        }

        /// <summary>
        /// Order matters here. LoadBtnImagesAsset must run before the audio sprite lookup, and
        /// before LoadAlbumData, whose InjectAlbumScroll clicks the first tab button and reads the
        /// sprite dictionary. The sign-in dialog opens by itself only when IsSignIn reports false.
        /// </summary>
        public override void Start()
        {
            base.Start();
            LoadBtnImagesAsset();
            transform.Find("tapBar_top/btn_Audio").GetComponent<Image>().sprite = GlobalControl.Instance.GetIsAudioOn() ? dict_BtnImagesAsset["btn_Audio"].sprite_on : dict_BtnImagesAsset["btn_Audio"].sprite_off;
            UpdateTapBarTopUI();
            StartCoroutine(LoadAlbumData());
            GlobalControl.Instance.AddListener(MethodName.UpdateAlonePanel, UpdateAlonePanel);
            GlobalControl.Instance.AddListener(MethodName.UpdateTapBarTopUI, UpdateTapBarTopUI);
            GlobalControl.Instance.AddListener(MethodName.DoubleSignIn, DoubleSignIn);
            GlobalControl.Instance.AddListener(MethodName.PlayGame, PlayGame);
            GlobalControl.Instance.AddListener(MethodName.ShowCompletedPanel, ShowCompletedPanel);
            GlobalControl.Instance.AddListener(MethodName.HistoricalTextureItemClick, HistoricalTextureItemClick);
            GlobalControl.Instance.AddListener(MethodName.HistoricalObject_Delete, HistoricalObject_Delete);
            GlobalControl.Instance.AddListener(MethodName.HistoricalObject_Replay, HistoricalObject_Replay);
            int signInTimes;
            if (!GlobalControl.Instance.IsSignIn(out signInTimes))
            {
                ShowSignInPanel();
            }
        }

        public override void Update()
        {
            base.Update();
        }

        /// <summary>
        /// Runs both culling passes every frame after Update, so items follow the scrolling without
        /// needing scroll callbacks. Each pass returns at once when its view is not showing or when
        /// culling is off.
        /// </summary>
        public void LateUpdate()
        {
            HistoricalScrollDragEvent();
            ShowAlonePanelDragEvent();
        }

        public override void OnEnter()
        {
            base.OnEnter();
            // Starts the periodic unload loop. The flags set next make the Normal tab the active
            // one and turn culling on. History loading is not started here; LoadAlbumData starts
            // it after the first data load.
            StartUnloadUnusedAssets();
            isUpdateAlbumShow = true;
            isPanelMainShow = false;
            isHistoricalAlbumShow = false;
            isPanelNormalShow = true;
            GlobalControl.Instance.PlayBackgroundSound("AudioClip/audioClip_Background");
            GlobalControl.Instance.InitRewardVideo();
            GlobalControl.Instance.InitIntAds();
        }

        /// <summary>
        /// Runs while another panel is on top. It stops a history load that is still running and
        /// stops the unload loop. It also freezes culling so the hidden grids are not updated.
        /// </summary>
        public override void OnPause()
        {
            base.OnPause();
            if (LoadHistoricalAlbumCoroutine != null)
            {
                StopCoroutine(LoadHistoricalAlbumCoroutine);
                LoadHistoricalAlbumCoroutine = null;
            }
            StopUnloadUnusedAssets();
            isUpdateAlbumShow = false;
        }

        public override void OnResume()
        {
            base.OnResume();
            StartUnloadUnusedAssets();
            // Each resume rebuilds both history lists from scratch, so progress made in the panel
            // that was on top shows up in the history tab.
            LoadHistoricalAlbumCoroutine = StartCoroutine(LoadHistoricalAlbumIEnumerator());
            isUpdateAlbumShow = true;
        }

        public override void OnExit()
        {
            base.OnExit();
            StopUnloadUnusedAssets();
            isUpdateAlbumShow = false;
        }

        /// <summary>
        /// Hands back every pooled item the panel may be showing: album content on all three tabs,
        /// single-view items of every kind, and both history lists. It then clears the overlay's
        /// raw-image textures so nothing here references them, and only after that calls
        /// Resources.UnloadUnusedAssets, which can free only assets that have no references. The
        /// lists become null, so culling and the tab code do nothing until the next history load.
        /// </summary>
        public override void RecyclingResources()
        {
            base.RecyclingResources();
            foreach (Album item in GlobalControl.Instance.GetAlbumDict().Values)
            {
                item.AlbumHide(SelectionPanelEnum.Normal);
                item.AlbumHide(SelectionPanelEnum.Themes);
                item.AlbumHide(SelectionPanelEnum.Discover);
            }
            if (themeItem_ShowAlone != null)
            {
                foreach (TextureItem item in themeItem_ShowAlone.Dict_TextureItem.Values)
                {
                    item.TextureItemHide();
                }
            }
            if (album_ShowAlone != null)
            {
                if (album_ShowAlone.albumType == AlbumType.ActivityAlbum)
                {
                    foreach (TextureItem item in album_ShowAlone.Dict_ActivityAlbumTextureItem.Values)
                    {
                        item.ActivityAlbumTextureItemHide();
                    }
                }
                else if (album_ShowAlone.albumType == AlbumType.Puzzles)
                {
                    foreach (PuzzleItem item in album_ShowAlone.Dict_PuzzleItem.Values)
                    {
                        item.PuzzleItemHide();
                    }
                }
                else if (album_ShowAlone.albumType == AlbumType.Featured)
                {
                    foreach (TextureItem item in album_ShowAlone.Dict_FeaturedAlbumTextureItem.Values)
                    {
                        item.TextureItemHide();
                    }
                }
            }
            if (list_HistoricalTextureItem_Completed != null)
            {
                foreach (TextureItem item in list_HistoricalTextureItem_Completed)
                {
                    item.TextureItemHide();
                }
            }
            if (list_HistoricalTextureItem_Undone != null)
            {
                foreach (TextureItem item in list_HistoricalTextureItem_Undone)
                {
                    item.TextureItemHide();
                }
            }
            list_HistoricalTextureItem_Completed = null;
            list_HistoricalTextureItem_Undone = null;
            selectedHistoricalTextureItem = null;
            panel_SelectedHistoricalPanel.Find("Picture/mask/rawImg_LineDarft").GetComponent<RawImage>().texture = null;
            panel_SelectedHistoricalPanel.Find("Picture/mask/rwaImg_Coloring").GetComponent<RawImage>().texture = null;
            Resources.UnloadUnusedAssets();
        }

        public override void GoBack()
        {
            base.GoBack();
            // The back key is ignored while this panel is hidden (alpha 0), does not take input,
            // or is covered by the loading panel.
            if (canvasGroup.alpha == 0.0f || !canvasGroup.blocksRaycasts || GlobalControl.Instance.GetLoadingPanel().gameObject.activeSelf) return;
            if (Application.platform == RuntimePlatform.Android)
            {
                // On Android the QuitGame Java method of the current activity is called through
                // JNI. If that call throws, Application.Quit is used instead.
                try
                {
                    AndroidJavaClass jc = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
                    AndroidJavaObject jo = jc.GetStatic<AndroidJavaObject>("currentActivity");
                    jo.Call("QuitGame");
                }
                catch (System.Exception)
                {
                    Application.Quit();
                }
            }
            else
            {
                Application.Quit();
            }
        }

        /// <summary>
        /// Builds the sprite lookup from every BtnImagesAsset in the resources folder, keyed by
        /// each asset's btnName. Two assets with the same btnName make Add throw ArgumentException,
        /// and a lookup of a name that has no asset throws KeyNotFoundException.
        /// </summary>
        private void LoadBtnImagesAsset()
        {
            dict_BtnImagesAsset = new Dictionary<string, BtnImagesAsset>();
            BtnImagesAsset[] arr = Resources.LoadAll<BtnImagesAsset>("SelectionPrefabs/BtnImagesAsset");
            foreach (BtnImagesAsset item in arr)
            {
                dict_BtnImagesAsset.Add(item.btnName, item);
            }
        }

        /// <summary>
        /// Main data load, started once from Start. It covers the screen with the loading panel
        /// until the album config is parsed and the scrolls and banners are built. It then fires
        /// one image-list request per album without waiting, and finally starts the history build,
        /// which waits on the loaded flags those requests set.
        /// </summary>
        private IEnumerator LoadAlbumData()
        {
            GlobalControl.Instance.GetLoadingPanel().ShowLoading();
            // The config request is yielded, so this coroutine waits for it. On error the callback
            // only logs, ParseAlbumData is skipped and the album dictionary stays as it was. The
            // address depends on whether the application identifier contains a given marker.
            yield return GlobalControl.Instance.LoadServerAlbumDataIEnumerator(Application.identifier.Contains("haiwai") ? "https://cdn.example/V2/album_config.json" : "https://cdn.example/V2/album_config_v2.json", (error, albumDataRes) =>
            {
                if (!string.IsNullOrEmpty(error))
                {
                    Debug.LogError(error);
                    return;
                }
                GlobalControl.Instance.ParseAlbumData(albumDataRes);
            });
            // One more frame passes before the scrolls are built from the parsed albums.
            yield return null;

            InjectAlbumScroll();
            InitBannerItems();
            GlobalControl.Instance.GetLoadingPanel().HideLoading();
            // Unlike the config request, these requests are not yielded. Each callback parses its
            // JSON and sets isImagesJsonLoaded, and those flags are how WaitForActivityAlbumToLoad
            // and LoadHistoricalAlbumIEnumerator learn that a request has finished. A request that
            // reports an error only logs and leaves its flag false.
            foreach (Album item in GlobalControl.Instance.GetAlbumDict().Values)
            {
                if (item.albumType == AlbumType.Normal)
                {
                    GlobalControl.Instance.LoadServerTextureItem(string.Format(Application.identifier.Contains("haiwai") ? "https://cdn.example/V2/TextureInfoFolder_v4/{0}/images.json" : "https://cdn.example/V2/TextureInfoFolder_v4/{0}/images.json", item.albumFolderName), (error, imagesData) =>
                        {
                            if (!string.IsNullOrEmpty(error))
                            {
                                Debug.LogError(error);
                                return;
                            }
                            GlobalControl.Instance.ParseImagesData(imagesData, item);
                            item.isImagesJsonLoaded = true;
                        });
                }
                else if (item.albumType == AlbumType.Themes)
                {
                    // Theme albums load in two levels: first the themes config, then one images
                    // request per theme, each setting its own ThemeItem flag. The album's own flag
                    // is not set in this branch.
                    GlobalControl.Instance.LoadServerTextureItem(string.Format("https://cdn.example/V2/TextureInfoFolder_v4/{0}/themes_config.json", item.albumFolderName), (error, themesJson) =>
                    {
                        if (!string.IsNullOrEmpty(error))
                        {
                            Debug.LogError(error);
                            return;
                        }
                        GlobalControl.Instance.ParseThemesData(themesJson, item);
                        foreach (ThemeItem themeItem in item.Dict_ThemeItem.Values)
                        {
                            GlobalControl.Instance.LoadServerTextureItem(string.Format("https://cdn.example/V2/TextureInfoFolder_v4/{0}/{1}/images.json", item.albumFolderName, themeItem.themeFolderName), (imagesError, themesImagesJson) =>
                            {
                                if (!string.IsNullOrEmpty(imagesError))
                                {
                                    Debug.LogError(imagesError);
                                    return;
                                }
                                GlobalControl.Instance.ParseThemesImagesData(themesImagesJson, themeItem);
                                themeItem.isImagesJsonLoaded = true;
                            });
                        }
                    });
                }
                else if (item.albumType == AlbumType.Puzzles)
                {
                    // For Puzzles the album flag is set as soon as the config is parsed. The
                    // per-puzzle lists and the activity puzzle's list then set their own flags as
                    // they arrive.
                    GlobalControl.Instance.LoadServerTextureItem(string.Format("https://cdn.example/V2/TextureInfoFolder_v4/{0}/puzzles_config.json", item.albumFolderName), (error, puzzlesJson) =>
                    {
                        if (!string.IsNullOrEmpty(error))
                        {
                            Debug.LogError(error);
                            return;
                        }
                        GlobalControl.Instance.ParsePuzzlesData(puzzlesJson, item);
                        item.isImagesJsonLoaded = true;
                        foreach (PuzzleItem puzzleItem in item.Dict_PuzzleItem.Values)
                        {
                            GlobalControl.Instance.LoadServerTextureItem(string.Format("https://cdn.example/V2/TextureInfoFolder_v4/{0}/{1}/images.json", item.albumFolderName, puzzleItem.puzzleFolderName), (imagesError, puzzlesImagesJson) =>
                            {
                                if (!string.IsNullOrEmpty(imagesError))
                                {
                                    Debug.LogError(imagesError);
                                    return;
                                }
                                GlobalControl.Instance.ParsePuzzlesImagesData(puzzlesImagesJson, puzzleItem);
                                puzzleItem.isImagesJsonLoaded = true;
                            });
                        }
                        if (item.ActivityPuzzleItem != null)
                        {
                            GlobalControl.Instance.LoadServerTextureItem(string.Format("https://cdn.example/V2/TextureInfoFolder_v4/{0}/{1}/images.json", item.albumFolderName, item.ActivityPuzzleItem.puzzleFolderName), (imagesError, puzzlesImagesJson) =>
                            {
                                if (!string.IsNullOrEmpty(imagesError))
                                {
                                    Debug.LogError(imagesError);
                                    return;
                                }
                                GlobalControl.Instance.ParsePuzzlesImagesData(puzzlesImagesJson, item.ActivityPuzzleItem);
                                item.ActivityPuzzleItem.isImagesJsonLoaded = true;
                            });
                        }
                    });
                }
                else if (item.albumType == AlbumType.Featured)
                {
                    GlobalControl.Instance.LoadServerTextureItem(string.Format("https://cdn.example/V2/TextureInfoFolder_v4/{0}/images.json", item.albumFolderName), (error, imagesData) =>
                    {
                        if (!string.IsNullOrEmpty(error))
                        {
                            Debug.LogError(error);
                            return;
                        }
                        GlobalControl.Instance.ParseFeaturedImagesData(imagesData, item);
                        item.isImagesJsonLoaded = true;
                    });
                }
                else if (item.albumType == AlbumType.ActivityAlbum)
                {
                    // An ActivityAlbum makes no request of its own. Its flag follows the Normal
                    // albums through WaitForActivityAlbumToLoad.
                    StartCoroutine(WaitForActivityAlbumToLoad(item));
                }
            }
            yield return null;
            // Starts the history build. It is kept in LoadHistoricalAlbumCoroutine so that OnPause
            // can stop it.
            LoadHistoricalAlbumCoroutine = StartCoroutine(LoadHistoricalAlbumIEnumerator());
        }

        /// <summary>
        /// Polls once per frame until every Normal album has isImagesJsonLoaded, then marks the
        /// target activity album as loaded too. With no Normal albums the first pass succeeds at
        /// once. A Normal album whose request failed keeps its flag false, and this loop keeps
        /// polling.
        /// </summary>
        private IEnumerator WaitForActivityAlbumToLoad(Album target)
        {
            while (true)
            {
                bool isBreak = true;
                foreach (Album item in GlobalControl.Instance.GetAlbumDict().Values)
                {
                    if (item.albumType != AlbumType.Normal)
                        continue;
                    if (!item.isImagesJsonLoaded)
                    {
                        isBreak = false;
                    }
                }
                if (isBreak)
                {
                    target.isImagesJsonLoaded = true;
                    break;
                }
                yield return null;
            }
            yield break;
        }

        /// <summary>
        /// Drag callback for the three parent scrolls. It returns early while culling is off or
        /// when the tab the event came from is not showing. On the Normal tab it shows or hides
        /// each Normal album's child scroll by where that scroll sits in the parent viewport.
        /// Themes and Discover albums are all shown, and Themes albums then cull their own items.
        /// </summary>
        public void AlbumParentScrollDragEvent(SelectionPanelEnum panelEnum)
        {
            if (!isUpdateAlbumShow)
                return;
            if (panelEnum == SelectionPanelEnum.Normal && !isPanelNormalShow)
                return;
            if (panelEnum == SelectionPanelEnum.Discover && !isDiscoverShow)
                return;
            if (panelEnum == SelectionPanelEnum.Themes && !isThemesShow)
                return;

            if (panelEnum == SelectionPanelEnum.Normal)
            {
                foreach (Album item in GlobalControl.Instance.GetAlbumDict().Values)
                {
                    if (item.albumType != AlbumType.Normal)
                        continue;
                    if (item.NormalPanel_Scroll_NormalAlbum == null)
                        continue;
                    // The child's world position is converted into the viewport's local space with
                    // a null camera, which treats the position as a screen point. The tests below
                    // compare values built from the child's rect edges with the viewport bounds.
                    RectTransform childRect = item.NormalPanel_Scroll_NormalAlbum.transform as RectTransform;
                    RectTransform parentRect = panel_Normal_Scroll_AlbumParent.viewport;
                    if (panel_Normal_Scroll_AlbumParent.horizontal)
                    {
                        Vector2 childRectPos = Vector2.zero;
                        RectTransformUtility.ScreenPointToLocalPointInRectangle(parentRect, childRect.position, null, out childRectPos);
                        // Horizontal layout: the album is shown if either the value built from its
                        // left edge or the one built from its right edge falls inside the
                        // viewport's x range. Otherwise its content is handed back through
                        // AlbumHide.
                        if ((childRectPos.x + childRect.rect.xMin) / 2 >= parentRect.rect.xMin && (childRectPos.x + childRect.rect.xMin) / 2 <= parentRect.rect.xMax
                            || ((childRectPos.x + childRect.rect.xMax) / 2 >= parentRect.rect.xMin && (childRectPos.x + childRect.rect.xMax) / 2 <= parentRect.rect.xMax)
                            )
                        {
                            item.AlbumShow(panelEnum);
                        }
                        else
                        {
                            item.AlbumHide(panelEnum);
                        }
                    }
                    else
                    {
                        Vector2 childRectPos = Vector2.zero;
                        RectTransformUtility.ScreenPointToLocalPointInRectangle(parentRect, childRect.position, null, out childRectPos);
                        // Vertical layout: the same two-edge test runs on the y axis, with its own
                        // divisor.
                        if ((childRectPos.y + childRect.rect.yMin) / 5 >= parentRect.rect.yMin && (childRectPos.y + childRect.rect.yMin) / 5 <= parentRect.rect.yMax
                            || ((childRectPos.y + childRect.rect.yMax) / 5 >= parentRect.rect.yMin && (childRectPos.y + childRect.rect.yMax) / 5 <= parentRect.rect.yMax)
                            )
                        {
                            item.AlbumShow(panelEnum);
                        }
                        else
                        {
                            item.AlbumHide(panelEnum);
                        }
                    }
                }
            }
            else if (panelEnum == SelectionPanelEnum.Themes)
            {
                foreach (Album item in GlobalControl.Instance.GetAlbumDict().Values)
                {
                    if (item.albumType != AlbumType.Themes)
                        continue;
                    // Themes albums are always shown. AlbumChildrenScrollDragEvent then decides
                    // which of their items are visible.
                    item.AlbumShow(panelEnum);
                    item.AlbumChildrenScrollDragEvent(panelEnum);
                }
            }
            else if (panelEnum == SelectionPanelEnum.Discover)
            {
                foreach (Album item in GlobalControl.Instance.GetAlbumDict().Values)
                {
                    // Puzzles, ActivityAlbum and Featured albums are all shown whenever the
                    // Discover scroll is dragged, with no position test.
                    if (item.albumType == AlbumType.Puzzles || item.albumType == AlbumType.ActivityAlbum || item.albumType == AlbumType.Featured)
                    {
                        item.AlbumShow(panelEnum);
                    }
                }
            }
        }

        /// <summary>
        /// Connects each album in the dictionary to its scroll on the tab it belongs to. Every
        /// branch skips an album that already has its scroll, so a second call adds nothing for
        /// albums already done. Normal albums each get a spawned child scroll and a tab button.
        /// Themes, Puzzles and ActivityAlbum albums reuse the scrolls found in Awake, and each
        /// Featured album gets a spawned block in the Discover content.
        /// </summary>
        private void InjectAlbumScroll()
        {
            foreach (Album item in GlobalControl.Instance.GetAlbumDict().Values)
            {
                if (item.albumType == AlbumType.Normal)
                {
                    if (item.NormalPanel_Scroll_NormalAlbum != null)
                        continue;
                    GameObject albumScrollObj = GlobalControl.Instance.Spawn("SelectionPrefabs/scroll_Children", panel_Normal_Scroll_AlbumParent.content);
                    item.NormalPanel_Scroll_NormalAlbum = albumScrollObj.GetComponent<VHScrollRect>();
                    // The child scroll is registered under the parent so drags can pass between
                    // them. Its own drag callback goes to the album, which culls its items.
                    item.NormalPanel_Scroll_NormalAlbum.SetAsChildren(SelectionPanelEnum.Normal, panel_Normal_Scroll_AlbumParent);
                    item.NormalPanel_Scroll_NormalAlbum.InjectScroll_ChildrenDragEvent(item.AlbumChildrenScrollDragEvent);
                    GameObject btnObj = GlobalControl.Instance.Spawn("SelectionPrefabs/btn_SlideToAlbum", panel_Normal_Btn_Scroll.content);
                    btnObj.transform.GetComponent<Image>().sprite = dict_BtnImagesAsset["btn_SlideToAlbum"].sprite_off;
                    btnObj.transform.Find("text_AlbumName").GetComponent<Text>().text = item.albumName;
                    btnObj.transform.Find("text_AlbumName").GetComponent<Text>().color = new Color32(130, 130, 130, 255);
                    // The new-icon shows only when the album is flagged as new and GlobalControl
                    // still allows the icon for that album name. Clicking the button hides it
                    // again.
                    btnObj.transform.Find("node_newIcon").gameObject.SetActive(item.isNew && GlobalControl.Instance.IsAlbumShowNewIcon(item.albumName));
                    if (firstNormalAlbumButton == null)
                    {
                        firstNormalAlbumButton = btnObj.GetComponent<Button>();
                    }
                    // The lambda captures this pass's btnObj and item, so each button selects its
                    // own album. Sprite lookups happen on click, after LoadBtnImagesAsset has run.
                    btnObj.GetComponent<Button>().onClick.AddListener(() =>
                    {
                        if (lastClickBtn_SlideToAlbumGameObject != null)
                        {
                            lastClickBtn_SlideToAlbumGameObject.GetComponent<Image>().sprite = dict_BtnImagesAsset["btn_SlideToAlbum"].sprite_off;
                            lastClickBtn_SlideToAlbumGameObject.transform.Find("text_AlbumName").GetComponent<Text>().color = new Color32(130, 130, 130, 255);
                        }
                        btnObj.transform.GetComponent<Image>().sprite = dict_BtnImagesAsset["btn_SlideToAlbum"].sprite_on;
                        btnObj.transform.Find("text_AlbumName").GetComponent<Text>().color = new Color32(255, 255, 255, 255);
                        lastClickBtn_SlideToAlbumGameObject = btnObj;
                        lastClickBtn_AlbumName = item.albumName;
                        // SlideToPage scrolls the parent until this album's child scroll is in
                        // view. The album name is saved just before, so a later refresh can stay
                        // anchored on it.
                        panel_Normal_Scroll_AlbumParent.SlideToPage(item.NormalPanel_Scroll_NormalAlbum, true);
                        btnObj.transform.Find("node_newIcon").gameObject.SetActive(false);
                        GlobalControl.Instance.UMEvent("class_id", item.albumName);
                    });
                    // Clicked once, when the first album's button is made, so it ends up selected
                    // and scrolled to.
                    if (firstNormalAlbumButton == btnObj.GetComponent<Button>())
                    {
                        firstNormalAlbumButton.onClick.Invoke();
                    }
                }
                else if (item.albumType == AlbumType.Themes)
                {
                    if (item.ThemesPanel_Scroll_Themes != null)
                        continue;
                    // All Themes albums share the one Themes scroll found in Awake.
                    item.ThemesPanel_Scroll_Themes = scroll_themes;
                }
                else if (item.albumType == AlbumType.Puzzles)
                {
                    if (item.DiscoverPanel_Scroll_Puzzles != null)
                        continue;
                    // The Discover puzzle scroll and its view-all button are bound to this album.
                    // puzzlealbum keeps it for the SignIn banner jump, and the album also receives
                    // the activity-puzzle node and that node's item_Puzzle child.
                    item.DiscoverPanel_Scroll_Puzzles = scroll_puzzles;
                    item.DiscoverPanel_Scroll_Puzzles.SetAsChildren(SelectionPanelEnum.Discover, panel_scroll_discover);
                    item.DiscoverPanel_Scroll_Puzzles.InjectScroll_ChildrenDragEvent(item.AlbumChildrenScrollDragEvent);
                    puzzleNode.Find("btn_viewAll").GetComponent<Button>().onClick.AddListener(() =>
                    {
                        ShowAlonePanel(item);
                    });
                    puzzlealbum = item;
                    item.ActivityPuzzleNode = activityPuzzleNode;
                    item.PuzzleItemGameObject = activityPuzzleNode.Find("item_Puzzle");
                }
                else if (item.albumType == AlbumType.ActivityAlbum)
                {
                    if (item.Discover_Scroll_ActivityAlbum != null)
                        continue;
                    item.ActivityAlbumNode = activityAlbumNode;
                    // The shared activity scroll is linked under the Discover parent, and its
                    // drags go to the album's own culling.
                    item.Discover_Scroll_ActivityAlbum = scroll_activityAlbum;
                    item.Discover_Scroll_ActivityAlbum.SetAsChildren(SelectionPanelEnum.Discover, panel_scroll_discover);
                    item.Discover_Scroll_ActivityAlbum.InjectScroll_ChildrenDragEvent(item.AlbumChildrenScrollDragEvent);
                }
                else if (item.albumType == AlbumType.Featured)
                {
                    if (item.DiscoverPanel_Scroll_Featured != null)
                        continue;
                    // Each Featured album gets its own item_FeaturedAlbum block, added to the
                    // Discover content and titled with the album name. The block's button opens
                    // the album in the single view.
                    GameObject featuredAlbumObj = GlobalControl.Instance.Spawn("SelectionPrefabs/item_FeaturedAlbum", panel_scroll_discover.content);
                    featuredAlbumObj.GetComponentInChildren<Text>().text = item.albumName;
                    featuredAlbumObj.GetComponentInChildren<Button>().onClick.AddListener(() =>
                    {
                        ShowAlonePanel(item);
                    });
                    item.DiscoverPanel_Scroll_Featured = featuredAlbumObj.GetComponentInChildren<VHScrollRect>();
                    item.DiscoverPanel_Scroll_Featured.SetAsChildren(SelectionPanelEnum.Discover, panel_scroll_discover);
                    item.DiscoverPanel_Scroll_Featured.InjectScroll_ChildrenDragEvent(item.AlbumChildrenScrollDragEvent);

                    // Only the first two Featured albums are remembered. Once the count reaches 2,
                    // neither branch runs.
                    if (featuredAlbumCount == 0)
                    {
                        firstFeaturedAlbum = item;
                        featuredAlbumCount++;
                    }
                    else if (featuredAlbumCount == 1)
                    {
                        secondFeaturedAlbum = item;
                        featuredAlbumCount++;
                    }

                }
            }
        }

        /// <summary>
        /// For each banner entry, instantiates a banner and an indicator mark from Resources into
        /// the banner scroll, wires the banner's click to BannerItemClick, and lets the banner item
        /// set itself up from its new object. Unlike the grid items, these are not pooled.
        /// </summary>
        private void InitBannerItems()
        {
            foreach (BannerItem item in GlobalControl.Instance.GetBannerItemDict().Values)
            {
                Debug.Log(GlobalControl.Instance.GetBannerItemDict().Values);
                GameObject bannerItemObj = UnityEngine.Object.Instantiate(Resources.Load<GameObject>("SelectionPrefabs/item_Banner"));
                bannerItemObj.transform.SetParent(bannerScroll.content, false);
                GameObject bannerItemMarkObj = UnityEngine.Object.Instantiate(Resources.Load<GameObject>("SelectionPrefabs/item_BannerMark"));
                bannerItemMarkObj.transform.SetParent(bannerScroll.transform.Find("markcontent"), false);
                bannerItemObj.GetComponent<Button>().onClick.AddListener(() =>
                {
                    BannerItemClick(item);
                });
                item.Init(bannerItemObj);
            }
        }

        /// <summary>
        /// Reports the click, then opens a view chosen by the banner's jump type. SignIn opens the
        /// Puzzles album, PlayGame opens the second Featured album and Discover opens the first;
        /// the last two also switch which of two title nodes in the featured view is active. Themes
        /// switches to the Themes tab and opens the named theme with the banner's own image as
        /// header. An unknown theme name leaves only the tab open, and an album name missing from
        /// the dictionary throws KeyNotFoundException.
        /// </summary>
        private void BannerItemClick(BannerItem bannerItem)
        {
            GlobalControl.Instance.UMEvent("banner_click", bannerItem.bannerName);
            switch (bannerItem.bannerJumpType)
            {
                case BannerJumpType.SignIn:
                    ShowAlonePanel(puzzlealbum);
                    break;
                case BannerJumpType.PlayGame:
                    ShowAlonePanel(secondFeaturedAlbum);
                    transform.Find("panel_ShowAlone/node_featured/titile/erciy").gameObject.SetActive(false);
                    transform.Find("panel_ShowAlone/node_featured/titile/qb").gameObject.SetActive(true);
                    break;
                case BannerJumpType.Discover:
                    ShowAlonePanel(firstFeaturedAlbum);
                    transform.Find("panel_ShowAlone/node_featured/titile/erciy").gameObject.SetActive(true);
                    transform.Find("panel_ShowAlone/node_featured/titile/qb").gameObject.SetActive(false);
                    break;
                case BannerJumpType.Themes:
                    ShowThemesPanel();
                    ThemeItem themeItem;
                    GlobalControl.Instance.GetAlbumDict()[bannerItem.albumName].Dict_ThemeItem.TryGetValue(bannerItem.themeName, out themeItem);
                    if (themeItem != null)
                    {
                        ShowAlonePanel(themeItem, bannerItem.bannerNode.transform.Find("img_banner").GetComponent<RawImage>().texture as Texture2D);
                    }
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Starts the game for the banner's picture. The picture first gets a history object: a new
        /// one when no stored history exists, or otherwise one parsed from stored JSON, with the
        /// coroutine waiting for that load. On a day other than the first, a locked picture that is
        /// in neither unlocked set calls ShowInt and then FakeUnlock. A completed history opens the
        /// completed panel instead of the game.
        /// </summary>
        private IEnumerator BannerItemPlayGame(BannerItem bannerItem)
        {
            Debug.Log(bannerItem.albumName);
            Debug.Log(bannerItem.textureInfoName);
            // Both dictionary lookups throw KeyNotFoundException when the banner names an album or
            // a picture that is not there.
            TextureItem textureItem = GlobalControl.Instance.GetAlbumDict()[bannerItem.albumName].Dict_TextureItem[bannerItem.textureInfoName];
            Debug.Log(textureItem == null);
            if (textureItem.HistoricalObj == null)
            {
                if (!GlobalControl.Instance.IsThereHistory(textureItem.textureInfoName))
                {
                    textureItem.HistoricalObj = new HistoricalObject(textureItem.albumName, textureItem.textureInfoName, textureItem.textureInfoFolderName, textureItem.isLock, textureItem.isPureVector, textureItem.isColorful);
                }
                else
                {
                    if (textureItem.HistoricalObj == null)
                    {
                        yield return GlobalControl.Instance.LoadHistoricalObjectIEnumerator(textureItem.textureInfoName, json =>
                        {
                            textureItem.HistoricalObj = GlobalControl.Instance.ParseHistoricalObject(json);
                        });
                    }
                }
            }
            if (!GlobalControl.Instance.IsFirstDay() && textureItem.isLock && !GlobalControl.UnlockedImages.Contains(textureItem.textureInfoName) && !GlobalControl.TempUnlockedImages.Contains(textureItem.textureInfoName))
            {
                GlobalControl.Instance.ShowInt();
                textureItem.FakeUnlock();
            }
            if (!textureItem.HistoricalObj.IsCompleted())
            {
                textureItem.PlayGame();

            }
            else
            {
                textureItem.ShowCompletedPanel();
            }
        }

        /// <summary>
        /// First waits, frame by frame, until the image lists of every kind of album report loaded,
        /// because the lists of pictures come from them. It then walks every picture that has
        /// stored history, loads its history object, and sorts it into the completed list or the
        /// undone list. Both lists are ordered newest first and laid out as two-column grids.
        /// isLoadHistoricalAlbumDone is cleared only after the waits, so during the waits it keeps
        /// its previous value.
        /// </summary>
        private IEnumerator LoadHistoricalAlbumIEnumerator()
        {
            foreach (Album item in GlobalControl.Instance.GetAlbumDict().Values)
            {
                if (item.albumType == AlbumType.Normal || item.albumType == AlbumType.Featured)
                {
                    while (!item.isImagesJsonLoaded)
                    {
                        yield return null;
                    }
                }
                else if (item.albumType == AlbumType.Themes)
                {
                    foreach (ThemeItem themesItem in item.Dict_ThemeItem.Values)
                    {
                        while (!themesItem.isImagesJsonLoaded)
                        {
                            yield return null;
                        }
                    }
                }
                else if (item.albumType == AlbumType.Puzzles)
                {
                    foreach (PuzzleItem puzzleItem in item.Dict_PuzzleItem.Values)
                    {
                        while (!puzzleItem.isImagesJsonLoaded)
                        {
                            yield return null;
                        }
                    }
                }
                else if (item.albumType == AlbumType.ActivityAlbum)
                {
                    while (!item.isImagesJsonLoaded)
                    {
                        yield return null;
                    }
                }
            }
            list_HistoricalTextureItem_Completed = new List<TextureItem>();
            list_HistoricalTextureItem_Undone = new List<TextureItem>();
            isLoadHistoricalAlbumDone = false;
            // Names already placed in a list. A picture whose name appears in more than one album
            // is listed once, under the first album in dictionary order that holds it. Later
            // copies still get their history object loaded but are not added.
            List<string> tempTextureItemNameList = new List<string>();
            foreach (Album album in GlobalControl.Instance.GetAlbumDict().Values)
            {
                if (album.albumType == AlbumType.Normal)
                {
                    foreach (TextureItem item in album.Dict_TextureItem.Values)
                    {
                        if (GlobalControl.Instance.IsThereHistory(item.textureInfoName) && !tempTextureItemNameList.Contains(item.textureInfoName))
                        {
                            tempTextureItemNameList.Add(item.textureInfoName);
                            if (item.HistoricalObj == null)
                            {
                                // The load is yielded, so the callback has set HistoricalObj
                                // before IsCompleted reads it below.
                                yield return GlobalControl.Instance.LoadHistoricalObjectIEnumerator(item.textureInfoName, json =>
                                {
                                    item.HistoricalObj = GlobalControl.Instance.ParseHistoricalObject(json);
                                });
                            }
                            if (item.HistoricalObj.IsCompleted())
                            {
                                list_HistoricalTextureItem_Completed.Add(item);
                            }
                            else
                            {
                                list_HistoricalTextureItem_Undone.Add(item);
                            }
                        }
                        else if (GlobalControl.Instance.IsThereHistory(item.textureInfoName) && tempTextureItemNameList.Contains(item.textureInfoName))
                        {
                            // A later copy of an already-listed name: its own TextureItem is given
                            // the parsed history object as well, so each copy carries it.
                            yield return GlobalControl.Instance.LoadHistoricalObjectIEnumerator(item.textureInfoName, json =>
                            {
                                item.HistoricalObj = GlobalControl.Instance.ParseHistoricalObject(json);
                            });
                        }
                    }
                }
                else if (album.albumType == AlbumType.Themes)
                {
                    // Themes albums keep their pictures one level down, inside each ThemeItem. The
                    // same add-once rule applies.
                    foreach (ThemeItem themeItem in album.Dict_ThemeItem.Values)
                    {
                        foreach (TextureItem item in themeItem.Dict_TextureItem.Values)
                        {
                            if (GlobalControl.Instance.IsThereHistory(item.textureInfoName) && !tempTextureItemNameList.Contains(item.textureInfoName))
                            {
                                tempTextureItemNameList.Add(item.textureInfoName);
                                if (item.HistoricalObj == null)
                                {
                                    yield return GlobalControl.Instance.LoadHistoricalObjectIEnumerator(item.textureInfoName, json =>
                                    {
                                        item.HistoricalObj = GlobalControl.Instance.ParseHistoricalObject(json);
                                    });
                                }
                                if (item.HistoricalObj.IsCompleted())
                                {
                                    list_HistoricalTextureItem_Completed.Add(item);
                                }
                                else
                                {
                                    list_HistoricalTextureItem_Undone.Add(item);
                                }
                            }
                            else if (GlobalControl.Instance.IsThereHistory(item.textureInfoName) && tempTextureItemNameList.Contains(item.textureInfoName))
                            {
                                yield return GlobalControl.Instance.LoadHistoricalObjectIEnumerator(item.textureInfoName, json =>
                                {
                                    item.HistoricalObj = GlobalControl.Instance.ParseHistoricalObject(json);
                                });
                            }
                        }
                    }
                }
                else if (album.albumType == AlbumType.Puzzles)
                {
                    // For Puzzles albums, each puzzle's pictures are walked first and then the
                    // activity puzzle's pictures, all under the same add-once rule.
                    foreach (PuzzleItem puzzle in album.Dict_PuzzleItem.Values)
                    {
                        foreach (TextureItem item in puzzle.Dict_PuzzleTextureItem.Values)
                        {
                            if (GlobalControl.Instance.IsThereHistory(item.textureInfoName) && !tempTextureItemNameList.Contains(item.textureInfoName))
                            {
                                tempTextureItemNameList.Add(item.textureInfoName);
                                if (item.HistoricalObj == null)
                                {
                                    yield return GlobalControl.Instance.LoadHistoricalObjectIEnumerator(item.textureInfoName, json =>
                                    {
                                        item.HistoricalObj = GlobalControl.Instance.ParseHistoricalObject(json);
                                    });
                                }
                                if (item.HistoricalObj.IsCompleted())
                                {
                                    list_HistoricalTextureItem_Completed.Add(item);
                                }
                                else
                                {
                                    list_HistoricalTextureItem_Undone.Add(item);
                                }
                            }
                            else if (GlobalControl.Instance.IsThereHistory(item.textureInfoName) && tempTextureItemNameList.Contains(item.textureInfoName))
                            {
                                yield return GlobalControl.Instance.LoadHistoricalObjectIEnumerator(item.textureInfoName, json =>
                                {
                                    item.HistoricalObj = GlobalControl.Instance.ParseHistoricalObject(json);
                                });
                            }
                        }
                    }
                    if (album.ActivityPuzzleItem != null)
                    {
                        foreach (TextureItem item in album.ActivityPuzzleItem.Dict_PuzzleTextureItem.Values)
                        {
                            if (GlobalControl.Instance.IsThereHistory(item.textureInfoName) && !tempTextureItemNameList.Contains(item.textureInfoName))
                            {
                                tempTextureItemNameList.Add(item.textureInfoName);
                                if (item.HistoricalObj == null)
                                {
                                    yield return GlobalControl.Instance.LoadHistoricalObjectIEnumerator(item.textureInfoName, json =>
                                    {
                                        item.HistoricalObj = GlobalControl.Instance.ParseHistoricalObject(json);
                                    });
                                }
                                if (item.HistoricalObj.IsCompleted())
                                {
                                    list_HistoricalTextureItem_Completed.Add(item);
                                }
                                else
                                {
                                    list_HistoricalTextureItem_Undone.Add(item);
                                }
                            }
                            else if (GlobalControl.Instance.IsThereHistory(item.textureInfoName) && tempTextureItemNameList.Contains(item.textureInfoName))
                            {
                                yield return GlobalControl.Instance.LoadHistoricalObjectIEnumerator(item.textureInfoName, json =>
                                {
                                    item.HistoricalObj = GlobalControl.Instance.ParseHistoricalObject(json);
                                });
                            }
                        }
                    }
                }
                else if (album.albumType == AlbumType.ActivityAlbum)
                {
                    foreach (TextureItem item in album.Dict_ActivityAlbumTextureItem.Values)
                    {
                        if (GlobalControl.Instance.IsThereHistory(item.textureInfoName) && !tempTextureItemNameList.Contains(item.textureInfoName))
                        {
                            tempTextureItemNameList.Add(item.textureInfoName);
                            if (item.HistoricalObj == null)
                            {
                                yield return GlobalControl.Instance.LoadHistoricalObjectIEnumerator(item.textureInfoName, json =>
                                {
                                    item.HistoricalObj = GlobalControl.Instance.ParseHistoricalObject(json);
                                });
                            }
                            if (item.HistoricalObj.IsCompleted())
                            {
                                list_HistoricalTextureItem_Completed.Add(item);
                            }
                            else
                            {
                                list_HistoricalTextureItem_Undone.Add(item);
                            }
                        }
                        else if (GlobalControl.Instance.IsThereHistory(item.textureInfoName) && tempTextureItemNameList.Contains(item.textureInfoName))
                        {
                            yield return GlobalControl.Instance.LoadHistoricalObjectIEnumerator(item.textureInfoName, json =>
                            {
                                item.HistoricalObj = GlobalControl.Instance.ParseHistoricalObject(json);
                            });
                        }
                    }
                }
            }
            // The comparer passes right before left, so later StorageTime values come first.
            // DateTime.Parse throws FormatException on a time string it cannot read.
            list_HistoricalTextureItem_Completed.Sort((left, right) => { return DateTime.Compare(DateTime.Parse(right.HistoricalObj.StorageTime), DateTime.Parse(left.HistoricalObj.StorageTime)); });
            foreach (TextureItem item in list_HistoricalTextureItem_Completed)
            {
                // IndexOf gives the sorted position. The add-once rule keeps each item in the list
                // only once, so the index found is the item's own.
                int index = list_HistoricalTextureItem_Completed.IndexOf(item);
                // Two columns, with columns and rows each 520 apart. For index 3: x = 280 + 1 *
                // 520 = 800 and y = -(280 + 1 * 520) = -800.
                item.HistoricalAnchoredPosition = new Vector2(280 + index % 2 * 520, -(280 + index / 2 * 520));
                // A pooled item_Texture is spawned only so that the RectTransform can turn the
                // anchored position into a localPosition under this content; it is then handed
                // back with UnSpawn. The culling pass uses the stored localPosition and needs no
                // live object.
                GameObject textureItemObj = GlobalControl.Instance.Spawn("SelectionPrefabs/item_Texture", panel_Historical_Scroll_Completed.content);
                (textureItemObj.transform as RectTransform).anchorMin = TextureItem.historicalAnchors;
                (textureItemObj.transform as RectTransform).anchorMax = TextureItem.historicalAnchors;
                (textureItemObj.transform as RectTransform).anchoredPosition = item.HistoricalAnchoredPosition;
                item.HistoricalLocalPosition = (textureItemObj.transform as RectTransform).localPosition;
                GlobalControl.Instance.UnSpawn(textureItemObj);
            }
            // Content height for n items: rows = ceil(n / 2), and height = 60 + rows * 500 + (rows
            // - 1) * 20. For n = 5 that is 60 + 1500 + 40 = 1600, and for n = 4 it is 60 + 1000 +
            // 20 = 1080. For n = 0 the even branch gives 60 + 0 - 20 = 40.
            panel_Historical_Scroll_Completed.content.sizeDelta = new Vector2(panel_Historical_Scroll_Completed.content.sizeDelta.x, list_HistoricalTextureItem_Completed.Count % 2 == 0 ? 60 + list_HistoricalTextureItem_Completed.Count / 2 * 500 + (list_HistoricalTextureItem_Completed.Count / 2 - 1) * 20 : 60 + (list_HistoricalTextureItem_Completed.Count / 2 + 1) * 500 + (list_HistoricalTextureItem_Completed.Count / 2 + 1 - 1) * 20);
            list_HistoricalTextureItem_Undone.Sort((left, right) => { return DateTime.Compare(DateTime.Parse(right.HistoricalObj.StorageTime), DateTime.Parse(left.HistoricalObj.StorageTime)); });
            foreach (TextureItem item in list_HistoricalTextureItem_Undone)
            {
                int index = list_HistoricalTextureItem_Undone.IndexOf(item);
                // The undone grid steps 535 instead of 520, so index 2 lands at (280, -815).
                item.HistoricalAnchoredPosition = new Vector2(280 + index % 2 * 535, -(280 + index / 2 * 535));
                GameObject textureItemObj = GlobalControl.Instance.Spawn("SelectionPrefabs/item_Texture", panel_Historical_Scroll_Undone.content);
                (textureItemObj.transform as RectTransform).anchorMin = TextureItem.historicalAnchors;
                (textureItemObj.transform as RectTransform).anchorMax = TextureItem.historicalAnchors;
                (textureItemObj.transform as RectTransform).anchoredPosition = item.HistoricalAnchoredPosition;
                item.HistoricalLocalPosition = (textureItemObj.transform as RectTransform).localPosition;
                GlobalControl.Instance.UnSpawn(textureItemObj);
            }
            // Same row formula with a gap of 35: n = 3 gives 60 + 2 * 500 + 1 * 35 = 1095.
            panel_Historical_Scroll_Undone.content.sizeDelta = new Vector2(panel_Historical_Scroll_Undone.content.sizeDelta.x, list_HistoricalTextureItem_Undone.Count % 2 == 0 ? 60 + list_HistoricalTextureItem_Undone.Count / 2 * 500 + (list_HistoricalTextureItem_Undone.Count / 2 - 1) * 35 : 60 + (list_HistoricalTextureItem_Undone.Count / 2 + 1) * 500 + (list_HistoricalTextureItem_Undone.Count / 2 + 1 - 1) * 35);
            yield return null;
            // The done flag is raised one frame after the layout, and only then do culling and
            // WaitForHistoryLoaded react.
            isLoadHistoricalAlbumDone = true;
        }

        /// <summary>
        /// Switches the history tab to the completed pictures. The undone items are handed back
        /// before their scroll is deactivated, and the flags set here tell
        /// HistoricalScrollDragEvent which list to cull from the next frame on. Either list may
        /// still be null if the history load has not run yet.
        /// </summary>
        private void ShowCompletedHistory()
        {
            isShowUndoneHistory = false;
            if (list_HistoricalTextureItem_Undone != null)
            {
                foreach (TextureItem item in list_HistoricalTextureItem_Undone)
                {
                    item.TextureItemHide();
                }
            }
            panel_Historical_Scroll_Undone.gameObject.SetActive(false);
            isShowCompletedHistory = true;
            panel_Historical_Scroll_Completed.gameObject.SetActive(true);
            panel_Historical.transform.Find("tapBar/btn_showCompletedScroll").GetComponent<Image>().sprite = dict_BtnImagesAsset["btn_ShowCompletedScroll"].sprite_on;
            panel_Historical.transform.Find("tapBar/btn_showUndoneScroll").GetComponent<Image>().sprite = dict_BtnImagesAsset["btn_ShowUndoneScroll"].sprite_off;
        }

        /// <summary>
        /// Mirror of ShowCompletedHistory for the undone list. ShowHistoricalAlbum calls it, which
        /// makes undone the default view.
        /// </summary>
        private void ShowUndoneHistory()
        {
            isShowCompletedHistory = false;
            if (list_HistoricalTextureItem_Completed != null)
            {
                foreach (TextureItem item in list_HistoricalTextureItem_Completed)
                {
                    item.TextureItemHide();
                }
            }
            panel_Historical_Scroll_Completed.gameObject.SetActive(false);
            isShowUndoneHistory = true;
            panel_Historical_Scroll_Undone.gameObject.SetActive(true);
            panel_Historical.transform.Find("tapBar/btn_showCompletedScroll").GetComponent<Image>().sprite = dict_BtnImagesAsset["btn_ShowCompletedScroll"].sprite_off;
            panel_Historical.transform.Find("tapBar/btn_showUndoneScroll").GetComponent<Image>().sprite = dict_BtnImagesAsset["btn_ShowUndoneScroll"].sprite_on;
        }

        /// <summary>
        /// Per-frame culling for the visible history list. It runs only when culling is on, the tab
        /// is open, the lists are built and one list is selected. Each stored localPosition goes to
        /// world space through the content, so it follows the scroll, and then into viewport space.
        /// An item is shown when the point at either its historicalRectYMin or its
        /// historicalRectYMax offset lies within the viewport's y range, and hidden otherwise.
        /// </summary>
        private void HistoricalScrollDragEvent()
        {
            if (!isUpdateAlbumShow)
                return;
            if (!isHistoricalAlbumShow)
                return;
            if (!isLoadHistoricalAlbumDone)
                return;
            if (!isShowCompletedHistory && !isShowUndoneHistory)
                return;
            if (isShowCompletedHistory && list_HistoricalTextureItem_Completed != null)
            {
                foreach (TextureItem item in list_HistoricalTextureItem_Completed)
                {
                    RectTransform viewChildRect = panel_Historical_Scroll_Completed.viewport;
                    Vector2 childRectPos = Vector2.zero;
                    RectTransformUtility.ScreenPointToLocalPointInRectangle(viewChildRect, panel_Historical_Scroll_Completed.content.TransformPoint(item.HistoricalLocalPosition), null, out childRectPos);
                    if ((childRectPos.y + item.historicalRectYMin >= viewChildRect.rect.yMin && childRectPos.y + item.historicalRectYMin <= viewChildRect.rect.yMax)
                        || ((childRectPos.y + item.historicalRectYMax >= viewChildRect.rect.yMin && childRectPos.y + item.historicalRectYMax <= viewChildRect.rect.yMax)))
                    {
                        item.HistoricalTextureItemShow(panel_Historical_Scroll_Completed.content);
                    }
                    else
                    {
                        item.TextureItemHide();
                    }
                }
            }
            if (isShowUndoneHistory && list_HistoricalTextureItem_Undone != null)
            {
                foreach (TextureItem item in list_HistoricalTextureItem_Undone)
                {
                    RectTransform viewChildRect = panel_Historical_Scroll_Undone.viewport;
                    Vector2 childRectPos = Vector2.zero;
                    RectTransformUtility.ScreenPointToLocalPointInRectangle(viewChildRect, panel_Historical_Scroll_Undone.content.TransformPoint(item.HistoricalLocalPosition), null, out childRectPos);
                    if ((childRectPos.y + item.historicalRectYMin >= viewChildRect.rect.yMin && childRectPos.y + item.historicalRectYMin <= viewChildRect.rect.yMax)
                        || ((childRectPos.y + item.historicalRectYMax >= viewChildRect.rect.yMin && childRectPos.y + item.historicalRectYMax <= viewChildRect.rect.yMax)))
                    {
                        item.HistoricalTextureItemShow(panel_Historical_Scroll_Undone.content);
                    }
                    else
                    {
                        item.TextureItemHide();
                    }
                }
            }
        }

        /// <summary>
        /// Each tab opener hides the other three tabs first, which hands back their pooled items,
        /// then activates its own panel, lights its tab button and reports a tab event.
        /// </summary>
        private void ShowSelectionPanelNormal()
        {
            HideThemesPanel();
            HideDiscoverPanel();
            HideHistoricalAlbum();
            isPanelNormalShow = true;
            panel_Normal.gameObject.SetActive(true);
            transform.Find("tapBar_bottom/btn_Album").GetComponent<Image>().sprite = dict_BtnImagesAsset["btn_Album"].sprite_on;
            GlobalControl.Instance.UMEvent("item", "item_P");
        }

        /// <summary>
        /// Hides the Normal-tab content of every album in the dictionary, whatever its type, then
        /// clears the flag that the drag callback checks.
        /// </summary>
        private void HideSelectionPanelNormal()
        {
            foreach (Album item in GlobalControl.Instance.GetAlbumDict().Values)
            {
                item.AlbumHide(SelectionPanelEnum.Normal);
            }
            isPanelNormalShow = false;
            panel_Normal.gameObject.SetActive(false);
            transform.Find("tapBar_bottom/btn_Album").GetComponent<Image>().sprite = dict_BtnImagesAsset["btn_Album"].sprite_off;
        }

        private void ShowThemesPanel()
        {
            HideSelectionPanelNormal();
            HideDiscoverPanel();
            HideHistoricalAlbum();
            isThemesShow = true;
            panel_Themes.gameObject.SetActive(true);
            transform.Find("tapBar_bottom/btn_Themes").GetComponent<Image>().sprite = dict_BtnImagesAsset["btn_Themes"].sprite_on;
            GlobalControl.Instance.UMEvent("item", "item_T");
        }

        /// <summary>
        /// Same pattern as HideSelectionPanelNormal, for the Themes tab.
        /// </summary>
        private void HideThemesPanel()
        {
            foreach (Album item in GlobalControl.Instance.GetAlbumDict().Values)
            {
                item.AlbumHide(SelectionPanelEnum.Themes);
            }
            isThemesShow = false;
            panel_Themes.gameObject.SetActive(false);
            transform.Find("tapBar_bottom/btn_Themes").GetComponent<Image>().sprite = dict_BtnImagesAsset["btn_Themes"].sprite_off;
        }

        /// <summary>
        /// Visibility of the Discover tab is switched through the panel_setting node.
        /// </summary>
        private void ShowDiscoverPanel()
        {
            HideSelectionPanelNormal();
            HideThemesPanel();
            HideHistoricalAlbum();
            isDiscoverShow = true;
            transform.Find("tapBar_bottom/btn_Discover").GetComponent<Image>().sprite = dict_BtnImagesAsset["btn_Discover"].sprite_on;
            transform.Find("panel_setting").gameObject.SetActive(true);
            GlobalControl.Instance.UMEvent("item", "item_f");
        }

        private void HideDiscoverPanel()
        {
            foreach (Album item in GlobalControl.Instance.GetAlbumDict().Values)
            {
                item.AlbumHide(SelectionPanelEnum.Discover);
            }
            isDiscoverShow = false;
            transform.Find("panel_setting").gameObject.SetActive(false);
            transform.Find("tapBar_bottom/btn_Discover").GetComponent<Image>().sprite = dict_BtnImagesAsset["btn_Discover"].sprite_off;
        }

        /// <summary>
        /// Opens the history tab on the undone list. If the lists are not built yet, a waiter
        /// covers the screen with the loading panel until they are.
        /// </summary>
        private void ShowHistoricalAlbum()
        {
            HideSelectionPanelNormal();
            HideThemesPanel();
            HideDiscoverPanel();
            isHistoricalAlbumShow = true;
            panel_Historical.gameObject.SetActive(true);
            ShowUndoneHistory();
            transform.Find("tapBar_bottom/btn_HistoricalAlbum").GetComponent<Image>().sprite = dict_BtnImagesAsset["btn_HistoricalAlbum"].sprite_on;
            // Only one waiter runs at a time; it clears the field when loading ends.
            if (!isLoadHistoricalAlbumDone && waitForHistoryLoadedCoroutine == null)
            {
                waitForHistoryLoadedCoroutine = StartCoroutine(WaitForHistoryLoaded());
            }
            GlobalControl.Instance.UMEvent("item", "item_my");
        }

        /// <summary>
        /// Polls the done flag each frame, hides the loading panel, then clears its own field so
        /// that a later visit can start a new waiter.
        /// </summary>
        private IEnumerator WaitForHistoryLoaded()
        {
            GlobalControl.Instance.GetLoadingPanel().ShowLoading();
            while (!isLoadHistoricalAlbumDone)
            {
                yield return null;
            }
            GlobalControl.Instance.GetLoadingPanel().HideLoading();
            waitForHistoryLoadedCoroutine = null;
        }

        /// <summary>
        /// Items are hidden only when the tab was open, because otherwise they are already handed
        /// back. Both scrolls are deactivated, so the next ShowHistoricalAlbum picks a list again.
        /// </summary>
        private void HideHistoricalAlbum()
        {
            if (isHistoricalAlbumShow && list_HistoricalTextureItem_Completed != null)
            {
                foreach (TextureItem item in list_HistoricalTextureItem_Completed)
                {
                    item.TextureItemHide();
                }
            }
            if (isHistoricalAlbumShow && list_HistoricalTextureItem_Undone != null)
            {
                foreach (TextureItem item in list_HistoricalTextureItem_Undone)
                {
                    item.TextureItemHide();
                }
            }
            isHistoricalAlbumShow = false;
            isShowCompletedHistory = false;
            isShowUndoneHistory = false;
            panel_Historical.gameObject.SetActive(false);
            panel_Historical_Scroll_Completed.gameObject.SetActive(false);
            panel_Historical_Scroll_Undone.gameObject.SetActive(false);
            transform.Find("tapBar_bottom/btn_HistoricalAlbum").GetComponent<Image>().sprite = dict_BtnImagesAsset["btn_HistoricalAlbum"].sprite_off;
        }

        /// <summary>
        /// Opens the single view for one theme. The loading panel is shown and hidden within this
        /// one call, because all the work here is synchronous. Listeners on the back and buy
        /// buttons are removed before new ones are added, so repeated opens do not stack handlers.
        /// Each picture's place comes from its index in List_TextureInfoName, so the layout follows
        /// that list's order and not the dictionary's.
        /// </summary>
        private void ShowAlonePanel(ThemeItem themeItem, Texture2D themeBanner)//文化主题
        {
            HideThemesPanel();
            GlobalControl.Instance.GetLoadingPanel().ShowLoading();
            panel_ShowAlone.gameObject.SetActive(true);
            GameObject themesDescription = panel_ShowAlone.Find("node_theme").gameObject;
            themesDescription.SetActive(true);
            Button themeItemGoBackButton = themesDescription.transform.Find("btn_GoBack").GetComponent<Button>();
            themeItemGoBackButton.onClick.RemoveAllListeners();
            themeItemGoBackButton.onClick.AddListener(HideAlonePanel);
            scroll_ShowAlone = themesDescription.GetComponentInChildren<ScrollRect>();
            themesDescription.transform.Find("themeBanner").GetComponent<RawImage>().texture = themeBanner;
            themesDescription.transform.Find("description/text_ThemeName").GetComponent<Text>().text = themeItem.themeName;
            Button buyButton = themesDescription.transform.Find("description/btn_buy").GetComponent<Button>();
            // The buy button shows only for a theme that is not purchased, labelled with its
            // price. Its click opens the purchase prompt for this theme.
            buyButton.gameObject.SetActive(!themeItem.IsPurchased());
            if (buyButton.gameObject.activeSelf)
            {
                buyButton.GetComponentInChildren<Text>().text = $"{themeItem.price} 购买";
                buyButton.onClick.RemoveAllListeners();
                buyButton.onClick.AddListener(() =>
                {
                    GlobalControl.Instance.GetTipsPanel().ShowWhetherToBuyThemes(themeItem);
                });
            }
            foreach (TextureItem item in themeItem.Dict_TextureItem.Values)
            {
                int index = themeItem.List_TextureInfoName.IndexOf(item.textureInfoName);
                // For index 3: x = 280 + 1 * 520 = 800 and y = -(250 + 1 * 520) = -770.
                item.AnchoredPosition_ShowAlone = new Vector2(280 + (index % 2) * 520, -(250 + (index / 2) * 520));
                GameObject textureItemObj = GlobalControl.Instance.Spawn("SelectionPrefabs/item_Texture", scroll_ShowAlone.content);
                (textureItemObj.transform as RectTransform).anchorMin = TextureItem.normalAlbumAnchors;
                (textureItemObj.transform as RectTransform).anchorMax = TextureItem.normalAlbumAnchors;
                (textureItemObj.transform as RectTransform).anchoredPosition = item.AnchoredPosition_ShowAlone;
                item.LocalPosition_ShowAlone = (textureItemObj.transform as RectTransform).localPosition;
                GlobalControl.Instance.UnSpawn(textureItemObj);
            }
            // Same height formula as the completed grid: 3 pictures give 60 + 2 * 500 + 1 * 20 =
            // 1080.
            scroll_ShowAlone.content.sizeDelta = new Vector2(scroll_ShowAlone.content.sizeDelta.x, themeItem.Dict_TextureItem.Count % 2 == 0 ? 60 + themeItem.Dict_TextureItem.Count / 2 * 500 + (themeItem.Dict_TextureItem.Count / 2 - 1) * 20 : 60 + (themeItem.Dict_TextureItem.Count / 2 + 1) * 500 + (themeItem.Dict_TextureItem.Count / 2 + 1 - 1) * 20);
            themeItem_ShowAlone = themeItem;
            isShowAlone = true;
            GlobalControl.Instance.GetLoadingPanel().HideLoading();
        }

        /// <summary>
        /// Event handler that refreshes the buy button for the theme passed as its first argument,
        /// then refreshes the top counters. If the first argument is not a ThemeItem, it logs and
        /// returns.
        /// </summary>
        private void UpdateAlonePanel(params object[] objs)
        {
            if (objs.Length <= 0 || !(objs[0] is ThemeItem))
            {
                Debug.LogError("Parameter error.");
                return;
            }
            GameObject themesDescription = panel_ShowAlone.Find("node_theme").gameObject;
            Button buyButton = themesDescription.transform.Find("description/btn_buy").GetComponent<Button>();
            buyButton.gameObject.SetActive(!(objs[0] as ThemeItem).IsPurchased());
            UpdateTapBarTopUI();
        }

        /// <summary>
        /// Opens the single view for an ActivityAlbum, Puzzles or Featured album. Each type
        /// activates its own node, rebinds that node's back button and precomputes item positions
        /// in that node's scroll. For any other album type the panel still opens with no node
        /// activated.
        /// </summary>
        private void ShowAlonePanel(Album album)//专题活动
        {
            HideDiscoverPanel();
            GlobalControl.Instance.GetLoadingPanel().ShowLoading();
            panel_ShowAlone.gameObject.SetActive(true);
            if (album.albumType == AlbumType.ActivityAlbum)
            {
                GameObject activityDecrible = panel_ShowAlone.Find("node_activityAlbum").gameObject;
                activityDecrible.SetActive(true);
                Button activityAlbumGoBackButton = activityDecrible.transform.Find("btn_GoBack").GetComponent<Button>();
                activityAlbumGoBackButton.onClick.RemoveAllListeners();
                activityAlbumGoBackButton.onClick.AddListener(HideAlonePanel);
                scroll_ShowAlone = activityDecrible.GetComponentInChildren<ScrollRect>();
                foreach (TextureItem item in album.Dict_ActivityAlbumTextureItem.Values)
                {
                    int index = album.List_ActivityAlbumTextureInfoName.IndexOf(item.textureInfoName);
                    // Index 0 sits centred on a row of its own, and later indices pair off right
                    // and left. Index 1: x = 230, y = -(30 + 692.5 + 1 * 480) = -1202.5. Index 2:
                    // x = -230, same y. Index 3: x = 230, y = -(722.5 + 2 * 480) = -1682.5.
                    float x = index == 0 ? 0 : (index + 1) % 2 == 0 ? 230 : -230;
                    float y = -(30 + (index == 0 ? 462.5f : 692.5f) + (Mathf.FloorToInt((index + 1) / 2f)) * 480);
                    item.ActivityAlbumAnchoredPosition_ShowAlone = new Vector2(x, y);
                    GameObject textureItemObj = GlobalControl.Instance.Spawn("SelectionPrefabs/item_Texture", scroll_ShowAlone.content);
                    (textureItemObj.transform as RectTransform).anchorMin = TextureItem.activityAlbumAnchors_showAlone;
                    (textureItemObj.transform as RectTransform).anchorMax = TextureItem.activityAlbumAnchors_showAlone;
                    (textureItemObj.transform as RectTransform).anchoredPosition = item.ActivityAlbumAnchoredPosition_ShowAlone;
                    item.ActivityAlbumLocalPosition_ShowAlone = (textureItemObj.transform as RectTransform).localPosition;
                    GlobalControl.Instance.UnSpawn(textureItemObj);
                }
                // With 4 pictures, indexMax is 3 (odd), so the height is 985 + 2 * 480 = 1945. A
                // single picture gives 985.
                int indexMax = album.Dict_ActivityAlbumTextureItem.Count - 1;
                float contentHeight = 985 + ((indexMax % 2 == 0) ? indexMax / 2 * 480 : (indexMax / 2 + 1) * 480);
                scroll_ShowAlone.content.sizeDelta = new Vector2(scroll_ShowAlone.content.sizeDelta.x, contentHeight);
            }

            else if (album.albumType == AlbumType.Puzzles)
            {
                GameObject puzzleDescription = panel_ShowAlone.Find("node_puzzle").gameObject;
                puzzleDescription.SetActive(true);
                Button puzzleItemGoBackButton = puzzleDescription.transform.Find("btn_GoBack").GetComponent<Button>();
                puzzleItemGoBackButton.onClick.RemoveAllListeners();
                puzzleItemGoBackButton.onClick.AddListener(HideAlonePanel);
                scroll_ShowAlone = puzzleDescription.GetComponentInChildren<ScrollRect>();
                foreach (PuzzleItem item in album.Dict_PuzzleItem.Values)
                {
                    int index = album.List_PuzzleItemName.IndexOf(item.puzzleName);
                    // One puzzle per row, 945 apart: index 2 sits at y = -(492.5 + 2 * 945) =
                    // -2382.5.
                    item.AnchoredPosition_ShowAlone = new Vector2(0, -(492.5f + index * 945));
                    GameObject puzzleItemObj = GlobalControl.Instance.Spawn("SelectionPrefabs/item_Puzzle", scroll_ShowAlone.content);
                    (puzzleItemObj.transform as RectTransform).anchorMin = PuzzleItem.puzzleAnchors_showAlone;
                    (puzzleItemObj.transform as RectTransform).anchorMax = PuzzleItem.puzzleAnchors_showAlone;
                    (puzzleItemObj.transform as RectTransform).anchoredPosition = item.AnchoredPosition_ShowAlone;
                    item.LocalPosition_ShowAlone = (puzzleItemObj.transform as RectTransform).localPosition;
                    GlobalControl.Instance.UnSpawn(puzzleItemObj);
                }
                // n puzzles need 60 + n * 925 + (n - 1) * 20, so n = 3 gives 2875.
                scroll_ShowAlone.content.sizeDelta = new Vector2(scroll_ShowAlone.content.sizeDelta.x, 60 + album.Dict_PuzzleItem.Count * 925 + (album.Dict_PuzzleItem.Count - 1) * 20);
            }

            else if (album.albumType == AlbumType.Featured)
            {
                GameObject featuredDescription = panel_ShowAlone.Find("node_featured").gameObject;
                featuredDescription.SetActive(true);
                Button featuredAlbumGoBackButton = featuredDescription.transform.Find("btn_GoBack").GetComponent<Button>();
                featuredAlbumGoBackButton.onClick.RemoveAllListeners();
                featuredAlbumGoBackButton.onClick.AddListener(HideAlonePanel);
                scroll_ShowAlone = featuredDescription.GetComponentInChildren<ScrollRect>();
                foreach (TextureItem item in album.Dict_FeaturedAlbumTextureItem.Values)
                {
                    int index = album.List_FeaturedAlbumTextureInfoName.IndexOf(item.textureInfoName);
                    // Featured pictures use the same two-column grid and height formula as a
                    // theme.
                    item.AnchoredPosition_ShowAlone = new Vector2(280 + (index % 2) * 520, -(250 + (index / 2) * 520));
                    GameObject textureItemObj = GlobalControl.Instance.Spawn("SelectionPrefabs/item_Texture", scroll_ShowAlone.content);
                    (textureItemObj.transform as RectTransform).anchorMin = TextureItem.normalAlbumAnchors;
                    (textureItemObj.transform as RectTransform).anchorMax = TextureItem.normalAlbumAnchors;
                    (textureItemObj.transform as RectTransform).anchoredPosition = item.AnchoredPosition_ShowAlone;
                    item.LocalPosition_ShowAlone = (textureItemObj.transform as RectTransform).localPosition;
                    GlobalControl.Instance.UnSpawn(textureItemObj);
                }
                scroll_ShowAlone.content.sizeDelta = new Vector2(scroll_ShowAlone.content.sizeDelta.x, album.Dict_FeaturedAlbumTextureItem.Count % 2 == 0 ? 60 + album.Dict_FeaturedAlbumTextureItem.Count / 2 * 500 + (album.Dict_FeaturedAlbumTextureItem.Count / 2 - 1) * 20 : 60 + (album.Dict_FeaturedAlbumTextureItem.Count / 2 + 1) * 500 + (album.Dict_FeaturedAlbumTextureItem.Count / 2 + 1 - 1) * 20);
            }

            // The album is stored last, so ShowAlonePanelDragEvent starts culling it from the next
            // frame.
            album_ShowAlone = album;
            isShowAlone = true;
            GlobalControl.Instance.GetLoadingPanel().HideLoading();
        }

        /// <summary>
        /// Hands back every item that the single view showed, deactivates its node and the panel,
        /// then moves to a tab: the Themes tab after a theme, the Normal tab after an album. Both
        /// branches run if a theme and an album were both stored.
        /// </summary>
        private void HideAlonePanel()
        {
            isShowAlone = false;
            if (themeItem_ShowAlone != null)
            {
                foreach (TextureItem item in themeItem_ShowAlone.Dict_TextureItem.Values)
                {
                    item.TextureItemHide();
                }
                themeItem_ShowAlone = null;
                panel_ShowAlone.Find("node_theme").gameObject.SetActive(false);
                scroll_ShowAlone = null;
                panel_ShowAlone.gameObject.SetActive(false);
                ShowThemesPanel();
            }
            if (album_ShowAlone != null)
            {
                if (album_ShowAlone.albumType == AlbumType.ActivityAlbum)
                {
                    foreach (TextureItem item in album_ShowAlone.Dict_ActivityAlbumTextureItem.Values)
                    {
                        item.ActivityAlbumTextureItemHide();
                    }
                    panel_ShowAlone.Find("node_activityAlbum").gameObject.SetActive(false);
                }
                else if (album_ShowAlone.albumType == AlbumType.Puzzles)
                {
                    foreach (PuzzleItem item in album_ShowAlone.Dict_PuzzleItem.Values)
                    {
                        item.PuzzleItemHide();
                    }
                    panel_ShowAlone.Find("node_puzzle").gameObject.SetActive(false);
                }
                else if (album_ShowAlone.albumType == AlbumType.Featured)
                {
                    foreach (TextureItem item in album_ShowAlone.Dict_FeaturedAlbumTextureItem.Values)
                    {
                        item.TextureItemHide();
                    }
                    panel_ShowAlone.Find("node_featured").gameObject.SetActive(false);
                }
                album_ShowAlone = null;
                scroll_ShowAlone = null;
                panel_ShowAlone.gameObject.SetActive(false);
                ShowSelectionPanelNormal();
            }
        }

        /// <summary>
        /// Per-frame culling for the single view. A stored theme is checked before a stored album.
        /// Each kind uses the offsets that match its layout: activity offsets for activity albums,
        /// normal-album offsets for themes and Featured albums, and puzzle offsets for puzzles. The
        /// visibility test is the same top-or-bottom check on y that the history culling uses.
        /// </summary>
        private void ShowAlonePanelDragEvent()
        {
            if (!isUpdateAlbumShow)
                return;
            if (!isShowAlone)
                return;

            if (themeItem_ShowAlone != null)
            {
                foreach (TextureItem item in themeItem_ShowAlone.Dict_TextureItem.Values)
                {
                    RectTransform viewChildRect = scroll_ShowAlone.viewport;
                    Vector2 childRectPos = Vector2.zero;
                    RectTransformUtility.ScreenPointToLocalPointInRectangle(viewChildRect, scroll_ShowAlone.content.TransformPoint(item.LocalPosition_ShowAlone), null, out childRectPos);
                    if ((childRectPos.y + item.normalAlbumRectYMin >= viewChildRect.rect.yMin && childRectPos.y + item.normalAlbumRectYMin <= viewChildRect.rect.yMax)
                        || ((childRectPos.y + item.normalAlbumRectYMax >= viewChildRect.rect.yMin && childRectPos.y + item.normalAlbumRectYMax <= viewChildRect.rect.yMax)))
                    {
                        item.AlonePanelToShow(scroll_ShowAlone.content);
                    }
                    else
                    {
                        item.TextureItemHide();
                    }
                }
            }
            else if (album_ShowAlone != null)
            {
                if (album_ShowAlone.albumType == AlbumType.ActivityAlbum)
                {
                    foreach (TextureItem item in album_ShowAlone.Dict_ActivityAlbumTextureItem.Values)
                    {
                        RectTransform viewChildRect = scroll_ShowAlone.viewport;
                        Vector2 childRectPos = Vector2.zero;
                        float xMin = item.ActivityAlbumRectXMin;
                        float xMax = item.ActivityAlbumRectXMax;
                        float yMin = item.ActivityAlbumRectYMin;
                        float yMax = item.ActivityAlbumRectYMax;
                        RectTransformUtility.ScreenPointToLocalPointInRectangle(viewChildRect, scroll_ShowAlone.content.TransformPoint(item.ActivityAlbumLocalPosition_ShowAlone), null, out childRectPos);
                        if ((childRectPos.y + yMin >= viewChildRect.rect.yMin && childRectPos.y + yMin <= viewChildRect.rect.yMax)
                            || ((childRectPos.y + yMax) / 1 >= viewChildRect.rect.yMin && (childRectPos.y + yMax) / 1 <= viewChildRect.rect.yMax)
                            )
                        {
                            item.ActivityAlbumTextureItemShow(scroll_ShowAlone.content, true);
                        }
                        else
                        {
                            item.ActivityAlbumTextureItemHide();
                        }
                    }
                }
                else if (album_ShowAlone.albumType == AlbumType.Puzzles)
                {
                    foreach (PuzzleItem item in album_ShowAlone.Dict_PuzzleItem.Values)
                    {
                        RectTransform viewChildRect = scroll_ShowAlone.viewport;
                        Vector2 childRectPos = Vector2.zero;
                        RectTransformUtility.ScreenPointToLocalPointInRectangle(viewChildRect, scroll_ShowAlone.content.TransformPoint(item.LocalPosition_ShowAlone), null, out childRectPos);
                        if ((childRectPos.y + item.puzzleRectYMin >= viewChildRect.rect.yMin && childRectPos.y + item.puzzleRectYMin <= viewChildRect.rect.yMax)
                            || ((childRectPos.y + item.puzzleRectYMax >= viewChildRect.rect.yMin && childRectPos.y + item.puzzleRectYMax <= viewChildRect.rect.yMax)))
                        {
                            item.AlonePanelToShow(scroll_ShowAlone.content);
                        }
                        else
                        {
                            item.PuzzleItemHide();
                        }
                    }
                }
                else if (album_ShowAlone.albumType == AlbumType.Featured)
                {
                    foreach (TextureItem item in album_ShowAlone.Dict_FeaturedAlbumTextureItem.Values)
                    {
                        RectTransform viewChildRect = scroll_ShowAlone.viewport;
                        Vector2 childRectPos = Vector2.zero;
                        float xMin = item.normalAlbumRectXMin;
                        float xMax = item.normalAlbumRectXMax;
                        float yMin = item.normalAlbumRectYMin;
                        float yMax = item.normalAlbumRectYMax;
                        RectTransformUtility.ScreenPointToLocalPointInRectangle(viewChildRect, scroll_ShowAlone.content.TransformPoint(item.LocalPosition_ShowAlone), null, out childRectPos);
                        if ((childRectPos.y + yMin >= viewChildRect.rect.yMin && childRectPos.y + yMin <= viewChildRect.rect.yMax)
                            || ((childRectPos.y + yMax) / 1 >= viewChildRect.rect.yMin && (childRectPos.y + yMax) / 1 <= viewChildRect.rect.yMax)
                            )
                        {
                            item.NormalAlbumTextureItemShow(scroll_ShowAlone.content, true);
                        }
                        else
                        {
                            item.TextureItemHide();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Toggles audio, then reads the new state back to choose the button sprite.
        /// </summary>
        private void AudioBtnClick()
        {
            GlobalControl.Instance.SetAudioSwitch();
            transform.Find("tapBar_top/btn_Audio").GetComponent<Image>().sprite = GlobalControl.Instance.GetIsAudioOn() ? dict_BtnImagesAsset["btn_Audio"].sprite_on : dict_BtnImagesAsset["btn_Audio"].sprite_off;
        }

        /// <summary>
        /// Expects [TextureItem, line-draft Texture2D or null, coloring Texture2D or null], and
        /// logs and returns when given fewer than three. Culling stops while the overlay is open;
        /// Delete and Cancel turn it back on.
        /// </summary>
        private void HistoricalTextureItemClick(params object[] objs)
        {
            if (objs.Length < 3)
            {
                Debug.LogError("Parameter error.");
                return;
            }
            isUpdateAlbumShow = false;
            panel_SelectedHistoricalPanel.gameObject.SetActive(true);
            selectedHistoricalTextureItem = objs[0] as TextureItem;
            // The line-draft layer is hidden for pure-vector or colorful pictures, which show only
            // the coloring layer.
            panel_SelectedHistoricalPanel.Find("Picture/mask/rawImg_LineDarft").gameObject.SetActive(!(selectedHistoricalTextureItem.isPureVector || selectedHistoricalTextureItem.isColorful));
            panel_SelectedHistoricalPanel.Find("Picture/mask/rawImg_LineDarft").GetComponent<RawImage>().texture = objs[1] == null ? null : objs[1] as Texture2D;
            panel_SelectedHistoricalPanel.Find("Picture/mask/rwaImg_Coloring").GetComponent<RawImage>().texture = objs[2] == null ? null : objs[2] as Texture2D;
            // A completed picture can be shared and saved. An unfinished one offers Continue
            // instead of Save.
            panel_SelectedHistoricalPanel.Find("btn_Share").GetComponent<Button>().interactable = selectedHistoricalTextureItem.isCompleted;
            panel_SelectedHistoricalPanel.Find("btn_Continue").gameObject.SetActive(!selectedHistoricalTextureItem.isCompleted);
            panel_SelectedHistoricalPanel.Find("btn_Save").gameObject.SetActive(selectedHistoricalTextureItem.isCompleted);
        }

        /// <summary>
        /// The button only asks for confirmation. The params overload below, registered in Start
        /// for the HistoricalObject_Delete event, does the deletion.
        /// </summary>
        private void HistoricalObject_Delete()
        {
            GlobalControl.Instance.GetTipsPanel().ShowDeleteSelectedHistorical();
        }

        /// <summary>
        /// Removes the selected picture from whichever list is showing, sorts the rest again and
        /// recomputes their positions and the content height, then deletes the stored history and
        /// closes the overlay. If the picture is not in that list, it logs and returns, leaving the
        /// overlay open and culling off. If neither list is showing, only the history deletion
        /// runs.
        /// </summary>
        private void HistoricalObject_Delete(params object[] objs)
        {
            if (isShowCompletedHistory)
            {
                // Items are handed back before the positions change. The next culling pass shows
                // them again at their new places.
                foreach (TextureItem item in list_HistoricalTextureItem_Completed)
                {
                    item.TextureItemHide();
                }
                if (!list_HistoricalTextureItem_Completed.Contains(selectedHistoricalTextureItem))
                {
                    Debug.LogError("历史纪录操作有错误");
                    return;
                }
                list_HistoricalTextureItem_Completed.Remove(selectedHistoricalTextureItem);
                list_HistoricalTextureItem_Completed.Sort((left, right) => { return DateTime.Compare(DateTime.Parse(right.HistoricalObj.StorageTime), DateTime.Parse(left.HistoricalObj.StorageTime)); });
                foreach (TextureItem item in list_HistoricalTextureItem_Completed)
                {
                    int index = list_HistoricalTextureItem_Completed.IndexOf(item);
                    // Same grid as the first build, so the item that moves into index 0 lands at
                    // (280, -280).
                    item.HistoricalAnchoredPosition = new Vector2(280 + index % 2 * 520, -(280 + index / 2 * 520));
                    GameObject textureItemObj = GlobalControl.Instance.Spawn("SelectionPrefabs/item_Texture", panel_Historical_Scroll_Completed.content);
                    (textureItemObj.transform as RectTransform).anchorMin = TextureItem.historicalAnchors;
                    (textureItemObj.transform as RectTransform).anchorMax = TextureItem.historicalAnchors;
                    (textureItemObj.transform as RectTransform).anchoredPosition = item.HistoricalAnchoredPosition;
                    item.HistoricalLocalPosition = (textureItemObj.transform as RectTransform).localPosition;
                    GlobalControl.Instance.UnSpawn(textureItemObj);
                }
                panel_Historical_Scroll_Completed.content.sizeDelta = new Vector2(panel_Historical_Scroll_Completed.content.sizeDelta.x, list_HistoricalTextureItem_Completed.Count % 2 == 0 ? 60 + list_HistoricalTextureItem_Completed.Count / 2 * 500 + (list_HistoricalTextureItem_Completed.Count / 2 - 1) * 20 : 60 + (list_HistoricalTextureItem_Completed.Count / 2 + 1) * 500 + (list_HistoricalTextureItem_Completed.Count / 2 + 1 - 1) * 20);
            }
            else if (isShowUndoneHistory)
            {
                foreach (TextureItem item in list_HistoricalTextureItem_Undone)
                {
                    item.TextureItemHide();
                }
                if (!list_HistoricalTextureItem_Undone.Contains(selectedHistoricalTextureItem))
                {
                    Debug.LogError("历史纪录操作有错误");
                    return;
                }
                list_HistoricalTextureItem_Undone.Remove(selectedHistoricalTextureItem);
                list_HistoricalTextureItem_Undone.Sort((left, right) => { return DateTime.Compare(DateTime.Parse(right.HistoricalObj.StorageTime), DateTime.Parse(left.HistoricalObj.StorageTime)); });
                foreach (TextureItem item in list_HistoricalTextureItem_Undone)
                {
                    int index = list_HistoricalTextureItem_Undone.IndexOf(item);
                    // Undone grid with its 535 step: index 1 lands at (815, -280).
                    item.HistoricalAnchoredPosition = new Vector2(280 + index % 2 * 535, -(280 + index / 2 * 535));
                    GameObject textureItemObj = GlobalControl.Instance.Spawn("SelectionPrefabs/item_Texture", panel_Historical_Scroll_Undone.content);
                    (textureItemObj.transform as RectTransform).anchorMin = TextureItem.historicalAnchors;
                    (textureItemObj.transform as RectTransform).anchorMax = TextureItem.historicalAnchors;
                    (textureItemObj.transform as RectTransform).anchoredPosition = item.HistoricalAnchoredPosition;
                    item.HistoricalLocalPosition = (textureItemObj.transform as RectTransform).localPosition;
                    GlobalControl.Instance.UnSpawn(textureItemObj);
                }
                panel_Historical_Scroll_Undone.content.sizeDelta = new Vector2(panel_Historical_Scroll_Undone.content.sizeDelta.x, list_HistoricalTextureItem_Undone.Count % 2 == 0 ? 60 + list_HistoricalTextureItem_Undone.Count / 2 * 500 + (list_HistoricalTextureItem_Undone.Count / 2 - 1) * 35 : 60 + (list_HistoricalTextureItem_Undone.Count / 2 + 1) * 500 + (list_HistoricalTextureItem_Undone.Count / 2 + 1 - 1) * 35);
            }
            // The item's own history is cleared first, then the stored copy under its name is
            // deleted.
            selectedHistoricalTextureItem.DeleteHistoricalObject();
            GlobalControl.Instance.DeleteHistoricalObject(selectedHistoricalTextureItem.textureInfoName);
            panel_SelectedHistoricalPanel.gameObject.SetActive(false);
            isUpdateAlbumShow = true;
        }

        private void HistoricalObject_Continue()
        {
            // Closes the overlay and shows the loading panel before PlayGame. Culling stays off
            // while the game takes over.
            panel_SelectedHistoricalPanel.gameObject.SetActive(false);
            GlobalControl.Instance.GetLoadingPanel().ShowLoading();
            selectedHistoricalTextureItem.PlayGame();
        }

        private void HistoricalObject_Share()
        {
            // The overlay closes but isUpdateAlbumShow stays false until the panel is paused and
            // resumed.
            panel_SelectedHistoricalPanel.gameObject.SetActive(false);
            selectedHistoricalTextureItem.ShowCompletedPanel();
        }

        private void HistoricalObject_Cancel()
        {
            panel_SelectedHistoricalPanel.gameObject.SetActive(false);
            isUpdateAlbumShow = true;
        }

        private void HistoricalObject_Replay()
        {
            // Asks for confirmation. The params overload, registered in Start for the
            // HistoricalObject_Replay event, does the work.
            GlobalControl.Instance.GetTipsPanel().ShowReplaySelectedHistorical();
        }

        private void HistoricalObject_Replay(params object[] objs)
        {
            // The item's progress is reset by Replay before PlayGame starts it again.
            selectedHistoricalTextureItem.Replay();
            panel_SelectedHistoricalPanel.gameObject.SetActive(false);
            GlobalControl.Instance.GetLoadingPanel().ShowLoading();
            selectedHistoricalTextureItem.PlayGame();
        }

        private void HistoricalObject_Save()
        {
            StartCoroutine(SaveAsPictureIEnumerator());
        }

        private IEnumerator SaveAsPictureIEnumerator()
        {
            // ReadPixels reads the current render target, so waiting for the end of the frame
            // ensures the overlay has already been drawn.
            yield return new WaitForEndOfFrame();
            Rect rect = new Rect();
            Vector3[] corners = new Vector3[4];
            (panel_SelectedHistoricalPanel.Find("Picture/mask/rawImg_LineDarft") as RectTransform).GetWorldCorners(corners);
            // GetWorldCorners fills bottom-left, top-left, top-right, bottom-right. Corner 0 gives
            // the origin, and corners 2 and 1 give the width and height in screen pixels through
            // Camera.main.
            var rectPos = new Vector2(Camera.main.WorldToScreenPoint(corners[0]).x, Camera.main.WorldToScreenPoint(corners[0]).y);
            var rectSize = new Vector2(Camera.main.WorldToScreenPoint(corners[2]).x - Camera.main.WorldToScreenPoint(corners[0]).x, Camera.main.WorldToScreenPoint(corners[1]).y - Camera.main.WorldToScreenPoint(corners[0]).y);
            rect.position = rectPos;
            rect.size = rectSize;
            // The texture matches the rect. ReadPixels copies that screen area into it at (0, 0),
            // and Apply uploads it before EncodeToPNG.
            Texture2D tex = new Texture2D((int)rect.width, (int)rect.height, TextureFormat.RGB24, true);
            tex.ReadPixels(rect, 0, 0, false);
            tex.Apply();
            string folder = Application.persistentDataPath;
            DateTime currentDateTime = System.DateTime.Now;
            // The parts are zero-padded, so each second gives a file name of its own.
            string fileNameByDate = currentDateTime.Year.ToString() + currentDateTime.Month.ToString("00") + currentDateTime.Day.ToString("00") + "_" +
                currentDateTime.Hour.ToString("00") + currentDateTime.Minute.ToString("00") + currentDateTime.Second.ToString("00");
            // The name is built from zero-padded date and time parts. Off Android the file goes to
            // persistentDataPath; on Android it goes to a subfolder of the gallery folder, which
            // is created if it is missing.
            string fullName = Path.Combine(Application.persistentDataPath, fileNameByDate + ".png");
            bool isError = false;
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
                // Any exception from the folder lookup, the directory creation, the write or the
                // gallery refresh is caught, and ShowSavePicture then reports failure.
                File.WriteAllBytes(fullName, tex.EncodeToPNG());
                RefreshGalleryFolder(fullName);
            }
            catch (Exception)
            {

                isError = true;
            }
            GlobalControl.Instance.GetTipsPanel().ShowSavePicture(isError);
        }

        /// <summary>
        /// On Android, asks a Java helper for the gallery folder path, passing the current activity
        /// as context. Off Android it returns an empty string.
        /// </summary>
        string ReturnGalleryFolder()
        {
            if (Application.platform == RuntimePlatform.Android)
            {
                AndroidJavaObject activity;
                using (AndroidJavaClass jc = new AndroidJavaClass("com.unity3d.player.UnityPlayer"))
                {
                    activity = jc.GetStatic<AndroidJavaObject>("currentActivity");
                }
                using (AndroidJavaClass utilsClass = new AndroidJavaClass("com.webelinx.androidutils.Utils"))
                {
                    if (utilsClass != null)
                    {
                        AndroidJavaObject ajo = utilsClass.CallStatic<AndroidJavaObject>("CreateInstance");
                        ajo.Call("setContext", activity);
                        return ajo.Call<string>("returnGalleryFolder");
                    };
                }
            }
            return string.Empty;
        }

        /// <summary>
        /// Asks the Java helper to refresh the gallery for the saved file. The call is posted
        /// through runOnUiThread, so it runs on the Android UI thread. It does nothing off Android.
        /// </summary>
        void RefreshGalleryFolder(string path)
        {
            if (Application.platform == RuntimePlatform.Android)
            {
                AndroidJavaObject activity;
                using (AndroidJavaClass jc = new AndroidJavaClass("com.unity3d.player.UnityPlayer"))
                {
                    activity = jc.GetStatic<AndroidJavaObject>("currentActivity");
                }
                using (AndroidJavaClass utilsClass = new AndroidJavaClass("com.webelinx.androidutils.Utils"))
                {
                    if (utilsClass != null)
                    {
                        AndroidJavaObject ajo = utilsClass.CallStatic<AndroidJavaObject>("CreateInstance");
                        ajo.Call("setContext", activity);
                        activity.Call("runOnUiThread", new AndroidJavaRunnable(()=> 
                        {
                            ajo.Call("RefreshGallery", path);
                        }));
                    }
                }
            }
        }

        /// <summary>
        /// Shows the dialog with the day count capped at 5 and marks one day cell, the one at index
        /// min(signInTimes, childCount) - 1. For example, 7 sign-ins with 5 cells mark cell 4, and
        /// 0 sign-ins mark none. Both claim buttons are enabled only when IsSignIn reports false.
        /// </summary>
        private void ShowSignInPanel()
        {
            bool isSignIn = GlobalControl.Instance.IsSignIn(out int signInTimes);
            panel_SignIn.gameObject.SetActive(true);
            panel_SignIn.Find("text_signInDays").GetComponent<Text>().text = $"(已签到{(signInTimes > 5 ? 5 : signInTimes)}/5天)";
            foreach (Transform item in panel_SignIn_Content)
            {
                item.Find("done").gameObject.SetActive(item.GetSiblingIndex() == Mathf.Min(signInTimes, panel_SignIn_Content.childCount) - 1);
            }
            panel_SignIn.Find("btn_DoubleReceipt").GetComponent<Button>().interactable = !isSignIn;
            panel_SignIn.Find("btn_Receive").GetComponent<Button>().interactable = !isSignIn;
        }

        /// <summary>
        /// Records a sign-in and gets the new count, marks its cell (the last cell for counts above
        /// 5) and disables both buttons. It then grants diamonds by count: 1 gives 10, 2 gives 20,
        /// 3 gives 30, 4 gives 50, 5 gives 70, and above 5 gives 100. A double claim doubles the
        /// amount, so day 4 doubled gives 100. The top bar refreshes through the UpdateTapBarTopUI
        /// event.
        /// </summary>
        private void SignIn(bool isDouble)
        {
            int signInTimes = GlobalControl.Instance.SignIn();
            panel_SignIn.Find("text_signInDays").GetComponent<Text>().text = $"(已签到{(signInTimes > 5 ? 5 : signInTimes)}/5天)";
            foreach (Transform item in panel_SignIn_Content)
            {
                item.Find("done").gameObject.SetActive(false);
            }
            if (signInTimes > 5)
            {
                panel_SignIn_Content.GetChild(panel_SignIn_Content.childCount - 1).Find("done").gameObject.SetActive(true);
            }
            else
            {
                panel_SignIn_Content.GetChild(signInTimes - 1).Find("done").gameObject.SetActive(true);
            }
            panel_SignIn.Find("btn_DoubleReceipt").GetComponent<Button>().interactable = false;
            panel_SignIn.Find("btn_Receive").GetComponent<Button>().interactable = false;
            int numberOfDiamonds = 0;
            switch (signInTimes)
            {
                case 0:
                case 1:
                case 2:
                case 3:
                    // Counts 0 to 3 give ten diamonds per day. Days 1 and 3 also report their own
                    // events.
                    numberOfDiamonds = signInTimes * 10;
                    if (signInTimes == 1)
                    {
                        GlobalControl.Instance.UMEvent("Sign", "sign_first");
                    }
                    else if (signInTimes == 3)
                    {
                        GlobalControl.Instance.UMEvent("Sign", "sign_thr");
                    }
                    break;
                case 4:
                    numberOfDiamonds = 50;
                    break;
                case 5:
                    numberOfDiamonds = 70;
                    GlobalControl.Instance.UMEvent("Sign", "sign_fif");
                    break;
                default:
                    numberOfDiamonds = 100;
                    GlobalControl.Instance.UMEvent("Sign", "sign_over");
                    break;
            }
            GlobalControl.Instance.UpdateNumberOfDiamonds(isDouble ? numberOfDiamonds * 2 : numberOfDiamonds);
            GlobalControl.Instance.SendEvent(MethodName.UpdateTapBarTopUI);
            if (isDouble)
            {
                GlobalControl.Instance.UMEvent("Sign", "sign_double");
            }
        }

        /// <summary>
        /// Event handler for the double claim. It runs in place of the Receive button's single
        /// claim.
        /// </summary>
        private void DoubleSignIn(params object[] objs)
        {
            SignIn(true);
        }

        /// <summary>
        /// Event handler that makes the given item the current one in GlobalControl and pushes the
        /// game panel on top of this one.
        /// </summary>
        private void PlayGame(params object[] objs)
        {
            if (objs.Length < 1 || !(objs[0] is TextureItem))
            {
                Debug.LogError("Parameter error.");
            }
            GlobalControl.Instance.SetCurrentGameTextureItem(objs[0] as BaseItem);
            uIManager.PushPanel(PanelType.GamePanel);


        }

        /// <summary>
        /// Same as PlayGame, but pushes the completed panel.
        /// </summary>
        private void ShowCompletedPanel(params object[] objs)
        {
            if (objs.Length < 1 || !(objs[0] is BaseItem))
            {
                Debug.LogError("Parameter error.");
            }
            GlobalControl.Instance.SetCurrentGameTextureItem(objs[0] as BaseItem);
            uIManager.PushPanel(PanelType.CompletedPanel);
        }

        /// <summary>
        /// Refreshes the diamond and prop counters from GlobalControl. Start calls it, and it is
        /// also registered for the UpdateTapBarTopUI event.
        /// </summary>
        private void UpdateTapBarTopUI(params object[] objs)
        {
            transform.Find("tapBar_top/diamond").GetComponentInChildren<Text>().text = GlobalControl.Instance.GetNumberOfDiamonds().ToString();
            transform.Find("tapBar_top/promptProps").GetComponentInChildren<Text>().text = GlobalControl.Instance.GetNumberOfProps().ToString();
        }

        /// <summary>
        /// Stops any running loop first, so at most one loop runs at a time. The coroutine is
        /// started by method name.
        /// </summary>
        private void StartUnloadUnusedAssets()
        {
            StopUnloadUnusedAssets();
            UnloadUnusedAssetsCoroutine = StartCoroutine("UnloadUnusedAssetsIEnumerator");
        }

        private void StopUnloadUnusedAssets()
        {
            if (UnloadUnusedAssetsCoroutine == null)
                return;
            StopCoroutine(UnloadUnusedAssetsCoroutine);
            UnloadUnusedAssetsCoroutine = null;
        }

        /// <summary>
        /// Unloads unused assets every 5 seconds until StopUnloadUnusedAssets stops it.
        /// </summary>
        private IEnumerator UnloadUnusedAssetsIEnumerator()
        {
            while (true)
            {
                Resources.UnloadUnusedAssets();
                yield return new WaitForSeconds(5);
            }
        }
    }
}
