/*
 * Opens pages of the chain web app. Most methods are asynchronous and return a bool outcome. The
 * two URL getters instead return a string synchronously.
 */
using System.Collections.Immutable;
using System.Threading.Tasks;

namespace valviRel.ServiceLayer.Interfaces
{
    public interface IChainWebAppService
    {
        Task<bool> OpenBatchMessages();

        Task<bool> OpenPatientTriage();

        Task<bool> OpenManagePractice();

        Task<bool> OpenManagePracticeUsers();

        Task<bool> OpenManageUserTemplates();
        Task<bool> OpenManageOrganisationTemplates();
        Task<bool> OpenManageValviRelTemplates();
        Task<bool> OpenManageSolvelinTemplates();

        Task<bool> OpenManageUser();

        Task<bool> OpenPromptUserToJoinWorkspace(string nationalCode);

        Task<bool> OpenDeliveryReceipts();

        Task<bool> OpenScheduledMessages();

        Task<bool> OpenRecordViewOptIn(string externalReferrer);

        Task<bool> OpenRecordViewTestPatient();

        Task<bool> OpenEmailAttachment(string attachmentId, string fileName);

        Task<bool> OpenPatientAttachment(string valviRelPatientId, string attachmentId);

        Task<bool> OpenTriageAttachment(string attachmentId);

        /// <summary>
        /// Returns a string synchronously rather than a Task, and takes the same attachment id as
        /// OpenTriageAttachment.
        /// </summary>
        string GetTriageAttachmentUrl(string attachmentId);

        Task<bool> OpenPatientAppointmentRequestAttachment(string patientId, string attachmentId);
        Task<bool> OpenTemplateAttachment(int templateId, int templateAttachmentId);

        Task<bool> BeginVoipCall(string number);

        Task<bool> OpenReporting();
        /// <summary>
        /// prNumber is nullable, and testOverrideUrl is a separate string, so either can be absent;
        /// the features arrive as an immutable list.
        /// </summary>
        string GetSelfBookSetupUrl(ImmutableList<string> features, int? prNumber, string testOverrideUrl);

        /// <summary>
        /// Generic entry point that takes a raw route instead of going through a dedicated method.
        /// </summary>
        Task<bool> Open(string route);
    }
}
