/*
 * Builds stub patient records for designer view models. StubPatientInfo is expression-bodied, so
 * every read creates a new PatientInfo with a fixed display name. StubPatientInfoWithName puts any
 * full name a caller passes onto an otherwise identical record.
 */
using System;
using valviRel.ServiceLayer.Entities;
using valviRel.Shared.MedicalRecord;
using valviRel.Shared.Patient;

namespace valviRel.UI.DesignerViewModels
{
    public static class Shared
    {
        public static PatientInfo StubPatientInfo =>
            StubPatientInfoWithName("PATIENT, Test (Mr)");

        public static PatientInfo StubPatientInfoWithName(string fullName)
        {
            return new PatientInfo(
                new PatientIdentity(new NhsNumber("123456789")),
                "Mr",
                "Barry",
                "Patient",
                fullName,
                "Test",
                Gender.Male,
                DateOfBirthData.From(new DateTime(1991, 5, 1)),
                "13, Hover Lane, London");
        }
    }
}
