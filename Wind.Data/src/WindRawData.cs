namespace Wind.Data
{
    /// <summary>
    /// 一个距离门的风数据
    /// </summary>
    public class WindRawData
    {
        /// <summary>
        /// 距离（高度），单位：米
        /// </summary>
        public float Range { get; set; }

        /// <summary>
        /// 水平风向，单位：度
        /// </summary>
        public float WindDirection { get; set; }

        /// <summary>
        /// 水平风速，单位：米/秒
        /// </summary>
        public float WindSpeed { get; set; }

        /// <summary>
        /// 垂直风速，单位：米/秒
        /// </summary>
        public float VerticalAirFlow { get; set; }

        /// <summary>
        /// 信噪比
        /// </summary>
        public float WindSNR { get; set; }
    }
}
