/*
 * Four system-name strings, each produced by nameof, so renaming a constant changes its value.
 */
namespace valviRel.Shared.Constants.ClientAuditTypes;

public static class PrincipalSystemNames
{
    public const string AltatecWeb = nameof(AltatecWeb);
    public const string SystmOne = nameof(SystmOne);
    public const string Vision = nameof(Vision);
    public const string AltatecWebPartnerApi = nameof(AltatecWebPartnerApi);
}
