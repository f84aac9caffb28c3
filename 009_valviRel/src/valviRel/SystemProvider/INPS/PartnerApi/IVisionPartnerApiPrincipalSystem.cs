namespace valviRel.SystemProvider.INPS.PartnerApi
{
    /// <summary>Vision reached through its partner API.</summary>
    public interface IVisionPartnerApiPrincipalSystem : IPrincipalSystemApi
    {
    }
}
