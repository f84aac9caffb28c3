namespace valviRel.SystemProvider.INPS.ApiWrapper
{
    public interface IVisionLogger : IPrincipalSystemSingleRaiseLogger
    {
    }
}
