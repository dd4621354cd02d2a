/*
 * Picks one language from the Localization CSV table when constructed and answers every text
 * lookup in that language. The language starts as "zh-CN" and is replaced by the device locale on
 * Android. If the table has no such key, it falls back to "en-US".
 */
using UnityEngine;
using DigitalColoring;

namespace DigitalColoring
{
    public class LocalizationManager : BaseManager
    {
        //语言
        private readonly string systemLanguage = "zh-CN";

        private readonly CsvTable csvTable;

        public LocalizationManager(GlobalControl globalControl)
            : base(globalControl)
        {
            csvTable = CsvTable.CreateCsvTable("Localization", Resources.Load<TextAsset>("Localization/Localization"));

            //获取android设备语言
            if (Application.platform == RuntimePlatform.Android)
            {
                AndroidJavaClass androidJavaClass = new AndroidJavaClass("java.util.Locale");
                AndroidJavaObject androidJavaObject = androidJavaClass.CallStatic<AndroidJavaObject>("getDefault");

                // Joins the Java locale's language and country with "-", so "en" and "US" give
                // "en-US", the form the table keys are checked against below.
                systemLanguage = androidJavaObject.Call<string>("getLanguage") + "-" + androidJavaObject.Call<string>("getCountry");

                Debug.Log(systemLanguage);
            }

            //检测是否有这种语言
            if (!csvTable.AllKeys.Contains(systemLanguage))
            {
                systemLanguage = "en-US";
                Debug.Log("没有查找到对应语言设为默认中文");
            }
        }

        public override void Awake()
        {

        }

        // Start is called before the first frame update
        public override void Start()
        {
         
        }

        public override void Update()
        {
           
        }

        /// <summary>
        /// 获取本地化的内容
        /// </summary>
        /// <param name="primaryKey"></param>
        /// <returns></returns>
        public string GetLocalizationContent(string primaryKey)
        {
            // Looks up the row for primaryKey, then the value for the language chosen at
            // construction; that language never changes afterwards.
            return csvTable[primaryKey][systemLanguage];
        }
    }
}
