namespace WindDataLoader
{
    /// <summary>
    /// 风场高度范围
    /// </summary>
    public class HeightRange
    {
        /// <summary>
        /// 高度的下限，单位：米
        /// </summary>
        public double Min
        {            
            get;
            set;
        }

        /// <summary>
        /// 高度的上限，单位：米
        /// </summary>
        public double Max
        {
            get;
            set;
        }

        /// <summary>
        /// 默认构造方法
        /// </summary>
        public HeightRange()
        {
        }

        /// <summary>
        /// 构造一个HeightRange
        /// </summary>
        /// <param name="min">高度下限，单位：米</param>
        /// <param name="max">高度上限，单位：米</param>
        public HeightRange(double min, double max)
        {
            Min = min;
            Max = max;
        }

        /// <summary>
        /// 显示HeightRange，格式：最小高度米 - 最大高度，如果最小和最大高度都等于0，则显示：全部高度
        /// </summary>
        /// <returns>对应的显示文本</returns>
        public override string ToString()
        {
            // Min and Max are not checked or ordered; a range with Min greater than Max is printed
            // as given.
            string retVal = null;

            // Both bounds zero is the marker for "all heights", so a real range of 0 to 0 metres
            // cannot be shown as such.
            if (Min == 0 && Max == 0)
                retVal = "全部高度";
            else
                retVal = string.Format("{0}米 - {1}米", Min, Max);

            return retVal;
        }
    }
}
