using Valvirel.Ticket.PublicDto;
using System.ComponentModel.DataAnnotations;

namespace valviRel.Shared.DTO
{
    /// <summary>
    /// Abstract base for patient-targeted requests. ValviRelOrgId is nullable so that Required
    /// rejects a missing id instead of accepting zero.
    /// </summary>
    public abstract class PatientDetailsRequest : PatientDemographicDetails
    {
        [Required]
        public int? ValviRelOrgId { get; set; }
        public TicketIdentity TicketIdentity { get; set; }
        public PatientThreadAssignee Assignee { get; set; }
        public string MobileNumber { get; set; }
        public MobileNumberOriginDto? MobileNumberOrigin { get; set; }
        public string EmailAddress { get; set; }
        public string PatientName { get; set; }
        public bool? TrySendViaNhsApp { get; set; }
    }
}
