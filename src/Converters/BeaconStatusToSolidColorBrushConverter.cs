/*
 * Maps a BeaconStatus value to a SolidColorBrush from Colours.xaml so that views can colour
 * beacons by their state. Convert first makes sure that dictionary is merged into the application
 * resources, then looks up a brush by key. ConvertBack throws, so bindings must be one-way.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using System.Windows.Media;

namespace IndoorPositioningSystem.Converters
{
    /// <summary>
    /// Converter to Convert BeaconStatus Enum to a colour for graphical representation
    /// </summary>
    internal class BeaconStatusToSolidColorBrushConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            Converter.LoadResourceFileIfRequired(@"Dictionaries\Colours.xaml");

            // This is the fallback brush for any status not listed below; BeaconNotSet itself maps
            // to a different key, StatusNotSetInRange.
            SolidColorBrush brush = (SolidColorBrush)Application.Current.Resources["StatusNotSet"];
            // The cast throws if value is null or is not a boxed BeaconStatus.
            switch ((BeaconStatus)value)
            {
                case BeaconStatus.BeaconNotSet:
                    brush = (SolidColorBrush)Application.Current.Resources["StatusNotSetInRange"];
                    break;
                case BeaconStatus.BeaconConfigured:
                    brush = (SolidColorBrush)Application.Current.Resources["StatusOk"];
                    break;
                case BeaconStatus.Configuring:
                    brush = (SolidColorBrush)Application.Current.Resources["StatusConfiguring"];
                    break;
                case BeaconStatus.Error:
                    brush = (SolidColorBrush)Application.Current.Resources["StatusError"];
                    break;
            }
            return brush;
        }
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }

    }
}
