/*
 * Holds a fixed set of role names as public string constants and uses them as an allowlist.
 * SanitisePii returns a role string only when it exactly equals one of those constant values, and
 * returns null otherwise. The allowlist is not written out by hand: on first use it is built by
 * reflection over this class's own constants, so the constants and the check share one source.
 * Matching is ordinal and case-sensitive, so callers must supply the role text exactly as spelled
 * here.
 */
using System;
using System.Collections.Immutable;

namespace Valvirel.Library.Extensions.Analytics;

/// <summary>
/// The class is static, so it serves both as the catalogue of constants and as the host of the
/// string extension method. The lazy list asks the reflection helper for this type's public const
/// string fields, so adding a constant here also widens what SanitisePii accepts.
/// </summary>
public static class MedicalRecordRoles
{
    /// <summary>
    /// Each value is a verbatim literal, copied exactly with its slashes, hyphens and spacing.
    /// Because comparison is exact, changing any character here changes which input strings survive
    /// sanitising.
    /// </summary>
    public const string AdminClinicalSupportAccessRole = @"Admin/Clinical Support Access Role";
    public const string Administrator = @"Administrator";
    public const string AdvancedPractitioner = @"Advanced Practitioner";
    public const string Adviser = @"Adviser";
    public const string Analyst = @"Analyst";
    public const string AppointmentsClerk = @"Appointments Clerk";
    public const string AssistantGp = @"Assistant GP";
    public const string AssistantPractitioner = @"Assistant Practitioner";
    public const string AssistantPsychologist = @"Assistant Psychologist";
    public const string AssociatePractitioner = @"Associate Practitioner";
    public const string AssociatePractitionerGeneralPractitioner = @"Associate Practitioner - General Practitioner";
    public const string AssociatePractitionerNurse = @"Associate Practitioner - Nurse";
    public const string AssociateSpecialist = @"Associate Specialist";
    public const string AuditManager = @"Audit Manager";
    public const string CaldicottGuardian = @"Caldicott Guardian";
    public const string CallOperator = @"Call Operator";
    public const string CareCoordinators = @"Care Co-ordinators";
    public const string ChildProtectionWorker = @"Child Protection worker";
    public const string ChiropodistPodiatrist = @"Chiropodist/Podiatrist";
    public const string ChiropodistPodiatristSpecialistPractitioner = @"Chiropodist/Podiatrist Specialist Practitioner";
    public const string ClericalAccessRole = @"Clerical Access Role";
    public const string ClericalManagerAccessRole = @"Clerical Manager Access Role";
    public const string ClericalWorker = @"Clerical Worker";
    public const string ClinicalApplicationAdministrator = @"Clinical Application Administrator";
    public const string ClinicalAssistant = @"Clinical Assistant";
    public const string ClinicalCoder = @"Clinical Coder";
    public const string ClinicalCoderAccessRole = @"Clinical Coder Access Role";
    public const string ClinicalDirectorMedical = @"Clinical Director - Medical";
    public const string ClinicalPharmacists = @"Clinical Pharmacists";
    public const string ClinicalPractitionerAccessRole = @"Clinical Practitioner Access Role";
    public const string ClinicalPsychologist = @"Clinical Psychologist";
    public const string ClinicalTeamManager = @"Clinical Team Manager";
    public const string CommunityAdministrator = @"Community Administrator";
    public const string CommunityMentalHealthNurse = @"Community Mental Health Nurse";
    public const string CommunityNurse = @"Community Nurse";
    public const string CommunityPractitioner = @"Community Practitioner";
    public const string CommunityTeamManager = @"Community Team Manager";
    public const string Consultant = @"Consultant";
    public const string Counsellor = @"Counsellor";
    public const string DesktopSupportAdministrator = @"Desktop Support Administrator";
    public const string DesktopSupportTechnician = @"Desktop Support Technician";
    public const string Dietitian = @"Dietitian";
    public const string DietitianSpecialistPractitioner = @"Dietitian Specialist Practitioner";
    public const string Dispenser = @"Dispenser";
    public const string Doctor = @"Doctor";
    public const string EnrolledNurse = @"Enrolled Nurse";
    public const string FinanceDirector = @"Finance Director";
    public const string GeneralMedicalPractitioner = @"General Medical Practitioner";
    public const string GpLocum = @"GP Locum";
    public const string GpRegistrar = @"GP Registrar";
    public const string GpTrainee = @"GP Trainee";
    public const string HealthCareSupportWorker = @"Health Care Support Worker";
    public const string HealthProfessionalAccessRole = @"Health Professional Access Role";
    public const string HealthRecordsAdministrator = @"Health Records Administrator";
    public const string HealthRecordsClerk = @"Health Records Clerk";
    public const string HealthRecordsManagerAccessRole = @"Health Records Manager Access Role";
    public const string HealthcareAssistant = @"Healthcare Assistant";
    public const string HealthcareStudentAccessRole = @"Healthcare Student Access Role";
    public const string HelpdeskAdministrator = @"Helpdesk Administrator";
    public const string HelperAssistant = @"Helper/Assistant";
    public const string HouseOfficerPostRegistration = @"House Officer - Post Registration";
    public const string InformationOfficer = @"Information Officer";
    public const string InformationOfficerAccessRole = @"Information Officer Access Role";
    public const string LocumGp = @"Locum GP";
    public const string Manager = @"Manager";
    public const string MedicalDirector = @"Medical Director";
    public const string MedicalRecordsClerk = @"Medical Records Clerk";
    public const string MedicalRecordsManager = @"Medical Records Manager";
    public const string MedicalSecretary = @"Medical Secretary";
    public const string MedicalSecretaryAccessRole = @"Medical Secretary Access Role";
    public const string MedicalStudent = @"Medical Student";
    public const string MedicalTechnicalOfficer = @"Medical Technical Officer";
    public const string MedicalTechnicalOfficerPharmacy = @"Medical Technical Officer - Pharmacy";
    public const string Midwife = @"Midwife";
    public const string MidwifeAccessRole = @"Midwife Access Role";
    public const string ModernMatron = @"Modern Matron";
    public const string MultiTherapist = @"Multi Therapist";
    public const string NetworkAdministrator = @"Network Administrator";
    public const string NurseAccessRole = @"Nurse Access Role";
    public const string NurseConsultant = @"Nurse Consultant";
    public const string NurseManager = @"Nurse Manager";
    public const string NurseryNurse = @"Nursery Nurse";
    public const string OccupationalTherapist = @"Occupational Therapist";
    public const string Officer = @"Officer";
    public const string OtherCommunityHealthService = @"Other Community Health Service";
    /// <summary>
    /// This differs from OtherCommunityHealthService only by the single quotes around Other. Both
    /// spellings are kept as separate accepted values, so input with or without the quotes passes.
    /// </summary>
    public const string OtherCommunityHealthService2 = @"'Other' Community Health Service";
    public const string OtherCommunityHealthServiceAdminClerk = @"Other Community Health Service - Admin Clerk";
    public const string OtherCommunityHealthServiceSocialCareWorker = @"Other Community Health Service - Social Care Worker";
    public const string OtherHealthCareProfessionals = @"Other Health Care Professionals";
    public const string Paramedic = @"Paramedic";
    public const string ParamedicAdvancedPractitioner = @"Paramedic Advanced Practitioner";
    public const string ParamedicConsultant = @"Paramedic Consultant";
    public const string ParamedicSpecialistPractitioner = @"Paramedic Specialist Practitioner";
    public const string PatientWelfareOfficer = @"Patient Welfare Officer";
    public const string Pharmacist = @"Pharmacist";
    public const string Phlebotomist = @"Phlebotomist";
    public const string PhysicianAssistant = @"Physician Assistant";
    public const string Physiotherapist = @"Physiotherapist";
    public const string PhysiotherapistAdvancedPractitioner = @"Physiotherapist Advanced Practitioner";
    public const string PhysiotherapistConsultant = @"Physiotherapist Consultant";
    public const string PhysiotherapistManager = @"Physiotherapist Manager";
    public const string PhysiotherapistSpecialistPractitioner = @"Physiotherapist Specialist Practitioner";
    public const string Practitioner = @"Practitioner";
    public const string PreregPharmacist = @"Pre-reg Pharmacist";
    public const string Psychiatrist = @"Psychiatrist";
    public const string Radiologist = @"Radiologist";
    public const string Receptionist = @"Receptionist";
    public const string ReceptionistAccessRole = @"Receptionist Access Role";
    public const string Researcher = @"Researcher";
    public const string SalariedGeneralPractitioner = @"Salaried General Practitioner";
    public const string Secretary = @"Secretary";
    public const string SeniorAdministrator = @"Senior Administrator";
    public const string SeniorManager = @"Senior Manager";
    public const string SessionalGp = @"Sessional GP";
    public const string SisterChargeNurse = @"Sister/Charge Nurse";
    public const string SocialCareSupportWorker = @"Social Care Support Worker";
    public const string SocialPrescribingLinkWorkers = @"Social Prescribing Link Workers";
    public const string SocialWorker = @"Social Worker";
    public const string SocialWorkerAccessRole = @"Social Worker Access Role";
    public const string SpecialistNursePractitioner = @"Specialist Nurse Practitioner";
    public const string SpecialistPractitioner = @"Specialist Practitioner";
    public const string SpecialistRegistrar = @"Specialist Registrar";
    /// <summary>
    /// The ampersand is part of the value, so input that spells out "and" does not match and is
    /// mapped to null.
    /// </summary>
    public const string SpeechLanguageTherapist = @"Speech & Language Therapist";
    public const string SpeechLanguageTherapistSpecialistPractitioner = @"Speech & Language Therapist Specialist Practitioner";
    public const string StaffGrade = @"Staff Grade";
    public const string StaffNurse = @"Staff Nurse";
    public const string StudentPhysiotherapist = @"Student Physiotherapist";
    public const string StudentPracticeNurse = @"Student Practice Nurse";
    public const string SystemAdministrator = @"System Administrator";
    public const string SystemWorker = @"System Worker";
    public const string SystemsSupportAccessRole = @"Systems Support Access Role";
    public const string SystmOneAdministrator = @"SystmOne Administrator";
    public const string TechnicianAdditionalClinicalServices = @"Technician - Additional Clinical Services";
    public const string TechnicianAdminClerical = @"Technician - Admin & Clerical";
    public const string TechnicianPst = @"Technician - PS&T";
    public const string Therapist = @"Therapist";
    public const string TraineePractitioner = @"Trainee Practitioner";
    public const string TrustGradeDoctorShoLevel = @"Trust Grade Doctor - SHO level";
    /// <summary>
    /// Unknown is itself an accepted value, so the string "Unknown" passes through unchanged rather
    /// than becoming null.
    /// </summary>
    public const string Unknown = @"Unknown";

    /// <summary>
    /// The list is built once, on the first read of Value. It asks the reflection helper for this
    /// class's public const fields of type string and keeps the second item of each result as the
    /// role text. Lazy&lt;T&gt; built with only a factory runs that factory under a lock, so
    /// concurrent first callers share one list. Because the list is produced from the constants
    /// rather than typed separately, the two cannot drift apart.
    /// </summary>
    private static readonly Lazy<ImmutableArray<string>> _allowedRoles = new(() => ReflectionHelper
        .GetPublicConstFieldsOfType<string>(typeof(MedicalRecordRoles))
        .ToImmutableArray(x => x.Item2)
    );

    /// <summary>
    /// This extension on string returns the caller's own string when it is an allowed role and null
    /// otherwise, so only known role text is passed on. For example, "Nurse Manager" comes back
    /// unchanged, while "nurse manager" or "Nurse Manager " with a trailing space both yield null.
    /// </summary>
    public static string? SanitisePii(this string role)
    {
        // When IsNullOrEmpty reports true, the method returns null at once without touching the
        // lazy list. Such input therefore never triggers the reflection that builds it.
        if(!role.IsNullOrEmpty())
        {
            // ImmutableArray.Contains uses the default string equality, which is ordinal and
            // case-sensitive, and scans the list linearly. On a match the input instance is
            // returned, which is equal in value to the matching constant.
            return _allowedRoles.Value.Contains(role) ? role : null;
        }
        return null;
    }
}
