/*
 * Adds LabelCode and OtherDescription to the ticket state-change fields from
 * PatientTicketChangeStateBase.
 */
namespace Valvirel.Ticket.PublicDto
{
    public class AddLabelRequest: PatientTicketChangeStateBase
    {
        public string LabelCode { get; set; }
        public string OtherDescription { get; set; }
    }
}
