/*
 * Code-behind for the multi-select drop-down button, which only loads its XAML layout.
 */
using System.Windows.Controls;

namespace valviRel.UI.Shared
{
    public partial class DropDownButtonMultiSelect : UserControl
    {
        public DropDownButtonMultiSelect() => this.InitializeComponent();
    }
}
