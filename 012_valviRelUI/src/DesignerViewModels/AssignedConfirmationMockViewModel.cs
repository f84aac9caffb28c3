/*
 * Derives from AssignedConfirmationViewModel only to pass its four constructor arguments to the
 * base constructor. It adds no members.
 */
using valviRel.ServiceLayer.Entities;
using valviRel.UI.ExternalEmail;

namespace valviRel.UI.DesignerViewModels
{
    internal class AssignedConfirmationMockViewModel : AssignedConfirmationViewModel
    {
        public AssignedConfirmationMockViewModel(string assignedTo, string caseReference, PatientThreadPatient patient, string notes) 
            : base(assignedTo, caseReference, patient, notes) { }
    }
}
