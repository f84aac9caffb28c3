/*
 * Ties a view's window-coverage state to its patient interaction view model. When the view loads,
 * the model is taken from its data context, and each visibility value from the window-overlap
 * observable is passed to RegisterWindowIsVisible. Disposing that subscription reports Closed
 * instead. The subscriptions are held in a TrackedObservables that is bound to dispose on unload.
 */
using System;
using System.Windows;
using Valvirel.Library.Extensions;

// ReSharper disable once CheckNamespace
namespace valviRel.UI.Shared
{
    public static class PatientInteractionViewHelpers
    {
        public static void RegisterOnLoadedAnyOtherWindowFullyCoversThis<TViewModel>(FrameworkElement view)
            where TViewModel : class, IPatientInteractionViewModel
        {
            // clean this up so don't leak memory for any views where don't know we should be removing it
            var trackedObservables = new TrackedObservables();
            trackedObservables.RegisterOnLoaded(view, () => {
                view.WithDataContextOf<TViewModel>((TViewModel model) =>
                    RegisterAnyOtherWindowFullyCoversThis(view, model, trackedObservables));
            });
            trackedObservables.BindDisposeOnUnloaded(view);
        }

        public static void RegisterAnyOtherWindowFullyCoversThis<TViewModel>(FrameworkElement view, TViewModel model, TrackedObservables trackedObservables)
            where TViewModel : class, IPatientInteractionViewModel
        {
            // BindOnDispose sits before Subscribe, so tearing down the subscription sends Closed
            // to the model as its last state.
            trackedObservables.RegisterSubscription(WindowOverlapHelper.GetObservableIsWindowFullyHidden(view)
            .BindOnDispose(() => model.RegisterWindowIsVisible(WindowVisibility.Closed))
            .Subscribe(visibility => model.RegisterWindowIsVisible(visibility)));
        }
    }
}
