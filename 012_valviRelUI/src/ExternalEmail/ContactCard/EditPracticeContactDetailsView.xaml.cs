/*
 * Code-behind for a view that exposes a HelpText dependency property, null by default, so a host
 * or binding can set a help string. InitializeComponent builds the XAML-defined content on
 * construction.
 */
using System.Windows;

namespace valviRel.UI.ExternalEmail.ContactCard
{
    public partial class EditPracticeContactDetailsView
    {
        public static readonly DependencyProperty HelpTextProperty =
            DependencyProperty.Register(
                nameof(HelpText),
                typeof(string),
                typeof(EditPracticeContactDetailsView),
                new PropertyMetadata(null));
        public string HelpText
        {
            get => (string)GetValue(HelpTextProperty);
            set => SetValue(HelpTextProperty, value);
        }

        public EditPracticeContactDetailsView() => InitializeComponent();
    }
}
