using System;

namespace valviRel.UI.ExternalEmail
{
    /// <summary>
    /// A conversation event of a kind this version does not show; it keeps its place in the
    /// thread's time order.
    /// </summary>
    public class UnknownEventViewModel : ViewModelBase, IThreadItem
    {
        public UnknownEventViewModel(string eventId, DateTimeOffset raisedAt)
        {
            UniqueId = "UnknownEvent:" + eventId;
            HappenedAt = raisedAt;
        }

        public string UniqueId { get; }
        public DateTimeOffset HappenedAt { get; }
    }
}
