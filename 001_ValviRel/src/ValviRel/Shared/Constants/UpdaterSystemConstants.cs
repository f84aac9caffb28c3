/*
 * Sets the web version poll interval to two hours.
 */
namespace valviRel.Shared.Constants
{
    using System;

    public static class UpdaterSystemConstants
    {
        public static readonly TimeSpan WebVersionPollFrequency = TimeSpan.FromHours(2);
    }
}
