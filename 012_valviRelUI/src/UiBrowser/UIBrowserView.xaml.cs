/*
 * Code-behind for the UI browser control; it only loads its XAML layout.
 */
namespace valviRel.UI.UiBrowser
{
    using System.Windows.Controls;

    public partial class UiBrowserView : UserControl
    {
        public UiBrowserView()
        {
            InitializeComponent();
        }
    }
}
