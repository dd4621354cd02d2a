/*
 * Holds one parsed CSV data row: a primary key plus a map from column name to cell text. The
 * string indexer reads and writes only the columns already present in that map.
 */
using System.Collections.Generic;
using UnityEngine;

namespace DigitalColoring
{
    public class CsvRow
    {
        private readonly string _primaryKey;
        private Dictionary<string, string> dict_attributeValue;
        public CsvRow(string primaryKey, Dictionary<string, string> attributeValueDict)
        {
            _primaryKey = primaryKey;
            dict_attributeValue = attributeValueDict;
        }

        public string PrimaryKey { get { return _primaryKey; } }

        /// <summary>
        /// Both accessors log an error for an unknown column. The getter then returns an empty
        /// string and the setter drops the value, so no column can be added after construction.
        /// </summary>
        public string this[string attributeKey]
        {
            get
            {
                if (!dict_attributeValue.ContainsKey(attributeKey))
                {
                    Debug.LogError("该CsvRow对象不包含该属性：" + attributeKey);
                    return string.Empty;
                }
                return dict_attributeValue[attributeKey];
            }
            set
            {
                if (!dict_attributeValue.ContainsKey(attributeKey))
                {
                    Debug.LogError("该CsvRow对象不包含该属性：" + attributeKey);
                    return;
                }
                dict_attributeValue[attributeKey] = value;
            }
        }
    }

}
