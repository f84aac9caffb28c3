/*
 * Code-behind for a WPF user control that hands link clicks to its view model and runs the action
 * of whichever drop-down menu item is chosen.
 */
using System.Windows;
using System.Windows.Controls;
using Valvirel.Library.Extensions;
using valviRel.Chain.Shared;
using valviRel.ServiceLayer.Services;
using valviRel.UI.Chain.Services;
using valviRel.UI.Shared;

namespace valviRel.UI.ExternalEmail
{
    public partial class SendToView : UserControl
    {
        private static readonly SystemCalls _systemCalls = new SystemCalls();
        public SendToView()
        {
            InitializeComponent();
        }

        private void Link_OnClick(object sender, RoutedEventArgs e)
        {
            UIHelpers.WithDataContextOf<SendToViewModel>(this, vm => vm.OnClickLink());
            // Marking the routed click handled stops it from bubbling further up the element tree.
            e.Handled = true;
        }

        private void DropDownMenu_OnMenuItemClicked(object sender, DropDownMenuItemClickedEventArgs e)
        {
            // The cast assumes the clicked item raised the event, and an item with no
            // OnSelectAction is silently skipped.
            e.Handled = true;
            ((DropDownMenuItem)e.OriginalSource).OnSelectAction?.Execute(null);
        }
    }
}
