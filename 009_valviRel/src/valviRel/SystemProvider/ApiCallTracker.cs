using System;
using System.Collections.Concurrent;

namespace valviRel.SystemProvider
{
    /// <summary>
    /// Counts the calls made per API method during one scrape; it is written to the log
    /// (destructured) when the stats feature is on.
    /// </summary>
    public class ApiCallTracker
    {
        public ConcurrentDictionary<string, int> CallCounts { get; } = new ConcurrentDictionary<string, int>();

        public T Track<T>(string apiMethod, Func<T> call)
        {
            CallCounts.AddOrUpdate(apiMethod, 1, (_, count) => count + 1);
            return call();
        }
    }
}
