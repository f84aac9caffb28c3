using System.Windows.Controls;

namespace valviRel.UI.ReceptionStreamManagement
{
    public partial class ReceptionStreamManagementView : UserControl
    {
        public ReceptionStreamManagementView()
        {
            InitializeComponent();
        }
    }
}
