/*
 * Represents one theme of an album in the selection list and manages its on-screen card.
 * ThemeItemShow takes a card from GlobalControl's pool, fills in the theme name and a computed
 * participant count, and fetches the banner asynchronously, while ThemeItemHide returns the card.
 * SetThemePosition must run before showing, because the card is placed at ThemeAnchoredPosition.
 * The static showAlonePanel hook receives the item and its banner when the card is clicked. A
 * theme counts as purchased when its price is zero or less, or when GlobalControl holds a purchase
 * flag for it.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using LitJson;

namespace DigitalColoring
{
    //相册中的一个主题的封装
    public class ThemeItem
    {
        //定义static的方法逆向调用，打开ThemeAlonePanel,并显示图批
        public static Action<ThemeItem, Texture2D> showAlonePanel;

        /// <summary>
        /// The frame bounds are fixed: 540 is half of themeSizeW and 216 is half of themeSizeH
        /// rounded down, so the frame spans the card size centred on zero.
        /// </summary>
        public ThemeItem(string albumName, string albumFolderName, string themeName, string themeFolderName, string bannerName, int price, Transform themeParent)
        {
            this.albumName = albumName;
            this.albumFolderName = albumFolderName;
            this.themeName = themeName;
            this.themeFolderName = themeFolderName;
            this.bannerName = bannerName;
            this.price = price;
            this.themeParent = themeParent;

            //画框到窗口的MAX-MIN
            themerectXMin = -540f;
            themerectXMax = 540f;
            themerectYMin = -216f;
            themerectYMax = 216f;

            List_TextureInfoName = new List<string>();
            Dict_TextureItem = new Dictionary<string, TextureItem>();
        }

        public bool isImagesJsonLoaded = false;

        public readonly string albumName;
        public readonly string albumFolderName;
        public readonly string themeName;
        public readonly string themeFolderName;
        public readonly string bannerName;
        public readonly int price;
        public readonly Transform themeParent;

        public const int themeSizeW = 1080;
        public const int themeSizeH = 433;
        public const int themeSpacing = 20;
        public const int themePadding = 20;

        public readonly float themerectXMin;
        public readonly float themerectXMax;
        public readonly float themerectYMin;
        public readonly float themerectYMax;
        /// <summary>
        /// The constructor only creates these collections empty; nothing in this class fills them.
        /// </summary>
        public List<string> List_TextureInfoName { get; private set; }
        public Dictionary<string, TextureItem> Dict_TextureItem { get; private set; }
        public Vector2 ThemeAnchoredPosition { get; set; }
        public Vector3 ThemeLocalPosition { get; set; }


        /// <summary>
        /// (0, 1) is the parent's top-left corner, so ThemeAnchoredPosition is measured from there.
        /// </summary>
        public static readonly Vector2 themeanchors = new Vector2(0, 1);
        /// <summary>
        /// The flag and themeItemGameObject together make Show and Hide run once each per visible
        /// period.
        /// </summary>
        private bool isThemeItemShow = false;
        private GameObject themeItemGameObject;

        //参与活动人数假数据
        private float cardinality;
        private float increment0;
        private float increment1;
        private float increment2;
        private DateTime updateTime;
        /// <summary>
        /// The count is a base plus three per-minute growth rates: one for the first 72 hours, one
        /// for hours 72 to 168, and one beyond that. updateTime is the moment elapsed time is
        /// measured from. DateTime.Parse throws FormatException when the string is not a date.
        /// </summary>
        public void SetOnlineUserData(float cardinality, float increment0, float increment1, float increment2, string updateTime)
        {
            this.cardinality = cardinality;
            this.increment0 = increment0;
            this.increment1 = increment1;
            this.increment2 = increment2;
            this.updateTime = DateTime.Parse(updateTime);
        }

        //获取在线用户的虚假数据
        private int GetOnlineUser()
        {
            //获取虚拟线上用户的数据
            DateTime newUpdateTime = DateTime.Now;
            // Elapsed hours drive a piecewise linear count, and each increment is multiplied by 60
            // to turn a per-minute rate into a per-hour rate.
            TimeSpan intervalTimeSpan = newUpdateTime - updateTime;
            int onlineUser = 0;
            //3天72小时
            if (intervalTimeSpan.TotalHours <= 72)
            {
                onlineUser = Mathf.FloorToInt(cardinality + ((float)intervalTimeSpan.TotalHours * (increment0 * 60f)));
            }
            else if (intervalTimeSpan.TotalHours >= 72 && intervalTimeSpan.TotalHours <= 168)
            {
                // Example: cardinality 1000, increment0 0.5 and increment1 0.2 at 100 hours give
                // 1000 + 72×30 + 28×12 = 3496. At exactly 72 hours the first branch runs, and both
                // formulas agree there.
                onlineUser = Mathf.FloorToInt(cardinality + 72f * (increment0 * 60f) + ((float)(intervalTimeSpan.TotalHours - 72) * (increment1 * 60f)));
            }
            else if (intervalTimeSpan.TotalHours > 168)
            {
                // Past 168 hours the first two segments (72 and 96 hours) are added in full, and
                // only the remaining hours grow by increment2.
                onlineUser = Mathf.FloorToInt(cardinality + 72f * (increment0 * 60f) + 96f * (increment1 * 60f) + ((float)(intervalTimeSpan.TotalHours - 168) * (increment2 * 60f)));
            }

            return onlineUser;
        }







        /// <summary>
        /// 1.为当前的主题Item实例设置描点位置
        /// 2.预计算出位置移出本地坐标
        /// </summary>
        /// <param name="themeAnchoredPosition"></param>
        public void SetThemePosition(Vector2 themeAnchoredPosition, Vector3 themeLocalPosition)
        {
            // Only stores the values; a card that is already shown is not moved. ThemeItemShow
            // does not read ThemeLocalPosition.
            this.ThemeAnchoredPosition = themeAnchoredPosition;
            this.ThemeLocalPosition = themeLocalPosition;
        }

        /// <summary>
        /// 图批
        /// </summary>
        public void ThemeItemShow()
        {
            if (isThemeItemShow == true)
                return;

            //防止访问异步图，导致的锁死
            if (themeItemGameObject != null)
                return;


            // The flag is set before the async texture request, so a repeated call while loading
            // returns early.
            isThemeItemShow = true;

            // Size, anchors and position are set on every show because the card comes from a pool
            // and may carry values from an earlier use.
            themeItemGameObject = GlobalControl.Instance.Spawn("SelectionPrefabs/item_Theme", themeParent);
            (themeItemGameObject.transform as RectTransform).sizeDelta = new Vector2(themeSizeW, themeSizeH);
            (themeItemGameObject.transform as RectTransform).anchorMin = themeanchors;
            (themeItemGameObject.transform as RectTransform).anchorMax = themeanchors;


            (themeItemGameObject.transform as RectTransform).anchoredPosition = ThemeAnchoredPosition;


            themeItemGameObject.transform.Find("img_themeDescriptionBg/text_themeName").GetComponent<Text>().text = themeName;

            themeItemGameObject.transform.Find("img_themeDescriptionBg/node_onlineUser/Text").GetComponent<Text>().text = GetOnlineUser().ToString();



            string networkTextureAddress = string.Format("https://cdn.coloring.example/V2/TextureInfoFolder_v4/{0}/{1}/{2}.png", albumFolderName, themeFolderName, bannerName);
            // The callback can arrive after ThemeItemHide has cleared themeItemGameObject, and the
            // null check then drops the texture. A load error is only logged, and the banner is
            // left unset.
            GlobalControl.Instance.LoadTexture2D(string.Empty, networkTextureAddress, (string error, Texture2D texture2D) =>
            {
                if (string.IsNullOrEmpty(error))
                {
                    if (themeItemGameObject == null)
                        return;

                    GameObject go = themeItemGameObject.transform.Find("img_themeBanner").gameObject;
                    go.SetActive(true);
                    go.GetComponent<RawImage>().texture = texture2D;
                }
                else
                {
                    Debug.LogError(error);
                }
            });

            // A click runs ThemeItemClick, which passes this item to showAlonePanel.
            themeItemGameObject.GetComponent<Button>().onClick.AddListener(ThemeItemClick);
        }

        public void ThemeItemHide()
        {
            if (isThemeItemShow == false)
                return;

            if (themeItemGameObject == null)
                return;

            // ItemRecycling goes to the card's components before it returns to the pool.
            // SendMessage with default options logs an error if no component has that method.
            themeItemGameObject.SendMessage("ItemRecycling");
            GlobalControl.Instance.UnSpawn(themeItemGameObject);
            // Clearing the reference lets ThemeItemShow run again and makes pending banner
            // callbacks return early.
            themeItemGameObject = null;

            isThemeItemShow = false;
        }

        private void ThemeItemClick()
        {
            // The texture is read from the card's RawImage, so it is whatever the async load had
            // assigned by the time of the click.
            if (showAlonePanel != null)
                showAlonePanel(this, themeItemGameObject.transform.Find("img_themeBanner").GetComponent<RawImage>().texture as Texture2D);

            // Records the click as an analytics event under subject_click, carrying the theme
            // name.
            GlobalControl.Instance.UMEvent("subject", new Dictionary<string, string>() { { "subject_click", themeName } });

        }

        public bool IsPurchased()
        {
            // Free themes (price zero or negative) count as purchased without consulting saved
            // state.
            return price <= 0 || GlobalControl.Instance.GetThemePurchased(themeName);
        }
    }
}
