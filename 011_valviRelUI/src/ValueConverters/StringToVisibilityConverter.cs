/*
 * Shows an element when the bound string equals the converter parameter, with an optional
 * inversion. Conversion runs one way only.
 */
using System;
using System.Windows;
using System.Windows.Data;

namespace valviRel.UI.ValueConverters
{
    /// <summary>
    /// XAML converter to produce <see cref="Visibility"/> from string value
    /// </summary>
    public class StringToVisibilityConverter : IValueConverter
    {
        public bool? Invert { get; set; }

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            var paramAsString = parameter as string;
            if (paramAsString == null)
            {
                // A missing or non-string ConverterParameter throws here during binding, instead
                // of being treated as a non-match.
                throw new ArgumentException("Provided parameter must be a string");
            }

            // Uses ordinal, case-sensitive equality; a null or non-string value counts as no
            // match.
            var predicate = value is string stringValue && paramAsString.Equals(stringValue);

            // A null Invert behaves the same as false.
            if (Invert != null)
            {
                if (Invert.Value)
                {
                    predicate = !predicate;
                }
            }
            // Non-matches collapse the element, so it takes up no layout space, rather than hiding
            // it.
            return predicate ? Visibility.Visible : Visibility.Collapsed;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return Binding.DoNothing;
        }
    }
}
