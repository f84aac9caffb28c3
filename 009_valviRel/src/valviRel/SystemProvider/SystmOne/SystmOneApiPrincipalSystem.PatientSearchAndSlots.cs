/*
 * Handles patient search, coded-record lookup and appointment-slot retrieval against the SystmOne
 * API for this principal system. Public entry points wrap their work in _PerformLogged, and calls
 * that reach SystmOne go through _PerformRegisteredWithData with a request object, a mapper that
 * also receives the practice national code, and an audit method. Patient search tries an NHS
 * number lookup first and falls back to a first-name and surname search. Booked slots come from
 * the diary. Bookable slots are fetched one site at a time, their slot types are adjusted against
 * the organisation's known types, and they are then filtered down to the organisation's own site
 * names and slot types.
 */
using valviRel.Domain;
using static valviRel.GpClinicalSystem.PublicDto.ClientAuditData;
using valviRel.Shared;
using valviRel.Shared.Constants;
using valviRel.Shared.MedicalRecord;
using valviRel.Shared.Patient;
using valviRel.Shared.Xml;
using Valvirel.Library.Extensions;
using Serilog;
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using System.Text.RegularExpressions;

namespace valviRel.SystemProvider.SystmOne
{
    public partial class SystmOneApiPrincipalSystem : ISystmOneApiPrincipalSystem, IPrincipalSystemApi, IDisposable
    {
        /// <summary>
        /// Only structured searches are served; an NHS number match is returned ahead of a name
        /// search, which runs only when no NHS number was given or its lookup failed.
        /// </summary>
        public WrappedResult<ImmutableList<MatchedPatientDemographics>> SearchPatients(SearchParams searchParams)
        {
            return _PerformLogged(() =>
            {
                switch (searchParams.Type)
                {
                    case SearchType.Structured:
                        // Stays null unless an NHS number lookup was tried and failed, so the
                        // failure reported later can tell the two paths apart.
                        WrappedResult<ImmutableList<MatchedPatientDemographics>> nhsNumberSearchFailure = null;
                        var structuredParams = (SearchParamsStructured)searchParams;


                        //Try to get search by nhsnumber(should only be one result)
                        var nhsNumber = structuredParams.NHSNumber;
                        // A null, empty or whitespace NHS number skips the lookup entirely and
                        // goes straight to the name search.
                        if (!nhsNumber.IsNullEmptyOrWhiteSpace())
                        {
                            var nhsNumberResult = _GetPatientDemographics(null, new PatientIdentity(
                                                                               new NhsNumber(nhsNumber))
                                                                          );
                            if (nhsNumberResult.Success)
                            {
                                // A successful lookup yields exactly one patient, wrapped as a
                                // one-element match list.
                                return nhsNumberResult.MapProvider(x => ImmutableList.Create(MatchedPatientDemographics.FromPatientDemographics(x.patientDemographics)));
                            }
                            nhsNumberSearchFailure = nhsNumberResult.MapFail<ImmutableList<MatchedPatientDemographics>>();
                        }


                        //search by firstname and lastname
                        var firstnameLastnameResult = _SearchPatients(structuredParams.FirstName, structuredParams.LastName);
                        if (firstnameLastnameResult.Success)
                        {
                            return firstnameLastnameResult;
                        }
                        // When both searches fail, the NHS number failure is preferred; for
                        // example, a failed NHS lookup plus a missing surname reports the NHS
                        // error, not the missing-name error, while with no NHS number given the
                        // name-search error is returned.
                        return nhsNumberSearchFailure ?? firstnameLastnameResult;


                    // Query-string searches, and any other type, are logged as errors but return a
                    // successful empty list, so callers see "no matches" rather than a failure.
                    case SearchType.QueryString:
                    default:

                        Log.Error("SystmOne SearchPatients: Unexpected SearchType of {type}", searchParams.Type);
                        return WrappedResult.Create(ImmutableList<MatchedPatientDemographics>.Empty);
                }
            }, nameof(SearchPatients));
        }

        private SystemProviderResult<ImmutableList<MatchedPatientDemographics>> _SearchPatients(string firstName, string lastName)
        {
            // Both names must be non-blank; this error is returned without calling SystmOne.
            if (firstName.IsNullEmptyOrWhiteSpace() || lastName.IsNullEmptyOrWhiteSpace())
            {
                return SystemProviderResult.Error<ImmutableList<MatchedPatientDemographics>>(
                    "Non-NHS number searches must have a first and last name.",
                    MessageType.TpppPractitionerMissing
                    );
            }
            // Names are trimmed for the request, while the audit entry below records them exactly
            // as supplied.
            var nameSearchRequest = new PatientSearchRequest
            {
                FunctionParameters = new PatientSearchRequestParams
                {
                    FirstName = firstName.Trim(),
                    Surname = lastName.Trim()
                },
            };


            var nameSearchAudit = AuditMethod.Create(
                /*audit method prefix*/nameof(SearchPatients),
                _CreateAuditIfHasValue("SearchTerm", new { FirstName = firstName, Surname = lastName }.SerializeSimple()));
            var patientNameSearchResult = _PerformRegisteredWithData<PatientSearchRequest, PatientSearchResponse, ImmutableList<MatchedPatientDemographics>>(
                nameSearchRequest,
                (x, nationalCode) => x?.Response == null
                    ? ImmutableList<MatchedPatientDemographics>.Empty
                    : x.Response.ToImmutableList(pt => MatchedPatientDemographics.FromPatientDemographics(pt.MapDemographics(nationalCode))),
                nameSearchAudit
                );
            return patientNameSearchResult;
        }

        public WrappedResult<ICodedRecord> GetCodedRecord(PatientIdentity patientIdentifier)
        {
            // Reuses the demographics lookup and builds a record that carries only the
            // demographics plus the SMS and email consent flags from that same response; a failed
            // lookup passes its failure through.
            return _PerformLogged(() =>
                    _GetPatientDemographics(null, patientIdentifier).MapProvider<ICodedRecord>(x => MedicalRecord.CreateWithConsentOnly(x.patientDemographics, x.consent.SmsConsent, x.consent.EmailConsent))
                , nameof(GetCodedRecord));
        }

        public WrappedResult<ImmutableList<IPatientDemographicsRegistration>> GetChangedPatientsDemographics(DateTime startFromDate)
        {
            return WrappedResult.Create(ImmutableList<IPatientDemographicsRegistration>.Empty);
        }

        public WrappedResult<ImmutableList<IPatientDemographicsRegistration>> GetChangedPatientsMedicalRecords(DateTime startFromDate)
        {
            return WrappedResult.Create(ImmutableList<IPatientDemographicsRegistration>.Empty);
        }

        public WrappedResult<ImmutableList<IPatientDemographicsRegistration>> GetPatientSequence(PatientIdentity lastPatient, int number)
        {
            return WrappedResult.Create(ImmutableList<IPatientDemographicsRegistration>.Empty);
        }

        public SystemProviderResult<Result> GetXSDFiles(string path)
        {
            // Reads the path into the request parameters before the call; the call is made with no
            // audit.
            var request = new GetXSDFilesRequest();
            request.FunctionParameters.Path = path;

            var result = _PerformRegisteredWithData<GetXSDFilesRequest, GetXSDFilesResponse, Result>(
                    request,
                    (response, nationalCode) =>
                    {
                        // Each reported schema function and its result are written to the console,
                        // and the call reports success once all are printed.
                        foreach (var x in response.Response.XSD)
                        {
                            Console.WriteLine(x.Function + " - " + x.Result);
                        }


                        return Result.Succeed();
                    },
                AuditMethod.NoAudit
                );
            return result;
        }


        public SystemProviderResult<AppointmentSlotsResult<BookedAppointmentSlot>> GetBookedAppointmentSlots(OrganisationData orgData, DateTime startFromDateTimeInclusive, DateTime endAtDateTimeExclusive)
        {
            return _PerformLogged(() =>
            {

                // The diary is requested for the same range and the organisation's national code;
                // a null diary-entry array is replaced with an empty one so the mapper always gets
                // a sequence.
                var result = _GetDiaryResponse(startDate: startFromDateTimeInclusive, endDate: endAtDateTimeExclusive, nationalCodeIfSpecified: orgData.NationalCode)
                    .MapProvider(
                        orgAndDiaryEntries => _MapDiaryToBookedAppointmentSlots(
                                orgAndDiaryEntries.organisation,
                                orgAndDiaryEntries.diaryEntries ?? Array.Empty<DiaryEntry>(),
                                startFromDateTimeInclusive,
                                _appSettings.IsFeatureEnabled(FeatureName.ScrapeChangeS1EmbargoedSlots)
                            )
                        )
                .MapProvider(appointments => new AppointmentSlotsResult<BookedAppointmentSlot>(appointments, PrincipalSystemType.SystmOne, default));
                return result;
            }, nameof(GetBookedAppointmentSlots));
        }

        public SystemProviderResult<AppointmentSlotsResult<BookableAppointmentSlot>> GetBookableAppointmentSlots(OrganisationData orgData, DateTime startFromDateTimeInclusive, DateTime endAtDateTimeExclusive, ImmutableArray<string>? slotTypes)
        {
            // SlotTypes in the diary are not exclusive, one appointment can have all the
            // slot types on the request. Therefore we cannot send multiple slotTypes and
            // hope things impartially map back; we should just send all and filter later
            return _PerformLogged(() =>
                _DoGetBookableAppointmentSlots(orgData, startFromDateTimeInclusive, endAtDateTimeExclusive, slotTypes, _appSettings.IsFeatureEnabled(FeatureName.ScrapeChangeS1EmbargoedSlots))
                    .MapProvider(appointments =>
                        new AppointmentSlotsResult<BookableAppointmentSlot>(
                            appointments,
                            PrincipalSystemType.SystmOne
                    )
                ), nameof(GetBookableAppointmentSlots));
        }

        /// <summary>
        /// The requested slotTypes only appear in the summary log context; the filtering below uses
        /// the organisation's own slot types, in line with the note on fetching all slot types and
        /// filtering later.
        /// </summary>
        private SystemProviderResult<ImmutableList<BookableAppointmentSlot>> _DoGetBookableAppointmentSlots(
                OrganisationData orgData,
                DateTime startFromDateTime,
                DateTime endAtDateTime,
                ImmutableArray<string>? slotTypes,
                bool hasScrapeEmbargoedFeatureFlag
            )
        {
            // Only a null national code is rejected here, before any API call; the organisation
            // lookup and every slot request depend on it.
            if (orgData.NationalCode == null)
            {
                return SystemProviderResult.Error<ImmutableList<BookableAppointmentSlot>>(
                    "National code not provided", MessageType.SystmOneOtherError);
            }

            // The organisation provides the site names iterated below, the slot types and site
            // names used for filtering, and the clinician lookup used during mapping.
            var organisationResult = GetOrganisationData(orgData.NationalCode);
            if (!organisationResult.Success)
            {
                return organisationResult.MapProviderFail<ImmutableList<BookableAppointmentSlot>>();
            }
            var organisation = organisationResult.Result;

            var slotTypesInResult = new HashSet<string>();
            var slots = new List<BookableAppointmentSlot>();

            // One slot request per site, each with no user or clinic-type filter. A failure at any
            // site ends the whole call, and slots gathered from earlier sites are discarded.
            foreach (var siteName in organisation.SiteNames)
            {
                var clinicResult = _GetAppointmentSlotsResponse(
                    startDate: startFromDateTime,
                    endDate: endAtDateTime,
                    siteName: siteName,
                    clinicType: null,
                    nationalCodeIfSpecified: orgData.NationalCode
                );
                if (!clinicResult.Success)
                {
                    Log.Information(
                        "{scraper}: got result.Success == false when scrapping {startDateTime} to {endDateTime} with: {error}, {debugDisplay}, {state}, {messageType}",
                        "SystmOneApiPrincipalSystem",
                        startFromDateTime,
                        endAtDateTime,
                        clinicResult.Error,
                        clinicResult.DebugDisplay,
                        clinicResult.StateType.ToString(),
                        clinicResult.MessageType.ToString()
                    );
                    // this result type is not the right kind to be converted into a
                    // proper failure, unfortunately, but I wouldn't consider the
                    // inaccuracy to be important in this situation.
                    return clinicResult.MapProviderFail<ImmutableList<BookableAppointmentSlot>>();
                }
                var clinics = clinicResult.Result;

                // Records raw slot types before sanitising, so the summary log can compare what
                // was scraped with what survived filtering.
                slotTypesInResult.AddRange(clinics.SelectMany(x => x.Slots.Select(s => s.SlotType)));
                var appointments = _MapDiaryToBookableAppointmentSlots(
                    clinics,
                    organisation,
                    hasScrapeEmbargoedFeatureFlag
                );
                slots.AddRange(appointments);
            }

            var excludedSiteNames = new HashSet<string>();
            var excludedSlotTypes = new HashSet<string>();
            var excludedUserNames = new HashSet<string>();

            // Keeps a slot only when its site is one of the organisation's sites and its sanitised
            // slot type is one of the organisation's slot types; a scraped type that stays unknown
            // after prefix removal is dropped here.
            var results = slots
                .Where(x => organisation.SiteNames.Contains(x.SiteName))
                .Where(x => organisation.SlotTypes.Contains(x.SlotType))
                .ToImmutableList();

            // Passing false to ForContext logs these collections without destructuring them; the
            // slot type filter is added with the default setting.
            Log.ForContext("slotTypeFilter", slotTypes?.OrderBy(x => x))
                .ForContext("slotTypesInOrganisation", _UniqueOrdered(organisation.SlotTypes), false)
                .ForContext("slotTypesInFinalResult", _UniqueOrdered(results.Select(x => x.SlotType)), false)
                .ForContext("slotTypesScraped", _UniqueOrdered(slotTypesInResult), false)
                .ForContext("slotTypesExcluded", _UniqueOrdered(excludedSlotTypes), false)
                .ForContext("siteNamesInOrganisation", _UniqueOrdered(organisation.SiteNames), false)
                .ForContext("siteNamesExcluded", _UniqueOrdered(excludedSiteNames), false)
                .ForContext("userNamesExcluded", _UniqueOrdered(excludedUserNames), false)
                .Information("SystmOneApiPrincipalSystem: Slot Scrape Summary");

            if (excludedSiteNames.Any())
            {
                Log.Information("SystmOneApiPrincipalSystem: Detected bookable appointment(s) with SiteName not at practice and excluding\n{siteNames}", _UniqueOrdered(excludedSiteNames));
            }
            if (excludedUserNames.Any())
            {
                Log.Information("SystmOneApiPrincipalSystem: Detected bookable appointment(s) with UserName not at practice and excluding\n{userNames}", _UniqueOrdered(excludedUserNames));
            }
            if (excludedSlotTypes.Any())
            {
                Log.Information("SystmOneApiPrincipalSystem: Detected bookable appointment(s) with SlotType not at practice and excluding\n{slotTypes}", _UniqueOrdered(excludedSlotTypes));
            }

            // Success is returned even when filtering leaves no slots.
            return SystemProviderResult.Create(results);

        }

        /// <summary>
        /// Every filter argument is optional; a null parameter is sent as null, so in particular
        /// SlotType is always null and every slot type comes back in one response.
        /// </summary>
        private SystemProviderResult<ImmutableList<SystmOneClinic>> _GetAppointmentSlotsResponse(
            DateTime startDate,
            DateTime endDate,
            string userName = null,
            string siteName = null,
            string clinicType = null,
            string nationalCodeIfSpecified = null)
        {
            var request = new GetAppointmentSlotsRequest();
            request.FunctionParameters.MinDateTime = startDate;
            request.FunctionParameters.MaxDateTime = endDate;
            request.FunctionParameters.UserName = userName;
            request.FunctionParameters.SiteName = siteName;
            request.FunctionParameters.ClinicType = clinicType;
            request.FunctionParameters.SlotType = null;

            var result = _PerformRegisteredWithData<GetAppointmentSlotsRequest, GetAppointmentSlotsResponse, ImmutableList<SystmOneClinic>>(
                    request,
                    (x, nationalCode) => x.Response.Clinic?.ToImmutableList(_MapAppointment) ?? ImmutableList.Create<SystmOneClinic>(),
                    AuditMethod.Create("GetAppointmentSlots"),
                    nationalCodeIfSpecified
                );
            return result;
        }

        /// <summary>
        /// Flattens the clinics into one bookable slot per clinic slot. Each slot takes its
        /// clinic's site name and user name and is given a clinician list of exactly one entry.
        /// Durations in minutes become TimeSpans, for example 15 becomes 00:15:00. Appointment and
        /// session ids are left null.
        /// </summary>
        private static ImmutableList<BookableAppointmentSlot> _MapDiaryToBookableAppointmentSlots(
                ImmutableList<SystmOneClinic> systmOneClinics,
                SystmOneOrganisation organisation,
                bool hasScrapeEmbargoedFeatureFlag
            ) => systmOneClinics.SelectMany(clinic =>
                clinic.Slots.Select(slot => new BookableAppointmentSlot(
                    appointmentId: null,
                    altatecSessionId: null,
                    time: slot.StartTime,
                    slotType: _SanitiseSlotType(slot.SlotType, organisation, hasScrapeEmbargoedFeatureFlag),
                    siteName: clinic.SiteName,
                    duration: TimeSpan.FromMinutes(slot.DurationMinutes),
                    clinicians: ImmutableArray.Create(clinic.UserName),
                    structuredClinicians: ImmutableArray.Create(organisation.GetClinician(clinic.UserName))
                ))).ToImmutableList();

        /// <summary>
        /// A slot type the organisation already knows is kept exactly as it is; only unknown types
        /// go on to embargo-prefix removal, so a known type is never altered.
        /// </summary>
        private static string _SanitiseSlotType(
                string slotType,
                SystmOneOrganisation organisation,
                bool hasScrapeEmbargoedFeatureFlag
            ) => organisation.HasSlotType(slotType)
                ? slotType
                : _RemoveEmbargoPrefix(slotType, hasScrapeEmbargoedFeatureFlag)
            ;

        /// <summary>
        /// Without the feature flag, or for a null slot type, the value is returned unchanged;
        /// otherwise every match of the embargo pattern is replaced with an empty string.
        /// </summary>
        private static string _RemoveEmbargoPrefix(string slotType, bool hasScrapeEmbargoedFeatureFlag)
        {
            if (!hasScrapeEmbargoedFeatureFlag) return slotType;

            if (slotType == null) return slotType;
            return Regex.Replace(slotType, _embargoLiftedSlotTypeRegex, string.Empty);
        }
    }
}
