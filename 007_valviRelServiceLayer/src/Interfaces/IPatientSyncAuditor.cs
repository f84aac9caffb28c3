/*
 * Declares an auditor for patient sync events, with WithWorkflowId returning an IDisposable scope.
 */
using System;

namespace valviRel.ServiceLayer.Interfaces
{
    public interface IPatientSyncAuditor
    {
        IDisposable WithWorkflowId();

        /// <summary>
        /// Success is a bool, and errorMessage is passed beside it as a plain string.
        /// </summary>
        void SendPatientSyncAuditEvent(
            string principalSystemName,
            string nationalCode,
            string userDisplayName,
            string userIdentifier,
            string eventType,
            bool isSuccess,
            string errorMessage);
    }
}
