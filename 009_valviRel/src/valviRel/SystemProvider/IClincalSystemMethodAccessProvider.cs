/*
 * Enums and an audit interface shared by the system providers: method names, API types, optional
 * features and provider state levels.
 */
using valviRel.Domain;
using Valvirel.Library.Extensions;
using System;

namespace valviRel.SystemProvider
{
    /// <summary>
    /// SelfBookScrape and AppointmentReminderScrape sit apart from the audited calls that follow.
    /// </summary>
    public enum MethodName
    {
        SelfBookScrape,

        AppointmentReminderScrape,

        // Audited clinical-system calls (the audit event type is the name).
        GetUser,
        GetOrganisation,
        GetPatientDemographics,
        GetCodedRecord,
        GetMedicalRecord,
        GetActiveProblems,
        WriteToRecord,
        SwapPatient,
        SearchPatients,
        GetChangedPatientsDemographics,
        GetChangedPatientsMedicalRecords,
        GetPatientSequence,
        GetBookedPatients,
        GetAppointmentConfiguration,
        GetAppointmentSessions,
        GetSlotsForSession,
        AppointmentBook,
        AppointmentCancel,
    }
}
namespace valviRel.SystemProvider
{
    /// <summary>
    /// Unknown is 0, so an unset PrincipalSystemApiType reads as Unknown.
    /// </summary>
    public enum PrincipalSystemApiType
    {
        Unknown, // for testing
        AltatecPartnerApi,
        AltatecGPSoC,
        Vision,
        SystmOne,
        Server // Kept as server so analytics can be looked at collectively
    }
}
namespace valviRel.SystemProvider
{
    public enum PrincipalSystemOptionalFeature
    {
        GetAttachments,
        SaveAttachments
    }
}
namespace valviRel.SystemProvider
{
    /// <summary>
    /// Values rise from Valid (0) through Warning (1) to Error (2).
    /// </summary>
    public enum SystemProviderStateType
    {
        Valid,
        Warning,
        Error,
    }
}
namespace valviRel.SystemProvider
{
    /// <summary>
    /// Sends one audit event carrying the system name, national code, user, event type, name-value
    /// parameters, success flag, details and elapsed time.
    /// </summary>
    public interface IGPSoCAuditor
    {
        void SendGpSocAuditEvent(string principalSystemName, string nationalCode, string userIdentifier, string eventType, System.Collections.Immutable.ImmutableArray<valviRel.GpClinicalSystem.PublicDto.ClientAuditData.NameValuePair> eventParameters, bool isSuccess, string operationDetails, TimeSpan elapsed);
    }
}
