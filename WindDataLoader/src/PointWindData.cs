using System;
using System.Diagnostics.Contracts;
using Wind.Data;

namespace WindDataLoader
{
    /// <summary>
    /// 代表一个指定时间平均之后的风场高度数据
    /// </summary>
    public class PointWindData
    {
        #region Properties

        /// <summary>
        /// 平均时间结束时刻
        /// </summary>
        public DateTime AcquiredAt { get; set; }

        /// <summary>
        /// 风场高度
        /// </summary>
        public float Height { get; set; }

        /// <summary>
        /// 风速
        /// </summary>
        public float WindSpeed { get; set; }

        /// <summary>
        /// 风向
        /// </summary>
        public float WindDirection { get; set; }

        /// <summary>
        /// 垂直风速
        /// </summary>
        public float VerticalWindSpeed { get; set; }

        /// <summary>
        /// 信噪比
        /// </summary>
        public float WindSNR { get; set; }

        /// <summary>
        /// 绝对垂直风速
        /// </summary>
        public float AbsoluteVerticalWindSpeed
        {
            get
            {
                // Magnitude only; the sign is carried by VerticalWindDirection.
                return Math.Abs(VerticalWindSpeed);
            }
        }

        /// <summary>
        /// 垂直风速向量，向上=180度，向下=0度。
        /// </summary>
        public double VerticalWindDirection
        {
            get
            {
                // Zero and negative speeds both give 180, so a zero vertical speed reads as the
                // same direction as a negative one.
                return VerticalWindSpeed > 0 ? 0 : 180;
            }
        }

        #endregion
    }
}
