/*
 * Extension that splits an encoded profile block into fixed 20-byte gate records and reads five
 * floats from each.
 */
using System;

namespace Wind.Data
{
    /// <summary>
    /// 风数据块帮助类
    /// </summary>
    public static class WindDataHelper
    {
        /// <summary>
        /// 每个距离门5个float32（小端）：距离、风向、风速、垂直风速、信噪比
        /// </summary>
        private const int GateSize = 5 * sizeof(float);

        /// <summary>
        /// 将数据块解码为距离门数组
        /// </summary>
        public static WindRawData[] ToWindRawDataArray(this byte[] data)
        {
            // Integer division drops any partial trailing record: 105 bytes give 5 gates, and the
            // last 5 bytes are ignored. A null block throws.
            WindRawData[] retVal = new WindRawData[data.Length / GateSize];
            for (int i = 0; i < retVal.Length; i++)
            {
                int offset = i * GateSize;
                // BitConverter reads in the host's byte order, so this matches the little-endian
                // layout only on little-endian machines.
                retVal[i] = new WindRawData()
                {
                    Range = BitConverter.ToSingle(data, offset),
                    WindDirection = BitConverter.ToSingle(data, offset + 4),
                    WindSpeed = BitConverter.ToSingle(data, offset + 8),
                    VerticalAirFlow = BitConverter.ToSingle(data, offset + 12),
                    WindSNR = BitConverter.ToSingle(data, offset + 16)
                };
            }
            return retVal;
        }
    }
}
