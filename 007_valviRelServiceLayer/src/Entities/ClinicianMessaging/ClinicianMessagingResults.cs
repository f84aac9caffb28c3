using System;
using System.Collections.Generic;
using ConversationSummary = Valvirel.ClinicianMessaging.PublicDto.ConversationSummary;

namespace valviRel.ServiceLayer.Entities.ClinicianMessaging
{
    /// <summary>
    /// One page of conversations for a filter. MinLastUpdated is the page's cursor (the oldest
    /// update it holds), the next page's updatedBefore.
    /// </summary>
    public class GetConversationsResult
    {
        public GetConversationsResult(bool success, ConversationFilter filter, IReadOnlyCollection<ConversationSummary> conversations, DateTimeOffset? minLastUpdated)
        {
            Success = success;
            Filter = filter;
            Conversations = conversations ?? Array.Empty<ConversationSummary>();
            MinLastUpdated = minLastUpdated;
        }

        public bool Success { get; }
        public ConversationFilter Filter { get; }
        public IReadOnlyCollection<ConversationSummary> Conversations { get; }
        public DateTimeOffset? MinLastUpdated { get; }
    }

    public class GetConversationResult
    {
        public GetConversationResult(bool success, PatientEmailConversation conversation, bool fromCache)
        {
            Success = success;
            Conversation = conversation;
            FromCache = fromCache;
        }

        public bool Success { get; }
        public PatientEmailConversation Conversation { get; }
        public bool FromCache { get; }
    }

    public class GetTemplatesResult
    {
        public GetTemplatesResult(bool success, IReadOnlyCollection<Template> templates)
        {
            Success = success;
            Templates = templates ?? Array.Empty<Template>();
        }

        public bool Success { get; }
        public IReadOnlyCollection<Template> Templates { get; }
    }

    public class GetTemplateResult
    {
        public GetTemplateResult(bool success, Template template)
        {
            Success = success;
            Template = template;
        }

        public bool Success { get; }
        public Template Template { get; }
    }

    /// <summary>
    /// Outcome of archive, unarchive and mark-read.
    /// </summary>
    public class MutationResult
    {
        public MutationResult(bool success) => Success = success;

        public bool Success { get; }
    }
}
