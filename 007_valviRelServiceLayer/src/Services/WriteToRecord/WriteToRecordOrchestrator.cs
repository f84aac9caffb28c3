/*
 * Writes consultation data to a patient's record through IPatientProvider and logs failures at
 * Information level. WriteToRecord wraps loose items in a new consultation and logs the coded
 * terms it tried. WriteConsultationToRecord passes an already built consultation straight through.
 * Both send no org data, write in the foreground, return the provider's result unchanged, and take
 * the caller's name from CallerMemberName for the log.
 */
using System.Collections.Immutable;
using System.Linq;
using System.Runtime.CompilerServices;
using Valvirel.Library.Extensions;
using valviRel.Domain;
using valviRel.ServiceLayer.Interfaces.WriteToRecord;
using valviRel.Shared;
using valviRel.Shared.DTO;
using valviRel.Shared.MedicalRecord;
using valviRel.Shared.Patient;
using Serilog;

namespace valviRel.ServiceLayer.Services.WriteToRecord;

public class WriteToRecordOrchestrator : IWriteToRecordOrchestrator
{
    private readonly IPatientProvider _patientProvider;

    public WriteToRecordOrchestrator(IPatientProvider patientProvider) => _patientProvider = patientProvider;

    public Result WriteToRecord(
        PatientIdentity patientIdentity,
        ImmutableArray<ConsultationItem> consultationItems,
        [CallerMemberName] string caller = null
    )
    {
        // The items are written as a foreground write (isBackgroundProcess false) and with no org data; the
        // provider's result is returned unchanged, whether it succeeded or failed.
        var result = _patientProvider.WriteToRecord(
            orgData: null,
            patientIdentity,
            consultation: CreateConsultation.Generate(consultationItems, null),
            isBackgroundProcess: false
        );

        if (!result.Success)
        {
            // Every code of every coded item is listed as "scheme:code" and joined with ", ". Null
            // codes and items without a coded term are skipped.
            var codesAttempted = consultationItems
                                .Where(item => item.CodedTerm != null)
                                .SelectMany(item => item.CodedTerm.Codes)
                                .WhereNotNull()
                                .Select(code => $"{code.CodeScheme}:{code.Code}")
                                .ToJoinedString(", ");

            Log.Information(
                "PatientThread: Could not write to record. {caller} {patientIds} {error} {codesAttempted}",
                caller,
                _LogDescribeTypes(patientIdentity.ToPatientExternalIdentityDto()),
                result.Error,
                codesAttempted
            );
        }

        return result;
    }

    /// <summary>
    /// The caller builds the consultation, so no code list is available for the failure log.
    /// </summary>
    public Result WriteConsultationToRecord(
        PatientIdentity patientIdentity,
        CreateConsultation consultation,
        [CallerMemberName] string caller = null
    )
    {
        var result = _patientProvider.WriteToRecord(
            orgData: null,
            patientIdentity,
            consultation,
            isBackgroundProcess: false
        );

        if (!result.Success)
            Log.Information(
                "PatientThread: Could not write to record. {caller} {patientIds} {error}",
                caller,
                _LogDescribeTypes(patientIdentity.ToPatientExternalIdentityDto()),
                result.Error
            );

        return result;
    }

    /// <summary>
    /// Yields null when the patient or its id list is null. Otherwise it gives one id type per
    /// line, with null entries as empty lines.
    /// </summary>
    private static string _LogDescribeTypes(PatientExternalIdentityDto patient) =>
        patient?.PatientExternalIds?.Select(x => x?.Type.ToString()).ToJoinedWithNewline();
}
