/*
 * Holds the interval for the automatic restart poll.
 */
using System;

namespace valviRel.SystemProvider
{
    public interface ISystemProviderPollSettings
    {
        TimeSpan AutoRestartPollInterval { get; }
    }
}
