/*
 * Builds SystmOne client-integration requests for one part of a partial class: it turns diary
 * entries into booked appointment slots, writes a consultation to a patient record, swaps the
 * active patient, and maps a response user. A record write turns coded consultation items into
 * clinical codes and joins the text of uncoded items into one narrative split by type. Attachments
 * that carry content are written to temporary files whose paths go into the request, and a finally
 * block deletes those files whether the write returns or throws. The record write and the patient
 * swap both go through _PerformRegisteredWithData, with an audit method and the optional national
 * code. SNOMED codes may be swapped for CTV3 codes looked up in _ctv3MappingCache.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using System.Text;
using Valvirel.Library.Extensions;
using valviRel.Domain;
using valviRel.Shared.Attachments;
using valviRel.Shared.MedicalRecord;
using valviRel.Shared.Patient;
using valviRel.Shared.Xml;
using Serilog.Events;

namespace valviRel.SystemProvider.SystmOne
{
    public partial class SystmOneApiPrincipalSystem : ISystmOneApiPrincipalSystem, IPrincipalSystemApi, IDisposable
    {
        /// <summary>
        /// Produces one slot for each clinic slot whose start time parses and is not before
        /// notBefore. Demographics are mapped once per diary entry and shared by every slot it
        /// yields.
        /// </summary>
        private ImmutableList<BookedAppointmentSlot> _MapDiaryEntryToBookedAppointmentSlots(SystmOneOrganisation organisation, DiaryEntry diaryEntry, DateTime notBefore, bool hasScrapeEmbargoedFeatureFlag)
        {
            var appointmentResponse = diaryEntry.Appointment;
            if (appointmentResponse == null)
            {
                // A diary entry without appointments yields an empty list, not null, so callers
                // can concatenate results freely.
                return ImmutableList<BookedAppointmentSlot>.Empty;
            }

            var patientDemographics = SystmOneMedicalRecordMapper.MapDemographics(diaryEntry.Demographics, diaryEntry.Identity, organisation.NationalCode);

            return appointmentResponse
                .Where(x => x.Clinic?.Length == 1)
                .SelectMany(appointment =>
                {
                    var clinic = appointment.Clinic[0];
                    if (clinic.Slot == null) return [];

                    // The clinician lookup result is wrapped as the single element of the slot's
                    // clinician collection below.
                    var clinicians = organisation.GetClinician(clinic.UserName);

                    return clinic.Slot
                        .Select(slot => (Slot: slot, StartTime: DateTime.TryParse(slot.DateTimeStart, out var startTime) ? startTime.AsNullable() : (DateTime?)null))
                        .Where(slotAndStartTime => slotAndStartTime.StartTime.HasValue)
                        .Where(slotAndStartTime => slotAndStartTime.StartTime.Value >= notBefore) // to filter out slots which now are before notBefore
                        .Select(slotAndStartTime => new BookedAppointmentSlot(
                            appointment.AppointmentUID,
                            null,
                            slotAndStartTime.StartTime.Value,
                            _SanitiseSlotType(slotAndStartTime.Slot.SlotType, organisation, hasScrapeEmbargoedFeatureFlag),
                            clinic.SiteName,
                            patientDemographics,
                            [clinicians]));
                })
                .ToImmutableList();
        }

        /// <summary>
        /// Sends the consultation as an update-patient-record request; a background write must name
        /// its national code, and an interactive one asks SystmOne to leave the record open.
        /// </summary>
        private Result _WriteToRecord(PatientIdentity patientIdentity, CreateConsultation domainConsultation, ClientIntegrationRequestFunctionParametersIdentity identity, string nationalCodeIfSpecified, bool isBackgroundProcess)
        {
            // Checked before any temporary file is written, so this failure leaves nothing to
            // clean up.
            if (isBackgroundProcess && nationalCodeIfSpecified == null)
            {
                return Result.Fail("National code not provided");
            }

            var request = new UpdatePatientRecordRequest();
            request.FunctionParameters.Identity = identity;
            // Items split on whether a code could be mapped: Included become clinical codes below,
            // and Excluded become narrative text later on.
            var clinicalCodes = domainConsultation.Items
                .WhereNot(x => x is AttachmentItem)
                .Select(ui => new
                {
                    code = _MapClinicalCode(ui.CodedTerm),
                    numericItem = ui.NumericItem,
                    type = ui.Type,
                    freeText = ui.FreeText
                })
                .ToFiltered(x => x.code != null);
            var api = clinicalCodes.Included.ToArray(x => new ClientIntegrationRequestFunctionParametersClinicalEventClinicalCode
            {
                Code = x.code,
            });

            // Stays null when the consultation has no attachment items, so the event carries a
            // null Attachment array rather than an empty one.
            ClientIntegrationRequestFunctionParametersClinicalEventAttachment[] attachments = null;
            var attachmentItems = domainConsultation.Items.OfType<AttachmentItem>().ToImmutableList();
            // Case-insensitive, so "a.pdf" and "A.PDF" count as the same path and the second
            // becomes "1_A.PDF".
            var usedTempFiles = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            try
            {
                if (attachmentItems.Any())
                {
                    // The temp directory is read once for all attachments; PerformSafe returns
                    // null if the call threw.
                    var tempFileDirectory = PerformSafe.Perform(() => _systemCalls.PathGetTempPath(), "PathGetTempPath failed: Could not get directory location for SystmOne Attachment upload");
                    if (tempFileDirectory == null)
                    {
                        return SystemProviderResult.Fail<Attachment>(SystemProviderStateType.Error, "Could not get directory location to upload attachment", MessageType.AttachmentDownloadNotifyError);
                    }

                    var filteredAttachments = new List<ClientIntegrationRequestFunctionParametersClinicalEventAttachment>();
                    foreach (var attachment in attachmentItems)
                    {
                        // Items with both a name and content are uploaded from a temp file, items
                        // with only a URL are sent by URL, and items with neither are left out
                        // without error.
                        if (attachment.FileName != null && attachment.Content != null)
                        {
                            // cleanup file name to prevent exceptions, because GP System cannot receive attachments with whitespaces or some other special characters in the file name
                            var fileName = PerformSafe.Perform(
                                () => _systemCalls.ReplaceInvalidFileNameCharacters(attachment.FileName, "_"),
                                $"Failed to clean file name: {attachment.FileName}");
                            if (fileName == null)
                            {
                                return Result.Fail("Could not create clean file name for SystmOne Attachment upload");
                            }

                            var tempFile =
                                PerformSafe.Perform(() => _systemCalls.PathCombine(tempFileDirectory, fileName), "PathCombine failed: Could not create filename for SystmOne Attachment upload");
                            if (tempFile == null)
                            {
                                return Result.Fail("Could not create temporary filename for attachment upload");
                            }

                            // Tries prefixes 1_, 2_, … until the path is unused; three items that
                            // clean to "x.pdf" get x.pdf, 1_x.pdf and 2_x.pdf.
                            for (var suffix = 1; usedTempFiles.Contains(tempFile); suffix++)
                            {
                                var uniqueFileName = $"{suffix}_{fileName}";
                                tempFile = PerformSafe.Perform(() => _systemCalls.PathCombine(tempFileDirectory, uniqueFileName), "PathCombine failed: Could not create filename for SystmOne Attachment upload");
                                if (tempFile == null)
                                {
                                    return Result.Fail("Could not create temporary filename for attachment upload");
                                }
                            }

                            // Recorded before the write, so a file that was partly written before
                            // a failure is still deleted in the finally block.
                            usedTempFiles.Add(tempFile);

                            // Two attachments whose names clean to the same string get distinct
                            // temp files, the later one with a numeric prefix.
                            var writeResult = PerformSafe.Action(() => _systemCalls.FileWriteAllBytes(tempFile, attachment.Content), "FileWriteAllBytes failed: Could not write content for SystmOne Attachment upload");
                            if (!writeResult)
                            {
                                return Result.Fail("Could not write content for attachment upload");
                            }

                            filteredAttachments.Add(new ClientIntegrationRequestFunctionParametersClinicalEventAttachment
                            {
                                DocumentPath = tempFile,
                                Comments = attachment.FreeText
                            });
                        }
                        else if (attachment.Url != null)
                        {
                            filteredAttachments.Add(new ClientIntegrationRequestFunctionParametersClinicalEventAttachment
                            {
                                URL = attachment.Url.ToString(),
                                Comments = attachment.FreeText
                            });
                        }
                    }

                    attachments = filteredAttachments.ToArray();
                }

                // Only uncoded items with non-blank text are kept, in their original item order.
                var narrativesByType = clinicalCodes.Excluded
                    .Where(x => !x.freeText.IsNullEmptyOrWhiteSpace())
                    .ToArray();
                var narrativesLength = narrativesByType.Length;
                var narrativeBuilder = new StringBuilder();
                if (narrativesLength > 0)
                {
                    // A separator goes in only where the type differs from the previous item, so
                    // runs are not regrouped: types A, A, B, A give A1, A2, separator, B1,
                    // separator, A3.
                    var previousType = narrativesByType[0].type;
                    for (var i = 0; i < narrativesLength; i++)
                    {
                        var narrative = narrativesByType[i];
                        if (narrative.type != previousType)
                        {
                            previousType = narrative.type;
                            narrativeBuilder.AppendLine(_sectionSeparator);
                        }

                        narrativeBuilder.AppendLine(narrative.freeText);
                    }
                }

                // Trim removes the trailing newline that AppendLine leaves after the last
                // narrative, and the Unicode sanitiser runs on the Unix-newline text.
                var narrativesUnix = narrativeBuilder.ToString().UseUnixNewLine().Trim();
                var narratives = SystmOneUnicodeSanitisationHelper.Sanitise(narrativesUnix);

                // With blank text this is null, yet Narrative below is still given a one-element
                // array holding that null.
                var firstNarrative = narratives.IsNullEmptyOrWhiteSpace()
                    ? null
                    : new ClientIntegrationRequestFunctionParametersClinicalEventNarrative
                    {
                        Line = [narratives]
                    };

                var clinicalEvent = new ClientIntegrationRequestFunctionParametersClinicalEvent
                {
                    ClinicalCode = api,
                    Narrative = [firstNarrative],
                    Attachment = attachments,
                };

                // Only face-to-face and telephone consultations set a method; MethodSpecified must
                // be set as well, because XmlSerializer writes Method only when its Specified flag
                // is true.
                var method = _ClinicalEventMethod(domainConsultation.ConsultationType);
                if (method != null)
                {
                    clinicalEvent.Method = method;
                    clinicalEvent.MethodSpecified = true;
                }

                request.FunctionParameters.Clinical = new ClientIntegrationRequestFunctionParametersClinical
                {
                    Event = clinicalEvent
                };

                // An interactive write sends an empty LeaveRecordOpen element; a background write
                // omits it.
                request.FunctionParameters.LeaveRecordOpen = isBackgroundProcess ? null : new ClientIntegrationRequestFunctionParametersLeaveRecordOpen();

                // The audit entry holds the serialised request, so it includes narrative text and
                // attachment paths or URLs.
                var auditMethod = AuditMethod.Create(nameof(WriteToRecord),
                    _CreateIdentityParamValue(patientIdentity), _CreateAuditIfHasValue("WriteToRecordData", request.SerializeSimple()));

                var result = _PerformRegisteredWithData(request, auditMethod, nationalCodeIfSpecified);

                return result;
            }
            finally
            {
                // Deletion is keyed on the cleaned file name as well as the paths written above,
                // so it also reaches items whose content was null or that failed before writing.
                // Deleting a file that was never created is swallowed by PerformSafe and logged at
                // Information.
                var attachmentsToDelete = attachmentItems
                    .Where(x => !x.FileName.IsNullOrEmpty());

                foreach (var attachment in attachmentsToDelete)
                {
                    var fileName = PerformSafe.Perform(
                        () => _systemCalls.ReplaceInvalidFileNameCharacters(attachment.FileName, "_"),
                        $"PatientThread: Failed to clean attachment file name: {attachment.FileName}",
                        LogEventLevel.Information);

                    PerformSafe.Action(() => _systemCalls.FileDelete(_systemCalls.PathCombine(_systemCalls.PathGetTempPath(), fileName)),
                        $"PatientThread: Failed to delete downloaded attachment: {fileName}", LogEventLevel.Information);
                }

                // Deletes every recorded path, including the prefixed names that the name-based
                // pass above does not reach.
                foreach (var usedTempFile in usedTempFiles)
                {
                    PerformSafe.Action(() => _systemCalls.FileDelete(usedTempFile),
                        $"PatientThread: Failed to delete downloaded attachment: {usedTempFile}", LogEventLevel.Information);
                }
            }
        }

        /// <summary>
        /// Null and any other consultation type map to null, which leaves the event's method unset.
        /// </summary>
        private static string _ClinicalEventMethod(CreateConsultationType? consultationType)
        {
            return consultationType switch
            {
                CreateConsultationType.FaceToFace => "Face to face",
                CreateConsultationType.Telephone => "Telephone",
                _ => null
            };
        }

        /// <summary>
        /// A CTV3 code on the term wins. Failing that, a SNOMED code is replaced by its cached CTV3
        /// mapping if one exists, or else sent as SNOMED. A term with neither scheme maps to null,
        /// and its item becomes narrative instead.
        /// </summary>
        private ClientIntegrationRequestFunctionParametersClinicalEventClinicalCodeCode _MapClinicalCode(CodedTerm codedTerm)
        {
            if (codedTerm == null)
            {
                return null;
            }

            var snomedRefsetCtv3Code = codedTerm.Codes.FirstOrDefault(y => y.CodeScheme == Scheme.CTV3);
            if (snomedRefsetCtv3Code != null)
            {
                return _MapMedicalCode(snomedRefsetCtv3Code, ClientIntegrationRequestFunctionParametersClinicalEventClinicalCodeCodeScheme.CTV3);
            }

            var snomedCode = codedTerm.Codes.FirstOrDefault(y => y.CodeScheme == Scheme.SNOMED);
            if (snomedCode != null)
            {
                var ctv3Override = _GetCtv3Override(snomedCode);
                if (ctv3Override != null)
                {
                    return _MapMedicalCode(ctv3Override, ClientIntegrationRequestFunctionParametersClinicalEventClinicalCodeCodeScheme.CTV3);
                }

                return _MapMedicalCode(snomedCode, ClientIntegrationRequestFunctionParametersClinicalEventClinicalCodeCodeScheme.Snomed);
            }

            return null;
        }

        private static ClientIntegrationRequestFunctionParametersClinicalEventClinicalCodeCode _MapMedicalCode(MedicalCode medicalCode,
            ClientIntegrationRequestFunctionParametersClinicalEventClinicalCodeCodeScheme codeScheme)
        {
            return new ClientIntegrationRequestFunctionParametersClinicalEventClinicalCodeCode
            {
                Scheme = codeScheme,
                Code = medicalCode.Code
            };
        }

        /// <summary>
        /// Returns whatever the cache holds for the SNOMED code value; a null result means the
        /// SNOMED code is sent unchanged.
        /// </summary>
        private MedicalCode _GetCtv3Override(MedicalCode snomedCode)
        {
            return _ctv3MappingCache.GetMapping(snomedCode.Code);
        }

        /// <summary>
        /// Asks SystmOne to switch its open patient to the given identity, using the same
        /// registered-request path as the record write.
        /// </summary>
        private SystemProviderResult<SwapPatientState> _SwapPatient(PatientIdentity identity, FunctionParametersIdentity paramsIdentity, string nationalCodeIfSpecified)
        {
            var request = new LaunchFunctionalityRequest
            {
                FunctionParameters = new LaunchFunctionalityRequestParams
                {
                    Identity = paramsIdentity
                }
            };

            var auditMethod = AuditMethod.Create("SwapPatient",
                _CreateIdentityParamValue(identity));

            var result = _PerformRegisteredWithData(request, auditMethod, nationalCodeIfSpecified);

            if (result.Success == false)
            {
                // Only an exact match on this error text is turned into the dialog-open state,
                // which is returned through Create rather than Fail so the caller can treat it as
                // a known state; any other error becomes a SystemProviderCantSwapPatient failure.
                return result.Error switch
                {
                    "Cannot launch functionality while another dialog or window is open" => SystemProviderResult.Create(SwapPatientState.SystmOneDialogOrWindowCurrentlyOpen),
                    _ => SystemProviderResult.Fail<SwapPatientState>(SystemProviderStateType.Error, result.Error, MessageType.SystemProviderCantSwapPatient)
                };
            }

            return SystemProviderResult.Create(SwapPatientState.Success);
        }

        /// <summary>
        /// Returns null for a null user; the national ID becomes the unique identifier and the user
        /// name becomes the system identifier.
        /// </summary>
        private static SystmOneUser _MapSystmOneUser(ClientIntegrationResponseResponseUser user)
        {
            if (user == null)
            {
                return null;
            }

            // Null parts concatenate as empty strings, so a user with no title, first name "Ann"
            // and surname "Lee" becomes " Ann Lee" with a leading space.
            var fullName = user.Title + " " + user.FirstName + " " + user.Surname;
            var uniqueUserId = user.NationalID;
            var systemIdentifier = user.UserName;
            var role = new UserRole(user.Role, null);
            return new SystmOneUser(null, fullName, uniqueUserId, systemIdentifier, role);
        }
    }
}
