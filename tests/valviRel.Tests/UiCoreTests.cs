using System;
using System.Collections.Immutable;
using System.Linq;
using System.Reactive.Concurrency;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using valviRel.ServiceLayer.Entities;
using valviRel.Shared.DTO;
using valviRel.UI.OrganisationSelection;
using valviRel.UI.Shared;
using ValvirelPracticeGroupLink = Valvirel.Desktop.PublicDto.ValvirelPracticeGroupLink;
using Valvirel.Library.Extensions;
using Xunit;

namespace valviRel.Tests
{
    public class UiCoreTests
    {
        // Organisation selection (job 4): the current organisation is shown apart and the others
        // by name; choosing one locks the window while it loads (showing its progress), and an
        // organisation still a member after the switch keeps its row.
        [Fact]
        public void OrganisationSelectionSwitchesAndKeepsRowsOfOrganisationsStillAMember()
        {
            var membership = new BehaviorSubject<UserOrganisationMembership>(_Membership(2, (3, false), (1, false), (2, false)));
            var load = new Subject<OrganisationLoadStatus>();
            ValviRelOrganisation switchedTo = null;
            var selection = new OrganisationSelectionViewModel(new ImmediateSchedulers(), membership, org => { switchedTo = org; return load; });

            Assert.Equal("Org 2", selection.CurrentOrganisation.Name);
            Assert.Equal(new[] { "Org 1", "Org 3" }, selection.Organisations.Select(x => x.Name));
            Assert.False(selection.CurrentOrganisation.SelectButton.Enabled);
            var row = selection.Organisations[1];

            row.SelectButton.Command.Execute(null);
            Assert.Equal(3, switchedTo.Id);
            Assert.False(selection.IsEnabled);
            load.OnNext(OrganisationLoadStatus.Loading("Loading patients"));
            Assert.Equal("Loading patients", row.LoadStatus);
            Assert.False(row.SelectButton.Enabled);
            load.OnNext(OrganisationLoadStatus.Loaded);
            Assert.True(selection.IsEnabled);
            Assert.Null(row.LoadStatus);

            membership.OnNext(_Membership(3, (2, false), (3, false)));
            Assert.Same(row, selection.CurrentOrganisation);
            Assert.False(row.SelectButton.Visible);
            Assert.Equal(new[] { "Org 2" }, selection.Organisations.Select(x => x.Name));

            membership.OnNext(_Membership(0));
            Assert.True(selection.NoOrganisations);
            Assert.Null(selection.CurrentOrganisation);
        }

        private static UserOrganisationMembership _Membership(int currentId, params (int id, bool inPracticeGroup)[] organisations) =>
            new UserOrganisationMembership(
                organisations.ToImmutableArray(x => new UserOrganisationMembership.MemberOrganisation(
                    new ValviRelOrganisation { Id = x.id, Name = $"Org {x.id}", NationalCode = $"A{x.id}" },
                    OrganisationUserApprovalStatus.Approved,
                    OrganisationUserRole.Member,
                    x.id == currentId,
                    x.inPracticeGroup ? ImmutableArray.Create(new ValvirelPracticeGroupLink { PracticeGroupId = 9 }) : ImmutableArray<ValvirelPracticeGroupLink>.Empty)),
                ImmutableArray<UserOrganisationMembership.PracticeGroup>.Empty);

        private class ImmediateSchedulers : IDesktopSchedulerProvider
        {
            public IScheduler ThreadPool => ImmediateScheduler.Instance;
            public IScheduler Dispatcher => ImmediateScheduler.Instance;
            public IScheduler WithDelayHandling(IScheduler scheduler) => scheduler;
        }
    }
}
