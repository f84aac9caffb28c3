/*
 * Enumerates content editing commands for items, details and entities, with explicit numbers from
 * zero to nineteen. None is zero and the default, and each later member has its own fixed number.
 */
namespace Valvirel.Desktop.PublicDto
{
    public enum ContentCommandType
    {
        None = 0,
        CreateItem = 1,
        DeleteItem = 2,
        UpdateTitle = 3,
        UpdateVisible = 4,
        UpdateSearchTerms = 5,
        SetParentReasonData = 6,

        [System.Obsolete("No longer support for command - ESSENTIAL this is kept in order so persisted enum int values stable!")]
        SetDecisionSupportData = 7,

        CreateDetail = 8,
        DeleteDetail = 9,
        UpdateDetailTitle = 10,
        UpdateDetailBody = 11,
        SetEntityMappings = 12,
        CreateEntityDetail = 13,
        DeleteEntityDetail = 14,
        UpdateCommentEntityDetail = 15,
        CreateEntity = 16,
        DeleteEntity = 17,
        UpdateEntityName = 18,
        UpdateEntityType = 19,
    }
}
