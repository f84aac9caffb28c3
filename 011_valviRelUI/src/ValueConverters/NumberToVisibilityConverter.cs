/*
 * Maps an integer binding value to a WPF Visibility using optional thresholds set in XAML, and
 * falls back to Default otherwise. Conversion runs one way only.
 */
using System;
using System.Windows;
using System.Windows.Data;

namespace valviRel.UI.ValueConverters
{
    public class NumberToVisibilityConverter : IValueConverter
    {
        public int? VisibleWhen { get; set; }
        public int? VisibleWhenGreaterThan { get; set; }
        public int? CollapsedWhen { get; set; }
        public int? HiddenWhen { get; set; }
        /// <summary>
        /// Visibility.Visible is the enum's zero value, so Default is Visible unless XAML sets it.
        /// </summary>
        public Visibility Default { get; set; }

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Values that are not a boxed int, such as null, a long or a string, skip every rule
            // and return Default.
            if (value is int intValue)
            {
                // The rules are tested in order and the first match wins. For example, with
                // VisibleWhen=0 and CollapsedWhen=0, a value of 0 gives Visible.
                if (VisibleWhen != null && VisibleWhen.Equals(intValue)) return Visibility.Visible;
                if (VisibleWhenGreaterThan != null && intValue > VisibleWhenGreaterThan) return Visibility.Visible;
                if (CollapsedWhen != null && CollapsedWhen.Equals(intValue)) return Visibility.Collapsed;
                if (HiddenWhen != null && HiddenWhen.Equals(intValue)) return Visibility.Hidden;
            }

            return Default;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Returning DoNothing leaves the source value untouched when the target changes.
            return Binding.DoNothing;
        }
    }
}
