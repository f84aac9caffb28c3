/*
 * Sets up the tab control's selection-change border through a shared helper when the view is
 * created.
 */
using valviRel.UI.ReceptionStreamManagement;
using System.Windows.Controls;

namespace valviRel.UI.ReceptionStreamManagement
{
    /// <summary>
    /// Interaction logic for EntityManagementView.xaml
    /// </summary>
    public partial class EntityManagementView
    {
        public EntityManagementView()
        {
            InitializeComponent();
            UITabHelpers.OnSelectionChangeBorder(TabControl);
        }
    }
}
