namespace DigitalColoring
{
    /// <summary>
    /// Shape of one region entry in the region JSON, read by LitJson; field names must match the
    /// JSON keys.
    /// </summary>
    public class TempInfo
    {
        /// <summary>
        /// 色块中心点X
        /// </summary>
        public int X;
        /// <summary>
        /// 色块中心点Y
        /// </summary>
        public int Y;

        /// <summary>
        /// 色块颜色
        /// </summary>
        public string color;

        /// <summary>
        /// 色块色相颜色
        /// </summary>
        public string colorFamily;
        /// <summary>
        /// 色块数字大小
        /// </summary>
        public int numberSize;

        /// <summary>
        /// 色块像素X最小值
        /// </summary>
        public int XMin;
        /// <summary>
        /// 色块像素X最大值
        /// </summary>
        public int XMax;
        /// <summary>
        /// 色块像素Y最小值
        /// </summary>
        public int YMin;

        /// <summary>
        /// 色块像素Y最大值
        /// </summary>
        public int YMax;

    }
}
