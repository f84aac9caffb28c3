/*
 * Drives an autocomplete box for choosing message links, showing the candidates grouped under
 * section-title rows. The constructor hands most behaviour to the base, keeps the preview callback
 * and the full candidate list, and builds the first headed list. Non-empty search text is passed
 * to the base's typing subject, while empty text puts the full list back. After each update the
 * current items are rebuilt with one heading per section, or with a single placeholder row when
 * nothing is left.
 */
namespace valviRel.UI.MessagePatient
{
    using System;
    using System.Collections.Immutable;
    using System.Linq;
    using System.Reactive.Subjects;
    using System.Windows.Controls;
    using System.Windows.Input;
    using Valvirel.Library.Extensions;
    using UI.MessagePatient.Compose;
    using UI.Shared;

    public class LinkSelectorAutoCompleteTextBoxViewModel : AutoCompleteTextBoxViewModel<MessageLinkComposeItemViewModel>
    {
        /// <summary>
        /// Given to every rebuilt link item, so items that are created again keep the same preview
        /// behaviour.
        /// </summary>
        private readonly Action<string> _preview;
        /// <summary>
        /// Holds the plain candidates without heading rows; this list comes back when the search
        /// text is cleared.
        /// </summary>
        private ImmutableArray<MessageLinkComposeItemViewModel> _allPossibleItems;

        public LinkSelectorAutoCompleteTextBoxViewModel(
            IDesktopSchedulerProvider schedulerProvider,
            ImmutableArray<MessageLinkComposeItemViewModel> allPossibleItems,
            Func<string, System.Collections.Generic.IEnumerable<MessageLinkComposeItemViewModel>> fnGetFilteredItems,
            Action<MessageLinkComposeItemViewModel> fnSelectItem,
            Func<bool> fnHasSelectedItem,
            Action fnAddItem,
            Action fnEditItem,
            Action fnDeleteCode,
            Action fnMoveUp,
            Action fnMoveDown,
            Action<bool> fnSetSpinnerVisibility,
            Action onSearchBoxMouseDown,
            Action<Key, ModifierKeys> onSearchBoxKeyDown,
            Action<string> onItemMouseDown,
            Action<string> preview,
            string freeText,
            string watermark,
            bool isFocused,
            Func<bool> fnDeleteItem,
            bool shouldShowClear,
            int minimumSearchLength,
            bool closePopupOnEnter,
            bool enableResizePopupWidth,
            TimeSpan debounceSpan,
            ImmutableArray<MessageLinkComposeItemViewModel> fixedItems,
            double popupMaxHeight,
            bool clearTextOnPopupClose,
            bool showPopupWhenNoResults = false,
            double popupMinWidth = 0)
            : base(schedulerProvider, fnGetFilteredItems, fnSelectItem, fnHasSelectedItem, fnAddItem, fnEditItem, fnDeleteCode, fnMoveUp, fnMoveDown, fnSetSpinnerVisibility, onSearchBoxMouseDown, onSearchBoxKeyDown, onItemMouseDown, freeText, watermark, isFocused, fnDeleteItem, shouldShowClear, minimumSearchLength, closePopupOnEnter, enableResizePopupWidth, debounceSpan, fixedItems, popupMaxHeight, clearTextOnPopupClose, showPopupWhenNoResults, popupMinWidth)
        {
            this._preview = preview;
            // The shown list gets heading rows, but the stored full list stays plain so it can be
            // regrouped later.
            this.PossibleItems = _BuildItemsWithHeadings(allPossibleItems, preview);
            this._allPossibleItems = allPossibleItems;
        }

        /// <summary>
        /// Replaces the plain items that clearing the search shows, when a new link list arrives.
        /// </summary>
        public void SetAllPossibleItems(ImmutableArray<MessageLinkComposeItemViewModel> allPossibleItems) => this._allPossibleItems = allPossibleItems;

        protected override void _ProcessTextChangeSearch()
        {
            if (this._text.Length > 0)
            {
                // Non-empty text goes to the base's typing subject, and the filtered items come
                // back through the base.
                this._typingSubject.SafeOnNext(this._text);
            }
            else
            {
                // Empty text skips filtering and shows every stored candidate; the next call then
                // adds the headings.
                this.PossibleItems = this._allPossibleItems;
                this._AfterUpdateItems();
            }
        }

        protected override void _AfterUpdateItems()
        {
            // Replaces the current items with a headed copy, so whatever the base or the
            // empty-search path set gets grouped.
            this.PossibleItems = _BuildItemsWithHeadings(this.PossibleItems, this._preview);
        }

        private static ImmutableArray<MessageLinkComposeItemViewModel> _BuildItemsWithHeadings(ImmutableArray<MessageLinkComposeItemViewModel> items, Action<string> previewAction)
        {
            // GroupBy keeps the order in which each heading first appears. For example, items
            // headed A, B, A give headings A then B, and both A items go under A.
            var headings = items.GroupBy(x => x.SectionHeading).Select(grp => MessageLinkComposeItemViewModel.CreateSectionTitle(grp.First().SectionHeading)).ToImmutableArray();

            var builder = ImmutableArray.CreateBuilder<MessageLinkComposeItemViewModel>();

            foreach (var heading in headings)
            {
                var section = items
                    .Where(x => x.SectionHeading == heading.SectionHeading)
                    .Select(x => MessageLinkComposeItemViewModel.CreateLinkItem(x.Entity.Name, x.Entity.Url, previewAction, x.IsSelected));

                // Each section is written as its title row followed by all of its links.
                builder.AddRange(new[] { heading });
                builder.AddRange(section);
            }

            // Every group adds at least its heading, so the builder is empty only when the input
            // had no items.
            if (builder.Count == 0)
            {
                var noResultsPlaceholder = MessageLinkComposeItemViewModel.CreatePlaceholder("Sorry, we can't find any results for that search. Please try again.");
                builder.Add(noResultsPlaceholder);
            }

            return builder.ToImmutable();
        }
    }
}
