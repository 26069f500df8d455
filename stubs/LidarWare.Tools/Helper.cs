// Stand-in for the LidarWare.Tools library (outside code that can't be had): only the members
// that the product calls.
using System;

namespace LidarWare.Tools
{
    public static class Helper
    {
        /// <summary>
        /// Sets every element of the array to its default value (zero).
        /// </summary>
        public static void ZeroMe<T>(this T[] array)
        {
            Array.Clear(array, 0, array.Length);
        }

        /// <summary>
        /// A time as a plot value: days since DateTime.MinValue, so DateTime.MinValue is 0.
        /// </summary>
        public static double ToPlotValue(DateTime dt)
        {
            return dt.Ticks / (double)TimeSpan.TicksPerDay;
        }

        /// <summary>
        /// The reverse of ToPlotValue, rounded to the nearest millisecond (which removes the double's
        /// rounding error) and clamped to the DateTime range.
        /// </summary>
        public static DateTime FromPlotValue(double value)
        {
            double ms = Math.Round(value * TimeSpan.TicksPerDay / TimeSpan.TicksPerMillisecond);
            ms = Math.Max(0, Math.Min(ms, DateTime.MaxValue.Ticks / TimeSpan.TicksPerMillisecond));
            return new DateTime((long)ms * TimeSpan.TicksPerMillisecond);
        }
    }
}
