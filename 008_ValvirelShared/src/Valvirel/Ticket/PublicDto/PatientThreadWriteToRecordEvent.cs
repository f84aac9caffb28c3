/*
 * Who wrote to the record, for which patient and when; attempt events derive from it.
 */
using System;

namespace Valvirel.Ticket.PublicDto
{
    public class PatientThreadWriteToRecordEvent
    {
        public DateTimeOffset WriteTime { get; set; }
        public string UserId { get; set; }
        public string PatientValviRelId { get; set; }
    }
}
