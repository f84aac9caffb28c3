using System.Windows.Controls;

namespace valviRel.UI.PatientThread
{
    /// <summary>
    /// Interaction logic for QuickReplyMessageView.xaml
    /// </summary>
    public partial class QuickReplyMessageView : UserControl
    {
        /// <summary>
        /// View only; it has no logic of its own.
        /// </summary>
        public QuickReplyMessageView()
        {
            InitializeComponent();
        }
    }
}
