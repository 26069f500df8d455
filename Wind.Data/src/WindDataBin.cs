/*
 * One profile still encoded, as it comes from a .wdf row or from the cloud service.
 */
using System;

namespace Wind.Data
{
    /// <summary>
    /// 一条风廓线的原始数据块，Data按WindDataHelper的格式编码
    /// </summary>
    public class WindDataBin
    {
        public DateTime AcquiredTime { get; set; }

        /// <summary>
        /// Filled from Door_length. Decoding counts gates from the length of Data, not from this
        /// value.
        /// </summary>
        public int NumberOfDoors { get; set; }

        public byte[] Data { get; set; }

        public float Heading { get; set; }

        public float Pitch { get; set; }

        public GeoLocation Location { get; set; }
    }
}
