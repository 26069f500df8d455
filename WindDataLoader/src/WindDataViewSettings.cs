using System;
using System.Windows.Media;
using System.Xml.Serialization;

namespace WindDataLoader
{
    /// <summary>
    /// 风场数据视图设置
    /// </summary>
    [Serializable]
    [XmlInclude(typeof(SolidColorBrush))]
    [XmlInclude(typeof(MatrixTransform))]
    public class WindDataViewSettings
    {
        #region Properties

        /// <summary>
        /// 用于在浏览风场时图标显示的高度分隔设置
        /// </summary>
        public HeightRangeDisplayModel[] RangeDisplayItems{ get; set; }
        #endregion
    }
}
