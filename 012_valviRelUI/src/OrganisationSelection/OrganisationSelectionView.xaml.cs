using System.Windows.Controls;

namespace valviRel.UI.OrganisationSelection
{
    public partial class OrganisationSelectionView : UserControl
    {
        public OrganisationSelectionView()
        {
            InitializeComponent();
        }
    }
}
