/*
 * Tooltip content with a title, a link and an image, plus a hyperlink type that can point at a
 * full URL or at a site route.
 */
using Valvirel.Library.Extensions;

namespace valviRel.ServiceLayer.Entities
{
    public class ToolTip
    {
        public ToolTip(string content, string title, HyperLink link, TooltipImage image)
        {
            Content = content;
            Title = title;
            Link = link;
            Image = image;
        }
        
        public string Content { get; }
        public string Title { get; }
        public HyperLink Link { get; }
        public TooltipImage Image { get; }

        public static ToolTip CreateTermsAndConditionsTooltip()
        {
            // Each call builds a new instance with fixed terms-update text, a link that has a URL
            // but no route, and the megaphone image, so its HasLink is true.
            return new ToolTip("We've updated our Terms and Conditions (T&Cs). Please read them and make sure you understand them", "Update to our Terms", new HyperLink("www.vendor.example/terms-and-conditions", null, "Click here to see the T&Cs"), TooltipImage.Megaphone);
        }
    }

    public class HyperLink
    {
        public HyperLink(string url, string valviRelDotComRoute, string text)
        {
            Url = url;
            ValviRelDotComRoute = valviRelDotComRoute;
            Text = text;
        }

        public string Url { get; }
        public string ValviRelDotComRoute { get; }
        public string Text { get; }

        /// <summary>
        /// Needs non-empty Text plus either a URL or a route: Text "x" with only a route gives
        /// true, and empty Text gives false whatever targets are set.
        /// </summary>
        public bool HasLink => !Text.IsNullOrEmpty() && (!Url.IsNullOrEmpty() || !ValviRelDotComRoute.IsNullOrEmpty());
    }
}
