/*
 * Converts a byte and a byte list, bound through a WPF multi-binding, into a flag that is false
 * only when the byte's first occurrence is at the front of the list. Input it cannot check yields
 * true, and converting back is not supported.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
 
namespace IndoorPositioningSystem.Converters
{
    internal class IsNotFirstItemInList : IMultiValueConverter
    {
        public object Convert(Object[] values, Type targetType, Object parameter, CultureInfo culture)
        {
            // Both bindings must have resolved and there must be exactly two values; an unset
            // value or another count falls through to true.
            if (values.Length == 2 && values[0] != DependencyProperty.UnsetValue && values[1] != DependencyProperty.UnsetValue)
            {
                IList<byte> itemList;
                byte item;
                if ((itemList = values[0] as IList<byte>) != null
                    && values[1] is byte && (itemList.Contains(item = (byte)values[1])))
                {
                    // IndexOf finds the first match, so a list {5, 3, 5} with item 5 gives index 0
                    // and so false, even though 5 also appears later.
                    return (itemList.IndexOf(item) != 0);
                }
            }

            // Also reached when the first value is not a byte list, the second is not a byte, or
            // the byte is absent from the list.
            return true;
        }

        public object[] ConvertBack(Object value, Type[] targetTypes, Object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
