// Stand-in for DynamicDataDisplay (outside WPF chart library that can't be had): only the types
// and members that WindDataView and its XAML use. Nothing is drawn; objects hold what is set.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using System.Windows.Media;
using Microsoft.Research.DynamicDataDisplay.Charts;

[assembly: XmlnsDefinition("http://research.microsoft.com/DynamicDataDisplay/1.0", "Microsoft.Research.DynamicDataDisplay")]

namespace Microsoft.Research.DynamicDataDisplay
{
    /// <summary>
    /// 图表下方的说明文字
    /// </summary>
    public class Footer : ContentControl
    {
    }

    public static class ColorHelper
    {
        private static readonly Random _random = new Random();

        /// <summary>
        /// 每次一个新的、未冻结的随机颜色画刷
        /// </summary>
        public static SolidColorBrush RandomBrush
        {
            get
            {
                var rgb = new byte[3];
                _random.NextBytes(rgb);
                return new SolidColorBrush(Color.FromRgb(rgb[0], rgb[1], rgb[2]));
            }
        }
    }

    public class Description
    {
        public string DescriptionString { get; set; }

        public string Brief
        {
            get { return DescriptionString; }
        }
    }

    public class PenDescription : Description
    {
    }

    /// <summary>
    /// 垂直方向限定在固定高度范围内
    /// </summary>
    public class FixedVerticalRangeRestriction
    {
        public Range<double> Range { get; set; }
    }
}

namespace Microsoft.Research.DynamicDataDisplay.Charts
{
    public struct Range<T>
    {
        public Range(T min, T max)
        {
            Min = min;
            Max = max;
        }

        public T Min { get; }

        public T Max { get; }
    }

    public static class NewLegend
    {
        public static readonly DependencyProperty DescriptionProperty =
            DependencyProperty.RegisterAttached("Description", typeof(string), typeof(NewLegend), new PropertyMetadata(null));

        public static string GetDescription(DependencyObject obj)
        {
            return (string)obj.GetValue(DescriptionProperty);
        }

        public static void SetDescription(DependencyObject obj, string value)
        {
            obj.SetValue(DescriptionProperty, value);
        }
    }
}

namespace Microsoft.Research.DynamicDataDisplay.Charts.Axes
{
    public class LabelTickInfo<T>
    {
        public T Tick { get; set; }
    }

    public class NumericLabelProvider
    {
        public Func<LabelTickInfo<double>, string> CustomFormatter { get; set; }
    }

    public class NumericAxis
    {
        public NumericLabelProvider LabelProvider { get; } = new NumericLabelProvider();
    }
}

namespace Microsoft.Research.DynamicDataDisplay.DataSources
{
    public interface IPointDataSource
    {
    }

    public class EnumerableDataSource<T> : IPointDataSource
    {
        public EnumerableDataSource(IEnumerable<T> data)
        {
            Data = data;
        }

        public IEnumerable<T> Data { get; }
    }

    public class ObservableDataSource<T> : IPointDataSource
    {
        public ObservableCollection<T> Collection { get; } = new ObservableCollection<T>();

        public void AppendMany(IEnumerable<T> items)
        {
            foreach (var item in items)
                Collection.Add(item);
        }
    }

    public static class DataSourceExtensions
    {
        public static IPointDataSource AsDataSource(this IEnumerable<Point> points)
        {
            return new EnumerableDataSource<Point>(points);
        }
    }
}
