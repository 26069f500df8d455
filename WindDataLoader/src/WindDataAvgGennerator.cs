/*
 * Averages wind measurements per height index over several raw batches. A cycle is
 * ClearToCaculating, then any number of Add calls, then Generate. Horizontal wind is averaged as a
 * vector: each sample's speed and direction are split into sine and cosine components, the
 * components are summed, and the averaged components are combined again in Generate. Vertical flow
 * and SNR are plain arithmetic means. Only samples with a non-NaN speed count toward these
 * averages.
 */
using System;
using System.Diagnostics.Contracts;
using LidarWare.Tools;
using Wind.Data;

namespace WindDataLoader
{
    /// <summary>
    /// 风场数据平均计算生成器
    /// </summary>
    public class WindDataAvgGennerator
    {
        #region Fields

        /// <summary>
        /// _avgTimes counts the valid samples at each height index, while _count counts Add calls;
        /// Generate checks _count only.
        /// </summary>
        private int[] _avgTimes;
        /// <summary>
        /// Running sums of speed times sin(direction) and speed times cos(direction) for each
        /// height index.
        /// </summary>
        private double[] _fxData;
        private double[] _fyData;
        private float[] _height;
        private float[] _windDirection;
        private float[] _windSpeed;
        private float[] _verticalWind;
        private float[] _windSNR;
        private int _count;

        #endregion

        #region members

        /// <summary>
        /// 清空为开始计算状态
        /// </summary>
        public void ClearToCaculating()
        {
            // Arrays are kept and zeroed; Add lengthens them when a batch has more heights.
            _count = 0;
            if (_avgTimes != null)
                _avgTimes.ZeroMe();

            if (_fxData != null)
                _fxData.ZeroMe();

            if (_fyData != null)
                _fyData.ZeroMe();

            if (_height != null)
                _height.ZeroMe();

            if (_windDirection != null)
                _windDirection.ZeroMe();

            if (_windSpeed != null)
                _windSpeed.ZeroMe();

            if (_verticalWind != null)
                _verticalWind.ZeroMe();

            if (_windSNR != null)
                _windSNR.ZeroMe();
        }

        /// <summary>
        /// 添加用于计算的原始数据
        /// </summary>
        /// <param name="wd">用于计算的原始数据</param>
        public void Add(WindData wd)
        {
            // WindData already carries the per-height raw records, so they are passed on
            // unchanged.
            Add(wd.Datas);
        }

        /// <summary>
        /// 添加用于计算的原始数据
        /// </summary>
        /// <param name="wdBin">用于计算的原始数据</param>
        public void Add(WindDataBin wdBin)
        {
            // Converts the bin's raw payload into per-height records before accumulating them.
            Add(wdBin.Data.ToWindRawDataArray());
        }

        /// <summary>
        /// 添加用于计算的原始数据
        /// </summary>
        /// <param name="datas">用于计算的原始数据</param>
        public void Add(WindRawData[] datas)
        {
            // Arrays are sized by the longest batch so far; lengthening keeps the sums, the new
            // heights start at zero.
            if (_height == null || _height.Length < datas.Length)
            {
                Array.Resize(ref _height, datas.Length);
                Array.Resize(ref _avgTimes, datas.Length);
                Array.Resize(ref _fxData, datas.Length);
                Array.Resize(ref _fyData, datas.Length);
                Array.Resize(ref _windDirection, datas.Length);
                Array.Resize(ref _windSpeed, datas.Length);
                Array.Resize(ref _verticalWind, datas.Length);
                Array.Resize(ref _windSNR, datas.Length);
            }

            for (int i = 0; i < datas.Length; i++)
            {
                // Height is overwritten by every batch, even for NaN samples, so it holds the
                // Range from the latest batch long enough to reach that index.
                _height[i] = datas[i].Range;
                // A NaN speed leaves this sample out entirely, including its vertical flow and
                // SNR.
                if (!float.IsNaN(datas[i].WindSpeed))
                {
                    _avgTimes[i]++;
                    // Direction is in degrees and is converted to radians. For example, speed 10
                    // at 90 degrees adds 10 to fx and about 0 to fy.
                    _fxData[i] += datas[i].WindSpeed * Math.Sin(datas[i].WindDirection * Math.PI / 180.0);
                    _fyData[i] += datas[i].WindSpeed * Math.Cos(datas[i].WindDirection * Math.PI / 180.0);
                    _verticalWind[i] += datas[i].VerticalAirFlow;
                    _windSNR[i] += datas[i].WindSNR;
                }
            }

            // A batch counts here even when all of its speeds are NaN, so Generate then returns
            // points whose values are all NaN.
            _count++;
        }

        /// <summary>
        /// 获取计算的平均值
        /// </summary>
        /// <param name="dt">获取的时间</param>
        /// <returns>平均之后的值，函数返回null代表没有计算</returns>
        public PointWindData[] Generate(DateTime dt)
        {
            PointWindData[] retVal = null;

            // Returns null if nothing was added since the last clear. Otherwise it returns one
            // point per index of the longest batch so far.
            if (_count != 0)
            {
                int cnt = _height.Length;
                retVal = new PointWindData[cnt];

                double fx, fy;
                float windDir, windSpeed, verticalWind, windSNR;
                for (int j = 0; j < cnt; j++)
                {
                    // Indexes with no valid sample get NaN for every averaged value, but they keep
                    // their height.
                    if (_avgTimes[j] != 0)
                    {
                        // Example: speeds of 10 at 350 and 10 at 10 degrees give fx = 0 and fy of
                        // about 9.85. That yields a direction of 0 and a speed of about 9.85,
                        // where a plain mean of the angles would give 180.
                        fx = _fxData[j] / _avgTimes[j];
                        fy = _fyData[j] / _avgTimes[j];

                        //这里计算风向的结果居然会出现负值，因此需要进行判断、修改
                        windDir = (float)(Math.Atan2(fx, fy) * 180 / Math.PI);

                        // Atan2 returns a value from -180 to 180 degrees, and adding 360 maps
                        // negative results into the 0 to 360 range. For example, fx = -1 and fy =
                        // 0 gives -90, which becomes 270.
                        if (windDir < 0)
                        {
                            windDir += 360;
                        }

                        // This is the length of the mean vector, so opposing winds partly cancel.
                        // For example, 10 at 0 degrees and 10 at 180 degrees give 0.
                        windSpeed = (float)Math.Sqrt(Math.Pow(fx, 2) + Math.Pow(fy, 2));

                        // The sums are left as they are, so calling Generate again gives the same
                        // values.
                        verticalWind = _verticalWind[j] / _avgTimes[j];

                        windSNR = _windSNR[j] / _avgTimes[j];
                    }
                    else
                    {
                        windDir = float.NaN;
                        windSpeed = float.NaN;
                        verticalWind = float.NaN;
                        windSNR = float.NaN;
                    }

                    // Every point in one result shares the caller's timestamp dt.
                    retVal[j] = new PointWindData()
                    {
                        Height = _height[j],
                        WindDirection = windDir,
                        WindSpeed = windSpeed,
                        AcquiredAt = dt,
                        VerticalWindSpeed = verticalWind,
                        WindSNR = windSNR,
                    };
                }
            }

            return retVal;
        }

        #endregion
    }
}
