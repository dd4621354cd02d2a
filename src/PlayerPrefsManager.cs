/*
 * Persists the player's counters and one-time flags in Unity PlayerPrefs, one key per value, with
 * the {0} templates below filled by string.Format with a name or a date range. Several values are
 * stored as comma-separated strings that begin with DateTime.Now.ToString(), so a getter can
 * compare the saved calendar day (yyyyMMdd) with today and reset or refill the value on a new day.
 * Many getters write a default when no key exists, so a read can also change stored state. The
 * Update methods call the getter before the setter, so any daily refill is applied before the
 * delta is added.
 */
using LitJson;
using System;
using UnityEngine;

namespace DigitalColoring
{
    public class PlayerPrefsManager : BaseManager
    {
        /// <summary>
        /// Holds the local time of the first call to GetApplicationFirstLaunchDate; it is written
        /// once and never overwritten here.
        /// </summary>
        private const string applicationFirstLaunchDateKey = "ApplicationFirstLaunchDate";
        private const string lastClearCacheDateKey = "LastClearCacheDate";
        /// <summary>
        /// Per-texture key where {0} is the texture info name, so each texture keeps its own
        /// first-seen date.
        /// </summary>
        private const string textureItemDateKey = "TextureItemDate_{0}";
        /// <summary>
        /// Stored as 'date,count' rather than a plain int, so GetNumberOfProps can tell whether the
        /// count was last written today.
        /// </summary>
        private const string numberOfPropsKey = "NumberOfProps";
        /// <summary>
        /// Also 'date,count'; the count only holds while the saved date is today.
        /// </summary>
        private const string addPropsCountKey = "AddPropsCountKey";
        private const string numberOfDiamondsKey = "NumberOfDiamonds";
        private const string addDiamondsCountKey = "AddDiamondsCountKey";
        /// <summary>
        /// The value has three comma-separated parts: time of the last sign-in, a bool written by
        /// Convert.ToString, and the streak day number.
        /// </summary>
        private const string signInDataKey = "SignInData";
        private const string themePurchasedKey = "ThemePurchased_{0}";
        /// <summary>
        /// {0} becomes 'start-end' built from ToShortDateString, so each event period gets its own
        /// flag; the text follows the current culture's short date format.
        /// </summary>
        private const string isActivityPuzzlesFirstDoneKey = "IsActivityPuzzlesFirstDone_{0}";
        /// <summary>
        /// The value uses the same three-part 'date,bool,index' layout as the sign-in data, kept
        /// separately for each event period.
        /// </summary>
        private const string activityPuzzlesDataKey = "ActivityPuzzlesData_{0}";
        /// <summary>
        /// {0} is a single day's short date string, giving one flag per calendar day.
        /// </summary>
        private const string activityAlbumDataKey = "ActivityAlbumData_{0}";
        private const string isTextureItemFirstDoneKey = "IsTextureItemFirstDoneKey_{0}";
        private const string isAlbumShowNewIconKey = "IsAlbumShowNewIcon_{0}";

        public PlayerPrefsManager(GlobalControl globalControl) : base(globalControl) { }

        /// <summary>
        /// The lifecycle hooks are empty; every method reads or writes PlayerPrefs directly when it
        /// is called.
        /// </summary>
        public override void Awake() { }

        public override void Start() { }

        public override void Update() { }

        /// <summary>
        /// 获取应用安装日期
        /// </summary>
        public DateTime GetApplicationFirstLaunchDate()
        {
            // The first call stamps the current local time; later calls return that stored value
            // unchanged.
            if (!PlayerPrefs.HasKey(applicationFirstLaunchDateKey))
            {
                PlayerPrefs.SetString(applicationFirstLaunchDateKey, DateTime.Now.ToString());
            }
            return Convert.ToDateTime(PlayerPrefs.GetString(applicationFirstLaunchDateKey));
        }

        /// <summary>
        /// 获取上一次清理缓存的日期
        /// </summary>
        public DateTime GetLastClearCacheDate()
        {
            if (!PlayerPrefs.HasKey(lastClearCacheDateKey))
            {
                // The default is one day before now rather than now, so the first check ever made
                // already sees the last clean as a day old.
                PlayerPrefs.SetString(lastClearCacheDateKey, DateTime.Now.AddDays(-1).ToString());
            }
            return Convert.ToDateTime(PlayerPrefs.GetString(lastClearCacheDateKey));
        }

        /// <summary>
        /// 设置上一次清理缓存的日期
        /// </summary>
        public void SetLastClearCacheDate(DateTime dateTime)
        {
            PlayerPrefs.SetString(lastClearCacheDateKey, dateTime.ToString());
        }

        /// <summary>
        /// 获取TextureItem开始解锁的日期
        /// </summary>
        public DateTime GetTextureItemDate(string textureInfoName)
        {
            // Example: name 'Cat' gives the key 'TextureItemDate_Cat'; the first call for that
            // name records now, and later calls return that same moment.
            string key = string.Format(textureItemDateKey, textureInfoName);
            if (!PlayerPrefs.HasKey(key))
            {
                PlayerPrefs.SetString(key, DateTime.Now.ToString());
            }
            return Convert.ToDateTime(PlayerPrefs.GetString(key));
        }

        /// <summary>
        /// 获取本地保存的道具数量
        /// </summary>
        public int GetNumberOfProps()
        {
            // With no saved value the player starts with 3 props, and the value is written at once
            // so the next call goes through the parsing branch.
            if (!PlayerPrefs.HasKey(numberOfPropsKey))
            {
                SetNumberOfProps(3);
                return 3;
            }
            else
            {
                // info[0] is the write time and info[1] the count, in the order SetNumberOfProps
                // writes them.
                string[] info = PlayerPrefs.GetString(numberOfPropsKey).Split(',');
                DateTime curTime = DateTime.Now;
                DateTime savedTime = DateTime.Parse(info[0]);
                int savedCount = int.Parse(info[1]);
                // Compares calendar days as yyyyMMdd strings, so only the date matters and not the
                // hour.
                if (!savedTime.ToString("yyyyMMdd").Equals(curTime.ToString("yyyyMMdd")))
                {
                    // On a new day the count is raised to at least 3 but never lowered: a saved 1
                    // becomes 3, a saved 5 stays 5. Writing it back stamps today, so the refill
                    // happens once per day.
                    savedCount = savedCount < 3 ? 3 : savedCount;
                    SetNumberOfProps(savedCount);
                    return savedCount;
                }
                return savedCount;
            }
        }

        /// <summary>
        /// 更新道具数量
        /// </summary>
        public int UpdateNumberOfProps(int value)
        {
            // The getter runs first so any new-day refill lands before the delta: a saved 1 from
            // yesterday plus value -1 gives 3 - 1 = 2. No lower bound is applied to the sum.
            int curCount = GetNumberOfProps() + value;
            SetNumberOfProps(curCount);
            return curCount;
        }

        /// <summary>
        /// 设置道具数量
        /// </summary>
        public void SetNumberOfProps(int numberOfProps)
        {
            // Every write stamps the current time, and that time is what the daily check in
            // GetNumberOfProps compares against.
            string data = DateTime.Now.ToString() + "," + numberOfProps;
            PlayerPrefs.SetString(numberOfPropsKey, data);
        }

        /// <summary>
        /// 获取每日广告可以获得的道具数量
        /// </summary>
        public int GetAddPropsCount()
        {
            // A missing key means nothing earned today, so 0 is returned and nothing is written.
            if (!PlayerPrefs.HasKey(addPropsCountKey))
            {
                return 0;
            }
            else
            {
                string[] info = PlayerPrefs.GetString(addPropsCountKey).Split(',');
                DateTime curTime = DateTime.Now;
                DateTime savedTime = DateTime.Parse(info[0]);
                // A count saved on an earlier day reads as 0; the old entry stays in storage until
                // SetAddPropsCount overwrites it.
                if (!savedTime.ToString("yyyyMMdd").Equals(curTime.ToString("yyyyMMdd")))
                {
                    return 0;
                }
                return int.Parse(info[1]);
            }
        }

        /// <summary>
        /// 设置每日广告可以获得的道具数量
        /// </summary>
        public void SetAddPropsCount(int count)
        {
            // The time stamp makes this count valid only for the current day, as GetAddPropsCount
            // reads it.
            string data = DateTime.Now.ToString() + "," + count;
            PlayerPrefs.SetString(addPropsCountKey, data);
        }

        /// <summary>
        /// 获取本地保存的类型数量
        /// </summary>
        public int GetNumberOfDiamonds()
        {
            // Unlike props, diamonds are a plain int with no date part; they start at 0 and get no
            // daily refill.
            if (!PlayerPrefs.HasKey(numberOfDiamondsKey))
            {
                SetNumberOfDiamonds(0);
            }
            return PlayerPrefs.GetInt(numberOfDiamondsKey);
        }

        /// <summary>
        /// 更新类型数量
        /// </summary>
        public int UpdateNumberOfDiamonds(int value)
        {
            // Same read-then-write pattern as props: 10 stored plus -3 stores and returns 7.
            int curCount = GetNumberOfDiamonds() + value;
            SetNumberOfDiamonds(curCount);
            return curCount;
        }

        /// <summary>
        /// 设置类型数量
        /// </summary>
        public void SetNumberOfDiamonds(int numberOfDiamonds)
        {
            PlayerPrefs.SetInt(numberOfDiamondsKey, numberOfDiamonds);
        }

        /// <summary>
        /// 获取每日广告可以获得的类型数量
        /// </summary>
        public int GetAddDiamondsCount()
        {
            // Same day-scoped rule as GetAddPropsCount, on its own key.
            if (!PlayerPrefs.HasKey(addDiamondsCountKey))
            {
                return 0;
            }
            else
            {
                string[] info = PlayerPrefs.GetString(addDiamondsCountKey).Split(',');
                DateTime curTime = DateTime.Now;
                DateTime savedTime = DateTime.Parse(info[0]);
                if (!savedTime.ToString("yyyyMMdd").Equals(curTime.ToString("yyyyMMdd")))
                {
                    return 0;
                }
                return int.Parse(info[1]);
            }
        }

        /// <summary>
        /// 设置每日广告可以获得的类型数量
        /// </summary>
        public void SetAddDiamondsCount(int count)
        {
            string data = DateTime.Now.ToString() + "," + count;
            PlayerPrefs.SetString(addDiamondsCountKey, data);
        }

        /// <summary>
        /// 获取签到数据
        /// </summary>
        private string GetSignInData()
        {
            if (!PlayerPrefs.HasKey(signInDataKey))
            {
                // Null when nothing has been saved yet, which IsSignIn treats as never signed in.
                return null;
            }
            return PlayerPrefs.GetString(signInDataKey);
        }

        /// <summary>
        /// 是否签到
        /// </summary>
        public bool IsSignIn(out int lastDay)
        {
            // lastDay receives the streak count to build on: 0 with no data or after a skipped
            // day, otherwise the stored day number.
            string signData = GetSignInData();
            if (string.IsNullOrEmpty(signData))
            {
                lastDay = 0;
                return false;
            }
            string[] info = signData.Split(',');
            DateTime curTime = DateTime.Now;
            DateTime savedTime = DateTime.Parse(info[0]);
            // Both sides use .Date, so the difference is counted in whole calendar days.
            TimeSpan deltaTime = curTime.Date - savedTime.Date;
            // Example: a sign-in yesterday with day 4 gives deltaTime.Days 1, so lastDay is 4 and
            // false is returned; a sign-in two days ago gives lastDay 0.
            if (!savedTime.ToString("yyyyMMdd").Equals(curTime.ToString("yyyyMMdd")))
            {
                // The gap is measured in calendar days, so a whole day missed resets the streak
                // whatever the hours of the two sign-ins.
                lastDay = deltaTime.Days > 1 ? 0 : int.Parse(info[2]);
                return false;
            }
            // Same day but a false flag: lastDay keeps the stored count and today counts as not
            // signed in.
            if (!Convert.ToBoolean(info[1]))
            {
                lastDay = int.Parse(info[2]);
                Debug.Log("qwe");
                return false;
            }
            // Already signed in today: returns true, with lastDay set to the day number already
            // counted.
            lastDay = int.Parse(info[2]);
            return true;
        }

        /// <summary>
        /// 签到
        /// </summary>
        public int SignIn()
        {
            // Only the out value of IsSignIn is used. The new day number is lastDay + 1: 0 after a
            // gap gives 1, and 4 from yesterday gives 5.
            IsSignIn(out int lastDay);
            // Writes the current time, true and the new day number, the three-part layout that
            // IsSignIn parses.
            string data = DateTime.Now.ToString() + "," + Convert.ToString(true) + "," + (lastDay + 1);
            PlayerPrefs.SetString(signInDataKey, data);
            return lastDay + 1;
        }

        /// <summary>
        /// 获取当前主题是否购买过
        /// </summary>
        public bool GetThemePurchased(string themeName)
        {
            string key = string.Format(themePurchasedKey, themeName);
            // A purchase is recorded by the key's presence alone; the stored int is never read.
            return PlayerPrefs.HasKey(key);
        }

        /// <summary>
        /// 设置当前主题为购买状态
        /// </summary>
        public void SetThemePurchased(string themeName)
        {
            string key = string.Format(themePurchasedKey, themeName);
            PlayerPrefs.SetInt(key, 1);
        }

        /// <summary>
        /// Returns true while the flag key for this event period is absent, that is until
        /// SetActivityPuzzleFirstDone has run with the same start and end dates.
        /// </summary>
        public bool IsActivityPuzzleFirstDone(System.DateTime eventStartDate, System.DateTime eventEndDate)
        {
            string key = string.Format(isActivityPuzzlesFirstDoneKey, string.Format("{0}-{1}", eventStartDate.ToShortDateString(), eventEndDate.ToShortDateString()));
            return !PlayerPrefs.HasKey(key);
        }

        public void SetActivityPuzzleFirstDone(System.DateTime eventStartDate, System.DateTime eventEndDate)
        {
            string key = string.Format(isActivityPuzzlesFirstDoneKey, string.Format("{0}-{1}", eventStartDate.ToShortDateString(), eventEndDate.ToShortDateString()));
            PlayerPrefs.SetInt(key, 1);
        }

        public bool IsReceivePuzzle(System.DateTime eventStartDate, System.DateTime eventEndDate, out int curIndex)
        {
            // curIndex is -1 when nothing has been received for this period; otherwise it is the
            // stored index, info[2].
            string key = string.Format(activityPuzzlesDataKey, string.Format("{0}-{1}", eventStartDate.ToShortDateString(), eventEndDate.ToShortDateString()));
            if (!PlayerPrefs.HasKey(key))
            {
                curIndex = -1;
                return false;
            }
            else
            {
                string[] info = PlayerPrefs.GetString(key).Split(',');
                DateTime curTime = DateTime.Now;
                DateTime savedTime = DateTime.Parse(info[0]);
                curIndex = int.Parse(info[2]);
                // An index of 3 or more counts as received whatever the date, so the daily check
                // no longer applies once the cap is reached.
                if (curIndex >= 3)
                {
                    return true;
                }
                // Below the cap, this returns true only if the last receipt was today and its flag
                // is true; a receipt on an earlier day allows another one today.
                if (!savedTime.ToString("yyyyMMdd").Equals(curTime.ToString("yyyyMMdd")) || !Convert.ToBoolean(info[1]))
                {
                    return false;
                }
                return true;
            }
        }

        public int ReceivePuzzle(System.DateTime eventStartDate, System.DateTime eventEndDate)
        {
            string key = string.Format(activityPuzzlesDataKey, string.Format("{0}-{1}", eventStartDate.ToShortDateString(), eventEndDate.ToShortDateString()));
            // IsReceivePuzzle is called only to read the current index; its return value is
            // ignored.
            IsReceivePuzzle(eventStartDate, eventEndDate, out int curIndex);
            // The index advances by one and is capped at 3: no data (-1) gives 0, 2 gives 3, and 3
            // stays 3.
            string data = DateTime.Now.ToString() + "," + Convert.ToString(true) + "," + Mathf.Min(curIndex + 1, 3);
            PlayerPrefs.SetString(key, data);
            return Mathf.Min(curIndex + 1, 3);
        }

        /// <summary>
        /// 是否领取过当日的图片
        /// </summary>
        public bool IsReceiveCurrentDateFreeTextureItem(DateTime date)
        {
            // The key's presence for that date's short date string is the whole record; the stored
            // value is never read.
            string key = string.Format(activityAlbumDataKey, date.ToShortDateString());
            return PlayerPrefs.HasKey(key);
        }

        /// <summary>
        /// 设置当日的图片领取状态
        /// </summary>
        public void ReceiveCurrentDateFreeTextureItem(DateTime date)
        {
            string key = string.Format(activityAlbumDataKey, date.ToShortDateString());
            PlayerPrefs.SetInt(key, 1);
        }

        public bool IsTextureItemFirstDone(string textureInfoName)
        {
            // Returns true while no flag exists for this texture name, until
            // SetTextureItemFirstDone writes one.
            string key = string.Format(isTextureItemFirstDoneKey, textureInfoName);
            return !PlayerPrefs.HasKey(key);
        }

        public void SetTextureItemFirstDone(string textureInfoName)
        {
            string key = string.Format(isTextureItemFirstDoneKey, textureInfoName);
            PlayerPrefs.SetInt(key, 1);
        }

        public bool IsAlbumShowNewIcon(string albumName)
        {
            // The first call for an album name returns true and writes the key in the same call,
            // so every later call returns false; asking the question is what clears the new state.
            string key = string.Format(isAlbumShowNewIconKey, albumName);
            if (!PlayerPrefs.HasKey(key))
            {
                PlayerPrefs.SetInt(key, 1);
                return true;
            }
            else
            {
                return false;
            }
        }
    }
}
