using System.Text.RegularExpressions;

namespace valviRel.UI
{
    /// <summary>
    /// Finds web addresses in free text and turns one into an address a browser can open.
    /// </summary>
    public static class UrlMatches
    {
        // An address with a scheme, or one starting "www."; it ends at white space or an angle bracket.
        private static readonly Regex _url = new Regex(@"\b(?:https?://|www\.)[^\s<>""]+[^\s<>"".,;:!?)\]}']", RegexOptions.IgnoreCase | RegexOptions.Compiled);

        public static MatchCollection GetUrlMatches(string text) => _url.Matches(text ?? "");

        /// <summary>
        /// Adds https:// to an address with no scheme; null when the text is not a web address.
        /// </summary>
        public static string CreateLaunchableUrl(this string url)
        {
            var trimmed = url?.Trim();
            if (string.IsNullOrEmpty(trimmed) || trimmed.IndexOfAny(new[] { ' ', '\t', '\r', '\n' }) >= 0) return null;
            var withScheme = Regex.IsMatch(trimmed, "^[a-z][a-z0-9+.-]*://", RegexOptions.IgnoreCase) ? trimmed : "https://" + trimmed;
            return System.Uri.TryCreate(withScheme, System.UriKind.Absolute, out var uri) && (uri.Scheme == "http" || uri.Scheme == "https") && uri.Host.Contains(".")
                ? uri.ToString()
                : null;
        }
    }
}
