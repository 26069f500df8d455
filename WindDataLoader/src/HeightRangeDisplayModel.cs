/*
 * Pairs a HeightRange with the stroke and fill brushes used to draw that height band on a chart.
 * All three members are plain auto-properties, with no checks and no default brushes.
 */
using System;
using System.Windows.Media;

namespace WindDataLoader
{
    /// <summary>
    /// 风场高度范围显示模型
    /// </summary>
    public class HeightRangeDisplayModel
    {
        #region Properties

        /// <summary>
        /// 风场数据高度范围
        /// </summary>
        public HeightRange Range
        {
            get;
            set;
        }
        
        /// <summary>
        /// 在图表上显示的线条颜色
        /// </summary>
        public SolidColorBrush StrokeBrush
        {
            get;
            set;
        }

        /// <summary>
        /// 在图标上显示的填充色
        /// </summary>
        public SolidColorBrush FillBrush
        {
            get;
            set;
        }

        #endregion
    }
}
