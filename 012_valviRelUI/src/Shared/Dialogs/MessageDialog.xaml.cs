/*
 * Code-behind for the message dialog view; the layout lives in XAML.
 */
using System.Windows.Controls;

namespace valviRel.UI.Shared.Dialogs
{
    public partial class MessageDialog : UserControl
    {
        public MessageDialog()
        {
            InitializeComponent();
        }
    }
}
