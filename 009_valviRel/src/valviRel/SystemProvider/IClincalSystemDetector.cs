/*
 * Finds running clinical system processes and whether the current user is logged in.
 * DetectSystemOnMachine returns both flags together with the instances in one tuple, and
 * RestartProcess is asynchronous.
 */
using valviRel.Domain;
using Valvirel.Library.Extensions;
using System;
using System.Threading.Tasks;

namespace valviRel.SystemProvider
{
    public interface IClincalSystemDetector
    {
        bool IsSystemOpenAndLoggedInCurrentUser();
        IPrincipalSystemInstances GetProcessInstances();
        DateTime? GetProcessInstanceOpenTime();
        (bool detectedAnyInstances, bool detectedInstancesForCurrentUser, IPrincipalSystemInstances instances) DetectSystemOnMachine();
        Task<Result> RestartProcess();
    }
}
