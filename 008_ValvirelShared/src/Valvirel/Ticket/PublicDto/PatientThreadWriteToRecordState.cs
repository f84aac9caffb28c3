/*
 * History of write-to-record attempts; a null array and an empty array are different values.
 */
using System.Collections.Immutable;

namespace Valvirel.Ticket.PublicDto
{
    public class PatientThreadWriteToRecordState
    {
        public ImmutableArray<PatientThreadWriteToRecordAttemptEvent>? WriteToRecordAttemptEvents { get; set; }
    }
}
