/*
 * Code-behind for the reception stream item control; it only loads its XAML layout.
 */
namespace valviRel.UI.ReceptionStreamManagement
{
    using System.Windows.Controls;

    public partial class ReceptionStreamItemView : UserControl
    {
        public ReceptionStreamItemView()
        {
            InitializeComponent();
        }
    }
}
