using System;
using Valvirel.Library.Extensions;
using valviRel.Desktop.Shared;

namespace valviRel.ServiceLayer.Logging
{
    /// <summary>
    /// Pairs a category with an optional alert route so log sources can be grouped, ordered and
    /// routed to alerts as one key.
    /// </summary>
    public class CallerRank
    {
        /// <summary>
        /// Create a rank with a Category, optionally specifying a known route. DO NOT CALL IN AN INNER LOOP!
        /// </summary>
        public static CallerRank CreateCategory(Category category, DesktopSentryAlertRoute? knownRoute = null)
            => new CallerRank(category, knownRoute);

        private CallerRank(Category category, DesktopSentryAlertRoute? knownRoute)
        {
            CategoryType = category;
            KnownRoute = knownRoute;
        }

        /// <summary>
        /// Use Enumerable to give nicer ordering than the default GroupBy<Ordinal>
        /// </summary>
        public enum Category
        {
            /// <summary>
            /// GetOrder pads the numeric value to two digits, so None sorts as "00" ahead of every
            /// other category.
            /// </summary>
            None,// This must be FIRST!

            ValvirelProduct,
            ValvirelInstall,
            ValvirelWebView,
            ValvirelOutOfMemory,
            ValvirelProductUnmapped, // Unused

            ValvirelServices,
            ValvirelShared,
            ValvirelExtensions,
            Wpf,
            System,
            Serilog,

            /// <summary>
            /// Kept as the highest value so it sorts after every named category; values past 99
            /// would need three digits and break the string ordering.
            /// </summary>
            NoTypeInformation, // This must be LAST
        }

        public Category CategoryType { get; }
        public DesktopSentryAlertRoute? KnownRoute { get; }

        /// <summary>Convert the rank into something that 'scopes' both number and KnownRoute so a simple
        /// order by will work as expected, and executed once rather than multiple times in GroupBy
        /// </summary>
        public string GetOrder() => $"{(int)CategoryType:D2}_{KnownRoute}";

        /// <summary>
        /// Convert the route into a slightly-friendlier format for people to read; if needed we can add a DebugView method
        /// </summary>
        public override string ToString()
        {
            // If we don't have a route, return today's default behvior
            if (KnownRoute == null)
            {
                return CategoryType.GetDescription();
            }

            // Otherwise, concatenate both into something someone can read
            return $"{CategoryType.GetDescription()}: {KnownRoute.Value.GetDescription()}";
        }

        /// <summary>
        /// Get the alert route for this rank; the known route wins, otherwise it is derived from the category.
        /// Null means the logged event is thrown away.
        /// </summary>
        public DesktopSentryAlertRoute? GetSentryRoute()
        {
            // Route override
            if (KnownRoute != null) return KnownRoute;

            // Otherwise map the category to an alert route
            switch (CategoryType)
            {
                // Product errors are never routed here; only a known route passed to
                // CreateCategory can send them.
                case Category.ValvirelProduct: // Don't ever do anything
                    return null;

                case Category.ValvirelInstall: // Pushes raw message for install
                    return DesktopSentryAlertRoute.Install;

                case Category.ValvirelWebView: // Pushes raw message for webview
                    return DesktopSentryAlertRoute.WebView2;

                // No specific route we'll throw that away - often system going slightly wrong.
                case Category.None:
                case Category.ValvirelOutOfMemory:
                case Category.ValvirelServices:
                case Category.ValvirelShared:
                case Category.ValvirelExtensions:
                case Category.Wpf:
                case Category.System:
                case Category.Serilog:
                case Category.NoTypeInformation:
                // Any category not listed, including ones added later, is dropped unless a known
                // route is set.
                default: // Defaulting to null to throw it away
                    return null; // Null = Throw away the logged event
            }
        }
    }
}
