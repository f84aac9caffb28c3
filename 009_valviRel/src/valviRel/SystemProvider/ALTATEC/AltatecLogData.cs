/*
 * Packages one ALTATEC call outcome for AltatecSingleRaiseLogger.LogFromAltatecError. The abstract
 * base holds the error text, patient id, state, message type and suspend flag, and the generic
 * subclass adds the raw API payload of any type. The logger reads only the base type and calls
 * GetDisplayAltatecApiData to render the payload, so it never needs to know T.
 */
using valviRel.Domain;
using valviRel.Shared.Patient;
using Valvirel.Library.Extensions;

namespace valviRel.SystemProvider.ALTATEC
{
    /// <summary>
    /// Carries one ALTATEC outcome for logging; State and SuspendLog decide the log level, and the
    /// message text forms part of the single-log key.
    /// </summary>
    public abstract class AltatecLogData
    {
        public abstract string GetDisplayAltatecApiData();

        protected AltatecLogData(
            string altatecErrorMessage,
            AltatecId patientId,
            SystemProviderStateType state,
            MessageType messageType,
            bool suspendLog)
        {
            // A null message is stored as an empty string, so readers of AltatecErrorMessage need
            // no null check.
            AltatecErrorMessage = altatecErrorMessage ?? string.Empty;
            PatientId = patientId;
            State = state;
            MessageType = messageType;
            SuspendLog = suspendLog;
        }

        public string AltatecErrorMessage { get; }
        public AltatecId PatientId { get; }
        public SystemProviderStateType State { get; }
        public MessageType MessageType { get; }
        public bool SuspendLog { get; }
    }

    public class AltatecLogData<T> : AltatecLogData
    {
        public AltatecLogData(
            string altatecErrorMessage,
            AltatecId patientId,
            SystemProviderStateType state,
            MessageType messageType,
            bool suspendLog,
            T altatecApiData) : base(altatecErrorMessage, patientId, state, messageType, suspendLog) =>
            AltatecApiData = altatecApiData;

        public T AltatecApiData { get; }

        /// <summary>
        /// Renders the payload as indented JSON through JSONHelpers.SerializeSimpleIndent, and the
        /// logger places this text after "Error Data:" in its message.
        /// </summary>
        public override string GetDisplayAltatecApiData() =>
            JSONHelpers.SerializeSimpleIndent(AltatecApiData);
    }
}
