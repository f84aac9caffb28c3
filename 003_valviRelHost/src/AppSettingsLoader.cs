/*
 * Builds the mutable application settings from two sources: values saved in local persistence and
 * keys in the application config. For most settings a saved value wins and the config key supplies
 * the default; for InstallUpdater the config key wins. Every config read is wrapped so that a
 * missing, unparsable or failing key falls back to its default. Typed overloads pick the parser by
 * default-value type, and a generic overload parses enum names.
 */
using System;
using System.Collections.Immutable;
using System.Diagnostics.CodeAnalysis;
using valviRel.Domain;
using valviRel.ServiceLayer;
using valviRel.ServiceLayer.Interfaces;
using valviRel.ServiceLayer.Services;
using valviRel.Shared;
using valviRel.Shared.Classes;
using valviRel.Shared.Constants;
using valviRel.SystemProvider;
using Valvirel.Library.Extensions;
using Serilog;


namespace valviRel.Host
{
    public static class AppSettingsLoader
    {
        /// <summary>
        /// One shared helper serves every config lookup in this class.
        /// </summary>
        private static readonly ConfigurationManagerHelper _configurationManagerHelper = new ConfigurationManagerHelper();

        [SuppressMessage("Style", "IDE0055:Fix formatting", Justification = "Hard to read otherwise")]
        public static IMutableAppSettings LoadFromConfig()
        {
            ILocalPersistence localPersistence = new RegistryPersistence();

            // The config key is read only when nothing is saved (null). The generic overload then
            // parses an enum name, and an empty or invalid value gives the stated default.
            var locationType = localPersistence.LoadLocationType() ?? _GetConfigSetting("DefaultLocationType", LocationType.None);
            var visionRegion = localPersistence.LoadVisionRegion() ?? _GetConfigSetting("DefaultVisionRegion", VisionRegion.None);
            // The bool overload is chosen over the generic one because it is an exact match for
            // the false default.
            var useMockPrincipalSystem = localPersistence.LoadUseMockPrincipalSystem() ?? _GetConfigSetting("DefaultUseMockPrincipalSystem", false);

            var principalSystemTypeString = localPersistence.LoadMockPrincipalSystemType();
            // Enum.TryParse accepts a name or a numeric string; a null or unparsable saved value
            // falls back to the config key, whose own default is Altatec.
            var principalSystemType = Enum.TryParse(principalSystemTypeString, out PrincipalSystemType principalSystemTypeResult)
                                      ? principalSystemTypeResult
                                      : _GetConfigSetting("DefaultMockPrincipalSystemType", PrincipalSystemType.Altatec);

            // A stored value of Unknown names no mock system, so it is turned into the default,
            // Altatec.
            if (principalSystemType == PrincipalSystemType.Unknown)
            {
                principalSystemType = PrincipalSystemType.Altatec;
            }
            var isValidationMode = localPersistence.LoadIsValidationMode() ?? _GetConfigSetting("DefaultIsValidationMode", false);
            // Taken only from config; there is no saved override.
            var enableInternalValviRelUserTool = _GetConfigSetting("DefaultEnableInternalValviRelUserTool", false);

            var loadAltatecCdb = localPersistence.LoadAltatecCdb();
            var legacyFeatures = _LoadFeatures(localPersistence, _GetConfigSetting("OverrideEnableVerboseLogs", false));
            var isOrgSelectorEnabled = localPersistence.LoadIsOrgSelectorEnabled();
            var isPracticeGroupOrgSelectorEnabled = localPersistence.LoadIsPracticeGroupOrgSelectorEnabled();
            var isPracticeGroupsEnabled = localPersistence.LoadIsPracticeGroupsEnabled();
            // Missing or non-numeric config gives null. The lifted comparison null > 0 is false,
            // so null, zero and negative values all mean no delay, while 250 gives a 250 ms
            // TimeSpan.
            var artificialRequestDelayMs = _GetConfigSetting("ArtificialRequestDelayMs", default(int?));
            var artificialRequestDelay = artificialRequestDelayMs > 0 ? TimeSpan.FromMilliseconds(artificialRequestDelayMs.Value).AsNullable() : null;

            // Taken from ApiConstants().UseRealServer, not from config or persistence.
            var useTestBaseUrl = new ApiConstants().UseRealServer;
            // Precedence is reversed here: the config key wins, and the saved value, or true when
            // nothing is saved, is only the fallback.
            var installUpdater = _GetConfigSetting(nameof(MutableAppSettings.InstallUpdater), localPersistence.GetInstallUpdater().GetValueOrDefault(true));
            var blockMultipleChainInstances = _GetConfigSetting(nameof(MutableAppSettings.BlockMultipleChainInstances), true);
            var webViewBaseUrl = localPersistence.GetWebViewBaseUrl();
            var tandemLocalTestingMode = localPersistence.GetTandemLocalTestingMode();
            var valviRelPrNumber = _GetConfigSetting(nameof(MutableAppSettings.ValvirelPrNumber), default(int?));
            var useLeastStableWebView2Version = _GetConfigSetting("DefaultUseLeastStableWebView2Version", false);

            // Many of these arguments are adjacent bools or nullables, so their order must match
            // the MutableAppSettings constructor.
            return new MutableAppSettings(
                locationType,
                visionRegion,
                useMockPrincipalSystem,
                loadAltatecCdb,
                isValidationMode,
                enableInternalValviRelUserTool,
                legacyFeatures,
                isOrgSelectorEnabled,
                artificialRequestDelay,
                useTestBaseUrl,
                installUpdater,
                blockMultipleChainInstances,
                isPracticeGroupsEnabled,
                isPracticeGroupOrgSelectorEnabled,
                webViewBaseUrl,
                valviRelPrNumber,
                principalSystemType,
                tandemLocalTestingMode,
                useLeastStableWebView2Version
            );
        }

        /// <summary>
        /// With the override on, an enabled EnableVerboseLogs feature is prepended to the saved
        /// features before DistinctFeatureSetSafe reduces the set.
        /// </summary>
        public static ImmutableArray<Feature> _LoadFeatures(ILocalPersistence localPersistence, bool overrideLogVerbose)
        {
            var features = localPersistence.LoadFeatures();
            return (overrideLogVerbose
                       ? ImmutableArray.Create(new Feature(FeatureName.EnableVerboseLogs, true)).AddRange(features)
                       : features
                   ).DistinctFeatureSetSafe();
        }

        /// <summary>
        /// A null or empty value gives the default; any other text goes to Enum.Parse, and an
        /// invalid name throws inside the wrapper, which then returns the default.
        /// </summary>
        private static T _GetConfigSetting<
            T
        >(string key, T defaultValue)
            where T : struct, IConvertible =>
            _GetConfigSettingStruct(key, x => !x.IsNullOrEmpty() ? (T?)Enum.Parse(typeof(T), x) : defaultValue, defaultValue);

        /// <summary>
        /// Each TryParse helper returns null on bad text, and the ?? in the wrapper turns that into
        /// the default.
        /// </summary>
        private static Guid _GetConfigSetting(string key, Guid defaultValue) =>
            _GetConfigSettingStruct(key, x => x.TryParseGuid(), defaultValue);

        private static bool _GetConfigSetting(string key, bool defaultValue = false) =>
            _GetConfigSettingStruct(key, x => x.TryParseBool(), defaultValue);

        private static double _GetConfigSetting(string key, double defaultValue = double.NaN) =>
            _GetConfigSettingStruct(key, x => x.TryParseDouble(), defaultValue);

        /// <summary>
        /// Uses the nullable wrapper so a null default survives as null instead of being forced to
        /// a value.
        /// </summary>
        private static int? _GetConfigSetting(string key, int? defaultValue = null) =>
            _GetNullableConfigSetting(key, x => x.TryParseInt(), defaultValue);

        /// <summary>
        /// A missing key comes back as null and is replaced by the default, an empty string unless
        /// given.
        /// </summary>
        private static string _GetConfigSetting(string key, string defaultValue = "") =>
            PerformSafe.PerformWithDefault(() => _GetConfigSectionFromKey(key) ?? defaultValue, defaultValue, $"Could not app get config key: {key}");

        /// <summary>
        /// Reads and parses inside PerformWithDefault, so any exception gives the default along
        /// with a message naming the key; the result stays nullable.
        /// </summary>
        private static T? _GetNullableConfigSetting<T>(string key, Func<string, T?> tryGet, T? defaultValue)
            where T : struct
        {
            return PerformSafe.PerformWithDefault(
                () =>
                {
                    var value = _GetConfigSectionFromKey(key);
                    return tryGet(value) ?? defaultValue;
                },
                defaultValue,
                $"Could not get app config key: {key}"
            );
        }

        /// <summary>
        /// Same as the nullable variant, but the non-nullable default guarantees a plain value.
        /// </summary>
        private static T _GetConfigSettingStruct<T>(string key, Func<string, T?> tryGet, T defaultValue)
            where T : struct
        {
            return PerformSafe.PerformWithDefault(
                () =>
                {
                    var stringValue = _GetConfigSectionFromKey(key);
                    return tryGet(stringValue) ?? defaultValue;
                },
                defaultValue,
                $"Could not get app config key: {key}"
            );
        }

        private static string _GetConfigSectionFromKey(string key) => _configurationManagerHelper.GetAppSetting(key);
    }
}
