// Stand-in for LidarWare.Controls.WPF's plotters and charts (outside WPF controls that can't be
// had): only the types and members that WindDataView and its XAML use. They draw nothing; they
// hold what is set and the children they are given.
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using System.Windows.Media;
using LidarWare.Tools;
using Microsoft.Research.DynamicDataDisplay;
using Microsoft.Research.DynamicDataDisplay.Charts;
using Microsoft.Research.DynamicDataDisplay.Charts.Axes;
using Microsoft.Research.DynamicDataDisplay.DataSources;

namespace LidarWare.Controls.WPF
{
    /// <summary>
    /// 绘图区的子元素（图形、光标、页脚……）
    /// </summary>
    public class PlotterChildren : ObservableCollection<object>
    {
        /// <summary>
        /// 移除所有 T 类型的子元素
        /// </summary>
        public void RemoveAll<T>()
        {
            foreach (var child in this.OfType<T>().ToList())
                Remove(child);
        }
    }

    /// <summary>
    /// 二维绘图区，XAML 中的子元素是它的图形
    /// </summary>
    [ContentProperty("Children")]
    public class Plotter2DEx : Control
    {
        public PlotterChildren Children { get; } = new PlotterChildren();

        /// <summary>
        /// 显示范围的限定
        /// </summary>
        public ObservableCollection<FixedVerticalRangeRestriction> Restrictions { get; } = new ObservableCollection<FixedVerticalRangeRestriction>();

        /// <summary>
        /// 纵轴（高度）
        /// </summary>
        public NumericAxis VerticalAxis { get; } = new NumericAxis();

        /// <summary>
        /// 调整显示范围到全部数据（替身不绘图，无事可做）
        /// </summary>
        public void FitToView()
        {
        }

        /// <summary>
        /// 开始耗时操作（替身不显示忙碌状态）
        /// </summary>
        public void BeginLongOperation()
        {
        }

        /// <summary>
        /// 结束耗时操作
        /// </summary>
        public void EndLongOperation()
        {
        }
    }

    /// <summary>
    /// 带时间标签的垂直光标，Value 为 Helper.ToPlotValue 的图上时间
    /// </summary>
    public class DateTimeVerticalCursorLable : FrameworkElement
    {
        public static readonly DependencyProperty ValueProperty =
            DependencyProperty.Register("Value", typeof(double), typeof(DateTimeVerticalCursorLable),
            new FrameworkPropertyMetadata(0.0, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

        public double Value
        {
            get { return (double)GetValue(ValueProperty); }
            set { SetValue(ValueProperty, value); }
        }

        /// <summary>
        /// 光标所在的时间
        /// </summary>
        public DateTime DateTimeValue
        {
            get { return Helper.FromPlotValue(Value); }
        }
    }

    /// <summary>
    /// 热力图
    /// </summary>
    public class Heatmap : FrameworkElement
    {
    }

    /// <summary>
    /// 调色板：数值范围对应颜色
    /// </summary>
    public class Palette
    {
        public Range<double> Range { get; set; }
    }

    /// <summary>
    /// 调色板图例
    /// </summary>
    public class PalettePanel : FrameworkElement
    {
        public Palette Palette { get; set; } = new Palette();
    }

    /// <summary>
    /// 折线图
    /// </summary>
    public class LineGraphEx : FrameworkElement
    {
        public IPointDataSource DataSource { get; set; }

        public Description Description { get; set; }
    }

    /// <summary>
    /// 雷达图（玫瑰图）绘图区
    /// </summary>
    [ContentProperty("Children")]
    public class RadarPlotter : FrameworkElement
    {
        public PlotterChildren Children { get; } = new PlotterChildren();

        /// <summary>
        /// 各个方向
        /// </summary>
        public RadarPlotterPart[] Parts { get; set; }
    }

    /// <summary>
    /// 雷达图的一个方向
    /// </summary>
    public class RadarPlotterPart
    {
        public string Title { get; set; }
    }

    /// <summary>
    /// 雷达图的一个点：角度（度）和值
    /// </summary>
    public class RadarPlotterData
    {
        public RadarPlotterData(double angle, double value)
        {
            Angle = angle;
            Value = value;
        }

        public double Angle { get; set; }

        public double Value { get; set; }
    }

    /// <summary>
    /// 雷达图上的多边形
    /// </summary>
    public class PolygonChart : FrameworkElement
    {
        public Brush Stroke { get; set; }

        public Brush Fill { get; set; }

        public ObservableDataSource<RadarPlotterData> DataSource { get; } = new ObservableDataSource<RadarPlotterData>();
    }

    /// <summary>
    /// 加载中的遮罩：Processing 之后为处理中，Done 之后为完成
    /// </summary>
    public class SystemLoadingControl : FrameworkElement
    {
        public bool IsDone { get; private set; }

        public void Processing()
        {
            IsDone = false;
        }

        public void Done()
        {
            IsDone = true;
        }
    }
}
