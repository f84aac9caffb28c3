/*
 * Builds a conversation id, e.g. Type "Sms" with Id "5" gives "Sms : 5".
 */
using System;

namespace Valvirel.Ticket.PublicDto
{
    public static class TicketIdentityExtensions
    {
        public static string GetConversationId(this TicketIdentity ticketIdentity)
            => $"{ticketIdentity.Type} : {ticketIdentity.Id}";
    }
}
