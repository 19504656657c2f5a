/*
 * WPF converter that displays a date value as yyyy-MM-dd and works in one direction only.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace EVMETOR.Food.Tools.Converters
{
    public class DateTimeFormatter : IValueConverter
    {

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // The value is converted to text and parsed again with DateTime.Parse under the
            // thread's current culture, not the culture argument, and the time of day is dropped.
            // Null or unparseable input throws instead of showing a placeholder.
            return DateTime.Parse(value.ToString()).ToString("yyyy-MM-dd");
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Editing through a TwoWay binding that uses this converter throws
            // NotSupportedException.
            throw new NotSupportedException();
        }
    }
}
