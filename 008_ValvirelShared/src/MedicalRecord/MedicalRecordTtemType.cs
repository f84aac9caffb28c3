/*
 * Kind of a record item, read through IMedicalRecordItem.ItemType; None is zero, so it is the
 * default for unset items.
 */
namespace valviRel.Shared.MedicalRecord
{
    public enum MedicalRecordTtemType
    {
        None,
        Allergy,
        FamilyHistory,
        Immunisation,
        Investigation,
        InvestigationItem,
        Issue,
        Medication,
        Problem,
        Event
    }
}
