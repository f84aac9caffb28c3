/*
 * A value converter that picks a DataTemplate from a bound value: boolean true selects the
 * scanning template, while false, null or any non-boolean selects the entry template. Both
 * templates are assigned as properties from XAML, and converting back throws.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace valviRel.UI.ExternalEmail
{
    public class SendToViewTemplateSelector : IValueConverter
    {
        // This property is used to programmetically assign a DataTemplate from xaml

        public DataTemplate EmailAddressEntryTemplate { get; set; }
        public DataTemplate EmailAddressScanningTemplate { get; set; }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value switch
            {
                bool isScanning when isScanning => this.EmailAddressScanningTemplate,
                _ => this.EmailAddressEntryTemplate
            };
        }

        public object
            ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) =>
            throw new NotImplementedException();
    }
}
