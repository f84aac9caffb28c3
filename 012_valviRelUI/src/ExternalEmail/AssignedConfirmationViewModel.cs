/*
 * Immutable holder for what an assignment confirmation view shows: the assignee, case reference,
 * patient and notes. The constructor sets all four without checks, so nulls pass straight through.
 */
using valviRel.ServiceLayer.Entities;
using valviRel.UI.Shared;

namespace valviRel.UI.ExternalEmail
{
    public class AssignedConfirmationViewModel
    {
        public AssignedConfirmationViewModel(string assignedTo, string caseReference, PatientThreadPatient patient, string notes)
        {
            AssignedTo = assignedTo;
            CaseReference = caseReference;
            Patient = patient;
            Notes = notes;
        }

        public string AssignedTo { get; }

        public string CaseReference { get; }

        public PatientThreadPatient Patient { get; }

        public string Notes { get; }
    }
}
