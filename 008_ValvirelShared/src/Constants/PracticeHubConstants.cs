/*
 * Two literal key strings matching their constant names; renaming a constant leaves its key text
 * unchanged.
 */
namespace valviRel.Shared.Constants;

public static class PracticeHubConstants
{
    public const string IsReconnectKey = "IsReconnect";

    public const string OrganisationId = "OrganisationId";
}
