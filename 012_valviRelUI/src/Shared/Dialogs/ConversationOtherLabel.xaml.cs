/*
 * Code-behind for a dialog view whose layout is declared in XAML; it only loads that markup.
 */
using System.Windows.Controls;

namespace valviRel.UI.Shared.Dialogs
{
    public partial class ConversationOtherLabel : UserControl
    {
        public ConversationOtherLabel()
        {
            InitializeComponent();
        }
    }
}
