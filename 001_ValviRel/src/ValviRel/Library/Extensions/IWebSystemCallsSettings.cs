/*
 * Supplies an optional artificial delay for web requests.
 */
using System;

namespace Valvirel.Library.Extensions
{
    public interface IWebSystemCallsSettings
    {
        TimeSpan? ArtificialRequestDelay { get; }
    }
}
