/*
 * View model behind an autocomplete search box. Text edits run the edit callback and then push the
 * text into a subject that is throttled on the thread pool, filtered through the search callback
 * and delivered on the dispatcher to _UpdateItems, which fills PossibleItems and opens or closes
 * the popup. Searching is suspended while the has-selected-item callback returns true. Enter
 * either hands the highlighted item to the select callback or runs the add callback. Focus changes
 * reported by FocusManager close the popup or reopen it.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Windows.Input;
using Valvirel.Library.Extensions;
using Serilog;

namespace valviRel.UI.Shared
{
    public class AutoCompleteTextBoxViewModel<T> : ViewModelBase, IAutoCompleteTextBoxViewModel<T>, IDisposable
        where T : ItemWithIsEnabled
    {
        /// <summary>
        /// Written directly by TriggerTextChange and _SetTextNoPostAction, which bypasses the edit
        /// callback and search that the Text setter runs.
        /// </summary>
        protected string _text;
        private T _selectedItem;
        private bool _isPopupOpen;
        private ImmutableArray<T> _possibleItems = ImmutableArray<T>.Empty;
        private readonly Func<string, IEnumerable<T>> _fnGetFilteredItems;
        private readonly Func<bool> _fnDeleteItem;
        private readonly Action<T> _fnSelectItem;
        private readonly Func<bool> _fnHasSelectedItem;
        private readonly Action _fnAddItem;
        private readonly Action _fnEditItem;
        private readonly Action _onSearchBoxMouseDown;
        private readonly Action<string> _onItemMouseDown;
        private readonly Action<Key, ModifierKeys> _onSearchBoxKeyDown;
        private readonly Action<bool> _fnSetSpinnerVisibility;
        private readonly bool _clearTextOnPopupClose;
        private readonly int _minimumSearchLength;
        private readonly bool _enableResizePopupWidth;
        private bool _showClear;
        private string _watermark;
        /// <summary>
        /// NaN, which WPF treats as automatic width. It stays that way unless resizing is enabled
        /// and a width is set.
        /// </summary>
        private double _popupWidth = double.NaN;
        /// <summary>
        /// Source of the throttled search pipeline built in the constructor. Each accepted text is
        /// pushed here.
        /// </summary>
        protected readonly DisposeSafeSubject<string> _typingSubject = DisposeSafe.CreateSubject<string>();
        private readonly DisposeSafeSubject<Unit> _itemsUpdatedSubject = new DisposeSafeSubject<Unit>();
        /// <summary>
        /// When true, the popup opens even after a search returns no items and there are no fixed
        /// items.
        /// </summary>
        private readonly bool _showPopupWhenNoResults;

        /// <summary>
        /// A plain search box: every text searches at once, with no keyboard, mouse or delete
        /// hooks, and the text is kept when the popup closes.
        /// </summary>
        public AutoCompleteTextBoxViewModel(
            IDesktopSchedulerProvider schedulerProvider,
            Func<string, IEnumerable<T>> fnGetFilteredItems,
            Action<T> fnSelectItem,
            Func<bool> fnHasSelectedItem,
            Action fnAddItem,
            string watermarkText)
            : this(schedulerProvider, fnGetFilteredItems, fnSelectItem, fnHasSelectedItem, fnAddItem,
                Actions.Empty, Actions.Empty, Actions.Empty, Actions.Empty, Actions.Empty<bool>, Actions.Empty,
                Actions.Empty<Key, ModifierKeys>, Actions.Empty<string>, null, watermarkText, false, () => false,
                false, 0, true, false, TimeSpan.Zero, ImmutableArray<T>.Empty, double.PositiveInfinity, false)
        {
        }

        /// <summary>
        /// The delete, move-up and move-down delegates only back the commands, while fnDeleteItem
        /// backs DeleteItem. The spinner, mouse and select delegates are called without a null
        /// check everywhere except the key handler, so callers pass no-op delegates.
        /// </summary>
        public AutoCompleteTextBoxViewModel(
            IDesktopSchedulerProvider schedulerProvider,
            Func<string, IEnumerable<T>> fnGetFilteredItems,
            Action<T> fnSelectItem,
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
            string freeText,
            string watermark,
            bool isFocused,
            Func<bool> fnDeleteItem,
            bool shouldShowClear,
            int minimumSearchLength,
            bool closePopupOnEnter,
            bool enableResizePopupWidth,
            TimeSpan debounceSpan,
            ImmutableArray<T> fixedItems,
            double popupMaxHeight,
            bool clearTextOnPopupClose,
            bool showPopupWhenNoResults = false,
            double popupMinWidth = 0)
        {
            this._isPopupOpen = false;
            this._text = freeText;
            this._fnDeleteItem = fnDeleteItem;
            this._showClear = shouldShowClear;
            this._watermark = watermark;
            this._fnGetFilteredItems = fnGetFilteredItems;
            this._fnSelectItem = fnSelectItem;
            this._fnHasSelectedItem = fnHasSelectedItem;
            this._fnAddItem = fnAddItem;
            this._fnEditItem = fnEditItem;
            this._fnSetSpinnerVisibility = fnSetSpinnerVisibility;
            this._onSearchBoxMouseDown = onSearchBoxMouseDown;
            this._onSearchBoxKeyDown = onSearchBoxKeyDown;
            this._onItemMouseDown = onItemMouseDown;
            this._clearTextOnPopupClose = clearTextOnPopupClose;
            this._minimumSearchLength = minimumSearchLength;
            this._enableResizePopupWidth = enableResizePopupWidth;
            this._showPopupWhenNoResults = showPopupWhenNoResults;
            this.ClosePopupOnEnter = closePopupOnEnter;
            this.EnterCommand = new RelayCommand(new Action(this._OnEnter));
            this.DeleteCommand = new RelayCommand(fnDeleteCode);
            this.MoveUpCommand = new RelayCommand(fnMoveUp);
            this.MoveDownCommand = new RelayCommand(fnMoveDown);
            // FocusManager reports each change of IsFocused to _FocusManagerOnFocusSet, which
            // drives the popup.
            this.FocusManager = new FocusManager(new Action<bool>(this._FocusManagerOnFocusSet))
            {
                IsFocused = isFocused
            };
            this.FixedItems = fixedItems;
            this.PopupMaxHeight = popupMaxHeight;
            this.PopupMinWidth = popupMinWidth;
            // With debounceSpan of zero, each text still hops to the thread pool and back. The
            // text is trimmed only for filtering, so with a minimum length of 3 the text "ab "
            // passes the length check and searches for "ab".
            this._typingSubject.SafeObservable<string>()
                .Throttle<string>(debounceSpan, schedulerProvider.ThreadPool)
                .Select<string, ImmutableArray<T>>(x => ImmutableArray.ToImmutableArray<T>(this._GetFilteredItems(x.Trim())))
                .ObserveOn<ImmutableArray<T>>(schedulerProvider.Dispatcher)
                .Subscribe<ImmutableArray<T>>(new Action<ImmutableArray<T>>(this._UpdateItems));
        }

        public bool ShowClear
        {
            get => this._showClear;
            set => this.SetProperty<bool>(ref this._showClear, value, nameof (ShowClear));
        }

        public string Text
        {
            get => this._text;
            // Runs _OnEditText after the value is stored, so every edit calls the edit callback
            // and starts a search.
            set => this.SetPropertyWithAction<string>(ref this._text, value, _ => this._OnEditText(), nameof (Text), false);
        }

        /// <summary>
        /// Raises two Text notifications, first with null and then with the restored text, so bound
        /// views see a change even when the text is the same. Because the field is written
        /// directly, no edit callback or search runs.
        /// </summary>
        public void TriggerTextChange()
        {
            string text = this._text;
            this._text = null;
            this.OnPropertyChangedExplicit(nameof (Text));
            this._text = text;
            this.OnPropertyChangedExplicit(nameof (Text));
        }

        public double PopupMaxHeight { get; }

        public double PopupMinWidth { get; }

        /// <summary>
        /// Re-runs the search for the current text without calling the edit callback.
        /// </summary>
        public void RefreshSearch() => this._ProcessTextChangeSearch();

        /// <summary>
        /// Clearing through the Text setter runs a search with null text, which empties
        /// PossibleItems, closes the popup and hides the spinner before IsPopupOpen is set false.
        /// </summary>
        public virtual void ClosePopup()
        {
            if (this._clearTextOnPopupClose)
                this.Text = null;
            this.IsPopupOpen = false;
        }

        /// <summary>
        /// Override point for filtering. It receives the trimmed text on a thread-pool thread.
        /// </summary>
        protected virtual IEnumerable<T> _GetFilteredItems(string searchTerm) => this._fnGetFilteredItems(searchTerm);

        public string Watermark
        {
            get => this._watermark;
            set => this.SetProperty<string>(ref this._watermark, value, nameof (Watermark));
        }

        /// <summary>
        /// Shows text without running the edit callback or a search. Passing clearWatermark as true
        /// also empties the watermark.
        /// </summary>
        public void RenderText(string freeText, bool clearWatermark)
        {
            this._SetTextNoPostAction(freeText);
            if (!clearWatermark)
                return;
            this.Watermark = string.Empty;
        }

        public FocusManager FocusManager { get; }

        public bool IsPopupOpen
        {
            get => this._isPopupOpen;
            set => this.SetProperty<bool>(ref this._isPopupOpen, value, nameof (IsPopupOpen));
        }

        public T SelectedItem
        {
            get => this._selectedItem;
            set => this.SetPropertyWithAction<T>(ref this._selectedItem, value, _ => this._AfterSelectItem(), nameof (SelectedItem), false);
        }

        public RelayCommand EnterCommand { get; }

        public RelayCommand DeleteCommand { get; }

        public RelayCommand MoveUpCommand { get; }

        public RelayCommand MoveDownCommand { get; }

        public IObservable<Unit> ItemsUpdated => this._itemsUpdatedSubject.SafeObservable();

        public ImmutableArray<T> PossibleItems
        {
            get => this._possibleItems;
            protected set => this.SetProperty<ImmutableArray<T>>(ref this._possibleItems, value, nameof (PossibleItems));
        }

        public ImmutableArray<T> FixedItems { get; }

        public bool DeleteItem() => this._fnDeleteItem();

        public bool ClosePopupOnEnter { get; }

        /// <summary>
        /// Writes are ignored unless the constructor enabled resizing.
        /// </summary>
        public double PopupWidth
        {
            get => this._popupWidth;
            set
            {
                if (!this._enableResizePopupWidth)
                    return;
                this.SetProperty<double>(ref this._popupWidth, value, nameof (PopupWidth));
            }
        }

        /// <summary>
        /// If the text is unchanged, the edit action and search are run here directly, because the
        /// setter may treat an equal value as no change. When the text differs, the setter starts
        /// the search itself.
        /// </summary>
        public void OpenPopupAndSetText(string text)
        {
            this.IsPopupOpen = true;
            this.FocusManager.IsFocused = true;
            if (this.Text == text)
                this._OnEditText();
            this.Text = text;
        }

        /// <summary>
        /// Forwards to the mouse-down callback given at construction.
        /// </summary>
        public void OnSearchBoxMouseDown() => this._onSearchBoxMouseDown();

        public void OnSearchBoxKeyDown(Key key, ModifierKeys modifierKeys) =>
            this._onSearchBoxKeyDown?.Invoke(key, modifierKeys);

        public void OnItemMouseDown(string description) => this._onItemMouseDown(description);

        /// <summary>
        /// Disposes both subjects, which feed the search pipeline and ItemsUpdated.
        /// </summary>
        public virtual void Dispose()
        {
            this._typingSubject.Dispose();
            this._itemsUpdatedSubject.Dispose();
        }

        /// <summary>
        /// Search is blocked while the owner reports that an item is already selected.
        /// </summary>
        private bool _CanUseSearch() => !this._fnHasSelectedItem();

        /// <summary>
        /// The edit callback runs before the search so that it can change what _CanUseSearch
        /// returns.
        /// </summary>
        private void _OnEditText()
        {
            this._fnEditItem();
            this._ProcessTextChangeSearch();
        }

        /// <summary>
        /// Null text, or text shorter than the minimum, clears the items, closes the popup and
        /// hides the spinner. Empty text with a minimum of 0 still searches. An accepted text shows
        /// the spinner until results arrive.
        /// </summary>
        protected virtual void _ProcessTextChangeSearch()
        {
            if (!this._CanUseSearch())
                return;
            if (this._text != null && this._text.Length >= this._minimumSearchLength)
            {
                this._typingSubject.SafeOnNext(_text);
                this._fnSetSpinnerVisibility(true);
            }
            else
            {
                this.PossibleItems = ImmutableArray<T>.Empty;
                this._SetupPopupOpenAndSpinner(false, new bool?(false));
            }
        }

        /// <summary>
        /// With an item highlighted, the text is cleared silently, the item is passed to the select
        /// callback, and then the selection, list and focus are reset. Dropping focus lets the
        /// focus callback close the popup. With nothing highlighted, the add callback runs instead.
        /// </summary>
        protected virtual void _OnEnter()
        {
            if (this.ClosePopupOnEnter)
                this._SetupPopupOpenAndSpinner(false, new bool?(false));
            if (this.SelectedItem != null)
            {
                this._SetTextNoPostAction(null);
                this._fnSelectItem(this.SelectedItem);
                this.SelectedItem = default(T);
                this.PossibleItems = ImmutableArray<T>.Empty;
                this.FocusManager.IsFocused = false;
            }
            else
                this._fnAddItem();
        }

        private void _SetTextNoPostAction(string freeText) => this.SetPropertyExplicit<string>(ref this._text, freeText, nameof (Text));

        /// <summary>
        /// Results arrive after the throttle delay, so the text and search conditions are checked
        /// again and stale results are dropped. The list is emptied first. When the box has lost
        /// focus it stays empty and the popup closes. Otherwise the results are shown, the popup
        /// opens if there are results, fixed items or the show-when-empty flag, and ItemsUpdated
        /// fires.
        /// </summary>
        private void _UpdateItems(ImmutableArray<T> items)
        {
            if (this._text == null || this._text.Length < this._minimumSearchLength || !this._CanUseSearch())
                return;
            this.PossibleItems = ImmutableArray<T>.Empty;
            if (!this.FocusManager.IsFocused)
            {
                this._SetupPopupOpenAndSpinner(false, new bool?(false));
            }
            else
            {
                this.PossibleItems = items;
                this._AfterUpdateItems();
                this._SetupPopupOpenAndSpinner(this.PossibleItems.Any<T>() || this.FixedItems.Any<T>() || this._showPopupWhenNoResults, new bool?(false));
                this._itemsUpdatedSubject.SafeOnNext(Unit.Instance);
            }
        }

        /// <summary>
        /// Hook for subclasses, called after PossibleItems has been set and before the popup state
        /// is updated.
        /// </summary>
        protected virtual void _AfterUpdateItems()
        {
        }

        /// <summary>
        /// Hook for subclasses, run by the SelectedItem setter.
        /// </summary>
        protected virtual void _AfterSelectItem()
        {
        }

        /// <summary>
        /// Losing focus closes the popup and hides the spinner. Gaining focus reopens the popup
        /// only when the text meets the minimum length, and leaves the spinner unchanged.
        /// </summary>
        private void _FocusManagerOnFocusSet(bool newValue)
        {
            if (!this._CanUseSearch())
                return;
            if (!newValue)
                this._SetupPopupOpenAndSpinner(false, new bool?(false));
            else if (this.Text != null && this.Text.Length >= this._minimumSearchLength)
                this._SetupPopupOpenAndSpinner(true);
        }

        /// <summary>
        /// A null spinnerVisibility leaves the spinner as it is.
        /// </summary>
        private void _SetupPopupOpenAndSpinner(bool isPopupOpen, bool? spinnerVisibility = null)
        {
            this.IsPopupOpen = isPopupOpen;
            if (spinnerVisibility.HasValue)
                this._fnSetSpinnerVisibility(spinnerVisibility.Value);
        }
    }
}
