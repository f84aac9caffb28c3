/*
 * Read-only settings: two polling intervals, a verbose-logging flag, and whether removing valviRel
 * is allowed.
 */
using System;
using Valvirel.Library.Extensions;

namespace valviRel.Updater.Services
{
    public interface IAppSettings
    {
        TimeSpan PollFrequency { get; }
        TimeSpan PollWebVersionFrequency { get; }
        bool LogVerbose { get; }
        bool AllowRemoveValviRel { get; }
    }
}
