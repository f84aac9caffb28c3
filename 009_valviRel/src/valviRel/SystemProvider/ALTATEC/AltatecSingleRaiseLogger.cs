/*
 * Filters and de-duplicates Serilog writes about ALTATEC problems. Every public entry point ends
 * in _PerformSingleActionLog, which checks that the AltatecWeb process is running for the user and
 * then passes the write to a KeyedSingleAction under a key of level, template and caller key.
 * LogAltatecException turns an exception into an error result and logs it unless it is an expected
 * start-up connection failure. LogFromAltatecError maps a log data object's State and SuspendLog
 * to a level and skips Valid outcomes. The key store in _singleAction is the only state kept
 * between calls.
 */
using System;
using System.Collections.Immutable;
using System.Linq;
using valviRel.Domain;
using Serilog;
using Serilog.Events;
using Serilog.Core;
using valviRel.Shared.Patient;
using Valvirel.Library.Extensions;

namespace valviRel.SystemProvider.ALTATEC
{
    /// <summary>
    /// Writes each distinct problem once, keyed on level, template and caller key, and writes
    /// nothing while AltatecWeb is not running for the user.
    /// </summary>
    public class AltatecSingleRaiseLogger
    {
        /// <summary>
        /// The same process name is used for the running check before any write and for reading
        /// window titles into the log text.
        /// </summary>
        private const string _altatecProcessName = "AltatecWeb";

        private readonly ISystemCalls _systemCalls;
        /// <summary>
        /// Keys include the level and the template, so the same caller key logged once as a warning
        /// and once as an error forms two different keys.
        /// </summary>
        private readonly KeyedSingleAction<TupleEquatable<LogEventLevel, string, string>> _singleAction =
            new KeyedSingleAction<TupleEquatable<LogEventLevel, string, string>>();

        public AltatecSingleRaiseLogger(ISystemCalls systemCalls) => _systemCalls = systemCalls;

        /// <summary>
        /// Marks messageTemplate as a Serilog message template, so template analysers can check the
        /// parameters against it.
        /// </summary>
        [MessageTemplateFormatMethod("messageTemplate")]
        public void LogError(string singleInstanceKey, Exception exception, string messageTemplate, params object[] messageParameters) =>
            _PerformSingleActionLog(singleInstanceKey, LogEventLevel.Error, exception, messageTemplate, messageParameters);

        [MessageTemplateFormatMethod("messageTemplate")]
        public void LogWarning(string singleInstanceKey, string messageTemplate, params object[] messageParameters) =>
            _PerformSingleActionLog(singleInstanceKey, LogEventLevel.Warning, null, messageTemplate, messageParameters);

        [MessageTemplateFormatMethod("messageTemplate")]
        public void LogVerbose(string singleInstanceKey, Exception exception, string messageTemplate, params object[] messageParameters) =>
            _PerformSingleActionLog(singleInstanceKey, LogEventLevel.Verbose, exception, messageTemplate, messageParameters);

        /// <summary>
        /// Returns an error result built from the classified exception whether or not anything is
        /// logged; for a null exception that result has an empty user error and
        /// MessageType.ALTATECError.
        /// </summary>
        public SystemProviderResult<T> LogAltatecException<T>(Exception exception, string context, string patientAccess)
        {
            (var isSuppressedError,
                string userError,
                MessageType messageType,
                var errorDetail,
                LogEventLevel level) = _ConvertExceptionToErrorAndHelperText(exception, context);

            // Suppressed errors, such as a refused connection during GetOrganisation or GetUser,
            // skip logging but still reach the error result below.
            if (!isSuppressedError)
            {
                const string template =
                    "Altatec action exception Context: {context}\n" +
                    "Access Method: {patientAccess}\n" +
                    "UserError: {userError}\n" +
                    "MessageType: {messageType}\n" +
                    "ALTATECError: {altatecError}";

                var messageArgs = new object[]
                {
                    context,
                    patientAccess,
                    userError,
                    messageType,
                    errorDetail
                };

                // Exception.ToString includes the type, the message and the stack trace, so only a
                // repeat of the same exception text thrown from the same place shares a key.
                var singletonKey = exception.ToString();

                _PerformSingleActionLog(singletonKey, level, exception, template, messageArgs);
            }

            return SystemProviderResult.Error<T>(userError, messageType);
        }

        public void LogFromAltatecError(AltatecLogData logData, string context, string patientAccess)
        {
            // Example: Error with SuspendLog set gives Verbose, Warning without it gives Warning,
            // and Valid without it gives null.
            var logLevel = _CombineToLogLevelEquivalent(logData);

            // A null level means a Valid outcome without SuspendLog, which is not logged and reads
            // neither window titles nor the key store.
            if (logLevel == null)
                return;

            // The log shows HashIntegerId's result for SystemId rather than SystemId itself, and a
            // missing patient id is logged as null.
            var patientHash = logData.PatientId == null
                ? null
                : HashingHelpers.HashIntegerId(logData.PatientId.SystemId);

            // Both the window count and the comma-joined titles in the message come from this one
            // array.
            var windowTitles = _systemCalls.GetWindowTitlesForUserProcessSafe(_altatecProcessName);

            // State, ALTATEC message and context together form the key, so one error in one action
            // logs once however many patients hit it.
            var singleInstanceKey = $"{logData.State} {logData.AltatecErrorMessage} {context}";

            const string template =
                "Altatec action {context}\n" +
                "Access Method: {patientAccess}\n" +
                "UserMessageType: {logDataType}\n" +
                "PatientId: {patientHash}\n" +
                "ALTATEC Error: {logDataErrorMessage}\n" +
                "ALTATEC Instances: {windowTitlesCount}\n" +
                "ALTATEC Window Titles: {windowTitlesDisplay}\n" +
                "Error Data:\n{altatecApiDataDisplay}";

            var messageArgs = new object[]
            {
                context,
                patientAccess,
                logData.MessageType,
                patientHash,
                logData.AltatecErrorMessage,
                windowTitles.Length,
                windowTitles.ToCommaSeperated(),
                logData.GetDisplayAltatecApiData()
            };

            _PerformSingleActionLog(singleInstanceKey, logLevel.Value, null, template, messageArgs);
        }

        private static LogEventLevel? _CombineToLogLevelEquivalent(AltatecLogData logData)
        {
            // SuspendLog is checked before State and overrides it, so even a Valid outcome is
            // logged at Verbose when SuspendLog is set.
            if (logData.SuspendLog)
                return LogEventLevel.Verbose;

            switch (logData.State)
            {
                case SystemProviderStateType.Valid:
                    return null;
                case SystemProviderStateType.Warning:
                    return LogEventLevel.Warning;
                case SystemProviderStateType.Error:
                    return LogEventLevel.Error;
                default:
                    // Any state other than Valid, Warning or Error throws instead of choosing a
                    // level.
                    throw new ArgumentOutOfRangeException();
            }
        }

        /// <summary>
        /// Classifies an exception by searching its ToString text, checking in order: null, refused
        /// connection, force-closed connection, a COM QueryInterface failure on an
        /// InvalidCastException, and finally a catch-all. The first match decides the result.
        /// </summary>
        private (
            bool isSuppressedError,
            string UserError,
            MessageType MessageType,
            string errorDetail,
            LogEventLevel level) _ConvertExceptionToErrorAndHelperText(Exception exception, string context)
        {
            // This suppressed result is used for a null exception and for the two connection
            // failures in GetOrganisation or GetUser; its empty texts leave the caller's error
            // result without a user message.
            var @default = (isSuppressedError: true,
                UserError: "",
                MessageType: MessageType.ALTATECError,
                errorDetail: "",
                LogEventLevel.Error);

            if (exception == null)
            {
                return @default;
            }

            // These two contexts run as ALTATEC starts up, when connection failures are expected.
            var isGetContext = new[] {"GetOrganisation", "GetUser"}.Contains(context);
            var userError = "Cannot connect to ALTATEC, please restart ALTATEC";

            var errorText = exception.ToString();

            if (errorText.Contains("No connection could be made because the target machine actively refused it"))
            {
                // Example: context "GetUser" with a refused connection returns the suppressed
                // default, so nothing is logged and the user error is empty; any other context
                // gets ALTATECErrorNoResponse at Error level.
                if (isGetContext)
                    return @default;

                return (
                    isSuppressedError: false,
                    UserError: userError,
                    MessageType: MessageType.ALTATECErrorNoResponse,
                    errorDetail: errorText,
                    LogEventLevel.Error);
            }

            if (errorText.Contains("Unable to read data from the transport connection: An existing connection was forcibly closed by the remote host"))
            {
                if (isGetContext)
                    return @default;

                return (
                    isSuppressedError: false,
                    UserError: userError,
                    MessageType: MessageType.ALTATECErrorConnectionForceClosed,
                    errorDetail: errorText,
                    LogEventLevel.Error);
            }

            // The exception type and the text must both match; an InvalidCastException without
            // this text falls through to the generic error. This case logs at Verbose rather than
            // Error.
            if (exception is InvalidCastException && errorText.Contains("This operation failed because the QueryInterface call on the COM component"))
            {
                return (
                    isSuppressedError: false,
                    UserError: "ALTATEC is missing EM_PACC COM dll",
                    MessageType: MessageType.ALTATECDllError,
                    errorDetail: errorText,
                    LogEventLevel.Verbose);
            }

            // Anything not matched above, including every other exception type, becomes a logged
            // generic error with the full exception text as detail.
            return (
                isSuppressedError: false,
                UserError: "Encountered ALTATEC Error",
                MessageType: MessageType.ALTATECError,
                errorDetail: errorText,
                level: LogEventLevel.Error);
        }

        private void _PerformSingleActionLog(
            string singleInstanceKey,
            LogEventLevel level,
            Exception exception,
            string messageTemplate,
            params object[] messageParameters)
        {
            // Nothing is logged, and no key is used up, while ALTATEC is not running, so the first
            // error after ALTATEC starts still gets logged.
            if (!_systemCalls.IsProcessRunningForUserSafe(_altatecProcessName, $"Is ALTATEC Running for user"))
            {
                return;
            }
            
            // The key holds the template, not the rendered text, so different parameter values
            // under one template and caller key do not form a new key.
            var key = TupleEquatable.Create(level, messageTemplate, singleInstanceKey);
            _singleAction.Perform(
                key,
                () => Log.Write(
                    level,
                    exception,
                    messageTemplate,
                    messageParameters));
        }
    }
}
