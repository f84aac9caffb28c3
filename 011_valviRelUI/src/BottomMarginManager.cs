/*
 * Keeps a bottom margin that fills the space left below the content inside a scroll viewer, with
 * its left, top and right sides always taken from the minimum margin. While active, setting either
 * height recomputes the bottom side. MakeInactive puts the margin back to the minimum, and
 * MakeActive recomputes it from the last known heights.
 */
using Valvirel.Library.Extensions;

using System.Windows;

using static Valvirel.Library.Extensions.ValueExtensions;

namespace valviRel.UI
{
    public class BottomMarginManager : ManagerViewModelBase
    {
        public BottomMarginManager(Thickness minimumMargin, double fixedGap = 0D)
        {
            _minimumMargin = minimumMargin;
            _fixedGap = fixedGap;
            _margin = minimumMargin;
        }

        public Thickness Margin
        {
            get { return _margin; }
            set { SetProperty(ref _margin, value); }
        }

        public double? ScrollViewerHeight
        {
            get { return _scrollViewerHeight; }
            set { SetPropertyWithAction(ref _scrollViewerHeight, value, _ => TryExpandMargin()); }
        }

        public double? ContentHeight
        {
            get { return _contentHeight; }
            set { SetPropertyWithAction(ref _contentHeight, value, _ => TryExpandMargin()); }
        }

        public bool IsMarginActive()
        {
            return _isMarginActive;
        }

        public void MakeActive()
        {
            if (_isMarginActive) return;
            _isMarginActive = true;
            TryExpandMargin();
        }

        public void MakeInactive()
        {
            if (!_isMarginActive) return;
            _isMarginActive = false;
            Margin = _minimumMargin;
        }

        private void TryExpandMargin()
        {
            // Nothing changes until both heights have been set, and a height later set to null
            // leaves the last margin in place.
            if (!_isMarginActive || !ScrollViewerHeight.HasValue || !ContentHeight.HasValue) return;

            var resultMargin = ScrollViewerHeight.Value - ContentHeight.Value - _fixedGap;
            // Example: viewer 500, content 420 and gap 20 give 60, which then passes through Max
            // with the minimum bottom.
            Margin = new Thickness(_minimumMargin.Left, _minimumMargin.Top, _minimumMargin.Right, resultMargin.Max(_minimumMargin.Bottom));
        }


        private readonly Thickness _minimumMargin;
        private readonly double _fixedGap;

        private Thickness _margin;
        private double? _scrollViewerHeight;
        private double? _contentHeight;

        /// <summary>
        /// Starts active, so the first pair of heights already expands the margin.
        /// </summary>
        private bool _isMarginActive = true;
    }
}
