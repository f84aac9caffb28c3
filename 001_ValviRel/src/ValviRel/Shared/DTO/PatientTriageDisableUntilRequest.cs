/*
 * Request body for disabling patient triage until a time, with admin flag, reason and comment.
 */
using System;

namespace valviRel.Shared.DTO
{
    public class PatientTriageDisableUntilRequest
    {
        public DateTime? DisableUntilDateTime { get; set; }
        public bool? AllowAdminRequests { get; set; }
        public string Reason { get; set; }
        public string Comment { get; set; }
    }
}
