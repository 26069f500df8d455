/*
 * Computes the end times of averaging periods. Set AvgType and StartTime, then read Current for
 * the first end time and Next for each following one. Assigning StartTime resets the step count;
 * changing AvgType does not.
 */
using System;

namespace Wind.Data
{
    /// <summary>
    /// 平均时间段结束时刻生成器：结束时刻从零点起按平均周期的整数倍排列
    /// </summary>
    public class AvgTimeGennerator
    {
        /// <summary>
        /// 各平均方式的周期（分钟），与AverageType的顺序相同；实时数据没有周期
        /// </summary>
        private static readonly int[] PeriodMinutes = { 5, 10, 15, 30, 60, 0 };

        private DateTime _startTime;
        private int _steps;

        public AverageType AvgType { get; set; }

        public DateTime StartTime
        {
            get { return _startTime; }
            set
            {
                _startTime = value;
                _steps = 0;
            }
        }

        /// <summary>
        /// 当前时间段的结束时刻，第一个是StartTime当时或之后的第一个结束时刻
        /// </summary>
        public DateTime Current
        {
            get
            {
                // PeriodMinutes must keep one entry per enum member, in the same order. Ceiling
                // division picks the first multiple at or after StartTime: 08:07 with Minute15
                // gives ceil(487/15) = 33, which is 08:15, while exactly 08:15 stays 08:15. Later
                // steps past midnight roll over to the next date.
                long period = TimeSpan.FromMinutes(PeriodMinutes[(int)AvgType]).Ticks;
                if (period == 0)
                    return _startTime;
                long first = (_startTime.TimeOfDay.Ticks + period - 1) / period;
                return _startTime.Date.AddTicks((first + _steps) * period);
            }
        }

        /// <summary>
        /// 移到下一个时间段并返回其结束时刻
        /// </summary>
        public DateTime Next
        {
            get
            {
                // With Realtime the step still counts, but Current ignores it and keeps returning
                // StartTime.
                _steps++;
                return Current;
            }
        }
    }
}
