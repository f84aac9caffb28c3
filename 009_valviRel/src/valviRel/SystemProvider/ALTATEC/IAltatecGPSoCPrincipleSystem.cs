namespace valviRel.SystemProvider.ALTATEC
{
    /// <summary>ALTATEC reached through the GPSoC transaction service.</summary>
    public interface IAltatecGPSoCPrincipleSystem : IPrincipalSystemApi
    {
    }
}
