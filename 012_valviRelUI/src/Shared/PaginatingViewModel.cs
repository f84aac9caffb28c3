using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;

namespace valviRel.UI.Shared
{
    /// <summary>
    /// A long list shown a page at a time: Items holds the first pages, and scrolling to within
    /// loadMoreThreshold (a fraction of the list's height) of its end shows one page more.
    /// </summary>
    public class PaginatingViewModel<T> : ViewModelBase
    {
        private readonly int _pageSize;
        private readonly double _loadMoreThreshold;
        private ImmutableList<T> _allItems = ImmutableList<T>.Empty;
        private int _shownCount;

        public PaginatingViewModel(int pageSize, double loadMoreThreshold)
        {
            _pageSize = pageSize;
            _loadMoreThreshold = loadMoreThreshold;
            _shownCount = pageSize;
        }

        public IEnumerable<T> Items => _allItems.Take(_shownCount).ToImmutableList();

        public bool CanShowMore => _shownCount < _allItems.Count;

        /// <summary>
        /// Replaces the whole list and goes back to showing its first page.
        /// </summary>
        public void SetItems(IEnumerable<T> items)
        {
            _allItems = items.ToImmutableList();
            _shownCount = _pageSize;
            OnPropertyChanged(nameof(Items));
            OnPropertyChanged(nameof(CanShowMore));
        }

        /// <summary>
        /// Called as the list scrolls, with how far down it is (0 at the top, 1 at the end).
        /// </summary>
        public void OnScrolled(double fractionScrolled)
        {
            if (!CanShowMore || fractionScrolled < 1 - _loadMoreThreshold)
            {
                return;
            }

            _shownCount += _pageSize;
            OnPropertyChanged(nameof(Items));
            OnPropertyChanged(nameof(CanShowMore));
        }
    }
}
