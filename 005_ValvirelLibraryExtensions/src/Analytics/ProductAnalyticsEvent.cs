/*
 * Holds an event's context, context-free name and description as read-only strings, and rebuilds
 * Name on every read through AnalyticsHelpers.BuildEventName(Context, NameWithoutContext).
 */
namespace Valvirel.Library.Extensions.Analytics
{
    public class ProductAnalyticsEvent
    {
        public ProductAnalyticsEvent(string context, string nameWithoutContext, string description)
        {
            Context = context;
            NameWithoutContext = nameWithoutContext;
            Description = description;
        }

        public string Context { get; }
        public string NameWithoutContext { get; }
        public string Description { get; }
        public string Name => AnalyticsHelpers.BuildEventName(Context, NameWithoutContext);
    }
}
