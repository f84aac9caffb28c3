/*
 * Code-behind for UpdatedContactSuccess; it only loads the control's XAML content.
 */
using System.Windows.Controls;

namespace valviRel.UI.ExternalEmail
{
    public partial class UpdatedContactSuccess : UserControl
    {
        public UpdatedContactSuccess()
        {
            InitializeComponent();
        }
    }
}
