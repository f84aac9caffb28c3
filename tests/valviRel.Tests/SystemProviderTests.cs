using System;
using System.Collections.Immutable;
using System.Linq;
using System.Reactive.Linq;
using NAudio.Wave;
using valviRel.Shared.MedicalRecord;
using valviRel.Shared.Xml;
using valviRel.SystemProvider;
using valviRel.SystemProvider.ALTATEC;
using valviRel.SystemProvider.Mock;
using valviRel.SystemProvider.Mock.ALTATEC;
using valviRel.SystemProvider.SystmOne;
using valviRel.Shared.Patient;
using Valvirel.Library.Extensions;
using Xunit;

// Under Mono the test host crashed now and then while test classes ran in parallel (last seen
// during the XML record tests); the classes run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace valviRel.Tests
{
    public class SystemProviderTests
    {
        private class NoAppSettings : IConfigurationManagerHelper
        {
            public string GetAppSetting(string key) => null;
        }

        /// <summary>
        /// Points the mock's organisation answer at another file (its MockOrganisationPath setting).
        /// </summary>
        private class OrganisationFileSetting : IConfigurationManagerHelper
        {
            private readonly string _path;
            public OrganisationFileSetting(string path) => _path = path;
            public string GetAppSetting(string key) => key == "MockOrganisationPath" ? _path : null;
        }

        /// <summary>
        /// The test runner shadow-copies the library, so the mock's canned files are found beside
        /// the test output instead.
        /// </summary>
        private class TestOutputSystemCalls : SystemCalls, ISystemCalls
        {
            public new string GetFullPathRelativeToExecuting(string relativePath) =>
                System.IO.Path.GetFullPath(System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, relativePath));

            // Mono has no window enumeration (EnumWindows): the titles come from the processes.
            public new ImmutableArray<string> GetWindowTitlesForUserProcess(string processName) =>
                GetProcessesByNameForUser(processName).Select(x => x.MainWindowTitle).ToImmutableArray();
            public new bool IsProcessRunningForUserWithWindow(string processName, string windowTitle) =>
                GetWindowTitlesForUserProcess(processName).Contains(windowTitle);
            public new bool IsProcessRunningForUserWithWindow(string processName, Func<string, bool> fnMatchesWindowTitle) =>
                GetWindowTitlesForUserProcess(processName).Any(fnMatchesWindowTitle);
            // The user's short date (a Windows registry value) is the UK one the record writer needs.
            public new string GetShortDateFormat() => "dd/MM/yyyy";
            // The mock fails one write in four at random (a draw of 1); tests choose the draw.
            public int Draw { get; set; } = 2;
            public new int RandomInteger(int minValue, int maxValue) => Draw;
        }

        private static IAltatecInterface _MockAccess(Action<FileRecordParams> fnOnWrite = null)
        {
            // The mock principal system as the program's patient access set takes it in mock mode.
            var accessData = MockPatientAccessFactory.CreateTest(new NoAppSettings(), new TestOutputSystemCalls(), null, false, fnOnWrite).CreateAccessData();
            Assert.True(accessData.Success);
            return accessData.Result.PatientAccess;
        }

        private static string _Connect(IAltatecInterface access)
        {
            access.InitializeWithID(1, "", "", "", "54321", "", out _, out _, out _, out _, out _, out _, out var sessionId);
            return (string)sessionId;
        }

        // The current patient's record in the mock principal system is read into the medical
        // record model.
        [Fact]
        public void MockPrincipalSystemGivesTheCurrentPatientAndTheirRecord()
        {
            var access = _MockAccess();
            var session = _Connect(access);

            access.GetCurrentPatientID(session, out var patientId, out _, out var outcome);
            access.GetMedicalRecord(session, patientId, out var xml, out _, out _);
            var record = MedicalRecordMapper.GetMedicalRecord(((string)xml).GetClassFromString<MedicalRecordType>("test"), null, 54321);

            Assert.Equal(1, outcome);
            Assert.Equal(10179, patientId);
            Assert.Equal(10179, record.PatientDemographics.PatientIdentity.GetAltatecIdFor(54321).SystemId);
            Assert.Equal("9434765919", record.PatientDemographics.PatientIdentity.GetNhsNumber());
            Assert.Equal("Mockford", record.PatientDemographics.PatientName.Surname);
            Assert.Equal("Annie", record.PatientDemographics.PatientName.CallingName);
            var consultation = Assert.Single(record.Consultations);
            Assert.Equal("Dr Gail Practitioner", consultation.UserFullName);
            Assert.Equal("195967001", Assert.Single(consultation.Items).CodedTerm.Codes.Single().Code);
        }

        private class NoAudit : IPartnerApiAuditor, IPatientWorkflowActiveService, ISystemProviderRegisterSuccessPersistence, IAltatecCredentialsProvider
        {
            public void SendPartnerApiAuditEvent(int? cdb, string userIdentifier, string eventType, ImmutableArray<valviRel.GpClinicalSystem.PublicDto.ClientAuditData.NameValuePair> eventParameters, bool isSuccess, string operationDetails, TimeSpan elapsed) { }
            public IObservable<Unit> GetObservableIsPatientWorkflowActive() => Observable.Never<Unit>();
            public bool IsPatientWorkflowActive() => false;
            public void RegisterSuccess(string systemName, string principalSystemIdentifier) { }
            public bool HasEverRegisteredSuccess(string systemName, string principalSystemIdentifier) => true;
            public (string Url, string SupplierId)? GetPartnerConnectionDetails() => ("localhost", "mock");
        }

        /// <summary>
        /// The principal systems over the mock ALTATEC system, joined as CompositionRoot joins them
        /// in mock mode. Only the partner API is reached with the mock set to ALTATEC; the other
        /// principal systems (and the decompiled client) are not, and are left null, as is the code
        /// lookup's web loader unless a test hands in its own lookup.
        /// </summary>
        private static ClinicalSystemProvider _ClinicalSystemProvider(IConfigurationManagerHelper mockSettings = null) =>
            new ClinicalSystemProvider(new SchedulerProvider(_Settings()), _Settings(), valviRel.Host.SystemProviderPollSettings.CreateDefault(),
                _PrincipalSystemApis(mockSettings, null), new PatientDemographicsCache(new TestOutputSystemCalls()));

        private static valviRel.ServiceLayer.Services.MutableAppSettings _Settings(valviRel.Domain.PrincipalSystemType mock = valviRel.Domain.PrincipalSystemType.Altatec) =>
            new valviRel.ServiceLayer.Services.MutableAppSettings(valviRel.Domain.LocationType.EnglandAndNI, valviRel.Domain.VisionRegion.England,
                true, 54321, false, false, ImmutableArray<valviRel.Shared.Classes.Feature>.Empty, false, null, false, false, false, false, false, null, null,
                mock, false, false);

        private static PrincipalSystemApiProvider _PrincipalSystemApis(IConfigurationManagerHelper mockSettings, Action<FileRecordParams> fnOnWrite, TestOutputSystemCalls systemCalls = null, IMedicalCodeProvider codes = null)
        {
            var settings = _Settings();
            systemCalls ??= new TestOutputSystemCalls();
            var schedulers = new SchedulerProvider(settings);
            var host = new NoAudit();
            var accessSet = new PatientAccessSet(new PatientAccessCOMFactory(systemCalls), null,
                MockPatientAccessFactory.CreateTest(mockSettings ?? new NoAppSettings(), systemCalls, null, false, fnOnWrite), settings);
            var pools = new ApiProviderPoolSet(new ApiWrapperFactory(accessSet, new EmptyDrugProvider(), settings, codes ?? new MedicalCodeProvider(null), systemCalls, host, host), systemCalls);
            var partnerApi = new PartnerApiPrincipleSystem(schedulers, settings, valviRel.Host.AltatecPollSettings.CreateDefault(), pools, systemCalls, host, host);
            return new PrincipalSystemApiProvider(partnerApi, null, null, null, null, settings, systemCalls, null, null);
        }

        /// <summary>
        /// Dispose stops the poll, then resets every principal system last; the ones left null
        /// throw there, after everything else is torn down.
        /// </summary>
        private static void _Dispose(ClinicalSystemProvider provider) =>
            Assert.Throws<NullReferenceException>(provider.Dispose);

        private static valviRel.Domain.InitialisationStage _Initialise(ClinicalSystemProvider provider)
        {
            provider.InitialiseSystem();
            return provider.ObserveExistingInitialise(true)
                .FirstAsync(x => x == valviRel.Domain.InitialisationStage.CompletedSuccess || x == valviRel.Domain.InitialisationStage.BeginPatientPoll || x == valviRel.Domain.InitialisationStage.Failed)
                .Timeout(TimeSpan.FromSeconds(30)).Wait();
        }

        // The patient open in the (mock) principal system is found through
        // ClinicalSystemProvider once its initialisation routine has registered and fetched the
        // user and organisation.
        [Fact]
        public void ClinicalSystemProviderFindsThePatientOpenInThePrincipalSystem()
        {
            var provider = _ClinicalSystemProvider();

            var stage = _Initialise(provider);
            var selection = provider.GetPatientSelectionAndDemographics();
            var organisation = provider.GetCachedOrganisation();
            _Dispose(provider);

            Assert.Contains(stage, new[] { valviRel.Domain.InitialisationStage.CompletedSuccess, valviRel.Domain.InitialisationStage.BeginPatientPoll });
            Assert.Equal("A12345", organisation.Result.NationalCode);
            Assert.Equal(10179, selection.PatientSelection.Result.PatientIdentity.GetAltatecIdFor(54321).SystemId);
            Assert.Equal("Mockford", selection.PatientDemographics.Result.PatientName.Surname);
        }

        // A malformed answer from the principal system fails the initialisation: no organisation is
        // cached and the connection is not open.
        [Fact]
        public void MalformedOrganisationAnswerFailsTheInitialisation()
        {
            var malformed = System.IO.Path.GetTempFileName();
            System.IO.File.WriteAllText(malformed, "<OrganisationInformation><OrganisationList>");
            var provider = _ClinicalSystemProvider(new OrganisationFileSetting(malformed));

            var stage = _Initialise(provider);
            var organisation = provider.GetCachedOrganisation();
            var open = provider.ObserveOpenState().FirstAsync().Wait();
            _Dispose(provider);
            System.IO.File.Delete(malformed);

            Assert.Equal(valviRel.Domain.InitialisationStage.Failed, stage);
            Assert.False(organisation.Success);
            Assert.False(open);
        }

        // A practice the user chooses replaces detection: its fixed organisation connection answers
        // (Manual), and it has no open patient.
        [Fact]
        public void AChosenPracticeReplacesTheDetectedPrincipalSystem()
        {
            var apis = _PrincipalSystemApis(null, null);
            var organisation = apis.PerformOnProvider(x => x.GetOrganisation()).Result;
            var user = apis.PerformOnProvider(x => x.GetUser()).Result;

            apis.RegisterUserSelectedOrganisation(organisation, user, ImmutableArray<valviRel.Shared.Classes.Feature>.Empty, false);
            var selection = apis.PerformOnProvider(x => x.GetPatientIdentifier());

            Assert.Equal(valviRel.Domain.PrincipalSystemType.Manual, apis.DetectPrincipalSystemType());
            Assert.Same(organisation, apis.PerformOnProvider(x => x.GetOrganisation()).Result);
            Assert.Null(selection.Result.PatientIdentity);
            Assert.Equal(NoneSelectedReason.NoPatientSelected, selection.Result.NoneSelectedReason);
        }

        // A swap with no patient is refused without asking the principal system.
        [Fact]
        public void SwappingToNoPatientIsRefused()
        {
            var provider = _ClinicalSystemProvider();

            Assert.Equal(valviRel.Domain.SwapPatientState.NoPatientSpecified, provider.SwapPatient(null));
            _Dispose(provider);
        }

        private static (Result result, FileRecordParams written) _WriteNote(int draw)
        {
            FileRecordParams written = null;
            var systemCalls = new TestOutputSystemCalls { Draw = draw };
            var patients = new PatientProvider(_PrincipalSystemApis(null, x => written = x, systemCalls), new PatientDemographicsCache(systemCalls));
            var patient = new valviRel.Shared.Patient.PatientIdentity(new valviRel.Shared.Patient.AltatecId(54321, 10179));
            var note = new ConsultationItem(Guid.NewGuid(), ConsultationItemType.Comment, "Asked to rebook", null);

            return (patients.WriteToRecord(null, patient, CreateConsultation.Generate(ImmutableArray.Create(note)), false), written);
        }

        // A consultation written through the patient provider reaches the principal
        // system's record as a new consultation for that patient.
        [Fact]
        public void WritingAConsultationThroughThePatientProviderFilesItInTheRecord()
        {
            var (result, written) = _WriteNote(draw: 2);

            Assert.True(result.Success, result.Error);
            Assert.Equal("10179", written.XML.GetClassFromString<MedicalRecordType>("test").PatientID);
            Assert.Contains("Asked to rebook", written.XML);
        }

        // A write the principal system does not confirm (outcome 0) is reported as failed.
        [Fact]
        public void AnUnconfirmedWriteIsReportedAsFailed()
        {
            var (result, written) = _WriteNote(draw: 1);

            Assert.NotNull(written);
            Assert.False(result.Success);
        }

        // The mock Vision system: the access factory starts a connection whose calls run on its
        // own worker thread, as the COM API needs.
        [Fact]
        public void MockVisionConnectionRunsItsCallsOnItsOwnThread()
        {
            var factory = new valviRel.SystemProvider.Mock.Vision.MockVisionAccessFactory(
                new valviRel.SystemProvider.INPS.ApiWrapper.VisionLogger(new SystemCalls(), null), new TestOutputSystemCalls());

            var connection = factory.Create();
            string workerThread = null;
            connection.Result.DoWork(api => workerThread = System.Threading.Thread.CurrentThread.Name);
            connection.Result.KillThread();

            Assert.True(connection.Success);
            Assert.StartsWith("INPS COM Thread", workerThread);
        }

        [Fact]
        public void MockRefusesACallFromAnotherSession()
        {
            var access = _MockAccess();
            _Connect(access);

            access.GetCurrentPatientID("not-the-session", out var patientId, out var error, out var outcome);

            Assert.Equal(2, outcome);
            Assert.Equal("Access Denied", error);
            Assert.Equal(int.MinValue, patientId);
        }

        // No patient open: once the mock patients are loaded and none is selected, there is no
        // current patient.
        [Fact]
        public void MockWithNoPatientSelectedReportsNoCurrentPatient()
        {
            var access = _MockAccess();
            var session = _Connect(access);

            access.GetMatchedPatient(session, "all", out var matches, out _, out _);
            access.SwapPatient(session, -1, out _, out _);
            access.GetCurrentPatientID(session, out var patientId, out var error, out var outcome);

            Assert.Equal("10179", Assert.Single(((string)matches).GetClassFromString<PatientMatches>("test").PatientList).DBID);
            Assert.Equal(3, outcome);
            Assert.Equal(-1, patientId);
            Assert.Equal("no patient selected", error);
        }

        [Fact]
        public void RecordMapperRejectsARecordWithoutAPatientId()
        {
            var noRegistration = "<MedicalRecord PatientID=\"1\" />".GetClassFromString<MedicalRecordType>("test");
            var noIds = "<MedicalRecord><Registration><FamilyName>Nobody</FamilyName></Registration></MedicalRecord>".GetClassFromString<MedicalRecordType>("test");

            Assert.Null(MedicalRecordMapper.GetMedicalRecord(noRegistration, null, 54321));
            Assert.Null(MedicalRecordMapper.GetMedicalRecord(noIds, null, null));
            Assert.Null("<MedicalRecord><Registration>".GetClassFromString<MedicalRecordType>("test"));
        }

        [Fact]
        public void MatchedPatientMapsDateOfBirthSexAndRegistration()
        {
            var patient = new PatientMatchesPatient { DBID = "7", FamilyName = "Smith", FirstNames = "Jo", DateOfBirth = "01/02/1980", Sex = "Female" };

            var demographics = MedicalRecordMapper.BuildPatientDemographics(patient, "Registered", 3, null);
            var unknownStatus = MedicalRecordMapper.BuildPatientDemographics(patient, null, 3, null);

            Assert.Equal(new DateTime(1980, 2, 1), demographics.DateOfBirth);
            Assert.Equal(Gender.Female, demographics.Gender);
            Assert.True(demographics.IsRegistered);
            Assert.Null(unknownStatus.IsRegistered);
        }

        // The recorder's sample providers, which need no sound device.
        private class BufferProvider : ISampleProvider
        {
            private readonly float[] _samples;
            public BufferProvider(WaveFormat format, params float[] samples) { WaveFormat = format; _samples = samples; }
            public WaveFormat WaveFormat { get; }
            public int Read(float[] buffer, int offset, int count)
            {
                var n = Math.Min(count, _samples.Length);
                Array.Copy(_samples, 0, buffer, offset, n);
                return n;
            }
        }

        private static ISampleProvider _Recorder(string name, ISampleProvider source)
        {
            var type = typeof(Tandem.Audio.SystemAudioRecorder).Assembly.GetType("Tandem.Audio." + name);
            try
            {
                return (ISampleProvider)Activator.CreateInstance(type, source);
            }
            catch (System.Reflection.TargetInvocationException ex)
            {
                throw ex.InnerException;
            }
        }

        [Fact]
        public void StereoIsMixedDownToMonoAtTheSameRate()
        {
            var mono = _Recorder("ToMonoSampleProvider", new BufferProvider(WaveFormat.CreateIeeeFloatWaveFormat(48000, 2), 1f, 0f, 0.5f, 0.5f, -1f, 1f));
            var buffer = new float[3];

            var read = mono.Read(buffer, 0, 3);

            Assert.Equal(1, mono.WaveFormat.Channels);
            Assert.Equal(48000, mono.WaveFormat.SampleRate);
            Assert.Equal(3, read);
            Assert.Equal(new[] { 0.5f, 0.5f, 0f }, buffer);
        }

        [Fact]
        public void SampleProvidersRejectFormatsTheyCannotProcess()
        {
            Assert.Throws<ArgumentException>(() => _Recorder("ToMonoSampleProvider", new BufferProvider(new WaveFormat(48000, 16, 2))));
            Assert.Throws<ArgumentException>(() => _Recorder("AGCSampleProvider", new BufferProvider(WaveFormat.CreateIeeeFloatWaveFormat(48000, 2))));
        }
    
        /// <summary>SystmOne running for this user and logged in (its window title holds a colon).</summary>
        private class SystmOneRunning : TestOutputSystemCalls, ISystemCalls
        {
            private static readonly ImmutableArray<ProcessInfo> _systmOne = ImmutableArray.Create(ProcessInfo.CreateWithDefaults(4242, "java", "SystmOne GP: Dr Test", isCurrentUserProcess: true));
            public new ImmutableArray<ProcessInfo> GetProcessesByNameAllUsers(string processName) => processName == "java" ? _systmOne : ImmutableArray<ProcessInfo>.Empty;
            public new ImmutableArray<ProcessInfo> GetProcessesByNameForUser(string processName) => GetProcessesByNameAllUsers(processName);
            public new ImmutableArray<ProcessInfoWindowTitles>? GetWindowTitlesForProcessesSafe(ImmutableArray<ProcessInfo> processes) =>
                processes.Select(x => ProcessInfoWindowTitles.CreateFromInfo(x, ImmutableArray.Create(x.MainWindowTitle))).ToImmutableArray();
        }

        /// <summary>
        /// SystmOne's end of the client integration socket: each request written gets the answer
        /// the test gives for its Function, as one line.
        /// </summary>
        private class SystmOneSocket : System.IO.Stream, ISystmOneStreamFactory
        {
            private readonly Func<string, string> _answer;
            private readonly System.IO.MemoryStream _written = new System.IO.MemoryStream();
            private byte[] _reply = new byte[0];
            private int _read;
            public SystmOneSocket(Func<string, string> answer) => _answer = answer;
            public System.IO.Stream Create() => this;
            public override void Write(byte[] buffer, int offset, int count) => _written.Write(buffer, offset, count);
            public override void Flush()
            {
                var request = System.Text.Encoding.UTF8.GetString(_written.ToArray());
                _written.SetLength(0);
                var function = System.Text.RegularExpressions.Regex.Match(request, "<Function>(\\w+)</Function>").Groups[1].Value;
                _reply = System.Text.Encoding.UTF8.GetBytes(_answer(function) + "\n");
                _read = 0;
            }
            public override int Read(byte[] buffer, int offset, int count)
            {
                var n = Math.Min(count, _reply.Length - _read);
                Array.Copy(_reply, _read, buffer, offset, n);
                _read += n;
                return n;
            }
            public override bool CanRead => true;
            public override bool CanWrite => true;
            public override bool CanSeek => false;
            public override long Length => throw new NotSupportedException();
            public override long Position { get => throw new NotSupportedException(); set => throw new NotSupportedException(); }
            public override long Seek(long offset, System.IO.SeekOrigin origin) => throw new NotSupportedException();
            public override void SetLength(long value) => throw new NotSupportedException();
        }

        private class SystmOneHost : ISystmOneApiKeyProvider, ISystmOneStableUserIdProvider, IGPSoCAuditor
        {
            public WrappedResult<string> GetSystmOneApiKey() => WrappedResult.Create("key-1");
            public string GetStableIdForUser() => "user-1";
            public void SendGpSocAuditEvent(string principalSystemName, string nationalCode, string userIdentifier, string eventType, ImmutableArray<valviRel.GpClinicalSystem.PublicDto.ClientAuditData.NameValuePair> eventParameters, bool isSuccess, string operationDetails, TimeSpan elapsed) { }
        }

        /// <summary>The web API as the CTV3 mapping cache calls it: no mappings.</summary>
        private class NoCtv3Mappings : System.Runtime.Remoting.Proxies.RealProxy
        {
            public NoCtv3Mappings() : base(typeof(valviRel.ServiceLayer.Interfaces.IApiClient)) { }
            public override System.Runtime.Remoting.Messaging.IMessage Invoke(System.Runtime.Remoting.Messaging.IMessage msg)
            {
                var call = (System.Runtime.Remoting.Messaging.IMethodCallMessage)msg;
                var answer = call.MethodName == "GetCtv3Mappings"
                    ? System.Threading.Tasks.Task.FromResult(WrappedResult.Create(new System.Net.Http.HttpResponseMessage { Content = new System.Net.Http.StringContent("[]", System.Text.Encoding.UTF8, "application/json") }))
                    : null;
                return new System.Runtime.Remoting.Messaging.ReturnMessage(answer, null, 0, call.LogicalCallContext, call);
            }
        }

        private const string _systmOneOrganisation = "<ClientIntegrationResponse><Function>GetOrganisationMetadata</Function><Response>" +
            "<Site><ID>A81001</ID><Name>Leeds Surgery</Name></Site><User><Title>Dr</Title><FirstName>Gail</FirstName><Surname>Test</Surname><UserName>gtest</UserName><Role>GP</Role></User>" +
            "</Response></ClientIntegrationResponse>";

        private const string _systmOneRecord = "<ClientIntegrationResponse><Function>GetPatientRecord</Function><Response>" +
            "<Identity><NHSNumber>9434765919</NHSNumber></Identity><Demographics><FirstName>Ann</FirstName><Surname>Smith</Surname><Sex>F</Sex></Demographics>" +
            "<Clinical><Event><DateTime>2024-01-05T10:00:00</DateTime><DoneBy>Dr Jones</DoneBy><ClinicalCode><Code><Code>195967001</Code><Scheme>Snomed</Scheme><Term>Asthma</Term></Code><ProblemUID>0d355345ae834e52</ProblemUID><ProblemSeverity>Minor</ProblemSeverity></ClinicalCode></Event></Clinical>" +
            "</Response></ClientIntegrationResponse>";

        private static SystmOneApiPrincipalSystem _SystmOne(Func<string, string> recordAnswer)
        {
            var settings = _Settings();
            var systemCalls = new SystmOneRunning();
            var host = new SystmOneHost();
            var socket = new SystmOneSocket(function => function switch
            {
                "GetFunctions" => "<ClientIntegrationResponse><Function>GetFunctions</Function><DeviceID>dev-1</DeviceID><Response><Function>GetPatientRecord</Function></Response></ClientIntegrationResponse>",
                "GetOrganisationMetadata" => _systmOneOrganisation,
                _ => recordAnswer(function),
            });
            return new SystmOneApiPrincipalSystem(new SchedulerProvider(settings), systemCalls, host, valviRel.Host.SystmOnePollSettings.CreateDefault(), socket, new NoAudit(),
                host, new SystmOneLogger(systemCalls, settings), host, settings, (valviRel.ServiceLayer.Interfaces.IApiClient)new NoCtv3Mappings().GetTransparentProxy());
        }

        // A SystmOne answer is read into the medical record model through the principal system,
        // after it registers on the socket; a malformed answer fails the read.
        [Fact]
        public void SystmOneRecordIsReadThroughThePrincipalSystemAndAMalformedAnswerFails()
        {
            var patient = new PatientIdentity(new NhsNumber("9434765919"));
            using var systmOne = _SystmOne(_ => _systmOneRecord);

            var record = systmOne.GetMedicalRecordComplete(patient);

            Assert.True(record.Success, record.Error);
            Assert.Equal("Smith", record.Result.PatientDemographics.PatientName.Surname);
            var problems = systmOne.GetActiveProblems(patient);
            Assert.True(problems.Success, problems.Error);
            Assert.Equal("195967001", Assert.Single(problems.Result).CodedTerm.Codes.Single().Code);

            using var broken = _SystmOne(_ => "<ClientIntegrationResponse><Function>GetPatientRecord</Function><Response>");
            var failed = broken.GetMedicalRecordComplete(patient);

            Assert.False(failed.Success);
            Assert.Equal("Could not parse XML", failed.Error);
        }
    
        private class VisionCodes : valviRel.SystemProvider.INPS.ApiWrapper.IVisionApiCodesProvider
        {
            public (string SupplierCode, string SystemCode)? GetVisionApiCodes() => ("supplier-1", "system-1");
        }

        // The mock Vision system (mock set to Vision): its canned answers give the
        // organisation, the patient open in Vision and their demographics.
        [Fact]
        public void ClinicalSystemProviderFindsThePatientOpenInTheMockVisionSystem()
        {
            var settings = _Settings(valviRel.Domain.PrincipalSystemType.Vision);
            var systemCalls = new TestOutputSystemCalls();
            var logger = new valviRel.SystemProvider.INPS.ApiWrapper.VisionLogger(systemCalls, null);
            var wrapper = new valviRel.SystemProvider.INPS.ApiWrapper.VisionComApiWrapper(new valviRel.SystemProvider.INPS.ApiWrapper.VisionAccessSelectorFactory(settings, null,
                new valviRel.SystemProvider.Mock.Vision.MockVisionAccessFactory(logger, systemCalls)), settings, new VisionCodes(), logger);
            var vision = new valviRel.SystemProvider.INPS.ApiWrapper.VisionComApiPrincipalSystem(new SchedulerProvider(settings), valviRel.Host.VisionPollSettings.CreateDefault(), wrapper, new SystmOneHost(), settings);
            var provider = new ClinicalSystemProvider(new SchedulerProvider(settings), settings, valviRel.Host.SystemProviderPollSettings.CreateDefault(),
                new PrincipalSystemApiProvider(null, null, null, vision, null, settings, systemCalls, null, null), new PatientDemographicsCache(systemCalls));

            var stage = _Initialise(provider);
            var selection = provider.GetPatientSelectionAndDemographics();
            var organisation = provider.GetCachedOrganisation();
            _Dispose(provider);
            wrapper.CloseConnection();

            Assert.Contains(stage, new[] { valviRel.Domain.InitialisationStage.CompletedSuccess, valviRel.Domain.InitialisationStage.BeginPatientPoll });
            Assert.Equal("V81999", organisation.Result.NationalCode);
            Assert.Equal(4321, selection.PatientSelection.Result.PatientIdentity.GetVisionIdFor("V81999").PatientId);
            Assert.Equal("Mockley", selection.PatientDemographics.Result.PatientName.Surname);
            Assert.Equal("9434765870", selection.PatientDemographics.Result.PatientIdentity.GetNhsNumber());
        }

        /// <summary>
        /// The GPSoC services the transactions go through: the server's SOAP proxy (answers per
        /// call type, requests recorded) and the signing of the local listener's request.
        /// </summary>
        private class GPSoCServices : valviRel.SystemProvider.ALTATEC.GPSoC.IAltatecGPSoCCredentialsProvider,
            valviRel.Domain.IAltatecSystemOrganisation, valviRel.ServiceLayer.Interfaces.IApplicationContextProvider, valviRel.ServiceLayer.Interfaces.IApplicationContext
        {
            public Func<valviRel.SystemProvider.ALTATEC.GPSoC.ApiType, string> Answer { get; set; } = _ => "<Response />";
            public System.Collections.Generic.List<(string nationalCode, string user, valviRel.SystemProvider.ALTATEC.GPSoC.ApiType type, ImmutableArray<valviRel.SystemProvider.ALTATEC.GPSoC.ApiParameter> parameters)> Sent { get; } = new();

            public string GetCertificateName() => "valvirel.com";
            public (string Url, string CompanyId)? GetGPSoCDetails() => null;
            public (string SecurityToken, string Signature)? SignGetCurrentPatientRequest(string digest) => ("token", "signature");
            public valviRel.SystemProvider.ALTATEC.GPSoC.TransactionResult GetSoapResponse(string nationalCode, string userLogonName, valviRel.SystemProvider.ALTATEC.GPSoC.ApiType type, ImmutableArray<valviRel.SystemProvider.ALTATEC.GPSoC.ApiParameter> parameters)
            {
                Sent.Add((nationalCode, userLogonName, type, parameters));
                return valviRel.SystemProvider.ALTATEC.GPSoC.TransactionResult.FromRawXml(System.Net.HttpStatusCode.OK, Answer(type), true);
            }

            public int CDB => 54321;
            public string NationalCode => "A12345";
            public string Name => "Mock Surgery";
            public string PhoneNumber => null;
            public valviRel.Domain.Address Address => valviRel.Domain.Address.Empty;
            public ImmutableArray<valviRel.Domain.IPrincipalSystemUser> Users => ImmutableArray<valviRel.Domain.IPrincipalSystemUser>.Empty;
            public valviRel.Domain.PrincipalSystemConnectionType ConnectionType => valviRel.Domain.PrincipalSystemConnectionType.AltatecGPSoC;
            public bool HasLocalSystemConnection => false;
            public valviRel.ServiceLayer.Interfaces.IApplicationContext GetContext() => this;
            public string ApplicationName => "test";
            public Version ApplicationVersion => null;
            public Version ChainVersion => null;
            public Version UpdaterVersion => null;
            public string MachineId => "machine-1";
        }

        /// <summary>The web API as the organisation lookup calls it: the practice and its GPSoC user.</summary>
        private class GPSoCOrganisations : System.Runtime.Remoting.Proxies.RealProxy
        {
            public GPSoCOrganisations() : base(typeof(valviRel.ServiceLayer.Interfaces.IApiClient)) { }
            public override System.Runtime.Remoting.Messaging.IMessage Invoke(System.Runtime.Remoting.Messaging.IMessage msg)
            {
                var call = (System.Runtime.Remoting.Messaging.IMethodCallMessage)msg;
                const string json = "{\"Organisations\":[{\"NationalCode\":\"A12345\",\"CDB\":54321,\"UserCredentials\":[{\"GPSoCUserLogOnName\":\"gp1\",\"GPSoCUserDisplayName\":\"Dr Gail\"}]}]}";
                var answer = call.MethodName == "GetAltatecOrganisationUserDetails"
                    ? System.Threading.Tasks.Task.FromResult(WrappedResult.Create(new System.Net.Http.HttpResponseMessage { Content = new System.Net.Http.StringContent(json, System.Text.Encoding.UTF8, "application/json") }))
                    : null;
                return new System.Runtime.Remoting.Messaging.ReturnMessage(answer, null, 0, call.LogicalCallContext, call);
            }
        }

        /// <summary>
        /// The server-only GPSoC connection to one practice, joined as CompositionRoot joins it.
        /// </summary>
        private static IAltatecGPSoCPrincipleSystem _GPSoC(GPSoCServices services)
        {
            var settings = _Settings();
            var systemCalls = new TestOutputSystemCalls();
            var entry = new valviRel.SystemProvider.GPSoC.TransactionEntry.EntryTransactionIm(new valviRel.SystemProvider.GPSoC.TransactionEntry.LocalAltatecGPSoCService(systemCalls), services);
            var lookup = new valviRel.SystemProvider.ALTATEC.GPSoC.AltatecSystemOrganisationLookup((valviRel.ServiceLayer.Interfaces.IApiClient)new GPSoCOrganisations().GetTransparentProxy(), services);
            return new AltatecGPSoCPrincipleSystemFixedServerOnlyFactory(new SchedulerProvider(settings), null, entry, lookup, new MedicalCodeProvider(null), new EmptyDrugProvider(), systemCalls,
                services, settings, valviRel.Host.AltatecPollSettings.CreateDefault(), new valviRel.SystemProvider.ALTATEC.GPSoC.AltatecGPSoCLogger(systemCalls, settings)).Create(services);
        }

        private static string _Payload(string xml) => $"<Response><Payload>{System.Security.SecurityElement.Escape(xml)}</Payload></Response>";

        // A GPSoC demographics transaction is built from the patient's NHS number for the
        // practice and user the organisation lookup validated, and its answer is parsed.
        [Fact]
        public void GPSoCTransactionIsBuiltFromThePatientAndItsAnswerParsed()
        {
            var services = new GPSoCServices();
            var demographicsXml = System.IO.File.ReadAllText(System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "ALTATEC", "MockData", "PatientDemographics.xml"));
            services.Answer = type => type == valviRel.SystemProvider.ALTATEC.GPSoC.ApiType.GetPatientDemographics ? _Payload(demographicsXml) : "<Response />";

            var demographics = _GPSoC(services).GetPatientDemographics(new PatientIdentity(new NhsNumber("9434765919")));

            Assert.True(demographics.Success, demographics.Error);
            Assert.Equal("Mockford", demographics.Result.PatientName.Surname);
            Assert.Equal("Ann Marie", demographics.Result.PatientName.FirstNames);
            var sent = services.Sent.Last();
            Assert.Equal(("A12345", "gp1", valviRel.SystemProvider.ALTATEC.GPSoC.ApiType.GetPatientDemographics), (sent.nationalCode, sent.user, sent.type));
            Assert.Equal("9434765919", Assert.Single(sent.parameters, x => x.Type == valviRel.SystemProvider.ALTATEC.GPSoC.ApiParameter.ParameterType.NHSNumber).Value);
        }

        // A GPSoC answer whose payload is not the record asked for, or one the server refuses for
        // the practice, fails the call with its own message.
        [Fact]
        public void MalformedOrRefusedGPSoCAnswersFailTheCall()
        {
            var patient = new PatientIdentity(new NhsNumber("9434765919"));
            var services = new GPSoCServices();
            var gpsoc = _GPSoC(services);

            services.Answer = type => type == valviRel.SystemProvider.ALTATEC.GPSoC.ApiType.GetPatientDemographics ? _Payload("<PatientMatches />") : "<Response />";
            var malformed = gpsoc.GetPatientDemographics(patient);
            services.Answer = type => type == valviRel.SystemProvider.ALTATEC.GPSoC.ApiType.GetPatientDemographics ? "<Response><Error code=\"FailedPracticeAccessDenied\">denied</Error></Response>" : "<Response />";
            var refused = gpsoc.GetPatientDemographics(patient);

            Assert.False(malformed.Success);
            Assert.StartsWith("Could not parse", malformed.Error);
            Assert.False(refused.Success);
            Assert.Equal(valviRel.Domain.MessageType.AccessDeniedToAPI, refused.MessageType);
        }

        // Through GPSoC the consultation goes out with the patient's NHS number as a record
        // XML; only an "OK" answer counts as written, and a consultation already in the record
        // counts as written too (a retried write).
        [Fact]
        public void GPSoCWriteToRecordNeedsAnOkAndTakesAnExistingConsultationAsWritten()
        {
            var services = new GPSoCServices();
            var gpsoc = _GPSoC(services);
            var patient = new PatientIdentity(new NhsNumber("9434765919"));
            var consultation = CreateConsultation.Generate(ImmutableArray.Create(new ConsultationItem(Guid.NewGuid(), ConsultationItemType.Comment, "Asked to rebook", null)));
            Result Write(string answer)
            {
                services.Answer = type => type == valviRel.SystemProvider.ALTATEC.GPSoC.ApiType.WriteToRecord ? answer : "<Response />";
                return gpsoc.WriteToRecord(null, patient, consultation, false);
            }

            var written = Write("<Response><SimpleMessage>OK</SimpleMessage></Response>");
            var sent = services.Sent.Last();
            var existing = Write("<Response><Error code=\"ConsultationAlreadyExists\">Duplicate</Error></Response>");
            var notConfirmed = Write("<Response><SimpleMessage>Pending</SimpleMessage></Response>");

            Assert.True(written.Success, written.Error);
            Assert.Equal("9434765919", sent.parameters.Single(x => x.Type == valviRel.SystemProvider.ALTATEC.GPSoC.ApiParameter.ParameterType.NHSNumber).Value);
            Assert.Contains("Asked to rebook", sent.parameters.Single(x => x.Type == valviRel.SystemProvider.ALTATEC.GPSoC.ApiParameter.ParameterType.WriteToRecordXml).Value);
            Assert.True(existing.Success, existing.Error);
            Assert.False(notConfirmed.Success);
        }

        // The current patient from the local GPSoC listener: the request is built from the template,
        // signed and posted to this machine's listener; its answer gives the NHS number with the
        // practice's code, or a "no current patient" failure, which means no patient is open.
        [Fact]
        public void GPSoCCurrentPatientIsReadAndNoPatientOpenIsRecognised()
        {
            var answers = new[]
            {
                "<Response xmlns:q1=\"urn:test\"><Payload><q1:id uri=\"urn:nhs-uk:identity:ods:A12345\" /><Type>NHS</Type><Value>9434765919</Value></Payload></Response>",
                "<Response><Error code=\"FailedEnsureGpSystemConnectionNoCurrentPatient\">No patient</Error></Response>"
            };
            var requests = new System.Collections.Generic.List<string>();
            var listener = new System.Net.HttpListener();
            listener.Prefixes.Add("http://localhost:8093/");
            listener.Start();
            var serve = System.Threading.Tasks.Task.Run(() =>
            {
                foreach (var answer in answers)
                {
                    var context = listener.GetContext();
                    requests.Add(new System.IO.StreamReader(context.Request.InputStream).ReadToEnd());
                    var bytes = System.Text.Encoding.UTF8.GetBytes(answer);
                    context.Response.OutputStream.Write(bytes, 0, bytes.Length);
                    context.Response.Close();
                }
            });
            var systemCalls = new TestOutputSystemCalls();
            var entry = new valviRel.SystemProvider.GPSoC.TransactionEntry.EntryTransactionIm(new valviRel.SystemProvider.GPSoC.TransactionEntry.LocalAltatecGPSoCService(systemCalls), new GPSoCServices());
            var logger = new valviRel.SystemProvider.ALTATEC.GPSoC.AltatecGPSoCLogger(systemCalls, _Settings());

            var open = valviRel.SystemProvider.GPSoC.TransactionEntry.EntryTransactionImExtensions.GetCurrentPatient(entry, logger);
            var none = valviRel.SystemProvider.GPSoC.TransactionEntry.EntryTransactionImExtensions.GetCurrentPatient(entry, logger);
            serve.Wait(TimeSpan.FromSeconds(10));
            listener.Stop();

            Assert.Equal(valviRel.SystemProvider.GPSoC.TransactionEntry.GetCurrentPatientResult.Type.RespondedAllKnown, open.ResultType);
            Assert.Equal(("9434765919", "A12345"), (open.NHSNumber, open.NationalCode));
            Assert.Equal(valviRel.SystemProvider.GPSoC.TransactionEntry.GetCurrentPatientResult.Type.RespondedNoSelectedPatient, none.ResultType);
            Assert.Contains("value=\"token\"", requests[0]);
            Assert.Contains("value=\"signature\"", requests[0]);
            Assert.DoesNotContain("AltatecTestHarness", requests[0]);
        }

        // The new id of an appointment message is read back, as a status change, as the id it
        // was built with.
        [Fact]
        public void AppointmentMessageNewIdIsReadBackAsTheStatusId()
        {
            var flags = System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic;
            var helper = typeof(AlnoLor.ChangeSlotStatusMessage).Assembly.GetType("AlnoLor.EMPaccFormattingHelper");
            var xml = new System.Xml.XmlDocument();
            xml.LoadXml((string)helper.GetMethod("AppointmentMessage", flags).Invoke(null, new object[] { "12", "3", "7", "5" }));

            var message = (AlnoLor.ChangeSlotStatusMessage)Activator.CreateInstance(typeof(AlnoLor.ChangeSlotStatusMessage), flags, null, new object[] { xml }, null);

            Assert.Equal(5, message.NewStatusId);
        }

        // A message sent for a CDB, as MessageSender writes it, reaches a receiver of that CDB
        // that checks the sender. It is handed to the receiver as the sender's own copy, so
        // nothing is broadcast.
        [Fact]
        public void AMessageSentForACdbReachesTheReceiverOfThatCdb()
        {
            var receiver = new AlnoLor.MessageReceiver(45123, "54321", null);
            var received = new System.Collections.Generic.List<string>();
            receiver.MessageReceived += (_, e) => received.Add(e.Message);
            var sent = System.Text.Encoding.UTF8.GetBytes("<ALTATECMsg Info=\"cdb:54321\" Compressed=\"0\"><Msg><![CDATA[<Hello />]]></Msg></ALTATECMsg>");

            typeof(AlnoLor.MessageReceiver).GetMethod("SendFromSelf", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic)
                .Invoke(receiver, new object[] { sent, sent.Length });

            Assert.Equal("<Hello />", Assert.Single(received));
        }

        /// <summary>An interface whose calls are answered by name.</summary>
        private class Answers : System.Runtime.Remoting.Proxies.RealProxy
        {
            private readonly Func<string, object> _answer;
            public Answers(Type type, Func<string, object> answer) : base(type) => _answer = answer;
            public override System.Runtime.Remoting.Messaging.IMessage Invoke(System.Runtime.Remoting.Messaging.IMessage msg)
            {
                var call = (System.Runtime.Remoting.Messaging.IMethodCallMessage)msg;
                return new System.Runtime.Remoting.Messaging.ReturnMessage(_answer(call.MethodName), null, 0, call.LogicalCallContext, call);
            }
        }

        // With Vision's legacy demographics preferred, the partner search that fills in the
        // patient's Vision id runs after the partner login.
        [Fact]
        public void VisionLegacyDemographicsWithConsentSearchesThePartnerApiLoggedIn()
        {
            var settings = new valviRel.ServiceLayer.Services.MutableAppSettings(valviRel.Domain.LocationType.EnglandAndNI, valviRel.Domain.VisionRegion.England,
                true, 54321, false, false, ImmutableArray.Create(new valviRel.Shared.Classes.Feature(valviRel.Shared.Constants.FeatureName.VisionPreferLegacyApiForDemographics, true)),
                false, null, false, false, false, false, false, null, null, valviRel.Domain.PrincipalSystemType.Vision, false, false);
            var organisation = new GPSoCServices();
            var user = (valviRel.Domain.IPrincipalSystemUser)new Answers(typeof(valviRel.Domain.IPrincipalSystemUser), _ => null).GetTransparentProxy();
            var legacy = new Answers(typeof(valviRel.SystemProvider.INPS.ApiWrapper.IVisionApiPrincipalSystem), name => name switch
            {
                "GetOrganisation" => SystemProviderResult.Create<valviRel.Domain.IPrincipalSystemOrganisation>(organisation),
                "GetUser" => SystemProviderResult.Create(user),
                _ => null,
            });
            var calls = new System.Collections.Generic.List<string>();
            var partner = new Answers(typeof(valviRel.SystemProvider.INPS.PartnerApi.IVisionPartnerApiWrapper), name =>
            {
                calls.Add(name);
                return name == "Login"
                    ? SystemProviderResult.Create(new valviRel.GpClinicalSystem.PublicDto.VisionPartnerApi.VisionLoginResponse())
                    : SystemProviderResult.Create(ImmutableList<MatchedPatientDemographics>.Empty);
            });
            var vision = new valviRel.SystemProvider.INPS.PartnerApi.VisionPartnerApiPrincipalSystem(new SchedulerProvider(settings), valviRel.Host.VisionPollSettings.CreateDefault(), settings, null,
                (valviRel.SystemProvider.INPS.PartnerApi.IVisionPartnerApiWrapper)partner.GetTransparentProxy(),
                (valviRel.SystemProvider.INPS.ApiWrapper.IVisionApiPrincipalSystem)legacy.GetTransparentProxy());

            vision.GetPatientDemographicsWithConsentRecord(valviRel.Domain.OrganisationData.Create(1, "A12345", null, null), new PatientIdentity(new NhsNumber("9434765919")));

            Assert.Equal(new[] { "Login", "PatientSearch" }, calls);
        }
}
}
