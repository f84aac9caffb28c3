/*
 * Collects medical concept ids as digit strings for telephone invitations, education and advice,
 * DNA entries, QOF quality indicators, messages sent to the patient and declined procedures. Each
 * member is const, so its value is copied into every assembly compiled against it, and a changed
 * id reaches those callers only after they are rebuilt.
 */
namespace valviRel.Shared.MedicalCodes
{
    public static class OtherConceptIds
    {
        public const string AtrialFibrillationMonitoringTelephoneInvitation = "716721000000107";
        public const string CoronaryHeartDiseaseMonitoringFirstLetter = "401250009";
        public const string CoronaryHeartDiseaseMonitoringTelephoneInvite = "248461000000107";
        public const string DNAInfluenzaVaccinationAppointment = "199331000000106";
        public const string DNAMentalHealthAppointment = "401202005";
        public const string DNAPsychologicalTherapy = "763151000000107";
        public const string EpilepsyMonitoringTelephoneInvitation = "248371000000106";
        public const string ForeignTravelEducation = "171071003";
        public const string ImmunisationEducation = "171044003";
        public const string LifestyleAdviceRegardingDiet = "443288003";
        public const string MentalHealthMonitoringTelephoneInvitation = "248551000000108";
        public const string PatientAdvisedAboutWeightManagement = "698471002";
        public const string PatientAdvisedRegardingOTCMedication = "183053008";
        public const string PregnancyDentalAdvice = "171059009";
        public const string ProvisionOfWrittenInformation = "699823003";
        public const string QOFHeartFailureQualityIndicator = "143411000000100";
        public const string QOFHypertensionQualityIndicator = "143421000000106";
        public const string QOFMentalHealthQualityIndicator = "143431000000108";
        public const string QOFRheumatoidArthritisQualityIndicator = "143441000000104";
        public const string QOFSmokingQualityIndicator = "143461000000103";
        /// <summary>
        /// This id has 16 digits (1108731000000100), well past Int32's maximum of 2,147,483,647, so
        /// parsing it as an int would overflow; kept as a string, it needs no numeric conversion.
        /// </summary>
        public const string ReferralToOnlineDiabetesStructuredEducationProgramme = "1108731000000100";
        public const string SMSSentToPatient = "279991000000102";
        public const string EmailSentToPatient = "401271004";
        public const string PatientMobileTelephoneNumber = "184103008"; // Mobile telephone number (finding)
        public const string ProstateCancerAdvice = "698470001";
        public const string BloodPressureProcedureDeclined = "413123006";
        public const string EdoxabanDeclined = "1443911000000106";
    }
}
