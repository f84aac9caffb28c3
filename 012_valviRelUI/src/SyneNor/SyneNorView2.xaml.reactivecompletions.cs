using System.Windows;
using valviRel.UI.Shared;

namespace valviRel.UI.SyneNor
{
    partial class SyneNorView2
    {
        /// <summary>
        /// Acts only when the clicked element's DataContext is an ItemWithIsEnabled; a null
        /// selection is ignored.
        /// </summary>
        private void ItemList_MouseDown(System.Windows.Input.MouseButtonEventArgs e, System.Windows.Controls.ListBox itemList)
        {
            if (e.OriginalSource is FrameworkElement item && item.DataContext is valviRel.UI.Shared.ItemWithIsEnabled itemWithIsEnabled)
            {
                var selection = itemWithIsEnabled.GetSelectedItem(itemList);
                if (selection == null) return;
                valviRel.UI.Shared.AutoCompleteTextBoxHelpers.SetItem(selection.Index, itemList);
                // Throws InvalidCastException if the selected item is not a DescribedItem.
                var describedItem = (valviRel.UI.Shared.DescribedItem)selection.Item;
                _ViewModel?.OnItemMouseDown(describedItem.Description);
            }
        }

        private void ItemList_SelectionChanged(System.Windows.Controls.SelectionChangedEventArgs e, System.Windows.Controls.ListBox itemList)
        {
            // Any change to a non-null selection, whether by mouse or keyboard, commits it through
            // EnterCommand.
            if (itemList.SelectedItem != null) _ViewModel?.EnterCommand.Execute(null);
        }
    }
}
