/*
 * MetroWindow code-behind for the custom dialog host; it only loads its XAML.
 */
using MahApps.Metro.Controls;

namespace valviRel.UI.Shared.Dialogs
{
    public partial class CustomDialog : MetroWindow
    {
        public CustomDialog()
        {
            InitializeComponent();
        }
    }
}
