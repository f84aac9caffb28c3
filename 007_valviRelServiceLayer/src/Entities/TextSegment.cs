/*
 * A piece of display text with its original wording, an optional click action and a bold flag. The
 * constructor is private, so segments come only from the three factories.
 */
using System;
using System.Text.Json.Serialization;

namespace valviRel.ServiceLayer.Entities
{
    public class TextSegment
    {
        public static TextSegment CreateTextOnly(string text)
        {
            // Text and OriginalText are the same and no hyperlink is set; none of the factories
            // makes a segment that is both bold and linked.
            return new TextSegment(text, text, null, false);
        }

        public static TextSegment CreateBoldTextOnly(string text)
        {
            return new TextSegment(text, text, null, true);
        }

        public static TextSegment CreateComplete(string text, string originalText, Action hyperlink)
        {
            return new TextSegment(text, originalText, hyperlink, false);
        }

        private TextSegment(string text, string originalText, Action hyperlink, bool isBold)
        {
            Text = text;
            OriginalText = originalText;
            Hyperlink = hyperlink;
            IsBold = isBold;
        }

        public string Text { get; }
        public string OriginalText { get; }

        /// <summary>
        /// Left out of System.Text.Json output, so serialized segments keep only the text, the
        /// original text and the bold flag.
        /// </summary>
        [JsonIgnore]
        public Action Hyperlink { get; }
        public bool IsBold { get; }    
    }
}
