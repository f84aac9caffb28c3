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
            // A non-null selection made by a mouse click commits it through EnterCommand; arrow keys
            // only move through the list, and Tab commits the item reached.
            if (itemList.SelectedItem != null && System.Windows.Input.Mouse.LeftButton == System.Windows.Input.MouseButtonState.Pressed) _ViewModel?.EnterCommand.Execute(null);
        }
    }
}
