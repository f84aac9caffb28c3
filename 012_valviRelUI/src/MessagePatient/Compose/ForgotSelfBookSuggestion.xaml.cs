/*
 * Code-behind for a user control whose constructor only loads its XAML-defined layout.
 */
using System.Windows.Controls;

namespace valviRel.UI.MessagePatient.Compose
{
    public partial class ForgotSelfBookSuggestion : UserControl
    {
        public ForgotSelfBookSuggestion()
        {
            InitializeComponent();
        }
    }
}
