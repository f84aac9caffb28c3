/*
 * A string-typed searchable menu for the UI browser that ignores its data and the search text. It
 * always shows the same five items: a header, a sub-header, a message template, a no-message
 * template and a footer, one from each factory method. The base receives two static observables
 * whose subscribe functions push no values. It also gets fixed layout options: no item padding, a
 * transparent item background, no preview on select, and the footer always in the base.
 */
namespace valviRel.UI.UiBrowser
{
    using System;
    using System.Collections.Immutable;
    using System.Reactive.Linq;
    using System.Threading.Tasks;
    using System.Windows;
    using MessagePatient;
    using Messages;
    using Valvirel.Library.Extensions;

    public class UIBrowserSearchableMenuViewModel : SearchableMenuViewModel<string>
    {
        /// <summary>
        /// The subscribe function pushes no items to the observer; obs2 below does the same for the
        /// single-string stream.
        /// </summary>
        private static IObservable<ImmutableArray<string>> obs1 = Observable.Create<ImmutableArray<string>>(
            observer =>
            {
                return default(IDisposable);
            });
        private static IObservable<string> obs2 = Observable.Create<string>(
            observer =>
            {
                return default(IDisposable);
            });

        public UIBrowserSearchableMenuViewModel(
            IDesktopSchedulerProvider schedulerProvider,
            Action<string> fnApplyItem,
            Func<Task> performFooter,
            string defaultNoState,
            string footerText
            )
            : base(
                schedulerProvider,
                obs1,
                fnApplyItem,
                obs2,
                performFooter,
                defaultNoState,
                footerText,
                menuItemPadding: null,
                itemBackgroundOpacity: 0,
                showPreviewOnSelect: false,
                alwaysInBaseFooter: true)
        {
        }

        /// <summary>
        /// allItems, search and fnSelectTemplate are all ignored. The list is identical for any
        /// input, its message actions do nothing, and the footer action returns an already
        /// completed task.
        /// </summary>
        protected override ImmutableArray<SearchableMenuItemViewModel> _FilterItemsToDisplay(ImmutableArray<string> allItems, string search, Action<string> fnSelectTemplate) =>
            ImmutableArray.Create(
                SearchableMenuItemViewModel.CreateHeader(
                    "Header",
                    false),
                SearchableMenuItemViewModel.CreateSubHeader("SubHeader"),
                SearchableMenuItemViewModel.CreateMessageTemplate("Message", () => { }, showPreview: true),
                SearchableMenuItemViewModel.CreateNoMessageTemplate("NoMessage", () => { }),
                SearchableMenuItemViewModel.CreateFooter("Footer", () => Task.CompletedTask)
            );

        /// <summary>
        /// The title is constant and does not depend on the data passed in.
        /// </summary>
        protected override string GetTitle(string data) => "SearchableMenuView";
    }
}
