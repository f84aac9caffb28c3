/*
 * Shared settings object whose ArtificialRequestDelay is never assigned, so it is always null.
 */
using System;

namespace Valvirel.Library.Extensions
{
    public class FixedWebSystemCallsSettings : IWebSystemCallsSettings
    {
        public static IWebSystemCallsSettings Instance { get; } = new FixedWebSystemCallsSettings();
        public TimeSpan? ArtificialRequestDelay { get; }
    }
}
