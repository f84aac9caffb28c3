/*
 * Gives a ticket's creation time as the creation time of its first note, or null when the ticket
 * is null or has no notes.
 */
using System;
using System.Collections.Immutable;
using System.Linq;

namespace valviRel.ServiceLayer.Entities
{
    public static class PatientThreadTicketExtensions
    {
        public static DateTimeOffset? GetCreatedDateTime(this PatientThreadTicket ticket)
        {
            var dt = ticket?.Notes.FirstOrDefault()?.CreatedAt.UtcDateTime;
            if (dt == null)
            {
                return null;
            }

            // Built from the UTC DateTime, so the result always has a zero offset; for example,
            // 10:00 at +01:00 becomes 09:00 at +00:00.
            return new DateTimeOffset((DateTime)dt);
        }
    }
}
