/*
 * Shows a radian value as degrees by multiplying by the Maths factor. It converts edited degrees
 * back to radians with the opposite factor, accepting either a string or a boxed double.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using Racelogic.Core;
 
namespace IndoorPositioningSystem.Converters
{
    public class RadiansToDegreesConverter : IValueConverter
    {
        #region IValueConverter Members
        public object Convert(object value, Type targetType, Object parameter, CultureInfo culture)
        {
            return System.Convert.ToDouble(value) * Maths.RadiansToDegrees;
        }
 
        public object ConvertBack(object value, Type targetType, Object parameter, CultureInfo culture)
        {
            double doubleValue = 0;
            // A string that fails to parse leaves doubleValue at 0, so 0 radians is written back;
            // a non-string value that is not a boxed double throws on the cast.
            if (value is string)
                double.TryParse((string)value, out doubleValue);               
            else
                doubleValue = (double)value;
            return doubleValue * Maths.DegreesToRadians;
        }
        #endregion
    }
}
