using System;
using System.ComponentModel;
using System.Globalization;
using System.Reflection;
using System.Windows.Data;
using IndoorPositioningSystem.ViewModels;

namespace IndoorPositioningSystem.Converters
{
    /// <summary>
    /// Converter to show an enum value by its description; a message format by its readable name,
    /// and a value without a description by its name.
    /// </summary>
    public class EnumDescriptionConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is PositionOutputData.RxMessageFormat format)
                return PositionOutputData.GetFormatName(format);
            return value?.GetType().GetField(value.ToString())?.GetCustomAttribute<DescriptionAttribute>()?.Description ?? value?.ToString();
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
