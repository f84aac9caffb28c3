/*
 * Code-behind for a WPF user control; it only loads its XAML markup.
 */
using System.Windows.Controls;

namespace valviRel.UI.About
{
    public partial class RegionSettingsView : UserControl
    {
        public RegionSettingsView()
        {
            InitializeComponent();
        }
    }
}
