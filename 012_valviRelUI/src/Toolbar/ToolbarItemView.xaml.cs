using System.Windows.Controls;

namespace valviRel.UI.Toolbar
{
    /// <summary>
    /// Interaction logic for ToolbarItemView.xaml
    /// </summary>
    public partial class ToolbarItemView : UserControl
    {
        /// <summary>
        /// The markup is empty, so this control renders nothing by itself.
        /// </summary>
        public ToolbarItemView()
        {
            InitializeComponent();
        }
    }
}
