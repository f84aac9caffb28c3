/*
 * Code-behind for a view with a HelpText dependency property, registered with a null default, so a
 * binding or parent can supply a help string. The constructor loads the XAML content.
 */
using System.Windows;

namespace valviRel.UI.ExternalEmail.ContactCard
{
    public partial class EditGlobalContactDetailsView
    {
        public static readonly DependencyProperty HelpTextProperty =
            DependencyProperty.Register(
                nameof(HelpText),
                typeof(string),
                typeof(EditGlobalContactDetailsView),
                new PropertyMetadata(null));
        public string HelpText
        {
            get => (string)GetValue(HelpTextProperty);
            set => SetValue(HelpTextProperty, value);
        }

        public EditGlobalContactDetailsView() => InitializeComponent();
    }
}
