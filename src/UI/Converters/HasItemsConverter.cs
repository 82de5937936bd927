/*
 * Reports whether a bound value has at least one item, for showing or hiding lists.
 */
using System.Collections;
using System;
using System.Globalization;

namespace Lightning.MAUI.UI.Converters
{
    /// <summary>
    /// True for a collection with at least one item.
    /// </summary>
    public sealed class HasItemsConverter : Microsoft.Maui.Controls.IValueConverter
    {
        /// <summary>
        /// An ICollection is checked by Count. Any other IEnumerable is checked by a single
        /// MoveNext, which reads at most one element. Null or a non-enumerable value gives false.
        /// </summary>
        public object Convert(object? value, Type targetType, object? parameter, CultureInfo culture)
            => value is ICollection c ? c.Count > 0 : value is IEnumerable e && e.GetEnumerator().MoveNext();

        public object ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
