/*
 * Represents one coloring picture in the selection screens. At construction it decides whether the
 * new badge and any event-day state apply. One of several Show methods then binds it to a pooled
 * or caller-supplied UI object, sets layout and the lock overlay, and starts the shared
 * TextureItemShowIEnumerator coroutine. That coroutine loads the line draft and saved coloring and
 * fills HistoricalObj and the two loaded flags; the click handlers act only once all three are
 * set. A click runs the unlock flow, opens the completed panel or starts play, and the last two
 * load TextureInfo once per picture type and cache it. A new Show is ignored until a Hide method
 * has cleared the binding.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace DigitalColoring
{
    public class TextureItem : BaseItem
    {
        public readonly string albumName;
        /// <summary>
        /// Picture key: the file name in every asset path built here, the entry checked in the
        /// unlocked-image lists, the key for history lookups and the value in analytics events.
        /// </summary>
        public readonly string textureInfoName;
        /// <summary>
        /// Folder segment placed before textureInfoName in every local and remote asset path built
        /// below.
        /// </summary>
        public readonly string textureInfoFolderName;
        /// <summary>
        /// Static lock flag only; the effective lock also depends on the first-day check and on the
        /// permanent and temporary unlocked lists, as combined in GetIsLock and the Show methods.
        /// </summary>
        public readonly bool isLock;
        public readonly bool isNew;
        /// <summary>
        /// Computed once in the constructor and never re-evaluated, so an item object kept alive
        /// past the one-day window keeps its badge until it is constructed again.
        /// </summary>
        public readonly bool isShowNewImg;
        /// <summary>
        /// Together with isColorful this picks which of the three loading paths PlayGame and
        /// ShowCompletedPanel use; pure vector is checked first, so it wins when both flags are
        /// set.
        /// </summary>
        public readonly bool isPureVector;
        public readonly bool isColorful;
        /// <summary>
        /// Cached parsed picture data; null until PlayGame or ShowCompletedPanel loads it, and
        /// reused by both afterwards without another load.
        /// </summary>
        public TextureInfo textureInfo;

        /// <summary>
        /// eventDate holds a start and an end value separated by a comma, each readable by
        /// DateTime.Parse; currentDate is the day this picture belongs to inside the event. A null
        /// or empty eventDate leaves every event field at its default.
        /// </summary>
        public TextureItem(string albumName, string textureInfoFolderName, string textureInfoName, bool islock, bool isNew, bool isPureVector, bool isColorful, string eventDate, string currentDate)
        {
            this.albumName = albumName;
            this.textureInfoFolderName = textureInfoFolderName;
            this.textureInfoName = textureInfoName;
            this.isLock = islock;
            this.isNew = isNew;
            this.isPureVector = isPureVector;
            this.isColorful = isColorful;
            if (isNew)
            {
                DateTime applicationFirstLaunchDate = GlobalControl.Instance.GetApplicationFirstLaunchDate();//app首次启动
                DateTime addImgDate = GlobalControl.Instance.GetTextureItemDate(textureInfoName);//图片进入相册的日期
                // Whole days from first launch to the add date. TimeSpan.Days truncates toward
                // zero: launching at 09:00 and adding the picture two days later at 10:00 gives
                // -(-2 days 1 hour).Days = 2, while any gap under 24 hours in either direction
                // gives 0.
                int days = -(applicationFirstLaunchDate - addImgDate).Days;
                // A zero gap means the picture arrived together with the first launch, so it is
                // not treated as new for this user.
                if (days == 0)//app首次启动，需要添加的图片不用显示new
                {
                    isShowNewImg = false;
                }
                else
                {
                    // Also truncated: added 23 hours ago gives 0 and shows the badge, added 25
                    // hours ago gives 1 and hides it. An add time later than now gives zero or a
                    // negative number and also shows it.
                    int daysSinceAdded = (DateTime.Now - addImgDate).Days;
                    if (daysSinceAdded < 1)//如果添加时间超过1天，取消new显示
                    {
                        isShowNewImg = true;
                    }
                    else
                    {
                        isShowNewImg = false;
                    }
                }
            }
            else
            {
                isShowNewImg = false;
            }
            if (!string.IsNullOrEmpty(eventDate))
            {
                try
                {
                    // Only the first two comma parts are read. A string without a comma throws on
                    // split[1], and the catch below turns that into a non-activity item.
                    string[] split = eventDate.Split(',');
                    eventStartDate = DateTime.Parse(split[0]);
                    eventEndDate = DateTime.Parse(split[1]);
                    DateTime now = DateTime.Now;
                    // Half-open window: the item is active from the start instant up to, but not
                    // including, the end instant.
                    IsActivityTextureItem = now >= eventStartDate && now < eventEndDate;
                    if (IsActivityTextureItem)
                    {
                        // currentDate is parsed only while the event is active, so outside the
                        // window it stays default(DateTime) and isCurrentDateFree stays false.
                        this.currentDate = DateTime.Parse(currentDate);
                        // Free once its day has arrived. With now on day 5, a picture dated day 3
                        // or day 5 at midnight is free, and one dated day 7 is not.
                        isCurrentDateFree = this.currentDate <= now;
                    }
                }
                catch (Exception)
                {
                    // Any parse failure lands here, including one in currentDate. Fields assigned
                    // before the throw keep their values; only the activity flag is forced off.
                    IsActivityTextureItem = false;
                }
            }
        }

        /// <summary>
        /// Same new-badge rule as the event constructor, without event data: IsActivityTextureItem
        /// and isCurrentDateFree stay false and all three event dates stay default(DateTime).
        /// </summary>
        public TextureItem(string albumName, string textureInfoFolderName, string textureInfoName, bool islock, bool isNew, bool isPureVector, bool isColorful)
        {
            this.albumName = albumName;
            this.textureInfoFolderName = textureInfoFolderName;
            this.textureInfoName = textureInfoName;
            this.isLock = islock;
            this.isNew = isNew;
            this.isPureVector = isPureVector;
            this.isColorful = isColorful;
            if (isNew)
            {
                DateTime applicationFirstLaunchDate = GlobalControl.Instance.GetApplicationFirstLaunchDate();//app首次启动
                DateTime addImgDate = GlobalControl.Instance.GetTextureItemDate(textureInfoName);//图片进入相册的日期
                int days = -(applicationFirstLaunchDate - addImgDate).Days;
                if (days == 0)//app首次启动，需要添加的图片不用显示new
                {
                    isShowNewImg = false;
                }
                else
                {
                    int daysSinceAdded = (DateTime.Now - addImgDate).Days;
                    if (daysSinceAdded < 1)//如果添加时间超过1天，取消new显示
                    {
                        isShowNewImg = true;
                    }
                    else
                    {
                        isShowNewImg = false;
                    }
                }
            }
            else
            {
                isShowNewImg = false;
            }
        }

        /// <summary>
        /// Normal album cells are 500-unit squares. The rect bounds below are plus or minus half
        /// that size, so changing the size means changing them too.
        /// </summary>
        public const int normalAlbumSize = 500;
        public readonly float normalAlbumRectXMin = -250;
        public readonly float normalAlbumRectXMax = 250;
        public readonly float normalAlbumRectYMin = -250;
        public readonly float normalAlbumRectYMax = 250;
        /// <summary>
        /// Spacing and padding are exposed for whatever positions the grid; this class reads only
        /// the size, the anchors and the anchored position.
        /// </summary>
        public const int normalAlbumSpacing = 20;
        public const int normalAlbumPaddingTB = 0;
        public const int normalAlbumPaddingLR = 30;
        /// <summary>
        /// Top-left anchor (0,1), so NormalAlbumAnchoredPosition is an offset from the parent's
        /// top-left corner.
        /// </summary>
        public static readonly Vector2 normalAlbumAnchors = new Vector2(0, 1);
        /// <summary>
        /// Read only when a cell is spawned, so changing it later does not move a cell that is
        /// already shown.
        /// </summary>
        public Vector2 NormalAlbumAnchoredPosition { get; set; }
        public Vector3 NormalAlbumLocalPosition { get; set; }

        //Historical Coloring
        public const int historicalSize = 500;
        /// <summary>
        /// Historical cells use the same 500 square as normal ones, with bounds again at half the
        /// size.
        /// </summary>
        public readonly float historicalRectXMin = -250;
        public readonly float historicalRectXMax = 250;
        public readonly float historicalRectYMin = -250;
        public readonly float historicalRectYMax = 250;
        /// <summary>
        /// Separate spacings for completed and unfinished entries; neither is read inside this
        /// class.
        /// </summary>
        public const int historicalSpacing_completed = 20;
        public const int historicalSpacing_undone = 35;
        public const int historicalPadding = 30;
        public static readonly Vector2 historicalAnchors = new Vector2(0f, 1f);
        public Vector2 HistoricalAnchoredPosition { get; set; }
        public Vector3 HistoricalLocalPosition { get; set; }
        private HistoricalObject historicalObj;
        /// <summary>
        /// The setter keeps the history's pure-vector and colorful flags in step with this item,
        /// whether the history was built fresh or parsed from storage. Assigning null just clears
        /// the field.
        /// </summary>
        public HistoricalObject HistoricalObj
        {
            get { return historicalObj; }
            set
            {
                historicalObj = value;
                if (historicalObj != null)
                {
                    if (historicalObj.IsPureVector != isPureVector)
                    {
                        historicalObj.SetIsPureVector(isPureVector);
                    }
                    if (historicalObj.IsColorful !=isColorful)
                    {
                        historicalObj.SetIsColorful(isColorful);
                    }
                }
            }
        }

        /// <summary>
        /// Featured cells are 480 squares with bounds at plus or minus 240. They are anchored at
        /// middle-left (0,0.5), so the anchored position is measured from the parent's left edge at
        /// half height.
        /// </summary>
        public const int featuredAlbumSize = 480;
        public readonly float featuredAlbumRectXMin = -240;
        public readonly float featuredAlbumRectXMax = 240;
        public readonly float featuredAlbumRectYMin = -240;
        public readonly float featuredAlbumRectYMax = 240;
        public const int featuredAlbumSpacing = 0;
        public const int featuredAlbumPadding = 30;
        public static readonly Vector2 featuredAlbumAnchors = new Vector2(0, 0.5f);
        public Vector2 FeaturedAlbumAnchoredPosition { get; set; }
        public Vector3 FeaturedAlbumLocalPosition { get; set; }
        /// <summary>
        /// Owning album, theme and puzzle are attached after construction through the Set methods
        /// below. ThisTheme is what TextureItemClick checks for a purchase before anything else.
        /// </summary>
        public Album ThisAlbum { get; private set; }

        public ThemeItem ThisTheme { get; private set; }

        public PuzzleItem ThisPuzzle { get; private set; }

        /// <summary>
        /// The first activity cell (index 0) is the large 925 square; every other cell is 460.
        /// </summary>
        public const int activityAlbumSize0 = 925;
        public const int activityAlbumSize = 460;
        public const int activityAlbumSpacing = 20;
        public const int activityAlbumPadding = 30;
        public static readonly Vector2 activityAlbumAnchors = new Vector2(0, 0.5f);
        /// <summary>
        /// Alone layout anchors at top-centre instead of middle-left.
        /// </summary>
        public static readonly Vector2 activityAlbumAnchors_showAlone = new Vector2(0.5f, 1f);
        public Vector2 ActivityAlbumAnchoredPosition { get; set; }
        public Vector2 ActivityAlbumLocalPosition { get; set; }
        public Vector2 ActivityAlbumAnchoredPosition_ShowAlone { get; set; }
        public Vector2 ActivityAlbumLocalPosition_ShowAlone { get; set; }
        public float ActivityAlbumRectXMin { get; private set; }
        public float ActivityAlbumRectXMax { get; private set; }
        public float ActivityAlbumRectYMin { get; private set; }
        public float ActivityAlbumRectYMax { get; private set; }
        public int ActivityAlbumTextureItemIndex { get; private set; }
        /// <summary>
        /// Must run before ActivityAlbumTextureItemShow, which sizes the cell from
        /// ActivityAlbumTextureItemIndex. The bounds are half the size: index 0 gives -462.5 to
        /// 462.5 (925 / 2), and any other index gives -230 to 230 (460 / 2).
        /// </summary>
        public void ActivityAlbumTextureItemInit(int index)
        {
            ActivityAlbumTextureItemIndex = index;
            ActivityAlbumRectXMin = index == 0 ? -462.5f : -230;
            ActivityAlbumRectXMax = index == 0 ? activityAlbumSize0 * 0.5f : 230;
            ActivityAlbumRectYMin = index == 0 ? -462.5f : -230;
            ActivityAlbumRectYMax = index == 0 ? activityAlbumSize0 * 0.5f : 230;
        }

        public void SetThisAlbum(Album album)
        {
            ThisAlbum = album;
        }

        public void SetThisTheme(ThemeItem themeItem)
        {
            ThisTheme = themeItem;
        }

        public void SetThisPuzzle(PuzzleItem puzzleItem)
        {
            ThisPuzzle = puzzleItem;
        }

        /// <summary>
        /// Position used when a single item is shown on its own, both by NormalAlbumTextureItemShow
        /// with isShowAlone and by AlonePanelToShow.
        /// </summary>
        public Vector2 AnchoredPosition_ShowAlone { get; set; }
        public Vector2 LocalPosition_ShowAlone { get; set; }

        /// <summary>
        /// Set only by the event constructor, and only when now lies inside the event window.
        /// </summary>
        public bool IsActivityTextureItem { get; private set; }
        /// <summary>
        /// The UI object currently bound, null while hidden. Loader callbacks test it so that
        /// results arriving after a Hide are dropped instead of written to a released object.
        /// </summary>
        private GameObject textureItemGameObject;
        /// <summary>
        /// Set once the line draft texture is applied. The Hide methods reset it so the next show
        /// reloads, and the click handlers ignore clicks until it is true.
        /// </summary>
        private bool isLineDarftLoaded;
        /// <summary>
        /// Set once the saved coloring texture is applied, or at once when there is no history. It
        /// is reset on Hide and by DeleteHistoricalObject.
        /// </summary>
        private bool isHistoricalColoringLoaded;
        /// <summary>
        /// Refreshed from HistoricalObj near the end of each show coroutine, and reset by
        /// DeleteHistoricalObject.
        /// </summary>
        public bool isCompleted = false;
        /// <summary>
        /// Guards every Show method against binding twice; only the Hide methods clear it.
        /// </summary>
        private bool isTextureItemShow;
        /// <summary>
        /// Handle of the running show coroutine. It runs on GlobalControl's instance, because this
        /// class is not a component and cannot host coroutines itself.
        /// </summary>
        private Coroutine textureItemShowCoroutine;

        public readonly DateTime eventStartDate;//活动开始时间
        public readonly DateTime eventEndDate;//活动结束时间
        public readonly DateTime currentDate;//当前日期
        public readonly bool isCurrentDateFree;//当前日期是否为免费图片，需要领取
        /// <summary>
        /// Spawns a pooled item_Texture under the parent, sizes and anchors it, and starts loading.
        /// isShowAlone changes only the anchored position, not the size or anchors.
        /// </summary>
        public void NormalAlbumTextureItemShow(Transform normalAlbumParent, bool isShowAlone = false)
        {
            if (isTextureItemShow || textureItemGameObject != null)
                return;

            isTextureItemShow = true;
            textureItemGameObject = GlobalControl.Instance.Spawn("SelectionPrefabs/item_Texture", normalAlbumParent);
            (textureItemGameObject.transform as RectTransform).sizeDelta = new Vector2(normalAlbumSize, normalAlbumSize);
            (textureItemGameObject.transform as RectTransform).anchorMin = normalAlbumAnchors;
            (textureItemGameObject.transform as RectTransform).anchorMax = normalAlbumAnchors;
            (textureItemGameObject.transform as RectTransform).anchoredPosition = !isShowAlone ? NormalAlbumAnchoredPosition : AnchoredPosition_ShowAlone;
            textureItemGameObject.GetComponent<Button>().onClick.AddListener(TextureItemClick);
            // The lock overlay shows only when it is not the first day, the picture is lockable,
            // and its name is in neither the permanent nor the temporary unlocked list. The click
            // handlers and GetIsLock later read this overlay state back.
            if (!GlobalControl.Instance.IsFirstDay() && isLock && !GlobalControl.UnlockedImages.Contains(textureInfoName) && !GlobalControl.TempUnlockedImages.Contains(textureInfoName))
            {
                textureItemGameObject.transform.Find("node_lock").gameObject.SetActive(true);
            }
            textureItemGameObject.transform.Find("node_newIcon").gameObject.SetActive(isShowNewImg);
            // Stops any earlier loader first, so only one coroutine writes to the bound object.
            if (textureItemShowCoroutine != null)
            {
                GlobalControl.Instance.StopCoroutine(textureItemShowCoroutine);
                textureItemShowCoroutine = null;
            }
            // Passing false skips the progress, completed and badge-hiding step; only the
            // historical list passes true.
            textureItemShowCoroutine = GlobalControl.Instance.StartCoroutine(TextureItemShowIEnumerator(false));
        }

        /// <summary>
        /// Loads the line draft, then the saved history, then updates the lock and progress,
        /// yielding a frame between stages. Each texture callback returns early if the object was
        /// unbound or the texture was already applied, so a late callback cannot overwrite a newer
        /// one.
        /// </summary>
        private IEnumerator TextureItemShowIEnumerator(bool isShowProgress)
        {
            // A local resource path without extension plus a remote PNG path as the other source;
            // which one is used is decided inside LoadTexture2DIEnumerator.
            string path_localTexture2d = string.Format("Album/{0}/LineDraft/{1}", textureInfoFolderName, textureInfoName);
            string path_serverTexture2d = string.Format("https://coloring-assets.example/V2/TextureInfoFolder_v4/{0}/LineDraft/{1}.png", textureInfoFolderName, textureInfoName);
            textureItemGameObject.transform.Find("mask/rawImg_lineDraft").gameObject.SetActive(true);
            yield return GlobalControl.Instance.LoadTexture2DIEnumerator(path_localTexture2d, path_serverTexture2d, (error, texture2D) =>
             {
                 // On error only a log line is written and isLineDarftLoaded stays false, so
                 // clicks on this item do nothing until it is hidden and shown again.
                 if (!string.IsNullOrEmpty(error))
                     Debug.LogError(error + "," + textureInfoName);
                 else
                 {
                     if (textureItemGameObject == null || isLineDarftLoaded)
                         return;
                     textureItemGameObject.transform.Find("mask/rawImg_lineDraft").GetComponent<RawImage>().texture = texture2D;
                     isLineDarftLoaded = true;
                 }
             });
            yield return null;
            // With no saved history, a fresh HistoricalObject is built and the coloring counts as
            // loaded even though no coloring texture is assigned.
            if (!GlobalControl.Instance.IsThereHistory(textureInfoName))
            {
                HistoricalObj = new HistoricalObject(albumName, textureInfoName, textureInfoFolderName, isLock, isPureVector, isColorful);
                isHistoricalColoringLoaded = true;
            }
            else
            {
                // A HistoricalObj kept from an earlier show is reused; only the coloring texture
                // is fetched again.
                if (HistoricalObj == null)
                {
                    yield return GlobalControl.Instance.LoadHistoricalObjectIEnumerator(textureInfoName, json =>
                    {
                        HistoricalObj = GlobalControl.Instance.ParseHistoricalObject(json);
                    });
                }
                yield return GlobalControl.Instance.LoadHistoricalColoringIEnumerator(textureInfoName, texture2D =>
                {
                    if (textureItemGameObject == null || isHistoricalColoringLoaded)
                        return;
                    // For pure-vector and colorful pictures the line draft stays visible only when
                    // there is no saved coloring. For the standard type it always stays visible
                    // beneath the coloring.
                    textureItemGameObject.transform.Find("mask/rawImg_lineDraft").gameObject.SetActive(isPureVector || isColorful ? texture2D == null : true);
                    textureItemGameObject.transform.Find("mask/rawImg_historicalColoring").GetComponent<RawImage>().texture = texture2D;
                    isHistoricalColoringLoaded = true;
                });
            }

            isCompleted = HistoricalObj.IsCompleted();
            // A completed picture drops its lock overlay even while the lists still mark it
            // locked, so GetIsLock and the click handlers then treat it as unlocked.
            if (isCompleted && textureItemGameObject.transform.Find("node_lock").gameObject.activeSelf)
            {
                textureItemGameObject.transform.Find("node_lock").gameObject.SetActive(false);
            }
            if (isShowProgress)
            {
                textureItemGameObject.transform.Find("node_coloringProgress").gameObject.SetActive(!isCompleted);
                textureItemGameObject.transform.Find("node_coloringProgress/text_coloringProgress").GetComponent<Text>().text = HistoricalObj.ColoringProgress;
                // Progress text such as "45%" becomes 45 * 0.01 = 0.45 fill, and empty text gives
                // 0.
                textureItemGameObject.transform.Find("node_coloringProgress/img_coloringProgress").GetComponent<Image>().fillAmount = string.IsNullOrEmpty(HistoricalObj.ColoringProgress) ? 0f : float.Parse(HistoricalObj.ColoringProgress.Replace("%", string.Empty)) * 0.01f;
                textureItemGameObject.transform.Find("node_completed").gameObject.SetActive(isCompleted);
                // The historical list never shows the new badge, whatever the constructor decided.
                textureItemGameObject.transform.Find("node_newIcon").gameObject.SetActive(false);
            }
            yield return null;
            // The loading node is hidden last, one frame after the history stage has finished.
            textureItemGameObject.transform.Find("node_loading").gameObject.SetActive(false);
        }

        /// <summary>
        /// Counterpart of the spawning Show methods, and does nothing while hidden. It stops
        /// loading and resets both load flags so the next show reloads textures. It then broadcasts
        /// ItemRecycling to the object's components before returning the object to the pool and
        /// clearing the binding.
        /// </summary>
        public void TextureItemHide()
        {
            if (!isTextureItemShow || textureItemGameObject == null)
                return;
            if (textureItemShowCoroutine != null)
            {
                GlobalControl.Instance.StopCoroutine(textureItemShowCoroutine);
                textureItemShowCoroutine = null;
            }
            isLineDarftLoaded = false;
            isHistoricalColoringLoaded = false;
            textureItemGameObject.SendMessage("ItemRecycling");
            GlobalControl.Instance.UnSpawn(textureItemGameObject);
            textureItemGameObject = null;
            isTextureItemShow = false;
        }

        /// <summary>
        /// Binds an object owned by the caller instead of spawning one, so the layout is left as
        /// the caller set it. Pair it with PuzzleTextureItemHide, which releases the binding
        /// without returning the object to the pool.
        /// </summary>
        public void PuzzleTextureItemShow(GameObject gameObject)
        {
            if (isTextureItemShow)
                return;

            if (textureItemGameObject != null)
                return;
            textureItemGameObject = gameObject;
            isTextureItemShow = true;
            if (!GlobalControl.Instance.IsFirstDay() && isLock && !GlobalControl.UnlockedImages.Contains(textureInfoName) && !GlobalControl.TempUnlockedImages.Contains(textureInfoName))
            {
                textureItemGameObject.transform.Find("node_lock").gameObject.SetActive(true);
            }
            textureItemGameObject.GetComponent<Button>().onClick.AddListener(TextureItemClick);
            if (textureItemShowCoroutine != null)
            {
                GlobalControl.Instance.StopCoroutine(textureItemShowCoroutine);
                textureItemShowCoroutine = null;
            }
            textureItemShowCoroutine = GlobalControl.Instance.StartCoroutine(TextureItemShowIEnumerator(false));
        }

        /// <summary>
        /// Like PuzzleTextureItemShow, but no lock overlay is applied. The click listener is
        /// attached only when the object's node_puzzle child is inactive, so an object with
        /// node_puzzle active gets no click from this item.
        /// </summary>
        public void ActivityPuzzleItemShow(GameObject gameObject)
        {
            if (isTextureItemShow)
                return;

            if (textureItemGameObject != null)
                return;
            textureItemGameObject = gameObject;
            isTextureItemShow = true;
            if (!textureItemGameObject.transform.Find("node_puzzle").gameObject.activeSelf)
                textureItemGameObject.GetComponent<Button>().onClick.AddListener(TextureItemClick);
            if (textureItemShowCoroutine != null)
            {
                GlobalControl.Instance.StopCoroutine(textureItemShowCoroutine);
                textureItemShowCoroutine = null;
            }
            textureItemShowCoroutine = GlobalControl.Instance.StartCoroutine(TextureItemShowIEnumerator(false));
        }

        /// <summary>
        /// Binds a caller-owned object for display only: the lock overlay and textures are applied,
        /// but no click listener is added.
        /// </summary>
        public void PuzzleItemCompletedPanelToShow(GameObject gameObject)
        {
            if (isTextureItemShow)
                return;
            if (textureItemGameObject != null)
                return;
            textureItemGameObject = gameObject;
            isTextureItemShow = true;
            if (textureItemShowCoroutine != null)
            {
                GlobalControl.Instance.StopCoroutine(textureItemShowCoroutine);
                textureItemShowCoroutine = null;
            }
            if (!GlobalControl.Instance.IsFirstDay() && isLock && !GlobalControl.UnlockedImages.Contains(textureInfoName) && !GlobalControl.TempUnlockedImages.Contains(textureInfoName))
            {
                textureItemGameObject.transform.Find("node_lock").gameObject.SetActive(true);
            }
            textureItemShowCoroutine = GlobalControl.Instance.StartCoroutine(TextureItemShowIEnumerator(false));
        }

        /// <summary>
        /// Unlike TextureItemHide, it neither sends ItemRecycling nor unspawns; the caller keeps
        /// the object and only the binding and load flags are cleared.
        /// </summary>
        public void PuzzleTextureItemHide()
        {
            if (!isTextureItemShow || textureItemGameObject == null)
                return;
            if (textureItemShowCoroutine != null)
            {
                GlobalControl.Instance.StopCoroutine(textureItemShowCoroutine);
                textureItemShowCoroutine = null;
            }
            isLineDarftLoaded = false;
            isHistoricalColoringLoaded = false;
            textureItemGameObject = null;
            isTextureItemShow = false;
        }

        /// <summary>
        /// Requires ActivityAlbumTextureItemInit first, for the size. It reads the event fields set
        /// by the event constructor to choose one of three states on node_eventDate. Here the lock
        /// comes only from the event state, never from isLock or the unlocked lists.
        /// </summary>
        public void ActivityAlbumTextureItemShow(Transform parent, bool isShowAlone = false)
        {
            if (isTextureItemShow)
                return;

            if (textureItemGameObject != null)
                return;
            isTextureItemShow = true;
            textureItemGameObject = GlobalControl.Instance.Spawn("SelectionPrefabs/item_Texture", parent);
            (textureItemGameObject.transform as RectTransform).sizeDelta = new Vector2(ActivityAlbumTextureItemIndex == 0 ? activityAlbumSize0 : activityAlbumSize, ActivityAlbumTextureItemIndex == 0 ? activityAlbumSize0 : activityAlbumSize);
            (textureItemGameObject.transform as RectTransform).anchorMin = !isShowAlone ? activityAlbumAnchors : activityAlbumAnchors_showAlone;
            (textureItemGameObject.transform as RectTransform).anchorMax = !isShowAlone ? activityAlbumAnchors : activityAlbumAnchors_showAlone;
            (textureItemGameObject.transform as RectTransform).anchoredPosition = !isShowAlone ? ActivityAlbumAnchoredPosition : ActivityAlbumAnchoredPosition_ShowAlone;
            // node_eventDate is enabled on every activity cell; one of its children then shows
            // today's marker, a date label, or a date label with a lock.
            Transform node_eventDate = textureItemGameObject.transform.Find("node_eventDate");
            node_eventDate.gameObject.SetActive(true);
            if (isCurrentDateFree)
            {
                // Compares calendar days through ToShortDateString, so the time of day is ignored;
                // both sides use the same culture format.
                if (currentDate.ToShortDateString().Equals(DateTime.Now.ToShortDateString()))//领取今天免费图片
                {
                    node_eventDate.Find("node_today").gameObject.SetActive(true);//显示今日
                    if (!GlobalControl.Instance.IsReceiveCurrentDateFreeTextureItem(currentDate))//尚未领取
                    {
                        node_eventDate.Find("node_receive").gameObject.SetActive(true);//显示领取红点
                        // One-shot claim: the first click records the receipt, hides the red dot
                        // and sends an analytics event keyed by the claimed day. It then replaces
                        // all listeners with TextureItemClick, so later clicks open the picture.
                        textureItemGameObject.GetComponent<Button>().onClick.AddListener(delegate
                        {
                            node_eventDate.Find("node_receive").gameObject.SetActive(false);//隐藏领取红点
                            GlobalControl.Instance.ReceiveCurrentDateFreeTextureItem(currentDate);//领取
                            textureItemGameObject.GetComponent<Button>().onClick.RemoveAllListeners();
                            textureItemGameObject.GetComponent<Button>().onClick.AddListener(TextureItemClick);
                            GlobalControl.Instance.UMEvent("free_amount", currentDate.ToShortDateString());
                        });
                    }
                    else//已经领取
                    {
                        textureItemGameObject.GetComponent<Button>().onClick.AddListener(TextureItemClick);
                    }
                }
                else//免费，但还未到领取时间
                {
                    // Reached only when currentDate is an earlier day, because isCurrentDateFree
                    // already requires currentDate <= now. The day is shown as month.day, so month
                    // 7, day 3 gives "7.3".
                    GameObject node_date = node_eventDate.Find("node_date").gameObject;
                    node_date.SetActive(true);
                    node_date.GetComponentInChildren<Text>().text = currentDate.ToString("M.d");
                    textureItemGameObject.GetComponent<Button>().onClick.AddListener(TextureItemClick);
                }
            }
            else//不是免费图片
            {
                // Covers every item whose day has not yet arrived and every item outside the event
                // window. The date gets a lock and no click listener is added, so the cell cannot
                // be opened from here.
                GameObject go = node_eventDate.Find("node_date").gameObject;
                go.SetActive(true);
                go.GetComponentInChildren<Text>().text = currentDate.ToString("M.d");
                go.transform.Find("node_lock").gameObject.SetActive(true);
            }
            if (textureItemShowCoroutine != null)
            {
                GlobalControl.Instance.StopCoroutine(textureItemShowCoroutine);
                textureItemShowCoroutine = null;
            }
            textureItemShowCoroutine = GlobalControl.Instance.StartCoroutine(TextureItemShowIEnumerator(false));
        }

        /// <summary>
        /// Activity cells are spawned from the pool, so they are released the same way as normal
        /// album cells.
        /// </summary>
        public void ActivityAlbumTextureItemHide()
        {
            TextureItemHide();
        }

        /// <summary>
        /// Same flow as the normal album show, but with the 480 featured size and middle-left
        /// anchors, and without touching the new badge.
        /// </summary>
        public void FeaturedAlbumTextureItemShow(Transform featuredAlbumParent)
        {
            if (isTextureItemShow || textureItemGameObject != null)
                return;

            isTextureItemShow = true;
            textureItemGameObject = GlobalControl.Instance.Spawn("SelectionPrefabs/item_Texture", featuredAlbumParent);
            (textureItemGameObject.transform as RectTransform).sizeDelta = new Vector2(featuredAlbumSize, featuredAlbumSize);
            (textureItemGameObject.transform as RectTransform).anchorMin = featuredAlbumAnchors;
            (textureItemGameObject.transform as RectTransform).anchorMax = featuredAlbumAnchors;
            (textureItemGameObject.transform as RectTransform).anchoredPosition = FeaturedAlbumAnchoredPosition;
            textureItemGameObject.GetComponent<Button>().onClick.AddListener(TextureItemClick);
            if (!GlobalControl.Instance.IsFirstDay() && isLock && !GlobalControl.UnlockedImages.Contains(textureInfoName) && !GlobalControl.TempUnlockedImages.Contains(textureInfoName))
            {
                textureItemGameObject.transform.Find("node_lock").gameObject.SetActive(true);
            }
            if (textureItemShowCoroutine != null)
            {
                GlobalControl.Instance.StopCoroutine(textureItemShowCoroutine);
                textureItemShowCoroutine = null;
            }
            textureItemShowCoroutine = GlobalControl.Instance.StartCoroutine(TextureItemShowIEnumerator(false));
        }

        /// <summary>
        /// Places a normal-sized cell at AnchoredPosition_ShowAlone under the given parent. It
        /// matches NormalAlbumTextureItemShow with isShowAlone, except that the new badge is not
        /// touched.
        /// </summary>
        public void AlonePanelToShow(Transform parent)
        {
            if (isTextureItemShow)
                return;

            if (textureItemGameObject != null)
                return;
            isTextureItemShow = true;
            textureItemGameObject = GlobalControl.Instance.Spawn("SelectionPrefabs/item_Texture", parent);
            (textureItemGameObject.transform as RectTransform).sizeDelta = new Vector2(normalAlbumSize, normalAlbumSize);
            (textureItemGameObject.transform as RectTransform).anchorMin = normalAlbumAnchors;
            (textureItemGameObject.transform as RectTransform).anchorMax = normalAlbumAnchors;
            (textureItemGameObject.transform as RectTransform).anchoredPosition = AnchoredPosition_ShowAlone;
            if (!GlobalControl.Instance.IsFirstDay() && isLock && !GlobalControl.UnlockedImages.Contains(textureInfoName) && !GlobalControl.TempUnlockedImages.Contains(textureInfoName))
            {
                textureItemGameObject.transform.Find("node_lock").gameObject.SetActive(true);
            }
            textureItemGameObject.GetComponent<Button>().onClick.AddListener(TextureItemClick);
            if (textureItemShowCoroutine != null)
            {
                GlobalControl.Instance.StopCoroutine(textureItemShowCoroutine);
                textureItemShowCoroutine = null;
            }
            textureItemShowCoroutine = GlobalControl.Instance.StartCoroutine(TextureItemShowIEnumerator(false));
        }

        /// <summary>
        /// Historical list variant: clicks go to HistoricalTextureItemClick and the coroutine runs
        /// with the progress display. The lock overlay is also skipped when isCurrentDateFree is
        /// set.
        /// </summary>
        public void HistoricalTextureItemShow(Transform parent)
        {
            if (isTextureItemShow || textureItemGameObject != null)
                return;

            isTextureItemShow = true;
            textureItemGameObject = GlobalControl.Instance.Spawn("SelectionPrefabs/item_Texture", parent);
            (textureItemGameObject.transform as RectTransform).sizeDelta = new Vector2(historicalSize, historicalSize);
            (textureItemGameObject.transform as RectTransform).anchorMin = historicalAnchors;
            (textureItemGameObject.transform as RectTransform).anchorMax = historicalAnchors;
            (textureItemGameObject.transform as RectTransform).anchoredPosition = HistoricalAnchoredPosition;
            textureItemGameObject.GetComponent<Button>().onClick.AddListener(HistoricalTextureItemClick);
            if (!GlobalControl.Instance.IsFirstDay() && isLock && !GlobalControl.UnlockedImages.Contains(textureInfoName) && !GlobalControl.TempUnlockedImages.Contains(textureInfoName) && !isCurrentDateFree)
            {
                textureItemGameObject.transform.Find("node_lock").gameObject.SetActive(true);
            }
            if (textureItemShowCoroutine != null)
            {
                GlobalControl.Instance.StopCoroutine(textureItemShowCoroutine);
                textureItemShowCoroutine = null;
            }
            textureItemShowCoroutine = GlobalControl.Instance.StartCoroutine(TextureItemShowIEnumerator(true));
        }

        /// <summary>
        /// Drops the in-memory history and clears the coloring in the cached picture. Both click
        /// handlers need HistoricalObj and isHistoricalColoringLoaded, so clicks do nothing until
        /// the item is hidden and shown again, which builds a fresh history.
        /// </summary>
        public void DeleteHistoricalObject()
        {
            HistoricalObj = null;
            if (textureInfo != null)
                textureInfo.ClearHistoricalColored();
            isHistoricalColoringLoaded = false;
            isCompleted = false;
        }

        /// <summary>
        /// Requires HistoricalObj to be non-null. It resets the history and clears the coloring in
        /// the cached TextureInfo, but keeps the cache, so the next PlayGame skips the load.
        /// </summary>
        public void Replay()
        {
            HistoricalObj.Replay();
            if (textureInfo != null)
                textureInfo.ClearHistoricalColored();
        }

        /// <summary>
        /// Order matters here. An unpurchased theme is offered for sale before anything else, even
        /// while the item is still loading or locked. After that, clicks are ignored until the line
        /// draft, the history object and the coloring are all loaded.
        /// </summary>
        private void TextureItemClick()
        {
            if (ThisTheme != null && !ThisTheme.IsPurchased())
            {
                GlobalControl.Instance.GetTipsPanel().ShowWhetherToBuyThemes(ThisTheme);
                return;
            }
            if (isLineDarftLoaded && HistoricalObj != null && isHistoricalColoringLoaded)
            {
                // The lock is read from the overlay, not recomputed, so an overlay hidden by
                // completion, UnlockItem or FakeUnlock counts as unlocked.
                if (!GlobalControl.Instance.IsFirstDay() && textureItemGameObject.transform.Find("node_lock").gameObject.activeSelf)
                {
                    GlobalControl.Instance.InitRewardVideo();//初始化激励视频
                    GlobalControl.Instance.SetUseUnlockTextureItem(this);//设置是哪张图点了解锁按钮
                    if (Application.platform == RuntimePlatform.WindowsEditor)//编辑器内直接解锁
                    {
                        GlobalControl.Instance.UnlockItem();
                    }
                    else//观看激励视频解锁
                    {
                        GlobalControl.Instance.ShowRewardVideo(ShowRewardVideoEventsName.UnLockTextureItem);
                    }
                }
                else
                {
                    // A completed picture opens the completed panel instead of the coloring
                    // screen.
                    if (isCompleted)
                    {
                        ShowCompletedPanel();//显示完成页
                    }
                    else
                    {
                        PlayGame();
                    }
                }
            }
        }

        /// <summary>
        /// Uses the same load and lock checks as TextureItemClick but skips the theme purchase
        /// check. An unlocked click passes the displayed line draft and coloring textures to the
        /// HistoricalTextureItemClick event instead of opening the picture directly.
        /// </summary>
        private void HistoricalTextureItemClick()
        {
            if (isLineDarftLoaded && HistoricalObj != null && isHistoricalColoringLoaded)
            {
                if (!GlobalControl.Instance.IsFirstDay() && textureItemGameObject.transform.Find("node_lock").gameObject.activeSelf)
                {
                    GlobalControl.Instance.InitRewardVideo();//初始化激励视频
                    GlobalControl.Instance.SetUseUnlockTextureItem(this);//设置是哪张图点了解锁按钮
                    if (Application.platform == RuntimePlatform.WindowsEditor)//编辑器内直接解锁
                    {
                        GlobalControl.Instance.UnlockItem();
                    }
                    else//观看激励视频解锁
                    {
                        GlobalControl.Instance.ShowRewardVideo(ShowRewardVideoEventsName.UnLockTextureItem);
                    }
                }
                else
                {
                    // The explicit casts let a null texture through as null, while a RawImage
                    // holding a texture that is not a Texture2D would throw InvalidCastException.
                    Texture2D lineDraftTexture =
                        (Texture2D) textureItemGameObject.transform.Find("mask/rawImg_lineDraft").GetComponent<RawImage>()
                            .texture;
                    Texture2D historicalColoringTexture =
                        (Texture2D) textureItemGameObject.transform.Find("mask/rawImg_historicalColoring")
                            .GetComponent<RawImage>().texture;
                    GlobalControl.Instance.SendEvent(MethodName.HistoricalTextureItemClick, this, lineDraftTexture,
                        historicalColoringTexture);
                }
            }
        }

        /// <summary>
        /// 完成图片
        /// </summary>
        public void ShowCompletedPanel()
        {
            //如果已经load完textureinfo，直接发送消息通知界面显示完成界面
            if (textureInfo != null)
            {
                GlobalControl.Instance.SendEvent(MethodName.ShowCompletedPanel, this);//发送消息，通知完成界面加载完成
            }
            else//reload文件
            {
                // The loading path depends on the picture type. The standard type tries a local
                // Json resource with a remote zip as the other source, and colorful loads remote
                // Json plus a recolor PNG. Pure vector loads remote Json, an SVG zip and a recolor
                // PNG, then builds TextureInfo directly. If the item was hidden meanwhile the
                // result is discarded and no panel event is sent; errors are only logged.
                if (!isPureVector)//不是纯矢量图
                {
                    if (!isColorful)
                    {
                        string path_locaJson = string.Format("Album/{0}/Json/{1}", textureInfoFolderName, textureInfoName);
                        string path_serverJson = string.Format("https://coloring-assets.example/V2/TextureInfoFolder_v4/{0}/Json/{1}.zip", textureInfoFolderName, textureInfoName);
                        GlobalControl.Instance.LoadTextureInfo(path_locaJson, path_serverJson,
                            (error, textureinfoJson) =>
                            {
                                if (!string.IsNullOrEmpty(error))
                                    Debug.LogError(error);
                                else
                                {
                                    if (textureItemGameObject == null)
                                        return;
                                    textureInfo = GlobalControl.Instance.ParseTextureInfo(textureinfoJson);
                                    GlobalControl.Instance.SendEvent(MethodName.ShowCompletedPanel, this);//发送消息，通知完成界面加载完成
                                }
                            }
                        );
                    }
                    else
                    {
                        string path_serverJson = string.Format("https://coloring-assets.example/V2/TextureInfoFolder_v4/{0}/Json/{1}.zip", textureInfoFolderName, textureInfoName);
                        string path_serverRecolorPng = string.Format("https://coloring-assets.example/V2/TextureInfoFolder_v4/{0}/Recolor/{1}.png", textureInfoFolderName, textureInfoName);
                        GlobalControl.Instance.LoadColorfulTextureInfo(path_serverJson, path_serverRecolorPng,
                            (error, json, colorfulPng) =>
                            {
                                if (!string.IsNullOrEmpty(error))
                                    Debug.LogError(error);
                                else
                                {
                                    if (textureItemGameObject == null)
                                        return;
                                    textureInfo = GlobalControl.Instance.ParseTextureInfo(json);
                                    textureInfo.SetColorfulPng(colorfulPng);
                                    textureInfo.SetIsColorful(true);
                                    GlobalControl.Instance.SendEvent(MethodName.ShowCompletedPanel, this);//发送消息，通知完成界面加载完成
                                }
                            }
                        );
                    }

                }
                else//是纯矢量图
                {
                    string path_serverJson = string.Format("https://coloring-assets.example/V2/TextureInfoFolder_v4/{0}/Json/{1}.zip", textureInfoFolderName, textureInfoName);
                    string path_serverSvg = string.Format("https://coloring-assets.example/V2/TextureInfoFolder_v4/{0}/SVG/{1}.zip", textureInfoFolderName, textureInfoName);
                    string path_serverRecolorPng = string.Format("https://coloring-assets.example/V2/TextureInfoFolder_v4/{0}/Recolor/{1}.png", textureInfoFolderName, textureInfoName);
                    GlobalControl.Instance.LoadPureVectorTextureInfo(path_serverJson, path_serverSvg, path_serverRecolorPng, (error, json, svgtext, recolorPng) =>
                    {
                        if (!string.IsNullOrEmpty(error))
                            Debug.LogError(error);
                        else
                        {
                            if (textureItemGameObject == null)
                                return;
                            textureInfo = new TextureInfo(textureInfoName, json, svgtext, recolorPng, true);
                            GlobalControl.Instance.SendEvent(MethodName.ShowCompletedPanel, this);//发送消息，通知完成界面加载完成
                        }
                    });
                }
            }
        }

        /// <summary>
        /// 进入填色
        /// </summary>
        public void PlayGame()
        {
            // The analytics event is sent before the history check, so it fires even when play
            // does not start.
            GlobalControl.Instance.UMEvent("picture", new Dictionary<string, string>
            {
                {"picture_playGame", textureInfoName }
            });
            // HistoricalObj is set by the show coroutine and cleared by DeleteHistoricalObject;
            // without it play is refused before the loading panel appears.
            if (HistoricalObj == null)
            {
                Debug.LogError("historical object is null.");
                return;
            }

            // From here on, every path either sends PlayGame or hides the loading panel again on a
            // load error, so the panel is not left showing.
            GlobalControl.Instance.GetLoadingPanel().ShowLoading();

            if (textureInfo != null)
            {
                GlobalControl.Instance.SendEvent(MethodName.PlayGame, this);
                return;
            }

            // Same three loading paths as ShowCompletedPanel, but these callbacks do not test
            // textureItemGameObject, so a picture hidden during loading is still cached and still
            // started.
            if (!isPureVector)
            {
                if (!isColorful)
                {
                    string path_localJson = string.Format("Album/{0}/Json/{1}", textureInfoFolderName, textureInfoName);
                    string path_serverJson = string.Format("https://coloring-assets.example/V2/TextureInfoFolder_v4/{0}/Json/{1}.zip", textureInfoFolderName, textureInfoName);
                    Debug.Log(path_serverJson);
                    GlobalControl.Instance.LoadTextureInfo(path_localJson, path_serverJson, (error, textureinfoJson) =>
                    {
                        if (!string.IsNullOrEmpty(error))
                        {
                            Debug.LogError(error);
                            GlobalControl.Instance.GetLoadingPanel().HideLoading();
                        }
                        else
                        {
                            textureInfo = GlobalControl.Instance.ParseTextureInfo(textureinfoJson);
                            GlobalControl.Instance.SendEvent(MethodName.PlayGame, this);
                        }
                    });
                }
                else
                {
                    string path_serverJson = string.Format("https://coloring-assets.example/V2/TextureInfoFolder_v4/{0}/Json/{1}.zip", textureInfoFolderName, textureInfoName);
                    string path_serverRecolorPng = string.Format("https://coloring-assets.example/V2/TextureInfoFolder_v4/{0}/Recolor/{1}.png", textureInfoFolderName, textureInfoName);
                    GlobalControl.Instance.LoadColorfulTextureInfo(path_serverJson, path_serverRecolorPng, (error, json, colorfulPng) =>
                    {
                        if (!string.IsNullOrEmpty(error))
                        {
                            Debug.LogError(error);
                            GlobalControl.Instance.GetLoadingPanel().HideLoading();
                        }
                        else
                        {
                            textureInfo = GlobalControl.Instance.ParseTextureInfo(json);
                            textureInfo.SetColorfulPng(colorfulPng);
                            textureInfo.SetIsColorful(true);
                            GlobalControl.Instance.SendEvent(MethodName.PlayGame, this);
                        }
                    });
                }
            }
            else
            {
                string path_serverJson = string.Format("https://coloring-assets.example/V2/TextureInfoFolder_v4/{0}/Json/{1}.zip", textureInfoFolderName, textureInfoName);
                string path_serverSvg = string.Format("https://coloring-assets.example/V2/TextureInfoFolder_v4/{0}/SVG/{1}.zip", textureInfoFolderName, textureInfoName);
                string path_serverRecolorPng = string.Format("https://coloring-assets.example/V2/TextureInfoFolder_v4/{0}/Recolor/{1}.png", textureInfoFolderName, textureInfoName);
                GlobalControl.Instance.LoadPureVectorTextureInfo(path_serverJson, path_serverSvg, path_serverRecolorPng, (error, json, svgtext, recolorPng) =>
                {
                    if (!string.IsNullOrEmpty(error))
                    {
                        Debug.LogError(textureInfoName + "," + error);
                        GlobalControl.Instance.GetLoadingPanel().HideLoading();
                    }
                    else
                    {
                        textureInfo = new TextureInfo(textureInfoName, json, svgtext, recolorPng, true);
                        GlobalControl.Instance.SendEvent(MethodName.PlayGame, this);
                    }
                });
            }
        }

        /// <summary>
        /// First-day users and listed pictures are unlocked regardless of isLock. Otherwise a bound
        /// item reports its overlay, which the show coroutine hides for completed pictures, while
        /// an unbound item reports locked. Example: a lockable, unlisted, completed picture that is
        /// shown returns false, and the same picture while hidden returns true.
        /// </summary>
        public bool GetIsLock()
        {
            if (!GlobalControl.Instance.IsFirstDay())
            {
                if (isLock && !GlobalControl.UnlockedImages.Contains(textureInfoName) && !GlobalControl.TempUnlockedImages.Contains(textureInfoName))
                {
                    if (textureItemGameObject != null)
                    {
                        return textureItemGameObject.transform.Find("node_lock").gameObject.activeSelf;
                    }
                    return true;
                }
                else
                    return false;
            }
            else
                return false;
        }

        /// <summary>
        /// 解锁textureitem
        /// </summary>
        public override void UnlockItem()
        {
            // Reads the list, appends the name and assigns the list back through the
            // UnlockedImages setter. List.Add appends even when the name is already present;
            // Contains finds it either way.
            List<string> unlockedImages = GlobalControl.UnlockedImages;
            unlockedImages.Add(textureInfoName);
            GlobalControl.UnlockedImages = unlockedImages;
            if (textureItemGameObject != null)
            {
                // Hides the overlay at once, because the click handlers and GetIsLock read the
                // overlay rather than the lists.
                textureItemGameObject.transform.Find("node_lock").gameObject.SetActive(false);
            }
            GlobalControl.Instance.UMEvent("picture", new Dictionary<string, string>
            {
                {"picture_clear", textureInfoName }
            });
        }

        /// <summary>
        /// 临时解锁图片
        /// </summary>
        public override void FakeUnlock()
        {
            // Temporary counterpart of UnlockItem. The name is added to TempUnlockedImages in
            // place, with no setter call, and every lock check here that consults the lists
            // honours it.
            GlobalControl.TempUnlockedImages.Add(textureInfoName);
            if (textureItemGameObject != null)
            {
                textureItemGameObject.transform.Find("node_lock").gameObject.SetActive(false);
            }
            GlobalControl.Instance.UMEvent("picture", new Dictionary<string, string>
            {
                {"picture_unclear", textureInfoName }
            });
        }
    }
}
