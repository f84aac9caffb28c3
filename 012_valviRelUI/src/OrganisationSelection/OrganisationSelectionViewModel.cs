/*
 * Turns a stream of user organisation memberships into bindable state on the dispatcher thread. It
 * exposes the currently selected organisation separately, the rest sorted by name, and flags for
 * the empty cases. On each update, models are matched by Id and reused from the previous update,
 * and any that are no longer listed are disposed. Each model gets a select action that disables
 * the whole view model until its stop callback re-enables it. Disposing ends the subscription and
 * then disposes every model still held.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Diagnostics;
using System.Linq;
using System.Reactive.Linq;
using Valvirel.Library.Extensions;
using Valvirel.Library.Extensions.Analytics;
using Valvirel.Library.Extensions.Analytics.Trackers;
using valviRel.ServiceLayer.Entities;
using valviRel.ServiceLayer.Services;
using valviRel.Shared.DTO;
using valviRel.UI.Shared;
using ReactiveUI;

namespace valviRel.UI.OrganisationSelection
{
    public class OrganisationSelectionViewModel : ViewModelBase, IDisposable, IOrganisationSelectionViewModel
    {
        private readonly IDisposable _disposable;

        private bool _isLoading;
        private bool _showCurrentOrganisation;
        private SelectableOrganisation _currentOrganisation;
        private bool _anyOrganisations;
        private bool _noOrganisations;
        private bool _noOrganisationsToSwitchTo;
        private bool _isEnabled = true;
        private ImmutableArray<SelectableOrganisation> _organisations = ImmutableArray<SelectableOrganisation>.Empty;

        public OrganisationSelectionViewModel(
            IDesktopSchedulerProvider scheduler,
            IObservable<UserOrganisationMembership> obsMembership,
            Func<ValviRelOrganisation, IObservable<OrganisationLoadStatus>> fnSelectOrganisation)
        {
            // Stays true only until the first membership arrives, because the subscription clears
            // it on every update.
            IsLoading = true;
            // Observing on the dispatcher keeps every property change below on the UI thread,
            // which the bound view requires.
            _disposable = obsMembership.ObserveOn(scheduler.Dispatcher).Subscribe(ent =>
            {
                // Snapshot of last update's models; matched ones are removed by
                // mapToSelectableModel, so whatever remains afterwards is stale.
                var reuseOrgModels = _GetAllOrganisations().ToList();
                IsLoading = false;
                var current = ent.Organisations.FirstOrDefault(x => x.IsCurrentSelected);
                ShowCurrentOrganisation = current != null;
                CurrentOrganisation = current != null ? mapToSelectableModel(current) : null;
                // The current organisation is excluded here because it is shown through
                // CurrentOrganisation instead.
                Organisations = ent.Organisations.Where(x => !x.IsCurrentSelected).OrderBySafe(x => x.Organisation.Name).Select(mapToSelectableModel).ToImmutableArray();

                AnyOrganisations = ent.Organisations.Any();
                NoOrganisations = ent.Organisations.IsEmpty;
                // Derived from the filtered list rather than the membership, e.g. one organisation
                // that is current gives AnyOrganisations true, NoOrganisations false and
                // NoOrganisationsToSwitchTo true.
                NoOrganisationsToSwitchTo = Organisations.IsEmpty;
                // Runs after the new properties are set, so only models absent from this update
                // are disposed.
                reuseOrgModels.ForEach(x =>
                {
                    x.Dispose();
                });
                // Ends the lambda body before the local function declarations that follow.
                return;

                SelectableOrganisation mapToSelectableModel(UserOrganisationMembership.MemberOrganisation org)
                {
                    var orgDto = org.Organisation;
                    // Removing a matched model keeps it out of the disposal pass and stops a
                    // second organisation with the same Id from taking it too.
                    var model = reuseOrgModels.FirstOrDefault(x => x.Id == orgDto.Id);
                    if (model != null)
                    {
                        reuseOrgModels.Remove(model);
                        // A reused model keeps the action, stop and tracking callbacks from when
                        // it was first built, so those still refer to the organisation entry and
                        // current selection of that earlier update.
                        model.UpdateIsCurrent(org.IsCurrentSelected);
                        return model;
                    }

                    var sw = new Stopwatch();
                    return new SelectableOrganisation(
                        orgDto.Name,
                        orgDto.NationalCode,
                        orgDto.Id,
                        org.IsCurrentSelected,
                        action,
                        stopped,
                        0,
                        n =>
                        {
                            // The current selection used here is the one captured from the update
                            // that created this model.
                            _tracker.TrackSelectedOrg(AnalyticPropertyValue.AppOrigin.OrgSwitchModal, current?.PracticeGroupLinks.Any() ?? false, org.PracticeGroupLinks.Any());
                        });

                    IObservable<OrganisationLoadStatus> action()
                    {
                        sw.Start();
                        // Disables the whole view model, not just this entry, so no second
                        // selection can start until the stop callback runs.
                        IsEnabled = false;
                        return fnSelectOrganisation(orgDto).ObserveOn(scheduler.Dispatcher);
                    }
                }

                void stopped(int? _)
                {
                    IsEnabled = true;
                }

            }
            );
        }

        private static readonly AnalyticsPatientThreadTracker _tracker = DesktopAnalytics.Tracker.PatientThread();

        public bool IsEnabled
        {
            get => _isEnabled;
            private set => this.SetProperty(ref _isEnabled, value, "IsEnabled");
        }

        public bool IsLoading
        {
            get => _isLoading;
            private set => this.SetProperty(ref _isLoading, value, "IsLoading");
        }

        public bool ShowCurrentOrganisation
        {
            get => _showCurrentOrganisation;
            private set => this.SetProperty(ref _showCurrentOrganisation, value, "ShowCurrentOrganisation");
        }

        public SelectableOrganisation CurrentOrganisation
        {
            get => _currentOrganisation;
            private set => this.SetProperty(ref _currentOrganisation, value, "CurrentOrganisation");
        }

        public ImmutableArray<SelectableOrganisation> Organisations
        {
            get => _organisations;
            private set => this.SetProperty(ref _organisations, value, "Organisations");
        }

        public bool AnyOrganisations
        {
            get => _anyOrganisations;
            private set => this.SetProperty(ref _anyOrganisations, value, "AnyOrganisations");
        }

        public bool NoOrganisations
        {
            get => _noOrganisations;
            private set => this.SetProperty(ref _noOrganisations, value, "NoOrganisations");
        }

        public bool NoOrganisationsToSwitchTo
        {
            get => _noOrganisationsToSwitchTo;
            private set => this.SetProperty(ref _noOrganisationsToSwitchTo, value, "NoOrganisationsToSwitchTo");
        }

        /// <summary>
        /// The subscription is disposed first so no further update can create or reuse models while
        /// the remaining ones are being disposed.
        /// </summary>
        public void Dispose()
        {
            _disposable.Dispose();
            _GetAllOrganisations().ForEach(x => x.Dispose());
        }

        private IEnumerable<SelectableOrganisation> _GetAllOrganisations()
        {
            // WhereNotNull drops CurrentOrganisation when nothing is selected, so callers only
            // ever see real models.
            return Organisations.ConcatItems(CurrentOrganisation).WhereNotNull();
        }
    }
}
