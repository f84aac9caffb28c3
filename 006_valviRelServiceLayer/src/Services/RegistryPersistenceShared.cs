/*
 * Keeps per-user settings, organisation identifiers and install-attempt records as values under
 * the current user's app registry key, obtained from CurrentUserRegistryHelper. The organisation
 * national code and CDB are also mirrored to a machine-level key through MachineRegistryHelper.
 * Every read and write goes through _PerformSafeLogged, which turns registry exceptions into a
 * null result, so callers see missing values rather than exceptions. A null value passed to a
 * setter deletes the registry value. Machine-level calls use _PerformMachineLevelSafe, which logs
 * only at Verbose and returns a given default. _GetPrincipalSystemData merges the local and
 * machine copies, preferring local, and reports where each value was found.
 */
using System;
using System.IO;
using System.Runtime.CompilerServices;
using Valvirel.Library.Extensions;
using valviRel.ServiceLayer.Entities;
using valviRel.ServiceLayer.Interfaces;
using Microsoft.Win32;
using Serilog;


namespace valviRel.ServiceLayer.Services
{
    public class RegistryPersistenceShared : ILocalPersistenceShared
    {
        /// <summary>
        /// Registry value names; the three *Folder names are subkeys under the app key.
        /// </summary>
        private const string _valviRelOrgId = "ValviRelOrgId";
        private const string _valviRelUserId = "ValviRelUserId";
        private const string _organisationAltatecCDB = "OrganisationId";
        private const string _organisationNationalCode = "OrganisationNationalCode";
        private const string _disclaimerKey = "DisclaimerV2";
        private const string _isValidationMode = "IsValidationMode";
        private const string _useMockPrincipalSystem = "UseMockPrincipalSystem";
        private const string _mockPrincipalSystemType = "MockPrincipalSystemType";
        private const string _chainInstallAttemptsFolder = "ChainInstallAttempts";
        private const string _localUpdaterInstallAttemptsFolder = "LocalUpdaterInstallAttempts";
        private const string _machineUpdaterInstallAttemptsFolder = "MachineUpdaterInstallAttempts";
        private const string _installAttemptCount = "Count";
        private const string _installAttemptVersion = "Version";
        private const string _installAttemptMachineId = "MachineId";
        private const string _userEverLoggedInKey = "UserEverLoggedIn";

        #region ValviRel User ID
        /// <summary>
        /// ToString is applied to whatever type is stored; the result is null when the key or value
        /// is missing or the read failed.
        /// </summary>
        public string LoadValviRelUserId() => _GetRegistryKey(_GetLocalValviRelRegistryKey(), _valviRelUserId)?.ToString();

        public void SetValviRelUserId(string updatedUserId) {
            _SetRegistryKey(_GetLocalValviRelRegistryKey(), _valviRelUserId, updatedUserId);
        }
        #endregion

        #region ValviRel Organisation ID

        public int? LoadValviRelOrgId() => _LoadValviRelOrgId();

        private static int? _LoadValviRelOrgId() => _GetAndParseRegistryKey(_GetLocalValviRelRegistryKey(), _valviRelOrgId, ParseObject.TryParseInt);

        /// <summary>
        /// The org id is written only for the current user, while the national code goes to both
        /// levels; a null orgId deletes the local value.
        /// </summary>
        public void SetValviRelOrgDetails(int? orgId, string nationalCode) {
            _SetRegistryKey(_GetLocalValviRelRegistryKey(), _valviRelOrgId, orgId);
            _SetPrincipalSystemNationalCode(nationalCode);
        }

        #endregion

        #region Organisation details

        public RegistryOrganisationDetails LoadOrganisationDetails() {
            var valviRelOrgId = _LoadValviRelOrgId();
            // Uses the merged values, so a machine-level copy fills in for a missing per-user one.
            var (nationalCode, _, cdb, _) = _GetPrincipalSystemData();

            return new RegistryOrganisationDetails(valviRelOrgId, nationalCode, cdb);
        }

        public int? LoadAltatecCdb() => _GetPrincipalSystemData().altatecCdbValue;

        public RegistryLocationType GetAltatecCdbLocation() => _GetPrincipalSystemData().altatecCdbLocation;

        /// <summary>
        /// Only per-user copies count; values found solely at machine level (MachineOnly) return
        /// false.
        /// </summary>
        public bool HasUserEverConnectedToPrincipalSystem() {
            var (_, locOrgCode, _, locAltatecCdb) = _GetPrincipalSystemData();
            return HasWrittenLocal(locOrgCode) || HasWrittenLocal(locAltatecCdb);

            bool HasWrittenLocal(RegistryLocationType location) {
                return location == RegistryLocationType.CurrentUserOnly || location == RegistryLocationType.MachineAndCurrentUser;
            }
        }

        //note: this isn't atomic, but acceptable because worst case is nationalCode is missing on registry
        //which is only checked when ODS doesn't exist after successful POST request to Detect.Update (ALTATEC) endpoint
        //and at this time if it was missing, it would just get written after the first retry
        public void SetAltatecOrganisationCdb(int? altatecCdb) => _SetAltatecCdb(altatecCdb);

        /// <summary>
        /// Rewrites the merged values to both levels. For example, a national code found only at
        /// machine level is copied to the user key. Null values are skipped, so nothing is deleted
        /// here, unlike SetAltatecOrganisationCdb(null).
        /// </summary>
        public void PropogateAltatecDetails() {
            var (nationalCode, _, altatecCdb, _) = _GetPrincipalSystemData();
            if (nationalCode != null) {
                _SetPrincipalSystemNationalCode(nationalCode);
            }

            if (altatecCdb != null) {
                _SetAltatecCdb(altatecCdb.Value);
            }
        }

        protected static void _SetPrincipalSystemNationalCode(string nationalCode) {
            _WriteToLocalAndMachineLevel(_organisationNationalCode, nationalCode);
        }

        protected static void _SetAltatecCdb(int? cdb) {
            _WriteToLocalAndMachineLevel(_organisationAltatecCDB, cdb);
        }

        public bool? LoadDisclaimerIsTicked() => _GetAndParseRegistryKey(_GetLocalValviRelRegistryKey(), _disclaimerKey, ParseObject.TryParseBool);

        public void SetDisclaimerIsTicked(bool? hasTickedDisclaimer) {
            _SetRegistryKey(_GetLocalValviRelRegistryKey(), _disclaimerKey, hasTickedDisclaimer);
        }

        #endregion

        #region StartUpApps

        /// <summary>
        /// A null or empty path is ignored rather than deleting the existing startup entry.
        /// </summary>
        public void IncludeUpdaterInLocalUserStartupPrograms(string filePath) {
            if (filePath.IsNullOrEmpty()) {
                return;
            }

            _SetRegistryKey(_GetLocalUserStartupAppsKey(), "valviRel Updater", filePath);
        }

        #endregion

        #region AppSettings

        public bool? LoadIsValidationMode() => _GetAndParseRegistryKey(_GetLocalValviRelRegistryKey(), _isValidationMode, ParseObject.TryParseBool);

        public void SetIsValidationMode(bool? isValidationMode) => _SetRegistryKey(_GetLocalValviRelRegistryKey(), _isValidationMode, isValidationMode);

        /// <summary>
        /// Falls back to the legacy "RegisterRealALTATEC" flag, inverted, and stores the converted
        /// value so later reads use the new key.
        /// </summary>
        public bool? LoadUseMockPrincipalSystem() {
            // The new key wins whenever it parses to a value.
            var useMockPrincipalSystem = ParseObject.TryParseBool(_GetRegistryKey(_GetLocalValviRelRegistryKey(), _useMockPrincipalSystem));
            if (useMockPrincipalSystem.HasValue) {
                return useMockPrincipalSystem;
            }

            // The legacy flag has the opposite meaning, so true becomes false. The converted value
            // is written under the new key so the next call returns early; the legacy value is
            // left in place.
            var realAltatec = ParseObject.TryParseBool(_GetRegistryKey(_GetLocalValviRelRegistryKey(), "RegisterRealALTATEC"));
            if (realAltatec.HasValue) {
                var converted = !realAltatec.Value;
                _SetRegistryKey(_GetLocalValviRelRegistryKey(), _useMockPrincipalSystem, converted);
                return converted;
            }

            return null;
        }

        public void SetUseMockPrincipalSystem(bool? useMockPrincipalSystem) => _SetRegistryKey(_GetLocalValviRelRegistryKey(), _useMockPrincipalSystem, useMockPrincipalSystem);

        public string LoadMockPrincipalSystemType() => _GetRegistryKey(_GetLocalValviRelRegistryKey(), _mockPrincipalSystemType) as string;

        public void SetMockPrincipalSystemType(string mockPrincipalSystemType) => _SetRegistryKey(_GetLocalValviRelRegistryKey(), _mockPrincipalSystemType, mockPrincipalSystemType);

        #endregion

        #region Install Attempts
        /// <summary>
        /// Returns false when the machine-level call throws, for example without admin rights.
        /// </summary>
        public bool HasAnyUserInstalledChain() => _PerformMachineLevelSafe(MachineRegistryHelper.HasAnyUserInstalledChain, "Could not get HasAnyUserInstalledChain", false);

        public void SetAnyUserHasInstalledChain() => _PerformMachineLevelSafe(MachineRegistryHelper.SetAnyUserInstalledChain, "Could not SetAnyUserHasInstalledChain", false);

        /// <summary>
        /// Each product's attempts live in their own subkey under the user's app key, created on
        /// first access.
        /// </summary>
        public VersionCount GetLatestAttemptedChainInstall() => _GetProductVersionCount(_GetChainInstallAttemptsRegKey());

        public void SetLatestAttemptedChainInstall(VersionCount versionCount) => _SetProductVersionCount(_GetChainInstallAttemptsRegKey(), versionCount);

        public VersionCount GetLatestAttemptedLocalUpdaterInstall() => _GetProductVersionCount(_GetLocalUpdaterInstallAttemptsRegKey());

        public void SetLatestAttemptedLocalUpdaterInstall(VersionCount versionCount) => _SetProductVersionCount(_GetLocalUpdaterInstallAttemptsRegKey(), versionCount);

        public VersionCount GetLatestAttemptedMachineUpdaterInstall() => _GetProductVersionCount(_GetMachineUpdaterInstallAttemptsRegKey());

        public void SetLatestAttemptedMachineUpdaterInstall(VersionCount versionCount) => _SetProductVersionCount(_GetMachineUpdaterInstallAttemptsRegKey(), versionCount);

        #endregion

        #region User Registry Data
        /// <summary>
        /// A null parse result, such as when the value was never written, reads as false.
        /// </summary>
        public bool HasUserEverLoggedIn() => _GetAndParseRegistryKey(_GetLocalValviRelRegistryKey(), _userEverLoggedInKey, ParseObject.TryParseBool) ?? false;

        public void SetUserHasEverLoggedIn() {
            _SetRegistryKey(_GetLocalValviRelRegistryKey(), _userEverLoggedInKey, true);
        }

        #endregion

        #region Machine Level

        /// <summary>
        /// The user level is written first. A machine-level failure is logged at Verbose and
        /// ignored, so the user copy still holds even without admin rights.
        /// </summary>
        private static void _WriteToLocalAndMachineLevel<T>(string key, T value) {
            _SetRegistryKey(_GetLocalValviRelRegistryKey(), key, value);

            _PerformMachineLevelSafe(() => {
                MachineRegistryHelper.SetClearMachineKeyValue(key, value);
                return Unit.Instance;
            }, $"Could not write {key} to machine level registry", Unit.Instance);
        }

        /// <summary>
        /// Returns null when the version is missing or Version.TryParse rejects it. A missing count
        /// falls back to 0, and the machine id may be null.
        /// </summary>
        private static VersionCount _GetProductVersionCount(RegistryKey productKey) {
            var versionStr = _GetRegistryKey(productKey, _installAttemptVersion) as string;
            if (versionStr == null) {
                return null;
            }

            if (!Version.TryParse(versionStr, out var parsedVersion)) {
                return null;
            }

            var parsedCount = _GetAndParseRegistryKey(productKey, _installAttemptCount, ParseObject.TryParseInt) ?? default;
            var machineId = _GetRegistryKey(productKey, _installAttemptMachineId) as string;
            return new VersionCount(parsedVersion, parsedCount, machineId);
        }

        /// <summary>
        /// Skips a null record, a null version or a negative count. A null MachineId deletes that
        /// value while the version and count are still written.
        /// </summary>
        private static void _SetProductVersionCount(RegistryKey productKey, VersionCount versionCount) {
            if (versionCount?.Version == null || versionCount.Count < 0) {
                return;
            }

            _SetRegistryKey(productKey, _installAttemptVersion, versionCount.Version.ToString());
            _SetRegistryKey(productKey, _installAttemptCount, versionCount.Count);
            _SetRegistryKey(productKey, _installAttemptMachineId, versionCount.MachineId);
        }

        private static RegistryKey _GetChainInstallAttemptsRegKey() => _GetLocalValviRelSubFolder(_chainInstallAttemptsFolder);
        private static RegistryKey _GetLocalUpdaterInstallAttemptsRegKey() => _GetLocalValviRelSubFolder(_localUpdaterInstallAttemptsFolder);
        private static RegistryKey _GetMachineUpdaterInstallAttemptsRegKey() => _GetLocalValviRelSubFolder(_machineUpdaterInstallAttemptsFolder);

        /// <summary>
        /// Example: no user national code and "X" at machine level give ("X", MachineOnly, ...). A
        /// CDB present at both levels returns the user's number with MachineAndCurrentUser.
        /// </summary>
        private static (string nationalCodeValue, RegistryLocationType ncLocation, int? altatecCdbValue, RegistryLocationType altatecCdbLocation) _GetPrincipalSystemData() {
            var localNationalCode = _GetRegistryKey(_GetLocalValviRelRegistryKey(), _organisationNationalCode)?.ToString();
            var machineNationalCode = _PerformMachineLevelSafe(() => MachineRegistryHelper.GetMachineRegistryKeyValue(_organisationNationalCode)?.ToString(),
                "Could not read NationalCode from machine level registry",
                null);

            var localCdb = _GetRegistryKey(_GetLocalValviRelRegistryKey(), _organisationAltatecCDB);
            var machineCdb = _PerformMachineLevelSafe(() => MachineRegistryHelper.GetMachineRegistryKeyValue(_organisationAltatecCDB), "Could not read CDB from machine level registry", null);

            // CDB locations are computed on the parsed ints, so a stored value that does not parse
            // as an int counts as absent.
            var ncLocation = _GetLocation(localNationalCode, machineNationalCode, x => x != null);
            var intLocalCdb = ParseObject.TryParseInt(localCdb);
            var intMachineCdb = ParseObject.TryParseInt(machineCdb);
            var altatecCdbLocation = _GetLocation(intLocalCdb, intMachineCdb, x => x != null);

            return (
                localNationalCode ?? machineNationalCode,
                ncLocation,
                intLocalCdb ?? intMachineCdb,
                altatecCdbLocation
            );
        }

        /// <summary>
        /// Order matters: both present is checked before either alone, and None is the result when
        /// neither has a value.
        /// </summary>
        private static RegistryLocationType _GetLocation<T>(T local, T machine, Func<T, bool> fnHasValue) {
            if (fnHasValue(local) && fnHasValue(machine)) {
                return RegistryLocationType.MachineAndCurrentUser;
            }

            if (fnHasValue(local)) {
                return RegistryLocationType.CurrentUserOnly;
            }

            if (fnHasValue(machine)) {
                return RegistryLocationType.MachineOnly;
            }

            return RegistryLocationType.None;
        }
        #endregion

        #region helpers
        /// <summary>
        /// Catches every exception type and returns defaultValue, logging only at Verbose.
        /// </summary>
        protected static T _PerformMachineLevelSafe<T>(Func<T> perform, string additional, T defaultValue) {
            try {
                return perform();
            }
            catch (Exception e) {
                //note: don't error console or sentry because user may not have local admin rights
                Log.Verbose(e, $"Registry error {additional}");
                return defaultValue;
            }
        }

        protected static RegistryKey _GetLocalValviRelRegistryKey() => _PerformSafeLogged(CurrentUserRegistryHelper.GetCurrentUserValviRelRegistryKey,
            "LocalValvirelRegKey");

        private static RegistryKey _GetLocalUserStartupAppsKey() => _PerformSafeLogged(CurrentUserRegistryHelper.GetCurrentUserStartupAppsKey,
            "LocalUserStartupAppKeys");

        /// <summary>
        /// A null key is a no-op. A null value deletes the entry, and DeleteValue with false does
        /// not throw when the value is already absent. The key and value go into the error context.
        /// </summary>
        protected static void _SetRegistryKey(RegistryKey registryKey, string key, object value, [CallerMemberName] string caller = null) {
            if (registryKey == null) {
                return;
            }

            _PerformSafeLogged(() => {
                if (value != null) {
                    registryKey.SetValue(key, value);
                }
                else {
                    registryKey.DeleteValue(key, false);
                }

                return Unit.Instance;
            }, $"{key} {value}", caller);
        }

        /// <summary>
        /// A missing value or failed read hands null to the parser.
        /// </summary>
        protected static T _GetAndParseRegistryKey<T>(RegistryKey regKey, string keyName, Func<object, T> fnParse) {
            var registryKey = _GetRegistryKey(regKey, keyName);
            return fnParse(registryKey);
        }

        /// <summary>
        /// caller is filled in by the compiler and ends up in the error log.
        /// </summary>
        protected static object _GetRegistryKey(RegistryKey registryKey, string key, [CallerMemberName] string caller = null) {
            if (registryKey == null) {
                return null;
            }

            return _PerformSafeLogged(() => registryKey.GetValue(key), key, caller);
        }

        /// <summary>
        /// The class constraint lets null mean failure, which is why value-less actions return
        /// Unit.Instance. Access denied and keys marked for deletion are logged at Verbose; any
        /// other exception is logged at Error, and null is returned in every case.
        /// </summary>
        protected static T _PerformSafeLogged<T>(Func<T> fnGet, string context, [CallerMemberName] string caller = null) where T : class
        {
            try
            {
                return fnGet();
            }
            catch (UnauthorizedAccessException e)
            {
                Log.Verbose(e, $"Registry accessed denied");
                return null;
            }
            catch (IOException e) when (e.Message.Contains(
                "Illegal operation attempted on a registry key that has been marked for deletion"))
            {
                // Root cause is when folder/key has follow-up deletion action queued from removal of
                // special app virtualisation folders (e.g. Snagit)
                // Using the same key results in IOException - random behaviour for whether use be set
                // Action: Don't report to Sentry (see `Minor` event level for logging in else block) - don't know what key value would have been. Also hard to get from runtime.
                // PR .Virtualisation keys aren't added to be migrated - this doesn't cause any app breaking behaviour, only logging behaviour.
                Log.Verbose(e, $"Registry Key Illegal Operation - marked for deletion");
                return null;
            }
            catch (Exception e)
            {
                Log.Error(e, "Registry error: {context} {caller}", context, caller);
                return null;
            }
        }
        
        /// <summary>
        /// Example: subfolder "ChainInstallAttempts" with no context gives
        /// "LocalValvirelChainInstallAttemptsRegKey".
        /// </summary>
        protected static RegistryKey _GetLocalValviRelSubFolder(string subfolder, string context = null) => _GetSubFolder(CurrentUserRegistryHelper.GetCurrentUserValviRelRegistryKey, subfolder, context ?? "LocalValvirel" + subfolder + "RegKey");

        /// <summary>
        /// CreateSubKey opens an existing subkey or creates it, writable. A null parent key yields
        /// null.
        /// </summary>
        protected static RegistryKey _GetSubFolder(Func<RegistryKey> fnGet, string subfolder, string context) => _PerformSafeLogged(() => fnGet()?.CreateSubKey(subfolder, true), context);
        #endregion
    }
}
