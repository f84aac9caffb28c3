/*
 * Two cancel scopes; All is 0, so an unset value means All.
 */
namespace valviRel.Shared.DTO;

public enum CancelMessagesType
{
    All,
    FromPractice
}
