/*
 * Static helpers shared by the autocomplete text box views. They map a mouse click on a list entry
 * to its index in the item list, select and focus that entry, and find the first enabled entry.
 * They also make sure the popup opens when the search box is pressed. Every lookup expects the
 * list items to be ItemWithIsEnabled.
 */
using System;
using System.Collections;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Valvirel.Library.Extensions;
using Serilog;

namespace valviRel.UI.Shared
{
    public static class AutoCompleteTextBoxHelpers
    {
        /// <summary>
        /// Returns false when the click did not land on an element whose data context is an
        /// ItemWithIsEnabled, or when that item is no longer in the list. Otherwise it selects and
        /// focuses the entry at the item's index.
        /// </summary>
        public static bool SelectItem(MouseButtonEventArgs e, ListBox itemList)
        {
            if (!(e.OriginalSource is FrameworkElement originalSource) || !(originalSource.DataContext is ItemWithIsEnabled))
                return false;
            ItemIndex<ItemWithIsEnabled> selectedItem = AutoCompleteTextBoxHelpers.GetSelectedItem((ItemWithIsEnabled) originalSource.DataContext, itemList);
            if (selectedItem == null)
                return false;
            AutoCompleteTextBoxHelpers.SetItem(selectedItem.Index, itemList);
            return true;
        }

        /// <summary>
        /// Forces the popup open first, then forwards the press to the model. A null model is
        /// skipped in both steps.
        /// </summary>
        public static void SearchBox_OnPreviewMouseDown(
            IAutoCompleteTextBoxViewModel model)
        {
            AutoCompleteTextBoxHelpers.OnFocusForcePopupOpen(model);
            model?.OnSearchBoxMouseDown();
        }

        /// <summary>
        /// ContainerFromIndex yields null for an entry whose container has not been generated, so
        /// in that case the index is still selected but nothing receives focus.
        /// </summary>
        public static void SetItem(int index, ListBox itemList)
        {
            itemList.SelectedIndex = index;
            (itemList.ItemContainerGenerator.ContainerFromIndex(itemList.SelectedIndex) as ListBoxItem)?.Focus();
        }

        /// <summary>
        /// OfType drops entries of other types, so a mixed list is logged as an error and the
        /// returned index counts only the matching entries. For entries disabled, enabled, enabled
        /// the result is 1. It is null for an empty list or when no entry is enabled.
        /// </summary>
        public static int? FindFirstEnabledIndex(this IList list)
        {
            var indexedWithIsEnabled = list.OfType<ItemWithIsEnabled>().SelectWithIndexes(x => x.IsEnabled);
            if (indexedWithIsEnabled.Count() != list.Count)
                Log.Error(string.Format("Expect item list in {0} to be of type {1}", typeof (AutoCompleteTextBox),
                    typeof (ItemWithIsEnabled)));
            return indexedWithIsEnabled.FirstOrDefault(x => x.Item)?.Index;
        }

        /// <summary>
        /// Does nothing when the popup is already open. Otherwise it asks the model to re-announce
        /// its current text.
        /// </summary>
        public static void OnFocusForcePopupOpen(IAutoCompleteTextBoxViewModel model)
        {
            if (model == null || model.IsPopupOpen)
                return;
            model.TriggerTextChange();
        }

        /// <summary>
        /// Cast throws if any list entry is not an ItemWithIsEnabled. Entries are compared with ==,
        /// and null is returned when no entry matches.
        /// </summary>
        public static ItemIndex<ItemWithIsEnabled> GetSelectedItem(this ItemWithIsEnabled item, ListBox itemList)
        {
            return itemList.Items.Cast<ItemWithIsEnabled>()
                .SelectWithIndexes(x => (ItemWithIsEnabled) x)
                .FirstOrDefault(x => (x.Item == item));
        }
    }
}
