/*
 * Reads the updater's polling intervals and two on/off switches from the application config's
 * appSettings section and returns them as an immutable settings object, built only through
 * LoadFromConfig. Each value goes through a typed parser that sits on one generic reader. When a
 * key is absent, when reading throws, or when the converter throws, the reader falls back to a
 * default. Interval settings are seconds parsed with invariant culture, and a value that is
 * missing or not a number falls back to the supplied default span.
 */
using System;
using System.Configuration;
using System.Globalization;
using Serilog;

namespace valviRel.Updater.Services
{
    public class AppSettings : IAppSettings
    {
        private AppSettings(
            TimeSpan pollFrequency,
            TimeSpan pollWebVersionFrequency,
            bool logVerbose,
            bool allowRemoveValviRel)
        {
            PollFrequency = pollFrequency;
            PollWebVersionFrequency = pollWebVersionFrequency;
            LogVerbose = logVerbose;
            AllowRemoveValviRel = allowRemoveValviRel;
        }

        public static IAppSettings LoadFromConfig()
        {
            // The poll frequency defaults to 2 seconds when the key is absent or does not parse as
            // a number.
            var pollFrequency = _LoadTimeSpanFromSeconds(UpdaterConfigKeys.PollFrequencySeconds, TimeSpan.FromSeconds(2));
            var pollWebFrequency = _LoadTimeSpanFromSeconds(
                UpdaterConfigKeys.PollWebVersionFrequencySeconds,
                Shared.Constants.UpdaterSystemConstants.WebVersionPollFrequency);
            var logVerbose = _GetConfigSetting(UpdaterConfigKeys.LogVerbose, false);
            var allowRemoveGP = _GetConfigSetting(UpdaterConfigKeys.AllowRemoveValviRel, false);
            return new AppSettings(
                pollFrequency,
                pollWebFrequency,
                logVerbose,
                allowRemoveGP);
        }

        public TimeSpan PollFrequency { get; }
        public TimeSpan PollWebVersionFrequency { get; }
        public bool LogVerbose { get; }
        public bool AllowRemoveValviRel { get; }

        private static TimeSpan _LoadTimeSpanFromSeconds(string key, TimeSpan defaultSpan)
        {
            var fromConfig = _GetConfigSetting(key);
            // Only a successfully parsed value becomes a TimeSpan, so "0.5" gives half a second
            // and "abc" gives defaultSpan.
            return fromConfig is double seconds ? TimeSpan.FromSeconds(seconds) : defaultSpan;
        }

        private static double? _GetConfigSetting(string key)
        {
            double? fnConvert(string s)
            {
                // Invariant culture makes the period the decimal point on every machine, whatever
                // its locale.
                return double.TryParse(s, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out var val) ? (double?) val : null;
            }
            return _GetConvertConfigSetting(key, fnConvert, (double?) null);
        }

        private static bool _GetConfigSetting(string key, bool defaultValue = false)
        {
            bool fnConvert(string s)
            {
                // A value bool.TryParse rejects, such as "yes", yields the caller's default rather
                // than false.
                return bool.TryParse(s, out var val) ? val : defaultValue;
            }
            return _GetConvertConfigSetting(key, fnConvert, defaultValue);
        }

        private static T _GetConvertConfigSetting<T>(string key, Func<string, T> fnConvert, T defaultValue)
        {
            try
            {
                var setting = ConfigurationManager.AppSettings[key];
                // A null setting means the key is absent, so the converter only ever sees values
                // that are present.
                return setting != null ? fnConvert(setting) : defaultValue;
            }
            catch (Exception ex)
            {
                // Exceptions from config access or the converter are logged and swallowed, so
                // loading a setting never throws.
                Log.Error(ex, "Error reading updater app config");
                return defaultValue;
            }
        }

        private static class UpdaterConfigKeys
        {
            public const string PollFrequencySeconds = "PollFrequencySeconds";
            public const string PollWebVersionFrequencySeconds = "PollWebVersionFrequencySeconds";
            public const string LogVerbose = "LogVerbose";
            public const string AllowRemoveValviRel = "AllowRemoveValviRel";
        }
    }
}
