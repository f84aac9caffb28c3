using System.Windows.Controls;

namespace valviRel.UI.OrganisationConfirmation
{
    public partial class OrganisationConfirmationView : UserControl
    {
        public OrganisationConfirmationView()
        {
            InitializeComponent();
        }
    }
}
