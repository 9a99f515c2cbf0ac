/*
 * Value converters for one-way bindings: one turns a DateTime into local time, one formats a
 * time-of-day span as clock text, and one negates a bool. Each ConvertBack throws
 * NotImplementedException, so a two-way binding that writes back through them fails.
 */
using System;
using System.Globalization;
using Xamarin.Forms;

namespace MelveLia.Converters
{
    public class DateToLocalConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // The value must be a boxed DateTime. A Kind of Local is returned unchanged, and Utc
            // or Unspecified is converted as if it were UTC.
            return ((DateTime)value).ToLocalTime();
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }

    public class TimespanConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Adds the span to today's midnight, then formats it with the thread's current culture
            // rather than the culture argument. Under en-US, 13:05 gives "1:05 PM", and 25:00
            // rolls into tomorrow and shows "1:00 AM".
            return DateTime.Today.Add((TimeSpan)value).ToString("h:mm tt");
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }

    public class InverseBooleanConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return !(bool)value;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
