/*
 * Mutable value type holding four flags for which ticket state changes are offered.
 */
namespace valviRel.ServiceLayer.Entities
{
    public struct PatientThreadTicketActions
    {
        public bool CanMarkDone { get; set; }
        public bool CanReOpen { get; set; }
        public bool CanMarkUrgent { get; set; }
        public bool CanMarkNonUrgent { get; set; }
    }
}
