/*
 * A text block that carries the TagItem it shows, so the tag behind the displayed text can be
 * recovered from the control.
 */
using System.Windows.Controls;

namespace valviRel.UI.Shared
{
    public class TaggedTextBlock : TextBlock
    {
        public TaggedTextBlock(TagItem tag, string text)
        {
            Text = text;
            TagItem = tag;
        }

        public TagItem TagItem { get; }
    }
}
