/*
 * Returns a delay for a national code at the given time, or null.
 */
using System;

using Valvirel.Library.Extensions;

namespace valviRel.Domain
{
    public interface ISmartDelayService
    {
        DelayResult? GetSmartDelay(string nationalCode, DateTime now);
    }
}
