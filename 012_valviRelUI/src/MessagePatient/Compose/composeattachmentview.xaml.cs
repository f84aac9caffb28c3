/*
 * Code-behind whose constructor only loads the attachment view's XAML-defined layout.
 */
using System.Windows.Controls;

namespace valviRel.UI.MessagePatient.Compose
{
    public partial class ComposeAttachmentView
    {
        public ComposeAttachmentView()
        {
            InitializeComponent();
        }
    }
}
