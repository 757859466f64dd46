/*
 * Works like the degrees converter but negates the factor in both directions, so the displayed
 * degrees carry the opposite sign to the stored radians. Because both directions negate,
 * converting and converting back restores the original sign.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using Racelogic.Core;
 
namespace IndoorPositioningSystem.Converters
{
    public class RadiansToInvertedDegreesConverter : IValueConverter
    {
        #region IValueConverter Members
        public object Convert(object value, Type targetType, Object parameter, CultureInfo culture)
        {
            return System.Convert.ToDouble(value) * -Maths.RadiansToDegrees;
        }
 
        public object ConvertBack(object value, Type targetType, Object parameter, CultureInfo culture)
        {
            double doubleValue = 0;
            if (value is string)
                double.TryParse((string)value, out doubleValue);
            else
                doubleValue = (double)value;
            // The negation here undoes the one in Convert; a string that does not parse gives 0,
            // and a non-double, non-string value throws on the cast.
            return doubleValue * -Maths.DegreesToRadians;
        }
        #endregion
    }
}
