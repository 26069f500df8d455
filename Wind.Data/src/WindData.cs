/*
 * One profile after decoding: its acquisition time, one WindRawData per range gate, and a
 * position.
 */
using System;

namespace Wind.Data
{
    /// <summary>
    /// 解码之后的一条风廓线
    /// </summary>
    public class WindData
    {
        public DateTime AcquiredTime { get; set; }

        public WindRawData[] Datas { get; set; }

        public GeoLocation Location { get; set; }
    }
}
