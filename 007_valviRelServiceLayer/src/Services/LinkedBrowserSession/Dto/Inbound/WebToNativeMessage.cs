/*
 * Envelope for a message sent from the web page to the native side: Type names the request,
 * RequestId and WorkspaceId identify it, and one property per request kind carries its payload.
 */
using System;

namespace valviRel.ServiceLayer.Services.LinkedBrowserSession.Dto.Inbound
{
    public class WebToNativeMessage
    {
        public string Type { get; set; }
        public Guid? RequestId { get; set; }
        public int? WorkspaceId { get; set; }

        /// <summary>
        /// Six properties share PatientIdentityRequest as their payload type, so the payload type
        /// alone cannot tell those requests apart.
        /// </summary>
        public PatientIdentityRequest MutateChangeMedicalRecordPatient { get; set; }
        public WorkspaceChangeRequest MutateChangeWorkspace { get; set; }
        public PatientIdentityRequest MutateCreatePatientTriageRequest { get; set; }
        public PatientIdentityRequest MutateOpenComposeWindow { get; set; }
        public ChangeUnreadCountRequest MutateChangeUnreadCount { get; set; }
        public PatientIdentityRequest MutateSyncPatientDemographics { get; set; }
        public SaveConversationItemToRecordRequest MutateSaveConversationItemToRecord { get; set; }
        public SearchPatientsRequest QuerySearchPatients { get; set; }
        public PatientIdentityRequest QueryPatientDemographics { get; set; }
        public PatientIdentityRequest QueryPatientRecordAttachments { get; set; }
        public UploadPatientRecordAttachmentRequest MutateUploadPatientRecordAttachment { get; set; }
        public MutateAcknowledgeMedicalRecordUserChangeRequest MutateAcknowledgeMedicalRecordUserChange { get; set; }
    }
}
