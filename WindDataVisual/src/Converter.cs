/*
 * Two one-way WPF binding converters work on boxed float values, and both throw from ConvertBack.
 * One returns the magnitude, with NaN for null. The other maps the sign of a vertical wind speed
 * to a brush: red for positive, steel blue for negative, transparent for zero or null.
 */
using System;
using System.Windows.Data;
using System.Windows.Media;

namespace WindDataVisual
{
	public class ABSConverter : IValueConverter
	{

		#region IValueConverter Members

		public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			if (value == null)
				return double.NaN;
			// The unboxing cast needs exactly a boxed float; a boxed double or int throws
			// InvalidCastException.
			return Math.Abs(((float)value));
		}

		public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			throw new NotImplementedException();
		}

		#endregion
	}
	public class VerticalWindSpeedToColorConverter : IValueConverter
	{
		#region IValueConverter Members

		public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			if (value == null)
				return Brushes.Transparent;
			Brush brush;
			// Same exact-float unboxing rule as the magnitude converter.
			float vertical = ((float)value);
			if (vertical == 0)
				brush = Brushes.Transparent;
			else if (vertical > 0)
				brush = Brushes.Red;
			else
				brush = Brushes.SteelBlue;
			return brush;
		}

		public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			throw new NotImplementedException();
		}

		#endregion
	}
}
