/*
 * Backs a message editor with @-tagging. It holds the current sections, the enabled and tagging
 * flags, and the suggestion popup state. Every state change goes through _SetState, which ignores
 * equal content, raises the watermark change, reports the source to the callback and can raise
 * StateChangedRedraw for the view to rebuild. Suggestions come from the supplied search function,
 * and SelectedDown and SelectedUp cycle through them with wraparound.
 */
using System;
using System.Collections.Immutable;
using System.Windows;
using System.Windows.Media;
using Valvirel.Library.Extensions;
using System.Linq;

namespace valviRel.UI.Shared
{
    public class TaggingViewModel : ViewModelBase
    {
        private readonly Func<string, ImmutableArray<TagItem>> _fnPerformSearch;
        private bool _isPopupOpen;
        private TagItem _selectedItem;
        private ImmutableArray<TagItem> _possibleItems = ImmutableArray<TagItem>.Empty;
        /// <summary>
        /// Starts with an empty handler, so it can be raised without a null check.
        /// </summary>
        public event EventHandler StateChangedRedraw = (a, b) => { };
        private ImmutableArray<ISection> _state;
        public FocusManager TextFocusManager { get; } = new FocusManager();
        private readonly Action<StateChangeSource> _onStateChange;

        public enum StateChangeSource
        {
            None,
            InitialiseState,
            UserTyping
        }

        public static TaggingViewModel CreateReadonly(params ISection[] sections) => CreateReadonly(sections.ToImmutableArray());

        /// <summary>
        /// Read-only means disabled, a no-op callback and a search that always returns an empty
        /// list. AllowTagging is true, but ShowTaggingIcon is still false.
        /// </summary>
        public static TaggingViewModel CreateReadonly(ImmutableArray<ISection> sections) =>
            new TaggingViewModel(sections, false, true, Actions.Empty, _ => ImmutableArray<TagItem>.Empty);

        public TaggingViewModel(ImmutableArray<ISection> initialState, bool isEnabled, bool allowTagging,
            Action<StateChangeSource> onStateChange, Func<string, ImmutableArray<TagItem>> fnPerformSearch)
        {
            _state = initialState;
            IsEnabled = isEnabled;
            AllowTagging = allowTagging;
            _onStateChange = onStateChange;
            _fnPerformSearch = fnPerformSearch;
        }

        public bool ShowTaggingIcon => AllowTagging && IsEnabled;
        public bool AllowTagging { get; }
        public bool IsEnabled { get; }
        public bool IsReadonly => !IsEnabled;
        /// <summary>
        /// Whitespace-only text counts as content here, since the default check only rejects empty
        /// text.
        /// </summary>
        public bool ShowWatermark => IsEnabled && !HasAnyContent();

        public string WatermarkText
        {
            get
            {
                if(!AllowTagging)
                {
                    return "Write note here...";
                }
                return "Type message here. Use @ to notify someone";
            }
        }

        public Brush BorderBrush => Brushes.Transparent;
        public Brush BackgroundBrush => Brushes.Transparent;

        public Thickness BorderThickness
        {
            get
            {
                if (!IsEnabled)
                    return new Thickness(0);
                return new Thickness(1);
            }
        }

        public void SetStateIntialise(ImmutableArray<ISection> initial)
        {
            // Initialisation always requests a redraw.
            _SetState(initial, true, StateChangeSource.InitialiseState);
        }

        public void SetStateUserAction(ImmutableArray<ISection> items, bool triggerRedraw)
        {
            // For typing, the caller decides whether the view needs a rebuild.
            _SetState(items, triggerRedraw, StateChangeSource.UserTyping);
        }

        private void _SetState(ImmutableArray<ISection> items, bool triggerRedraw, StateChangeSource changeSource)
        {
            // The section classes override Equals, so SequenceEqual compares by value. Setting
            // equal content again raises nothing.
            if (_state.SequenceEqual(items))
            {
                return;
            }

            _state = items;
            // The order is fixed: the watermark is notified first, then the callback runs, then
            // the optional redraw.
            OnPropertyChangedExplicit(nameof(ShowWatermark));
            _onStateChange(changeSource);

            if (triggerRedraw)
            {
                StateChangedRedraw(this, new EventArgs());
            }
        }

        public ImmutableArray<ISection> GetSegments() => _state;

        /// <summary>
        /// With filtering, text like " @ " counts as empty, while without it any non-empty text
        /// counts. Tag and markdown sections always count.
        /// </summary>
        public bool HasAnyContent(bool filterWhitespaceAndAts = false)
        {
            return _state.Any(section =>
            {
                switch (section.Type)
                {
                    case SectionType.Text:
                        return Mapper<TextSection>.Map<ISection, bool>(section,
                            ts => filterWhitespaceAndAts
                                ? !ts.Text.Replace("@", "").IsNullEmptyOrWhiteSpace()
                                : !ts.Text.IsNullOrEmpty());
                    case SectionType.Tag:
                        return true;
                    case SectionType.Markdown:
                        return true;
                    default:
                        throw new ArgumentOutOfRangeException();
                }
            });
        }

        public bool IsPopupOpen
        {
            get => _isPopupOpen;
            set => SetProperty(ref _isPopupOpen, value);
        }

        public double PopupMaxHeight => 200;

        public ImmutableArray<TagItem> PossibleItems
        {
            get => _possibleItems;
            private set => SetProperty(ref _possibleItems, value);
        }

        public TagItem SelectedItem
        {
            get => _selectedItem;
            set => SetProperty(ref _selectedItem, value);
        }

        public void UpdateSearch(string keywordSearch)
        {
            // An empty keyword clears the selection but still runs the search with the empty
            // string when tagging is allowed.
            if(keywordSearch.IsNullOrEmpty())
            {
                SelectedItem = null;
            }
            // The list is replaced even if it no longer holds SelectedItem, in which case the
            // arrow keys leave the selection unchanged.
            PossibleItems = AllowTagging
                ? _fnPerformSearch(keywordSearch)
                : ImmutableArray<TagItem>.Empty;
        }

        public ImmutableArray<TagItem> GetAllTagItems()
        {
            if (!AllowTagging)
            {
                return ImmutableArray<TagItem>.Empty;
            }

            // An empty search term is used to fetch the full list.
            return _fnPerformSearch(string.Empty);
        }

        public void Focus()
        {
            TextFocusManager.IsFocused = true;
        }

        /// <summary>
        /// No selection picks the first item. With 3 items and index 2 selected, it wraps to index
        /// 0. A selection not in the list stays put.
        /// </summary>
        public void SelectedDown()
        {
            var items = PossibleItems;
            if(items.IsEmpty)
            {
                return;
            }

            if(_selectedItem == null)
            {
                SelectedItem = items.First();
                return;
            }

            var index = items.IndexOf(_selectedItem);
            if(index < 0)
            {
                return;
            }
            if(index >= items.Length - 1)
            {
                SelectedItem = items[0];
            }
            else
            {
                SelectedItem = items[index + 1];
            }
        }

        /// <summary>
        /// This mirrors SelectedDown: no selection or index 0 moves to the last item.
        /// </summary>
        public void SelectedUp()
        {
            var items = PossibleItems;
            if(items.IsEmpty)
            {
                return;
            }

            if(_selectedItem == null)
            {
                SelectedItem = items.Last();
                return;
            }

            var index = items.IndexOf(_selectedItem);
            if(index < 0)
            {
                return;
            }
            if(index == 0)
            {
                SelectedItem = items.Last();
            }
            else
            {
                SelectedItem = items[index - 1];
            }
        }
    }
}
