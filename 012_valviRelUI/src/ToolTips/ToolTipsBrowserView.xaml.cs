using System.Windows.Controls;

namespace valviRel.UI.ToolTips
{
    public partial class ToolTipsBrowserView : UserControl
    {
        public ToolTipsBrowserView()
        {
            InitializeComponent();
        }
    }
}
