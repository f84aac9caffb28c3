/*
 * Code-behind for the email-entry page; it only loads the XAML markup.
 */
using System.Windows.Controls;
using Valvirel.Library.Extensions;

namespace valviRel.UI.ExternalEmail.AddContact
{
    public partial class EmailPageView : UserControl
    {
        public EmailPageView()
        {
            InitializeComponent();
        }
    }
}
