using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Windows.Media;
using Valvirel.Library.Extensions;
using Valvirel.Library.Extensions.Analytics;
using Valvirel.Library.Extensions.Analytics.Trackers;
using valviRel.ServiceLayer.Entities;
using valviRel.ServiceLayer.Services;
using valviRel.Shared.DTO;
using valviRel.UI.Shared;

namespace valviRel.UI.OrganisationDropdownSelector
{
    /// <summary>
    /// The organisation dropdown of a window's title bar: the current organisation, and in the
    /// popup the other organisations, those of a practice group first. Each shows its unread count,
    /// and the dropdown shows the unreads of the organisations other than the current one.
    /// Choosing one switches to it; the dropdown stays disabled until the switch completes.
    /// </summary>
    public class OrganisationDropdownSelectorViewModel : ViewModelBase, IOrganisationDropdownSelectorViewModel, IDisposable
    {
        private static readonly AnalyticsPatientThreadTracker _tracker = DesktopAnalytics.Tracker.PatientThread();

        private readonly IDisposable _disposable;
        private bool _isEnabled = true;
        private bool _isLoading;
        private bool _showPracticeGroupSection;
        private SelectableOrganisation _currentOrganisation;
        private ImmutableArray<SelectableOrganisation> _practiceGroupOrganisations = ImmutableArray<SelectableOrganisation>.Empty;
        private ImmutableArray<SelectableOrganisation> _otherOrganisations = ImmutableArray<SelectableOrganisation>.Empty;
        private bool _isPopupOpen;
        private int _unreadCount;
        private PatientThreadUnreadSummary _unreadSummary;

        public OrganisationDropdownSelectorViewModel(
            IDesktopSchedulerProvider scheduler,
            IObservable<UserOrganisationMembership> obsMembership,
            IObservable<PatientThreadUnreadSummary> obsUnreadSummary,
            Func<ValviRelOrganisation, IObservable<OrganisationLoadStatus>> fnSelectOrganisation,
            Action fnOnComplete)
        {
            IsLoading = true;
            var membershipSubscription = obsMembership.ObserveOn(scheduler.Dispatcher).Subscribe(ent =>
            {
                IsLoading = false;
                _GetAllOrganisations().ForEach(x => x.Dispose());

                var current = ent.Organisations.FirstOrDefault(x => x.IsCurrentSelected);
                var isCurrentInPracticeGroup = current?.PracticeGroupLinks.Any() ?? false;
                var others = ent.Organisations.Where(x => !x.IsCurrentSelected).OrderBySafe(x => x.Organisation.Name).ToImmutableArray();

                CurrentOrganisation = current != null ? Map(current) : null;
                PracticeGroupOrganisations = others.Where(x => x.PracticeGroupLinks.Any()).Select(Map).ToImmutableArray();
                OtherOrganisations = others.Where(x => !x.PracticeGroupLinks.Any()).Select(Map).ToImmutableArray();
                ShowPracticeGroupSection = !PracticeGroupOrganisations.IsEmpty;
                _ApplyUnreads();

                SelectableOrganisation Map(UserOrganisationMembership.MemberOrganisation org)
                {
                    var orgDto = org.Organisation;
                    return new SelectableOrganisation(
                        orgDto.Name,
                        orgDto.NationalCode,
                        orgDto.Id,
                        org.IsCurrentSelected,
                        () =>
                        {
                            IsEnabled = false;
                            ClosePopup();
                            return fnSelectOrganisation(orgDto).ObserveOn(scheduler.Dispatcher);
                        },
                        _ =>
                        {
                            IsEnabled = true;
                            fnOnComplete();
                        },
                        _GetUnreads(orgDto.Id),
                        selectedUnreads => _tracker.TrackSelectedOrg(
                            AnalyticPropertyValue.AppOrigin.chain_bottomLeft,
                            isCurrentInPracticeGroup,
                            org.PracticeGroupLinks.Any(),
                            UnreadCount,
                            selectedUnreads));
                }
            });

            var unreadSubscription = obsUnreadSummary.ObserveOn(scheduler.Dispatcher).Subscribe(summary =>
            {
                _unreadSummary = summary;
                _ApplyUnreads();
            });

            _disposable = new CompositeDisposable(membershipSubscription, unreadSubscription);
        }

        public bool IsEnabled
        {
            get => _isEnabled;
            private set => SetProperty(ref _isEnabled, value);
        }

        public bool IsLoading
        {
            get => _isLoading;
            private set => SetProperty(ref _isLoading, value);
        }

        public bool ShowPracticeGroupSection
        {
            get => _showPracticeGroupSection;
            private set => SetProperty(ref _showPracticeGroupSection, value);
        }

        public SelectableOrganisation CurrentOrganisation
        {
            get => _currentOrganisation;
            private set => SetPropertyWithAction(ref _currentOrganisation, value, _ => OnPropertyChangedExplicit(nameof(Image)));
        }

        public ImmutableArray<SelectableOrganisation> PracticeGroupOrganisations
        {
            get => _practiceGroupOrganisations;
            private set => SetProperty(ref _practiceGroupOrganisations, value);
        }

        public ImmutableArray<SelectableOrganisation> OtherOrganisations
        {
            get => _otherOrganisations;
            private set => SetProperty(ref _otherOrganisations, value);
        }

        public ImageSource Icon => SvgIconsHelper.GetIcon("Line.Chevron.Down", BrushesHelper.GreyScale.Stone);

        public ImageSource Image => CurrentOrganisation?.Image;

        public bool ShowUnreadCount => UnreadCount > 0;

        public int UnreadCount
        {
            get => _unreadCount;
            private set => SetPropertyWithAction(ref _unreadCount, value, _ => OnPropertyChangedExplicit(nameof(ShowUnreadCount)));
        }

        public bool IsPopupOpen
        {
            get => _isPopupOpen;
            set => SetProperty(ref _isPopupOpen, value);
        }

        public void ClosePopup() => IsPopupOpen = false;

        public void Dispose()
        {
            _disposable.Dispose();
            _GetAllOrganisations().ForEach(x => x.Dispose());
        }

        private int _GetUnreads(int orgId) =>
            _unreadSummary?.OrgUnreadMessages.Where(x => x.Org.Id == orgId).Sum(x => x.Unreads) ?? 0;

        private void _ApplyUnreads()
        {
            _GetAllOrganisations().ForEach(x => x.UnreadCount = _GetUnreads(x.Id));
            UnreadCount = PracticeGroupOrganisations.Concat(OtherOrganisations).Sum(x => x.UnreadCount);
        }

        private IEnumerable<SelectableOrganisation> _GetAllOrganisations() =>
            PracticeGroupOrganisations.Concat(OtherOrganisations).ConcatItems(CurrentOrganisation).WhereNotNull();
    }
}
