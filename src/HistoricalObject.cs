/*
 * Per-picture save record for coloring: the album and texture info it belongs to, the progress
 * text, remaining hints, a list of colored entries, lock, vector and colorful flags, and the last
 * save time. Every property has a private setter, so state changes only through the Set methods,
 * UpdateStorageTime and Replay. The parameterless constructor leaves every property at its
 * default, including a null List_HistoricalColoring and zero prompts.
 */
using System;
using System.Collections.Generic;

namespace DigitalColoring
{
    /// <summary>
    /// 记录着色显示过的图片信息和着色进度
    /// 存储于localdata/coloringrawdata文件夹下的[textureinfoname]里，不使用压缩后的common_localdata
    /// </summary>
    public class HistoricalObject
    {

        public HistoricalObject() { }
        public HistoricalObject(string albumName, string textureInfoName, string textureInfoFolderName, bool isLock, bool isPureVector, bool isColorful)
        {
            AlbumName = albumName;
            TextureInfoName = textureInfoName;
            TextureInfoFolderName = textureInfoFolderName;
            // New records start with three hints; SetNumberOfPrompts later clamps any negative
            // count to zero.
            NumberOfPrompts = 3;
            List_HistoricalColoring = new List<int>();
            IsLock = isLock;
            IsPureVector = isPureVector;
            IsColorful = isColorful;
        }

        /// <summary>
        /// 图集名称
        /// </summary>
        public string AlbumName
        {
            get; private set;
        }

        /// <summary>
        /// 图片信息名称
        /// </summary>
        public string TextureInfoName
        {
            get; private set;
        }

        /// <summary>
        /// 图集所在的文件名
        /// </summary>
        public string TextureInfoFolderName
        {
            get; private set;
        }

        /// <summary>
        /// 图片信息中色块着色进度
        /// </summary>
        public string ColoringProgress
        {
            // Holds percentage text such as "0%" or "100%". It stays null until
            // SetColoringProgress or Replay sets it, and IsCompleted treats null as not complete.
            get; private set;
        }

        /// <summary>
        /// 剩余提示次数，不使用则不会发生变化，减少此值会对提示次数有影响
        /// </summary>
        public int NumberOfPrompts { get; private set; }

        /// <summary>
        /// 最后一次着色存储的时间
        /// </summary>
        public string StorageTime
        {
            get; private set;
        }

        /// <summary>
        /// 记录着色过的内容
        /// </summary>
        public List<int> List_HistoricalColoring
        {
            get; private set;
        }

        /// <summary>
        /// 图片是否上锁
        /// </summary>
        public bool IsLock
        {
            get; private set;
        }

        /// <summary>
        /// 图片是否绘制成矢量图形
        /// </summary>
        public bool IsPureVector
        {
            get; private set;
        }

        /// <summary>
        /// 图片着色是否随机
        /// </summary>
        public bool IsColorful
        {
            get; private set;
        }

        /// <summary>
        /// 设置着色进度
        /// </summary>
        /// <param name="value"></param>
        public void SetColoringProgress(string value)
        {
            ColoringProgress = value;
        }

        /// <summary>
        /// 设置新提示次数
        /// </summary>
        /// <param name="number"></param>
        public void SetNumberOfPrompts(int number)
        {
            NumberOfPrompts = number < 0 ? 0 : number;
        }

        /// <summary>
        /// 更新此配置文件存储的时间
        /// </summary>
        public void UpdateStorageTime()
        {
            // Stored as DateTime.Now.ToString(), so the text is in local time and uses the current
            // culture's date format.
            StorageTime = DateTime.Now.ToString();
        }

        /// <summary>
        /// 设置是否是矢量图形
        /// </summary>
        /// <param name="isPureVector"></param>
        public void SetIsPureVector(bool isPureVector)
        {
            IsPureVector = isPureVector;
        }

        /// <summary>
        /// 设置是否是随机色块
        /// </summary>
        /// <param name="isColorful"></param>
        public void SetIsColorful(bool isColorful)
        {
            IsColorful = isColorful;
        }

        /// <summary>
        /// 图片着色完成与否
        /// </summary>
        /// <returns></returns>
        public bool IsCompleted()
        {
            // Completion is an exact text match: only "100%" counts, so "100.0%" or "100 %" would
            // not.
            return !string.IsNullOrEmpty(ColoringProgress) && ColoringProgress.Equals("100%");
        }

        /// <summary>
        /// 重玩一次
        /// </summary>
        public void Replay()
        {
            // Replaces the history list with a new empty one instead of clearing it, so a
            // reference to the old list held elsewhere keeps its entries. Hints, flags and storage
            // time are left unchanged.
            List_HistoricalColoring = new List<int>();// 清除着色历史 
            ColoringProgress = "0%";
        }
    }

}
