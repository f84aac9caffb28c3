/*
 * Inbound message types sent from the web page to the native app, grouped by their prefixes into
 * mutations, queries and subscriptions. UnknownRequestType is the first member, so it is the
 * default value. The members carry implicit sequential values, so inserting or reordering an entry
 * changes the numbers of every entry after it.
 */
namespace valviRel.ServiceLayer.Services.LinkedBrowserSession.Dto.Inbound
{
    /// <summary>
    /// Each member's prefix, Mutate, Query or Subscribe, matches the group comment above its block.
    /// </summary>
    public enum WebToNativeMessageType
    {
        // Mutate

        UnknownRequestType,
        MutateChangeMedicalRecordPatient,
        MutateChangeWorkspace,
        MutateOpenSolvelinWindow,
        MutateSyncPatientDemographics,
        MutateSaveConversationItemsToRecord,
        MutateUploadPatientRecordAttachment,
        MutateAcknowledgeMedicalRecordUserChange,
        MutatePersistAttachmentUsage,
        MutateSignalRClientOn,
        MutateSignalRClientInvoke,
        MutateCloseWindow,
        MutateForwardUnreadItems,
        MutateClearPatientCache,
        MutateLogoutRequest,
        MutateCloseHcpWindow,

        // Query

        QueryPatientCommunicationConsent,
        QuerySearchPatients,
        QueryPatientDemographics,
        QueryPatientRecordAttachments,

        // Subscribe

        SubscribeCurrentPatient,
        SubscribeCurrentPatientIdentity,
        SubscribeMedicalRecordConnection,
        SubscribeWorkspaceChanges,
        SubscribePatientDemographics,
        SubscribeConversationId,
        SubscribeSignalRInvocations,
        SubscribeSignalRLifecycleEvents,
        SubscribeWindowOpenStatus,
        SubscribeWindowCloseAttempt,
        SubscribeComposeMessageContent,
        SubscribeComposeNoteContent,
        SubscribeCurrentPatientFailureReason,
        SubscribePageNavigationRequest,
        SubscribeHcpWindowCloseAttempt
    }
}
