namespace valviRel.SystemProvider.ALTATEC
{
    /// <summary>ALTATEC reached through its partner API on this machine.</summary>
    public interface IPartnerApiPrincipleSystem : IPrincipalSystemApi
    {
    }
}
