/*
 * Kinds of item within a consultation, from problems and history through medications and
 * procedures; None is zero, so an unset value reads as None.
 */
namespace valviRel.Shared.MedicalRecord
{
    public enum ConsultationItemType
    {
        None,
        Problem,
        History,
        Examination,
        Comment,
        Additional,
        FamilyHistory,
        Allergy,
        Result,
        Document,
        Social,
        TestRequest,
        FollowUp,
        Medication,
        Procedure
    }
}
