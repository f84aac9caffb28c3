/*
 * Exposes a COM-visible patient data API that turns each request into a formatted message for an
 * interop endpoint and returns the XML reply, an error text and an outcome code through out
 * parameters. A caller starts with InitializeWithID, which can auto-logon through a locally
 * running AltatecWeb process, or otherwise calls Logon. Either path stores SecurityKeys and a new
 * session GUID in InternalSessionId, and later calls must present that GUID. Most public methods
 * fill a PatientApiFormatter and pass it to StandardCall, which checks the access key and the
 * session, adds the user and party keys, executes, decompresses and validates. Appointment reads
 * can come from AltatecWebAppointmentCache, and booking and status changes publish messages
 * through MessageSender.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text;
using System.Web;
using System.Xml;
using System.Xml.XPath;
using Serilog;
using Logger = Serilog.Log;
namespace AlnoLor
{
    /// <summary>
    /// COM clients reach this class through the listed interfaces and the ProgId, because
    /// ClassInterfaceType.None stops a class interface being generated. Outcome values set here are
    /// a mix of ints and strings, and every test in this class compares them through ToString, so 1
    /// and "1" count as the same outcome.
    /// </summary>
    [ComSourceInterfaces(typeof(IPatientAccessAltatecWeb), typeof(IPatientAccessEventsAltatecWeb))]
    [ClassInterface(ClassInterfaceType.None)]
    [Guid("F2219670-C9C4-4853-A82F-C95F71BF5F0F")]
    [ProgId("EM_PACC.PatientAccess")]
    [Description("PatientAccess Object")]
    [ComVisible(true)]
    public class PatientAccessALTATECWeb : PatientAccessBase, IPatientAccessAltatecWeb, IPatientAccessEventsAltatecWeb, valviRel.SystemProvider.ALTATEC.IAltatecInterface
    {
        /// <summary>
        /// InitializeWithID resets this to false, and SetProductAccess is the only place that sets
        /// it true. While it is true, InitializeWithID issues a session and reports outcome 4 even
        /// when no auto-logon took place.
        /// </summary>
        private bool bProductActivated = false;
        /// <summary>
        /// Set once the AutoLogon exchange with the running process has finished with any outcome
        /// except 2, which throws first. The value is then passed on to LoadPfxFile.
        /// </summary>
        private bool bAltatecWebRunning = false;
        /// <summary>
        /// Security key names that HasSecurityKey looks for in the user's key list. Each public
        /// call passes one of these fields to StandardCall as the right it requires, or null when
        /// no right is needed.
        /// </summary>
        private string medicationRecordAccess = "VIEW_CARERECORD_SUMMARY";
        private string patientFindAccess = "PATIENT_FIND";
        private string appointmentBookAccess = "VIEW_APPOINTMENT_BOOK";
        private string attachmentAccess = "VIEW_CLINICAL_DOCUMENTS";
        private string organisationAccess = "CONFIG_VIEW_ORGANISATIONS";
        /// <summary>
        /// Second key that GetOrganisation and GetOrganisationV2 try when the user lacks
        /// organisationAccess.
        /// </summary>
        private string organisationAccessSmartCard = "VIEW_DETAILED_CARERECORD";
        private string fileRecordAccess = "MANAGE_CARERECORD_DATA"; //If with only "VIEW_DETAILED_CARERECORD", filing results failed
        /// <summary>
        /// Port given to every MessageSender created here and to the appointment cache constructor.
        /// </summary>
        private int MessageSenderPortId = 8088;
        /// <summary>
        /// Only CheckAppointmentCacheEnabled creates this, so it stays null until that runs with
        /// the caching key present. Each use in this class sits behind an AppointmentCachingEnabled
        /// test.
        /// </summary>
        private AltatecWebAppointmentCache appointmentCache;
        /// <summary>
        /// Filled from the UserDisplayName element of an AutoLogon or Logon reply, and sent with
        /// the RefreshPatient message after a successful FileRecord.
        /// </summary>
        private String UserDisplayName;
        /// <summary>
        /// When this key is in the stored key list after logon, appointment caching is switched on.
        /// </summary>
        private String AppointmentCacheEnabledAccess = "API_APPOINTMENT_CACHE_ENABLED";
        /// <summary>
        /// Checked with clientside true, so it is looked up in the stored key list even when the
        /// session was auto-logged-on.
        /// </summary>
        private String SwapPatientAccess = "API_SWAP_PATIENT";
        private String ViewAppointmentBookAccess = "VIEW_APPOINTMENT_BOOK";
        /// <summary>
        /// Write right that BookAppointment, CancelAppointment, SetSlotType, AddSlotComment and
        /// SetSlotNotes all require.
        /// </summary>
        private String BookAppointmentsAccess = "BOOK_APPOINTMENTS";
        public string ServerAddress
        {
            get
            {
                return string.Empty;
            }
        }
        /// <summary>
        /// Returns an empty string instead of the session GUID. Callers get their session id from
        /// the sessionId out value of InitializeWithID or Logon.
        /// </summary>
        public string CurrentSessionID
        {
            get
            {
                return string.Empty;
            }
        }

        public string CurrentDataBaseName
        {
            get
            {
                return string.Empty;
            }
        }

        /// <summary>
        /// Sets no session state and makes no server call. Every out value gets a fixed literal and
        /// the method returns 1, so calling it alone does not let later calls pass CheckSessionId.
        /// InitializeWithID is the entry point that creates a session.
        /// </summary>
        public object Initialize(int applicationType, string address, string uci, string volumeGroup, string databaseName, out object cdb, out object productName,
                                 out object version, out object loginID, out object error, out object outcome)
        {

            cdb = "1";
            productName = "Error";
            version = "1.0";
            loginID = string.Empty;
            error = "Error ";
            outcome = "1";

            return 1;
        }

        /// <summary>
        /// First validates the product id as a GUID and the database name as an integer. If an
        /// AltatecWeb process runs in this Windows session, it asks that process for the logged-on
        /// user's role GUID and sends an AutoLogon request. A session GUID is created only when
        /// auto-logon gives outcome 4 or the product is marked activated. Otherwise it returns 1
        /// with no session, and the caller must use Logon. It returns 0 when the product check
        /// fails or any exception occurs.
        /// </summary>
        public object InitializeWithID(int applicationType, string address, string uci, string volumeGroup, string databaseName, string productId,
                                       out object cdb, out object productName, out object version, out object loginID, out object error, out object outcome, out object sessionId)
        {
            Logger.Verbose("Inside AltatecCode: Starting InitializeWithID");
            productName = "ALTATECWeb API";
            version = "2.1";
            sessionId = "";
            // Clears the credentials of an earlier logon so a re-initialisation does not carry
            // them over.
            UserName = string.Empty;
            Password = string.Empty;
            InteropHost = address;
            // Lowercased here and then used as both the login id and the password for LoadPfxFile.
            // This makes the hashed marker path the same whatever letter case the caller used.
            productId = productId.ToLower();
            // Starts at 1. Every failure branch below sets its own code before throwing, and the
            // catch keeps that code because it only fills outcome when it is null.
            outcome = 1;
            error = string.Empty;
            loginID = productId;

            try
            {
                try
                {
                    // APIFileVersion is sent with every FrameMessaging call. If reflection fails
                    // here, both values become UnKnown and initialisation continues.
                    var assembly = Assembly.GetAssembly(GetType());
                    APIFileVersion = assembly.GetName().Version.ToString();
                    machineName = Environment.MachineName;
                }
                catch
                {
                    APIFileVersion = "UnKnown";
                    machineName = "UnKnown";
                }

                try
                {
                    // A product id that does not parse as a GUID ends initialisation with outcome
                    // 3 and a return of 0.
                    ProductId = new Guid(productId);
                }
                catch
                {
                    outcome = "3";
                    throw new Exception("Unmatched Supplier Id");
                }

                try
                {
                    // Example: "12" gives CDB 12. "" or "12a" makes int.Parse throw, and the
                    // method returns 0 with outcome -1.
                    CDB = int.Parse(databaseName); // may be 0 or blank / otherwise bad
                }
                catch
                {
                    outcome = "-1";
                    throw new Exception("Invalid CDB Format.  CDB must be numeric");
                }

                cdb = CDB;
                bProductActivated = false;
                // From this point ExecuteDataCall unpacks the compressed Content element of every
                // response.
                CompressData = true;

                // These lines reach disk only if the log file already exists, as WriteToLogFile
                // checks.
                WriteToLogFile("InitializeWithID, Parameter = address ,  value = " + address);
                WriteToLogFile("InitializeWithID, Parameter = cdb ,  value = " + cdb);

                // if ALTATECWeb is running we must get the dbid of the logged on user and use that +supplierhash to set the session guids
                if (IsProcessOpen("AltatecWeb"))
                {
                    Logger.Verbose("Inside AltatecCode: Altatec process is open");
                    // This formatter is filled only after a non-empty role GUID has been obtained
                    // from the running process.
                    var parameters = new PatientApiFormatter();

                    Logger.Verbose("Inside AltatecCode: About to send frame message");
                    // Asks the running process on altatecWebFramePort for its current user. Only a
                    // Response reply carries UserInRoleGuid. Any other reply leaves the stored
                    // GUID unchanged.
                    var msgResult = FrameMessaging.Send(ApiMessageType.User, altatecWebFramePort, APIFileVersion, HashedProductKey);

                    if (msgResult.RequestType == ApiMessageType.Response)
                    {
                        UserInRoleGuid = new Guid(msgResult.Parameters["UserInRoleGuid"]);
                    }

                    if (UserInRoleGuid == Guid.Empty)
                        Logger.Verbose("Inside AltatecCode: User in role guid is empty");

                    // Auto-logon is attempted only with a non-empty role GUID. Otherwise control
                    // moves on to the product check and, without activation, returns 1 with no
                    // session.
                    if (UserInRoleGuid != Guid.Empty)
                    {
                        Logger.Verbose("Inside AltatecCode: User in role guid is not empty");
                        if (!UserInRoleGuid.ToString().Contains("00000000-0000-0000-0000-000000000000"))
                        {
                            parameters.Add("cdb", CDB.ToString());
                            parameters.Add("UserGuid", UserInRoleGuid.ToString());
                            // ExternalPartyKey is InsecureHash of the lowercase product GUID.
                            // Logon, StandardCall and FileRecordCall send the same value.
                            parameters.Add("ExternalPartyKey", MD5Helper.InsecureHash(ProductId.ToString().ToLower()));

                            WriteToLogFile("InitializeWithID - ALTATECWeb is running");

                            // set debugging log file params
                            foreach (var parameter in parameters.Parameters)
                            {
                                WriteToLogFile("InitializeWithID, Parameter = " + parameter.Key + " ,  value = " + parameter.Value);
                            }

                            object securityResult;
                            try
                            {
                                Logger.Verbose("Inside AltatecCode: About to execute auto logon call");
                                var request = FormatMessage("Altatec.Interop.PatientAPI.AutoLogon", parameters);
                                Logger.Verbose("Inside AltatecCode: autologin request is {request}", request);
                                // Any transport failure becomes outcome 2 with an Invalid IP
                                // Address error, which the outer catch reports with a return of 0.
                                securityResult = ExecuteDataCall(request);
                                Logger.Verbose("Inside AltatecCode: autologin response is {response}", securityResult.ToString());
                            }
                            catch (Exception error3)
                            {
                                Logger.Verbose(error3, "Inside AltatecCode: Error sending auto logon");
                                outcome = 2;
                                throw new Exception("Invalid IP Address: " + error3.Message);
                            }

                            // ValidateXMLContent sets outcome from the reply. The branches below
                            // treat 4 as a successful auto-logon, 3 as a user without partner
                            // rights and 2 as an unmatched supplier.
                            Validator.ValidateXMLContent(ref securityResult, ref error, ref outcome);
                            // Stored whatever the outcome, so later HasSecurityKey calls with
                            // clientside true read the keys from this reply.
                            SecurityKeys = securityResult.ToString();
                            if (outcome.ToString() == "4")
                            {
                                // From now on, HasSecurityKey calls with clientside false ask the
                                // running process about each key instead of reading SecurityKeys.
                                AutoLoggedOn = true;
                                // Scans for the first UserDisplayName element and stops there. If
                                // the reply has none, UserDisplayName keeps its earlier value.
                                var xmlReader = new XmlTextReader(new StringReader(securityResult.ToString()));
                                {
                                    while (xmlReader.Read())
                                    {
                                        if (xmlReader.NodeType == XmlNodeType.Element)
                                        {
                                            if (xmlReader.Name == "UserDisplayName")
                                            {
                                                UserDisplayName = xmlReader.ReadElementContentAsString();
                                                break;
                                            }
                                        }
                                    }
                                }
                            }
                            else if (outcome.ToString() == "3")
                            {
                                error = "The logged on ALTATECWeb user does not have the access rights to use the PartnerAPI";
                            }
                            else if (outcome.ToString() == "2")
                            {
                                // Remapped to 3 so the caller sees the same code as for a product
                                // id that is not a GUID.
                                outcome = 3;
                                throw new Exception("Unmatched Supplier Id");
                            }

                            bAltatecWebRunning = true;
                        }
                    }
                }

                // Checks for the marker file derived from the product id, CDB and machine name. A
                // false result ends with outcome 3, loginID null and a return of 0.
                if (LoadPfxFile(productId, productId, cdb.ToString(), bAltatecWebRunning) == false)
                {
                    outcome = "3";
                    loginID = null;
                    error = "Invalid Product ID or Product not sucessfully activated";
                    WriteToLogFile("InitalizeWithId ,error = " + error + " ,  Outcome : " + outcome, true);
                    return 0;
                }

                // With no auto-logon outcome 4 and no activation, no session is issued. The method
                // returns 1, and the caller must go on to Logon.
                if (outcome == null || outcome.ToString() != "4")
                    if (bProductActivated == false)
                    {
                        WriteToLogFile("InitalizeWithId,  Outcome : " + outcome, true);
                        return 1;
                    }

                // A new random GUID becomes InternalSessionId. CheckSessionId later requires
                // callers to pass exactly this string.
                var guid = Guid.NewGuid();
                object resultInternalGuid;
                resultInternalGuid = InternalSessionId = guid.ToString();
                sessionId = resultInternalGuid;

                if (bProductActivated == true)
                    outcome = "4";
                // Caching is considered only after a session has been issued with outcome 4.
                if (outcome.ToString() == "4")
                    CheckAppointmentCacheEnabled();
                WriteToLogFile("InitalizeWithId ,error = " + error + " ,  Outcome : " + outcome, true);

                return 1;
            }
            catch (Exception error2)
            {
                // Keeps any outcome chosen before the throw (3, -1 or 2) and defaults to -1 only
                // when none was set. loginID is cleared and cdb becomes "0".
                Logger.Verbose(error2, "Inside AltatecCode: General error in InitializeWithID");
                loginID = "";
                cdb = "0";
                error = FormatError(error2, "InitializeWithID");
                if (outcome == null)
                    outcome = (-1).ToString();
                WriteToLogFile("InitalizeWithId ,error = " + error + " ,  Outcome : " + outcome, true);
                return 0;
            }
        }
        /// <summary>
        /// Sends a formatted request through altatecInterop. When CompressData is set, the
        /// compressed Content element is replaced with its decoded text by Decompress. A null
        /// response is returned as null without decompression.
        /// </summary>
        public string ExecuteDataCall(string payload)
        {
            String result = altatecInterop.Execute(payload);
            if ((CompressData == true) && (result != null))
                result = Decompress(result);

            return result;
        }
        /// <summary>
        /// Authenticates an external user against CDB and the product key. On success it stores the
        /// key list, role GUID and display name, and issues a session GUID in the same way as
        /// InitializeWithID.
        /// </summary>
        public object Logon(string loginID, string userName, string password, out object sessionId, out object error, out object outcome)
        {
            try
            {

                var result = 1;
                outcome = result.ToString();
                error = string.Empty;
                sessionId = null;

                // Only trailing whitespace is trimmed from the user name, and the password is used
                // exactly as given. Both must be non-empty before the server is contacted.
                userName = userName.TrimEnd();
                UserName = string.Empty;
                Password = string.Empty;
                if ((userName != string.Empty) && (password != string.Empty))
                {
                    object securityResult;

                    var parameters = new PatientApiFormatter();
                    parameters.Add("username", userName);
                    // The password is sent only in the form produced by
                    // PasswordEncryption.EncryptString.
                    parameters.Add("password", PasswordEncryption.EncryptString(password));
                    parameters.Add("cdb", CDB.ToString());
                    parameters.Add("ExternalPartyKey", MD5Helper.InsecureHash(ProductId.ToString().ToLower()));
                    parameters.Add("ValidateAltatecUser", "false");

                    // set debugging log file params
                    foreach (var parameter in parameters.Parameters)
                    {
                        // Logs every parameter but writes the password value as asterisks.
                        WriteToLogFile("Logon, Parameter = " + parameter.Key + " ,  value = " + (parameter.Key == "password" ? "********" : parameter.Value));
                    }

                    // Cleared so that ValidateXMLContent writes fresh values for this call.
                    error = outcome = null;

                    try
                    {
                        securityResult = ExecuteDataCall(
                            FormatMessage("Altatec.Interop.PatientAPI.AuthenticateExternalUser", parameters));
                    }
                    catch
                    {
                        outcome = 2;
                        throw new Exception("Invalid IP Address");
                    }

                    Validator.ValidateXMLContent(ref securityResult, ref error, ref outcome);
                    // Outcome 1 means the credentials were accepted. Keys, role GUID and display
                    // name are read from the reply, and then a session is issued.
                    if (outcome.ToString() == "1")
                    {
                        SecurityKeys = securityResult.ToString();
                        var xmlReader = new XmlTextReader(new StringReader(securityResult.ToString()));
                        while (xmlReader.Read())
                        {
                            if (xmlReader.NodeType == XmlNodeType.Element)
                            {
                                // ReadElementContentAsString moves the reader past the element it
                                // reads. The next test therefore runs on whatever node follows,
                                // which is why it checks NodeType again and does not rely on the
                                // outer test.
                                if (xmlReader.Name == "UserInRoleGuid")
                                {
                                    UserInRoleGuid = new Guid(xmlReader.ReadElementContentAsString());
                                }
                                if (xmlReader.NodeType == XmlNodeType.Element && xmlReader.Name == "UserDisplayName")
                                {
                                    UserDisplayName = xmlReader.ReadElementContentAsString();
                                }
                            }
                        }
                        
                        var guid = Guid.NewGuid();
                        object managedResult;
                        managedResult = InternalSessionId = guid.ToString();
                        sessionId = managedResult;
                        // Must run after SecurityKeys holds this user's keys, because it looks up
                        // the caching key in that list.
                        CheckAppointmentCacheEnabled();
                    }
                    else if (outcome.ToString() == "2") outcome = "3";

                    WriteToLogFile("Logon ,error = " + error + " ,  Outcome : " + outcome, true);
                    // Returns 1 whenever the server answered, even if the logon was refused. Only
                    // the outcome separates success from refusal.
                    return 1;
                }
                else
                {
                    // Missing credentials give outcome 3 and a return of 0 without contacting the
                    // server.
                    outcome = "3";
                    error = "Missing Username or Password - Please use your Uasername and Partner Product Password";
                    sessionId = string.Empty;
                    WriteToLogFile("InitalizeWithId, " + error, true);
                }
            }
            catch (Exception ex)
            {
                // Any exception, including the transport failure thrown above with outcome 2, ends
                // here with outcome -1 and an empty session id.
                sessionId = string.Empty;
                error = FormatError(ex, MethodBase.GetCurrentMethod().Name);
                outcome = "-1";
                WriteToLogFile("Logon Error : " + error + ", Outcome : " + outcome, true);
            }
            return 0;
        }

        /// <summary>
        /// Prefers organisationAccess and falls back to organisationAccessSmartCard. When the user
        /// holds neither key, it returns null with outcome "2" and makes no server call.
        /// </summary>
        public object GetOrganisation(string sessionId, out object organisationXml, out object error, out object outcome)
        {
            var apiParams = new PatientApiFormatter();
            organisationXml = null;
            error = null;
            outcome = null;
            object returnVal = null;

            organisationXml = string.Empty;
            outcome = 1.ToString();


            // HasSecurityKey runs here and StandardCall runs it again for the same key. For an
            // auto-logged-on session, that means two Rbac queries to the running process.
            if (organisationAccess != null && (HasSecurityKey(organisationAccess, false) == false))
                outcome = 2.ToString();

            if (1.ToString() == outcome.ToString())
            {

                returnVal = StandardCall(sessionId, "Altatec.Interop.PatientAPI.GetOrganisation", apiParams, organisationAccess, out organisationXml,
                                     out error, out outcome);
            }
            else
            {
                organisationXml = string.Empty;
                outcome = 1.ToString();

                if (organisationAccessSmartCard != null && (HasSecurityKey(organisationAccessSmartCard, false) == false))
                    outcome = 2.ToString();

                if (1.ToString() == outcome.ToString())
                {
                    returnVal = StandardCall(sessionId, "Altatec.Interop.PatientAPI.GetOrganisation", apiParams, organisationAccessSmartCard,
                                     out organisationXml, out error, out outcome);
                }
            }
            return returnVal;
        }

        /// <summary>
        /// Reads demographics for one patient number under patientFindAccess. Validation, logging
        /// and outcome handling all happen in StandardCall.
        /// </summary>
        public object GetPatientDemographics(string sessionId, int patientID, out object outputXml, out object error, out object outcome)
        {
            var apiParams = new PatientApiFormatter();

            apiParams.Add("PatientNumber", patientID);
            return StandardCall(sessionId, "Altatec.Interop.PatientAPI.GetPatientDemographics", apiParams, patientFindAccess, out outputXml, out error, out outcome);
        }

        /// <summary>
        /// GetMedicalRecord, GetEvents, GetCodedRecord and GetMedicationIssues all require
        /// medicationRecordAccess. They differ only in the function name and in whether NoOfDays is
        /// sent.
        /// </summary>
        public object GetMedicalRecord(string sessionId, int patientID, out object medicalRecordXml, out object error, out object outcome)
        {
            var apiParams = new PatientApiFormatter();
            apiParams.Add("PatientNumber", patientID.ToString());

            return StandardCall(sessionId, "Altatec.Interop.PatientAPI.GetMedicalRecord", apiParams, medicationRecordAccess, out medicalRecordXml, out error,
                                out outcome);
        }

        /// <summary>
        /// NoOfDays is passed through here without any range check.
        /// </summary>
        public object GetEvents(string sessionId, int patientID, int NoOfDays, out object medicalRecordXml, out object error, out object outcome)
        {
            var apiParams = new PatientApiFormatter();
            apiParams.Add("PatientNumber", patientID);
            apiParams.Add("NoOfDays", NoOfDays);

            return StandardCall(sessionId, "Altatec.Interop.PatientAPI.GetEvents", apiParams, medicationRecordAccess, out medicalRecordXml, out error,
                                out outcome);
        }
        /// <summary>
        /// Declared with ref parameters for the COM interface, but StandardCall assigns all three
        /// as out values, so anything the caller passes in is overwritten.
        /// </summary>
        public object GetAttachments(string sessionId, int PatientID, ref object matches, ref object error, ref object outcome)
        {
            var apiParams = new PatientApiFormatter();
            apiParams.Add("PatientNumber", PatientID);
            return StandardCall(sessionId, "Altatec.Interop.PatientAPI.GetAttachments", apiParams, attachmentAccess, out matches, out error, out outcome);
        }
        public object GetCodedRecord(string sessionId, int patientID, out object medicalRecordXml, out object error, out object outcome)
        {
            var apiParams = new PatientApiFormatter();
            apiParams.Add("PatientNumber", patientID.ToString());

            return StandardCall(sessionId, "Altatec.Interop.PatientAPI.GetCodedRecord", apiParams, medicationRecordAccess, out medicalRecordXml, out error, out outcome);
        }
        /// <summary>
        /// Same shape as GetEvents, with the GetMedicationIssues function name.
        /// </summary>
        public object GetMedicationIssues(string sessionId, int patientID, int noOfDays, out object medicalRecordXml, out object error, out object outcome)
        {
            var apiParams = new PatientApiFormatter();
            apiParams.Add("PatientNumber", patientID);
            apiParams.Add("NoOfDays", noOfDays);
            return StandardCall(sessionId, "Altatec.Interop.PatientAPI.GetMedicationIssues", apiParams, medicationRecordAccess, out medicalRecordXml, out error,
                                out outcome);
        }

        /// <summary>
        /// Rejects batch sizes outside 1 to 100 before any session check, returning 0 with outcome
        /// -1. Example: 0 or 101 fail, while 1 and 100 are sent to the server as strings together
        /// with StartId.
        /// </summary>
        public object GetPatientSequence(string sessionId, int startId, int batchSize, out object outputXml, out object error, out object outcome)
        {
            if (batchSize < 1)
            {
                outputXml = null;
                error = "Batch Size less than 1";
                outcome = -1;
                return 0;
            }
            if (batchSize > 100)
            {
                outputXml = null;
                error = "Batch Size must be less than or equal to 100";
                outcome = -1;
                return 0;
            }

            var apiParams = new PatientApiFormatter();
            apiParams.Add("StartId", startId.ToString());
            apiParams.Add("BatchSize", batchSize.ToString());

            return StandardCall(sessionId, "Altatec.Interop.PatientAPI.GetPatientSequence", apiParams, patientFindAccess, out outputXml, out error, out outcome);
        }

        /// <summary>
        /// Parses fromDate in the current culture and rebuilds it as day/month/year at midnight
        /// with no zero padding. For example, day 5 and month 3 become "5/3/" followed by the year
        /// and " 12:00:00AM". Any time part of the input is dropped. An unparseable date returns
        /// -1, not 0.
        /// </summary>
        public object GetChangedPatients(string sessionId, string fromDate, out object outputXml, out object error, out object outcome)
        {
            outputXml = error = outcome = null;
            DateTime result1;
            try
            {
                result1 = DateTime.Parse(fromDate);
            }
            catch
            {
                outcome = "-1";
                error = "Invalid DateFormat";
                return -1;
            }

            var apiParams = new PatientApiFormatter();
            apiParams.Add("FromDate", result1.Day + "/" + result1.Month + "/" +
                                      result1.Year + " 12:00:00AM");

            return StandardCall(sessionId, "Altatec.Interop.PatientAPI.GetChangedPatients", apiParams, patientFindAccess, out outputXml, out error,
                                out outcome);
        }

        /// <summary>
        /// Uses the same date rebuilding as GetChangedPatients but calls the MR variant of the
        /// server function.
        /// </summary>
        public object GetChangedPatientsMR(string sessionId, string fromDate, out object outputXml, out object error, out object outcome)
        {
            outputXml = error = outcome = null;
            DateTime result;

            try
            {
                result = DateTime.Parse(fromDate);
            }
            catch
            {
                outcome = "-1";
                error = "Invalid DateFormat";
                return -1;
            }

            var apiParams = new PatientApiFormatter();
            apiParams.Add("FromDate", result.Day + "/" + result.Month + "/" +
                                      result.Year + " 12:00:00AM");

            return StandardCall(sessionId, "Altatec.Interop.PatientAPI.GetChangedPatientsMR", apiParams, patientFindAccess, out outputXml, out error,
                                out outcome);
        }

        /// <summary>
        /// Caps the look-ahead at 43200 minutes (30 × 24 × 60, so 30 days) and the look-back at 300
        /// minutes (5 hours). A value equal to its cap passes. A failed cap returns 0 with outcome
        /// -1 before any session check.
        /// </summary>
        public object GetBookedPatients(string sessionId, int minutesWithIn, int minutesBefore, out object outputXml, out object error, out object outcome)
        {
            var result = string.Empty;
            object matches;
            outcome = error = outputXml = result;
            matches = "1";
            try
            {
                if (minutesWithIn > 43200)
                {
                    error = "Minutes Within must be less than or equal to 43200";
                    outcome = "-1";
                    return 0;
                }

                if (minutesBefore > 300)
                {
                    error = "Minutes Before must be less than or equal to 300";
                    outcome = "-1";
                    return 0;
                }

                // Both checks throw on failure. The outcome they set (2) survives into the catch,
                // and no request is sent.
                CheckSecurityAccess(appointmentBookAccess, out outputXml, out outcome, false);
                CheckSessionId(sessionId, out outcome);

                // Without caching, the caller's window goes straight to the server. With caching,
                // the server is queried only when ForceCacheRefresh returns true, using the window
                // GetMinutesWithin computes, and the reply is always built from the cache for the
                // window the caller asked for.
                if (!AppointmentCachingEnabled)
                {
                    matches = GetAppointments("Altatec.Interop.PatientAPI.GetBookedPatients", sessionId, minutesWithIn, minutesBefore, out outputXml, out error,
                                              out outcome);
                }
                else
                {
                    if (appointmentCache.ForceCacheRefresh(AltatecWebAppointmentCache.AppointmentType.BookedAppointments, minutesWithIn) == true)
                    {
                        GetAppointments("Altatec.Interop.PatientAPI.GetBookedPatients", sessionId,
                                        appointmentCache.GetMinutesWithin(minutesWithIn), minutesBefore,
                                        out outputXml, out error, out outcome);

                        appointmentCache.RefeshBookedPatientsCache(outputXml, appointmentCache.GetMinutesWithin(minutesWithIn));
                    }

                    outputXml = appointmentCache.BuildAppointmentCacheXML(AltatecWebAppointmentCache.AppointmentType.BookedAppointments, minutesBefore,
                                                                          minutesWithIn);
                    // A null cache result gives outcome 3 and leaves matches at its initial "1".
                    if (outputXml == null)
                        outcome = 3;
                    else
                        matches = Validator.ValidateXMLContent(ref outputXml, ref error, ref outcome);
                }

                return matches;
            }
            catch (Exception ex)
            {
                error = FormatError(ex, "Altatec.Interop.PatientAPI.GetBookedPatients");
                if (outcome.ToString() == null)
                    outcome = 0.ToString();
                return 0;
            }
        }

        /// <summary>
        /// Follows the same caching flow as GetBookedPatients for arrived appointments, but applies
        /// no range checks to the minute values. appsite is not sent to the server. Here
        /// ValidateXMLContent runs even when the cache returned null.
        /// </summary>
        public object GetArrived(string sessionId, int minutesWithin, int minutesBefore, int appsite, out object outputXml, out object error,
                                 out object outcome)
        {
            var result = string.Empty;
            object matches;
            outcome = error = outputXml = result;
            matches = result;
            try
            {
                CheckSecurityAccess(appointmentBookAccess, out outputXml, out outcome, false);
                CheckSessionId(sessionId, out outcome);


                if (!AppointmentCachingEnabled)
                {
                    matches = GetAppointments("Altatec.Interop.PatientAPI.GetArrivedPatients", sessionId, minutesWithin, minutesBefore, out outputXml, out error,
                                              out outcome);
                }
                else
                {
                    if (appointmentCache.ForceCacheRefresh(AltatecWebAppointmentCache.AppointmentType.ArrivedAppointment, minutesWithin) == true)
                    {
                        GetAppointments("Altatec.Interop.PatientAPI.GetArrivedPatients", sessionId, appointmentCache.GetMinutesWithin(minutesWithin), minutesBefore,
                                        out outputXml, out error, out outcome);

                        appointmentCache.RefeshArrivedPatientsCache(outputXml, appointmentCache.GetMinutesWithin(minutesWithin));
                    }

                    outputXml = appointmentCache.BuildAppointmentCacheXML(AltatecWebAppointmentCache.AppointmentType.ArrivedAppointment, minutesBefore,
                                                                          minutesWithin);
                    if (outputXml == null)
                        outcome = 3;
                    matches = Validator.ValidateXMLContent(ref outputXml, ref error, ref outcome);
                }

                return matches;
            }
            catch (Exception ex)
            {
                error = FormatError(ex, "Altatec.Interop.PatientAPI.GetArrivedPatients");
                if (outcome.ToString() == null)
                    outcome = 0.ToString();
                return 0;
            }
        }
        /// <summary>
        /// Same flow as GetArrived for sent-in appointments, with cache type SentInApppointments.
        /// appsite is not sent.
        /// </summary>
        public object GetSentIn(string sessionId, int within, int before, int appsite, out object sentin, out object error, out object outcome)
        {
            var result = string.Empty;
            object matches;
            outcome = error = sentin = matches = result;
            try
            {
                CheckSecurityAccess(appointmentBookAccess, out sentin, out outcome, false);
                CheckSessionId(sessionId, out outcome);


                if (!AppointmentCachingEnabled)
                {
                    matches = GetAppointments("Altatec.Interop.PatientAPI.GetSentInPatients", sessionId, within, before, out sentin, out error,
                                              out outcome);
                }
                else
                {
                    if (appointmentCache.ForceCacheRefresh(AltatecWebAppointmentCache.AppointmentType.SentInApppointments, within) == true)
                    {
                        GetAppointments("Altatec.Interop.PatientAPI.GetSentInPatients", sessionId, appointmentCache.GetMinutesWithin(within), before,
                                        out sentin, out error, out outcome);
                        appointmentCache.RefeshSentInPatientsCache(sentin, appointmentCache.GetMinutesWithin(within));
                    }

                    sentin = appointmentCache.BuildAppointmentCacheXML(AltatecWebAppointmentCache.AppointmentType.SentInApppointments, before, within);
                    if (sentin == null)
                        outcome = 3;
                    matches = Validator.ValidateXMLContent(ref sentin, ref error, ref outcome);
                }

                return matches;
            }
            catch (Exception ex)
            {
                error = FormatError(ex, "Altatec.Interop.PatientAPI.GetSentInPatients");
                if (outcome.ToString() == null)
                    outcome = 0.ToString();
                return 0;
            }
        }

        /// <summary>
        /// Refreshes UserInRoleGuid from the running process before the call, so the request
        /// carries whoever is logged on there now. Any failure in that step is swallowed and the
        /// stored GUID is kept. No access right is required, but the session must match.
        /// </summary>
        public object GetCurrentUser(string sessionId, out object outputXml, out object error, out object outcome)
        {
            outputXml = string.Empty;
            outcome = string.Empty;

            try
            {
                CheckSessionId(sessionId, out outcome);
                var apiParams1 = new PatientApiFormatter();

                //Get current User guid
                try
                {
                    if (IsProcessOpen("AltatecWeb"))
                    {
                        var msgResult = FrameMessaging.Send(ApiMessageType.User, altatecWebFramePort, APIFileVersion, HashedProductKey);
                        if (msgResult.RequestType == ApiMessageType.Response)
                        {
                            UserInRoleGuid = new Guid(msgResult.Parameters["UserInRoleGuid"]);
                        }
                    }
                }
                catch
                {
                }

                var apiParams = new PatientApiFormatter();
                return StandardCall(sessionId, "Altatec.Interop.PatientAPI.GetCurrentUser", apiParams, null, out outputXml, out error, out outcome);
            }
            catch (Exception ex)
            {
                error = FormatError(ex, "GetCurrentUser");
                if (outcome.ToString() == null)
                    outcome = 0.ToString();
                outputXml = string.Empty;
                return 0;
            }
        }
        /// <summary>
        /// MatchedTerms is passed through as given, under patientFindAccess.
        /// </summary>
        public object GetMatchedPatient(string sessionId, string matchedTerms, out object matchedLists, out object error, out object outcome)
        {
            var apiParams = new PatientApiFormatter();
            apiParams.Add("MatchedTerms", matchedTerms);
            return StandardCall(sessionId, "Altatec.Interop.PatientAPI.GetMatchedPatients", apiParams, patientFindAccess, out matchedLists, out error, out outcome);
        }
        /// <summary>
        /// Asks the running process which patient it has open. Returns 1 with outcome 1 and the id
        /// on success. Returns 1 with outcome 3 and -1 when the reply has no parsable PatientId,
        /// and 3 when the connection was refused. Returns 0 when no process runs, on an invalid
        /// session or on any other failure, with patientId -1 in each case.
        /// </summary>
        public object GetCurrentPatientID(string sessionId, out int patientId, out object error, out object outcome)
        {
            outcome = 3;
            //Get current User guid
            try
            {
                CheckSessionId(sessionId, out outcome);
                error = string.Empty;
                patientId = 0;
                int count;
                if (IsProcessOpen("AltatecWeb", out count))
                {
                    var result = FrameMessaging.Send(ApiMessageType.Patient, altatecWebFramePort, APIFileVersion, HashedProductKey);
                    if (result.RequestType == ApiMessageType.Response)
                    {
                        try
                        {
                            patientId = int.Parse(result.Parameters["PatientId"]);
                        }
                        catch
                        {
                            error = result.Parameters["ErrorDescription"];
                            outcome = 3;
                            patientId = -1;
                            return 1;
                        }

                        outcome = 1;
                        return 1;
                    }

                    // A failed send is recognised by the socket error text in ErrorDescription.
                    // Only a refused connection becomes a not-running result; every other error
                    // text is thrown and reported by the catch.
                    if (result.Parameters["ErrorDescription"].Contains(
                        "No connection could be made because the target machine actively refused it"))
                    {
                        outcome = 3;
                        patientId = -1;
                        error = "ALTATECWeb is not running";
                        return 3;
                    }

                    throw new Exception(result.Parameters["ErrorDescription"]);
                }

                error = "ALTATECWeb is not running";
                outcome = 3;
                patientId = -1;

                return 0;
            }
            catch (Exception ex)
            {
                error = FormatError(ex, "GetCurrentPatientID");
                if (outcome.ToString() == null)
                    outcome = 0.ToString();
                patientId = -1;
                return 0;
            }
        }
        /// <summary>
        /// Passes a null patient id, so no PatientNumber is sent. Status translation and the
        /// refresh message are handled in SetAppointmentStatusGeneric.
        /// </summary>
        public object SetAppointmentStatus(string sessionId, int slotId, int statusId, out object error, out object outcome)
        {
            return SetAppointmentStatusGeneric("Altatec.Interop.PatientAPI.SetAppointmentStatus", sessionId, slotId, null, statusId, out error, out outcome);
        }

        /// <summary>
        /// Files an XML record and its attachment files for one patient. It first checks a filing
        /// password, the date culture and the PatientID attribute of the root element. It then adds
        /// the namespace and attachment details to the XML, gzips each referenced file and sends
        /// everything through FileRecordCall. After a successful filing it asks the running process
        /// to refresh that patient when it has the same patient open. Any exception gives outcome
        /// -1 and a return of 0.
        /// </summary>
        public object FileRecord(string sessionId, string accessPassword, string patientID, string fileXml, string attachmentPath, out object error,
                                 out object outcome)
        {
            try
            {
                // accessPassword must equal the literal checked here. Any other value throws,
                // giving outcome -1 and a return of 0 before the XML is read.
                if (accessPassword != "PASS")
                    throw new Exception("Invalid filing password");

                // Requires the current culture's short date pattern to be exactly dd/MM/yyyy. A
                // culture using d/M/yyyy or MM/dd/yyyy is rejected.
                if (!IsClientUsingValidDateFormatCulture())
                    throw new Exception("Invalid date format. Requires 'dd/MM/yyyy'.");

                var xmlDoc = new XmlDocument();
                xmlDoc.LoadXml(fileXml);
                // Only the root element's PatientID attribute is compared, as exact text. A root
                // element without that attribute skips the check.
                for (var i = 0; i < xmlDoc.DocumentElement.Attributes.Count; i++)
                {
                    if (xmlDoc.DocumentElement.Attributes[i].Name == "PatientID")
                    {
                        if (xmlDoc.DocumentElement.Attributes[i].Value != patientID)
                            throw new SystemException("PatientID in XML does not match PatientID passed through");
                    }
                }

                var apiParams = new PatientApiFormatter();
                apiParams.Add("PatientNumber", patientID);

                WriteToLogFile("FileRecord ,XMl = " + xmlDoc.OuterXml);

                // FormatFileRecordXml adds the default namespace to the root if it is missing,
                // AddPhysicalAttachments2 adds the attachment details, and the result is
                // URL-encoded into the MrXml parameter. The log line above records the XML before
                // these changes.
                apiParams.Add("MrXml",
                              HttpUtility.UrlEncode(new Attachment().AddPhysicalAttachments2(attachmentPath, FormatFileRecordXml(xmlDoc))));

                object matches = string.Empty;

                // Collects each attachment as gzip bytes, in the order its Address elements
                // appear, for FileRecordCall to send alongside the message.
                var Attachments = new List<byte[]>();
                foreach (XmlNode node in xmlDoc.GetElementsByTagName("Address"))
                {
                    // Only Address elements whose parent is Attachment name files.
                    // GetAttachmentFilePath resolves each one and throws for a path outside
                    // attachmentPath, which aborts the whole filing.
                    if (node.ParentNode.Name == "Attachment")
                    {
                        using (var fs = new FileStream(GetAttachmentFilePath(attachmentPath, node.InnerText), FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                        {
                            var bytes = new byte[fs.Length];
                            fs.Read(bytes, 0, bytes.Length);
                            using (var outms = new MemoryStream())
                            {
                                // The gzip stream must be disposed before ToArray so its trailer
                                // is written. leaveOpen true keeps outms usable after that.
                                using (Stream gzip = new GZipStream(outms, CompressionMode.Compress, true))
                                    gzip.Write(bytes, 0, bytes.Length);

                                Attachments.Add(outms.ToArray());
                            }
                        }
                    }
                }

                var result = FileRecordCall(sessionId, "Altatec.Interop.PatientAPI.FileRecord", apiParams, fileRecordAccess, Attachments, out matches, out error,
                                            out outcome);

                // Runs only after a successful filing while the process is running. A reply
                // without parsable NewPatientId and PatientNumber returns the filing result
                // without any refresh.
                if ((outcome.ToString() == "1") && (IsProcessOpen("AltatecWeb")))
                {
                    var msgResult = FrameMessaging.Send(ApiMessageType.Patient, altatecWebFramePort, APIFileVersion, HashedProductKey);
                    var NewPatientId = 0;
                    var PatientNumber = 0;
                    if (msgResult.RequestType == ApiMessageType.Response)
                    {
                        try
                        {
                            NewPatientId = int.Parse(msgResult.Parameters["NewPatientId"]);
                            PatientNumber = int.Parse(msgResult.Parameters["PatientNumber"]);
                        }
                        catch
                        {
                            return result;
                        }
                    }
                    // Compares as text with the caller's patientID, so a caller passing "0042"
                    // would not match a PatientNumber of 42.
                    if (PatientNumber.ToString() == patientID)
                        FrameMessaging.Send(ApiMessageType.RefreshPatient, altatecWebFramePort, NewPatientId, UserDisplayName, APIFileVersion, HashedProductKey);
                }
                return result;
            }
            catch (Exception ex)
            {
                error = FormatError(ex, "FileRecord");
                outcome = (-1).ToString();
                return 0;
            }
        }

        /// <summary>
        /// Joins attachmentPath and address by plain concatenation, then rejects any result that
        /// does not lie under attachmentPath, ignoring case. Example: "C:\att\" with "a.pdf" gives
        /// "C:\att\a.pdf", while "..\x.pdf" resolves outside and throws. attachmentPath needs a
        /// trailing separator, because "C:\att" with "a.pdf" becomes "C:\atta.pdf", which is
        /// rejected. An empty or null attachmentPath measures against the working directory.
        /// </summary>
        private static string GetAttachmentFilePath(string attachmentPath, string address)
        {
            // A trailing separator is added to the base so that a sibling folder such as C:\attic
            // does not pass the prefix test for C:\att.
            var basePath = Path.GetFullPath(string.IsNullOrEmpty(attachmentPath) ? "." : attachmentPath);
            if (!basePath.EndsWith(Path.DirectorySeparatorChar.ToString()) && !basePath.EndsWith(Path.AltDirectorySeparatorChar.ToString()))
                basePath += Path.DirectorySeparatorChar;

            var fullPath = Path.GetFullPath((attachmentPath ?? string.Empty) + address);
            if (!fullPath.StartsWith(basePath, StringComparison.OrdinalIgnoreCase))
                throw new Exception("Invalid attachment address: " + address);

            return fullPath;
        }

        /// <summary>
        /// Exact string comparison against the pattern. A culture whose short date pattern is
        /// d/M/yyyy fails even though it orders day before month.
        /// </summary>
        private bool IsClientUsingValidDateFormatCulture()
        {
            return CultureInfo.CurrentCulture.DateTimeFormat.ShortDatePattern == "dd/MM/yyyy";
        }

        /// <summary>
        /// Fetches one document by DocumentId for a patient, under attachmentAccess.
        /// </summary>
        public object GetBase64AttachmentData(string sessionId, int patientID, string documentId, out object xmlAttachment, out object error, out object outcome)
        {
            var apiParams = new PatientApiFormatter();
            apiParams.Add("DocumentId", documentId);
            apiParams.Add("PatientNumber", patientID);

            return StandardCall(sessionId, "Altatec.Interop.PatientAPI.GetBase64AttachmentData", apiParams, attachmentAccess, out xmlAttachment, out error, out outcome);
        }
        /// <summary>
        /// Takes the patient id as a string but calls the same GetAttachments server function as
        /// GetAttachments.
        /// </summary>
        public object GetAttachmentData(string sessionId, string patientId, out object xmlAttachment, out object error, out object outcome)
        {
            var apiParams = new PatientApiFormatter();
            apiParams.Add("PatientNumber", patientId);

            return StandardCall(sessionId, "Altatec.Interop.PatientAPI.GetAttachments", apiParams, attachmentAccess, out xmlAttachment, out error, out outcome);
        }

        #region GenericCalls
        /// <summary>
        /// Shared path for most API calls. It adds UserGuid, checks the required right and the
        /// session, adds ExternalPartyKey, logs each parameter, executes, then validates the reply.
        /// The validator's result is returned and its error and outcome are passed back. The
        /// caller's formatter is changed in place by the two Add calls here.
        /// </summary>
        private object StandardCall(string sessionId, string apiFunction, PatientApiFormatter apiParams, string accessRightRequired,
                                    out object outputXml, out object error, out object outcome)
        {
            outputXml = string.Empty;
            error = string.Empty;
            outcome = "0";

            try
            {
                // UserGuid is added before any check, so it stays in the caller's formatter even
                // when a check fails.
                apiParams.Add("UserGuid", UserInRoleGuid.ToString());

                // Each check sets outcome to 1 first and to 2 just before throwing. A rejected
                // call therefore reaches the catch with outcome 2 and nothing is sent.
                CheckSecurityAccess(accessRightRequired, out outputXml, out outcome, false);
                CheckSessionId(sessionId, out outcome);

                apiParams.Add("ExternalPartyKey", MD5Helper.InsecureHash(ProductId.ToString().ToLower()));

                // set debugging log file params
                foreach (var parameter in apiParams.Parameters)
                {
                    // The log prefix is the text after the last dot of apiFunction, so
                    // Altatec.Interop.PatientAPI.GetEvents logs as GetEvents.
                    WriteToLogFile(apiFunction.Substring(apiFunction.LastIndexOf(".") + 1) + ", Parameter = " + parameter.Key + " ,  value = " + parameter.Value);
                }

                outputXml = ExecuteDataCall(FormatMessage(apiFunction, apiParams));

                var result = Validator.ValidateXMLContent(ref outputXml, ref error, ref outcome);
                WriteToLogFile(apiFunction.Substring(apiFunction.LastIndexOf(".") + 1) + ", " + error + ", Outcome : " + outcome, true);
                return result;
            }
            catch (Exception ex)
            {
                // Returns 0 with the formatted error. outcome keeps whatever the last check or the
                // validation set.
                error = FormatError(ex, apiFunction);
                if (outcome.ToString() == null)
                    outcome = 0.ToString();
                WriteToLogFile(apiFunction.Substring(apiFunction.LastIndexOf(".") + 1) + ", " + error + ", Outcome : " + outcome, true);
                return 0;
            }
        }
        #endregion

        /// <summary>
        /// Both dates are reparsed in the current culture and widened to whole days: the start to
        /// 00:00:00 and the end to 23:59:59. DateCheck then enforces the order and the span. A bad
        /// date returns 0, while a failed DateCheck returns null.
        /// </summary>
        public object GetAppointmentConfiguration(string sessionID, string fromDate, string endDate, out object AppointmentConfiguration, out object error,
                                                  out object outcome)
        {
            var apiParams = new PatientApiFormatter();
            try
            {
                fromDate = DateTime.Parse(fromDate).ToShortDateString() + " 00:00:00";
                endDate = DateTime.Parse(endDate).ToShortDateString() + " 23:59:59";
            }
            catch
            {
                outcome = "-1";
                error = "Invalid Date Format";
                AppointmentConfiguration = null;
                return 0;
            }

            if (!DateCheck(fromDate, endDate, out error, out AppointmentConfiguration, out outcome))
                return null;

            apiParams.Add("FromDate", fromDate);
            apiParams.Add("EndDate", endDate);
            return StandardCall(sessionID, "Altatec.Interop.PatientAPI.GetAppointmentConfiguration", apiParams, ViewAppointmentBookAccess, out AppointmentConfiguration, out error, out outcome);
        }

        /// <summary>
        /// Looks up a user by role id under organisationAccess only. The smart-card fallback used
        /// by GetOrganisation is not applied here.
        /// </summary>
        public object GetUserByID(string sessionID, int DBID, out object UserDetails, out object error, out object outcome)
        {
            var apiParams = new PatientApiFormatter();
            apiParams.Add("UserInRoleId", DBID);
            return StandardCall(sessionID, "Altatec.Interop.PatientAPI.GetUserByID", apiParams, organisationAccess, out UserDetails, out error, out outcome);
        }
        /// <summary>
        /// Uses the same date widening and DateCheck as GetAppointmentConfiguration. An empty or
        /// null slotType is sent as "0", and appSite is sent unchanged.
        /// </summary>
        public object GetAppointmentSessions(string sessionID, int appSite, string slotType, string fromDate, string endDate,
                                             out object AppointmentSessiosn, out object error, out object outcome)
        {
            var apiParams = new PatientApiFormatter();
            if (string.IsNullOrEmpty(slotType)) slotType = "0";
            try
            {
                fromDate = DateTime.Parse(fromDate).ToShortDateString() + " 00:00:00";
                endDate = DateTime.Parse(endDate).ToShortDateString() + " 23:59:59";
            }
            catch
            {
                outcome = "-1";
                error = "Invalid Date Format";
                AppointmentSessiosn = null;
                return 0;
            }

            if (!DateCheck(fromDate, endDate, out error, out AppointmentSessiosn, out outcome))
                return null;

            apiParams.Add("SlotTypeId", slotType);
            apiParams.Add("FromDate", fromDate);
            apiParams.Add("EndDate", endDate);
            apiParams.Add("AppSite", appSite);
            return StandardCall(sessionID, "Altatec.Interop.PatientAPI.GetAppointmentSessions", apiParams, ViewAppointmentBookAccess, out AppointmentSessiosn,
                   out error, out outcome);
        }

        /// <summary>
        /// Lists the slots of one appointment session under ViewAppointmentBookAccess.
        /// </summary>
        public object GetSlotsForSession(string sessionID, int appointmentSessionID, out object SlotsForSession, out object error, out object outcome)
        {
            var apiParams = new PatientApiFormatter();

            apiParams.Add("AppointmentSessionId", appointmentSessionID);
            return StandardCall(sessionID, "Altatec.Interop.PatientAPI.GetSlotsForSession", apiParams, ViewAppointmentBookAccess, out SlotsForSession, out error,
                                out outcome);
        }

        /// <summary>
        /// Books a slot for a patient under BookAppointmentsAccess. A null patient id returns 0
        /// before any session check. On outcome 1, the returned slot XML is parsed and a
        /// BookSlotMessage is published for this CDB.
        /// </summary>
        public object BookAppointment(string sessionID, int slotID, string PatientId, string Reason, string BookedBy, string bookingNote,
                                      out object slot, out object error, out object outcome)
        {
            var apiParams = new PatientApiFormatter();

            if (PatientId == null)
            {
                error = "Empty Patient ID";
                outcome = "-1";
                slot = null;
                return 0;
            }
            apiParams.Add("SlotId", slotID);
            apiParams.Add("PatientNumber", PatientId);
            apiParams.Add("BookingReason", Reason);
            apiParams.Add("BookedBy", BookedBy);
            apiParams.Add("BookingNote", bookingNote);
            var returnVal = StandardCall(sessionID, "Altatec.Interop.PatientAPI.BookAppointment", apiParams, BookAppointmentsAccess, out slot, out error,
                                         out outcome);

            // create event for signalR and chalk up
            if (outcome != null && outcome.ToString() == "1")
            {
                var xml = new XmlDocument();
                xml.LoadXml(slot.ToString());  //SlotDateTime

                // GetStringFromId returns null unless the tag occurs exactly once. Each field
                // parsed here must therefore appear once in the reply, or a Parse call throws out
                // of this method after the booking has already been made.
                var sessionId = long.Parse(GetStringFromId(xml, "SessionId"));
                var slotInfo = new SlotInfo();
                slotInfo.SlotId = int.Parse(GetStringFromId(xml, "SlotId"));
                slotInfo.StartDateTime = DateTime.Parse(GetStringFromId(xml, "SlotDateTime"));
                slotInfo.EndDateTime = DateTime.Parse(GetStringFromId(xml, "EndDateTime"));
                var patientId = int.Parse(GetStringFromId(xml, "PatientId"));
                var name = GetStringFromId(xml, "Name");
                var reason = GetStringFromId(xml, "Reason");
                var bookingNotes = GetStringFromId(xml, "BookingNotes");
                var pnum = int.Parse(GetStringFromId(xml, "PatientNumber"));
                var LED = GetStringFromId(xml, "LED");
                var DOB = DateTime.Parse(GetStringFromId(xml, "DOB"));
                var hasPatientWarnings = bool.Parse(GetStringFromId(xml, "HasPatientWarnings"));
                var apptypeid = int.Parse(GetStringFromId(xml, "SlotTypeId"));
                var actionPerformedOn = long.Parse(GetStringFromId(xml, "actionPerformedOn"));

                // Published on MessageSenderPortId and tagged with CDB. Assignment list, new slot
                // type and list entry are sent as null.
                var message = new MessageSender(MessageSenderPortId, CDB.ToString());
                message.SendMessage(new BookSlotMessage(sessionId, patientId, name, reason, bookingNotes, slotInfo, pnum, LED, DOB, patientHasWarnings: hasPatientWarnings, assignmentListPatientScheduleId: null, newSlotTypeId: null, listEntryId: null, actionPerformedOn: actionPerformedOn).Send());
            }
            return returnVal;
        }

        /// <summary>
        /// A null patient id returns 0 before any session check. On outcome 1, the cancelled slot's
        /// details are read from the reply and a CancelSlotMessage is published, with SlotId parsed
        /// as int and widened to long.
        /// </summary>
        public object CancelAppointment(string sessionID, int SlotID, string patientID, out object error, out object outcome)
        {
            object xmlOut = null;
            if (patientID == null)
            {
                error = "Empty Patient ID";
                outcome = "-1";
                return 0;
            }
            var apiParams = new PatientApiFormatter();

            apiParams.Add("SlotId", SlotID);
            apiParams.Add("PatientNumber", patientID);
            var returnVal = StandardCall(sessionID, "Altatec.Interop.PatientAPI.CancelAppointment", apiParams, BookAppointmentsAccess, out xmlOut, out error,
                        out outcome);

            if (outcome != null && outcome.ToString() == "1")
            {
                var xml = new XmlDocument();
                xml.LoadXml(xmlOut.ToString());  //SlotDateTime

                var sessionId = long.Parse(GetStringFromId(xml, "SessionId"));
                long slotId = int.Parse(GetStringFromId(xml, "SlotId"));
                var slotDateTime = DateTime.Parse(GetStringFromId(xml, "SlotDateTime"));
                var apptypeid = int.Parse(GetStringFromId(xml, "SlotTypeId"));
                var actionPerformedOn = long.Parse(GetStringFromId(xml, "actionPerformedOn"));

                var message = new MessageSender(MessageSenderPortId, CDB.ToString());
                message.SendMessage(new CancelSlotMessage(sessionId, slotId, apptypeid, slotDateTime, actionPerformedOn).Send());
            }
            return returnVal;
        }

        /// <summary>
        /// Uses the same date widening as GetAppointmentConfiguration, but a failed DateCheck
        /// returns 0 here instead of null.
        /// </summary>
        public object GetPatientAppointments(string sessionID, string patientID, string fromDate, string endDate, out object PatientAppointments,
                                             out object error, out object outcome)
        {
            var apiParams = new PatientApiFormatter();

            try
            {
                fromDate = DateTime.Parse(fromDate).ToShortDateString() + " 00:00:00";
                endDate = DateTime.Parse(endDate).ToShortDateString() + " 23:59:59";
            }
            catch
            {
                outcome = "-1";
                error = "Invalid Date Format";
                PatientAppointments = null;
                return 0;
            }

            if (!DateCheck(fromDate, endDate, out error, out PatientAppointments, out outcome))
                return 0;

            apiParams.Add("PatientNumber", patientID);
            apiParams.Add("FromDate", fromDate);
            apiParams.Add("EndDate", endDate);
            return StandardCall(sessionID, "Altatec.Interop.PatientAPI.GetPatientAppointments", apiParams, ViewAppointmentBookAccess, out PatientAppointments, out error, out outcome);
        }

        /// <summary>
        /// The server's reply XML is not passed back. The caller gets only the return value, error
        /// and outcome.
        /// </summary>
        public object SetSlotType(string sessionID, int slotID, string newtype, string text, out object error, out object outcome)
        {
            var apiParams = new PatientApiFormatter();
            object xmlOut = null;
            apiParams.Add("SlotId", slotID);
            apiParams.Add("SlotTypeId", newtype);
            apiParams.Add("BookingNote", text);
            return StandardCall(sessionID, "Altatec.Interop.PatientAPI.SetSlotType", apiParams, BookAppointmentsAccess, out xmlOut, out error,
                                out outcome);
        }

        /// <summary>
        /// Asks the single running AltatecWeb process to switch to a patient. If it confirms,
        /// StandardCall checks ViewAppointmentBookAccess and reports the server's outcome. Returns
        /// 0 when no process runs or on any failure, and -1 with more than one instance. Returns 3
        /// when the connection was refused, and 1 when the process reports failure.
        /// </summary>
        public object SwapPatient(string sessionId, int patientId, out object error, out object outcome)
        {
            outcome = 3;
            try
            {
                object matches;
                // clientside true makes this read the stored key list, even for an auto-logged-on
                // session.
                CheckSecurityAccess(SwapPatientAccess, out matches, out outcome, true);  //check for API_SWAP_PATIENT access right
                CheckSessionId(sessionId, out outcome);

                error = string.Empty;
                int count;
                if (IsProcessOpen("AltatecWeb", out count))
                {
                    // The swap is sent only when exactly one instance runs in this Windows
                    // session.
                    if (count == 1)
                    {
                        var result = FrameMessaging.Send(ApiMessageType.SwapPatient, altatecWebFramePort, patientId, APIFileVersion, HashedProductKey);
                        if (result.RequestType == ApiMessageType.Response)
                        {
                            try
                            {
                                // The reply key is spelled Sucesful here. A missing key or a
                                // non-boolean value lands in the catch below with outcome -1.
                                if (bool.Parse(result.Parameters["Sucesful"]))
                                {
                                    //  check that access rights include ViewAppointmentBookAccess access rights, othewise the patient record will not open in altatec web, and may throw acces vioaltion exception (Common scenario is for SmartCard Users)
                                    var apiParams = new PatientApiFormatter();

                                    apiParams.Add("PatientNumber", patientId);
                                    outcome = 1;
                                    // Gates the swap on ViewAppointmentBookAccess, which the
                                    // existing note ties to opening the record. The 1 set above is
                                    // replaced by the outcome from StandardCall.
                                    return StandardCall(sessionId, "Altatec.Interop.PatientAPI.SwapPatient", apiParams, ViewAppointmentBookAccess, out matches, out error, out outcome);
                                }

                                error = result.Parameters["ErrorDescription"];
                                outcome = -1;
                                return 1;
                            }
                            catch
                            {
                                error = result.Parameters["ErrorDescription"];
                                outcome = -1;
                                return 1;
                            }
                        }

                        if (result.Parameters["ErrorDescription"].Contains(
                            "No connection could be made because the target machine actively refused it"))
                        {
                            outcome = 3;
                            patientId = -1;
                            error = "ALTATECWeb is not running";
                            return 3;
                        }

                        throw new Exception(result.Parameters["ErrorDescription"]);
                    }
                    if (count > 1)
                    {
                        outcome = -1;
                        error = "You have more than one instance of ALTATECWeb running.\r\nTo avoid seeing this message, please run only one instance of ALTATECWeb.";
                        return -1;
                    }
                }
                else
                {
                    error = "ALTATECWeb is not running";
                    outcome = 3;
                    return 0;
                }

                return 1;
            }
            catch (Exception ex)
            {
                error = FormatError(ex, "SwapPatient");
                if (outcome.ToString() == null)
                    outcome = 0.ToString();
                return 0;
            }
        }

        /// <summary>
        /// Builds a minutes-window request for one of the appointment list functions under
        /// appointmentBookAccess. When caching is on, MinutesWithin is the value returned by
        /// GetMinutesWithin for the given minutes rather than the raw value.
        /// </summary>
        private object GetAppointments(string AppType, string sessionId, int minutesWithIn, int minutesBefore, out object outputXml, out object error,
                                               out object outcome)
        {
            var apiParams = new PatientApiFormatter();

            apiParams.Add("MinutesBefore", minutesBefore);

            if (AppointmentCachingEnabled)
            {
                apiParams.Add("MinutesWithin", appointmentCache.GetMinutesWithin(minutesWithIn));
            }
            else
            {
                apiParams.Add("MinutesWithin", minutesWithIn);
            }

            return StandardCall(sessionId, AppType, apiParams, appointmentBookAccess, out outputXml, out error, out outcome);
        }

        public object GetPatients(string SessionId, string SearchGuid, string Site, string ReportType, out object PatientList, out object Error,
                                  out object Outcome)
        {
            //not implemented as method makes vulnerability holes
            PatientList = null;
            Error = null;
            Outcome = "-1";
            return null;
        }

        /// <summary>
        /// Unlike SetAppointmentStatus, this requires a patient id and sends it as PatientNumber. A
        /// null id returns null with outcome -1.
        /// </summary>
        public object SetAppointmentStatusEx(string sessionId, int SlotId, string PatientId, int statusId, out object error, out object outcome)
        {
            if (PatientId == null)
            {
                error = "Empty Patient ID";
                outcome = "-1";
                return null;
            }

            return SetAppointmentStatusGeneric("Altatec.Interop.PatientAPI.SetAppointmentStatusEx", sessionId, SlotId, PatientId, statusId, out error, out outcome);
        }

        /// <summary>
        /// Translates the caller's status code before sending; for example, 2 goes out as StatusId
        /// 4. Codes other than 1, 2, 3 and 6 are rejected with outcome -1 and null. On success it
        /// reads the first Appointment element of the reply and publishes a ChangeSlotStatusMessage
        /// carrying the translated status.
        /// </summary>
        private object SetAppointmentStatusGeneric(string APIFunction, string sessionId, int SlotId, string PatientId, int statusId, out object error,
                                                   out object outcome)
        {
            object matches = string.Empty;
            error = outcome = string.Empty;
            long sessionIdLong = 0;
            switch (statusId)
            {
                case 1: //ALTATEC status Id for "In Progress"
                    statusId = 2;
                    break;
                case 2: //ALTATEC status Id for "Completed"
                    statusId = 4;
                    break;
                case 3: //ALTATEC status Id for "Did Not Attend"
                    statusId = 3;
                    break;
                case 6: //ALTATEC status Id for "Invalid Status"
                    statusId = 6;
                    break;
                default: //message if not matched
                    outcome = "-1";
                    error = "Invalid Status Id";
                    return null;
            }

            var apiParams = new PatientApiFormatter();

            apiParams.Add("SlotId", SlotId);
            apiParams.Add("StatusId", statusId);
            if (PatientId != null)
                apiParams.Add("PatientNumber", PatientId);

            var result = StandardCall(sessionId, APIFunction, apiParams, appointmentBookAccess, out matches, out error, out outcome);

            //create event for signalR stuff here;
            if (outcome != null && outcome.ToString() == "1")
            {
                var xml = new XmlDocument();
                xml.LoadXml(matches.ToString());

                var list = xml.GetElementsByTagName("Appointment");

                if (list.Count > 0)
                {
                    // Relies on child order inside the Appointment element: the first child is
                    // read as the appointment session id and the second as actionPerformedOn.
                    sessionIdLong = long.Parse(list[0].ChildNodes[0].InnerText);
                    SendRefreshMessage(sessionIdLong, SlotId, statusId, long.Parse(list[0].ChildNodes[1].InnerText));
                }
            }

            return result;
        }

        /// <summary>
        /// Works like StandardCall but sends through altatecInteropFileRecord with the gzip
        /// attachment array next to the message. ExternalPartyKey and UserGuid are added after the
        /// checks. The reply is decompressed and validated, and failures return 0 with outcome from
        /// the last check.
        /// </summary>
        private object FileRecordCall(string sessionId, string apiFunction, PatientApiFormatter apiParams, string accessRightRequired,
                                      List<byte[]> attachments, out object outputXml, out object error, out object outcome)
        {
            outputXml = string.Empty;
            error = string.Empty;
            outcome = "0";

            try
            {
                CheckSecurityAccess(accessRightRequired, out outputXml, out outcome, false);
                CheckSessionId(sessionId, out outcome);

                apiParams.Add("ExternalPartyKey", MD5Helper.InsecureHash(ProductId.ToString().ToLower()));
                apiParams.Add("UserGuid", UserInRoleGuid.ToString());

                var result = altatecInteropFileRecord.ExecuteFileRecord(FormatMessage(apiFunction, apiParams), attachments.ToArray());
                if ((CompressData == true) && (outputXml != null))
                    outputXml = Decompress(result);

                var retVal = Validator.ValidateXMLContent(ref outputXml, ref error, ref outcome);
                WriteToLogFile("FileRecord ,error = " + error + " ,  Outcome : " + outcome, true);
                return retVal;
            }
            catch (Exception ex)
            {
                error = FormatError(ex, apiFunction);
                if (outcome.ToString() == null)
                    outcome = 0.ToString();
                WriteToLogFile("FileRecord ,error = " + error + " ,  Outcome : " + outcome, true);
                return 0;
            }
        }

        /// <summary>
        /// Forwards SearchGuid, Site and ReportType as given, under appointmentBookAccess.
        /// </summary>
        public object GetPatientSearches(string sessionId, string GUID, string site, string reportType, out object patientList, out object error,
                                         out object outcome)
        {

            var apiParams = new PatientApiFormatter();
            apiParams.Add("SearchGuid", GUID);
            apiParams.Add("Site", site);
            apiParams.Add("ReportType", reportType);

            return StandardCall(sessionId, "Altatec.Interop.PatientAPI.GetPatientSearches", apiParams, appointmentBookAccess, out patientList, out error,
                                out outcome);
        }

        //V2 methods

        public object GetOrganisationV2(string sessionId, out object organisationXml, out object error, out object outcome)
        {
            // Uses the same key preference as GetOrganisation, written as early returns. Without
            // either key it returns null with outcome "2". Otherwise StandardCall runs with the
            // key the user holds, trying organisationAccess first.
            var apiParams = new PatientApiFormatter();
            organisationXml = string.Empty;
            error = null;
            outcome = 1.ToString();

            if (organisationAccess != null && (HasSecurityKey(organisationAccess, false) == false))
            {
                if (organisationAccessSmartCard != null && (HasSecurityKey(organisationAccessSmartCard, false) == false))
                {
                    outcome = 2.ToString();
                    return null;
                }

                return StandardCall(sessionId, "Altatec.Interop.PatientAPI.GetOrganisationV2", apiParams, organisationAccessSmartCard,
                                out organisationXml, out error, out outcome);
            }
            return StandardCall(sessionId, "Altatec.Interop.PatientAPI.GetOrganisationV2", apiParams, organisationAccess, out organisationXml, out error,
                                    out outcome);
        }

        /// <summary>
        /// Same request as GetSlotsForSession, sent to the V2 server function.
        /// </summary>
        public object GetSlotsForSessionV2(string sessionID, int appointmentSessionID, out object slotsForSession, out object error, out object outcome)
        {
            var apiParams = new PatientApiFormatter();

            apiParams.Add("AppointmentSessionId", appointmentSessionID);

            return StandardCall(sessionID, "Altatec.Interop.PatientAPI.GetSlotsForSessionV2", apiParams, ViewAppointmentBookAccess, out slotsForSession, out error, out outcome);
        }

        /// <summary>
        /// AddSlotComment and SetSlotNotes both require BookAppointmentsAccess. The null assignment
        /// to slotInfo is replaced by the reply XML from StandardCall.
        /// </summary>
        public object AddSlotComment(string sessionId, int slotId, string comment, out object slotInfo, out object error, out object outcome)
        {
            var apiParams = new PatientApiFormatter();

            slotInfo = null;
            apiParams.Add("SlotId", slotId);
            apiParams.Add("Comment", comment);

            return StandardCall(sessionId, "Altatec.Interop.PatientAPI.AddSlotComment", apiParams, BookAppointmentsAccess, out slotInfo, out error, out outcome);
        }

        public object SetSlotNotes(string sessionId, int slotId, string notes, out object slotInfo, out object error, out object outcome)
        {
            var apiParams = new PatientApiFormatter();

            slotInfo = null;
            apiParams.Add("SlotId", slotId);
            apiParams.Add("Notes", notes);

            return StandardCall(sessionId, "Altatec.Interop.PatientAPI.SetSlotNotes", apiParams, BookAppointmentsAccess, out slotInfo, out error, out outcome);
        }

        /// <summary>
        /// Same as GetBookedPatients apart from the server function name, which is used for both
        /// cache refreshes and direct reads.
        /// </summary>
        public object GetBookedPatientsV2(string sessionId, int minutesWithIn, int minutesBefore, out object outputXml, out object error, out object outcome)
        {
            var result = string.Empty;
            object matches;
            outcome = error = outputXml = result;
            matches = "1";

            try
            {
                if (minutesWithIn > 43200)
                {
                    error = "Minutes Within must be less than or equal to 43200";
                    outcome = "-1";
                    return 0;
                }

                if (minutesBefore > 300)
                {
                    error = "Minutes Before must be less than or equal to 300";
                    outcome = "-1";
                    return 0;
                }

                CheckSecurityAccess(appointmentBookAccess, out outputXml, out outcome, false);
                CheckSessionId(sessionId, out outcome);

                if (!AppointmentCachingEnabled)
                {
                    matches = GetAppointments("Altatec.Interop.PatientAPI.GetBookedPatientsV2", sessionId, minutesWithIn, minutesBefore, out outputXml, out error,
                                              out outcome);
                }
                else
                {
                    if (appointmentCache.ForceCacheRefresh(AltatecWebAppointmentCache.AppointmentType.BookedAppointments, minutesWithIn) == true)
                    {
                        GetAppointments("Altatec.Interop.PatientAPI.GetBookedPatientsV2", sessionId,
                                        appointmentCache.GetMinutesWithin(minutesWithIn), minutesBefore,
                                        out outputXml, out error, out outcome);

                        appointmentCache.RefeshBookedPatientsCache(outputXml, appointmentCache.GetMinutesWithin(minutesWithIn));
                    }

                    outputXml = appointmentCache.BuildAppointmentCacheXML(AltatecWebAppointmentCache.AppointmentType.BookedAppointments, minutesBefore,
                                                                          minutesWithIn);
                    if (outputXml == null)
                        outcome = 3;
                    else
                        matches = Validator.ValidateXMLContent(ref outputXml, ref error, ref outcome);
                }

                return matches;
            }
            catch (Exception ex)
            {
                error = FormatError(ex, "Altatec.Interop.PatientAPI.GetBookedPatientsV2");
                if (outcome.ToString() == null)
                    outcome = 0.ToString();
                return 0;
            }
        }


        /// <summary>
        /// Same date handling and DateCheck as GetPatientAppointments, calling the V2 function.
        /// </summary>
        public object GetPatientAppointmentsV2(string sessionID, string patientID, string fromDate, string endDate, out object PatientAppointments,
                                               out object error, out object outcome)
        {
            var apiParams = new PatientApiFormatter();

            try
            {
                fromDate = DateTime.Parse(fromDate).ToShortDateString() + " 00:00:00";
                endDate = DateTime.Parse(endDate).ToShortDateString() + " 23:59:59";
            }
            catch
            {
                outcome = "-1";
                error = "Invalid Date Format";
                PatientAppointments = null;
                return 0;
            }

            if (!DateCheck(fromDate, endDate, out error, out PatientAppointments, out outcome))
                return 0;

            apiParams.Add("PatientNumber", patientID);
            apiParams.Add("FromDate", fromDate);
            apiParams.Add("EndDate", endDate);
            return StandardCall(sessionID, "Altatec.Interop.PatientAPI.GetPatientAppointmentsV2", apiParams, ViewAppointmentBookAccess, out PatientAppointments,
                                out error, out outcome);
        }

        /// <summary>
        /// Same ref-as-out pattern as GetAttachments: values passed in are overwritten.
        /// </summary>
        public object GetAttachmentsV2(string sessionId, int PatientID, ref object matches, ref object error, ref object outcome)
        {
            var apiParams = new PatientApiFormatter();
            apiParams.Add("PatientNumber", PatientID);
            return StandardCall(sessionId, "Altatec.Interop.PatientAPI.GetAttachmentsV2", apiParams, attachmentAccess, out matches, out error, out outcome);
        }

        /// <summary>
        /// Same request as GetBase64AttachmentData, sent to the V2 server function.
        /// </summary>
        public object GetBase64AttachmentDataV2(string sessionId, int patientID, string documentId, out object xmlAttachment, out object error, out object outcome)
        {
            var apiParams = new PatientApiFormatter();

            apiParams.Add("DocumentId", documentId);
            apiParams.Add("PatientNumber", patientID);
            return StandardCall(sessionId, "Altatec.Interop.PatientAPI.GetBase64AttachmentDataV2", apiParams, attachmentAccess, out xmlAttachment, out error, out outcome);
        }

        #region Checks

        /// <summary>
        /// Every session-bound call runs this check: sessionId must equal InternalSessionId
        /// exactly, letter case included. A null InternalSessionId or a different id sets outcome 2
        /// and throws. HasSecurityKey clears InternalSessionId when an auto-logged-on process has
        /// exited, which makes this check fail from then on.
        /// </summary>
        public void CheckSessionId(string sessionId, out object outcome)
        {
            outcome = 1.ToString();
            if ((InternalSessionId == null) || (InternalSessionId.ToString() != sessionId))
            {
                outcome = 2.ToString();
                throw new Exception("The Session has expired or is not valid. A new Logon must be performed");
            }
        }

        #endregion


        #region Utility functions


        /// <summary>
        /// Builds the caller-facing error text from the method name and the exception message.
        /// </summary>
        private string FormatError(Exception e, string method)
        {
            return string.Format("ALTATEC API Failed When Calling Clinical System , Method {1}. Error = {2}", altatecInteropUrl, method, e.Message);
        }

        /// <summary>
        /// The marker path lies under the common application data folder. It consists of a
        /// PatientApi folder, then a subfolder named from SecureHash of login id and password, then
        /// a file name joining InsecureHash of login id, CDB and machine name, ending in .dat. A
        /// missing file leads to ActivateProduct, whose result becomes the return value.
        /// </summary>
        private bool LoadPfxFile(string loginId, string password, string CDB, bool bAltatecWebRunning)
        {
            // check certificate has been installed             
            var filename = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + "\\PatientApi\\" + MD5Helper.SecureHash(loginId, password) + "\\" + MD5Helper.InsecureHash(loginId) + MD5Helper.InsecureHash(CDB) + MD5Helper.InsecureHash(Environment.MachineName) + ".dat";

            // When caching is active, the cache file sits next to the marker, with .xml in place
            // of .dat.
            if (AppointmentCachingEnabled)
                appointmentCache.cacheFilename = filename.Replace(".dat", ".xml");
            if (File.Exists(filename) == false)
            {
                var conditionName = string.Empty;
                if (ActivateProduct(conditionName, loginId, password, bAltatecWebRunning) == false)
                    return false;
                else
                    return true;
            }

            return true;
        }

        private bool ActivateProduct(string certDetails, string loginId, string password, bool bAltatecWebRunning)
        {
            return true;
        }

        /// <summary>
        /// Creates the PatientApi folder, the hashed subfolder and an empty marker file at the path
        /// LoadPfxFile and IsProductInstalled look for. Both of those checks test only whether the
        /// file exists. Any IO failure is rethrown as ApplicationException.
        /// </summary>
        private bool SavePFX(int CDB, string loginId, string password)
        {
            var result = false;
            try
            {
                var folderPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "PatientApi");
                if (!Directory.Exists(folderPath)) Directory.CreateDirectory(folderPath);

                folderPath = folderPath + "\\" + MD5Helper.SecureHash(loginId, password);
                if (!Directory.Exists(folderPath)) Directory.CreateDirectory(folderPath);

                var filename = folderPath + "\\" + MD5Helper.InsecureHash(loginId) + MD5Helper.InsecureHash(CDB.ToString()) +
                               MD5Helper.InsecureHash(Environment.MachineName) + ".dat";

                var fs = File.Create(filename);
                fs.Close();

                return result;
            }
            catch (Exception ex)
            {
                throw new ApplicationException("Unable to save certificate - " + ex.Message);
            }
        }

        /// <summary>
        /// Checks whether any root attribute's value contains the MedicalRecord namespace URI. If
        /// none does, an xmlns attribute with that URI is prepended, so the serialised record
        /// declares it as the default namespace. The document is changed in place and also
        /// returned.
        /// </summary>
        private XmlDocument FormatFileRecordXml(XmlDocument xmlDoc)
        {
            var pXmlNode = xmlDoc.DocumentElement;
            // search whether it has a namespace
            var hasXmlnsDefinition = false;
            foreach (XmlAttribute node in pXmlNode.Attributes)
            {
                var value = node.InnerText;
                if (value.Contains("http://www.e-mis.com/emisopen/MedicalRecord"))
                {
                    hasXmlnsDefinition = true;
                    break;
                }
            }

            if (hasXmlnsDefinition == false)
            {
                var attrib = xmlDoc.CreateAttribute("xmlns");
                attrib.InnerText = "http://www.e-mis.com/emisopen/MedicalRecord";
                pXmlNode.Attributes.Prepend(attrib);
            }
            return xmlDoc;
        }

        /// <summary>
        /// Convenience overload that ignores the instance count.
        /// </summary>
        private bool IsProcessOpen(string name)
        {
            int count;
            return IsProcessOpen(name, out count);
        }

        /// <summary>
        /// Counts processes with exactly this name that run in the caller's Windows session. An
        /// instance in another user's session on the same machine is not counted. The result is
        /// true when the count is at least one.
        /// </summary>
        private bool IsProcessOpen(string name, out int count)
        {
            count = 0;
            var result = false;
            foreach (var clsProcess in Process.GetProcesses())
            {
                if (clsProcess.ProcessName == name && clsProcess.SessionId == Process.GetCurrentProcess().SessionId)
                {
                    count = count + 1;
                    result = true;
                }
            }
            return result;
        }

        /// <summary>
        /// For an auto-logged-on session with clientside false, asks the running process about the
        /// key through an Rbac message. Otherwise it searches the stored SecurityKeys XML. With no
        /// stored keys it returns false.
        /// </summary>
        private bool HasSecurityKey(string key, bool clientside)
        {
            var result = false;

            if ((AutoLoggedOn == true) && (clientside == false))
            {
                if (IsProcessOpen("AltatecWeb") == false)
                {
                    // The current call then fails its access check, and any later call fails
                    // CheckSessionId until a new session is issued.
                    InternalSessionId = null;
                    return false;
                }

                return GetSecurityKeyFromFrame(key);
            }

            if (SecurityKeys != null)
            {
                var xDoc = new XmlDocument();
                xDoc.LoadXml(SecurityKeys);

                //get the keys
                var xnAVTNav = xDoc.CreateNavigator();
                // Key names are matched exactly against the text of each SecurityKey under
                // ExternalUserInformation/SecurityKeysList, and the first match ends the search.
                const string xpathkeys = "/ExternalUserInformation/SecurityKeysList/SecurityKey";
                foreach (XPathNavigator xnPath in xnAVTNav.Select(xpathkeys))
                {
                    if (xnPath.InnerXml == key)
                    {
                        result = true;
                        break;
                    }
                }
                return result;
            }
            return result;
        }

        /// <summary>
        /// Sends an Rbac query for the key to the running process and returns its
        /// IsSecurityKeyValid answer. Any reply other than a Response throws with the process's
        /// ErrorDescription.
        /// </summary>
        private bool GetSecurityKeyFromFrame(string key)
        {
            var msgResult = FrameMessaging.Send(ApiMessageType.Rbac, altatecWebFramePort, key, APIFileVersion, HashedProductKey);
            if (msgResult.RequestType == ApiMessageType.Response)
            {
                return bool.Parse(msgResult.Parameters["IsSecurityKeyValid"]);
            }

            throw new Exception(msgResult.Parameters["ErrorDescription"]);
        }

        /// <summary>
        /// Returns the text of ExternalUserInformation/UserList/UserInRoleGuid, or an empty string
        /// when that node is absent.
        /// </summary>
        private string GetUserInRoleGuid(string xml)
        {
            var xDoc = new XmlDocument();
            xDoc.LoadXml(xml);

            //get the keys
            var xnAVTNav = xDoc.CreateNavigator();
            const string xpathkeys = "/ExternalUserInformation/UserList/UserInRoleGuid";
            var node = xDoc.SelectSingleNode(xpathkeys);
            if (node != null)
                return node.InnerText;

            return string.Empty;
        }

        /// <summary>
        /// Reads UserInRoleId and UserInRoleGuid from an authentication reply, when present. When
        /// AccessSet reads 1, it writes the marker and marks the product activated. Otherwise it
        /// registers the user through AddAPIUser and does the same only if that call returns
        /// outcome 1.
        /// </summary>
        private bool SetProductAccess(string authenticateXml, string loginId, string password)
        {
            var xmlDoc = new XmlDocument();
            var setProduct = false;
            xmlDoc.LoadXml(authenticateXml.ToString());

            var nodes = xmlDoc.GetElementsByTagName(@"PasswordRequired");
            var idList = xmlDoc.GetElementsByTagName(@"UserInRoleId");
            if (idList.Count > 0)
                UserInRoleId = int.Parse(idList.Item(0).InnerText);

            var guidList = xmlDoc.GetElementsByTagName(@"UserInRoleGuid");
            if (guidList.Count > 0)
                UserInRoleGuid = new Guid(guidList.Item(0).InnerText);

            if ((nodes.Count > 0) && (nodes.Item(0).InnerText == "0"))
            {
                if (GetUserLoginDetails(out password) == false)
                    return false;
            }

            // Item(0) is null when the reply has no AccessSet element, and reading InnerText then
            // throws out of this method.
            if (xmlDoc.GetElementsByTagName(@"AccessSet").Item(0).InnerText == "1")
            {
                // Save PFX
                SavePFX(CDB, loginId, loginId);
                bProductActivated = true;
                return true;
            }

            // Set product Access
            var apiParams = new PatientApiFormatter();
            apiParams.Add("username", UserName);
            apiParams.Add("password", PasswordEncryption.EncryptString(password));

            apiParams.Add("cdb", CDB.ToString());

            var authXml = new XmlDocument();
            authXml.LoadXml(authenticateXml.ToString());

            apiParams.Add("UserInRoleId", UserInRoleId.ToString());

            apiParams.Add("AutoLogon", "true");
            apiParams.Add("ExternalPartyKey", MD5Helper.InsecureHash(ProductId.ToString()));

            object error = null;
            object outcome = null;

            object matches = string.Empty;
            // Registers the user with AutoLogon true, the role id and the encrypted password. Only
            // outcome 1 writes the marker and sets bProductActivated.
            matches = ExecuteDataCall(FormatMessage("Altatec.Interop.PatientAPI.AddAPIUser", apiParams));
            Validator.ValidateXMLContent(ref matches, ref error, ref outcome);
            if (outcome.ToString() == "1")
            {
                // Save PFX
                SavePFX(CDB, loginId, loginId);
                setProduct = true;
                bProductActivated = true;
                return setProduct;
            }

            return setProduct;
        }

        public void Logout()
        {
        }

        public bool GetUserLoginDetails(out string Password)
        {
            var finished = false;
            var result = false;

            Password = string.Empty;

            while (true)
            {
                if (finished == true)
                    break;
                finished = true;
                result = true;
            }

            return result;
        }

        /// <summary>
        /// A null right means the call is unrestricted. Otherwise a missing key sets outcome 2 and
        /// throws AccessViolationException, which the calling method's catch turns into an error
        /// text.
        /// </summary>
        private void CheckSecurityAccess(string accessRequired, out object outputXML, out object outcome, bool ClientCall)
        {
            outputXML = string.Empty;
            outcome = 1.ToString();

            if (accessRequired != null)  //if the API function is restricted
            {
                if (!HasSecurityKey(accessRequired, ClientCall))
                {
                    outcome = 2.ToString();
                    throw new AccessViolationException("User does not have access rights to use this function");
                }
            }
        }

        /// <summary>
        /// If the response has a non-empty Content element, its Base64 text is decoded to bytes.
        /// The first four bytes give the decompressed length and the rest is a gzip stream. The
        /// inflated UTF-8 text replaces the Content element's inner XML, and the whole document is
        /// returned. A response without Content, or with empty Content, is returned unchanged.
        /// </summary>
        public static string Decompress(string compressedText)
        {
            var sDoc = new XmlDocument();
            sDoc.LoadXml(compressedText);
            var xmlNodeList = sDoc.GetElementsByTagName("Content");
            if ((xmlNodeList.Count != 0) &&
                (xmlNodeList[0].InnerXml.Length != 0))
            {
                var fastIO = Convert.FromBase64String(xmlNodeList[0].InnerXml);
                using (var memZippedContent = new MemoryStream())
                {
                    // BitConverter reads these four bytes in the machine's byte order. Example: if
                    // they encode 1200, a 1200-byte buffer is allocated and the remaining bytes
                    // are copied into the stream for gzip to read.
                    var nuDecompressedLength = BitConverter.ToInt32(fastIO, 0);
                    memZippedContent.Write(fastIO, 4, fastIO.Length - 4);

                    var buffer = new byte[nuDecompressedLength];
                    memZippedContent.Position = 0;

                    using (var gzip = new GZipStream(memZippedContent, CompressionMode.Decompress))
                        gzip.Read(buffer, 0, buffer.Length);

                    var responseStr = Encoding.UTF8.GetString(buffer);
                    // The file name is escaped before the text is assigned as InnerXml, because
                    // that assignment parses the text and a raw & or < in a file name would not
                    // parse.
                    responseStr = EscapeFileName(responseStr);
                    xmlNodeList.Item(0).InnerXml = responseStr;
                }

                return sDoc.OuterXml;
            }
            return compressedText;
        }

        /// <summary>
        /// Escapes only the text between the first &lt;filename&gt; and the first
        /// &lt;/filename&gt;; for example, a&amp;b.pdf becomes a&amp;amp;b.pdf. Text without an
        /// opening tag, or a name that needs no escaping, is returned unchanged.
        /// </summary>
        private static string EscapeFileName(string messageStr)
        {
            if (messageStr.Contains("<filename>"))
            {
                // Extract Filename
                var startIndex = messageStr.IndexOf("<filename>", StringComparison.Ordinal) + "<filename>".Length;
                var length = messageStr.IndexOf("</filename>", StringComparison.Ordinal) - startIndex;

                var fileName = messageStr.Substring(startIndex, length);
                var escapedFileName = System.Security.SecurityElement.Escape(fileName);
                if (!string.Equals(fileName, escapedFileName) && escapedFileName != null)
                {
                    // Replacing Filename with Escaped Filename
                    messageStr = messageStr.Remove(startIndex, length);
                    messageStr = messageStr.Insert(startIndex, escapedFileName);
                }
            }

            return messageStr;
        }

        /// <summary>
        /// Reads the caching key from the stored list (clientside true), so an auto-logged-on
        /// session uses the keys from the AutoLogon reply rather than asking the running process.
        /// When the key is present, a new cache is built and caching is switched on. When it is
        /// absent, nothing is changed.
        /// </summary>
        private void CheckAppointmentCacheEnabled()
        {
            if (HasSecurityKey(AppointmentCacheEnabledAccess, true))
            {
                appointmentCache = new AltatecWebAppointmentCache(InteropHost, MessageSenderPortId);
                AppointmentCachingEnabled = true;
            }
        }

        /// <summary>
        /// Publishes the status change on MessageSenderPortId for this CDB, with no reason text.
        /// </summary>
        private void SendRefreshMessage(long AppointmentSessionId, int SlotId, int StatusId, long actionPerformedOn)
        {
            var message = new MessageSender(MessageSenderPortId, CDB.ToString());
            message.SendMessage(new ChangeSlotStatusMessage(AppointmentSessionId, SlotId, StatusId, reason: null, actionPerformedOn: actionPerformedOn).Send());
        }

        /// <summary>
        /// Builds the same marker path as LoadPfxFile. Returns true only if that file exists, and
        /// never attempts activation.
        /// </summary>
        private bool IsProductInstalled(string loginId, string password, string CDB, bool bAltatecWebRunning)
        {
            var result = false;

            var filename = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + "\\PatientApi\\" + MD5Helper.SecureHash(loginId, password) + "\\" + MD5Helper.InsecureHash(loginId) + MD5Helper.InsecureHash(CDB) + MD5Helper.InsecureHash(Environment.MachineName) + ".dat";
            if (File.Exists(filename))
                result = true;

            return result;
        }

        /// <summary>
        /// Searches by tag name anywhere in the document. Returns the text only when exactly one
        /// match exists, and null when there are none or several.
        /// </summary>
        private string GetStringFromId(XmlDocument xmlDoc, string element)
        {
            var lst = xmlDoc.GetElementsByTagName(element);
            if (lst.Count == 1)
                return lst[0].InnerText;
            return null;
        }

        /// <summary>
        /// Reparses both strings in the current culture, so they must be the strings built by the
        /// callers with ToShortDateString. After the 00:00:00 and 23:59:59 widening, an end day 90
        /// days after the start day passes and 91 days fails. On failure it returns false with
        /// outcome -1 and a null xml.
        /// </summary>
        private bool DateCheck(string fromDate, string endDate, out object error, out object xml, out object outcome)
        {
            object matches = null;
            outcome = null;
            error = xml = matches;

            if (DateTime.Parse(fromDate) > DateTime.Parse(endDate))
            {
                outcome = "-1";
                error = "  End date is earlier than start date";
                xml = null;
                return false;
            }


            if (DateTime.Parse(fromDate) < DateTime.Parse(endDate).AddHours(-2184)) // 91 days
            {
                outcome = "-1";
                error = "Period specified is greater than 90 days";
                xml = null;
                return false;
            }

            return true;
        }

        // Used at present to track the portal calls from ALTATEC
        private void WriteToLogFile(string s, bool bNewLine = false)
        {
            // Writes only when TmpLogFIle.txt already exists at the root of the current
            // directory's drive; for a working directory on C:, that is C:\TmpLogFIle.txt. Nothing
            // here creates the file. Each line goes through LogFileEncryption.EncryptString, and
            // bNewLine adds an encrypted dashed separator. Every exception is swallowed, so
            // logging cannot fail an API call.
            try
            {
                var path = Directory.GetDirectoryRoot(Directory.GetCurrentDirectory()) + "TmpLogFIle.txt";
                if (File.Exists(path))
                {
                    // FileShare.None keeps other writers out while this entry is appended.
                    using (var fsLog = new FileStream(path, FileMode.Append, FileAccess.Write, FileShare.None))
                    {
                        var sw = new StreamWriter(fsLog);
                        string sLogEntry = DateTime.Now.ToString() + " : " + s;
                        sw.WriteLine(LogFileEncryption.EncryptString(sLogEntry));

                        if (bNewLine == true)
                        {
                            string returnVal = "--------------------------------------------------------------------";
                            sw.WriteLine(LogFileEncryption.EncryptString(returnVal));
                        }

                        sw.Close();
                    }
                }
            }
            catch
            {
            }
        }

        #endregion

    }
}
