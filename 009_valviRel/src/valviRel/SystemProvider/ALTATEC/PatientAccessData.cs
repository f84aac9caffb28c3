/*
 * Pairs an IAltatecInterface with a context label and the action that ends its backing thread.
 * KillThread only runs whatever action the factory supplied, and that action may do nothing.
 */
using System;

namespace valviRel.SystemProvider.ALTATEC
{
    public class PatientAccessData
    {
        private readonly Action _fnKillThread;

        public PatientAccessData(string accessDataContext, IAltatecInterface patientAccess, Action fnKillThread)
        {
            AccessDataContext = accessDataContext;
            PatientAccess = patientAccess;
            _fnKillThread = fnKillThread;
        }

        public string AccessDataContext { get; }
        public IAltatecInterface PatientAccess { get; }

        public void KillThread() => _fnKillThread();
    }
}
