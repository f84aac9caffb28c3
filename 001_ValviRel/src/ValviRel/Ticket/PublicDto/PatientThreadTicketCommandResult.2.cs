/*
 * Reports whether a ticket command succeeded and which thread item updates it produced. Factory
 * methods cover failure, and success with no update, one update or an array of updates.
 */
using System.Collections.Immutable;
using Valvirel.Ticket.PublicDto;

namespace Valvirel.Ticket.PublicDto
{
    public class PatientThreadTicketCommandResult
    {
        /// <summary>
        /// Failed still sets Updates to an empty array, so a failed result carries no null list.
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
        /// For example, Success(update) gives IsSuccess true and an Updates array holding just that
        /// one item.
        /// </summary>
        public static PatientThreadTicketCommandResult Success(PatientThreadItemUpdate update)
        {
            return new PatientThreadTicketCommandResult
            {
                IsSuccess = true,
                Updates = ImmutableArray.Create(update)
            };
        }

        public static PatientThreadTicketCommandResult Success(ImmutableArray<PatientThreadItemUpdate> updates)
        {
            return new PatientThreadTicketCommandResult
            {
                IsSuccess = true,
                Updates = updates
            };
        }


        /// <summary>
        /// Both properties are nullable and settable, so an instance built without a factory has
        /// them null.
        /// </summary>
        public bool? IsSuccess { get; set; }
        public ImmutableArray<PatientThreadItemUpdate>? Updates { get; set; }
    }
}
