// Stand-in for DynamicDataDisplay.Markers' DevMarkerChart (outside WPF chart that can't be had):
// draws nothing, holds the items it is given.
using System.Collections;
using System.Windows;

namespace Microsoft.Research.DynamicDataDisplay.Charts.Markers
{
    /// <summary>
    /// 标记图：每个数据项一个标记
    /// </summary>
    public class DevMarkerChart : FrameworkElement
    {
        public IEnumerable ItemsSource { get; set; }
    }
}
