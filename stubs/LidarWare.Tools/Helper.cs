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
    }
}
