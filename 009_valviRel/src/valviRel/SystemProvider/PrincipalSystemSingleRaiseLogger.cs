/*
 * Logs principal-system messages so that each distinct message is written once at a configured
 * level, with an optional verbose copy on every call. Subclasses supply the current instance
 * count, which is prepended to every write through the {instanceCount} placeholder in the prefix.
 * The extension methods format API-call results into templates and route them through LogOnce.
 */
using valviRel.Domain;
using Valvirel.Library.Extensions;
using Serilog;
using Serilog.Events;
using System;
using System.Linq;

namespace valviRel.SystemProvider
{
    public abstract class PrincipalSystemSingleRaiseLogger
    {
        protected PrincipalSystemSingleRaiseLogger(IReadAppSettings appSettings, string versionedLogPrefix, LogEventLevel singleRaiseLogLevel)
        {
            _appSettings = appSettings;
            _logPrefix = versionedLogPrefix + " - Instances: {instanceCount}";
            _singleRaiseLogLevel = singleRaiseLogLevel;
        }

        /// <summary>
        /// The once-only key is built from the template and the parameters only, never the instance
        /// count. For example, LogOnce("Call {x}", 5) made twice yields the key ["Call {x}", "5"]
        /// both times, so the second call writes only the verbose copy.
        /// </summary>
        public void LogOnce(string template, params object[] parameters) => _SingleLog(() => _CreateKey(new[] { template }, parameters), logLevel => Log.Write(logLevel, _logPrefix + " : " + template, _WithInstanceCount(parameters)));
        /// <summary>
        /// The exception's type and message join the key, so a different exception under the same
        /// template logs again. A null exception contributes nulls, which WhereNotNull removes.
        /// </summary>
        public void LogOnce(Exception ex, string template, params object[] parameters) => _SingleLog(() => _CreateKey(new[] { template, ex?.GetType().ToString(), ex?.Message }, parameters), logLevel => Log.Write(logLevel, ex, _logPrefix + " : " + template, _WithInstanceCount(parameters)));

        private readonly IReadAppSettings _appSettings;
        private readonly string _logPrefix;
        private readonly LogEventLevel _singleRaiseLogLevel;
        private readonly KeyedSingleAction<CollectionKey<string>> _singleAction = new KeyedSingleAction<CollectionKey<string>>();
        protected abstract int _GetPrincipalSystemInstanceCount();
        private object[] _WithInstanceCount(object[] parameters) => new object[] { _GetPrincipalSystemInstanceCount() }.Concat(parameters).ToArray();

        private void _SingleLog(Func<CollectionKey<string>> fnCreateKey, Action<LogEventLevel> fnLog)
        {
            // With verbose logging enabled, every call is written, whether or not it was already
            // logged once.
            if (_appSettings.LogVerbose)
            {
                fnLog(LogEventLevel.Verbose);
            }

            // A single-raise level of Verbose or below turns off the once-per-key write entirely.
            if (_singleRaiseLogLevel > LogEventLevel.Verbose)
            {
                _singleAction.Perform(fnCreateKey(), () => fnLog(_singleRaiseLogLevel));
            }
        }

        private static CollectionKey<string> _CreateKey(string[] initialKeys, params object[] parameters) => CollectionKey.Create(
            initialKeys.Concat(parameters.Select(x => x?.ToString() ?? string.Empty)).WhereNotNull());
    }

    public static class PrincipalSystemSingleRaiseLoggerExtensions
    {
        /// <summary>
        /// The details object bundles StateType and MessageType into a single template argument.
        /// </summary>
        public static void LogApiCall<T>(this IPrincipalSystemSingleRaiseLogger logger, string methodName, SystemProviderResult<T> result) => _LogOnceAndVerbose(logger, "{method} {success} {error} {details} {type}", methodName, result.Success, result.Error, new { result.StateType, result.MessageType }, typeof(T).Name);
        public static void LogApiCall<T>(this IPrincipalSystemSingleRaiseLogger logger, string methodName, T result) where T : Result => _LogOnceAndVerbose(logger, "{method} {success} {error} {type}", methodName, result.Success, result.Error, typeof(T).Name);

        private static void _LogOnceAndVerbose(IPrincipalSystemSingleRaiseLogger logger, string template, params object[] parameters)
        {
            // This verbose write has no prefix and no instance count, and it is issued on every
            // call, separate from the once-only write.
            Log.Verbose(template, parameters);
            logger.LogOnce(template, parameters);
        }
    }
}
