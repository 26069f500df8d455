// Stand-in for AVORS.DataVisualBuilder (outside library that can't be had): only the types and
// members that WindDataView and its XAML use. The builder draws nothing; it holds the plot parts
// and data it is given and the handlers attached to it.
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using LidarWare.Controls.WPF;

namespace AVORS.DataVisualBuilder
{
    /// <summary>
    /// 图形的投影方式
    /// </summary>
    public enum GraphProjection
    {
        UsePolarMode,
        UseMercartor
    }

    /// <summary>
    /// 一个距离门的风数据
    /// </summary>
    public class WindSimpleData
    {
        public float Range { get; set; }

        public float WindDirection { get; set; }

        public float WindSpeed { get; set; }

        public float WindSNR { get; set; }

        public float VerticalAirFlow { get; set; }
    }

    /// <summary>
    /// 一个时刻的风廓线
    /// </summary>
    public class WindProfileData
    {
        public DateTime AcquiredAt { get; set; }

        public WindSimpleData[] ProfileData { get; set; }
    }

    /// <summary>
    /// 按数据类型在绘图区上生成热力图、风矢图和光标所在的廓线
    /// </summary>
    public class DataVisualBuilder
    {
        public const int FlagSpeed = 1;
        public const int FlagDirection = 2;
        public const int FlagVertical = 3;
        public const int PowerSpectrum = 4;

        public DataVisualBuilder(Plotter2DEx plotter, Heatmap heatmap, WindBarbChart windBarbChart, DateTimeVerticalCursorLable cursor)
        {
            Plotter = plotter;
            Heatmap = heatmap;
            WindBarbChart = windBarbChart;
            Cursor = cursor;
        }

        public Plotter2DEx Plotter { get; }

        public Heatmap Heatmap { get; }

        public WindBarbChart WindBarbChart { get; }

        public DateTimeVerticalCursorLable Cursor { get; }

        /// <summary>
        /// 加入的数据，每项为 (数据类型, 数据)
        /// </summary>
        public List<KeyValuePair<int, object>> Datas { get; } = new List<KeyValuePair<int, object>>();

        /// <summary>
        /// 当前生成的图形的数据类型
        /// </summary>
        public int GraphDataType { get; private set; }

        public bool IsUpdateSuspended { get; private set; }

        /// <summary>
        /// 光标移动时，热力图上光标所在的廓线
        /// </summary>
        public event Action<List<Point>> PlotVerticalCursorChanged;

        /// <summary>
        /// 光标移动时，垂直风速图上光标所在的廓线
        /// </summary>
        public event Action<List<Point>> VerticalWindSpeedCursorChanged;

        /// <summary>
        /// 光标移动时，风矢图上光标所在的各距离门
        /// </summary>
        public event Action<List<WindSimpleData>> WindBarbVerticalCursorChanged;

        /// <summary>
        /// 选择的垂直位置改变时光标所在的廓线
        /// </summary>
        public event Action<List<Point>> PlotVerticalSelectionChanged;

        /// <summary>
        /// 选中一种数据类型的热力图
        /// </summary>
        public event Action<int> HeatmapSelected;

        /// <summary>
        /// 移除一种数据类型的热力图
        /// </summary>
        public event Action<int> HeatmapRemoving;

        public void ClearData()
        {
            Datas.Clear();
        }

        public void SuspendUpdate()
        {
            IsUpdateSuspended = true;
        }

        public void ResumeUpdate()
        {
            IsUpdateSuspended = false;
        }

        public void AddData(int[] dataTypes, object[] datas)
        {
            for (int i = 0; i < dataTypes.Length; ++i)
                Datas.Add(new KeyValuePair<int, object>(dataTypes[i], datas[i]));
        }

        /// <summary>
        /// 加入一条廓线：每个距离门一个值，起始距离、仰角方向、距离门间隔、时间和投影方式
        /// </summary>
        public void AddData(int dataType, float[] datas, float angle, float start, float bin, DateTime time, GraphProjection projection)
        {
            Datas.Add(new KeyValuePair<int, object>(dataType, datas));
        }

        public void BegeinMakeGraph()
        {
        }

        public void MakeGraph(int dataType)
        {
            GraphDataType = dataType;
        }

        public void EndMakeGraph()
        {
        }
    }

    /// <summary>
    /// 数据类型的名称
    /// </summary>
    public class WindDataTypeToNameConverter
    {
        public static string GetDataTypeNameByDataType(int dataType)
        {
            switch (dataType)
            {
                case DataVisualBuilder.FlagSpeed:
                    return "风速";
                case DataVisualBuilder.FlagDirection:
                    return "风向";
                case DataVisualBuilder.FlagVertical:
                    return "垂直风速";
                case DataVisualBuilder.PowerSpectrum:
                    return "功率谱";
                default:
                    return string.Empty;
            }
        }
    }

    /// <summary>
    /// 风矢图
    /// </summary>
    public class WindBarbChart : FrameworkElement
    {
    }

    public class SelectedDataTypeChangedEventArgs : EventArgs
    {
        public int DataType { get; set; }
    }

    /// <summary>
    /// 数据类型选择器
    /// </summary>
    public class DataTypeVisualSelector : Control
    {
        public static readonly DependencyProperty SelectedDataTypeProperty =
            DependencyProperty.Register("SelectedDataType", typeof(int), typeof(DataTypeVisualSelector),
            new PropertyMetadata(DataVisualBuilder.FlagSpeed));

        public int SelectedDataType
        {
            get { return (int)GetValue(SelectedDataTypeProperty); }
            set { SetValue(SelectedDataTypeProperty, value); }
        }

        public event EventHandler<SelectedDataTypeChangedEventArgs> SelectedDataTypeChanged;
    }
}
