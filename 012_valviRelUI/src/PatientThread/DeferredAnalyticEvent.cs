/*
 * Wraps an analytics callback so it can be built early and fired later; TrackEvent passes the UTC
 * time at firing, not at creation.
 */
using System;

namespace valviRel.UI.PatientThread
{
    public class DeferredAnalyticEvent
    {
        private readonly Action<DateTimeOffset> _trackEvent;

        /// <summary>
        /// Shared instance built from Actions.Empty, for callers with nothing to track.
        /// </summary>
        public static readonly DeferredAnalyticEvent Empty = new DeferredAnalyticEvent(Valvirel.Library.Extensions.Actions.Empty);

        public static DeferredAnalyticEvent Create(Action<DateTimeOffset> action)
        {
            return new DeferredAnalyticEvent(action);
        }

        private DeferredAnalyticEvent(Action<DateTimeOffset> trackEvent)
        {
            _trackEvent = trackEvent;
        }

        public void TrackEvent()
        {
            _trackEvent(DateTimeOffset.UtcNow);
        }
    }
}
