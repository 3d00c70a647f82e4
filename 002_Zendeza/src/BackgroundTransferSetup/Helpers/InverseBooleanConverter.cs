using System;
using System.Globalization;
using System.Windows.Data;

namespace BackgroundTransferSetup.Helpers
{
    /// <summary>
    /// Binds a control to the opposite of a flag, both ways: the Windows authentication radio
    /// button is checked when UseSqlAuthentication is false.
    /// </summary>
    public class InverseBooleanConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return !(value is bool && (bool)value);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return Convert(value, targetType, parameter, culture);
        }
    }
}
