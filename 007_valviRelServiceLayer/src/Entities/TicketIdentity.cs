using Valvirel.Library.Extensions.Analytics;

namespace valviRel.ServiceLayer.Entities
{
    /// <summary>
    /// Identifies one conversation (ticket) in a patient thread by its type and server id. A Local
    /// identity stands for a conversation that does not yet exist on the server.
    /// </summary>
    public sealed record TicketIdentity(TicketIdentity.IdentityType Type, string Id)
    {
        public enum IdentityType
        {
            None,
            Local,
            SMS,
            Note,
            HealthcareEmail,
            PatientEmail,
            NhsAppMessage,
            Conversation
        }

        public static TicketIdentity LocalEmptyForPatient { get; } = new TicketIdentity(IdentityType.Local, string.Empty);

        public bool IsLocal => Type == IdentityType.Local;

        public ConversationIdentity GetConversationIdentity()
            => IsLocal ? ConversationIdentity.Empty() : ConversationIdentity.Create(Id, Type.ToString());

        public override string ToString() => $"{Type} : {Id}";

        public string GetLogDisplay() => ToString();
    }
}
