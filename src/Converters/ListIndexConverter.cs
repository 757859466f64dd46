using System;
using System.Collections.Generic;
using System.Globalization;
using System.Windows.Data;

namespace IndoorPositioningSystem.Converters
{
    /// <summary>
    /// Converter to provide the index value of the list containing the first object, offset by the
    /// second parameter given to the converter. Used in Point Fields to indicate which beacon the surveyed
    /// point information is for, and to select correct coordinates for next point.
    /// </summary>
    internal class ListIndexConverter : IMultiValueConverter
    {
        /// <summary>
        /// The place to convert the block of objects given to the converter.
        /// </summary>
        /// <param name="values"> The array of objects passed to the converter from the view.
        /// The first object given must be a list object.
        /// The second object given from the view is used for IndexOf the first list object.
        /// </param>
        /// <param name="targetType">The output of the converter must be able to be cast to this type</param>
        /// <param name="parameter">This object is Offset added to the IndexOf in the list.
        /// This must be convertable to Int32.</param>
        /// <param name="culture">Culture info for language code</param>
        /// <returns>The location of the object in the list plus the offset</returns>
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            // Stays 0 when parameter is missing, not a string or not an integer, because TryParse
            // writes 0 on failure.
            int offset = 0;
            string text = parameter as string;
            if (text != null)
                Int32.TryParse(text, out offset);

            // values needs at least two entries. A Beacon list is tried first, and if values[1] is
            // not a Beacon the byte-list case is tried next. A null values[1] gives "".
            IList<Beacon> beacons = values[0] as IList<Beacon>;
            Beacon beacon;
            // first try Beacon list
            if (beacons != null)
            {
                beacon = values[1] as Beacon;
                if (beacon != null)
                {
                    // IndexOf gives -1 for a missing item and the offset shifts that too, so
                    // offset 1 turns a missing item into "0". An item at index 2 with parameter
                    // "1" gives "3". The result is always a string.
                    return (beacons.IndexOf(beacon) + offset).ToString();
                }
            }

            // List<byte> does not override Equals, so IndexOf matches the same list instance, not
            // a list with equal contents.
            IList<List<byte>> points = values[0] as IList<List<byte>>;
            List<byte> point;
            if (points != null)
            {
                point = values[1] as List<byte>;
                if (point != null)
                {
                    return (points.IndexOf(point) + offset).ToString();
                }
            }

            // if both fail then return -1 indicating that it can't be found in the list
            if (values[1] == null)
                return "";
            return "-1";
            
        }

        /// <summary>
        /// The method is never actually used, but must be included to override.
        /// </summary>
        /// <param name="value">Value passed to ConvertBack</param>
        /// <param name="targetTypes">Targettype checking for ConvertBack</param>
        /// <param name="parameter">Data for ConvertBack</param>
        /// <param name="culture">Language code for ConvertBack</param>
        /// <returns>Nothing</returns>
        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }

    }
}
