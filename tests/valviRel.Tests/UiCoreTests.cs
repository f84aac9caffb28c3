using System;
using System.Collections.Immutable;
using System.Linq;
using System.Reactive.Concurrency;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Reflection;
using System.Runtime.Remoting.Messaging;
using System.Runtime.Remoting.Proxies;
using valviRel.ServiceLayer;
using valviRel.ServiceLayer.Interfaces;
using valviRel.ServiceLayer.Services;
using valviRel.Shared.Constants;
using valviRel.UI.About;
using valviRel.UI.Settings;
using System.Threading.Tasks;
using ApplicationContext = valviRel.ServiceLayer.Entities.ApplicationContext;
using Feature = valviRel.Shared.Classes.Feature;
using MachineDetails = valviRel.ServiceLayer.Entities.MachineDetails;
using PrincipalSystemType = valviRel.ServiceLayer.Entities.PrincipalSystemType;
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
        // Organisation selection: the current organisation is shown apart and the others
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

        // Settings: ticking "Detailed Logging" in the settings window turns verbose
        // logging on (the host's log level follows LogVerbose). Without internal tools a feature
        // is listed only while it is on, and cannot be edited there.
        [Fact]
        public void SettingsWindowTurnsDetailedLoggingOnAndOff()
        {
            var (appSettings, settingsService) = _SettingsService();
            var settings = new SettingsViewModel(new ImmediateSchedulers(), settingsService, () => { }, _ => { });
            var detailedLogging = settings.FeatureModels.Single(x => x.FeatureName == FeatureName.EnableVerboseLogs);
            Assert.False(detailedLogging.IsVisible);

            detailedLogging.IsChecked = true;
            Assert.True(appSettings.LogVerbose);
            Assert.True(detailedLogging.IsVisible);
            Assert.False(detailedLogging.IsEditable);
            Assert.True(settings.RestartChain.Visible);

            settings.FeatureModelsSearchText = "detailed logging";
            Assert.Same(detailedLogging, settings.FeatureModels.Single());
            detailedLogging.IsChecked = false;
            Assert.False(appSettings.LogVerbose);
            Assert.False(detailedLogging.IsVisible);
            settings.Dispose();
            settingsService.Dispose();
        }

        // Region settings: a chosen location is saved through the settings service,
        // regions show only for ALTATEC Web with their feature on, and editing this computer's
        // details starts from the details read from the server.
        [Fact]
        public void RegionSettingsSaveTheLocationAndShowRegionsOnlyForAltatecWeb()
        {
            var (appSettings, service) = _SettingsService();
            var settingsService = Fake<ISettingsService>.Create((method, args) => method.Name == nameof(ISettingsService.GetMachineDetails)
                ? Task.FromResult(WrappedResult.Create(new MachineDetails("Reception 2", "204")))
                : method.Invoke(service, args));
            MachineDetails edited = null;
            var region = new RegionSettingsViewModel(settingsService, new ImmediateSchedulers(), PrincipalSystemType.Altatec, false, details => edited = details);

            Assert.Equal(LocationType.EnglandAndNI, region.OrganisationLocation.Type);
            Assert.False(region.ShowRegions);
            service.UpdateFeatureEnabled(FeatureName.ALTATEC_WEB_REGIONS, true);
            Assert.True(region.ShowRegions);

            region.OrganisationLocation = region.OrganisationLocationOptions.Single(x => x.Type == LocationType.Wales);
            Assert.Equal(valviRel.Domain.LocationType.Wales, appSettings.LocationType);

            Assert.Equal("Reception 2", region.ComputerLocation);
            region.EditMachineDetails.Execute(null);
            Assert.Equal(("Reception 2", "204"), (edited.ComputerLocation, edited.TelephoneExtension));
            region.Dispose();
            service.Dispose();
        }

        private static (MutableAppSettings, SettingsService) _SettingsService()
        {
            var appSettings = new MutableAppSettings(valviRel.Domain.LocationType.EnglandAndNI, valviRel.Domain.VisionRegion.England, false, null, false, false,
                ImmutableArray<Feature>.Empty, false, null, false, false, false, false, false, null, null, valviRel.Domain.PrincipalSystemType.Altatec, false, false);
            return (appSettings, new SettingsService(new ImmediateSchedulers(), Fake<IOrganisationWebChangeService>.Create(), appSettings, Fake<ILocalPersistence>.Create(),
                Fake<IMutableIdentityProvider>.Create(), null, new SystemCalls(),
                Fake<IApplicationContextProvider>.Create((m, a) => ApplicationContext.CreateChain(new Version(2, 4), null, "machine")), null, null));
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

        // Message a patient: with the search empty, the NHS.uk link selector shows the latest
        // link list the service gave, not the list it was opened with.
        [Fact]
        public void LinkSelectorWithAnEmptySearchShowsTheLatestLinksFromTheService()
        {
            var links = new Subject<ImmutableArray<PatientInformationLink>>();
            var service = Fake<IMessagePatientService>.Create((m, args) => m.Name == nameof(IMessagePatientService.GetObservableAllPatientInformationLinks) ? links : null);
            using var selector = new valviRel.UI.MessagePatient.MessagePatientLinkSelectorViewModel(new ImmediateSchedulers(), service,
                Observable.Never<PatientInformationLink>(), _ => { }, (_, _) => { },
                ImmutableArray<valviRel.UI.MessagePatient.Compose.MessageLinkComposeItemViewModel>.Empty, _ => { });

            links.OnNext(ImmutableArray.Create(new PatientInformationLink("Back pain", "https://www.nhs.uk/conditions/back-pain/")));

            Assert.Contains(selector.AutoComplete.PossibleItems, x => x.IsItem && x.Entity.Name == "Back pain");
        }

        /// <summary>
        /// An interface whose calls go to a function; otherwise the return type's default (an
        /// observable that never emits for IObservable).
        /// </summary>
        private class Fake<T> : RealProxy where T : class
        {
            private readonly Func<MethodInfo, object[], object> _fnCall;

            private Fake(Func<MethodInfo, object[], object> fnCall) : base(typeof(T)) => _fnCall = fnCall;

            public static T Create(Func<MethodInfo, object[], object> fnCall = null) => (T)new Fake<T>(fnCall).GetTransparentProxy();

            public override IMessage Invoke(IMessage msg)
            {
                var call = (IMethodCallMessage)msg;
                var method = (MethodInfo)call.MethodBase;
                var type = method.ReturnType;
                var result = _fnCall?.Invoke(method, call.Args)
                             ?? (type == typeof(void) ? null
                                 : type.IsGenericType && type.GetGenericTypeDefinition() == typeof(IObservable<>)
                                     ? typeof(Observable).GetMethod(nameof(Observable.Never), Type.EmptyTypes).MakeGenericMethod(type.GetGenericArguments()).Invoke(null, null)
                                 : type.IsValueType ? Activator.CreateInstance(type) : null);
                return new ReturnMessage(result, null, 0, call.LogicalCallContext, call);
            }
        }

        private class ImmediateSchedulers : IDesktopSchedulerProvider
        {
            public IScheduler ThreadPool => ImmediateScheduler.Instance;
            public IScheduler Dispatcher => ImmediateScheduler.Instance;
            public IScheduler WithDelayHandling(IScheduler scheduler) => scheduler;
        }
    }
}
