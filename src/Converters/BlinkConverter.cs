using System;
using System.Globalization;
using System.Windows.Data;

namespace IndoorPositioningSystem.Converters
{
    /// <summary>
    /// Converter that converts BeaconStatus Enum to a string value of "blink" if the
    /// status is Configuring.
    /// </summary>
    public class BlinkConverter : IValueConverter
    {
        /// <summary>
        /// Returns "blink" only for Configuring, and an empty string, never null, otherwise. The
        /// value must be a boxed BeaconStatus.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            string modifier = "";
            if ((BeaconStatus)value == BeaconStatus.Configuring)
                modifier = "blink";
            return modifier;
        }
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }

    }
}
