using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using Valvirel.Library.Extensions;
using Valvirel.Ticket.PublicDto;
using valviRel.Desktop.Shared.Interfaces;
using valviRel.Domain;
using valviRel.ServiceLayer;
using valviRel.ServiceLayer.HubClients;
using valviRel.ServiceLayer.Services;
using valviRel.Shared.Classes;
using valviRel.Shared.DTO;
using Xunit;
using Feature = valviRel.Shared.Classes.Feature;
using PrincipalSystemType = valviRel.Domain.PrincipalSystemType;

namespace valviRel.Tests
{
    public class PatientThreadTests
    {
        private static readonly PatientExternalIdentityDto _patient = PatientExternalIdentityDto.FromSingleId(
            new PatientExternalIdDto { Type = PatientExternalIdDto.IdType.NhsNumber, Value = "9434765919" });

        // Job 19: in offline mode the stub hub answers the web API from its own thread model: a
        // note added for a known patient comes back as a new ticket and is pushed to the hub's
        // listeners.
        [Fact]
        public async Task OfflineStubHubAddsANoteToThePatientsThreadAndPushesIt()
        {
            var (web, api, factory) = _Offline();
            using (factory)
            {
                var hub = factory.BuildConnection(new Uri(api.GetServerUrlFromRoute(api.PatientThreadAddTicket) + "/practicehub"), Enumerable.Empty<Cookie>(), false);
                var pushed = new List<PatientThreadItemUpdate>();
                hub.On<PatientThreadItemUpdate>(nameof(IPracticeHubDesktopClient.OnPatientThreadItemChanged), pushed.Add);

                var summary = await _AddNoteTicket(web, api, "Call back after bloods");

                var update = Assert.Single(pushed, x => x.TicketSummary.Identity.Id == summary.Identity.Id);
                Assert.Equal("Call back after bloods", update.Note.Message.Segments.Texts.Value.Single().Text);
            }
        }

        // A note on a ticket that is done is refused; the thread gets nothing new.
        [Fact]
        public async Task OfflineStubHubRefusesANoteOnADoneTicket()
        {
            var (web, api, factory) = _Offline();
            using (factory)
            {
                var hub = factory.BuildConnection(new Uri(api.GetServerUrlFromRoute(api.PatientThreadAddNote) + "/practicehub"), Enumerable.Empty<Cookie>(), false);
                var summary = await _AddNoteTicket(web, api, "First note");
                await _Post(web, api, api.PatientThreadMarkTicketDone, new PatientTicketMarkDone { OrganisationId = 1, TicketIdentity = summary.Identity });
                var pushed = new List<PatientThreadItemUpdate>();
                hub.On<PatientThreadItemUpdate>(nameof(IPracticeHubDesktopClient.OnPatientThreadItemChanged), pushed.Add);

                var response = await _Post(web, api, api.PatientThreadAddNote, new PatientTicketNoteCreate
                {
                    OrganisationId = 1, PatientId = _patient, TicketIdentity = summary.Identity, Segments = _Text("Too late")
                });

                Assert.False((await JSONHelpers.GetBody<PatientThreadTicketCommandResult>(response)).IsSuccess);
                Assert.Empty(pushed);
            }
        }

        private static async Task<TicketSummary> _AddNoteTicket(MockWebSystemCalls web, IApiConstants api, string text)
        {
            await _Post(web, api, api.PatientThreadUpdatePatient, new UpdatePatientsRequest
            {
                OrganisationId = 1,
                Patients = ImmutableArray.Create(new UpdatePatientsPatient { PatientExternalIdentity = _patient, Gender = "Female" })
            });
            var response = await _Post(web, api, api.PatientThreadAddTicket, new PatientTicketCreate { OrganisationId = 1, PatientId = _patient, Segments = _Text(text) });
            Assert.Equal(HttpStatusCode.OK, response.StatusCode);
            return await JSONHelpers.GetBody<TicketSummary>(response);
        }

        private static NoteSegments _Text(string text)
        {
            var segments = NoteSegments.Empty;
            segments.Texts = ImmutableArray.Create(new NoteTextSegment { Order = 1, Text = text });
            return segments;
        }

        private static (MockWebSystemCalls, IApiConstants, StubHubConnectionFactory) _Offline()
        {
            var settings = new MutableAppSettings(
                LocationType.Development, VisionRegion.None, useMockPrincipalSystem: true, organisationAltatecCDB: null,
                isValidationMode: false, defaultEnableInternalValviRelUserTool: false, ImmutableArray<Feature>.Empty,
                isOrgSelectorEnabled: false, artificialRequestDelay: null, useRealChainServer: false, installUpdater: false,
                blockMultipleChainInstances: false, isPracticeGroupsEnabled: false, isPracticeGroupOrgSelectorEnabled: false,
                unifiedInboxUrl: null, valvirelPrNumber: null, mockPrincipalSystem: PrincipalSystemType.Altatec,
                enableTandemLocalTestingMode: false, useLeastStableWebView2Version: false);
            var web = new MockWebSystemCalls(new SystemCalls(), settings);
            var api = new ApiConstants();
            return (web, api, new StubHubConnectionFactory(new SchedulerProvider(settings), null, null, null, web, api, settings));
        }

        private static Task<HttpResponseMessage> _Post<T>(MockWebSystemCalls web, IApiConstants api, string route, T body) =>
            web.PostAsync(api.GetServerUrlFromRoute(route) + "/api/" + route, JSONHelpers.SerializeSimpleToRequestContent(body));
    }
}
