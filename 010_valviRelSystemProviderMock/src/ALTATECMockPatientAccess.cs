using Valvirel.Library.Extensions;
using valviRel.Shared;
using valviRel.Shared.MedicalRecord;
using valviRel.Shared.Patient;
using valviRel.Shared.Xml;
using valviRel.SystemProvider.ALTATEC;
using EM_PACC;
using System;
using System.CodeDom.Compiler;
using System.Collections.Immutable;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Xml;
using System.Xml.Serialization;

namespace valviRel.SystemProvider.Mock
{
    public class ALTATECMockPatientAccess : IPatientAccess_20100519
    {
        private const string _rootDir = @"ALTATEC\MockData";
        private static readonly string _sessionID = Guid.NewGuid().ToString();
        private static readonly string _loginID = Guid.NewGuid().ToString();
        private static readonly string _userDetails = $@"{ALTATECMockPatientAccess._rootDir}\UserDetails.xml";
        private static readonly string _organisation = $@"{ALTATECMockPatientAccess._rootDir}\Organisation.xml";
        private static readonly string _medicalRecord = $@"{ALTATECMockPatientAccess._rootDir}\MedicalRecord.xml";
        private static readonly string _appointmentSessions = $@"{ALTATECMockPatientAccess._rootDir}\AppointmentSessions.xml";
        private static readonly string _bookedAppointment = $@"{ALTATECMockPatientAccess._rootDir}\BookedAppointment.xml";
        private static readonly string _bookedPatients = $@"{ALTATECMockPatientAccess._rootDir}\BookedPatients.xml";
        private static readonly string _slotsForSession = $@"{ALTATECMockPatientAccess._rootDir}\SlotsForSession.xml";
        private static readonly string _appointmentConfiguration = $@"{ALTATECMockPatientAccess._rootDir}\AppointmentConfiguration.xml";
        private static readonly string _patientAppointmentList = $@"{ALTATECMockPatientAccess._rootDir}\PatientAppointmentList.xml";
        private static readonly string _matchedPatients = $@"{ALTATECMockPatientAccess._rootDir}\MatchedPatients.xml";
        private static readonly string _codedRecord = $@"{ALTATECMockPatientAccess._rootDir}\CodedRecord.xml";
        private static readonly string _changedPatients = $@"{ALTATECMockPatientAccess._rootDir}\ChangedPatientsDemographics.xml";
        private static readonly string _changedPatientMR = $@"{ALTATECMockPatientAccess._rootDir}\ChangedPatientsMedicalRecords.xml";
        private static readonly string _patientDemographics = $@"{ALTATECMockPatientAccess._rootDir}\PatientDemographics.xml";
        private static readonly string _patientSequence = $@"{ALTATECMockPatientAccess._rootDir}\PatientSequence.xml";

        #region Internal dependencies
        private readonly IConfigurationManagerHelper _configurationManagerHelper;
        private readonly ISystemCalls _systemCalls;
        private readonly IDrugProvider _drugProvider;
        private readonly bool _addThreadSleep;
        private readonly Action<FileRecordParams> _fnOnWrite;
        #endregion

        #region Internal State
        private readonly MockOverride _mockOverride = new MockOverride();

        class MockOverride
        {
            public ImmutableList<(string fp, string text, MedicalRecord mapped)> LoadedRecords;
            public (bool ActiveValue, IPatientDemographicsBasic Patient) CurrentPatient;
            public (string fp, string text, MedicalRecord record)? FindRecord(int systemId) => this.LoadedRecords?
                .Where(x => x.mapped.PatientDemographics.PatientIdentity.GetAllAltatecIds().Any(eid => eid.SystemId == systemId))
                .Select(x => ((string fp, string text, MedicalRecord record)?)x)
                .FirstOrDefault();
        }
        #endregion

        public ALTATECMockPatientAccess(
            IConfigurationManagerHelper configurationManagerHelper,
            ISystemCalls systemCalls,
            IDrugProvider drugProvider,
            bool addThreadSleep,
            Action<FileRecordParams> fnOnWrite)
        {
            this._configurationManagerHelper = configurationManagerHelper;
            this._systemCalls = systemCalls;
            this._drugProvider = drugProvider;
            this._addThreadSleep = addThreadSleep;
            this._fnOnWrite = fnOnWrite;
        }

        #region API Implementation
        public string ServerAddress => "127.0.0.1";
        public string CurrentSessionID => ALTATECMockPatientAccess._sessionID;
        public string CurrentDataBaseName { get; private set; }

        public object InitializeWithID(int applicationType, string address, string uci, string volumeGroup, string databaseName, string SupplierID, out object CDB, out object productName, out object version, out object loginID, out object error, out object outcome, out object sessionID)
        {
            this._Sleep();
            this.CurrentDataBaseName = databaseName;
            CDB = this.CurrentDataBaseName;
            productName = "ALTATECWeb";
            version = "3.2";
            loginID = _loginID;
            error = "";
            outcome = "4";
            sessionID = CurrentSessionID;
            return 0;
        }



        public object GetCurrentUser(string sessionID, out object UserDetails, out object error, out object outcome)
        {
            return this._SetAPIOutputs(
                sessionID,
                out UserDetails,
                out error,
                out outcome,
                _userDetails);
        }

        public object GetOrganisation(string sessionID, out object organisation, out object error, out object outcome)
        {
            string path = this._AltatecXmlPath("MockOrganisationPath", _organisation);
            return this._SetAPIOutputs(
                sessionID,
                out organisation,
                out error,
                out outcome,
                path,
                xml => xml.Replace("@@EMISORGID@@", this.CurrentDataBaseName)
                    .Replace("@@PracticeName@@", $"The Valvirel Practice ({this.CurrentDataBaseName})"));
        }

        public object GetCurrentPatientID(string sessionID, out int number, out object error, out object outcome)
        {
            this._Sleep(100);
            if (sessionID != CurrentSessionID)
            {
                outcome = 2;
                error = "Access Denied";
                number = Int32.MinValue;
            }
            else
            {
                if (this._mockOverride.CurrentPatient.ActiveValue)
                {
                    var patient = this._mockOverride.CurrentPatient.Patient?.PatientIdentity?.GetAllAltatecIds().FirstOrDefault();
                    if (patient != null)
                    {
                        outcome = 1;
                        error = "";
                        number = patient.SystemId;
                    }
                    else
                    {
                        outcome = 3;
                        number = -1;
                        error = "no patient selected";
                    }
                }
                else
                {
                    outcome = 1;
                    error = "";
                    var extractedId = this._GetXMLString(_medicalRecord).GetFirstIntegerFromString();
                    number = extractedId.TryParseToInt(10179);
                }
            }
            return 0;
        }

        public object GetPatientDemographics(string sessionID, int number, out object xml, out object error, out object outcome)
        {
            var loadedRecord = this._mockOverride.FindRecord(number);
            if (loadedRecord.HasValue)
            {
                outcome = 1;
                error = "";
                xml = loadedRecord.Value.text;
                return 0;
            }
            string path = this._AltatecXmlPath("MockPatientDemographicsPath", _patientDemographics);
            return this._SetAPIOutputs(
                sessionID,
                out xml,
                out error,
                out outcome,
                path,
                demographics => this._OverridePatientId(demographics, number));
        }

        public object GetMedicalRecord(string sessionID, int number, out object MedicalRecord, out object error, out object outcome)
        {
            this._Sleep();
            if (sessionID != CurrentSessionID)
            {
                outcome = 2;
                error = "Access Denied";
                MedicalRecord = "";
                return 0;
            }
            else
            {
                outcome = 1;
                error = "";
                var patientIdentity = this._mockOverride.FindRecord(number);
                MedicalRecord = patientIdentity != null ? patientIdentity.Value.text : this._OverridePatientId(this._GetXMLString(this._AltatecXmlPath("MockRecordPath", _medicalRecord)), number);
            }
            return 0;
        }

        public object SwapPatient(string sessionID, int patientID, out object error, out object outcome)
        {
            // deselect
            if (this._mockOverride.LoadedRecords != null && patientID == -1)
            {
                this._mockOverride.CurrentPatient = (true, null);
                outcome = -1;
                error = "";
                return 0;
            }
            // select
            var record = this._mockOverride.FindRecord(patientID);
            if (record != null)
            {
                this._mockOverride.CurrentPatient = (true, record.Value.record.PatientDemographics);
                outcome = 1;
                error = "";
                return 0;
            }
            return this._SetAPIOutputs(
                sessionID,
                out error,
                out outcome);
        }

        public object GetMatchedPatient(string sessionID, string matchTerm, out object matches, out object error, out object outcome)
        {
            if (matchTerm == "all")
            {
#pragma warning disable CS0618 // Type or member is obsolete
                this._LoadAllMockPatients();
                var result = new PatientMatches
                {
                    PatientList = this._mockOverride.LoadedRecords
                        .Select(x => x.mapped)?.Select(x =>
                        {
                            var patientDemographics = x.PatientDemographics;
                            var patientIdentity = patientDemographics.PatientIdentity;
                            var patientName = patientDemographics.PatientName;
                            return new PatientMatchesPatient
                            {
                                DBID = patientIdentity.GetAllAltatecIds().FirstOrDefault()?.SystemId.ToString(),
                                Title = patientName.Title,
                                FirstNames = patientName.FirstNames,
                                FamilyName = patientName.Surname,
                                CallingName = patientName.CallingName,
                                DateOfBirth = patientDemographics.DateOfBirth?.ToString("dd/MM/yyyy"),
                                Sex = ALTATECMockPatientAccess.GetGender(patientDemographics.Gender),
                            };
                        })?.ToArray(),
                    PeopleList = new PersonType[0],
                };
                outcome = 1;
                error = "";
                matches = result.GetStringFromClass(false);
#pragma warning restore CS0618 // Type or member is obsolete
            }
            else
            {
                var path = this._AltatecXmlPath("MockMatchedPatientsPath", _matchedPatients);
                return this._SetAPIOutputs(
                    sessionID,
                    out matches,
                    out error,
                    out outcome,
                    path);
            }
            return 0;
        }

        private void _LoadAllMockPatients()
        {
            if (this._mockOverride.LoadedRecords != null) return;

            var cdb = this.CurrentDataBaseName.TryParseInt();
            this._mockOverride.LoadedRecords = this._systemCalls.DirectoryGetFiles(this._CombineDirectoryAndPath(_rootDir), "*.xml", true)
                  .Select(fp =>
                  {
                      var fileContent = this._systemCalls.FileReadAllText(fp);
                      if (!(fileContent?.StartsWith("<MedicalRecord PatientID=") ?? false)) return null;
                      var xml = fileContent.GetClassFromString<MedicalRecordType>("ALTATECMockAPI");
                      if (xml == null) return null;
                      var mapped = MedicalRecordMapper.GetMedicalRecord(xml, this._drugProvider, cdb: cdb);
                      if (mapped == null) return null;
                      return new { fp, text = fileContent, mapped };
                  })
                  .WhereNotNull()
                  .ToImmutableList(x => (x.fp, x.text, x.mapped))
                  .GroupBy(data =>
                  {
                      var identity = data.mapped.PatientDemographics.PatientIdentity;
                      var altatecIds = identity.GetAllAltatecIds().Select(eid => eid.SystemId.ToString()).OrderBySafe();
                      return new[] { identity.GetNhsNumber() }.Concat(altatecIds).ToSeperatedString(" | ", null);
                  })
                  .Select(data => data.OrderByDescending(x => x.text.Length).First())
                  .OrderBySafe(x => x.mapped.PatientDemographics.DateOfBirth ?? DateTime.MaxValue)
                  .ToImmutableList();
        }


        public object FileRecord(string sessionID, string accessPassword, string patientID, string xml, string attachmentPath, out object error, out object outcome)
        {
            error = "";
            outcome = this._GetOutcome();
            this._fnOnWrite?.Invoke(new FileRecordParams(attachmentPath, xml));
            return null;
        }

        private object _GetOutcome() => this._systemCalls.RandomInteger(1, 5) == 1 ? 0 : 1;

        public object GetPatientAppointments(string sessionID, string patientID, string startDate, string endDate, out object patientAppointments, out object error, out object outcome)
        {
            return this._SetAPIOutputs(
                sessionID,
                out patientAppointments,
                out error,
                out outcome,
                _patientAppointmentList);
        }

        public object GetAppointmentConfiguration(string sessionID, string startDate, string endDate, out object appointmentConfiguration, out object error, out object outcome)
        {
            var path = this._AltatecXmlPath("AppointmentConfigurationPath", _appointmentConfiguration);
            return this._SetAPIOutputs(
                sessionID,
                out appointmentConfiguration,
                out error,
                out outcome,
                path);
        }

        public object GetAppointmentSessions(string sessionID, int appsite, string slotType, string startDate, string endDate, out object appointmentSessions, out object error, out object outcome)
        {
            var path = this._AltatecXmlPath("AppointmentSessionsPath", _appointmentSessions);
            return this._SetAPIOutputs(
                sessionID,
                out appointmentSessions,
                out error,
                out outcome,
                path);
        }

        public object GetSlotsForSession(string sessionID, int appointmentSessionID, out object slotsForSession, out object error, out object outcome)
        {
            var path = this._AltatecXmlPath("SlotsForSessionPath", _slotsForSession);
            return this._SetAPIOutputs(
                sessionID,
                out slotsForSession,
                out error,
                out outcome,
                path);
        }

        public object GetBookedPatients(string sessionID, int within, int before, out object booked, out object error, out object outcome)
        {
            var path = this._AltatecXmlPath("BookedPatientsPath", _bookedPatients);
            return this._SetAPIOutputs(
                sessionID,
                out booked,
                out error,
                out outcome,
                path);
        }

        public object BookAppointment(string sessionID, int SlotId, string patientID, string reason, string bookedBy, string bookingNote, out object slot, out object error, out object outcome)
        {
            return this._SetAPIOutputs(
                sessionID,
                out slot,
                out error,
                out outcome,
                _bookedAppointment);
        }

        public object CancelAppointment(string sessionID, int SlotId, string patientID, out object error, out object outcome)
        {
            return this._SetAPIOutputs(
                sessionID,
                out error,
                out outcome);
        }

        public void Logout()
        {
            //Intentionally left blank for mocking
        }

        public object GetCodedRecord(string sessionID, int patientID, out object xml, out object error, out object outcome)
        {
            var path = this._AltatecXmlPath("MockCodedRecordPath", _codedRecord);
            return this._SetAPIOutputs(
                sessionID,
                out xml,
                out error,
                out outcome,
                path,
                codedRecord => this._OverridePatientId(codedRecord, patientID));
        }

        public object GetChangedPatients(string sessionID, string timelastaccessed, out object xml, out object error, out object outcome)
        {
            var path = this._AltatecXmlPath("MockChangedPatientsDemographicsPath", _changedPatients);
            return this._SetAPIOutputs(
                sessionID,
                out xml,
                out error,
                out outcome,
                path);
        }

        public object GetChangedPatientsMR(string sessionID, string DateTimeStartFrom, out object xml, out object error, out object outcome)
        {
            var path = this._AltatecXmlPath("MockChangedPatientsMedicalRecordsPath", _changedPatientMR);
            return this._SetAPIOutputs(
                sessionID,
                out xml,
                out error,
                out outcome,
                path);
        }

        public object GetPatientSequence(string sessionID, int lastPatient, int number, out object xml, out object error, out object outcome)
        {
            var path = this._AltatecXmlPath("MockPatientSequencePath", _patientSequence);
            return this._SetAPIOutputs(
                sessionID,
                out xml,
                out error,
                out outcome,
                path);
        }
        #endregion

        private object _SetAPIOutputs(
            string sessionID,
            out object xml,
            out object error,
            out object outcome,
            string path = null,
            Func<string, string> fnProcessXml = null)
        {
            this._Sleep();

            if (sessionID != CurrentSessionID)
            {
                outcome = 2;
                error = "Access Denied";
                xml = "";
            }
            else
            {
                outcome = 1;
                error = "";
                var fileText = this._GetXMLString(path);
                xml = fnProcessXml != null ? fnProcessXml(fileText) : fileText;
            }
            return 0;
        }

        private object _SetAPIOutputs(
            string sessionID,
            out object error,
            out object outcome)
        {
            this._Sleep();
            if (sessionID != CurrentSessionID)
            {
                outcome = 2;
                error = "Access Denied";
            }
            else
            {
                outcome = 1;
                error = "";
            }
            return 0;
        }

        private string _CombineDirectoryAndPath(string extraPath) => this._systemCalls.GetFullPathRelativeToExecuting(extraPath);

        private string _GetXMLString(string extraPath)
        {
            string fullPath = this._CombineDirectoryAndPath(extraPath);
            return this._systemCalls.FileReadAllText(fullPath);
        }

        private string _OverridePatientId(string existingXml, int expectedAltatecId)
        {
            var getIntStr = FuncCreator<object>.Build<string>(n => $"<MedicalRecord PatientID=\"{n}\"");
            var actualPatientId = existingXml.GetFirstIntegerFromString();
            if (actualPatientId.TryParseInt() == expectedAltatecId) return existingXml;
            else
            {
                var updateXml = existingXml.Replace(getIntStr(actualPatientId), getIntStr(expectedAltatecId));
                var record = updateXml.GetClassFromString<MedicalRecordType>("MockAPI");
                if (record == null) return updateXml;
                else
                {
                    record.Registration.CallingName = "Mock";
                    record.Registration.FirstNames = "Mock";
                    record.Registration.FamilyName = $"Patient ({expectedAltatecId})";
                    record.Registration.DBID = expectedAltatecId.ToString();
                    record.Registration.RefID = expectedAltatecId.ToString();
                    record.Registration.NhsNumber = null;
                    return record.GetStringFromClass(false);
                }
            }
        }

        private string _AltatecXmlPath(string pathKey, string defaultPath)
        {
            string configPath = this._configurationManagerHelper.GetAppSetting(pathKey);
            if (!configPath.IsNullOrEmpty() && this._systemCalls.FileExists(this._CombineDirectoryAndPath(configPath)))
            {
                return configPath;
            }
            return defaultPath;
        }

        private void _Sleep(int? overrideSleepMs = null)
        {
            if (this._addThreadSleep)
            {
                System.Threading.Thread.Sleep(overrideSleepMs ?? 500);
            }
        }

        internal static string GetGender(Gender gender)
        {
            switch (gender)
            {
                case Gender.Male:
                    return "Male";
                case Gender.Female:
                    return "Female";
                default:
                    return null;
            }
        }

        #region Not implemented API
        public object Initialize(int applicationType, string address, string uci, string volumeGroup, string databaseName, out object CDB, out object productName, out object version, out object loginID, out object error, out object outcome)
        {
            this._Sleep();

            this.CurrentDataBaseName = databaseName;
            CDB = this.CurrentDataBaseName;
            productName = "ALTATECWeb";
            version = "3.2";
            loginID = _loginID;
            error = "";
            outcome = 4;
            return 0;
        }

        public object Logon(string loginID, string userName, string password, out object sessionID, out object error, out object outcome)
        {
            throw new NotImplementedException();
        }

        public object SetAppointmentStatus(string sessionID, int appointmentID, int status, out object error, out object outcome)
        {
            throw new NotImplementedException();
        }

        public object GetAttachmentData(string sessionID, string patientID, out object matches, out object error, out object outcome)
        {
            throw new NotImplementedException();
        }

        public object GetEvents(string sessionID, int patientID, int Days, out object EventsXML, out object error, out object outcome)
        {
            throw new NotImplementedException();
        }

        public object GetMedicationIssues(string sessionID, int patientID, int Days, out object MedicationIssues, out object error, out object outcome)
        {
            throw new NotImplementedException();
        }

        public object GetSentIn(string sessionID, int within, int before, int appsite, out object sentin, out object error, out object outcome)
        {
            throw new NotImplementedException();
        }

        public object GetArrived(string sessionID, int within, int before, int appsite, out object arrived, out object error, out object outcome)
        {
            throw new NotImplementedException();
        }

        public object GetBase64AttachmentData(string CurrentSessionID, int patientID, string DDSGuid, out object XMLResult, out object error, out object outcome)
        {
            throw new NotImplementedException();
        }

        public object GetAttachments(string sessionID, int patientID, ref object matches, ref object error, ref object outcome)
        {
            throw new NotImplementedException();
        }

        public object GetUserByID(string sessionID, int DBID, out object vUserDetails, out object vError, out object outcome)
        {
            throw new NotImplementedException();
        }

        public object SetAppointmentStatusEx(string sessionID, int SlotId, string patientID, int status, out object vError, out object outcome)
        {
            throw new NotImplementedException();
        }

        public object SetSlotType(string sessionID, int SlotId, string newType, string text, out object vError, out object outcome)
        {
            throw new NotImplementedException();
        }
        #endregion

        [Serializable]
        [GeneratedCodeAttribute("xsd", "4.6.1055.0")]
        [DebuggerStepThrough]
        [DesignerCategory("code")]
        [XmlRootAttribute("PatientIdentifier", IsNullable = false)]
        public class PatientIdentifierType
        {
            private string patientIDField;

            [XmlAttribute(DataType = "integer")]
            public string PatientID
            {
                get => this.patientIDField;
                set => this.patientIDField = value;
            }
        }
    }
}
