/*
 * Code-behind for the add-contact wizard's view; it only loads the XAML markup.
 */
using System.Windows.Controls;
using Valvirel.Library.Extensions;
using valviRel.ServiceLayer.Interfaces;

namespace valviRel.UI.ExternalEmail.AddContact
{
    public partial class AddContactWizardView : UserControl
    {
        public AddContactWizardView()
        {
            InitializeComponent();
        }
    }
}
