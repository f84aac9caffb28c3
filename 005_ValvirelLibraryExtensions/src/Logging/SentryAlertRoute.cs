/*
 * Lists alert routes for logging. Each member is tagged with an EnumDescription string in a
 * shorter camel-case form, such as DefaultRoute carrying "default". Members have implicit values
 * counted from zero in declaration order, so reordering them changes their numbers but not their
 * strings.
 */
namespace Valvirel.Library.Extensions.Logging;

public enum SentryAlertRoute
{
    [EnumDescription("default")]
    DefaultRoute,
    [EnumDescription("sql")]
    SqlRoute,
    [EnumDescription("devops")]
    DevOpsRoute,
    [EnumDescription("vaccineRecall")]
    VaccineRecallRoute,
    [EnumDescription("caltetoTrack")]
    VaccineCaltetoTrackRoute,
    /// <summary>
    /// ExternalEmail and later members have no Route suffix, yet they still carry plain strings
    /// such as "externalEmail".
    /// </summary>
    [EnumDescription("externalEmail")]
    ExternalEmail,
    [EnumDescription("videoConsultations")]
    VideoConsultationRoute,
    [EnumDescription("recordView")]
    RecordView,
    [EnumDescription("askSupport")]
    AskSupport,
    /// <summary>
    /// PatientServer carries "patient", so the description cannot be derived from the member name.
    /// </summary>
    [EnumDescription("patient")]
    PatientServer,
    [EnumDescription("patientInitiated")]
    PatientInitiated,
    [EnumDescription("batchMessaging")]
    BatchMessaging,
    [EnumDescription("nhsApp")]
    NhsApp,
    [EnumDescription("voip")]
    Voip,
    [EnumDescription("florey")]
    Florey,
    [EnumDescription("patientDataIssue")]
    PatientDataIssue,
    [EnumDescription("cosmos")]
    Cosmos,
    [EnumDescription("grpc")]
    Grpc,
    [EnumDescription("malware")]
    Malware,
    /// <summary>
    /// BlobStorage and QueueStorage carry "blob" and "queue", dropping the word Storage.
    /// </summary>
    [EnumDescription("blob")]
    BlobStorage,
    [EnumDescription("queue")]
    QueueStorage,
    [EnumDescription("patientList")]
    PatientList,
    [EnumDescription("raiseToClinical")]
    RaiseToClinical,
    [EnumDescription("appointments")]
    Appointments,
    [EnumDescription("workspaces")]
    Workspaces,
    [EnumDescription("security")]
    Security,
    [EnumDescription("integrationVision")] 
    IntegrationVision,
    [EnumDescription("navigation")]
    Navigation,
    [EnumDescription("inbox")]
    Inbox,
    [EnumDescription("ethembaDesktop")]
    EthembaDesktop
}
