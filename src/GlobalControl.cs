/*
 * Builds and drives the game's managers from one root component. Awake publishes this object as
 * Instance, resets the per-run unlocks, adds the music AudioSource and UmengManager, finds two
 * panels under Canvas, then creates nine managers and calls each one's Awake; Start and Update
 * forward to the same list in the same order. Most public methods are one-line forwards to a
 * manager or to AdsManager. A reward takes two steps: SetUseUnlockTextureItem stores the target,
 * then ShowRewardVideo either opens a failure dialog at once or, once the video is watched, logs
 * an analytics event and dispatches the reward.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace DigitalColoring
{
    /// <summary>
    /// The start of the game, on the root object "GlobalControl". It creates the managers and
    /// hands each call on to the manager that does that work; it holds the albums, the banners,
    /// the current game item, the unlocked pictures, the music switch and the ad calls itself.
    /// </summary>
    public class GlobalControl : MonoBehaviour
    {
        /// <summary>
        /// Null until Awake runs; each Awake overwrites it, so the most recently awakened
        /// GlobalControl is the one callers reach.
        /// </summary>
        public static GlobalControl Instance { get; private set; }

        /// <summary>
        /// PlayerPrefs key whose value is the unlocked picture names joined by commas.
        /// </summary>
        private const string unlockedImagesKey = "UnlockedImages";
        /// <summary>
        /// PlayerPrefs key for the music switch: 1 means on, 0 off, and a missing key reads as on.
        /// </summary>
        private const string isAudioOnKey = "IsAudioOn";

        /// <summary>
        /// Pictures unlocked for good by a watched video, kept in PlayerPrefs.
        /// </summary>
        public static List<string> UnlockedImages
        {
            // Each read builds a new list from the stored string, so adding to the returned list
            // saves nothing; the caller must assign the changed list back. RemoveEmptyEntries
            // turns "a,,b" into [a, b] and an empty string into an empty list.
            get { return new List<string>(PlayerPrefs.GetString(unlockedImagesKey).Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries)); }
            // Joins with commas, so [a, b] is stored as "a,b"; a name that itself contains a comma
            // would come back as two names on the next read.
            set { PlayerPrefs.SetString(unlockedImagesKey, string.Join(",", value)); }
        }

        /// <summary>
        /// Pictures unlocked without a video, for this run only.
        /// </summary>
        public static List<string> TempUnlockedImages = new List<string>();

        private PoolManager poolManager;
        private MessageManager messageManager;
        private PlayerPrefsManager playerPrefsManager;
        private ResourceLoaderManager resourceLoaderManager;
        private JsonParserManager jsonParserManager;
        private HistoricalManager historicalManager;
        private UMManger uMManger;
        private LocalizationManager localizationManager;
        private UIManager uIManager;
        /// <summary>
        /// Built in Awake in a fixed order; Awake, Start and Update walk this list front to back,
        /// so poolManager always runs first and uIManager last.
        /// </summary>
        private List<BaseManager> managers;

        private TipsPanel tipsPanel;
        private LoadingPanel loadingPanel;
        private AudioSource audioSource;
        private WatchVideoPopup watchVideoPopup;

        /// <summary>
        /// Created once and never replaced; GetAlbumDict and GetBannerItemDict hand out these same
        /// instances, so whatever a caller adds is seen by every other caller.
        /// </summary>
        private readonly Dictionary<string, Album> albumDict = new Dictionary<string, Album>();
        private readonly Dictionary<string, BannerItem> bannerItemDict = new Dictionary<string, BannerItem>();
        /// <summary>
        /// Null until SetCurrentGameTextureItem is called.
        /// </summary>
        private BaseItem currentGameTextureItem;
        /// <summary>
        /// Target of UnlockItem, FakeUnlock and the CompletedPanelNextPuzzle reward; calling any of
        /// them while this is still null throws a NullReferenceException.
        /// </summary>
        private TextureItem useUnlockTextureItem;

        private void Awake()
        {
            // Set first, before the components and managers below are created, so any of them that
            // reads Instance while being created finds this object.
            Instance = this;
            // A fresh list on every Awake, so video-free unlocks never outlive the run, unlike
            // UnlockedImages.
            TempUnlockedImages = new List<string>();
            // Stored as an int: a missing key defaults to 1, which counts as on.
            Setting_panel.Vibration = PlayerPrefs.GetInt("Vibration", 1) == 1;
            // The one AudioSource that PlayBackgroundSound and SetAudioSwitch control.
            audioSource = gameObject.AddComponent<AudioSource>();
            gameObject.AddComponent<UmengManager>();
            // The panels are found by fixed child paths under the Canvas object, so renaming
            // either child breaks these two lookups.
            Transform canvas = GameObject.Find("Canvas").transform;
            tipsPanel = canvas.Find("TipsPanel").GetComponent<TipsPanel>();
            // Hidden at start; RewardVideoFailsToLoad later reads whether it is showing to choose
            // its argument.
            tipsPanel.gameObject.SetActive(false);
            loadingPanel = canvas.Find("LoadingPanel").GetComponent<LoadingPanel>();

            // Every manager receives this object so it can call back through the public forwards
            // below.
            poolManager = new PoolManager(this);
            messageManager = new MessageManager(this);
            playerPrefsManager = new PlayerPrefsManager(this);
            resourceLoaderManager = new ResourceLoaderManager(this);
            jsonParserManager = new JsonParserManager(this);
            historicalManager = new HistoricalManager(this);
            uMManger = new UMManger(this);
            localizationManager = new LocalizationManager(this);
            uIManager = new UIManager(this);
            // This order is the call order for every forwarded Awake, Start and Update.
            managers = new List<BaseManager> { poolManager, messageManager, playerPrefsManager, resourceLoaderManager, jsonParserManager, historicalManager, uMManger, localizationManager, uIManager };
            // All nine managers are constructed before any Awake runs, so an Awake may already use
            // any other manager through this object.
            foreach (BaseManager manager in managers)
                manager.Awake();
        }

        private void Start()
        {
            // Same order as Awake, run once before the first Update.
            foreach (BaseManager manager in managers)
                manager.Start();
        }

        private void Update()
        {
            // Runs every frame, each manager in list order.
            foreach (BaseManager manager in managers)
                manager.Update();
        }

        #region 对象池
        /// <summary>
        /// Pooling calls go straight to PoolManager; with no parent given, parent is null.
        /// </summary>
        public GameObject Spawn(string fullName, Transform parent = null) { return poolManager.Spawn(fullName, parent); }
        public void UnSpawn(GameObject go) { poolManager.UnSpawn(go); }
        public void UnSpawnAll(string fullName) { poolManager.UnSpawnAll(fullName); }
        #endregion

        #region 消息
        public void AddListener(MethodName methodName, MessageDelegate messageDelegate) { messageManager.AddListener(methodName, messageDelegate); }
        public void SendEvent(MethodName methodName, params object[] objs) { messageManager.SendEvent(methodName, objs); }
        #endregion

        #region 友盟统计与本地化
        public void UMEvent(string eventId) { uMManger.UMEvent(eventId); }
        public void UMEvent(string eventId, string value) { uMManger.UMEvent(eventId, value); }
        public void UMEvent(string eventId, Dictionary<string, string> keyValuePairs) { uMManger.UMEvent(eventId, keyValuePairs); }
        public string GetLocalizationContent(string primaryKey) { return localizationManager.GetLocalizationContent(primaryKey); }
        #endregion

        #region 界面与数据
        /// <summary>
        /// Returns the live dictionary, not a copy.
        /// </summary>
        public Dictionary<string, Album> GetAlbumDict() { return albumDict; }
        public Dictionary<string, BannerItem> GetBannerItemDict() { return bannerItemDict; }
        public TipsPanel GetTipsPanel() { return tipsPanel; }
        public LoadingPanel GetLoadingPanel() { return loadingPanel; }
        public BaseItem GetCurrentGameTextureItem() { return currentGameTextureItem; }
        /// <summary>
        /// No check on the value, so passing null clears the current item.
        /// </summary>
        public void SetCurrentGameTextureItem(BaseItem item) { currentGameTextureItem = item; }

        /// <summary>
        /// The game field is held by the panels themselves, which clear it before calling this;
        /// nothing else holds it.
        /// </summary>
        public void GameFieldManagerClear() { }
        #endregion

        #region 资源加载
        public IEnumerator LoadServerAlbumDataIEnumerator(string path, Action<string, string> callBack) { return resourceLoaderManager.LoadServerAlbumDataIEnumerator(path, callBack); }
        public void LoadServerTextureItem(string path, Action<string, string> callBack) { resourceLoaderManager.LoadServerTextureItem(path, callBack); }
        public void LoadTextureInfo(string path_local, string path_Server, Action<string, string> callBack) { resourceLoaderManager.LoadTextureInfo(path_local, path_Server, callBack); }
        public void LoadColorfulTextureInfo(string path_json, string path_colorful, Action<string, string, byte[]> callBack) { resourceLoaderManager.LoadColorfulTextureInfo(path_json, path_colorful, callBack); }
        public void LoadPureVectorTextureInfo(string path_json, string path_svg, string path_recolor, Action<string, string, string, byte[]> callBack) { resourceLoaderManager.LoadPureVectorTextureInfo(path_json, path_svg, path_recolor, callBack); }
        public void LoadTexture2D(string path_local, string path_Server, Action<string, Texture2D> callBack) { resourceLoaderManager.LoadTexture2D(path_local, path_Server, callBack); }
        public IEnumerator LoadTexture2DIEnumerator(string path_local, string path_Server, Action<string, Texture2D> callBack) { return resourceLoaderManager.LoadTexture2DIEnumerator(path_local, path_Server, callBack); }
        /// <summary>
        /// Goes through the same LoadTexture2D loader as LoadTexture2D, with the same arguments and
        /// callback.
        /// </summary>
        public void LoadLineDarft(string path_local, string path_Server, Action<string, Texture2D> callBack) { resourceLoaderManager.LoadTexture2D(path_local, path_Server, callBack); }
        #endregion

        #region 解析
        public void ParseAlbumData(string json) { jsonParserManager.ParseAlbumData(json); }
        public void ParseImagesData(string json, Album album) { jsonParserManager.ParseImagesData(json, album); }
        public void ParseThemesData(string json, Album album) { jsonParserManager.ParseThemesData(json, album); }
        public void ParseThemesImagesData(string json, ThemeItem themeItem) { jsonParserManager.ParseThemesImagesData(json, themeItem); }
        public void ParsePuzzlesData(string json, Album album) { jsonParserManager.ParsePuzzlesData(json, album); }
        public void ParsePuzzlesImagesData(string json, PuzzleItem puzzleItem) { jsonParserManager.ParsePuzzlesImagesData(json, puzzleItem); }
        public void ParseFeaturedImagesData(string json, Album album) { jsonParserManager.ParseFeaturedImagesData(json, album); }
        public TextureInfo ParseTextureInfo(string json) { return jsonParserManager.ParseTextureInfo(json); }
        public HistoricalObject ParseHistoricalObject(string json) { return jsonParserManager.ParseHistoricalObject(json); }
        #endregion

        #region 历史记录
        public void SaveHistoricalObject(string textureInfoName, string json) { historicalManager.SaveHistoricalObject(textureInfoName, json); }
        public IEnumerator LoadHistoricalObjectIEnumerator(string textureInfoName, Action<string> callBack) { return historicalManager.LoadHistoricalObjectIEnumerator(textureInfoName, callBack); }
        public void SaveHistoricalColoring(string textureInfoName, Texture2D texture2D) { historicalManager.SaveHistoricalColoring(textureInfoName, texture2D); }
        public void LoadHistoricalColoring(string textureInfoName, Action<Texture2D> callBack) { historicalManager.LoadHistoricalColoring(textureInfoName, callBack); }
        public IEnumerator LoadHistoricalColoringIEnumerator(string textureInfoName, Action<Texture2D> callBack) { return historicalManager.LoadHistoricalColoringIEnumerator(textureInfoName, callBack); }
        public void DeleteHistoricalObject(string textureInfoName) { historicalManager.DeleteHistoricalObject(textureInfoName); }
        public bool IsThereHistory(string textureInfoName) { return historicalManager.IsThereHistory(textureInfoName); }
        #endregion

        #region 本地数据
        /// <summary>
        /// IsFirstDay below compares date parts only: a first launch at 09:00 and a check at 23:59
        /// the same day give true, while 00:01 the next day gives false.
        /// </summary>
        public DateTime GetApplicationFirstLaunchDate() { return playerPrefsManager.GetApplicationFirstLaunchDate(); }

        /// <summary>
        /// True while today is the day of the first launch.
        /// </summary>
        public bool IsFirstDay() { return GetApplicationFirstLaunchDate().Date == DateTime.Now.Date; }
        public DateTime GetTextureItemDate(string textureInfoName) { return playerPrefsManager.GetTextureItemDate(textureInfoName); }
        public int GetNumberOfProps() { return playerPrefsManager.GetNumberOfProps(); }
        public int UpdateNumberOfProps(int value) { return playerPrefsManager.UpdateNumberOfProps(value); }
        public int GetAddPropsCount() { return playerPrefsManager.GetAddPropsCount(); }
        public int GetNumberOfDiamonds() { return playerPrefsManager.GetNumberOfDiamonds(); }
        public int UpdateNumberOfDiamonds(int value) { return playerPrefsManager.UpdateNumberOfDiamonds(value); }
        public int GetAddDiamondsCount() { return playerPrefsManager.GetAddDiamondsCount(); }
        public bool IsSignIn(out int lastDay) { return playerPrefsManager.IsSignIn(out lastDay); }
        public int SignIn() { return playerPrefsManager.SignIn(); }
        public bool GetThemePurchased(string themeName) { return playerPrefsManager.GetThemePurchased(themeName); }
        public void SetThemePurchased(string themeName) { playerPrefsManager.SetThemePurchased(themeName); }
        public bool IsActivityPuzzleFirstDone(DateTime eventStartDate, DateTime eventEndDate) { return playerPrefsManager.IsActivityPuzzleFirstDone(eventStartDate, eventEndDate); }
        public void SetActivityPuzzleFirstDone(DateTime eventStartDate, DateTime eventEndDate) { playerPrefsManager.SetActivityPuzzleFirstDone(eventStartDate, eventEndDate); }
        public bool IsReceivePuzzle(DateTime eventStartDate, DateTime eventEndDate, out int curIndex) { return playerPrefsManager.IsReceivePuzzle(eventStartDate, eventEndDate, out curIndex); }
        public int ReceivePuzzle(DateTime eventStartDate, DateTime eventEndDate) { return playerPrefsManager.ReceivePuzzle(eventStartDate, eventEndDate); }
        public bool IsReceiveCurrentDateFreeTextureItem(DateTime date) { return playerPrefsManager.IsReceiveCurrentDateFreeTextureItem(date); }
        public void ReceiveCurrentDateFreeTextureItem(DateTime date) { playerPrefsManager.ReceiveCurrentDateFreeTextureItem(date); }
        public bool IsTextureItemFirstDone(string textureInfoName) { return playerPrefsManager.IsTextureItemFirstDone(textureInfoName); }
        public void SetTextureItemFirstDone(string textureInfoName) { playerPrefsManager.SetTextureItemFirstDone(textureInfoName); }
        public bool IsAlbumShowNewIcon(string albumName) { return playerPrefsManager.IsAlbumShowNewIcon(albumName); }
        #endregion

        #region 背景音乐
        /// <summary>
        /// Reads the switch with a default of 1, so a fresh install plays music.
        /// </summary>
        public bool GetIsAudioOn() { return PlayerPrefs.GetInt(isAudioOnKey, 1) == 1; }

        public void SetAudioSwitch()
        {
            // Writes the opposite of the stored value, then reads it back to choose the action: a
            // stored 1 becomes 0, GetIsAudioOn then returns false, and the music stops.
            PlayerPrefs.SetInt(isAudioOnKey, GetIsAudioOn() ? 0 : 1);
            if (GetIsAudioOn())
                audioSource.Play();
            else
                audioSource.Stop();
        }

        public void PlayBackgroundSound(string path)
        {
            // The clip is assigned and looped even while music is off, so turning the switch on
            // later through SetAudioSwitch plays it.
            audioSource.clip = Resources.Load<AudioClip>(path);
            audioSource.loop = true;
            if (GetIsAudioOn())
                audioSource.Play();
        }
        #endregion

        #region 广告与奖励
        /// <summary>
        /// The ad methods forward to the static AdsManager; none of them keeps any state in this
        /// class.
        /// </summary>
        public void AddBannerAds() { AdsManager.ShowBanner(); }
        public void RemoveBannerAds() { AdsManager.HideBanner(); }
        public void InitIntAds() { AdsManager.LoadInterstitial(); }
        public void ShowInt() { AdsManager.ShowInterstitial(); }
        public void InitRewardVideo() { AdsManager.LoadRewardVideo(); }
        public bool IsRewardVideoLoaded() { return AdsManager.IsRewardVideoReady(); }
        public void SetWatchVideoPopup(WatchVideoPopup popup) { watchVideoPopup = popup; }
        public void SetUseUnlockTextureItem(TextureItem textureItem) { useUnlockTextureItem = textureItem; }
        public TextureItem GetUseUnlockTextureItem() { return useUnlockTextureItem; }

        /// <summary>
        /// Shows the reward video for the named reward; a video that is not ready opens the
        /// matching failure dialog instead.
        /// </summary>
        public void ShowRewardVideo(ShowRewardVideoEventsName eventsName)
        {
            // Readiness is checked first; a video that is not ready goes down the same failure
            // path as a failed load, passing the enum name as text.
            if (!AdsManager.IsRewardVideoReady())
            {
                RewardVideoFailsToLoad(eventsName.ToString());
                return;
            }
            // The callback runs only after the video has been watched; the lambda captures
            // eventsName, so each show remembers its own reward.
            AdsManager.ShowRewardVideo(() => RewardVideoWatched(eventsName));
        }

        public void RewardVideoFailsToLoad(string eventsName)
        {
            // Round-trips through the enum name, so eventsName must exactly match a member name,
            // case included, or Enum.Parse throws ArgumentException.
            ShowRewardVideoEventsName name = (ShowRewardVideoEventsName)Enum.Parse(typeof(ShowRewardVideoEventsName), eventsName);
            // Unlock-type rewards get a dialog that knows which reward failed; every other reward
            // gets the plain dialog, told true when the tips panel is currently hidden.
            if (name == ShowRewardVideoEventsName.UnLockTextureItem || name == ShowRewardVideoEventsName.CompletedPanelNextPuzzle)
                tipsPanel.ShowRewardVideoFailsToLoad_UnlockTextureItem(name);
            else
                tipsPanel.ShowRewardVideoFailsToLoad_Normal(!tipsPanel.gameObject.activeSelf);
        }

        private void RewardVideoWatched(ShowRewardVideoEventsName eventsName)
        {
            // The analytics event is logged before the reward is given, with the reward's enum
            // name as its value.
            UMEvent(UMManger.video, eventsName.ToString());
            // A value not listed here is logged but gives nothing.
            switch (eventsName)
            {
                case ShowRewardVideoEventsName.AddDiamonds:
                    AddDiamonds();
                    break;
                case ShowRewardVideoEventsName.AddPromptProps:
                    AddPromptProps();
                    break;
                case ShowRewardVideoEventsName.UnLockTextureItem:
                    UnlockItem();
                    break;
                case ShowRewardVideoEventsName.DoubleSignIn:
                    DoubleSignIn();
                    break;
                // Unlocks first, then sends the event that leaves the completed panel, then starts
                // play on the same item; all three steps depend on useUnlockTextureItem having
                // been set.
                case ShowRewardVideoEventsName.CompletedPanelNextPuzzle:
                    UnlockItem();
                    SendEvent(MethodName.CompletedPanelGoBack);
                    useUnlockTextureItem.PlayGame();
                    break;
            }
        }

        public void AddDiamonds()
        {
            // Passes 20 to UpdateNumberOfDiamonds, then raises the stored grant count by one (3
            // becomes 4) and asks the top bar to refresh.
            UpdateNumberOfDiamonds(20);
            playerPrefsManager.SetAddDiamondsCount(GetAddDiamondsCount() + 1);
            SendEvent(MethodName.UpdateTapBarTopUI);
        }

        public void AddPromptProps()
        {
            // Same pattern as AddDiamonds with a value of 1 and the props counter.
            UpdateNumberOfProps(1);
            playerPrefsManager.SetAddPropsCount(GetAddPropsCount() + 1);
            SendEvent(MethodName.UpdateTapBarTopUI);
        }

        /// <summary>
        /// Both act on whatever item was last passed to SetUseUnlockTextureItem.
        /// </summary>
        public void UnlockItem() { useUnlockTextureItem.UnlockItem(); }
        public void FakeUnlock() { useUnlockTextureItem.FakeUnlock(); }
        /// <summary>
        /// Only raises the DoubleSignIn event; the listeners do the doubling itself.
        /// </summary>
        public void DoubleSignIn() { SendEvent(MethodName.DoubleSignIn); }
        #endregion
    }
}
