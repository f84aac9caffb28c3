/*
 * Builds a Thickness for a multi-binding from up to four values in left, top, right, bottom order,
 * and splits a Thickness back into four doubles.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace valviRel.UI
{
    public class MultiValuesThicknessConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            var left = GetDouble(values, 0);
            var top = GetDouble(values, 1);
            var right = GetDouble(values, 2);
            var bottom = GetDouble(values, 3);
            return new Thickness(left, top, right, bottom);
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            if (value is Thickness thickness)
            {
                return new object[] { thickness.Left, thickness.Top, thickness.Right, thickness.Bottom };
            }

            // Anything other than a Thickness goes back as four zeros.
            return new object[] { 0D, 0D, 0D, 0D };
        }

        private double GetDouble(object[] values, int index)
        {
            // Missing, null or unparsable entries become 0. Text is parsed under the current
            // thread culture, not the culture argument, so an int 3 gives 3.
            return index < values.Length && values[index] != null && double.TryParse(values[index].ToString(), out var result)
                ? result
                : 0;
        }
    }
}
