/*
 * Keeps per-user application state in the Windows registry, mostly under the key from
 * _GetLocalValviRelRegistryKey, with a few values in the ReceptionContent and
 * ToolbarWindowLocation subkeys. Simple values are stored as strings, booleans, counts or
 * fixed-format dates. They are read back through parsers whose nullable results treat a missing or
 * unparsable value as unset. Richer values are serialized to JSON through the nested DataContract
 * classes and read back through DeserializeSafe with a context message. Location type and vision
 * region are also written to a machine-level value, and reads fall back to it. List-valued setters
 * read the stored list, change it and write the whole list back.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using Valvirel.Library.Extensions;
using Microsoft.Win32;
using System.Runtime.Serialization;
using valviRel.Domain;
using valviRel.Shared.Classes;
using valviRel.ServiceLayer.Entities;
using valviRel.ServiceLayer.Interfaces;
using LocationType = valviRel.Domain.LocationType;
using VisionRegion = valviRel.Domain.VisionRegion;

namespace valviRel.ServiceLayer.Services
{
    public class RegistryPersistence : RegistryPersistenceShared, ILocalPersistence
    {
        /// <summary>
        /// Value name for the JSON form of RegistryUserSettings, written by SetFeatures and read by
        /// LoadFeatures.
        /// </summary>
        private const string _userSettingsKey = "UserSettings";
        private const string _hotkeyConfigurations = "HotkeyConfigurations";
        private const string _locationType = "LocationType";
        private const string _visionRegion = "VisionRegion";
        private const string _lastFeedbackSummaryShown = "LastFeedbackSummaryShown";
        private const string _workflowCount = "WorkflowCount";        
        private const string _principalSystemRegistrations = "PrincipalSystemRegistrations";
        private const string _toolTip = "ToolTip";
        private const string _acceptedTermsServiceTime = "AcceptedTermsServiceTime";
        private const string _validationData = "ValidationData";
        private const string _receptionContentFolder = "ReceptionContent";
        private const string _lastReceptionContentUpdate = "LastContentUpdateTime";
        private const string _toolbarWindowLocationFolder = "ToolbarWindowLocation";
        private const string _workflowPreferences = "WorkflowPreferences";
        private const string _userPreferences = "UserPreferences";
        private const string _eventsBrowserPreferences = "EventsBrowserPreferences";
        private const string _loggedInUser = "LoggedInUser";
        private const string _overrideUseWebProxy = "OverrideUseWebProxy";
        private const string _openEventsBrowserWindowOnToolOpen = "OpenEventsBrowserWindowOnToolOpen";
        /// <summary>
        /// The stored name says mobile numbers, but each entry also carries the desktop video
        /// consult flag. Changing any of these strings would leave values already stored under the
        /// old name unread.
        /// </summary>
        private const string _clinicianPreferences = "ClinicianMobileNumbers";
        private const string _externalEmailUsed = "ExternalEmailUsed";
        private const string _closedSolvelinUnassignedBanner = "ClosedSolvelinUnassignedBanner";
        private const string _openedSolvelin = "OpenedSolvelin";
        private const string _openedDirectory = "OpenedDirectory";
        private const string _firstOpenedDirectory = "FirstOpenedDirectory";
        private const string _dismissedDirectoryWelcome = "DismissedDirectoryWelcome";
        private const string _dismissedBadgeOnPatientContactDropdown = "DismissedBadgeOnPatientContactDropdown";
        private const string _dismissedBadgeOnPatientContactSolvelinEntryPoint = "DismissedBadgeOnPatientContactSolvelinEntryPoint";
        /// <summary>
        /// The field name differs from the stored value name. Both SetWebViewBaseUrl and
        /// GetWebViewBaseUrl use it, so only the string decides where the value lives.
        /// </summary>
        private const string _webViewBaseUrl = "UnifiedInboxUrl";        
        private const string _tandemLocalTestingMode = "TandemLocalTestingMode";
        private const string _isOrgSelectorEnabled = "IsOrgSelectorEnabled";
        private const string _isPracticeGroupOrgSelectorEnabled = "IsPracticeGroupOrgSelectorEnabled";
        private const string _isPracticeGroupsEnabled = "IsPracticeGroupsEnabled";
        private const string _installUpdater = "InstallUpdater";
        private const string _lastUsedAttachments = "LastUsedAttachments";

        /// <summary>
        /// Dates are written with this pattern and parsed back with the same one, so sub-second
        /// precision is lost. Changing it would make previously stored timestamps fail to parse.
        /// </summary>
        private const string _dateFormat = "yyyy-MM-dd HH:mm:ss";

        /// <summary>
        /// JSON shape of the UserSettings value. Features are kept by name and enabled flag rather
        /// than as domain objects, so LoadFeatures rebuilds them through Features.LoadFromName.
        /// </summary>
        [DataContract]
        public class RegistryUserSettings
        {
            [DataMember]
            public ImmutableArray<RegistryFeature> Features { get; set; }
        }

        [DataContract]
        public class RegistryFeature
        {
            [DataMember]
            public string Name { get; set; }

            [DataMember]
            public bool IsEnabled { get; set; }
        }

        [DataContract]
        public class RegistryLoggedInUser
        {
            [DataMember]
            public string ValviRelId { get; set; }

            [DataMember]
            public string PrincipalSystemId { get; set; }
        }

        /// <summary>
        /// JSON shape of the PrincipalSystemRegistrations value. SetRegisteredSuccessForUser only
        /// appends to Connections when the pair is not already present, so each user id and
        /// connection details pair appears at most once.
        /// </summary>
        [DataContract]
        public class RegistryPrincipalSystemUserRegistrations
        {
            [DataMember]
            public ImmutableArray<RegistryPrincipalSystemUserRegistration> Connections { get; set; }
        }

        [DataContract]
        public class RegistryPrincipalSystemUserRegistration
        {
            [DataMember]
            public string ValviRelUserId { get; set; }

            [DataMember]
            public string ConnectionDetails { get; set; }
        }

        /// <summary>
        /// JSON shape of the ClinicianMobileNumbers value. After SetClinicianVideoConsultPreference
        /// it holds one UserPreference per ValviRelUserId.
        /// </summary>
        [DataContract]
        public class ClinicianPreferenceStorage
        {
            [DataMember]
            public ImmutableArray<UserPreference> Numbers { get; set; }
        }

        [DataContract]
        public class UserPreference
        {
            [DataMember]
            public string ValviRelUserId { get; set; }

            /// <summary>
            /// Nullable so an entry without the flag deserializes as null.
            /// TryLoadClinicianPreferences treats null as true.
            /// </summary>
            [DataMember]
            public bool? UseDesktopVideoConsult { get; set; }

            [DataMember]
            public string MobileNumber { get; set; }
        }

        /// <summary>
        /// Returns null when the value is missing, not a string, or not exactly in the yyyy-MM-dd
        /// HH:mm:ss form.
        /// </summary>
        public DateTime? GetLastFeedbackSummary() =>
            _GetAndParseRegistryKey(_GetLocalValviRelRegistryKey(), _lastFeedbackSummaryShown, x => (x as string).TryParseDateTime(_dateFormat));

        public void SetFeedbackSummaryTime(DateTime dateTime) =>
            _SetRegistryKey(_GetLocalValviRelRegistryKey(), _lastFeedbackSummaryShown, dateTime.ToString(_dateFormat));

        /// <summary>
        /// Null when the value is missing or not an integer. IncrementWorkflowCount counts null as
        /// 0.
        /// </summary>
        public int? GetWorkflowCount() =>
            _GetAndParseRegistryKey(_GetLocalValviRelRegistryKey(), _workflowCount, ParseObject.TryParseInt);

        public void IncrementWorkflowCount()
        {
            // A missing count becomes 1, and 5 becomes 6. A negative result, such as int.MaxValue
            // + 1 wrapping in an unchecked context, is stored as 0.
            var total = _IncrementCountReset(GetWorkflowCount());
            _SetRegistryKey(_GetLocalValviRelRegistryKey(), _workflowCount, total);
        }

        /// <summary>
        /// True only when a stored entry matches both strings exactly, which is case-sensitive. A
        /// missing or unreadable list gives false.
        /// </summary>
        public bool GetRegisteredSuccessForUser(string valviRelUserId, string connectionDetails) =>
            _ContainsConnection(_LoadRegistryPrincipalSystemUserConnections(), valviRelUserId, connectionDetails);

        public void SetRegisteredSuccessForUser(string valviRelUserId, string connectionDetails)
        {
            var existingConnections = _LoadRegistryPrincipalSystemUserConnections();
            // Returning here keeps duplicate pairs out of the list and skips a registry write when
            // nothing would change.
            if (_ContainsConnection(existingConnections, valviRelUserId, connectionDetails)) return;

            // A missing or unreadable list starts from empty. ImmutableArray.Add returns a new
            // array with the entry appended, and the whole list is then serialized and written
            // back.
            var updatedConnections = new RegistryPrincipalSystemUserRegistrations
            {
                Connections = (existingConnections?.Connections ?? ImmutableArray<RegistryPrincipalSystemUserRegistration>.Empty)
                    .Add(new RegistryPrincipalSystemUserRegistration
                    {
                        ValviRelUserId = valviRelUserId,
                        ConnectionDetails = connectionDetails
                    })
                    
            };

            var serializedConnections = updatedConnections.SerializeSimple();
            _SetRegistryKey(_GetLocalValviRelRegistryKey(), _principalSystemRegistrations, serializedConnections);
        }

        /// <summary>
        /// Null when the value is missing or its JSON cannot be read into the registrations type.
        /// </summary>
        private static RegistryPrincipalSystemUserRegistrations _LoadRegistryPrincipalSystemUserConnections() =>
            _DeserializeFromRegistrySafe<RegistryPrincipalSystemUserRegistrations>(
                _GetRegistryKey(_GetLocalValviRelRegistryKey(), _principalSystemRegistrations) as string,
                "Map Principal System User Registrations");

        /// <summary>
        /// The null check lets callers pass the loader's result straight in. Strings are compared
        /// with ==, so a case difference counts as a different connection.
        /// </summary>
        private static bool _ContainsConnection(RegistryPrincipalSystemUserRegistrations registrations, string valviRelUserId, string connectionDetails) =>
            registrations != null && registrations.Connections.Any(x => x.ValviRelUserId == valviRelUserId && x.ConnectionDetails == connectionDetails);

        public int? GetCurrentToolTipCount() => _GetAndParseRegistryKey(_GetLocalValviRelRegistryKey(), _toolTip, ParseObject.TryParseInt);

        public void IncrementToolTipCount()
        {
            // Same increment rule as the workflow count: null counts as 0, and a negative total is
            // reset to 0.
            var total = _IncrementCountReset(GetCurrentToolTipCount());
            _SetRegistryKey(_GetLocalValviRelRegistryKey(), _toolTip, total);
        }

        public DateTime? GetAcceptedTermsServiceTimestamp() =>
            _GetAndParseRegistryKey(_GetLocalValviRelRegistryKey(), _acceptedTermsServiceTime, x => (x as string).TryParseDateTime(_dateFormat));

        public void SetAcceptedTermsServiceTimestamp(DateTime timestamp) =>
            _SetRegistryKey(_GetLocalValviRelRegistryKey(), _acceptedTermsServiceTime, timestamp.ToString(_dateFormat));

        /// <summary>
        /// Returned as stored with no parsing. A missing value or one that is not a string gives
        /// null.
        /// </summary>
        public string LoadValidationData() => _GetRegistryKey(_GetLocalValviRelRegistryKey(), _validationData) as string;

        public void SetValidationData(string data) => _SetRegistryKey(_GetLocalValviRelRegistryKey(), _validationData, data);

        /// <summary>
        /// Kept in the ReceptionContent subkey under LastContentUpdateTime, and holds whatever
        /// version string UpdateReceptionContentVersion was given.
        /// </summary>
        public string LastReceptionContentVersion() => _GetRegistryKey(_GetReceptionContentKey(), _lastReceptionContentUpdate) as string;

        public void UpdateReceptionContentVersion(string lastContentVersion) =>
            _SetRegistryKey(_GetReceptionContentKey(), _lastReceptionContentUpdate, lastContentVersion);

        /// <summary>
        /// Unreadable or missing settings give an empty array rather than an error. Null entries
        /// are dropped, and so are names that Features.LoadFromName returns null for, so features
        /// stored under an unknown name are skipped quietly.
        /// </summary>
        /// <summary>Stores the features by name, in the form LoadFeatures reads.</summary>
        public void SetFeatures(ImmutableArray<Feature> features) =>
            _SetRegistryKey(_GetLocalValviRelRegistryKey(), _userSettingsKey, new RegistryUserSettings
            {
                Features = features.ToImmutableArray(x => new RegistryFeature { Name = x.FeatureName.ToString(), IsEnabled = x.IsEnabled })
            }.SerializeSimple());

        /// <summary>
        /// Reads the JSON written by SetFeatures. The round trip works only while
        /// FeatureName.ToString() produces names that Features.LoadFromName recognises.
        /// </summary>
        public ImmutableArray<Feature> LoadFeatures()
        {
            var settings = _DeserializeFromRegistrySafe<RegistryUserSettings>(
                _GetRegistryKey(_GetLocalValviRelRegistryKey(), _userSettingsKey) as string,
                "Map User Settings to Domain");
            if (settings == null) return ImmutableArray<Feature>.Empty;
            
            return settings
                .Features
                .WhereNotNull()
                .Select(x => Features.LoadFromName(x.Name, x.IsEnabled))
                .FilterNotNullImmutableArray();
        }

        /// <summary>
        /// The user-level value takes priority over the machine-level one.
        /// </summary>
        public LocationType? LoadLocationType()
        {
            // A value that parses to null, whether missing or not a known LocationType, falls
            // through to the machine-level read below.
            var localValue = _TryParseLocationType(_GetRegistryKey(_GetLocalValviRelRegistryKey(), _locationType));
            if (localValue != null)
            {
                return localValue;
            }

            // legacy users may have machine level locationType
            return _PerformMachineLevelSafe(
                () => _TryParseLocationType(MachineRegistryHelper
                    .GetMachineRegistryKeyValue(_locationType)),
                "Could not read LocationType from machine level registry", null);
        }

        public void SetLocationType(LocationType? locationType)
        {
            // The user-level write happens first and outside the wrapper. The machine-level copy
            // is written afterwards through _PerformMachineLevelSafe with a message and a
            // fallback. A null locationType is passed to both writes as it is.
            _SetRegistryKey(_GetLocalValviRelRegistryKey(), _locationType, locationType);
            _PerformMachineLevelSafe(() =>
            {
                // The lambda returns Unit.Instance only because _PerformMachineLevelSafe expects a
                // result value. Nothing uses it.
                MachineRegistryHelper.SetClearMachineKeyValue(_locationType, locationType);
                return Unit.Instance;
            }, "Could not write Location to machine level registry", Unit.Instance);
        }

        public VisionRegion? LoadVisionRegion()
        {
            // As with location type, only a null user-level result leads to the machine-level
            // read.
            var localValue = _TryParseVisionRegion(_GetRegistryKey(_GetLocalValviRelRegistryKey(), _visionRegion));
            if (localValue != null)
            {
                return localValue;
            }

            // legacy users may have machine level value
            return _PerformMachineLevelSafe(
                () => _TryParseVisionRegion(MachineRegistryHelper
                    .GetMachineRegistryKeyValue(_visionRegion)),
                "Could not read VisionRegion from machine level registry", null);
        }

        public void SetVisionRegion(VisionRegion? visionRegion)
        {
            // Same order as SetLocationType: user level first, then the machine-level copy through
            // the wrapper.
            _SetRegistryKey(_GetLocalValviRelRegistryKey(), _visionRegion, visionRegion);
            _PerformMachineLevelSafe(() =>
            {
                MachineRegistryHelper.SetClearMachineKeyValue(_visionRegion, visionRegion);
                return Unit.Instance;
            }, "Could not write Region to machine level registry", Unit.Instance);
        }

        /// <summary>
        /// Stored in the ToolbarWindowLocation subkey, not the main key, so the getter and setter
        /// must keep using the same subkey. Missing or unreadable JSON is handled by
        /// DeserializeSafe, which is given the context message.
        /// </summary>
        public WorkflowPreferences GetWorkflowPreferences() =>
            JSONHelpers.DeserializeSafe<WorkflowPreferences>(_GetRegistryKey(_GetWindowLocationKey(), _workflowPreferences) as string,
                $"Could not deserialize {typeof(WorkflowPreferences)} from registry");

        /// <summary>
        /// The null-conditional means a null preferences argument passes null to _SetRegistryKey
        /// instead of serializing.
        /// </summary>
        public void SetWorkflowPreferences(WorkflowPreferences preferences) =>
            _SetRegistryKey(_GetWindowLocationKey(), _workflowPreferences, preferences?.SerializeSimple());

        /// <summary>
        /// Also kept in the ToolbarWindowLocation subkey, next to workflow preferences.
        /// </summary>
        public UserPreferences GetUserPreferences() =>
            JSONHelpers.DeserializeSafe<UserPreferences>(_GetRegistryKey(_GetWindowLocationKey(), _userPreferences) as string,
                $"Could not deserialize {typeof(UserPreferences)} from registry");

        public void SetUserPreferences(UserPreferences preferences) =>
            _SetRegistryKey(_GetWindowLocationKey(), _userPreferences, preferences?.SerializeSimple());

        /// <summary>
        /// Unlike the two preference types above, events browser preferences live in the main local
        /// key.
        /// </summary>
        public EventsBrowserPreferences GetEventsBrowserPreferences() =>
            JSONHelpers.DeserializeSafe<EventsBrowserPreferences>(_GetRegistryKey(_GetLocalValviRelRegistryKey(), _eventsBrowserPreferences) as string,
                $"Could not deserialize {typeof(EventsBrowserPreferences)} from registry");

        public void SetEventsBrowserPreferences(EventsBrowserPreferences preferences) =>
            _SetRegistryKey(_GetLocalValviRelRegistryKey(), _eventsBrowserPreferences, preferences?.SerializeSimple());

        /// <summary>
        /// Returns the default tuple, with both ids null, when nothing is stored or the JSON cannot
        /// be read.
        /// </summary>
        public (string valviRelUserId, string principalSystemId) LoadUserLoginDetails()
        {
            var registryLoggedInUser = _DeserializeFromRegistrySafe<RegistryLoggedInUser>(
                _GetRegistryKey(_GetLocalValviRelRegistryKey(), _loggedInUser) as string,
                "Map RegistryLoggedInUser");
            if (registryLoggedInUser == null) return default;
            return (registryLoggedInUser.ValviRelId, registryLoggedInUser.PrincipalSystemId);
        }

        public void UpdateUserLoginDetails(string valviRelId, string principalSystemId)
        {
            // Only one logged-in user is kept. Each call replaces the whole stored entry,
            // including with null ids.
            var liu = new RegistryLoggedInUser
            {
                ValviRelId = valviRelId,
                PrincipalSystemId = principalSystemId
            }.SerializeSimple();
            _SetRegistryKey(_GetLocalValviRelRegistryKey(), _loggedInUser, liu);
        }

        public void SetOverrideUseWebProxy(bool? useWebProxy) =>
            _SetRegistryKey(_GetLocalValviRelRegistryKey(), _overrideUseWebProxy, useWebProxy);

        public bool? LoadOverrideUseWebProxy() =>
            _GetAndParseRegistryKey(_GetLocalValviRelRegistryKey(), _overrideUseWebProxy, ParseObject.TryParseBool);

        public void SetOpenEventsBrowserWindowOnToolOpen(bool? openEventsBrowserWindowOnToolOpen) =>
            _SetRegistryKey(_GetLocalValviRelRegistryKey(), _openEventsBrowserWindowOnToolOpen, openEventsBrowserWindowOnToolOpen);

        public bool? GetOpenEventsBrowserWindowOnToolOpen() =>
            _GetAndParseRegistryKey(_GetLocalValviRelRegistryKey(), _openEventsBrowserWindowOnToolOpen, ParseObject.TryParseBool);

        public void SetClinicianVideoConsultPreference(string userId, bool useDesktopVideoConsult, string clinicianMobileNumber)
        {
            // A missing or unreadable value is treated as an empty list, so the first save creates
            // the list.
            var existing = _TryLoadClinicianPreferences()?.Numbers ?? ImmutableArray<UserPreference>.Empty;
            var existingPref = existing.FirstOrDefault(x => x.ValviRelUserId == userId);
            // The write is skipped only when an entry exists with the same flag and number. With
            // no entry for the user, existingPref is null, so null == true is false and the new
            // entry is written.
            if (existingPref?.UseDesktopVideoConsult == useDesktopVideoConsult && existingPref?.MobileNumber == clinicianMobileNumber) return;

            // The new entry goes ahead of the existing ones before de-duplicating by
            // ValviRelUserId. The old entry for the same user is dropped only if DistinctByField
            // keeps the first occurrence per id.
            var updated = ImmutableArray.Create(new UserPreference
                {
                    ValviRelUserId = userId,
                    UseDesktopVideoConsult = useDesktopVideoConsult,
                    MobileNumber = clinicianMobileNumber
                })
                .AddRange(existing)
                .DistinctByField(x => x.ValviRelUserId)
                .ToImmutableArray();

            var serialized = new ClinicianPreferenceStorage
            {
                Numbers = updated
            }.SerializeSimple();

            _SetRegistryKey(_GetLocalValviRelRegistryKey(), _clinicianPreferences, serialized);
        }

        /// <summary>
        /// With no stored entry for the user, the result is desktop video consult true and number
        /// null.
        /// </summary>
        public ClinicianPreferences TryLoadClinicianPreferences(string userId)
        {
            var preferences = _TryLoadClinicianPreferences();
            var pref = preferences?.Numbers.FirstOrDefault(x => x.ValviRelUserId == userId);
            var mobileNumber = pref?.MobileNumber;
            // A number that MobileNumberHelper.IsNA accepts forces true and drops the number,
            // whatever flag is stored. For example, a stored false with such a number still loads
            // as (true, null).
            if (mobileNumber != null && MobileNumberHelper.IsNA(mobileNumber)) return new ClinicianPreferences(true, null);
            return new ClinicianPreferences(pref?.UseDesktopVideoConsult ?? true, mobileNumber);
        }

        public void SetUserExternalEmailFeatureUsed(bool? hasUsedExternalEmailFeature) =>
            _SetRegistryKey(_GetLocalValviRelRegistryKey(), _externalEmailUsed, hasUsedExternalEmailFeature);

        public bool? GetUserExternalEmailFeatureUsed() =>
            _GetAndParseRegistryKey(_GetLocalValviRelRegistryKey(), _externalEmailUsed, ParseObject.TryParseBool);

        /// <summary>
        /// These setters only ever write true, and their getters return false when the value is
        /// missing or unparsable. Nothing in this class clears them.
        /// </summary>
        public void SetUserHasClosedSolvelinUnassignedBanner() =>
            _SetRegistryKey(_GetLocalValviRelRegistryKey(), _closedSolvelinUnassignedBanner, true);

        public bool GetUserHasClosedSolvelinUnassignedBanner() =>
            _GetAndParseRegistryKey(_GetLocalValviRelRegistryKey(), _closedSolvelinUnassignedBanner, ParseObject.TryParseBool) ?? false;

        public void SetUserHasOpenedSolvelin() =>
            _SetRegistryKey(_GetLocalValviRelRegistryKey(), _openedSolvelin, true);

        public bool GetUserHasOpenedSolvelin() =>
            _GetAndParseRegistryKey(_GetLocalValviRelRegistryKey(), _openedSolvelin, ParseObject.TryParseBool) ?? false;

        public void SetUserHasOpenedDirectory() =>
            _SetRegistryKey(_GetLocalValviRelRegistryKey(), _openedDirectory, true);

        public bool GetUserHasOpenedDirectory() =>
            _GetAndParseRegistryKey(_GetLocalValviRelRegistryKey(), _openedDirectory, ParseObject.TryParseBool) ?? false;

        public void SetUserFirstOpenedDirectory(DateTime dateTime) =>
            _SetRegistryKey(_GetLocalValviRelRegistryKey(), _firstOpenedDirectory, dateTime.ToString(_dateFormat));

        public DateTime? GetUserFirstOpenedDirectory() =>
            _GetAndParseRegistryKey(_GetLocalValviRelRegistryKey(), _firstOpenedDirectory, x => (x as string).TryParseDateTime(_dateFormat));

        public void SetUserHasDismissedDirectoryWelcome() =>
            _SetRegistryKey(_GetLocalValviRelRegistryKey(), _dismissedDirectoryWelcome, true);

        public bool GetUserHasDismissedDirectoryWelcome() =>
            _GetAndParseRegistryKey(_GetLocalValviRelRegistryKey(), _dismissedDirectoryWelcome, ParseObject.TryParseBool) ?? false;

        public void SetHasDismissedBadgeOnPatientContactDropdown() =>
            _SetRegistryKey(_GetLocalValviRelRegistryKey(), _dismissedBadgeOnPatientContactDropdown, true);

        public bool GetHasDismissedBadgeOnPatientContactDropdown() =>
            _GetAndParseRegistryKey(_GetLocalValviRelRegistryKey(), _dismissedBadgeOnPatientContactDropdown, ParseObject.TryParseBool) ?? false;

        public void SetHasDismissedBadgeOnPatientContactSolvelinEntryPoint() =>
            _SetRegistryKey(_GetLocalValviRelRegistryKey(), _dismissedBadgeOnPatientContactSolvelinEntryPoint, true);

        public bool GetHasDismissedBadgeOnPatientContactSolvelinEntryPoint() =>
            _GetAndParseRegistryKey(_GetLocalValviRelRegistryKey(), _dismissedBadgeOnPatientContactSolvelinEntryPoint, ParseObject.TryParseBool) ?? false;

        public void SetWebViewBaseUrl(string url) => _SetRegistryKey(_GetLocalValviRelRegistryKey(), _webViewBaseUrl, url);

        public string GetWebViewBaseUrl() => _GetRegistryKey(_GetLocalValviRelRegistryKey(), _webViewBaseUrl) as string;

        /// <summary>
        /// A missing or unparsable value reads as false for this and the next two flags.
        /// </summary>
        public bool LoadIsOrgSelectorEnabled() => _GetAndParseRegistryKey(_GetLocalValviRelRegistryKey(), _isOrgSelectorEnabled, ParseObject.TryParseBool) ?? false;

        public bool LoadIsPracticeGroupOrgSelectorEnabled() => _GetAndParseRegistryKey
            (_GetLocalValviRelRegistryKey(), _isPracticeGroupOrgSelectorEnabled, ParseObject.TryParseBool) ?? false;

        public bool LoadIsPracticeGroupsEnabled() => _GetAndParseRegistryKey
            (_GetLocalValviRelRegistryKey(), _isPracticeGroupsEnabled, ParseObject.TryParseBool) ?? false;

        public void SetIsOrgSelectorEnabled(bool isOrgSelectorEnabled) => _SetRegistryKey(_GetLocalValviRelRegistryKey(), _isOrgSelectorEnabled, isOrgSelectorEnabled);
        
        public void SetIsPracticeGroupOrgSelectorEnabled(bool isDropdownEnabled) => _SetRegistryKey(_GetLocalValviRelRegistryKey(),
            _isPracticeGroupOrgSelectorEnabled, isDropdownEnabled);
        
        public void SetIsPracticeGroupsEnabled(bool isPracticeGroupsEnabled) => _SetRegistryKey(_GetLocalValviRelRegistryKey(),
            _isPracticeGroupsEnabled, isPracticeGroupsEnabled);

        /// <summary>
        /// Kept nullable, so an unset value stays distinct from an explicit false.
        /// </summary>
        public bool? GetInstallUpdater() => _GetAndParseRegistryKey(_GetLocalValviRelRegistryKey(), _installUpdater, ParseObject.TryParseBool);

        public void SetInstallUpdater(bool? installUpdater) =>
            _SetRegistryKey(_GetLocalValviRelRegistryKey(), _installUpdater, installUpdater);

        public DateTime? GetLastUsedAttachments() => _GetAndParseRegistryKey(_GetLocalValviRelRegistryKey(), _lastUsedAttachments, x => (x as string).TryParseDateTime(_dateFormat));

        /// <summary>
        /// A null dateTime is passed on as null instead of being formatted.
        /// </summary>
        public void SetHasUsedAttachmentsAt(DateTime? dateTime) =>
            _SetRegistryKey(_GetLocalValviRelRegistryKey(), _lastUsedAttachments, dateTime?.ToString(_dateFormat));

        public void SetTandemLocalTestingMode(bool value) =>
            _SetRegistryKey(_GetLocalValviRelRegistryKey(), _tandemLocalTestingMode, value);

        public bool GetTandemLocalTestingMode() => _GetAndParseRegistryKey(_GetLocalValviRelRegistryKey(), _tandemLocalTestingMode, ParseObject.TryParseBool) ?? false;
        
        /// <inheritdoc />
        public HotkeyConfiguration[] GetHotkeyConfigurations()
        {
            // A missing value and an empty string both return an empty array before any
            // deserialization is tried.
            var json = _GetRegistryKey(_GetLocalValviRelRegistryKey(), _hotkeyConfigurations) as string;
            if (string.IsNullOrEmpty(json))
            {
                return Array.Empty<HotkeyConfiguration>();
            }

            // The null-coalescing fallback turns unreadable JSON into an empty array as well, so
            // callers never receive null.
            return _DeserializeFromRegistrySafe<HotkeyConfiguration[]>(json, $"Load {nameof(HotkeyConfiguration)}s") ?? Array.Empty<HotkeyConfiguration>();
        }
        /// <inheritdoc />
        public void SetHotkeyConfigurations(HotkeyConfiguration[] hotkeyConfigurations)
        {
            // Stored as a JSON array and read back by GetHotkeyConfigurations with the same type.
            var serialised = hotkeyConfigurations.SerializeSimple();
            _SetRegistryKey(_GetLocalValviRelRegistryKey(), _hotkeyConfigurations, serialised);
        }

        /// <summary>
        /// Used by both SetClinicianVideoConsultPreference and TryLoadClinicianPreferences, so both
        /// see the same missing-or-unreadable result of null.
        /// </summary>
        private static ClinicianPreferenceStorage _TryLoadClinicianPreferences() =>
            _DeserializeFromRegistrySafe<ClinicianPreferenceStorage>(
                _GetRegistryKey(_GetLocalValviRelRegistryKey(), _clinicianPreferences) as string,
                "Load ClinicianPreferences");

        /// <summary>
        /// Passes null to the ALTATEC CDB and national code setters in the base class.
        /// </summary>
        public void ResetRegistryForSystemProviderTest()
        {
            _SetAltatecCdb(null);
            _SetPrincipalSystemNationalCode(null);
        }

        // ODS sites may save 'England' for ODS site LocationTypes - to prevent failed parsing as expected String for enum
        private static LocationType? _TryParseLocationType(object value)
        {
            // The comparison ignores case, so "England" and "ENGLAND" both map to EnglandAndNI. A
            // value that is not a string goes straight to the enum parser.
            var isEngland = (value as string)?.ToLower() == "england";
            return isEngland ? LocationType.EnglandAndNI : ParseObject.TryParseEnum<LocationType>(value);
        }

        private static VisionRegion? _TryParseVisionRegion(object value) => ParseObject.TryParseEnum<VisionRegion>(value);

        /// <summary>
        /// Adds one to the stored count, treating null as 0. A negative result from overflow is
        /// clamped to 0 rather than stored.
        /// </summary>
        private int _IncrementCountReset(int? initial)
        {
            var total = (initial ?? 0) + 1;
            return total < 0 ? 0 : total;
        }

        /// <summary>
        /// Subkey of the local key that holds the reception content version.
        /// </summary>
        private static RegistryKey _GetReceptionContentKey() => _GetLocalValviRelSubFolder(_receptionContentFolder);

        /// <summary>
        /// Subkey of the local key that holds the workflow and user preferences.
        /// </summary>
        private static RegistryKey _GetWindowLocationKey() => _GetLocalValviRelSubFolder(_toolbarWindowLocationFolder);

        /// <summary>
        /// The class constraint lets null stand for "missing or unreadable". Every loader here
        /// checks for null or coalesces it, and passes a context string that is prefixed into the
        /// error message.
        /// </summary>
        private static T _DeserializeFromRegistrySafe<T>(string json, string context) where T: class =>
            JSONHelpers.DeserializeSafe<T>(json, $"Error deserialising from registry: {context}");
    }
}
