/*
 * Builds a sample patient from the shared stub info and keys it with a new random Guid, so each
 * call gives a distinct key.
 */
using valviRel.ServiceLayer.Entities;
using System;

namespace valviRel.UI.DesignerViewModels
{
    public static class PatientThreadMockHelpers
    {
        public static PatientThreadPatient CreateMockPatientThreadPatient()
        {
            var p = Shared.StubPatientInfo;
            return PatientThreadPatient.Create(PatientKey.Create(p.PatientIdentity, Guid.NewGuid().ToString()), p);
        }
    }
}
