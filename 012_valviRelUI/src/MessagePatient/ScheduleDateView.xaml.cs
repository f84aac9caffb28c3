using System.Windows.Controls;
using valviRel.UI.Shared;

namespace valviRel.UI.MessagePatient
{
    /// <summary>
    /// When to send a message (the ScheduleDateViewModel of the view it sits in): the chosen time
    /// and the schedule options, each running its own select action.
    /// </summary>
    public partial class ScheduleDateView : UserControl
    {
        public ScheduleDateView()
        {
            InitializeComponent();
            AddHandler(DropDownMenuItem.DropDownMenuItemClickedEvent, new DropDownMenuItem.MenuItemClickedHandler(_OnMenuItemClicked));
        }

        private static void _OnMenuItemClicked(object sender, DropDownMenuItemClickedEventArgs e)
        {
            e.Handled = true;
            ((DropDownMenuItem)e.OriginalSource).OnSelectAction?.Execute(null);
        }
    }
}
