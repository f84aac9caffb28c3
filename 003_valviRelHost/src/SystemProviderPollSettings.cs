/*
 * Holds a single interval, AutoRestartPollInterval, behind ISystemProviderPollSettings; with a
 * private constructor, instances come only from CreateDefault, which sets three seconds.
 */
using System;
using valviRel.SystemProvider;


namespace valviRel.Host
{
    public class SystemProviderPollSettings : ISystemProviderPollSettings
    {
        public static ISystemProviderPollSettings CreateDefault() =>
            new SystemProviderPollSettings(TimeSpan.FromSeconds(3));


        private SystemProviderPollSettings(TimeSpan autoRestartPollInterval)
        {
            AutoRestartPollInterval = autoRestartPollInterval;
        }


        public TimeSpan AutoRestartPollInterval { get; }
    }
}
