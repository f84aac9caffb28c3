/*
 * Async workflow completion: takes a record-write flag and a pre-completion function, and returns
 * a bool.
 */
using System;
using System.Threading.Tasks;

namespace valviRel.UI.MessagePatient
{
    public delegate Task<bool> CompleteWorkflowDelegate(bool willAttemptWriteToRecord, Func<Task<bool>> fnPreCompleteWork);
}
