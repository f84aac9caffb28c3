/*
 * Base for the entries of a patient thread. Each entry keeps its server id and creation time, and
 * its key is built from its content type and server id. The generic subclass takes that content
 * type from the message it wraps.
 */
using System;
using System.Collections.Immutable;

namespace valviRel.ServiceLayer.Entities
{
    public abstract class PatientThreadItem
    {
        public abstract PatientThreadContentType Type { get; }

        public abstract string GetSenderDisplay();

        public abstract ImmutableArray<NoteSegment> GetSegmentsForTextSummary();

        /// <summary>
        /// For server id "42" the key is the type name, " - ", then "42". Entries of different
        /// types with the same server id therefore get different keys.
        /// </summary>
        public static string GetUniqueId(PatientThreadContentType type, string serverId) => $"{type} - {serverId}";

        protected PatientThreadItem(string serverId, DateTimeOffset createdAt)
        {
            ServerId = serverId;
            CreatedAt = createdAt;
        }

        public string ServerId { get; }
        public DateTimeOffset CreatedAt { get; }
        public string UniqueId => GetUniqueId(Type, ServerId);

        public virtual DateTimeOffset DisplayOrderDate => CreatedAt;

        public bool ShouldPushDemographics() => Type.IsNotUserToPatientMessage();
    }

    public abstract class PatientThreadItem<T> : PatientThreadItem
        where T : PatientThreadContent
    {
        protected PatientThreadItem(string serverId, DateTimeOffset createdAt, T message, bool isFromScribeConsultation)
            : base(serverId, createdAt)
        {
            Message = message;
            IsFromScribeConsultation = isFromScribeConsultation;
        }

        public T Message { get; }
        public override PatientThreadContentType Type => Message.Type;

        public bool IsFromScribeConsultation { get; }
    }
}
