using System.Windows.Controls;

namespace valviRel.UI.Toolbar
{
    /// <summary>
    /// The toolbar's connection issue bar, shown above or below the toolbar.
    /// </summary>
    public partial class ConnectionStatusBarView : UserControl
    {
        public ConnectionStatusBarView()
        {
            InitializeComponent();
        }
    }
}
