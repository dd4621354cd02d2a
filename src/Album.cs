/*
 * Holds one album's items grouped by kind: plain textures, themes, puzzles, featured textures and
 * activity textures. Each kind is stored as a list of names plus a dictionary of items keyed by
 * those names. AlbumShow marks a selection panel as shown for this album. On the Discover panel it
 * also does a one-time setup of the activity puzzle node or the activity album layout, once the
 * album's image JSON is loaded. AlbumChildrenScrollDragEvent tests each item's cached position
 * against its scroll view's viewport and shows or hides the item, but only for panels AlbumShow
 * has marked. AlbumHide clears a panel's mark and hides the items of the matching kind.
 */
using LitJson;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace DigitalColoring
{
    public class Album
    {
        /// <summary>
        /// Static hook shared by every album. AlbumShowAlone invokes it with the album, and when
        /// nothing is assigned the call does nothing.
        /// </summary>
        public static Action<Album> showAlonePanel;

        //存储image绘制信息数据结构
        public List<string> List_TextureInfoName { get; private set; }
        /// <summary>
        /// Items are looked up here by the same name strings kept in List_TextureInfoName. The
        /// list-plus-dictionary pairing repeats for each item kind below.
        /// </summary>
        public Dictionary<string, TextureItem> Dict_TextureItem { get; private set; }

        //存储主题绘制信息数据结构
        public List<string> List_ThemeItemName { get; private set; }
        public Dictionary<string, ThemeItem> Dict_ThemeItem { get; private set; }

        //存储拼图绘制信息数据结构
        public List<string> List_PuzzleItemName { get; private set; }
        public Dictionary<string, PuzzleItem> Dict_PuzzleItem { get; private set; }

        // 存储精选绘制信息数据结构
        public List<string> List_FeaturedAlbumTextureInfoName { get; private set; }
        public Dictionary<string, TextureItem> Dict_FeaturedAlbumTextureItem { get; private set; }

        // 存储活动集绘制信息数据结构
        public List<string> List_ActivityAlbumTextureInfoName { get; private set; }
        /// <summary>
        /// Created only when the album type is ActivityAlbum and null otherwise, so every use of it
        /// and its name list below sits behind an ActivityAlbum type check.
        /// </summary>
        public Dictionary<string, TextureItem> Dict_ActivityAlbumTextureItem { get; private set; }
        /// <summary>
        /// Activity puzzle, or null. Its presence decides whether ActivityPuzzleNode is shown on
        /// the Discover panel, and AlbumHide and AlbumChildrenScrollDragEvent skip it when null.
        /// </summary>
        public PuzzleItem ActivityPuzzleItem { get; set; }
        public Transform ActivityPuzzleNode { get; set; }
        /// <summary>
        /// Passed to ActivityPuzzleItemShow on each scroll check of a puzzle album.
        /// </summary>
        public Transform PuzzleItemGameObject { get; set; }

        public readonly AlbumType albumType;
        public readonly string albumName;
        public readonly string albumFolderName;
        public readonly bool isNew;
        /// <summary>
        /// Set outside this class. Until it is true, AlbumShow on Discover for puzzle and activity
        /// albums returns without marking the panel shown, so the setup is retried on a later call.
        /// </summary>
        public bool isImagesJsonLoaded;
        /// <summary>
        /// One-shot guards, so the Discover node setup, description text and button listener are
        /// built once per album even though AlbumShow can run many times.
        /// </summary>
        private bool isInitActivityPuzzleNode;
        private bool isInitActivityAlbumTextureItem;
        /// <summary>
        /// Per-panel shown flags. AlbumShow sets them, AlbumHide clears them, and
        /// AlbumChildrenScrollDragEvent returns early for a requested panel whose flag is false.
        /// </summary>
        private bool isAlubmShow_Normal;
        private bool isAlbumShow_DisCover;
        private bool isAlbumShow_Themes;
        public Transform ActivityAlbumNode { get; set; }
        /// <summary>
        /// Scroll views assigned from outside. Their viewport and content are the reference frames
        /// for the visibility tests.
        /// </summary>
        public VHScrollRect NormalPanel_Scroll_NormalAlbum { get; set; }
        public VHScrollRect ThemesPanel_Scroll_Themes { get; set; }
        public VHScrollRect DiscoverPanel_Scroll_Puzzles { get; set; }
        public VHScrollRect DiscoverPanel_Scroll_Featured { get; set; }
        public VHScrollRect Discover_Scroll_ActivityAlbum { get; set; }

        /// <summary>
        /// Every collection except the activity pair is created empty here, so the hide and scroll
        /// loops can iterate them before any items are added.
        /// </summary>
        public Album(AlbumType albumType, string albumName, string albumFolderName, bool isnew)
        {
            this.albumType = albumType;
            this.albumName = albumName;
            this.albumFolderName = albumFolderName;
            this.isNew = isnew;

            List_TextureInfoName = new List<string>();
            Dict_TextureItem = new Dictionary<string, TextureItem>();

            List_ThemeItemName = new List<string>();
            Dict_ThemeItem = new Dictionary<string, ThemeItem>();

            List_PuzzleItemName = new List<string>();
            Dict_PuzzleItem = new Dictionary<string, PuzzleItem>();

            List_FeaturedAlbumTextureInfoName = new List<string>();
            Dict_FeaturedAlbumTextureItem = new Dictionary<string, TextureItem>();

            if (albumType == AlbumType.ActivityAlbum)
            {
                List_ActivityAlbumTextureInfoName = new List<string>();
                Dict_ActivityAlbumTextureItem = new Dictionary<string, TextureItem>();
            }
        }

        public void AlbumShow(SelectionPanelEnum panelEnum)
        {
            // For Normal and Themes only the flag changes. Items appear later, when
            // AlbumChildrenScrollDragEvent runs with the flag set.
            if (panelEnum == SelectionPanelEnum.Normal && !this.isAlubmShow_Normal)
            {
                this.isAlubmShow_Normal = true;
            }

            if (panelEnum == SelectionPanelEnum.Themes && !this.isAlbumShow_Themes)
            {
                this.isAlbumShow_Themes = true;
            }

            if (panelEnum == SelectionPanelEnum.Discover && !this.isAlbumShow_DisCover)
            {
                if (albumType == AlbumType.Puzzles)
                {
                    // Returning before the flag is set means a later call enters this branch again
                    // once the JSON is loaded.
                    if (!this.isImagesJsonLoaded)
                    {
                        return;
                    }

                    if (!isInitActivityPuzzleNode)
                    {
                        // The node is active only when an activity puzzle exists, and the date
                        // text is filled only in that case.
                        ActivityPuzzleNode.gameObject.SetActive(ActivityPuzzleItem != null);
                        if (ActivityPuzzleNode.gameObject.activeSelf)
                        {
                            // Dates print as month.day without padding, e.g. 6.1 for June 1. The
                            // end date is moved back one day, so an eventEndDate of 6.8 is shown
                            // as 6.7.
                            string eventStartDate = ActivityPuzzleItem.eventStartDate.ToString("M.d");
                            string eventEndDate = ActivityPuzzleItem.eventEndDate.AddDays(-1).ToString("M.d");

                            ActivityPuzzleNode.Find("description").GetComponent<Text>().text = string.Format("限免拼图（{0}）", eventStartDate + "-" + eventEndDate);
                        }

                        isInitActivityPuzzleNode = true;
                    }

                    this.isAlbumShow_DisCover = true;

                    return;
                }

                if (albumType == AlbumType.ActivityAlbum)
                {
                    if (!this.isImagesJsonLoaded)
                    {
                        return;
                    }

                    if (!isInitActivityAlbumTextureItem)
                    {
                        // The node is visible only when at least one activity texture exists.
                        // Later steps read this same active state to decide whether to fill its
                        // text.
                        ActivityAlbumNode.gameObject.SetActive(Dict_ActivityAlbumTextureItem.Count > 0);

                        //将当天限免的插图放到前面
                        List<string> textureInfoNamesCopy = new List<string>();
                        // The reorder runs over a copy because removing from and inserting into
                        // List_ActivityAlbumTextureInfoName while enumerating it would throw.
                        foreach (var item in List_ActivityAlbumTextureInfoName)
                        {
                            textureInfoNamesCopy.Add(item); 
                        }
                        foreach (var textureInfoName in textureInfoNamesCopy)
                        {
                            TextureItem textureItem = Dict_ActivityAlbumTextureItem[textureInfoName];
                            if (textureItem.isCurrentDateFree)
                            {
                                // Each free item is moved to the front in turn, so free items end
                                // up in reverse of their listed order. With A, B, C where B and C
                                // are free, the list becomes B, A, C and then C, B, A.
                                List_ActivityAlbumTextureInfoName.Remove(textureInfoName);
                                List_ActivityAlbumTextureInfoName.Insert(0, textureInfoName);
                            }

                        }



                        //初始化插图的位置
                        foreach (TextureItem textureItem in Dict_ActivityAlbumTextureItem.Values)
                        {
                            //计算位置
                            int index = List_ActivityAlbumTextureInfoName.IndexOf(textureItem.textureInfoName);
                            //这里加了一堆数字 都是经过了设计的微调 否则布局就不好看
                            float localX = 30f + (index == 0 ? 462.5f : 692.5f) + Mathf.FloorToInt((index + 1) * 1.0f / 2) * 480;
                            // Index 0 gets a single slot at y 0. Later indices fill two-row
                            // columns 480 apart: odd indices on the top row at 230, even indices
                            // on the bottom row at -230. Index 0 gives (492.5, 0), index 1 gives
                            // (1202.5, 230), index 2 gives (1202.5, -230) and index 3 gives
                            // (1682.5, 230).
                            float localY = index == 0 ? 0f : (index + 1) % 2 == 0 ? 230f : -230f;
                            textureItem.ActivityAlbumAnchoredPosition = new Vector2(localX, localY);

                            //通过对象池来初始化插图的位置和缓存 其位置再改变
                            GameObject item_Texture = GlobalControl.Instance.Spawn("SelectionPrefabs/item_Texture", Discover_Scroll_ActivityAlbum.content);
                            (item_Texture.transform as RectTransform).anchorMin = TextureItem.activityAlbumAnchors;
                            (item_Texture.transform as RectTransform).anchorMax = TextureItem.activityAlbumAnchors;
                            (item_Texture.transform as RectTransform).anchoredPosition = textureItem.ActivityAlbumAnchoredPosition;
                            // A pooled item is spawned only to convert the anchored position under
                            // the activity anchors into a content-local position. That position is
                            // cached for the viewport test in AlbumChildrenScrollDragEvent, and
                            // the object goes straight back to the pool.
                            textureItem.ActivityAlbumLocalPosition = (item_Texture.transform as RectTransform).localPosition;
                            GlobalControl.Instance.UnSpawn(item_Texture);

                            //这里主要是数据的初始化
                            textureItem.ActivityAlbumTextureItemInit(index);
                        }

                        //在初始化之后计算插图区域的宽
                        int count = Dict_ActivityAlbumTextureItem.Count - 1;
                        // Width is 985 for the first slot plus 480 for each column the remaining
                        // count items need, rounding up. For example, 4 items give count 3 and a
                        // width of 985 + 2 × 480 = 1945; 5 items give count 4 and the same 1945; 1
                        // item gives 985.
                        float sizeDeltaX = 985 + ((count % 2 == 0) ? count / 2 * 480 : (count / 2 + 1) * 480);
                        Discover_Scroll_ActivityAlbum.content.sizeDelta = new Vector2(sizeDeltaX,
                            Discover_Scroll_ActivityAlbum.content.sizeDelta.y);

                        if (ActivityAlbumNode.gameObject.activeSelf)
                        {
                            // Reached only when the node is active, which needs at least one
                            // entry. After the reorder, position 0 holds a free-today item
                            // whenever one exists, and that item's dates feed the text.
                            TextureItem textureItem = Dict_ActivityAlbumTextureItem[List_ActivityAlbumTextureInfoName[0]];
                            string eventStartDate = textureItem.eventStartDate.ToString("M.d");
                            string eventEndDate = textureItem.eventEndDate.AddDays(-1).ToString("M.d");

                            ActivityAlbumNode.Find("description").GetComponent<Text>().text = string.Format("本周限免（{0}）", eventStartDate + "-" + eventEndDate);
                            // Added inside the one-shot block, so the button gets this listener
                            // once rather than once per AlbumShow call.
                            ActivityAlbumNode.Find("btn_viewAll").GetComponent<Button>().onClick.AddListener(AlbumShowAlone);
                        }

                        isInitActivityAlbumTextureItem = true;
                    }

                    this.isAlbumShow_DisCover = true;
                    return;
                }

                // Album types other than Puzzles and ActivityAlbum need no Discover setup and are
                // marked shown at once.
                this.isAlbumShow_DisCover = true;
            }
        }
        public void AlbumHide(SelectionPanelEnum panelEnum)
        {
            if (panelEnum == SelectionPanelEnum.Normal && this.isAlubmShow_Normal)
            {
                // On the Normal panel every plain texture item is hidden, whatever the album type.
                foreach (TextureItem textureItem in this.Dict_TextureItem.Values)
                {
                    textureItem.TextureItemHide();
                }

                this.isAlubmShow_Normal = false;
            }

            if (panelEnum == SelectionPanelEnum.Themes && this.isAlbumShow_Themes)
            {
                foreach (ThemeItem themeItem in this.Dict_ThemeItem.Values)
                {
                    themeItem.ThemeItemHide();
                }

                this.isAlbumShow_Themes = false;
            }

            if (panelEnum == SelectionPanelEnum.Discover && this.isAlbumShow_DisCover)
            {
                // The Discover mark is cleared before hiding. The kind of item hidden then depends
                // on the album type.
                this.isAlbumShow_DisCover = false;

                if (albumType == AlbumType.Puzzles)
                {
                    foreach (PuzzleItem puzzleItem in this.Dict_PuzzleItem.Values)
                    {
                        puzzleItem.PuzzleItemHide();
                    }

                    if (this.ActivityPuzzleItem != null)
                    {
                        ActivityPuzzleItem.ActivityPuzzleItemHide();
                    }
                }

                if (albumType == AlbumType.ActivityAlbum)
                {
                    foreach (TextureItem textureItem in this.Dict_ActivityAlbumTextureItem.Values)
                    {
                        textureItem.ActivityAlbumTextureItemHide();
                    }
                }

                if (this.albumType == AlbumType.Featured)
                {
                    foreach (TextureItem textureItem in this.Dict_FeaturedAlbumTextureItem.Values)
                    {
                        textureItem.TextureItemHide();
                    }
                }
            }
        }

        //显示全部
        public void AlbumShowAlone()
        {
            // Also wired to the activity album's view-all button during AlbumShow's setup.
            if (showAlonePanel != null)
            {
                showAlonePanel(this);
            }
        }

        /// <summary>
        /// The panel argument only gates entry by its shown flag. Past the guards, the branches run
        /// by album type, not by panel.
        /// </summary>
        public void AlbumChildrenScrollDragEvent(SelectionPanelEnum panelEnum)
        {
            if (panelEnum == SelectionPanelEnum.Normal && !this.isAlubmShow_Normal)
            {
                return;
            }

            if (panelEnum == SelectionPanelEnum.Discover && !this.isAlbumShow_DisCover)
            {
                return;
            }

            if (panelEnum == SelectionPanelEnum.Themes && !this.isAlbumShow_Themes)
            {
                return;
            }

            if (albumType == AlbumType.Normal)
            {
                foreach (TextureItem textureItem in this.Dict_TextureItem.Values)
                {
                    RectTransform scroiewPort = NormalPanel_Scroll_NormalAlbum.viewport;
                    // The item's cached content-local position becomes a world point. That point
                    // is then read as a screen point with a null camera to get a viewport-local
                    // point, which lines up when the canvas is in screen-space overlay mode, where
                    // world and screen coordinates coincide.
                    Vector3 worldPoint = NormalPanel_Scroll_NormalAlbum.content.TransformPoint(textureItem.NormalAlbumLocalPosition);
                    bool isHorizontal = NormalPanel_Scroll_NormalAlbum.horizontal;

                    Vector2 localPoint = Vector2.zero;
                    float xMin = textureItem.normalAlbumRectXMin;
                    float xMax = textureItem.normalAlbumRectXMax;
                    float yMin = textureItem.normalAlbumRectYMin;
                    float yMax = textureItem.normalAlbumRectYMax;
                    RectTransformUtility.ScreenPointToLocalPointInRectangle(scroiewPort, worldPoint, null, out localPoint);
                    // When scrolling horizontally, an item counts as visible when its left edge
                    // (localPoint.x + xMin) or right edge (localPoint.x + xMax) falls inside the
                    // viewport's x range. With a viewport from -500 to 500 and an item at x 560
                    // spanning -100 to 100, the left edge 460 is inside, so the item is shown.
                    if (isHorizontal)
                    {
                        if (((localPoint.x + xMin) / 1f >= scroiewPort.rect.xMin && (localPoint.x + xMin) / 1f <= scroiewPort.rect.xMax) ||
                            ((localPoint.x + xMax) / 1f >= scroiewPort.rect.xMin && (localPoint.x + xMax) / 1f <= scroiewPort.rect.xMax))
                        {
                            textureItem.NormalAlbumTextureItemShow(NormalPanel_Scroll_NormalAlbum.content, false);
                        }
                        else
                        {
                            textureItem.TextureItemHide();
                        }
                    }
                    else
                    {
                        // When scrolling vertically, the same two-edge test is applied on y with
                        // yMin and yMax.
                        if (localPoint.y + yMin >= scroiewPort.rect.yMin && localPoint.y + yMin <= scroiewPort.rect.yMax ||
                            localPoint.y + yMax >= scroiewPort.rect.yMin && localPoint.y + yMax <= scroiewPort.rect.yMax)
                        {
                            textureItem.NormalAlbumTextureItemShow(NormalPanel_Scroll_NormalAlbum.content, false);
                        }
                        else
                        {
                            textureItem.TextureItemHide();
                        }
                    }
                }
            }

            if (albumType == AlbumType.Themes)
            {
                foreach (ThemeItem themeItem in this.Dict_ThemeItem.Values)
                {
                    RectTransform scroiewPort = ThemesPanel_Scroll_Themes.viewport;
                    // Theme positions are relative to each theme's own themeParent rather than the
                    // scroll content.
                    Vector3 worldPoint = themeItem.themeParent.TransformPoint(themeItem.ThemeLocalPosition);
                    bool isHorizontal = ThemesPanel_Scroll_Themes.horizontal;

                    Vector2 localPoint = Vector2.zero;
                    float xMin = themeItem.themerectXMin;
                    float xMax = themeItem.themerectXMax;
                    float yMin = themeItem.themerectYMin;
                    float yMax = themeItem.themerectYMax;
                    RectTransformUtility.ScreenPointToLocalPointInRectangle(scroiewPort, worldPoint, null, out localPoint);
                    if (isHorizontal)
                    {
                    }
                    else
                    {
                        if (localPoint.y + yMin >= scroiewPort.rect.yMin && localPoint.y + yMin <= scroiewPort.rect.yMax ||
                            localPoint.y + yMax >= scroiewPort.rect.yMin && localPoint.y + yMax <= scroiewPort.rect.yMax)
                        {
                            themeItem.ThemeItemShow();
                        }
                        else
                        {
                            themeItem.ThemeItemHide();
                        }
                    }
                }
            }

            if (albumType == AlbumType.Puzzles)
            {
                foreach (PuzzleItem puzzleItem in this.Dict_PuzzleItem.Values)
                {
                    RectTransform scroiewPort = DiscoverPanel_Scroll_Puzzles.viewport;
                    // Puzzle positions are likewise relative to each puzzle's puzzleParent, and
                    // only the horizontal test is applied.
                    Vector3 worldPoint = puzzleItem.puzzleParent.TransformPoint(puzzleItem.PuzzleLocalPosition);
                    bool isHorizontal = DiscoverPanel_Scroll_Puzzles.horizontal;

                    Vector2 localPoint = Vector2.zero;
                    float xMin = puzzleItem.puzzleRectXMin;
                    float xMax = puzzleItem.puzzleRectXMax;
                    float yMin = puzzleItem.puzzleRectYMin;
                    float yMax = puzzleItem.puzzleRectYMax;
                    RectTransformUtility.ScreenPointToLocalPointInRectangle(scroiewPort, worldPoint, null, out localPoint);
                    if (isHorizontal)
                    {
                        if (((localPoint.x + xMin) / 1f >= scroiewPort.rect.xMin && (localPoint.x + xMin) / 1f <= scroiewPort.rect.xMax) ||
                            ((localPoint.x + xMax) / 1f >= scroiewPort.rect.xMin && (localPoint.x + xMax) / 1f <= scroiewPort.rect.xMax))
                        {
                            puzzleItem.PuzzleItemShow();
                        }
                        else
                        {
                            puzzleItem.PuzzleItemHide();
                        }
                    }
                    else
                    {
                    }
                }

                //当前时间活动对应的拼图
                if (ActivityPuzzleItem != null)
                {
                    // Shown on every call, with no viewport test.
                    ActivityPuzzleItem.ActivityPuzzleItemShow(PuzzleItemGameObject);
                }
            }

            if (albumType == AlbumType.ActivityAlbum)
            {
                foreach (TextureItem textureItem in this.Dict_ActivityAlbumTextureItem.Values)
                {
                    int index = List_ActivityAlbumTextureInfoName.IndexOf(textureItem.textureInfoName);
                    RectTransform scroiewPort = Discover_Scroll_ActivityAlbum.viewport;
                    // Uses the localPosition cached during AlbumShow's activity setup, so it
                    // depends on that setup having run.
                    Vector3 worldPoint = Discover_Scroll_ActivityAlbum.content.TransformPoint(textureItem.ActivityAlbumLocalPosition);
                    bool isHorizontal = Discover_Scroll_ActivityAlbum.horizontal;

                    Vector2 localPoint = Vector2.zero;
                    float xMin = textureItem.ActivityAlbumRectXMin;
                    float xMax = textureItem.ActivityAlbumRectXMax;
                    float yMin = textureItem.ActivityAlbumRectYMin;
                    float yMax = textureItem.ActivityAlbumRectYMax;
                    RectTransformUtility.ScreenPointToLocalPointInRectangle(scroiewPort, worldPoint, null, out localPoint);
                    if (isHorizontal)
                    {
                        if (((localPoint.x + xMin) / 1f >= scroiewPort.rect.xMin && (localPoint.x + xMin) / 1f <= scroiewPort.rect.xMax) ||
                            ((localPoint.x + xMax) / 1f >= scroiewPort.rect.xMin && (localPoint.x + xMax) / 1f <= scroiewPort.rect.xMax))
                        {
                            textureItem.ActivityAlbumTextureItemShow(Discover_Scroll_ActivityAlbum.content, false);
                        }
                        else
                        {
                            textureItem.ActivityAlbumTextureItemHide();
                        }
                    }
                    else
                    {
                    }
                }
            }

            if (this.albumType == AlbumType.Featured)
            {
                foreach (TextureItem textureItem in this.Dict_FeaturedAlbumTextureItem.Values)
                {
                    RectTransform scroiewPort = DiscoverPanel_Scroll_Featured.viewport;
                    // Featured items are tested on whichever axis the featured scroll uses. They
                    // are shown through FeaturedAlbumTextureItemShow and hidden through the shared
                    // TextureItemHide.
                    Vector3 worldPoint = DiscoverPanel_Scroll_Featured.content.TransformPoint(textureItem.FeaturedAlbumLocalPosition);
                    bool isHorizontal = DiscoverPanel_Scroll_Featured.horizontal;

                    Vector2 localPoint = Vector2.zero;
                    float xMin = textureItem.featuredAlbumRectXMin;
                    float xMax = textureItem.featuredAlbumRectXMax;
                    float yMin = textureItem.featuredAlbumRectYMin;
                    float yMax = textureItem.featuredAlbumRectYMax;
                    RectTransformUtility.ScreenPointToLocalPointInRectangle(scroiewPort, worldPoint, null, out localPoint);
                    if (isHorizontal)
                    {
                        if (((localPoint.x + xMin) / 1f >= scroiewPort.rect.xMin && (localPoint.x + xMin) / 1f <= scroiewPort.rect.xMax) ||
                            ((localPoint.x + xMax) / 1f >= scroiewPort.rect.xMin && (localPoint.x + xMax) / 1f <= scroiewPort.rect.xMax))
                        {
                            textureItem.FeaturedAlbumTextureItemShow(DiscoverPanel_Scroll_Featured.content);
                        }
                        else
                        {
                            textureItem.TextureItemHide();
                        }
                    }
                    else
                    {
                        if (localPoint.y + yMin >= scroiewPort.rect.yMin && localPoint.y + yMin <= scroiewPort.rect.yMax ||
                            localPoint.y + yMax >= scroiewPort.rect.yMin && localPoint.y + yMax <= scroiewPort.rect.yMax)
                        {
                            textureItem.FeaturedAlbumTextureItemShow(DiscoverPanel_Scroll_Featured.content);
                        }
                        else
                        {
                            textureItem.TextureItemHide();
                        }
                    }
                }
            }
        }
    }
}
