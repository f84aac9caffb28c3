/*
 * Code-behind for a WPF user control that only loads its markup.
 */
using System.Windows.Controls;

namespace valviRel.UI.ExternalEmail
{
    public partial class SelectedContactView : UserControl
    {
        public SelectedContactView()
        {
            InitializeComponent();
        }
    }
}
