/*
 * Shared enums, a message delegate and a static table of constant resource paths used across the
 * coloring app. ObjectsFullName builds every path at compile time by joining a folder constant
 * with a template, so changing one folder constant moves every path built from it. Templates with
 * {0}, {1} or {2} placeholders are meant to be filled with string.Format by the caller. Local
 * paths carry no file extension, while server paths end in .json, .zip or .png.
 */
namespace DigitalColoring
{
    /// <summary>
    /// Each explicit value fixes the integer a name maps to, so adding or reordering names leaves
    /// existing numbers unchanged; most names match the prefab path constants of the same name
    /// below.
    /// </summary>
    public enum PrefabsObjectType
    {
        item_Banner = 0,
        item_Puzzle = 1,
        item_Texture = 2,
        item_Theme = 3,
        btn_Color = 4
    }

    /// <summary>
    /// Values 0 to 4 are set explicitly, so any code that stores or compares the number keeps
    /// working if names are reordered.
    /// </summary>
    public enum AlbumType
    {
        Normal = 0,
        Themes = 1,
        Puzzles = 2,
        ActivityAlbum = 3,
        Featured = 4,
    }

    /// <summary>
    /// Banner targets map to numbers 0 to 4, and several reuse names found in AlbumType and
    /// SelectionPanelEnum, though the numbers differ between the enums.
    /// </summary>
    public enum BannerJumpType
    {
        Normal = 0,
        SignIn = 1,
        PlayGame = 2,
        Discover = 3,
        Themes = 4
    }

    ///<sumary>
    ///具体的奖励事件描述
    ///</sumary>
    public enum ShowRewardVideoEventsName
    {
        AddDiamonds = 0,
        AddPromptProps = 1,
        AddDiamondsWithGameCompleted = 2,
        AddDiamondsWithActivityPuzzleCompleted = 3,
        UnLockTextureItem = 4,
        DoubleSignIn = 5,
        CompletedPanelNextPuzzle = 6
    }

    /// <summary>
    /// 方法名字枚举
    /// </summary>
    public enum MethodName
    {
        #region 主页面用到的方法

        UpdateTapBarTopUI = 0,

        #endregion

        UpdateAlonePanel = 1,

        #region 游戏页面用到的方法

        TipsPanelClose = 2,

        GamePanelJumpsToCompletedPanel = 3,

        #endregion

        #region 完成页面用到的方法

        DoubleSignIn = 4, //双倍砖石奖励按钮，执行双倍签到奖励

        PlayGame = 5,

        #endregion

        ShowCompletedPanel = 6,
        #region 历史记录用到的方法

        HistoricalTextureItemClick = 7, //历史记录条目点击

        HistoricalObject_Delete = 8,

        HistoricalObject_Replay = 9,

        CompletedPanelGoBack = 10,

        DirectJumpPuzzleDonePanel = 11

        #endregion
    }

    public enum PanelType
    {
        None = 0,
        SplashPanel = 1,
        SelectionPanel = 2,
        GamePanel = 3,
        CompletedPanel = 4
    }

    public enum SelectionPanelEnum
    {
        Normal = 0,
        Themes = 1, // 有主题的大相簿（目前只有每日签到）
        Discover = 2 // 热门系列
    }

    /// <summary>
    /// 方法注册，方法回调所需委托
    /// </summary>
    /// <param name="objs"></param>
    public delegate void MessageDelegate(params object[] objs);

    /// <summary>
    /// 报存资源完整路径
    /// </summary>
    public static class ObjectsFullName
    {
        // 资源文件夹（目前只有预制资源偷懒都放到这个文件夹里）
        private const string ResourceDir = "";
        public const string text_Digital = "GamePrefabs/text_Digital";
        public const string btn_Color = "GamePrefabs/btn_Color";

        #region 本地资源路径（基本是动态加载的）
        private const string localAlbumFolder = "Album/";
        #endregion

        #region 服务端资源路径
        public const string serverUrl = "https://coloring-assets.example/V2/";
        private const string serverAlbumFolder = "https://coloring-assets.example/V2/";
        public const string serverClearCacheDate = "https://coloring-assets.example/V2/ClearCacheDate.txt";

        public const string serverUrl_2 = "https://coloring-assets.example/V2";
        private const string serverAlbumFolder_2 = "https://coloring-assets.example/V2Alt/";
        public const string serverClearCacheDate_2 = "https://coloring-assets.example/V2/ClearCacheDate.txt";
        #endregion

        #region 通用获取文件路径（SelectionPanel）

        /// <summary>
        /// 相簿信息配置文件
        /// </summary>
        public const string localAlbumConfig = localAlbumFolder + "album_config";
        /// <summary>
        /// The config file name is appended to serverAlbumFolder when compiling, giving one
        /// complete link with no placeholders to fill.
        /// </summary>
        public const string serverAlbumConfig = serverAlbumFolder + "album_config_v2.json";

        /// <summary>
        /// 相簿内容配置文件
        /// </summary>
        public const string formatPath_LocalImagesJson = localAlbumFolder + "{0}/images";
        /// <summary>
        /// The local path has no extension, while the server path appends images.json; for example,
        /// string.Format with "A1" produces serverAlbumFolder +
        /// "TextureInfoFolder_v4/A1/images.json".
        /// </summary>
        public const string formatPath_ServerImagesJson = serverAlbumFolder + "TextureInfoFolder_v4/{0}/images.json";

        /// <summary>
        /// 主题内容配置文件
        /// </summary>
        public const string formatPath_ServerThemesJson = serverAlbumFolder + "TextureInfoFolder_v4/{0}/themes_config.json";

        /// <summary>
        /// 主题图片内容配置文件
        /// </summary>
        public const string formatPath_ServerThemesImagesJson = serverAlbumFolder + "TextureInfoFolder_v4/{0}/{1}/images.json";

        /// <summary>
        /// 益智游戏配置文件
        /// </summary>
        public const string formatPath_ServerPuzzlesJson = serverAlbumFolder + "TextureInfoFolder_v4/{0}/puzzles_config.json";

        /// <summary>
        /// 益智游戏配置文件
        /// </summary>
        public const string formatPath_ServerPuzzlesImagesJson = serverAlbumFolder + "TextureInfoFolder_v4/{0}/{1}/images.json";

        /// <summary>
        /// 益智游戏完成时用到的图片
        /// </summary>
        public const string formatPath_ServerPuzzlesCompletionDiagram = serverAlbumFolder + "TextureInfoFolder_v4/{0}/{1}/{2}.png";

        /// <summary>
        /// 图片详情配置文件
        /// </summary>
        public const string formatPath_LocalTextureInfoJson = localAlbumFolder + "{0}/Json/{1}";
        /// <summary>
        /// The four templates here share {0} for the folder and {1} for the texture name: Json and
        /// SVG data arrive as .zip files, Recolor and Colorful as .png.
        /// </summary>
        public const string formatPath_ServerTextureInfoJson = serverAlbumFolder + "TextureInfoFolder_v4/{0}/Json/{1}.zip";
        public const string formatPath_ServerTextureInfoSVG = serverAlbumFolder + "TextureInfoFolder_v4/{0}/SVG/{1}.zip";
        public const string formatPath_ServerTextureInfoRecolorPng = serverAlbumFolder + "TextureInfoFolder_v4/{0}/Recolor/{1}.png";
        public const string formatPath_ServerTextureInfoColorfulPng = serverAlbumFolder + "TextureInfoFolder_v4/{0}/Colorful/{1}.png";

        /// <summary>
        /// 线稿图
        /// </summary>
        public const string formatPath_LocalTextureInfoLineDraft = localAlbumFolder + "{0}/LineDraft/{1}";
        public const string formatPath_ServerTextureInfoLineDraft = serverAlbumFolder + "TextureInfoFolder_v4/{0}/LineDraft/{1}.png";


        /// <summary>
        /// Banner资源
        /// </summary>
        public const string formatPath_ServerBanner = serverAlbumFolder + "TextureInfoFolder_v4/{0}/{1}.png";
        /// <summary>
        /// This is the three-argument form of formatPath_ServerBanner, adding a subfolder level
        /// ({1}) before the png name ({2}).
        /// </summary>
        public const string formatPath_ServerThemesBanner = serverAlbumFolder + "TextureInfoFolder_v4/{0}/{1}/{2}.png";
        #endregion

        #region 海外版本
        /// <summary>
        /// This set mirrors the main server paths under its own folder constant, but its album
        /// config is album_config.json rather than album_config_v2.json.
        /// </summary>
        private const string haiwai_serverAlbumFolder = "https://coloring-assets.example/V2/";
        public const string haiwai_serverClearCacheDate = "https://coloring-assets.example/V2/ClearCacheDate.txt";
        public const string haiwai_serverAlbumConfig = haiwai_serverAlbumFolder + "album_config.json";

        public const string haiwai_formatPath_ServerImagesJson = haiwai_serverAlbumFolder + "TextureInfoFolder_v4/{0}/images.json";
        public const string haiwai_formatPath_ServerTextureInfoJson = haiwai_serverAlbumFolder + "TextureInfoFolder_v4/{0}/Json/{1}.zip";
        public const string haiwai_formatPath_ServerTextureInfoSVG = haiwai_serverAlbumFolder + "TextureInfoFolder_v4/{0}/SVG/{1}.zip";
        public const string haiwai_formatPath_ServerTextureInfoRecolorPng = haiwai_serverAlbumFolder + "TextureInfoFolder_v4/{0}/Recolor/{1}.png";
        public const string haiwai_formatPath_ServerTextureInfoColorfulPng = haiwai_serverAlbumFolder + "TextureInfoFolder_v4/{0}/Colorful/{1}.png";
        public const string haiwai_formatPath_ServerTextureInfoLineDraft = haiwai_serverAlbumFolder + "TextureInfoFolder_v4/{0}/LineDraft/{1}.png";
        #endregion

        #region 历史记录用到的相关路径信息文件（HistoricalPanel）
        /// <summary>
        /// {0} is a root directory supplied when the app runs; for example,
        /// formatPath_HistoricalObject with root "R" and name "n" gives "R/Historical/Json/n",
        /// inside the folder built by formatPath_HistoricalJsonFolder.
        /// </summary>
        public const string formatPath_HistoricalJsonFolder = "{0}/Historical/Json/";
        public const string formatPath_HistoricalPictureFolder = "{0}/Historical/Picture/";
        public const string formatPath_HistoricalObject = "{0}/Historical/Json/{1}";

        /// <summary>
        /// This fills {1} inside the folder from formatPath_HistoricalPictureFolder, just as
        /// formatPath_HistoricalObject does for the Json folder.
        /// </summary>
        public const string formatPath_HistoricalColoring = "{0}/Historical/Picture/{1}";
        #endregion

        #region SelectionPanel相关资源
        /// <summary>
        /// These prefab paths are relative and have no extension, matching the GamePrefabs
        /// constants near the top of the class.
        /// </summary>
        public const string btn_SlideToAlbum = "SelectionPrefabs/btn_SlideToAlbum";
        public const string scroll_Children = "SelectionPrefabs/scroll_Children";
        public const string item_FeaturedAlbum = "SelectionPrefabs/item_FeaturedAlbum";
        public const string item_Texture = "SelectionPrefabs/item_Texture";
        public const string item_Theme = "SelectionPrefabs/item_Theme";
        public const string item_Banner = "SelectionPrefabs/item_Banner";
        public const string item_BannerMark = "SelectionPrefabs/item_BannerMark";
        public const string itme_Puzzle = "SelectionPrefabs/item_Puzzle";
        #endregion
        public const string btnImagesAssetFolder = "SelectionPrefabs/BtnImagesAsset";

        public const string audioClip_Background = "AudioClip/audioClip_Background";
    }
}
