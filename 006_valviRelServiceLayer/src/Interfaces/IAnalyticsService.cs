/*
 * Adds initialise, flush-local-events and reset operations to an analytics listener.
 */
using Valvirel.Library.Extensions.Analytics;

namespace valviRel.ServiceLayer.Interfaces
{
    public interface IAnalyticsService : IAnalyticsListener
    {
        void Initialise();

        void FlushLocalEvents();

        void Reset();
    }
}
