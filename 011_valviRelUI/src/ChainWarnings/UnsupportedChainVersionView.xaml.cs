using System.Windows.Controls;

namespace valviRel.UI.ChainWarnings
{
    public partial class UnsupportedChainVersionView : UserControl
    {
        public UnsupportedChainVersionView()
        {
            InitializeComponent();
        }
    }
}
