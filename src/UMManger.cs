/*
 * Wraps the Analytics SDK. Awake starts it with an app key and a channel name, and the UMEvent
 * overloads forward count events, either alone, with one value, or with key-value attributes. The
 * string constants are event or attribute ids for callers to pass in.
 */
using System.Collections.Generic;
using UnityEngine;
using Umeng;

namespace DigitalColoring
{
    public class UMManger : BaseManager
    {
        public UMManger(GlobalControl globalControl) : base(globalControl)
        { }

        public const string item = "item";
        public const string Sign = "Sign";
        public const string puzzle_amount = "puzzle_amount";//完成的作品数量
        public const string free_amount = "free_amount";//免费的作品数量
        public const string subject = "subject"; //科目
        public const string class_id = "class_id";//作品ID
        public const string Diamonds = "Diamonds";//钻石
        public const string video = "video";//视频数
        public const string point_amount = "point_amount"; //章节
        public const string banner_click = "banner_click";//banner点击
        public const string picture = "picture";//样本

        public override void Awake()
        {
            base.Awake();
            // Analytics must be started here before any UMEvent call; the channel string comes
            // from GetChannel.
            if (Application.identifier.Contains("caltevel"))
            {
                Debug.Log("caltevel");
                Analytics.StartWithAppKeyAndChannelId("YOUR_UMENG_APP_KEY", GetChannel());
            }
            else
            {
                Analytics.StartWithAppKeyAndChannelId("YOUR_UMENG_APP_KEY", GetChannel());
            }
        }

        public override void Start()
        {
            base.Start();
        }

        public override void Update()
        {
            base.Update();
        }


        public string GetChannel()
        {
            string channelName = string.Empty;
            if (Application.platform == RuntimePlatform.Android)
            {
                AndroidJavaClass jc = new AndroidJavaClass("android.os.Build");
                // On Android, the channel is "Google" when the bundle identifier contains
                // "haiwai"; otherwise it is the lowercased device brand from
                // android.os.Build.BRAND.
                channelName = Application.identifier.Contains("haiwai") ? "Google" : jc.GetStatic<string>("BRAND").ToLower();
            }
            else if (Application.platform == RuntimePlatform.IPhonePlayer)
            {
                // Devices are told apart by aspect ratio alone, and height/width below 1.5 counts
                // as iPad. A screen 2048 high by 1536 wide gives 1.33 (iPad); one 2532 high by
                // 1170 wide gives 2.16 (iPhone).
                if ((float)Screen.height / Screen.width < 1.5f)
                {
                    channelName = "iPad";
                }
                else
                {
                    channelName = "iPhone";
                }
            }
            // On other platforms, such as the editor, the channel is an empty string.
            return channelName;
        }

        /// <summary>
        ///  计数事件：通过计数事件可以统计某一事件发生次数，如按钮点击，道具？购买等等。
        /// </summary>
        public void UMEvent(string eventId)
        {
            Analytics.Event(eventId);
        }
        public void UMEvent(string eventId, string value)
        {
            Analytics.Event(eventId, value);
        }
        /// <summary>
        /// 带属性的计数事件：与（1）类似，统计某一事件发生次数，计数事件可以附属多个KV对，后台可进入观察相关事件
        /// </summary>
        public void UMEvent(string eventId, Dictionary<string, string> keyValuePairs)
        {
            Analytics.Event(eventId, keyValuePairs);
        }
    }
}
