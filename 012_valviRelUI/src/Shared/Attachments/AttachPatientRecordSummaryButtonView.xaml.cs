/*
 * Code-behind for a WPF user control whose constructor only loads the control's XAML markup.
 */
using System.Windows.Controls;

namespace valviRel.UI.Shared.Attachments
{
    public partial class AttachPatientRecordSummaryButtonView : UserControl
    {
        public AttachPatientRecordSummaryButtonView()
        {
            InitializeComponent();
        }
    }
}
