/*
 * Converts a SystmOne patient record response into the shared medical-record model.
 * MapDemographicsAndConsent builds the demographics, a merged patient identity and the SMS and
 * email consent; both CreateWithConsentOnly and GetMedicalRecord start from it. GetMedicalRecord
 * also passes every clinical event through _MapEvents, which sorts each event's nodes into
 * allergies, medications, immunisations, problems, investigations and consultations and returns
 * them in a MappedEvents bundle. Repeat medication templates are mapped before the event walk so
 * that later repeat issues can be attached to them. Lower-level helpers translate code schemes,
 * codes, numeric values and addresses for both the event path and the consent path, and no state
 * is kept between calls.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using Valvirel.Library.Extensions;
using valviRel.Shared.Patient;
using valviRel.Shared.Xml;
using Serilog;

namespace valviRel.Shared.MedicalRecord
{
    /// <summary>
    /// Maps an SystmOne medical record received from GP_ServeData HTTP call
    /// </summary>
    public static class SystmOneMedicalRecordMapper
    {
        /// <summary>
        /// Maps SystmOne medical record to <see cref="IMedicalRecord"/>
        /// </summary>
        /// <param name="patientIdentifier"></param>
        /// <param name="resp">The SystmOne record to parse</param>
        /// <param name="nationalCode">The SystmOne national Code used to access this data</param>
        /// <returns>an instance of <see cref="IMedicalRecord"/> containing demographics and consent</returns>
        public static IMedicalRecord CreateWithConsentOnly(PatientIdentity patientIdentifier, GetPatientRecordResponse resp, string nationalCode)
        {
            // Consent codes are always treated as loaded here, so the email consent carries
            // whatever consent codes the clinical events contain. An empty Response or
            // Demographics node throws inside the helper rather than returning null.
            var (patientDemographics, consent) = MapDemographicsAndConsent(patientIdentifier, resp, nationalCode, true);
            return MedicalRecord.CreateWithConsentOnly(patientDemographics, consent.SmsConsent, consent.EmailConsent);
        }

        /// <summary>
        /// Unlike CreateWithConsentOnly, a missing response gives null instead of an exception. The
        /// null checks must come first because MapDemographicsAndConsent throws on a null Response.
        /// </summary>
        public static IMedicalRecord GetMedicalRecord(this GetPatientRecordResponse resp)
        {
            var response = resp?.Response;
            if (response == null)
                return null;

            // No caller identity or national code is available on this path, so the identity comes
            // only from the identifiers in the response itself.
            var (demographics, consent) = MapDemographicsAndConsent(null, resp, null, true);
            var mappedEvents = _MapEvents(response);

            // The record is stamped with the local time of mapping. Issues and family history are
            // left empty because this mapper produces neither, and usual GP and death status are
            // not mapped.
            return new MedicalRecord(DateTime.Now, demographics, null, mappedEvents.Consultations, mappedEvents.Medications, mappedEvents.Problems,
                mappedEvents.Allergies, ImmutableArray<Issue>.Empty, ImmutableArray<FamilyHistory>.Empty, mappedEvents.Immunisations, mappedEvents.Investigations,
                consent.SmsConsent, consent.EmailConsent, usualGp: null, isDead: null);
        }

        /// <summary>
        /// Immutable bundle of the six collections that _MapEvents produces, so they can be handed
        /// back to GetMedicalRecord together.
        /// </summary>
        private class MappedEvents
        {
            /// <summary>
            /// A new instance is built on every access, with all six arrays empty. _MapEvents
            /// returns it when the record has no clinical events.
            /// </summary>
            public static MappedEvents Empty => new MappedEvents(ImmutableArray<Allergy>.Empty, ImmutableArray<Medication>.Empty,
                ImmutableArray<Immunisation>.Empty, ImmutableArray<Problem>.Empty, ImmutableArray<Investigation>.Empty, ImmutableArray<Consultation>.Empty);

            public MappedEvents(ImmutableArray<Allergy> allergies, ImmutableArray<Medication> medications, ImmutableArray<Immunisation> immunisations, ImmutableArray<Problem> problems, ImmutableArray<Investigation> investigations, ImmutableArray<Consultation> consultations)
            {
                Allergies = allergies;
                Medications = medications;
                Immunisations = immunisations;
                Problems = problems;
                Investigations = investigations;
                Consultations = consultations;
            }

            public ImmutableArray<Allergy> Allergies { get; }

            public ImmutableArray<Consultation> Consultations { get; }

            public ImmutableArray<Investigation> Investigations { get; }

            public ImmutableArray<Immunisation> Immunisations { get; }

            public ImmutableArray<Medication> Medications { get; }

            public ImmutableArray<Problem> Problems { get; }
        }

        /// <summary>
        ///Mapping logic from SystmOne response to <see cref="PatientIdentity"/>
        /// <para>NOTE: this is in a very strange state, the correct behaviour is not yet defined</para>
        /// </summary>
        public static PatientIdentity MapPatientIdentity(string nhsNumber, string nationalCode, string pseudoNumber)
        {
            // Either identifier becomes null when its input is not set, so the three outcomes
            // below depend only on which inputs were supplied.
            var nhsNumberIdentifier = NhsNumber.CreateIfSetOrNull(nhsNumber);
            var pseudoIdentifier = SystmOnePseudoNumber.CreateIfSetOrNull(nationalCode, pseudoNumber);
            // With neither identifier the caller gets null. MapDemographicsAndConsent then falls
            // back to the identity it was given.
            if (nhsNumberIdentifier == null && pseudoIdentifier == null)
            {
                Log.Verbose("SystmOne Call: No valid patient identifiers returned");
                return null;
            }

            // When both identifiers are present they are kept together in one identity instead of
            // one being preferred.
            if (nhsNumberIdentifier != null && pseudoIdentifier != null)
            {
                Log.Verbose("SystmOne Call: Patient has both an NHSNumber and a PseudoNumber");
                return new PatientIdentity(nhsNumberIdentifier, pseudoIdentifier);
            }

            // Exactly one identifier is non-null here. For example, a blank NHS number with a set
            // pseudo number gives an identity holding only the pseudo identifier.
            return nhsNumberIdentifier != null
                ? new PatientIdentity(nhsNumberIdentifier)
                : new PatientIdentity(pseudoIdentifier);
        }

        /// <summary>
        /// Maps a patient search result. Contact details hold only the formatted address, the name
        /// has no title or known-as, and the date of birth is used only when it is flagged as
        /// specified. The result itself must not be null, because its fields are read without null
        /// checks.
        /// </summary>
        public static IPatientDemographics MapDemographics(this PatientSearchResponsResult x, string nationalCode)
        {
            PatientSearchResponsResult demographics = x;
            Gender parsedGender = MedicalRecordParseHelpers.TryParseGender(demographics.Sex);
            // The four leading nulls are the email and telephone fields, which this search result
            // does not supply.
            ContactDetails contactDetails = new ContactDetails(null, null, null, null, _MapAddress(demographics.Address));
            var patientIdentity = MapPatientIdentity(x.Identity?.NHSNumber, nationalCode, x.Identity?.PseudoNumber);
            return new PatientDemographics(patientIdentity, NameData.CreateFromPrincipalSystem(null, demographics.FirstName, demographics.Surname, null), demographics.DateOfBirthSpecified ? demographics.DateOfBirth.AsNullable() : null, parsedGender, contactDetails, null);
        }

        /// <summary>
        /// Null-tolerant variant: a null search result or identity yields a basic demographics
        /// object with null name parts, an empty address and no identity, instead of throwing.
        /// </summary>
        public static IPatientDemographicsBasic MapDemographics(PatientSearchResponsResult demographics, ClientIntegrationResponseResponseIdentity identity, string nationalCode)
        {
            Gender parsedGender = MedicalRecordParseHelpers.TryParseGender(demographics?.Sex);
            var address = _MapAddress(demographics?.Address);
            var patientIdentity = MapPatientIdentity(identity?.NHSNumber, nationalCode, identity?.PseudoNumber);
            // The comparison with true treats a null result like an unspecified date of birth, so
            // DateOfBirth is never read when the flag is missing.
            return new PatientDemographicsBasic(patientIdentity, NameData.CreateFromPrincipalSystem(null, demographics?.FirstName, demographics?.Surname, null), demographics?.DateOfBirthSpecified == true ? demographics.DateOfBirth.AsNullable() : null, parsedGender, address);
        }

        /// <summary>
        /// Shared by both record entry points. It throws NullReferenceException when the response
        /// body or its demographics node is missing, and resp itself must not be null. The
        /// didLoadConsentCodes flag affects only email consent; SMS consent is always derived from
        /// the SmsConsent status field.
        /// </summary>
        public static (IPatientDemographics, IConsentRecord) MapDemographicsAndConsent(PatientIdentity patientIdentifier, GetPatientRecordResponse resp, string nationalCode, bool didLoadConsentCodes)
        {
            // The checks below throw instead of returning null, so callers that need a soft
            // failure must check Response first, as GetMedicalRecord does.
            var recordResponseResponse = resp.Response;
            if (recordResponseResponse == null)
                throw new NullReferenceException("S1 recordResponseResponse is null");

            var demographics = recordResponseResponse.Demographics;
            if (demographics == null)
                throw new NullReferenceException("S1 demographics is null");

            var gender = MedicalRecordParseHelpers.TryParseGender(demographics.Sex);

            var contactDetails = new ContactDetails(demographics.EmailAddress, demographics.MobileTelephone, demographics.HomeTelephone,
                demographics.WorkTelephone, _MapAddress(demographics.Address));

            var identity = recordResponseResponse.Identity;
            // Identifiers found in the response are combined with the caller's identity. If the
            // response has no usable identifier, the caller's identity is used unchanged, which
            // may itself be null.
            var pseudoNumberIdentifier = MapPatientIdentity(identity?.NHSNumber, nationalCode, identity?.PseudoNumber)?.Combine(patientIdentifier) ?? patientIdentifier;
            var smsCodes = _FilterToConsent(resp, SmsConsentCodes.TryGetConsentGiven, SmsConsentCodes.TryGetConsentDeclined);
            // The SMS codes matter only when the status field reads "Unknown"; an explicit yes or
            // no from the demographics overrides them.
            var smsConsent = _MapSmsConsent(demographics.SMSConsent, smsCodes);

            var emailCodes = _FilterToConsent(resp, EmailConsentCodes.TryGetConsentGiven, EmailConsentCodes.TryGetConsentDeclined);
            // When the codes are reported as loaded, email consent is built only from the clinical
            // codes, even when none are found.
            var emailConsent = didLoadConsentCodes ? CommunicationConsent.LoadSuccess(emailCodes) : CommunicationConsent.EmptyCouldNotLoad;

            var patientDemographics = new PatientDemographics(pseudoNumberIdentifier, NameData.CreateFromPrincipalSystem(demographics.Title, demographics.FirstName, demographics.Surname, demographics.KnownAs),
                demographics.DateOfBirthSpecified == true ? demographics.DateOfBirth.AsNullable() : null, gender, contactDetails, default);

            return (patientDemographics, ConsentRecord.FromConsent(smsConsent, emailConsent));
        }

        /// <summary>
        /// Collects every clinical code across all events that the two lookups recognise as a
        /// consent given or declined code. Each result carries its event's time when one is
        /// specified. A missing Clinical or Event node yields an empty array.
        /// </summary>
        private static ImmutableArray<ConsentMedicalCode> _FilterToConsent(GetPatientRecordResponse resp, TryGetConsent tryGetConsentGiven, TryGetConsent tryGetConsentDeclined)
        {
            // Events without clinical codes contribute an empty sequence. Codes that are null,
            // have an unknown scheme or match neither lookup map to null and are dropped by the
            // final filter.
            return resp.Response?.Clinical?.Event
                ?.SelectMany(ce => ce.ClinicalCode?.Select(cc => _MapConsentMedicalCode(cc.Code, ce.DateTimeSpecified == true ? ce.DateTime.AsNullable() : null, tryGetConsentGiven, tryGetConsentDeclined)) ?? Enumerable.Empty<ConsentMedicalCode>())
                .FilterNotNullImmutableArray() ?? ImmutableArray<ConsentMedicalCode>.Empty;
        }

        /// <summary>
        /// Only the exact strings "Yes", "No" and "Unknown" are recognised, and the match is
        /// case-sensitive.
        /// </summary>
        private static CommunicationConsent _MapSmsConsent(string? communicationConsent, ImmutableArray<ConsentMedicalCode> smsCodes)
        {
            switch (communicationConsent)
            {
                case "Yes":
                    return CommunicationConsent.LoadSuccessWithoutCodes(true);
                case "No":
                    return CommunicationConsent.LoadSuccessWithoutCodes(false);

                // An unknown status is resolved from the coded consent entries when there are any.
                // Otherwise consent is recorded as loaded but with a null answer.
                case "Unknown":
                    return smsCodes.Any()
                        ? CommunicationConsent.LoadSuccess(smsCodes)
                        : CommunicationConsent.LoadSuccessWithoutCodes(null);

                // Null and any other value, including a different casing, are logged and reported
                // as not loadable.
                default:
                    Log.Warning("SystmOne: Unexpected SmsConsentStatus: {status}", communicationConsent);
                    return CommunicationConsent.EmptyCouldNotLoad;
            }
        }

        /// <summary>
        /// Builds a single comma-separated, lower-case address line. A missing address gives an
        /// empty string, not null.
        /// </summary>
        private static string _MapAddress(ClientIntegrationResponseResponseDemographicsAddress address)
        {
            if (address == null)
                return string.Empty;

            // House number and road are joined with a space before trimming. A null house number
            // with road "X" gives " X", which trims to "x". Two null parts give a single space,
            // which trims to empty and is dropped. Parts are lower-cased before de-duplication, so
            // a town and locality that differ only in case appear once.
            return new[]
                {
                    address.HouseName,
                    address.HouseNumber + " " + address.Road,
                    address.Town,
                    address.Locality,
                    address.County,
                    address.Postcode
                }.WhereNotNull()
                .Select(x => x.Trim())
                .WhereNot(x => x.IsNullOrEmpty())
                .Select(x => x.ToLower()).DistinctByField(x => x)
                .ToSeperatedString(", ");
        }


        /// <summary>
        /// Returns null when the code is missing, its scheme is not recognised, or neither lookup
        /// matches. These nulls are removed by _FilterToConsent.
        /// </summary>
        private static ConsentMedicalCode? _MapConsentMedicalCode(ClientIntegrationRequestFunctionParametersClinicalEventClinicalCodeCode? systmOneCode, DateTime? datetime, TryGetConsent tryGetGiven, TryGetConsent tryGetDeclined)
        {
            if (systmOneCode == null)
                return null;

            var medicalCode = _MapMedicalCodeIdentity(systmOneCode);

            if (medicalCode == null)
                return null;

            // The given lookup is tried first, so a code that both lookups would recognise is
            // recorded as consent given.
            if (tryGetGiven.Invoke(medicalCode) is var (givenCode, givenContentType))
                return new ConsentMedicalCode(givenCode, true, datetime, givenContentType);

            // The deconstructed code and content type come from the lookup, not from the raw
            // SystmOne code.
            if (tryGetDeclined.Invoke(medicalCode) is var (declinedCode, type))
                return new ConsentMedicalCode(declinedCode, false, datetime, type);

            return null;
        }

        /// <summary>
        /// Unlike _MapMedicalCode, an unrecognised scheme rejects the code here, so consent
        /// matching only ever sees CTV3 or SNOMED codes.
        /// </summary>
        private static MedicalCodeIdentity? _MapMedicalCodeIdentity(ClientIntegrationRequestFunctionParametersClinicalEventClinicalCodeCode systmOneCode)
        {
            var scheme = _ToScheme(systmOneCode.Scheme);
            if (scheme == Scheme.None)
            {
                return null;
            }

            return new MedicalCodeIdentity(systmOneCode.Code, scheme);
        }

        /// <summary>
        /// Routes each node of every clinical event into its target collection. A single clinical
        /// code can land in several collections: problems when it has a ProblemUID, investigations
        /// when it has a value, and always as a consultation item.
        /// </summary>
        private static MappedEvents _MapEvents(GetPatientRecordResponseResponse systmOneRecord)
        {
            var allergies = new List<Allergy>();
            var medications = new List<Medication>();
            var investigations = new List<Investigation>();
            var immunisations = new List<Immunisation>();
            var problems = new List<Problem>();
            var consultations = new List<Consultation>();

            // Without an Event node nothing can be mapped, so even the repeat templates are
            // skipped.
            if (systmOneRecord.Clinical?.Event == null)
                return MappedEvents.Empty;

            // Repeat medications are held in a different node and can be formatted quite differently
            // so we need to pull them out separately
            medications.AddRange(systmOneRecord.Clinical.Event.Where(x => x.RepeatMedication != null).SelectMany(x => x.RepeatMedication.Select(_MapRepeatMedication)));

            // Events are walked in chronological order and their medications by start date. The
            // parent lookup below therefore sees every earlier issue, and the consultations come
            // out in date order.
            foreach (var clinicalEvent in systmOneRecord.Clinical.Event.OrderBy(x => x.DateTime))
            {
                if (clinicalEvent.Medication != null)
                {
                    foreach (var medication in clinicalEvent.Medication.OrderBy(x => x.StartDate))
                    {
                        var mappedMedication = _MapMedication(medication);

                        // Repeat issues are recorded in the clinical log (as type Medication with an Issue subnode) against the live repeat
                        // so check if this is a repeat issue and if so, link it back to the original
                        if (medication.RepeatIssue != null)
                        {
                            // Picks the latest repeat with the same drug code that starts on or
                            // before this issue. Because unmatched issues are themselves added as
                            // Repeat entries, a later issue of the same drug can attach to an
                            // earlier orphan issue when no template exists.
                            var parentRepeatMedication = medications
                                .Where(x => _IsPotentialParentRepeatMedication(x, mappedMedication))
                                .OrderByDescending(x => x.Date)
                                .FirstOrDefault();

                            if (parentRepeatMedication != null)
                            {
                                var issue = _MapIssue(medication, parentRepeatMedication);
                                parentRepeatMedication.AddIssue(issue);
                                // The parent takes the status of its newest linked issue. With the
                                // date-ordered walk, the last issue processed decides whether the
                                // repeat is current or past.
                                parentRepeatMedication.SetStatus(mappedMedication.Status);
                                continue;
                            }
                        }
                        // Acute items, and repeat issues with no matching parent, are kept as
                        // medications in their own right.
                        medications.Add(mappedMedication);
                    }
                }

                // Sensitivities that have neither a drug nor an ingredient map to null and are
                // dropped here.
                if (clinicalEvent.DrugSensitivity != null)
                {
                    allergies.AddRange(clinicalEvent.DrugSensitivity.Select(x => _MapAllergy(clinicalEvent.DateTime, x)).WhereNotNull());
                }

                // Clinical codes that carry an Allergy node also become allergies, dated by the
                // event, so one event can yield allergies from both sources.
                if (clinicalEvent.ClinicalCode != null)
                {
                    allergies.AddRange(clinicalEvent.ClinicalCode
                        .Where(c => c.Allergy != null)
                        .Select(c => _MapAllergy(clinicalEvent.DateTime, c)));
                }

                if (clinicalEvent.Vaccination != null)
                {
                    immunisations.AddRange(clinicalEvent.Vaccination.Select(x => _MapImmunisation(clinicalEvent.DateTime, x)));
                }

                // Only codes that carry a ProblemUID are treated as problems. An empty but
                // non-null ProblemUID still passes this filter, and _MapProblem throws for it.
                if (clinicalEvent.ClinicalCode != null)
                {
                    problems.AddRange(clinicalEvent.ClinicalCode
                        .Where(c => c.ProblemUID != null)
                        .Select(c => _MapProblem(clinicalEvent.DateTime, c)));
                }

                // When a report exists, the event's codes with a value or free text become result
                // items, and the same item set is attached to every report in the event.
                if (clinicalEvent.Report != null)
                {
                    // Codes with free text but no value are kept here, unlike the no-report
                    // branch, which needs a numeric value.
                    var subInvestigations = clinicalEvent.ClinicalCode?.Where(x => x.Value.HasValue || !x.FreeText.IsNullOrEmpty()).ToImmutableArray(x => _MapInvestigationItem(clinicalEvent.DateTime, x)) ?? ImmutableArray<InvestigationItem>.Empty;

                    investigations.AddRange(
                        clinicalEvent.Report
                        .Select(r => _MapInvestigation(clinicalEvent.DateTime, r, subInvestigations))
                        );
                }
                else if (clinicalEvent.ClinicalCode != null)
                {
                    // systmone does not have a report -> investigation relationship, we instead use a clinical code with a value as the investigation
                    if (clinicalEvent.ClinicalCode.Any(x => x.Value.HasValue))
                    {
                        // All valued codes in the event form one investigation; how a single code
                        // differs from several is decided in _MapInvestigation.
                        investigations.Add(_MapInvestigation(clinicalEvent.DateTime, clinicalEvent.ClinicalCode.FilterToImmutableArray(x => x.Value.HasValue)));
                    }
                }

                // Narrative is null when the event has no Narrative node, and empty when its nodes
                // hold no non-null lines.
                var narrative = clinicalEvent.Narrative?
                    .Where(x => x.Line != null)
                    .SelectMany(x => x.Line)
                    .WhereNotNull()
                    .ToImmutableArray();

                // An event becomes a consultation when it has narrative text or any clinical
                // codes. Events holding only medications, vaccinations, sensitivities or reports
                // produce none.
                if ((narrative == null || narrative.Value.Length <= 0) && clinicalEvent.ClinicalCode == null)
                {
                    continue;
                }

                consultations.Add(_MapConsultation(narrative, clinicalEvent));
            }

            return new MappedEvents(allergies.ToImmutableArray(), medications.ToImmutableArray(), immunisations.ToImmutableArray(), problems.ToImmutableArray(), investigations.ToImmutableArray(), consultations.ToImmutableArray());
        }

        /// <summary>
        /// Maps one medication entry from the clinical log. Each call gets a fresh random id, and
        /// both the start date and the last issue date are set to the entry's start date.
        /// </summary>
        private static Medication _MapMedication(ClientIntegrationRequestFunctionParametersClinicalEventMedication medication)
        {
            var dose = medication.Dose;
            var quantity = medication.Quantity;

            var drugInformation = _GetCodedDrugInformation(medication.Drug);

            // Only an explicit true marks the item as past; false or an unset flag leaves it
            // current.
            var status = medication.IsEnded == true ? MedicationStatus.Past : MedicationStatus.Current;

            var durationDays = medication.IssueDurationDays.TryParseInt();

            // it seems that SystmOne don't send back end date without duration (see test sets) but reports that patient finished the treatment with the end date attribute being fake (in general - DateTime.MaxValue), we populate those fields accordingly
            if (durationDays == null && medication.EndDate.Date != DateTime.MaxValue.Date)
            {
                // The difference is truncated to whole days, so an end time 28.5 days after the
                // start gives 28. A parseable IssueDurationDays always takes precedence over this
                // computed value.
                durationDays = (medication.EndDate - medication.StartDate).Days;
            }

            // Any entry with a RepeatIssue node is typed as a repeat, whether or not a parent
            // repeat is found.
            var prescriptionType = medication.RepeatIssue == null ? PrescriptionType.Acute : PrescriptionType.Repeat;

            return new Medication(
                id: Guid.NewGuid(),
                date: medication.StartDate,
                lastIssue: medication.StartDate,
                expiry: null,
                durationDays: durationDays,
                type: prescriptionType,
                dosage: dose,
                quantity: null,
                quantityUoM: null,
                quantityFreeText: quantity,
                codedItem: drugInformation,
                problems: ImmutableArray<Problem>.Empty,
                drug: null,
                drugPacket: null,
                brandedDrugPacket: null,
                issues: ImmutableArray<Issue>.Empty,
                maxIssueCount: null,
                status: status,
                issueCount: null);
        }

        private static Issue _MapIssue(ClientIntegrationRequestFunctionParametersClinicalEventMedication medication, Medication parentMedication)
        {
            return new Issue(parentMedication, medication.StartDate, medication.StartDate);
        }

        /// <summary>
        /// Maps a repeat template from the RepeatMedication node. The start date must parse in the
        /// yyyy-MM-dd format, because .Value on a null result throws InvalidOperationException and
        /// stops the whole record mapping.
        /// </summary>
        private static Medication _MapRepeatMedication(ClientIntegrationRequestFunctionParametersClinicalEventRepeatMedication medication)
        {
            var dose = medication.Dose;
            var quantity = medication.Quantity;

            var drugInformation = _GetCodedDrugInformation(medication.Drug);

            var endDate = _TryParseDate(medication.EndDate);
            var numberOfIssues = medication.NumberOfIssues.TryParseInt();

            // For example, NumberOfIssues "0" marks the repeat as past even without an end date,
            // while "3" with no end date leaves it current. Any parseable end date marks it past.
            var status = endDate != null || numberOfIssues == 0 ? MedicationStatus.Past : MedicationStatus.Current;

            // Issues start empty and are appended later by _MapEvents as matching issue entries
            // are found.
            return new Medication(
                Guid.NewGuid(),
                date: _TryParseDate(medication.StartDate).Value,
                lastIssue: _TryParseDate(medication.LastIssueDate),
                expiry: null,
                durationDays: medication.IssueDurationDays.TryParseInt(),
                type: PrescriptionType.Repeat,
                dosage: dose,
                quantity: null,
                quantityUoM: null,
                quantityFreeText: quantity,
                codedItem: drugInformation,
                problems: ImmutableArray<Problem>.Empty,
                drug: null,
                drugPacket: null,
                brandedDrugPacket: null,
                issues: ImmutableArray<Issue>.Empty,
                maxIssueCount: medication.MaxIssues.TryParseInt(),
                status: status,
                issueCount: medication.NumberOfIssues.TryParseInt());
        }

        /// <summary>
        /// Returns a coded term holding exactly one code. The repeat-parent match relies on that,
        /// since it calls Single on the codes. A missing drug gives a null term.
        /// </summary>
        private static CodedTerm _GetCodedDrugInformation(ClientIntegrationRequestFunctionParametersClinicalEventMedicationDrug drugInfo)
        {
            if (drugInfo == null)
            {
                return null;
            }

            return new CodedTerm(ImmutableArray.Create(new MedicalCode(drugInfo.ProductID, _ToScheme(drugInfo.Scheme), drugInfo.Name)));
        }

        /// <summary>
        /// Same mapping for the drug node of a repeat template, which has its own generated type.
        /// </summary>
        private static CodedTerm _GetCodedDrugInformation(ClientIntegrationRequestFunctionParametersClinicalEventRepeatMedicationDrug drugInfo)
        {
            if (drugInfo == null)
            {
                return null;
            }

            return new CodedTerm(ImmutableArray.Create(new MedicalCode(drugInfo.ProductID, _ToScheme(drugInfo.Scheme), drugInfo.Name)));
        }

        /// <summary>
        /// A parent must start on or before the child, both must be repeats, and their single drug
        /// codes must match. Two null coded items compare as equal, so two entries without drug
        /// information can link.
        /// </summary>
        private static bool _IsPotentialParentRepeatMedication(Medication potentialParent, Medication child)
        {
            return
                potentialParent.Date <= child.Date &&
                potentialParent.Type == PrescriptionType.Repeat &&
                child.Type == PrescriptionType.Repeat &&
                potentialParent.CodedItem?.Codes.Single().Code == child.CodedItem?.Codes.Single().Code;
        }

        /// <summary>
        /// The drug takes precedence; the ingredient is used only when no drug is given. Null is
        /// returned, after a warning, when both are missing.
        /// </summary>
        private static Allergy? _MapAllergy(DateTime eventDate, ClientIntegrationRequestFunctionParametersClinicalEventDrugSensitivity allergy)
        {
            var drug = allergy.Drug;
            var ingredient = allergy.Ingredient;

            if (drug == null && ingredient == null)
            {
                Log.Warning("SystmOne medical record with drug sensitivity with neither drug nor ingredient found");
                return null;
            }

            // Product and ingredient ids are converted with ToString because MedicalCode takes a
            // string code.
            var termCode = new CodedTerm(
                ImmutableArray.Create(
                    drug != null
                        ? new MedicalCode(drug.ProductID.ToString(), _ToScheme(drug.Scheme), drug.Name)
                        : new MedicalCode(ingredient.IngredientID.ToString(), _ToScheme(ingredient.Scheme), ingredient.Details)));

            return new Allergy(eventDate, termCode, null, allergy.FreeText, allergy.EndDate);
        }

        /// <summary>
        /// Allergies recorded as clinical codes have no end date, and the coded term is null when
        /// the code node is missing.
        /// </summary>
        private static Allergy _MapAllergy(DateTime eventDate, ClientIntegrationRequestFunctionParametersClinicalEventClinicalCode allergy)
        {
            return new Allergy(eventDate, _MapCodedTerm(allergy.Code), null, allergy.FreeText, null);
        }

        private static Immunisation _MapImmunisation(DateTime eventDate, ClientIntegrationRequestFunctionParametersClinicalEventVaccination vaccination)
        {
            // Builds display text from name, part type and dosage separated by spaces. Null parts
            // leave empty gaps, and no code is attached.
            return new Immunisation(eventDate, null, $"{vaccination.Name} {vaccination.PartType.GetXmlEnumAttribute()} {vaccination.Dosage}");
        }

        /// <summary>
        /// A problem ends when it has an end date. Its id comes from the SystmOne UID, so the same
        /// UID always yields the same Guid, and linked problems can be resolved against each
        /// other's ids.
        /// </summary>
        private static Problem _MapProblem(DateTime eventDate, ClientIntegrationRequestFunctionParametersClinicalEventClinicalCode problem)
        {
            var description = problem.FreeText;
            var severity = _MapToSeverity(problem.ProblemSeverity);
            var onSetAge = problem.ProblemEndDate - eventDate;
            // Any end date, even one in the future, marks the problem as past.
            var status = problem.ProblemEndDate != null ? ProblemStatus.Past : ProblemStatus.Active;

            Guid? linkedProblemid = default(Guid?);
            // The linked UID is converted only when it is set; otherwise no link is recorded.
            if (!problem.LinkedProblemUID.IsNullOrEmpty())
            {
                linkedProblemid = SystmOneUidGuidConverter.ConvertToGuid(problem.LinkedProblemUID);
            }

            var problemUid = problem.ProblemUID;
            // Unlike the filter in _MapEvents, this also rejects an empty UID. The exception stops
            // mapping of the whole record.
            if (string.IsNullOrEmpty(problemUid))
            {
                throw new ArgumentNullException(nameof(problem.ProblemUID), $"{nameof(problem.ProblemUID)} cannot be null or empty.");
            }

            return new Problem(
                id: SystmOneUidGuidConverter.ConvertToGuid(problemUid),
                userId: null,
                codedTerm: _MapCodedTerm(problem.Code),
                parent: null,
                severity: severity,
                startDate: eventDate,
                endDate: problem.ProblemEndDate,
                duration: onSetAge,
                status: status,
                freeText: description,
                linkedProblemGuid: linkedProblemid);
        }

        /// <summary>
        /// Episode and event variants share the severity of their base term, and chronic problems
        /// count as significant.
        /// </summary>
        private static Severity _MapToSeverity(string? problemSeverity)
        {
            switch (problemSeverity)
            {
                case "Major":
                case "Major Episode":
                case "Major Event":
                case "Chronic":
                case "Chronic Episode":
                    return Severity.Significant;
                case "Minor":
                case "Minor Episode":
                case "Minor Event":
                    return Severity.Minor;
            }

            // Unrecognised values, including null, are logged and default to significant rather
            // than minor.
            Log.Warning("Unrecognised SystmOne problem severity {severity}", problemSeverity);
            return Severity.Significant;
        }

        /// <summary>
        /// A single valued code becomes the investigation itself, carrying its term, value and free
        /// text. Two or more codes become an untitled investigation with one item per code.
        /// </summary>
        private static Investigation _MapInvestigation(DateTime eventDate, ImmutableArray<ClientIntegrationRequestFunctionParametersClinicalEventClinicalCode> clinicalCodes)
        {
            // The caller only passes a non-empty filtered array, so the multi-code branch below
            // always has at least two codes.
            if (clinicalCodes.Length == 1)
            {
                var code = clinicalCodes.Single();
                return new Investigation(eventDate, _MapCodedTerm(code.Code), null, _MapToNumericItem(code), ImmutableArray<InvestigationItem>.Empty, eventDate, null, _FormatNewLineCharacters(code.FreeText));
            }

            // The free text of each item is converted by _MapInvestigationItem, so only the
            // single-code branch needs to convert it directly.
            var investigations = clinicalCodes.ToImmutableArray(x => _MapInvestigationItem(eventDate, x));
            return new Investigation(eventDate, null, null, null, investigations, eventDate, null, null);
        }

        /// <summary>
        /// The report supplies headers, result text and comments. The results are the item set that
        /// _MapEvents built from the whole event, so every report in one event receives the same
        /// items.
        /// </summary>
        private static Investigation _MapInvestigation(DateTime eventDate, ClientIntegrationRequestFunctionParametersClinicalEventReport report, ImmutableArray<InvestigationItem> results)
        {
            return new Investigation(eventDate, null, report.BatteryHeaders, null, results, eventDate, report.Result.GetXmlEnumAttribute(), report.Comments);
        }

        /// <summary>
        /// Free text has its encoded new lines converted. The numeric part is null when the code
        /// has no value.
        /// </summary>
        private static InvestigationItem _MapInvestigationItem(DateTime eventDate, ClientIntegrationRequestFunctionParametersClinicalEventClinicalCode clinicalCode)
        {
            return new InvestigationItem(eventDate, _MapCodedTerm(clinicalCode.Code), null, _MapToNumericItem(clinicalCode), null, _FormatNewLineCharacters(clinicalCode.FreeText));
        }

        /// <summary>
        /// Each clinical code becomes one consultation item, and the narrative lines are joined
        /// into one final item. Narrative text stays apart from the codes' own free text.
        /// </summary>
        private static Consultation _MapConsultation(ImmutableArray<string>? narrative, ClientIntegrationRequestFunctionParametersClinicalEvent clinicalEvent)
        {
            var subItems =
                clinicalEvent.ClinicalCode?.ToImmutableArray(x => ConsultationItemHelper.CreateNone(x.FreeText, _MapCodedTerm(x.Code), _MapToNumericItem(x), clinicalEvent.DateTime)) ??
                ImmutableArray<ConsultationItem>.Empty;

            // Whitespace inside each line is replaced with single spaces, and the lines are then
            // joined with spaces, so multi-line narrative becomes one paragraph.
            var narrativeItem = narrative is ImmutableArray<string> value && value.Length > 0
                ? ConsultationItemHelper.CreateNone(value.Select(x => x.ReplaceWhitespace(" ")).ToJoinedWithSpace(), null, null, clinicalEvent.DateTime)
                : null;

            // The narrative item is added only when there is narrative text, so an event with
            // codes but no narrative has code items only.
            var allSubItems = subItems.AddIfNotNull(narrativeItem);

            return new Consultation(Guid.NewGuid(), clinicalEvent.DateTime, null, clinicalEvent.DoneBy, allSubItems);
        }


        /// <summary>
        /// A null text passes through as null.
        /// </summary>
        private static string _FormatNewLineCharacters(string text)
        {
            // SystmOne encodes new lines as &#10;
            return text?.Replace("&#10;", "\n");
        }

        /// <summary>
        /// A null code gives a null term. An unknown scheme is kept here as Scheme.None instead of
        /// rejecting the code, unlike the consent path.
        /// </summary>
        private static CodedTerm _MapCodedTerm(ClientIntegrationRequestFunctionParametersClinicalEventClinicalCodeCode systmOneCode)
        {
            return systmOneCode == null
                ? null
                : new CodedTerm(ImmutableArray.Create(_MapMedicalCode(systmOneCode)));
        }


        /// <summary>
        /// The SystmOne term becomes the code's display text.
        /// </summary>
        private static MedicalCode _MapMedicalCode(ClientIntegrationRequestFunctionParametersClinicalEventClinicalCodeCode systmOneCode)
        {
            var scheme = _ToScheme(systmOneCode.Scheme);
            return new MedicalCode(systmOneCode.Code, scheme, systmOneCode.Term);
        }

        /// <summary>
        /// Only CTV3 and SNOMED are recognised for clinical codes; every other value is logged at
        /// verbose level and mapped to Scheme.None.
        /// </summary>
        private static Scheme _ToScheme(ClientIntegrationRequestFunctionParametersClinicalEventClinicalCodeCodeScheme systmOneScheme)
        {
            switch (systmOneScheme)
            {
                case ClientIntegrationRequestFunctionParametersClinicalEventClinicalCodeCodeScheme.CTV3:
                    return Scheme.CTV3;
                case ClientIntegrationRequestFunctionParametersClinicalEventClinicalCodeCodeScheme.Snomed:
                    return Scheme.SNOMED;
            }

            Log.Verbose("SystmOne Call: Unknown scheme {systmOneScheme} for clinical code", systmOneScheme);
            return Scheme.None;
        }

        /// <summary>
        /// Drug codes recognise only Multilex and dm+d. Anything else becomes Scheme.None but stays
        /// on the drug's coded term.
        /// </summary>
        private static Scheme _ToScheme(ClientIntegrationRequestFunctionParametersClinicalEventDrugScheme systmOneScheme)
        {
            switch (systmOneScheme)
            {
                case ClientIntegrationRequestFunctionParametersClinicalEventDrugScheme.Multilex:
                    return Scheme.MULTILEX;
                case ClientIntegrationRequestFunctionParametersClinicalEventDrugScheme.Dmd:
                    return Scheme.DMD;
            }

            Log.Verbose("SystmOne Call: Unknown scheme {systmOneScheme} for drug code", systmOneScheme);
            return Scheme.None;
        }

        /// <summary>
        /// A numeric item exists only when the code carries a value. The units are wrapped even
        /// when they are null.
        /// </summary>
        private static NumericItem? _MapToNumericItem(ClientIntegrationRequestFunctionParametersClinicalEventClinicalCode clinicalCode)
        {
            if (clinicalCode.Value != null)
            {
                return new NumericItem(
                    clinicalCode.Value.Value,
                    new UoM(clinicalCode.Units),
                    _MapComparator(clinicalCode.Comparator),
                    null,
                    null);
            }

            return null;
        }

        /// <summary>
        /// Only the two listed comparator values produce a symbol; a null comparator or any other
        /// value gives null.
        /// </summary>
        private static string? _MapComparator(ClientIntegrationRequestFunctionParametersClinicalEventClinicalCodeComparator? comparator)
        {
            return comparator switch
            {
                ClientIntegrationRequestFunctionParametersClinicalEventClinicalCodeComparator.Item6 => ">",
                ClientIntegrationRequestFunctionParametersClinicalEventClinicalCodeComparator.Item7 => "<",
                _ => null
            };
        }

        /// <summary>
        /// A null input gives null. The yyyy-MM-dd format also governs start, end and last issue
        /// dates of repeat medications.
        /// </summary>
        private static DateTime? _TryParseDate(string? date)
        {
            // SystmOne dates are lacking in any time element so we'll just pass these through to the prescription time as is
            return date?.TryParseDateTime("yyyy-MM-dd");
        }
    }
}
