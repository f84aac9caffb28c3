namespace valviRel.SystemProvider.INPS.ApiWrapper
{
    /// <summary>Vision reached through its COM API.</summary>
    public interface IVisionApiPrincipalSystem : IPrincipalSystemApi
    {
    }
}
