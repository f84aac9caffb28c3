/*
 * Display categories for questionnaires, with implicit values from 0, so appending keeps existing
 * numbers. Some names also appear in FloreyProductType with other numbers; for example,
 * OrganisationCustom is 13 here and 6 there. Convert between the two enums by name, not by cast.
 */
namespace valviRel.Shared.DTO;

public enum FloreyDisplayCategory
{
    None,
    Standard,
    Lifestyle,
    ValviRelPlus,
    Partnered,
    BehaviourChange,
    Acute,
    Chronic,
    Covid19,
    LifestyleAndDemographic,
    MedicationReviews,
    MentalHealth,
    VitalSigns,
    OrganisationCustom,
    WaitingListValidation,
    General,
    MusculoskeletalHealth,
    MedicationAndReviews,
    SurgicalSpecialties,
    Ophthalmology,
    Paediatrics,
    WomensHealth,
    Dermatology,
    MedicalSubSpecialities,
    Neurological,
    CareOfOlderAdults,
    Cardiology,
    Respiratory,
    ImagingAndProcedures,
    Gastroenterology,
    DiabetesAndEndocrinology,
    Pharmacy,
    CommunitySpecific,
    SexualHealth
}
