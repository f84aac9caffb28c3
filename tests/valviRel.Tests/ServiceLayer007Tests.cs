using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Reactive.Linq;
using System.Security;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Valvirel.Desktop.PublicDto;
using Valvirel.Library.Extensions;
using Valvirel.Library.Extensions.Analytics;
using RudderStack;
using valviRel.ServiceLayer;
using valviRel.ServiceLayer.Content;
using ApplicationContext = valviRel.ServiceLayer.Entities.ApplicationContext;
using valviRel.ServiceLayer.Interfaces;
using valviRel.ServiceLayer.Services;
using valviRel.ServiceLayer.Services.Analytics;
using valviRel.Shared.DTO;
using valviRel.Domain;
using Feature = valviRel.Shared.Classes.Feature;
using valviRel.Shared.Constants;
using System.Collections.Immutable;
using Xunit;

namespace valviRel.Tests
{
    public class ServiceLayer007Tests
    {
        // The reception content file is an Excel workbook with an EntityMapping sheet and a
        // Data sheet; the parser reads both into the content model.
        [Fact]
        public void ContentExcelFileParserReadsReasonsAndMapsEntityColumns()
        {
            var path = _WriteWorkbook(
                ("EntityMapping", new[]
                {
                    new object[] { "Type", "Name", "External Id", "External System" },
                    new object[] { "User", "Dr Smith", "S1-42", "SystmOne" },
                }),
                ("Data", new[]
                {
                    new object[] { "Reason", "Hide", "Alternative Terms", "Comment", "Dr Smith", "valviRel Internal" },
                    new object[] { "(guidance row)", "", "", "", "", "" },
                    new object[] { "Repeat prescription", "", "meds, tablets", "Check the repeat template", 2d, "x" },
                    new object[] { "Hidden reason", "Y", "", "Only internal", "", "" },
                }));

            var result = new ContentExcelFileParser().LoadContentModel(path);

            Assert.True(result.Success);
            var mapping = Assert.Single(result.Result.EntityMappings);
            Assert.Equal(ContentEntityType.User, mapping.EntityType);
            Assert.Equal("Dr Smith", mapping.EntityName);
            Assert.Equal(new[] { "Repeat prescription", "Hidden reason" }, result.Result.Entries.Select(x => x.Title));
            var repeat = result.Result.Entries[0];
            Assert.True(repeat.IsVisible);
            Assert.Contains("tablets", repeat.SearchTerms);
            var entity = Assert.Single(repeat.EntityDetails.Entities);
            Assert.Equal(mapping.EntityId, entity.EntityId);
            Assert.Equal(2, entity.Rank);
            Assert.False(result.Result.Entries[1].IsVisible);
        }

        [Fact]
        public void ContentExcelFileParserGivesAnEmptyModelWhenASheetIsMissing()
        {
            var path = _WriteWorkbook(("Data", new[] { new object[] { "Reason" }, new object[] { "x" } }));

            var result = new ContentExcelFileParser().LoadContentModel(path);

            Assert.True(result.Result.Entries.IsEmpty);
        }

        // The subject of an email about a patient must carry the NHS number form.
        [Fact]
        public void SubjectParserAcceptsOnlyTheNhsNumberSubjectForms()
        {
            var parser = new SubjectParser();

            Assert.True(parser.IsValvirelSubject("[URGENT] Referral, NHS No 123 456 7890"));
            Assert.True(parser.IsValvirelSubject("Request concerning patient with NHS No. Unknown"));
            Assert.False(parser.IsValvirelSubject("NHS No 12345"));
        }

        // Ambient scribe save to record: ordinary observations in their own units (height in
        // metres, blood pressure in mmHg, heart rate in bpm ...) pass the coded item check.
        [Fact]
        public void ConsultationItemValidatorAcceptsOrdinaryObservationsInTheirOwnUnits()
        {
            var items = new[]
            {
                ("72313002", 120, "mmHg"), ("1091811000000102", 80, "mmHg"), ("27113001", 70, "kg"), ("248333004", 1.75, "m"),
                ("415974002", 36.8, "C"), ("18491006", 450, "L/min"), ("431314004", 97, "%"), ("86290005", 16, "breaths/min"),
                ("15527001", 2, "seconds"), ("364075005", 72, "bpm"),
            }.Select(x => new valviRel.Shared.DTO.AmbientScribe.ConsultationItemDto
            {
                CodedTerm = new System.Collections.Generic.List<valviRel.Shared.DTO.AmbientScribe.MedicalCodeDto>
                    { new() { Code = x.Item1, CodeScheme = valviRel.Shared.DTO.AmbientScribe.SchemeEnum.SNOMED, Term = x.Item1 } },
                NumericItem = System.Text.Json.JsonSerializer.Deserialize<valviRel.Shared.DTO.AmbientScribe.NumericItemDto>($"{{\"Value\":{x.Item2.ToString(System.Globalization.CultureInfo.InvariantCulture)},\"Unit\":\"{x.Item3}\"}}"),
            }).ToList();

            Assert.Empty(new valviRel.ServiceLayer.Services.AmbientScribe.Services.ConsultationItemsValidator().ValidateConsultationItems(items));
        }

        // Offline mode answers each request with the handler registered for its URL,
        // computed from the request, and publishes what was posted.
        [Fact]
        public async Task MockWebSystemCallsAnswersFromTheRegisteredHandlerAndPublishesPosts()
        {
            var web = new MockWebSystemCalls(null, FixedWebSystemCallsSettings.Instance);
            web.RegisterRequestHandler<Echo, Echo>(new Regex("^https://local/api/echo/(\\w+)$"),
                (url, match, req) => Task.FromResult(new Echo { Text = match.Groups[1].Value + ":" + req.Text }),
                (match, req) => req.Text == "taken");
            var posted = web.GetObservablePost("https://local/api/echo/a").Replay();
            posted.Connect();

            var ok = await web.PostAsync("https://local/api/echo/a", JSONHelpers.SerializeSimpleToRequestContent(new Echo { Text = "hi" }));
            var conflict = await web.PostAsync("https://local/api/echo/a", JSONHelpers.SerializeSimpleToRequestContent(new Echo { Text = "taken" }));
            var missing = await web.GetAsync("https://local/api/other", (Action<System.Net.Http.Headers.HttpHeaders>)null);

            Assert.Equal(HttpStatusCode.OK, ok.StatusCode);
            Assert.Equal("a:hi", (await JSONHelpers.GetBody<Echo>(ok)).Text);
            Assert.Equal(HttpStatusCode.Conflict, conflict.StatusCode);
            Assert.Equal(HttpStatusCode.NotFound, missing.StatusCode);
            Assert.Equal(2, await posted.Take(2).Count());
        }

        [Fact]
        public async Task MockWebSystemCallsAnswersAServerErrorWhenTheHandlerFails()
        {
            var web = new MockWebSystemCalls(null, FixedWebSystemCallsSettings.Instance);
            web.RegisterRequestHandler<Echo, Echo>(new Regex("^https://local/api/fail$"),
                (url, match, req) => Task.FromException<Echo>(new Exception("Error, something went wrong")), null);

            var response = await web.PostAsync("https://local/api/fail", JSONHelpers.SerializeSimpleToRequestContent(new Echo()));

            Assert.Equal(HttpStatusCode.InternalServerError, response.StatusCode);
        }

        // A tracked event reaches the RudderStack data plane with the client's global
        // properties, which win over an event property of the same name.
        [Fact]
        public void RudderStackClientSendsTrackedEventsWithGlobalPropertiesToTheDataPlane()
        {
            var port = ((IPEndPoint)_StartAndStop(new System.Net.Sockets.TcpListener(IPAddress.Loopback, 0))).Port;
            var listener = new HttpListener();
            listener.Prefixes.Add($"http://localhost:{port}/");
            listener.Start();
            var received = Task.Run(() =>
            {
                var context = listener.GetContext();
                var body = new StreamReader(context.Request.InputStream).ReadToEnd();
                context.Response.Close();
                return (context.Request.Url.AbsolutePath, body);
            });

            var wrapper = new RudderStackClientWrapper(new RudderClient("key", new RudderConfig($"http://localhost:{port}")));
            wrapper.SetComponentVersion("2.18");
            wrapper.SetAuthenticatedUser("user-1", OrganisationUserRole.Admin);
            wrapper.TrackEvent("Clicked", AnalyticsProperties.Empty.AddContextlessProperty("productVersion", "other").AddContextlessProperty("button", "send"));
            wrapper.Flush();

            Assert.True(received.Wait(TimeSpan.FromSeconds(10)));
            listener.Stop();
            Assert.Equal("/v1/batch", received.Result.AbsolutePath);
            Assert.Contains("\"userId\":\"user-1\"", received.Result.body);
            Assert.Contains("\"event\":\"Clicked\"", received.Result.body);
            Assert.Contains("\"productVersion\":\"2.18\"", received.Result.body);
            Assert.Contains("\"button\":\"send\"", received.Result.body);
        }

        private static EndPoint _StartAndStop(System.Net.Sockets.TcpListener listener)
        {
            listener.Start();
            var endPoint = listener.LocalEndpoint;
            listener.Stop();
            return endPoint;
        }

        // Settings (offline mode is UseRealChainServer false): the organisation selector and
        // practice group flags follow the features the server sends, and only a region validated
        // by login reaches the validated-region stream.
        [Fact]
        public void MutableAppSettingsFollowFeaturesAndValidatedRegion()
        {
            var settings = new MutableAppSettings(valviRel.Domain.LocationType.EnglandAndNI, VisionRegion.England, false, null, false, false,
                ImmutableArray<Feature>.Empty, false, null, false, false, false, false, false, null, null,
                valviRel.Domain.PrincipalSystemType.Unknown, false, false);
            var validated = new System.Collections.Generic.List<VisionRegion>();
            settings.GetObservableValidatedVisionRegion(true).Subscribe(validated.Add);

            settings.UpdateFeatures(ImmutableArray.Create(new Feature(FeatureName.DesktopOrganisationSelector, true), new Feature(FeatureName.PracticeGroups, true)));
            settings.UpdateVisionRegion(VisionRegion.Wales, validatedByLogin: false);
            settings.UpdateVisionRegion(VisionRegion.Fife, validatedByLogin: true);

            Assert.False(settings.UseRealChainServer);
            Assert.True(settings.IsOrgSelectorEnabled);
            Assert.True(settings.IsPracticeGroupsEnabled);
            Assert.Equal(new[] { VisionRegion.None, VisionRegion.Fife }, validated.ToArray());
        }

        // A magic link signs in through the API client (offline, MockWebSystemCalls as the
        // server) and the identity service then holds the signed-in user; a refused token
        // leaves the user signed out.
        [Fact]
        public async Task MagicLinkSignInGivesTheSignedInIdentity()
        {
            var (identity, web, constants) = _IdentityServiceOffline();
            web.RegisterRequestHandler<Valvirel.Account.PublicDto.LoginWithPasswordlessRequest, Valvirel.Account.PublicDto.LoginResult>(
                new Regex(Regex.Escape(constants.AccountApiLoginWithPasswordless) + "$"),
                (url, match, req) => Task.FromResult(new Valvirel.Account.PublicDto.LoginResult { ValviRelUserId = "u-7", FullName = "Dr Jones", Email = req.Email }),
                (match, req) => req.PasswordlessToken != "good-token");

            Assert.False(await identity.LoginWithPasswordless("jones@example.org", "stale-token", PasswordlessType.MagicLink));
            Assert.Null(identity.GetUser().Id);

            Assert.True(await identity.LoginWithPasswordless("jones@example.org", "good-token", PasswordlessType.MagicLink));
            Assert.Equal("u-7", identity.GetUser().Id);
            Assert.Equal("jones@example.org", identity.GetUser().Email);
        }

        private static (IdentityService, MockWebSystemCalls, ApiConstants) _IdentityServiceOffline()
        {
            var systemCalls = new SystemCalls();
            var constants = new ApiConstants();
            var web = new MockWebSystemCalls(systemCalls, FixedWebSystemCallsSettings.Instance);
            var schedulers = new SchedulerProvider(new NoDelaySimulator());
            var apiClient = new ApiClient(schedulers, new ChainContext(), constants, systemCalls, web,
                new RegistryCookieStore(new valviRel.ServiceLayer.AuthHelper(), constants),
                new valviRel.ServiceLayer.FileDownloader.FileDownloader(systemCalls, new valviRel.ServiceLayer.FileDownloader.ChunkedDownloader(web, systemCalls)),
                Enumerable.Empty<IHeaderMutator>());
            var identity = new IdentityService(schedulers, apiClient, new InterChainProcessService(systemCalls), new RegistryPersistence(), systemCalls);
            return (identity, web, constants);
        }

        private class ChainContext : IApplicationContextProvider
        {
            public IApplicationContext GetContext() => ApplicationContext.CreateChain(new Version(1, 2), null, "machine");
        }

        public class Echo
        {
            public string Text { get; set; }
        }

        /// <summary>Writes a minimal .xlsx (inline strings and numbers) with the given sheets.</summary>
        private static string _WriteWorkbook(params (string Name, object[][] Rows)[] sheets)
        {
            var path = Path.Combine(Path.GetTempPath(), $"content-{Guid.NewGuid():N}.xlsx");
            using (var zip = ZipFile.Open(path, ZipArchiveMode.Create))
            {
                void Add(string name, string xml)
                {
                    using var writer = new StreamWriter(zip.CreateEntry(name).Open(), new UTF8Encoding(false));
                    writer.Write(xml);
                }

                const string ns = "http://schemas.openxmlformats.org/spreadsheetml/2006/main";
                const string rns = "http://schemas.openxmlformats.org/officeDocument/2006/relationships";
                var overrides = string.Concat(sheets.Select((s, i) =>
                    $"<Override PartName=\"/xl/worksheets/sheet{i + 1}.xml\" ContentType=\"application/vnd.openxmlformats-officedocument.spreadsheetml.worksheet+xml\"/>"));
                Add("[Content_Types].xml",
                    "<?xml version=\"1.0\" encoding=\"UTF-8\"?><Types xmlns=\"http://schemas.openxmlformats.org/package/2006/content-types\">" +
                    "<Default Extension=\"rels\" ContentType=\"application/vnd.openxmlformats-package.relationships+xml\"/>" +
                    "<Default Extension=\"xml\" ContentType=\"application/xml\"/>" +
                    "<Override PartName=\"/xl/workbook.xml\" ContentType=\"application/vnd.openxmlformats-officedocument.spreadsheetml.sheet.main+xml\"/>" +
                    overrides + "</Types>");
                Add("_rels/.rels",
                    "<?xml version=\"1.0\" encoding=\"UTF-8\"?><Relationships xmlns=\"http://schemas.openxmlformats.org/package/2006/relationships\">" +
                    $"<Relationship Id=\"rId1\" Type=\"{rns}/officeDocument\" Target=\"xl/workbook.xml\"/></Relationships>");
                Add("xl/workbook.xml",
                    $"<?xml version=\"1.0\" encoding=\"UTF-8\"?><workbook xmlns=\"{ns}\" xmlns:r=\"{rns}\"><sheets>" +
                    string.Concat(sheets.Select((s, i) => $"<sheet name=\"{s.Name}\" sheetId=\"{i + 1}\" r:id=\"rId{i + 1}\"/>")) +
                    "</sheets></workbook>");
                Add("xl/_rels/workbook.xml.rels",
                    "<?xml version=\"1.0\" encoding=\"UTF-8\"?><Relationships xmlns=\"http://schemas.openxmlformats.org/package/2006/relationships\">" +
                    string.Concat(sheets.Select((s, i) => $"<Relationship Id=\"rId{i + 1}\" Type=\"{rns}/worksheet\" Target=\"worksheets/sheet{i + 1}.xml\"/>")) +
                    "</Relationships>");
                for (var i = 0; i < sheets.Length; i++)
                {
                    var rows = string.Concat(sheets[i].Rows.Select((row, r) =>
                        $"<row r=\"{r + 1}\">" + string.Concat(row.Select((cell, c) =>
                        {
                            var cellRef = $"{(char)('A' + c)}{r + 1}";
                            return cell is double d
                                ? $"<c r=\"{cellRef}\"><v>{d}</v></c>"
                                : $"<c r=\"{cellRef}\" t=\"inlineStr\"><is><t>{SecurityElement.Escape((string)cell)}</t></is></c>";
                        })) + "</row>"));
                    Add($"xl/worksheets/sheet{i + 1}.xml", $"<?xml version=\"1.0\" encoding=\"UTF-8\"?><worksheet xmlns=\"{ns}\"><sheetData>{rows}</sheetData></worksheet>");
                }
            }

            return path;
        }
    }
}
