/*
 * Builds an in-memory table from a CSV TextAsset. CreateCsvTable splits the text into lines, takes
 * the first line as column names and turns every later line into a CsvRow keyed by its first
 * field. Rows are stored by primary key and looked up through the string indexer, which logs an
 * error and returns null for an unknown key.
 */
using System.Collections.Generic;
using System.IO;
using UnityEngine;

namespace DigitalColoring
{
    public class CsvTable
    {
        private readonly string _tableName;
        private readonly List<string> _allKeys;
        private readonly Dictionary<string, CsvRow> dict_Rows;
        public CsvTable(string tableName, string[] allKeys)
        {
            _tableName = tableName;
            _allKeys = new List<string>();
            foreach (var item in allKeys)
            {
                _allKeys.Add(item);
            }
            dict_Rows = new Dictionary<string, CsvRow>();
        }

        public string TableName { get { return _tableName; } }
        public List<string> AllKeys { get { return _allKeys; } }

        /// <summary>
        /// The setter only inserts. A row whose own PrimaryKey differs from the index, or whose key
        /// is already present, is logged and ignored, so a later duplicate never replaces the first
        /// row.
        /// </summary>
        public CsvRow this[string rowPrimaryKey]
        {
            get
            {
                if (!dict_Rows.ContainsKey(rowPrimaryKey))
                {
                    Debug.LogError("该表中没有查找到与给定主键匹配的CsvRow对象,rowPrimaryKey=[" + rowPrimaryKey + "]");
                    return null;
                }
                return dict_Rows[rowPrimaryKey];
            }
            set
            {
                if (!rowPrimaryKey.Equals(value.PrimaryKey))
                {
                    Debug.LogError("给定的主键与CsvRow对象的主键不一致");
                    return;
                }
                if (dict_Rows.ContainsKey(rowPrimaryKey))
                {
                    Debug.LogError("该表中已经包含有相同主键CsvRow对象");
                    return;
                }
                dict_Rows.Add(rowPrimaryKey, value);
            }
        }


        public static CsvTable CreateCsvTable(string tableName, TextAsset textAsset)
        {
            StringReader sr = new StringReader(textAsset.text);
            List<string> allCsvLines = new List<string>();
            while (sr.Peek() > -1)
            {
                allCsvLines.Add(sr.ReadLine());
            }
            sr.Close();
            // The header line sets the column count. Column 0 is the primary key: it stays in
            // AllKeys but is never stored in any row's dictionary.
            string[] attributeKeys = allCsvLines[0].Split(',');
            CsvTable resultTable = new CsvTable(tableName, attributeKeys);
            for (int i = 1; i < allCsvLines.Count; i++)
            {
                string[] attributeValues = allCsvLines[i].Split(',');
                string primaryKey = attributeValues[0].Trim();
                Dictionary<string, string> attributeValueDict = new Dictionary<string, string>();
                // Values are matched to columns by position. For the header "id,name,color" and
                // the line "7,cat,red", the row gets key "7" with name=cat and color=red. Only the
                // key is trimmed; the other cells keep their spaces.
                for (int attributeOrder = 1; attributeOrder < attributeKeys.Length; attributeOrder++)
                {
                    string attributeKey = resultTable.AllKeys[attributeOrder];
                    string attribueValue = attributeValues[attributeOrder];
                    attributeValueDict.Add(attributeKey, attribueValue);
                }
                CsvRow row = new CsvRow(primaryKey, attributeValueDict);
                resultTable[row.PrimaryKey] = row;
            }
            return resultTable;
        }
    }

}
