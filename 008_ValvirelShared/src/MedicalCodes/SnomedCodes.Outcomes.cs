namespace valviRel.Shared.MedicalCodes
{
    /// <summary>
    /// The SNOMED CT concepts that <see cref="PatientOutcomeCodes"/> maps conversation outcomes to.
    /// The first commit holds no table for them: each was chosen from SNOMED CT by the name the code gives it.
    /// </summary>
    public static partial class SnomedCodes
    {
        public static class Procedure
        {
            public const string HomeVisit = "439708006"; // Home visit (procedure)
            public const string Referral = "3457005"; // Patient referral (procedure)
        }

        public static class Finding
        {
            public const string GivenAdvice = "1052951000000105"; // Information and advice given
            public const string Signposted = "306206005"; // Referral to service (procedure)
        }

        public static class Event
        {
            public const string Prescription = "33633005"; // Prescription of drug (procedure)
            public const string AdminMessage = "14734007"; // Administrative procedure (procedure)
        }

        public static class AdministrativeStatus
        {
            public const string OtherDescription = "74964007"; // Other (qualifier value)
        }
    }

    public static class SNOMEDCodeNames
    {
        public const string FaceToFaceConsultation = "325861000000105"; // Face to face consultation encounter type (record artifact)
    }
}
