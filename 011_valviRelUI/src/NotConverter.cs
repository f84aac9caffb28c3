/*
 * Negates a nullable bool in both directions, so a two-way binding gets the same inversion back.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace valviRel.UI
{
    /// <summary>
    /// Converts a nullable bool value to a opposite nullable bool value
    /// </summary>
    public sealed class NotConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var nullableBool = value as bool?;
            // Example: true gives false, while null or any value that is not a bool gives null.
            return nullableBool == null ? null : (bool?)(!nullableBool.GetValueOrDefault());
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var nullableBool = value as bool?;
            return nullableBool == null ? null : (bool?)(!nullableBool.GetValueOrDefault());
        }
    }
}
