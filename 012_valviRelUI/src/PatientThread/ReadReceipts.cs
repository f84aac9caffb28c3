/*
 * Holds a message's read receipts and whether their details are expanded; each receipt picks its
 * text colour from whether it has been read.
 */
using System.Collections.Immutable;
using System.Linq;
using System.Windows.Media;
using Valvirel.Library.Extensions;
using Color = System.Windows.Media.Color;

namespace valviRel.UI.PatientThread
{
    public class ReadReceiptsViewModel : ViewModelBase
    {
        private ImmutableArray<ReadReceiptViewModel> _readReceipts;

        public ReadReceiptsViewModel(ImmutableArray<ReadReceiptViewModel> readReceipts, bool showReadReceiptDetails)
        {
            _readReceipts = readReceipts;
            ShowReadReceiptDetails = showReadReceiptDetails;
        }

        /// <summary>
        /// Filtered on every get, so only receipts with HasRead set are shown; unread ones stay in
        /// the field but are never exposed.
        /// </summary>
        public ImmutableArray<ReadReceiptViewModel> ReadReceipts => _readReceipts.Where(x => x.HasRead).ToImmutableArray();
        public bool ShowReadReceiptDetails { get; private set; }

        /// <summary>
        /// The setter is private and doesn't use SetProperty, so the change notification is raised
        /// explicitly after the toggle.
        /// </summary>
        public void FlipView()
        {
            ShowReadReceiptDetails = !ShowReadReceiptDetails;
            OnPropertyChangedExplicit(nameof(ShowReadReceiptDetails));
        }
    }

    public class ReadReceiptViewModel
    {
        public ReadReceiptViewModel(bool hasRead, string display)
        {
            HasRead = hasRead;
            Display = display;
        }

        public bool HasRead { get; }

        public string Display { get; }

        public Brush Foreground =>
            HasRead
                ? BrushesHelper.AccentColourBrush
                : BrushesHelper.GreyScale.Metal;
    }
}
