/*
 * Describes one colorable region of a picture: its id, label point, two colors, bounding box and,
 * on demand, the list of pixels it covers. TextureInfo creates each Part, assigns ColorId by first
 * appearance of its color and links a vector Geometry. ParsePixelsVectors expands a packed bitmask
 * into pixel coordinates, and ClearPixelsVectors releases that list again.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using static Unity.VectorGraphics.VectorUtils;
using UnityEngine;
namespace DigitalColoring
{
    /// <summary>
    /// 色块数据
    /// </summary>
    public class Part
    {

        public Part()
        { }
        /// <summary>
        /// Public mutable flag; TextureInfo.ClearHistoricalColored resets it to false for every
        /// part.
        /// </summary>
        public bool isColored = false;
        /// <summary>
        /// The start point flips Y: for xmin=10 and ymax=200 it is (10, 824), while the Pos Min and
        /// Max properties keep the raw bounds. Width and height are plain differences, so xmin=10
        /// and xmax=40 give a width of 30. numberSize is stored in MaxR.
        /// </summary>
        public Part(int partid, Vec2 centerPoint, Color32 colorIndex, Color32 partColor, int numberSize, int xmin, int xmax, int ymin, int ymax)
        {
            PartId = partid;
            CenterPoint = centerPoint;
            ColorIndex = colorIndex;
            PartColor = partColor;
            MaxR = numberSize;
            PartStartPoint = new Vec2(xmin, 1024 - ymax);
            PartWidth = xmax - xmin;
            PartHeight = ymax - ymin;
            PosXMin = xmin;
            PosXMax = xmax;
            PosYMin = ymin;
            PosYMax = ymax;
        }
        public int PartId { get; private set; }

        /// <summary>
        /// 数字大小
        /// </summary>
        public int MaxR
        {
            get; private set;
        }

        public Vec2 CenterPoint { get; private set; }


        /// <summary>
        /// 颜色的id的集合，代表是第几种颜色
        /// </summary>
        public int ColorId { get; private set; }

        public Color32 PartColor { get; private set; }

        /// <summary>
        /// 图块的开始位置
        /// </summary>
        public Vec2 PartStartPoint
        {
            get;
            private set;
        }

        /// <summary>
        /// 色块宽度
        /// </summary>
        public int PartWidth
        {
            get; private set;
        }

        /// <summary>
        /// 色块高度
        /// </summary>
        public int PartHeight
        {
            get; private set;
        }


        /// <summary>
        /// 图片中的X最小值
        /// </summary>
        public int PosXMin
        {
            get; private set;
        }

        /// <summary>
        ///  图片中的X最大值
        /// </summary>
        public int PosXMax
        {
            get; private set;
        }

        /// <summary>
        /// 图片中的Y最小值
        /// </summary>
        public int PosYMin
        {
            get; private set;
        }

        /// <summary>
        /// 图片中的Y最大值
        /// </summary>
        public int PosYMax
        {
            get; private set;
        }

        /// <summary>
        /// 色块范围的base64字符串
        /// </summary>
        public string Base64Str
        {
            get; private set;
        }

        /// <summary>
        /// 色块的像素点信息
        /// </summary>
        public List<Vec2> PixelsVectors
        {
            get;
            private set;
        }

        /// <summary>
        /// 图形大小
        /// </summary>
        public int NumberSize
        {
            get;
            private set;
        }

        /// <summary>
        /// 颜色索引值
        /// </summary>
        public Color32 ColorIndex
        {
            get;
            private set;
        }

        /// <summary>
        /// 矢量图的Geometry
        /// </summary>
        public Geometry Geom
        {
            get; private set;
        }

        /// <summary>
        /// 矢量图的Geometry的index，主要是在做颜色随机的时候用的，其他情况可以无视
        /// </summary>
        public int GeomIndex
        {
            get; private set;
        }

        /// <summary>
        /// TextureInfo calls this with 1-based ids given in order of first appearance of PartColor,
        /// so parts that share a color share an id.
        /// </summary>
        public void SetColorId(int id)
        {
            ColorId = id;
        }

        /// <summary>
        /// 设置矢量图的Geometry信息
        /// </summary>
        public void SetGeometry(Geometry geom, int index)
        {
            Geom = geom;
            GeomIndex = index;
        }


        /// <summary>
        /// 解析print图像内容，将所有白色点生成像素点集合
        /// </summary>
        public void ParsePixelsVectors()
        {
            PixelsVectors = new List<Vec2>();
            // Bits are read row-major with PartWidth bits per row. BitArray starts from the least
            // significant bit of byte 0, so bit index j*PartWidth+i maps to pixel (i, j) inside
            // the box.
            byte[] printBytes = Convert.FromBase64String(Base64Str);
            BitArray printBitArray = new BitArray(printBytes);
            for (int j = 0; j < PartHeight; j++)
            {
                for (int i = 0; i < PartWidth; i++)
                {
                    int bitIndex = j * PartWidth + i;
                    if (!printBitArray.Get(bitIndex))
                    {
                        continue;
                    }

                    // Set bits become absolute coordinates by adding PartStartPoint. For example,
                    // bit (3, 2) with start (10, 824) gives (13, 826).
                    Vec2 vec = new Vec2(i + PartStartPoint.x, j + PartStartPoint.y);
                    PixelsVectors.Add(vec);
                }
            }
        }

        /// <summary>
        /// 清除色块的像素点缓存
        /// </summary>
        public void ClearPixelsVectors()
        {
            // Must follow ParsePixelsVectors, because the list is null before the first parse and
            // after this call. TextureInfo.IsParseParts tracks which of the two states applies.
            PixelsVectors.Clear();
            PixelsVectors = null;
        }
    }
}
