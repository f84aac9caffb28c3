using Valvirel.Library.Extensions;

namespace valviRel.SystemProvider
{
    /// <summary>
    /// Please use this solely for logging once. 
    /// - All calls to the logger are ignored if the log has occured previously
    /// </summary>
    public interface IPrincipalSystemSingleRaiseLogger
    {
        /// <summary>
        /// Later calls with a template already logged are ignored.
        /// </summary>
        void LogOnce(string template, params object[] parameters);
        void LogOnce(System.Exception ex, string template, params object[] parameters);
    }
}
