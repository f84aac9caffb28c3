namespace valviRel.SystemProvider.SystmOne
{
    /// <summary>SystmOne reached through its client integration API.</summary>
    public interface ISystmOneApiPrincipalSystem : IPrincipalSystemApi
    {
    }
}
