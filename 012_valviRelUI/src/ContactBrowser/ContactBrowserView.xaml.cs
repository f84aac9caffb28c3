/*
 * Once the contact browser view has loaded, focus moves to the search box's inner text control, so
 * typing goes straight into search.
 */
using System.Windows.Controls;
using valviRel.ServiceLayer.Chain;

namespace valviRel.UI.ContactBrowser
{
    /// <summary>
    /// Interaction logic for ContactBrowserView.xaml
    /// </summary>
    public partial class ContactBrowserView : UserControl
    {
        public ContactBrowserView()
        {
            InitializeComponent();

            Loaded += (sender, args) =>
            {
                // Focusable is set first because Focus does nothing on an element that cannot take
                // focus.
                SearchTextBox.TextBoxControl.Focusable = true;
                SearchTextBox.TextBoxControl.Focus();
            };
        }
    }
}
