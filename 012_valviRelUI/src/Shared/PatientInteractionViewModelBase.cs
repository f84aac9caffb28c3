/*
 * Keeps a window-visibility state for a patient interaction view model in two places. One is a
 * latest-value boolean that subclasses can observe. The other is the shared workflow window
 * tracker, keyed by a GUID made for this instance. RegisterWindowIsVisible updates both, and
 * Dispose reports Closed to the tracker.
 */
using System;
using Valvirel.Library.Extensions;

// ReSharper disable once CheckNamespace
namespace valviRel.UI.Shared
{
    public abstract class PatientInteractionViewModelBase : ViewModelBase, IPatientInteractionViewModel, IDisposable
    {
        private readonly IPatientWorkflowWindowTracker _patientWorkflowWindowTracker;
        /// <summary>
        /// A fresh GUID per instance lets the tracker keep each view model's visibility as a
        /// separate entry.
        /// </summary>
        private readonly Guid _instanceContext = Guid.NewGuid();
        /// <summary>
        /// Starts as true, so before any report subclasses see the window as visible.
        /// </summary>
        private readonly LatestValueObservable<bool> _subjectWindowVisible = LatestValueObservable.CreateStructEquality(true);

        protected PatientInteractionViewModelBase(IPatientWorkflowWindowTracker patientWorkflowWindowTracker)
        {
            _patientWorkflowWindowTracker = patientWorkflowWindowTracker;
        }

        public virtual void Dispose()
        {
            _subjectWindowVisible.Dispose();
            _MarkServiceWindowVisibilityChanged(WindowVisibility.Closed);
        }

        public void RegisterWindowIsVisible(WindowVisibility visiblity)
        {
            _subjectWindowVisible.Update(visiblity.IsAnyOfWindowVisible);
            _MarkServiceWindowVisibilityChanged(visiblity);
        }

        protected IObservable<bool> _GetObservableWindowVisible(bool withInitialValue) => _subjectWindowVisible.GetObservable(withInitialValue);

        private void _MarkServiceWindowVisibilityChanged(WindowVisibility visiblity) => _patientWorkflowWindowTracker.UpdateWindowVisibility(_instanceContext, visiblity);
    }
}
