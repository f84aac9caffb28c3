namespace valviRel.SystemProvider.ALTATEC.GPSoC
{
    public interface IAltatecGPSoCLogger : IPrincipalSystemSingleRaiseLogger
    {
        /// <summary>Writes a pipe message at verbose level, the payload as a property.</summary>
        void LogPipeClient(string context, string payload);
    }
}
