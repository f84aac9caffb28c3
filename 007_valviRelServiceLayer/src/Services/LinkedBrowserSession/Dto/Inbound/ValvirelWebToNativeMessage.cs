using System;
using valviRel.ServiceLayer.Services.LinkedBrowserSession.Enums;
// ReSharper disable IdentifierTypo

namespace valviRel.ServiceLayer.Services.LinkedBrowserSession.Dto.Inbound;

/// <summary>
/// Envelope for every web-to-native message: Type picks which one of the payload properties below
/// is filled.
/// </summary>
public class ValvirelWebToNativeMessage
{
    // Every request
    public string Type { get; set; }

    public Guid? RequestId { get; set; }

    // Some Requests are scoped to the session and will tell us which session
    public int? WorkspaceId { get; set; }

    // Mutate Messages
    public PatientIdentityRequest MutateChangeMedicalRecordPatient { get; set; }

    public WorkspaceChangeRequest MutateChangeWorkspace { get; set; }

    public PatientIdentityRequest MutateCreatePatientTriageRequest { get; set; }

    /// <summary>
    /// By requesting this email, we can pass it to solvelin for it to open with necessary details.
    /// </summary>
    public ExternalEmailRequest MutateOpenSolvelinWindow { get; set; }

    public ForwardUnreadItemsRequest MutateForwardUnreadItems { get; set; }

    public PatientIdentityRequest MutateSyncPatientDemographics { get; set; }

    public SaveConversationItemsToRecordRequest MutateSaveConversationItemsToRecord { get; set; }

    public SearchPatientsRequest QuerySearchPatients { get; set; }

    public QueryPatientDemographicsRequest QueryPatientDemographics { get; set; }

    public PatientIdentityRequest QueryPatientCommunicationConsent { get; set; }

    public PatientIdentityRequest QueryPatientRecordAttachments { get; set; }

    // Custom Handling
    public UploadPatientRecordAttachmentRequest MutateUploadPatientRecordAttachment { get; set; }

    public MutateAcknowledgeMedicalRecordUserChangeRequest MutateAcknowledgeMedicalRecordUserChange { get; set; }

    public MutateSignalRClientOnRequest MutateSignalRClientOn { get; set; }

    public MutateSignalRClientInvokeRequest MutateSignalRClientInvoke { get; set; }

    public PatientIdentityRequest MutateClearPatientCache { get; set; }

    public MutateLogoutRequest MutateLogoutRequest { get; set; }
}
