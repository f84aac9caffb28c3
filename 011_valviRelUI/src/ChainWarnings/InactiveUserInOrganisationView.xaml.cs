using System.Windows.Controls;

namespace valviRel.UI.ChainWarnings
{
    public partial class InactiveUserInOrganisationView : UserControl
    {
        public InactiveUserInOrganisationView()
        {
            InitializeComponent();
        }
    }
}
