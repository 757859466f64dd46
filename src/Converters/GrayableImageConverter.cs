using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using System.Windows.Media.Imaging;

namespace IndoorPositioningSystem.Converters
{
    /// <summary>
    /// Converter to Convert a boolean to a greyscale BitMapFrame for image loading and use.
    /// </summary>
    internal class GrayableImageConverter : IValueConverter
    {
        /// <summary>
        /// parameter is the base image name and value is a boxed bool. False selects the grey
        /// variant, e.g. "Save" becomes Save_Grey.png.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Only ensures an Application exists before the pack URI below is built.
            Converter.LoadResourceFileIfRequired();
            // Load color image of selected image name
            string imageName = parameter as string;
            // If NOT enabled convert to grey
            if (!(bool)value)
            {
                imageName += "_Grey";
            }
            BitmapFrame bmp;
            try
            {
                bmp = BitmapFrame.Create(new Uri(@"pack://application:,,,../Images/" + imageName + ".png"));
            }
            catch
            {
                // Any load failure is reported as an ArgumentException against parameter, and the
                // original exception is not kept.
                throw new System.ArgumentException(imageName + ".png file not found", "parameter");
            }
            
            return bmp;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
