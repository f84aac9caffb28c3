/*
 * Code-behind for a user control that only loads its XAML.
 */
using System.Windows.Controls;

namespace valviRel.UI.Shared
{
    public partial class RichLabelView : UserControl
    {
        public RichLabelView()
        {
            InitializeComponent();
        }
    }
}
