/*
 * Immutable message, link text and help URL that make up one warning shown to the user.
 */
using System;

namespace valviRel.UI.ExternalEmail.ValidationRules
{
    public class WarningWithLink
    {
        public string WarningMessage { get; }
        public string HelpLinkText { get; }
        public Uri HelpLinkUrl { get; }
        
        public WarningWithLink(string warningMessage, string helpLinkText, Uri helpLinkUrl)
        {
            WarningMessage = warningMessage;
            HelpLinkText = helpLinkText;
            HelpLinkUrl = helpLinkUrl;
        }
    }
}
