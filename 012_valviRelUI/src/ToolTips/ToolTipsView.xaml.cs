using System.Windows.Controls;

namespace valviRel.UI.ToolTips
{
    public partial class ToolTipsView : UserControl
    {
        public ToolTipsView()
        {
            InitializeComponent();
        }
    }
}
