/*
 * Outcome of a ticket command, with a success flag and the item updates it produced, built through
 * static factories.
 */
using System.Collections.Immutable;

namespace Valvirel.Ticket.PublicDto
{
    public class PatientThreadTicketCommandResult
    {
        public bool? IsSuccess { get; set; }
        public ImmutableArray<PatientThreadItemUpdate>? Updates { get; set; }

        /// <summary>
        /// Updates is an empty array rather than null, so callers can always enumerate it after a
        /// failure.
        /// </summary>
        public static PatientThreadTicketCommandResult Failed()
        {
            return new PatientThreadTicketCommandResult
            {
                IsSuccess = false,
                Updates = ImmutableArray<PatientThreadItemUpdate>.Empty
            };
        }

        public static PatientThreadTicketCommandResult Success()
        {
            return new PatientThreadTicketCommandResult
            {
                IsSuccess = true,
                Updates = ImmutableArray<PatientThreadItemUpdate>.Empty
            };
        }

        /// <summary>
        /// Wraps the single update in a one-element array; a null update gives a one-element array
        /// holding null.
        /// </summary>
        public static PatientThreadTicketCommandResult Success(PatientThreadItemUpdate update)
        {
            return new PatientThreadTicketCommandResult
            {
                IsSuccess = true,
                Updates = ImmutableArray.Create<PatientThreadItemUpdate>(update)
            };
        }

        /// <summary>
        /// Stores the array exactly as given, so passing a default ImmutableArray leaves Updates
        /// holding a value that throws on enumeration.
        /// </summary>
        public static PatientThreadTicketCommandResult Success(ImmutableArray<PatientThreadItemUpdate> updates)
        {
            return new PatientThreadTicketCommandResult
            {
                IsSuccess = true,
                Updates = updates
            };
        }
    }
}
