/*
 * Code-behind that passes two events from the link selector view, a mouse click on the link name
 * and a list selection change, to its MessagePatientLinkSelectorViewModel data context.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using valviRel.UI.MessagePatient.Compose;

namespace valviRel.UI.MessagePatient
{
    public partial class MessagePatientLinkSelectorView
    {
        public MessagePatientLinkSelectorView()
        {
            InitializeComponent();
        }

        private void SelectedLinkName_OnMouseDown(object sender, MouseButtonEventArgs e)
        {
            this.WithDataContextOf<MessagePatientLinkSelectorViewModel>((model) => { model.OnLinkClicked(); }, true);
        }

        private void DynamicItemList_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Only the first newly selected item is passed on, and events that only deselect, with
            // nothing added, are ignored.
            if (e.AddedItems.Count >= 1)
            {
                // An item of any other type gives null from the cast and is skipped.
                var item = e.AddedItems[0] as MessageLinkComposeItemViewModel;
                if (item != null)
                {
                    this.WithDataContextOf<MessagePatientLinkSelectorViewModel>((model) =>
                    {
                        model.UpdateSelectedConditionLink(item, false);
                    }, true);
                }
            }
        }
    }
}
