/*
 * Workflow state that holds at most one consultation state, registered once. It snapshots that
 * consultation for undo and redo by wrapping the consultation's own data in a private
 * WorkflowStateData. Both capturing and applying tolerate a consultation that has not been
 * registered.
 */
using Valvirel.Library.Extensions;
using Serilog;

namespace valviRel.Domain
{
    public class WorkflowState : IWorkflowState
    {
        public IConsultationState ConsultationState { get; private set; }

        IReadConsultationState IReadWorkflowState.ReadConsultationState => ConsultationState;
        IWriteConsultationState IWriteWorkflowState.WriteConsultationState => ConsultationState;

        public void ApplyStateData(ICommandStackData data)
        {
            // A null snapshot is ignored and leaves the current state as it is.
            if (data == null)
                return;

            // Only snapshots made by CaptureStateData are accepted; anything else is logged and
            // ignored.
            if (!(data is WorkflowStateData x)) {
                Log.Error($"Could not cast\n{data.GetType()}\nto\n{typeof(WorkflowStateData)}");
                return;
            }

            ConsultationState?.ApplyStateData(x.ConsultationStateData);
        }

        public ICommandStackData CaptureStateData()
        {
            // With no consultation registered, the snapshot wraps null, and applying it later
            // passes null on to whichever consultation is present then.
            return new WorkflowStateData(
                ConsultationState?.CaptureStateData()
            );
        }

        /// <summary>
        /// Allows a single registration: a null state or a second state returns false and keeps the
        /// existing one.
        /// </summary>
        public bool RegisterConsultationState(IConsultationState state)
        {
            if (state == null)
            {
                Log.Error("Null Session State");
                return false;
            }

            if (ConsultationState != null)
            {
                Log.Error("Session State already registered");
                return false;
            }

            ConsultationState = state;
            return true;
        }

        /// <summary>
        /// Called from WorkflowModel.Dispose; does nothing when no consultation is registered.
        /// </summary>
        public void WorkflowStateFinished()
        {
            ConsultationState?.ConsultationStateFinished();
        }

        /// <summary>
        /// Being private, only this class can create it, so ApplyStateData recognises only
        /// snapshots from CaptureStateData.
        /// </summary>
        private class WorkflowStateData : ICommandStackData
        {
            public WorkflowStateData(ICommandStackData consultationStateData)
            {
                ConsultationStateData = consultationStateData;
            }

            public ICommandStackData ConsultationStateData { get; }
        }
    }
}
