/*
 * Builds the coloring data for one picture from a JSON list of regions, SVG text and a recolor
 * image. The constructor turns each JSON entry into a Part and numbers the distinct part colors
 * from 1 in order of first appearance. SetSVGGeometry links each Part to a vector Geometry by
 * color, first making duplicate fill colors unique. ParseParts and ClearParts build and release
 * the per-part pixel lists, with IsParseParts guarding against repeat parsing.
 */
using LitJson;
using System;
using System.Collections.Generic;
using static Unity.VectorGraphics.VectorUtils;
using UnityEngine;
namespace DigitalColoring
{
    public class TextureInfo
    {
        public TextureInfo() { }
        /// <summary>
        /// 解析生成print图片信息
        /// </summary>
        /// <param name="name"></param>
        /// <param name="json"></param>
        /// <param name="svgstr"></param>
        public TextureInfo(string name, string json, string svgstr, byte[] recolor, bool isPureVector)
        {
            Name = name;
            // JsonMapper maps JSON field names onto TempInfo's public fields. Each part's PartId
            // is its index i in this list, so skipped entries leave gaps in the ids.
            List<TempInfo> tempLists = JsonMapper.ToObject<List<TempInfo>>(json);
            PartsList = new List<Part>();

            for (int i = 0; i < tempLists.Count; i++)
            {
                // An entry with numberSize 0 gets no Part, and its id is then absent for
                // ContainsPartId.
                if (tempLists[i].numberSize.Equals(0))
                {
                    continue;
                }


                // Colors are "#RRGGBB" strings read by position, so "#FF8000" gives r=255, g=128,
                // b=0, with alpha forced to 255. The color field becomes ColorIndex, which
                // SetSVGGeometry matches against geometry colors. colorFamily becomes PartColor,
                // which drives the numbering below.
                Color32 parsedColor = new Color32(Convert.ToByte(Convert.ToInt32(tempLists[i].color.Substring(1, 2), 16)),
                                        Convert.ToByte(Convert.ToInt32(tempLists[i].color.Substring(3, 2), 16)),
                                        Convert.ToByte(Convert.ToInt32(tempLists[i].color.Substring(5, 2), 16)),
                                        Convert.ToByte(255));
                Color32 parsedColorFamily = new Color32(Convert.ToByte(Convert.ToInt32(tempLists[i].colorFamily.Substring(1, 2), 16)),
                                        Convert.ToByte(Convert.ToInt32(tempLists[i].colorFamily.Substring(3, 2), 16)),
                                        Convert.ToByte(Convert.ToInt32(tempLists[i].colorFamily.Substring(5, 2), 16)),
                                        Convert.ToByte(255));
                Part element = new Part(i, new Vec2(tempLists[i].X, tempLists[i].Y), parsedColor, parsedColorFamily, tempLists[i].numberSize, tempLists[i].XMin, tempLists[i].XMax, tempLists[i].YMin, tempLists[i].YMax);

                PartsList.Add(element);
            }

            //通过首部出现的次序重新规范色块上面的数字，这样纯向量图可以按顺序正常着色了
            Dictionary<Color32, int> dictColorId = new Dictionary<Color32, int>();
            // Numbering starts at 1 and follows list order, so the PartColor values A, B, A, C
            // give ids 1, 2, 1, 3.
            int colorIndex = 0;
            foreach (Part item in PartsList)
            {
                Color32 color = item.PartColor;
                if (dictColorId.ContainsKey(color))
                {
                    item.SetColorId(dictColorId[color]);
                    continue;
                }
                colorIndex++;
                dictColorId.Add(color, colorIndex);
                item.SetColorId(colorIndex);
            }

            SVGStr = svgstr;// 获取矢量图片文本
            RecolorPng = recolor;
            IsPureVector = isPureVector;
            IsParseParts = false;
        }

        /// <summary>
        /// 文件名
        /// </summary>
        public string Name
        {
            get; private set;
        }

        /// <summary>
        /// 纹理宽度
        /// </summary>
        public int TexWidth
        {
            get; private set;
        }

        /// <summary>
        /// 纹理高度
        /// </summary>
        public int TexHeight
        {
            get; private set;
        }

        /// <summary>
        /// SVG文本
        /// </summary>
        public string SVGStr
        {
            get; private set;
        }


        /// <summary>
        /// SVG图形宽度
        /// </summary>
        public int SVGWidth
        {
            get; private set;
        }


        /// <summary>
        /// SVG图形高度
        /// </summary>
        public int SVGHeight
        {
            get; private set;
        }

        /// <summary>
        /// 线条图解析的色块信息
        /// </summary>
        public List<Part> PartsList
        {
            get; private set;
        }

        /// <summary>
        /// 是否是矢量图
        /// </summary>
        public bool IsPureVector
        {
            get; private set;
        }

        /// <summary>
        /// recolor图纸，用于填色
        /// 经常被拿来放recolor原图纸
        /// </summary>
        public byte[] RecolorPng
        {
            get; private set;
        }


        public bool IsColorful { get; private set; }

        public byte[] ColorfulPng { get; private set; }

        /// <summary>
        /// 是否已经解析色块
        /// </summary>
        public bool IsParseParts
        {
            get; private set;
        }

        /// <summary>
        /// SVG矢量信息
        /// </summary>
        public List<Geometry> SVGGeometry
        {
            get; private set;
        }

        public List<List<Geometry>> List_PureVectorGeometrys { get; private set; }
        /// <summary>
        /// 将线条图片中的色块信息进行解析
        /// </summary>
        public void ParseParts()
        {
            // The flag makes repeated calls return at once. After ClearParts it is false again,
            // and the next call rebuilds every list.
            if (IsParseParts)
            {
                return;
            }
            foreach (Part item in PartsList)
            {
                item.ParsePixelsVectors();
            }
            IsParseParts = true;
        }

        /// <summary>
        /// 清除各个色块解析后生成的信息
        /// </summary>
        public void ClearParts()
        {
            foreach (Part item in PartsList)
            {
                item.ClearPixelsVectors();
            }

            IsParseParts = false;
        }

        /// <summary>
        /// 从头来一遍
        /// </summary>
        public void ClearHistoricalColored()
        {
            foreach (Part item in PartsList)
            {
                item.isColored = false;
            }
        }

        /// <summary>
        /// 是否包含色块id
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public bool ContainsPartId(int id)
        {
            bool result = false;
            foreach (Part item in PartsList)
            {
                if (item.PartId.Equals(id))
                {
                    result = true;
                    break;
                }
            }
            return result;
        }

        /// <summary>
        /// 设置生成的矢量图数据
        /// 如果是纯矢量图，则需要对geometry进行重新分配数字，分配的格式是xxy，xx代表controlpoint向里收几个点，y代表是奇偶，奇则收x方向的点，偶则收y方向的点
        /// </summary>
        /// <param name="geometry"></param>
        public void SetSVGGeometry(List<Geometry> geometry)
        {
            // For a picture that is not pure vector, the geometry list is kept as given and no
            // Part gets a Geometry link.
            if (!IsPureVector)
            {
                SVGGeometry = geometry;
                return;
            }


            //首先将相同颜色整理到一个list中,重设每个颜色的名字
            Dictionary<Color, List<Color>> DictGeoColors = new Dictionary<Color, List<Color>>();
            Dictionary<Color32, Geometry> GeoDict = new Dictionary<Color32, Geometry>();
            Dictionary<Color32, int> GeoIndexDict = new Dictionary<Color32, int>();
            Dictionary<Color, Color> DictGeoColor = new Dictionary<Color, Color>();

            for (int i = 0; i < geometry.Count; i++)
            {
                var geo = geometry[i];
                // Geometry with no fill or a pure black color is skipped, so it is never renamed
                // or matched to a Part.
                if (geo.Fill == null || geo.Color == Color.black)
                {
                    continue;
                }
                if (!GeoDict.ContainsKey(geo.Color))
                {
                    GeoDict.Add(geo.Color, geo);
                    GeoIndexDict.Add(geo.Color, i);
                    List<Color> list = new List<Color>();
                    list.Add(geo.Color);
                    DictGeoColors.Add(geo.Color, list);
                    DictGeoColor.Add(geo.Color, geo.Color);
                }
                else
                {
                    Color32 color32 = geo.Color;
                    Color32 lastColor = color32;
                    // A repeated color gets a shifted copy. Index starts at the count already
                    // derived from this base color, and its bits are dealt in turn to the r, g and
                    // b offsets, so index 1 gives (1,0,0) and index 5 gives (1,0,1). A channel
                    // above 128 moves down, otherwise up, and the loop increments index until the
                    // result is not already taken.
                    int index = DictGeoColors[geo.Color].Count;
                    while (DictGeoColor.ContainsKey(lastColor))
                    {
                        int rOffset = ((index >> 12) & 1) * 16 + ((index >> 9) & 1) * 8 + ((index >> 6) & 1) * 4 + ((index >> 3) & 1) * 2 + (index & 1);
                        int gOffset = ((index >> 13) & 1) * 16 + ((index >> 10) & 1) * 8 + ((index >> 7) & 1) * 4 + ((index >> 4) & 1) * 2 + ((index >> 1) & 1);
                        int bOffset = ((index >> 14) & 1) * 16 + ((index >> 11) & 1) * 8 + ((index >> 8) & 1) * 4 + ((index >> 5) & 1) * 2 + ((index >> 2) & 1);

                        byte r = (byte)(color32.r > 128 ? color32.r - rOffset : color32.r + rOffset);
                        byte g = (byte)(color32.g > 128 ? color32.g - gOffset : color32.g + gOffset);
                        byte b = (byte)(color32.b > 128 ? color32.b - bOffset : color32.b + bOffset);
                        byte a = 255;
                        lastColor = new Color32(r, g, b, a);
                        index++;
                    }
                    // Setting geo.Color changes the shared Geometry object, so the caller's list
                    // now holds the unique color. A Part links to this geometry only if its
                    // ColorIndex equals that derived color.
                    geo.Color = lastColor;
                    GeoDict.Add(geo.Color, geo);
                    GeoIndexDict.Add(geo.Color, i);
                    DictGeoColors[color32].Add(lastColor);
                    DictGeoColor.Add(lastColor, color32);
                }
            }

            foreach (var item in PartsList)
            {
                // A Part with no matching geometry color is logged, and then the dictionary lookup
                // on the next line throws KeyNotFoundException.
                if (!GeoDict.ContainsKey(item.ColorIndex))
                {
                    Debug.LogError("!GeoDict.ContainsKey(item.ColorIndex)");
                }
                item.SetGeometry(GeoDict[item.ColorIndex], GeoIndexDict[item.ColorIndex]);
            }
            DictGeoColors = null;
            GeoDict = null;
            GeoIndexDict = null;
            DictGeoColor = null;


            //每十个geometry合并成一个geometry objcet
            List_PureVectorGeometrys = new List<List<Geometry>>();
            // Groups are fixed runs of ten by list position, rounded up. For example, 25
            // geometries give 3 groups of 10, 10 and 5, and skipped black or unfilled items are
            // counted too.
            int count = Mathf.CeilToInt((float)geometry.Count / 10);
            for (int i = 0; i < count; i++)
            {
                List<Geometry> list = new List<Geometry>();
                List_PureVectorGeometrys.Add(list);
            }
            //给geometry添加底色的边框
            for (int i = 0; i < geometry.Count; i++)
            {
                // These are the same objects the Parts now reference, so each Part.Geom also turns
                // white. After this, the derived colors are kept only in the dictionaries, which
                // were already set to null.
                if (geometry[i].Fill != null && !geometry[i].Color.Equals(Color.black))
                {
                    geometry[i].Color = Color.white;
                }
                int index = Mathf.FloorToInt((float)i / 10);
                List_PureVectorGeometrys[index].Add(geometry[i]);
            }
        }

        /// <summary>
        /// 设置真彩色图片
        /// </summary>
        /// <param name="colorfulPng">Colorful PNG.</param>
        public void SetColorfulPng(byte[] colorfulPng)
        {
            ColorfulPng = colorfulPng;
        }

        public void SetIsColorful(bool value)
        {
            IsColorful = value;
        }
    }
}
