/*
 * Picks one byte out of a bound list for one-way display, using the converter parameter as a
 * decimal index; ConvertBack throws.
 */
using System;
using System.Collections;
using System.Globalization;
using System.Windows.Data;

namespace IndoorPositioningSystem.Converters
{
    internal class PingTableElementConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            IList list = value as IList;
            if (list != null)
            {
                var s = parameter as string;
                if (s != null)
                {
                    // byte.Parse throws on text outside 0–255. An index at or past the end, a
                    // non-list value or a non-string parameter gives null. For example, parameter
                    // "2" on a five-item list returns list[2].
                    byte index = byte.Parse(s);
                    if (list.Count > index)
                        return (byte)list[index];
                }
            }
            return null;
        }
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }

    }
}
