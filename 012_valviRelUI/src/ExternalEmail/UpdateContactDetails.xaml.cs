/*
 * Code-behind for a WPF user control that only loads its markup.
 */
using System.Windows.Controls;

namespace valviRel.UI.ExternalEmail
{
    public partial class UpdateContactDetails : UserControl
    {
        public UpdateContactDetails()
        {
            InitializeComponent();
        }
    }
}
