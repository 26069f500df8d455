// Stand-in for LidarWare.Controls.WPF.DateTimePicker (outside code that can't be had): a plain
// text box that a user types a date and time into, e.g. "2015-06-01 08:30:00".
using System;
using System.Globalization;
using System.Windows.Controls;

namespace LidarWare.Controls.WPF
{
    public class DateTimePicker : TextBox
    {
        public const string Format = "yyyy-MM-dd HH:mm:ss";

        public DateTimePicker()
        {
            ToolTip = Format;
        }

        /// <summary>
        /// 输入的日期时间；文本不能解析为日期时间时为 null。设置时按 Format 显示，null 清空文本。
        /// </summary>
        public DateTime? SelectedDateTime
        {
            get
            {
                string text = (Text ?? string.Empty).Trim();
                DateTime dt;
                if (DateTime.TryParseExact(text, Format, CultureInfo.InvariantCulture, DateTimeStyles.None, out dt))
                    return dt;
                if (DateTime.TryParse(text, CultureInfo.CurrentCulture, DateTimeStyles.None, out dt))
                    return dt;
                return null;
            }
            set
            {
                Text = value.HasValue ? value.Value.ToString(Format, CultureInfo.InvariantCulture) : string.Empty;
            }
        }
    }
}
