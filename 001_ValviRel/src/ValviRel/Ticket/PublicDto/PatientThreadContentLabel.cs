/*
 * Carries a label attached to a patient conversation, recording its text, the creating user and
 * its write-to-record state.
 */
using System;

namespace Valvirel.Ticket.PublicDto
{
    public class PatientThreadContentLabel : PatientThreadContent
    {
        public override PatientThreadContentType Type { get; } = PatientThreadContentType.ConversationLabel;
        public string LabelText { get; set; }
        public string CreatedByUserId { get; set; }
        public PatientThreadWriteToRecordState WriteToRecordState { get; set; }
    }
}
