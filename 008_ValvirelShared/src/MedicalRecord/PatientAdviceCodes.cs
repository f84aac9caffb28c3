using System.Collections.Immutable;
using valviRel.Shared.MedicalCodes;

namespace valviRel.Shared.MedicalRecord
{
    /// <summary>
    /// The codes written with patient advice: the mobile number used, and the SMS or e-mail sent.
    /// </summary>
    public static class PatientAdviceCodes
    {
        public static MedicalCode MobilePhoneSnomed { get; } =
            new MedicalCode(OtherConceptIds.PatientMobileTelephoneNumber, Scheme.SNOMED, "Mobile telephone number");

        public static MedicalCode SmsSentToPatientSnomed { get; } =
            new MedicalCode(OtherConceptIds.SMSSentToPatient, Scheme.SNOMED, "SMS text message sent to patient");

        public static MedicalCode EmailSenttoPatientSnomed { get; } =
            new MedicalCode(OtherConceptIds.EmailSentToPatient, Scheme.SNOMED, "Email sent to patient");

        public static ImmutableArray<MedicalCode> All { get; } =
            ImmutableArray.Create(MobilePhoneSnomed, SmsSentToPatientSnomed, EmailSenttoPatientSnomed);
    }
}
