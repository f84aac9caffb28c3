/*
 * Static lookup tables for inbound web-to-native messages. They define which types are
 * subscriptions, which types are tied to a workspace session, and how many messages of each type
 * may run at the same time. The type sets are immutable, so they can be read from any thread.
 */
using System;
using System.Collections.Immutable;
using Valvirel.Library.Extensions;
using Serilog;

namespace valviRel.ServiceLayer.Services.LinkedBrowserSession.Dto.Inbound
{
    public static class InboundMessageConfigurations
    {
        /// <summary>
        /// Lists the message types that are subscriptions rather than one-off queries or mutations.
        /// </summary>
        public static readonly ImmutableHashSet<WebToNativeMessageType> SubscriptionTypes =
            ImmutableHashSet.Create(
                WebToNativeMessageType.SubscribeCurrentPatient,
                WebToNativeMessageType.SubscribeCurrentPatientIdentity,
                WebToNativeMessageType.SubscribeCurrentPatientFailureReason,
                WebToNativeMessageType.SubscribePatientDemographics,
                WebToNativeMessageType.SubscribeWorkspaceChanges,
                WebToNativeMessageType.SubscribeMedicalRecordConnection,
                WebToNativeMessageType.SubscribeConversationId,
                WebToNativeMessageType.SubscribeSignalRInvocations,
                WebToNativeMessageType.SubscribeSignalRLifecycleEvents,
                WebToNativeMessageType.SubscribeWindowOpenStatus,
                WebToNativeMessageType.SubscribeWindowCloseAttempt,
                WebToNativeMessageType.SubscribeComposeMessageContent,
                WebToNativeMessageType.SubscribeComposeNoteContent,
                WebToNativeMessageType.SubscribePageNavigationRequest,
                WebToNativeMessageType.SubscribeHcpWindowCloseAttempt
            );

        /// <summary>
        /// Lists the types whose handling depends on the message's workspace.
        /// SubscribeWorkspaceChanges is both a subscription and session-scoped, so membership in
        /// the two sets overlaps.
        /// </summary>
        public static readonly ImmutableHashSet<WebToNativeMessageType> SessionScopedTypes =
            ImmutableHashSet.Create(
                WebToNativeMessageType.MutateChangeWorkspace,
                WebToNativeMessageType.SubscribeWorkspaceChanges,
                WebToNativeMessageType.MutateSignalRClientOn
            );

        /// <summary>
        /// A hash set lookup, so this answer costs the same regardless of how many types the set
        /// holds.
        /// </summary>
        public static bool IsSessionScopedType(WebToNativeMessageType type) => SessionScopedTypes.Contains(type);

        /// <summary>
        /// Maps a message type to how many messages of that type may run at the same time. Unlisted
        /// types, including every subscription type except SubscribeHcpWindowCloseAttempt, reach
        /// the default branch, which logs a warning and returns 1. For example,
        /// SubscribeCurrentPatient gives 1 plus a warning, while QuerySearchPatients gives 1 with
        /// no warning.
        /// </summary>
        public static int GetAllowedMessageCountForType(WebToNativeMessageType type)
        {
            switch (type)
            {
                // Mutations usually do not need much concurrency
                case WebToNativeMessageType.UnknownRequestType:
                case WebToNativeMessageType.MutateChangeMedicalRecordPatient:
                case WebToNativeMessageType.MutateChangeWorkspace:
                case WebToNativeMessageType.MutateOpenSolvelinWindow:
                case WebToNativeMessageType.MutateAcknowledgeMedicalRecordUserChange:
                case WebToNativeMessageType.MutateCloseWindow:
                case WebToNativeMessageType.MutateClearPatientCache:
                case WebToNativeMessageType.MutateLogoutRequest:
                case WebToNativeMessageType.MutateCloseHcpWindow:

                // Searches happen one at a time so should have low concurrency
                case WebToNativeMessageType.QuerySearchPatients:
                    // UnknownRequestType, the eight listed mutations and QuerySearchPatients all
                    // fall through to this return, so they are limited to one at a time.
                    return 1;

                case WebToNativeMessageType.MutateSyncPatientDemographics:
                case WebToNativeMessageType.MutateUploadPatientRecordAttachment:
                case WebToNativeMessageType.MutatePersistAttachmentUsage:
                case WebToNativeMessageType.MutateSignalRClientInvoke:
                case WebToNativeMessageType.QueryPatientCommunicationConsent:
                    // Demographic sync, attachment upload, attachment usage, SignalR invoke and
                    // consent queries are allowed five messages at a time.
                    return 5;

                // Multiple unread items can be forwarded at once, increases for every ticket forwarded
                case WebToNativeMessageType.MutateForwardUnreadItems:
                    // A forward request covers many tickets, so it is allowed 10 messages at a
                    // time.
                    return 10;

                case WebToNativeMessageType.QueryPatientDemographics:
                    // Demographic queries get 15 slots, because several patients may be looked up
                    // at once.
                    return 15;

                case WebToNativeMessageType.MutateSaveConversationItemsToRecord:
                case WebToNativeMessageType.MutateSignalRClientOn:
                case WebToNativeMessageType.QueryPatientRecordAttachments:
                    // Saving conversation items, registering SignalR handlers and reading record
                    // attachments share the highest limit, 20.
                    return 20;

                case WebToNativeMessageType.SubscribeHcpWindowCloseAttempt:
                // SubscribeHcpWindowCloseAttempt is named here but shares the warning and the
                // limit of 1 with every unlisted type.
                default:
                    Log.Warning("Unexpected message type when getting supported concurrency {type}", type);
                    return 1;
            }
        }
    }
}
