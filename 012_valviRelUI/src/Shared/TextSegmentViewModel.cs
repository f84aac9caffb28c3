/*
 * Wraps a service-layer text segment for binding by copying its text, turning a non-null hyperlink
 * into a RelayCommand and mapping the bold flag to a font weight.
 */
using System.Windows;
using valviRel.ServiceLayer.Entities;
using valviRel.UI;

namespace valviRel.UI.Shared
{
    public class TextSegmentViewModel : ViewModelBase
    {
        public static TextSegmentViewModel FromTextSegment(TextSegment textSegment)
        {
            // A segment without a hyperlink gets a null command rather than a command that does
            // nothing.
            return new TextSegmentViewModel(
                text: textSegment.Text,
                hyperlink: textSegment.Hyperlink == null ? null
                : new RelayCommand(textSegment.Hyperlink),
                isBold: textSegment.IsBold
            );
        }
        private TextSegmentViewModel(string text, RelayCommand hyperlink, bool isBold)
        {
            Text = text;
            Hyperlink = hyperlink;
            // A bold segment gets DemiBold, not Bold.
            FontWeight = isBold ? FontWeights.DemiBold : FontWeights.Normal;
        }

        public string Text { get; }
        public RelayCommand Hyperlink { get; }
        public FontWeight FontWeight { get; }
    }
}
