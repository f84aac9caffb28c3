/*
 * Code-behind for a WPF user control whose constructor only loads its XAML-defined layout.
 */
using valviRel.ServiceLayer;
using valviRel.Shared;
using System.Windows.Controls;

namespace valviRel.UI.MessagePatient.Compose
{
    public partial class AdviceMessageComposeView : UserControl
    {
        public AdviceMessageComposeView()
        {
            InitializeComponent();
        }
    }
}
