/*
 * Ties a session's workflow state to its command stack and an edit-block counter. The command
 * stack is built from this model, so its snapshots pass through ApplyStateData and
 * CaptureStateData here, which forward to WorkflowState. Open edit blockers raise the counter, and
 * editing is allowed only while it is zero.
 */
using System;
using Valvirel.Library.Extensions;
using System.Reactive.Linq;

namespace valviRel.Domain
{
    public class WorkflowModel : IWorkflowModel
    {
        private readonly LatestValueObservable<int> _canEditSessionData;

        public WorkflowModel(ISessionKey sessionKey, IWorkflowState workflowState,
            Func<IWorkflowModel, IWorkflowCommandStack> fnCreateCommandStack)
        {
            SessionKey = sessionKey;
            WorkflowState = workflowState;
            // Hands this out before the constructor finishes; _canEditSessionData is only assigned
            // on the next line.
            CommandStack = fnCreateCommandStack.Invoke(this);
            _canEditSessionData = LatestValueObservable.Create(0);
        }

        public ISessionKey SessionKey { get; }

        public IWorkflowState WorkflowState { get; }

        public IWorkflowCommandStack CommandStack { get; }

        /// <summary>
        /// True only while no blocker is open: one open blocker gives 1 and false, and disposing it
        /// gives 0 and true again.
        /// </summary>
        public IObservable<bool> GetObservableCanEdit() =>
            _canEditSessionData.GetObservable(true).Select(x => x == 0);

        public IDisposable CreateEditBlocker()
        {
            var canEdit = _canEditSessionData;
            // Starts from the current count; the first delegate adds one and the second removes
            // one.
            return new DisposeAction<int>(canEdit.LatestValue,
                () => canEdit.UpdateFromExisting(x => x + 1),
                _ => canEdit.UpdateFromExisting(x => x - 1));
        }

        public void ApplyStateData(ICommandStackData data)
        {
            WorkflowState.ApplyStateData(data);
        }

        public ICommandStackData CaptureStateData()
        {
            return WorkflowState.CaptureStateData();
        }

        /// <summary>
        /// Finishes the state first, then disposes the command stack, which ticks its observers one
        /// last time, and finally the edit counter.
        /// </summary>
        public void Dispose()
        {
            WorkflowState.WorkflowStateFinished();

            CommandStack.Dispose();

            _canEditSessionData.Dispose();   
        }
    }
}
