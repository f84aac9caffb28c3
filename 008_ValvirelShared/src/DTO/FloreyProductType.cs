/*
 * Product kinds, with None at 0; names shared with FloreyDisplayCategory do not share numbers.
 */
namespace valviRel.Shared.DTO;

public enum FloreyProductType
{
    None,
    Standard,
    Paywall,
    ValviRelPlus,
    Partnered,
    BehaviourChange,
    OrganisationCustom,
    WaitingListValidation,
    RenbetiaQuestionnaires
}
