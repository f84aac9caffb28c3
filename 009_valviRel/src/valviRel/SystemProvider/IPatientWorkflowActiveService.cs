/*
 * Reports whether a patient workflow is active, both as a bool and as a Unit observable.
 */
using Valvirel.Library.Extensions;
using System;

namespace valviRel.SystemProvider
{
    public interface IPatientWorkflowActiveService
    {
        IObservable<Unit> GetObservableIsPatientWorkflowActive();
        bool IsPatientWorkflowActive();
    }
}
