using System.Windows.Controls;

namespace valviRel.UI.Settings
{
    public partial class MachineDetailsView : UserControl
    {
        public MachineDetailsView()
        {
            InitializeComponent();
        }
    }
}
