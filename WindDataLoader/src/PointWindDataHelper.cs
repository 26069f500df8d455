/*
 * Converts an array of raw per-height records into PointWindData objects, one for one, through an
 * extension method on the raw array type.
 */
using System;

namespace WindDataLoader
{
    /// <summary>
    /// PointWindData帮助类
    /// </summary>
    public static class PointWindDataHelper
    {
        /// <summary>
        /// 将原始WindRawData数组转换为PointWindData数组
        /// </summary>
        /// <param name="rawDatas">原始数组数据</param>
        /// <returns>转换后的PointWindData数组</returns>
        public static PointWindData[] ToPointWindData(this Wind.Data.WindRawData[] rawDatas)
        {
            // The result has the same length and order as the input, so an empty array gives an
            // empty array and a null array throws when Length is read.
            PointWindData[] retVal = new PointWindData[rawDatas.Length];

            for (int i = 0; i < rawDatas.Length; i++)
            {                
                // Range becomes Height and VerticalAirFlow becomes VerticalWindSpeed. AcquiredAt
                // is not set here, so it stays default(DateTime) until a caller assigns it.
                retVal[i] = new PointWindData()
                {
                    Height = rawDatas[i].Range,
                    VerticalWindSpeed = rawDatas[i].VerticalAirFlow,
                    WindDirection = rawDatas[i].WindDirection,
                    WindSpeed = rawDatas[i].WindSpeed,
                    WindSNR = rawDatas[i].WindSNR,
                };
            }

            return retVal;
        }
    }
}
