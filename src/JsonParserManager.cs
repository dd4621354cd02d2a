/*
 * Turns JSON text into the app's catalog objects with LitJson and attaches them where they belong:
 * albums and banners go into globalControl's dictionaries, while textures, themes and puzzles go
 * into their Album, ThemeItem or PuzzleItem. Entries whose name is already present are skipped, so
 * parsing the same JSON again adds nothing. The album-level parsers then give each item a grid or
 * row position. Each position is turned into a local position by briefly spawning a prefab in the
 * matching scroll content, and that content is resized to fit every item. Texture-info and history
 * JSON are mapped straight onto TextureInfo and HistoricalObject.
 */
using LitJson;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace DigitalColoring
{
    public class JsonParserManager : BaseManager
    {
        public JsonParserManager(GlobalControl globalControl)
            : base(globalControl)
        {

        }

        public override void Awake()
        {
            base.Awake();
        }

        // Start is called before the first frame update
        public override void Start()
        {
            base.Start();
        }

        public override void Update()
        {
            base.Update();
        }

        /// <summary>
        /// 解析相册数据Json
        /// </summary>
        /// <param name="json"></param>
        public void ParseAlbumData(string json)
        {
            // Reads two top-level arrays, "AlbumCategory" and "BannerCategory", each handled by
            // its own loop below.
            JsonData jsonData = JsonMapper.ToObject(json);

            // Albums are keyed by name, so an album already in the dictionary, for example from an
            // earlier call, keeps its old data.
            foreach (JsonData albumCategory in jsonData["AlbumCategory"])
            {
                //字典中已经包含此相册
                if (globalControl.GetAlbumDict().ContainsKey(albumCategory["name"].ToString()))
                    continue;

                // A missing albumType falls back to AlbumType.Normal, but a value that is not an
                // AlbumType member makes Enum.Parse throw and stops the whole parse. A missing
                // isNew defaults to false.
                AlbumType albumType = albumCategory.Keys.Contains("albumType") ? (AlbumType)Enum.Parse(typeof(AlbumType), albumCategory["albumType"].ToString()) : AlbumType.Normal;
                bool isNew = albumCategory.Keys.Contains("isNew") ? (bool)albumCategory["isNew"] : false;

                Album album = new Album(albumType, albumCategory["name"].ToString(), albumCategory["folder"].ToString(),isNew);

                //将相册类脚本添加到字典中
                globalControl.GetAlbumDict().Add(album.albumName, album);
            }


            foreach (JsonData bannerCategory in jsonData["BannerCategory"])
            {
                //字典中已经包含此对象
                if (globalControl.GetBannerItemDict().ContainsKey(bannerCategory["name"].ToString()))
                    continue;

                string name = bannerCategory["name"].ToString();
                string id = bannerCategory["folder"].ToString();
                string picture = bannerCategory["picture"].ToString();

                BannerJumpType jumpTypeEnum;

                try
                {
                    // Unlike albumType, an unknown or missing jumpType is caught here and treated
                    // as BannerJumpType.Normal.
                    jumpTypeEnum = (BannerJumpType)Enum.Parse(typeof(BannerJumpType), bannerCategory["jumpType"].ToString());
                }
                catch(Exception)
                {
                    jumpTypeEnum = BannerJumpType.Normal;
                }

                // Extra fields are read only for the jump types that use them: albumName for
                // PlayGame and Themes, textureInfoName for PlayGame, themeName for Themes. All
                // other types get null for these.
                string albumName = jumpTypeEnum == BannerJumpType.PlayGame || jumpTypeEnum == BannerJumpType.Themes ?bannerCategory["albumName"].ToString():null;
                string textureInfoName = jumpTypeEnum == BannerJumpType.PlayGame?bannerCategory["textureInfoName"].ToString():null;
                string themeName = jumpTypeEnum==BannerJumpType.Themes ?bannerCategory["themeName"].ToString():null;

                BannerItem bannerItem = new BannerItem(name, id, picture, jumpTypeEnum,albumName,textureInfoName,themeName);

                //将相册类脚本添加到字典中
                globalControl.GetBannerItemDict().Add(bannerItem.bannerName, bannerItem);
            }
        }

        /// <summary>
        /// 解析图片数据Json
        /// </summary>
        /// <param name="json"></param>
        public void ParseImagesData(string json,Album album)
        {
            JsonData jsonData = JsonMapper.ToObject(json);

            // Counts the entries because JsonData offers no length through this loop; itemCount ends as
            // the item count.
            int itemCount = 0;
            foreach(JsonData textureItem in jsonData["TextureItems"])
            {
                itemCount++;
            }

            // Logs the first top-level value of the document together with the item count.
            Debug.Log(jsonData[0][0] + ":" + itemCount);
            //从后往前
            for (int j = itemCount-1; j >= 0; --j)
            {
                // Items are visited from last to first. New items are inserted at the front and
                // the rest appended, so JSON order A(new), B, C(new) builds C, then C B, then A C
                // B. New items therefore keep their JSON order at the top, while the rest end up
                // in reverse JSON order.
                JsonData item = jsonData["TextureItems"][j];

                //字典中已经包含此图片对象
                if (album.Dict_TextureItem.ContainsKey(item["name"].ToString()))
                    continue;

                string albumName = album.albumName;
                string albumFolderName = album.albumFolderName;
                string textureInfoName = item["name"].ToString();
                // isLock and isNew must be present as JSON booleans for these casts. The other
                // flags default to false and both dates default to null.
                bool isLock = (bool)item["isLock"];
                bool isNew = (bool)item["isNew"];
                bool isPureVector = item.Keys.Contains("isPureVector") ?(bool)item["isPureVector"]:false;
                bool isColorful = item.Keys.Contains("isColorful")?(bool)item["isColorful"] : false;
                string eventDate = item.Keys.Contains("eventDate") ? item["eventDate"].ToString() : null;
                string currentDate = item.Keys.Contains("currentDate") ? item["currentDate"].ToString() : null;

                TextureItem textureItemNew = new TextureItem(albumName, albumFolderName, textureInfoName, isLock, isNew, isPureVector, isColorful, eventDate, currentDate);

                textureItemNew.SetThisAlbum(album);

                // Non-activity items go into this album's own dictionary and display list.
                // Activity items go only to the activity album and are never added here.
                if (!textureItemNew.IsActivityTextureItem)
                {
                    album.Dict_TextureItem.Add(textureItemNew.textureInfoName, textureItemNew);

                    if (textureItemNew.isNew)
                        album.List_TextureInfoName.Insert(0, textureItemNew.textureInfoName);
                    else
                        album.List_TextureInfoName.Add(textureItemNew.textureInfoName);
                }
                else
                {
                    // Uses the first ActivityAlbum found in the album dictionary; if there is
                    // none, the activity item is dropped.
                    Album activityAlbum = null;
                    foreach (Album candidateAlbum in globalControl.GetAlbumDict().Values)
                    {
                        if (candidateAlbum.albumType == AlbumType.ActivityAlbum)
                        {
                            activityAlbum = candidateAlbum;
                            break;
                        }
                    }

                    //找到活动相册，并且没有重复的图片才能加入
                    if (activityAlbum != null && !activityAlbum.Dict_ActivityAlbumTextureItem.ContainsKey(textureItemNew.textureInfoName))
                    {
                        activityAlbum.Dict_ActivityAlbumTextureItem.Add(textureItemNew.textureInfoName, textureItemNew);
                        activityAlbum.List_ActivityAlbumTextureInfoName.Add(textureItemNew.textureInfoName);
                        // The whole activity list is re-sorted by currentDate, ascending, after
                        // each insertion. Its order therefore follows the dates no matter which
                        // album or call added an item.
                        activityAlbum.List_ActivityAlbumTextureInfoName.Sort((left, right) => {
                            TextureItem leftItem=activityAlbum.Dict_ActivityAlbumTextureItem[left];
                            TextureItem rightItem = activityAlbum.Dict_ActivityAlbumTextureItem[right];
                            return DateTime.Compare(leftItem.currentDate, rightItem.currentDate);
                        });
                    }

                }
            }

            //位置的初始化
            foreach (TextureItem textureItemNew in album.Dict_TextureItem.Values)
            {
                // Repositions every item in the album, including ones from earlier calls, because
                // front insertions shift existing indexes.
                int index = album.List_TextureInfoName.IndexOf(textureItemNew.textureInfoName);
                // Items sit in two columns 520 apart. Index 3 lands in column 1, row 1, so x = 280
                // + 520 = 800 and y = -(250 + 520) = -770.
                textureItemNew.NormalAlbumAnchoredPosition = new Vector2(280 + (index % 2) * 520, -(250 + (index / 2) * 520));

                // A prefab instance is spawned under the content only so its RectTransform can
                // convert the anchored position into a local position. It is handed back with
                // UnSpawn right after.
                GameObject normalItem = globalControl.Spawn("SelectionPrefabs/item_Texture", album.NormalPanel_Scroll_NormalAlbum.content);
                (normalItem.transform as RectTransform).anchorMin = TextureItem.normalAlbumAnchors;
                (normalItem.transform as RectTransform).anchorMax = TextureItem.normalAlbumAnchors;
                (normalItem.transform as RectTransform).anchoredPosition = textureItemNew.NormalAlbumAnchoredPosition;
                textureItemNew.NormalAlbumLocalPosition = (normalItem.transform as RectTransform).localPosition;
                globalControl.UnSpawn(normalItem);
            }

            //content大小设置
            album.NormalPanel_Scroll_NormalAlbum.content.sizeDelta = new Vector2(album.NormalPanel_Scroll_NormalAlbum.content.sizeDelta.x, album.Dict_TextureItem.Count % 2 == 0 ? 60 + ((album.Dict_TextureItem.Count / 2) * TextureItem.normalAlbumSize) + (album.Dict_TextureItem.Count / 2 - 1) * TextureItem.normalAlbumSpacing : 60 + ((album.Dict_TextureItem.Count / 2) + 1) * TextureItem.normalAlbumSize + ((album.Dict_TextureItem.Count / 2) + 1 - 1) * TextureItem.normalAlbumSpacing);

        }

        /// <summary>
        /// 解析主题数据Json
        /// </summary>
        /// <param name="json"></param>
        public void ParseThemesData(string json, Album album)
        {
            JsonData jsonData = JsonMapper.ToObject(json);

            // Each theme needs name, folder, bannerName, an integer price and updateTime. The four
            // online-user numbers default to 0 when absent and are otherwise read from their text
            // with float.Parse.
            foreach(JsonData jsonItem in jsonData["Themes"])
            {
                //字典中已经包含此主题对象
                if (album.Dict_ThemeItem.ContainsKey(jsonItem["name"].ToString()))
                    continue;

                ThemeItem themeItem = new ThemeItem(album.albumName, album.albumFolderName, jsonItem["name"].ToString(), jsonItem["folder"].ToString(),jsonItem["bannerName"].ToString(),(int)jsonItem["price"], album.ThemesPanel_Scroll_Themes.content);
                float cardinality=jsonItem.Keys.Contains("cardinality")? float.Parse(jsonItem["cardinality"].ToString()):0;
                float increment0 = jsonItem.Keys.Contains("increment0") ? float.Parse(jsonItem["increment0"].ToString()) : 0;
                float increment1 = jsonItem.Keys.Contains("increment1") ? float.Parse(jsonItem["increment1"].ToString()) : 0;
                float increment2 = jsonItem.Keys.Contains("increment2") ? float.Parse(jsonItem["increment2"].ToString()) : 0;
                themeItem.SetOnlineUserData(cardinality, increment0, increment1, increment2, jsonItem["updateTime"].ToString());

                //将主题类添加到字典中
                album.Dict_ThemeItem.Add(themeItem.themeName, themeItem);
                // The list keeps the order in which themes first appear in the JSON, and that
                // order gives each theme's row index below.
                album.List_ThemeItemName.Add(themeItem.themeName);
            }
            
            foreach(ThemeItem themeItem in album.Dict_ThemeItem.Values)
            {
                int index = album.List_ThemeItemName.IndexOf(themeItem.themeName);
                // Themes sit in a single column with rows 453 apart; index 2 gives x = 540 and y =
                // -(236 + 906) = -1142.
                themeItem.ThemeAnchoredPosition = new Vector2(540, -(236 + (index*453)));
                
                // Same spawn, measure and return step as for album items, using
                // TextureItem.normalAlbumAnchors for the theme prefab.
                GameObject item_Theme = globalControl.Spawn("SelectionPrefabs/item_Theme", album.ThemesPanel_Scroll_Themes.content);
                (item_Theme.transform as RectTransform).anchorMin = TextureItem.normalAlbumAnchors;
                (item_Theme.transform as RectTransform).anchorMax = TextureItem.normalAlbumAnchors;
                (item_Theme.transform as RectTransform).anchoredPosition = themeItem.ThemeAnchoredPosition;
                themeItem.ThemeLocalPosition = (item_Theme.transform as RectTransform).localPosition;
                globalControl.UnSpawn(item_Theme);
            }

            //content大小设置
            album.ThemesPanel_Scroll_Themes.content.sizeDelta = new Vector2(album.ThemesPanel_Scroll_Themes.content.sizeDelta.x, 40 + (album.Dict_ThemeItem.Count * (391 + 42)) + (album.Dict_ThemeItem.Count - 1) * 20);
        }

        /// <summary>
        /// 解析主题图片数据Json
        /// </summary>
        /// <param name="json"></param>
        public void ParseThemesImagesData(string json, ThemeItem themeItem)
        {
            JsonData jsonData = JsonMapper.ToObject(json);

            foreach (JsonData item in jsonData["TextureItems"])
            {
                //字典中已经包含此图片对象
                if (themeItem.Dict_TextureItem.ContainsKey(item["name"].ToString()))
                    continue;

                // A theme texture's folder is the album folder and the theme folder joined with
                // "/". isLock and isNew are required; the other two flags default to false.
                TextureItem textureItemNew = new TextureItem(themeItem.albumName, themeItem.albumFolderName + "/" + themeItem.themeFolderName, item["name"].ToString(), (bool)item["isLock"], (bool)item["isNew"],item.Keys.Contains("isPureVector")?(bool)item["isPureVector"]:false,item.Keys.Contains("isColorful") ? (bool)item["isColorful"] : false);

                textureItemNew.SetThisTheme(themeItem);

                themeItem.Dict_TextureItem.Add(textureItemNew.textureInfoName, textureItemNew);

                // Items are visited in JSON order here, so A(new), B, C(new) gives C A B: new
                // items reach the front in reverse JSON order.
                if (textureItemNew.isNew)
                    themeItem.List_TextureInfoName.Insert(0, textureItemNew.textureInfoName);
                else
                    themeItem.List_TextureInfoName.Add(textureItemNew.textureInfoName);
            }
        }

        /// <summary>
        /// 解析拼图数据Json
        /// </summary>
        /// <param name="json"></param>
        public void ParsePuzzlesData(string json, Album album)
        {
            JsonData jsonData = JsonMapper.ToObject(json);

            foreach (JsonData jsonItem in jsonData["Puzzles"])
            {
                //字典中已经包含此拼图对象
                if (album.Dict_PuzzleItem.ContainsKey(jsonItem["name"].ToString()))
                    continue;

                // eventDate is optional and stays null when absent; name, folder and
                // completionDiagramName are required.
                string eventDate = jsonItem.Keys.Contains("eventDate") ? jsonItem["eventDate"].ToString() : null;

                PuzzleItem puzzleItem = new PuzzleItem(album.albumName, album.albumFolderName, jsonItem["name"].ToString(), jsonItem["folder"].ToString(), jsonItem["completionDiagramName"].ToString(),eventDate, album.DiscoverPanel_Scroll_Puzzles.content);

                // Only the first activity puzzle, and only while album.ActivityPuzzleItem is
                // unset, is kept apart in ActivityPuzzleItem. Every other puzzle, including any
                // later activity puzzle, goes into the dictionary and list shown in the row.
                if (album.ActivityPuzzleItem == null && puzzleItem.IsActivityPuzzle)
                {
                    album.ActivityPuzzleItem = puzzleItem;
                }
                else
                {
                    //将拼图类添加到字典中
                    album.Dict_PuzzleItem.Add(puzzleItem.puzzleName, puzzleItem);
                    album.List_PuzzleItemName.Add(puzzleItem.puzzleName);
                }

            }

            foreach (PuzzleItem puzzleItem in album.Dict_PuzzleItem.Values)
            {
                int index = album.List_PuzzleItemName.IndexOf(puzzleItem.puzzleName);
                // Puzzles sit in one horizontal row with a step of 945 (905 plus 40); index 2
                // gives x = 492.5 + 1890 = 2382.5 and y = 0.
                puzzleItem.PuzzleAnchoredPosition = new Vector2(492.5f + (index) * (905 + 40), 0);

                // Same spawn, measure and return step, anchored with PuzzleItem.puzzleAnchors.
                GameObject item_Puzzle = globalControl.Spawn("SelectionPrefabs/item_Puzzle", album.DiscoverPanel_Scroll_Puzzles.content);
                (item_Puzzle.transform as RectTransform).anchorMin = PuzzleItem.puzzleAnchors;
                (item_Puzzle.transform as RectTransform).anchorMax = PuzzleItem.puzzleAnchors;
                (item_Puzzle.transform as RectTransform).anchoredPosition = puzzleItem.PuzzleAnchoredPosition;
                puzzleItem.PuzzleLocalPosition = (item_Puzzle.transform as RectTransform).localPosition;
                globalControl.UnSpawn(item_Puzzle);
            }

            //content大小设置
            album.DiscoverPanel_Scroll_Puzzles.content.sizeDelta = new Vector2(60 + ((album.Dict_PuzzleItem.Count) * (PuzzleItem.puzzleSize)) + (album.Dict_PuzzleItem.Count - 1) * PuzzleItem.puzzleSpacing, album.DiscoverPanel_Scroll_Puzzles.content.sizeDelta.y);

        }

        /// <summary>
        /// 解析拼图图片数据Json
        /// </summary>
        /// <param name="json"></param>
        public void ParsePuzzlesImagesData(string json, PuzzleItem puzzleItem)
        {
            JsonData jsonData = JsonMapper.ToObject(json);

            foreach (JsonData item in jsonData["TextureItems"])
            {
                //字典中已经包含此图片对象
                if (puzzleItem.Dict_PuzzleTextureItem.ContainsKey(item["name"].ToString()))
                    continue;

                string albumName = puzzleItem.albumName;
                // A puzzle texture's folder is the album folder and the puzzle folder joined with
                // "/".
                string albumFolderName = puzzleItem.albumFolderName + "/" + puzzleItem.puzzleFolderName;
                string textureInfoName = item["name"].ToString();
                bool isLock = (bool)item["isLock"];
                bool isNew = (bool)item["isNew"];
                bool isPureVector = item.Keys.Contains("isPureVector") ? (bool)item["isPureVector"] : false;
                bool isColorful = item.Keys.Contains("isColorful")?(bool)item["isColorful"] : false;

                TextureItem textureItemNew = new TextureItem(albumName, albumFolderName, textureInfoName, isLock, isNew, isPureVector, isColorful);

                textureItemNew.SetThisPuzzle(puzzleItem);

                puzzleItem.Dict_PuzzleTextureItem.Add(textureItemNew.textureInfoName, textureItemNew);
                // Puzzle textures keep their JSON order; isNew does not change their place, unlike
                // in the album, theme and featured parsers.
                puzzleItem.List_PuzzleTextureInfoName.Add(textureItemNew.textureInfoName);
            }

        }

        /// <summary>
        /// 解析精选图片数据Json
        /// </summary>
        /// <param name="json"></param>
        public void ParseFeaturedImagesData(string json, Album album)
        {
            JsonData jsonData = JsonMapper.ToObject(json);

            // Featured items are kept in their own dictionary and list, apart from the album's
            // normal items, so one name can appear in both.
            foreach (JsonData item in jsonData["TextureItems"])
            {
                //字典中已经包含此图片对象
                if (album.Dict_FeaturedAlbumTextureItem.ContainsKey(item["name"].ToString()))
                    continue;

                string albumName = album.albumName;
                string albumFolderName = album.albumFolderName;
                string textureInfoName = item["name"].ToString();
                bool isLock = (bool)item["isLock"];
                bool isNew = (bool)item["isNew"];
                bool isPureVector = item.Keys.Contains("isPureVector") ? (bool)item["isPureVector"] : false;
                bool isColorful = item.Keys.Contains("isColorful") ? (bool)item["isColorful"] : false;

                TextureItem textureItemNew = new TextureItem(albumName, albumFolderName, textureInfoName, isLock, isNew, isPureVector, isColorful);

                album.Dict_FeaturedAlbumTextureItem.Add(textureItemNew.textureInfoName, textureItemNew);

                // Visited in JSON order, so new items reach the front in reverse JSON order and
                // the others follow in JSON order.
                if (textureItemNew.isNew)
                    album.List_FeaturedAlbumTextureInfoName.Insert(0, textureItemNew.textureInfoName);
                else
                    album.List_FeaturedAlbumTextureInfoName.Add(textureItemNew.textureInfoName);
            }

            foreach (TextureItem textureItemNew in album.Dict_FeaturedAlbumTextureItem.Values)
            {
                int index = album.List_FeaturedAlbumTextureInfoName.IndexOf(textureItemNew.textureInfoName);
                // Featured items sit in one horizontal row; index 0 is at x = 270, and each later
                // index adds featuredAlbumSize plus featuredAlbumSpacing.
                textureItemNew.FeaturedAlbumAnchoredPosition = new Vector2(270 + (index) * (TextureItem.featuredAlbumSize+TextureItem.featuredAlbumSpacing), 0);

                // Same spawn, measure and return step, under the featured scroll content with
                // TextureItem.featuredAlbumAnchors.
                GameObject featuredItem = globalControl.Spawn("SelectionPrefabs/item_Texture", album.DiscoverPanel_Scroll_Featured.content);
                (featuredItem.transform as RectTransform).anchorMin = TextureItem.featuredAlbumAnchors;
                (featuredItem.transform as RectTransform).anchorMax = TextureItem.featuredAlbumAnchors;
                (featuredItem.transform as RectTransform).anchoredPosition = textureItemNew.FeaturedAlbumAnchoredPosition;
                textureItemNew.FeaturedAlbumLocalPosition = (featuredItem.transform as RectTransform).localPosition;
                globalControl.UnSpawn(featuredItem);
            }

            //content大小设置
            album.DiscoverPanel_Scroll_Featured.content.sizeDelta = new Vector2(60 + ((album.Dict_FeaturedAlbumTextureItem.Count) * (TextureItem.featuredAlbumSize)) + (album.Dict_FeaturedAlbumTextureItem.Count - 1) * TextureItem.featuredAlbumSpacing, album.DiscoverPanel_Scroll_Featured.content.sizeDelta.y);
        }

        /// <summary>
        /// 解析图片信息Json
        /// </summary>
        /// <param name="json"></param>
        /// <returns></returns>
        public TextureInfo ParseTextureInfo(string json)
        {
            // LitJson creates a TextureInfo and fills its members from the JSON object by name.
            return JsonMapper.ToObject<TextureInfo>(json);
        }

        /// <summary>
        /// 异步解析图片信息Json
        /// </summary>
        /// <param name="json"></param>
        /// <param name="callBack"></param>
        public void ParseTextureInfoAsyn(string json,Action<TextureInfo> callBack)
        {
            // The parse is only deferred by one frame; coroutines run on the main thread, so the
            // parse itself still runs there.
            globalControl.StartCoroutine(ParseTextureInfoAsynIEnumerator(json, callBack));
        }

        //解析图片信息Json
        private IEnumerator ParseTextureInfoAsynIEnumerator(string json, Action<TextureInfo> callBack)
        {
            yield return null;
            callBack(ParseTextureInfo(json));
        }

        /// <summary>
        /// 解析历史记录Json
        /// </summary>
        /// <param name="json"></param>
        /// <returns></returns>
        public HistoricalObject ParseHistoricalObject(string json)
        {
            // LitJson creates a HistoricalObject and fills its members from the JSON object by
            // name.
            return JsonMapper.ToObject<HistoricalObject>(json);
        }
    }
}
