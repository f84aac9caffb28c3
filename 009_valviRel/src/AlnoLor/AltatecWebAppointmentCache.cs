/*
 * Keeps an in-memory cache of appointment entries parsed from booked, arrived and sent-in XML
 * responses, keyed by appointment ID and tagged with one of three statuses, and rebuilds response
 * XML from it filtered by status and time window. Callers refresh a status by passing new XML to
 * one of the Refesh methods. Each of those drops that status's entries, parses the new ones and
 * stamps a marker time that ForceCacheRefresh later compares to decide when to refetch. Messages
 * from the receiver started in the constructor adjust the cache between refreshes: a booking pulls
 * the booked marker earlier, a status change moves an entry to another status, and a cancel
 * removes it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.XPath;
using System.Xml;

namespace AlnoLor
{
    public class AltatecWebAppointmentCache
    {
        #region public enums

        /// <summary>
        /// Values run from 0 to 2; the external status IDs 1, 2 and 3 handled in
        /// UpdateAppointmentStatus and the message handler map onto these one step lower.
        /// </summary>
        public enum AppointmentType
        {
            BookedAppointments = 0,
            ArrivedAppointment = 1,
            SentInApppointments = 2,
        }

        #endregion   public enums

        #region public structures

        /// <summary>
        /// One cached appointment: BookedXML holds the inner XML of its Booked element so it can be
        /// emitted again unchanged, and slottime is parsed from its Date and Time nodes for window
        /// filtering.
        /// </summary>
        public struct AppointmentStuct
        {
            public string BookedXML;
            public AppointmentType Status;
            public long SessionId;
            public DateTime slottime;
        }

        #endregion public struct

        #region members

        /// <summary>
        /// Appointment entries keyed by the Appointment/ID/DBID value; an ID holds only one entry,
        /// so an ID appearing in a later parse replaces the earlier entry whatever its status.
        /// </summary>
        private Dictionary<int, AppointmentStuct> AppointmentInformation = new Dictionary<int, AppointmentStuct>();

        /// <summary>
        /// Session holder inner XML keyed by holder DBID; the first XML seen for an ID is kept, and
        /// the refresh methods never clear this map, so it accumulates across parses.
        /// </summary>
        private Dictionary<int, string> SessionHolders = new Dictionary<int, string>();

        private MessageReceiver _messageReceiver;
        private MessageSender _messageSender;


        /// <summary>
        /// Each marker is the far edge (now plus the window) of the last refresh for that status;
        /// ForceCacheRefresh reports a refresh as due once a requested window reaches past it.
        /// </summary>
        private DateTime bookedMarker;
        private DateTime arrivedMarker;
        private DateTime sentInMarker;

        public string cacheFilename;

        #endregion

        #region Construction

        /// <summary>
        /// The handler is subscribed before Start, so it receives messages from the first one on;
        /// the sender uses the same address and port.
        /// </summary>
        public AltatecWebAppointmentCache(string ipAddress, int portId)
        {
            _messageReceiver = new MessageReceiver(portId, ipAddress);
            _messageReceiver.MessageReceived += new EventHandler<MessageReceivedEventArgs>(MessageReceivedHandler);
            _messageSender = new MessageSender(portId, ipAddress);
            _messageReceiver.IgnoreAppServerChecks = true;
            _messageReceiver.Start();
        }

        #endregion Construction

        #region  EventHandlers

        /// <summary>
        /// Parses the raw message; a null result, or any action other than the three handled here,
        /// is ignored.
        /// </summary>
        private void MessageReceivedHandler(object sender, MessageReceivedEventArgs e)
        {
            AppointmentsMessage appointmentMessage = ValvirelWebMessageProcessor.GetMessage(e.Message);
            if (appointmentMessage!=null)
            {
                switch (appointmentMessage.MessageAction)
                {
                    case AppointmentsAction.BookSlot:
                        ForceDataRefresh(appointmentMessage);
                        break;
                    case AppointmentsAction.ChangeSlotStatus:
                        UpdateUDPMessageAppointmentStatus(appointmentMessage);
                        break;
                    case AppointmentsAction.CancelSlot:
                        CancelSlot(appointmentMessage);
                        break;              
                }
            }
        }
        #endregion

        #region Refresh Cache ( force a refresh of a particular appointment status )

        /// <summary>
        /// Replaces all booked entries with those in outputXml, read through ToString, and sets the
        /// booked marker to now plus minuteswithin. A null outputXml still clears the booked
        /// entries and resets the marker, leaving that status empty until the next refresh. The
        /// arrived and sent-in variants below work the same way on their own status and marker.
        /// </summary>
        public void RefeshBookedPatientsCache(object outputXml, double minuteswithin)
        {
            //reset if we already have data
            if (AppointmentInformation.Count > 0)
            {
                RemoveAppointments(AppointmentType.BookedAppointments);
            }

            if (outputXml != null)
            {
                ParseAppointmentXML(outputXml.ToString(), AppointmentType.BookedAppointments);
            }
            bookedMarker = DateTime.Now.AddMinutes(minuteswithin);
        }
        //-----------------------------------------------------------------------------------------------
        public void RefeshArrivedPatientsCache(object outputXml, double minuteswithin)
        {
            //reset if we already have data
            if (AppointmentInformation.Count > 0)
            {
                RemoveAppointments(AppointmentType.ArrivedAppointment);
            }

            if (outputXml != null)
            {
                ParseAppointmentXML(outputXml.ToString(), AppointmentType.ArrivedAppointment);
            }
            arrivedMarker = DateTime.Now.AddMinutes(minuteswithin);
        }
        //-----------------------------------------------------------------------------------------------
        public void RefeshSentInPatientsCache(object outputXml, double minuteswithin)
        {
            //reset if we already have data
            if (AppointmentInformation.Count > 0)
            {
                RemoveAppointments(AppointmentType.SentInApppointments);
            }

            //if we have some new data
            if (outputXml != null)
            {
                ParseAppointmentXML(outputXml.ToString(), AppointmentType.SentInApppointments);
            }
            sentInMarker = DateTime.Now.AddMinutes(minuteswithin);
        }

        #endregion

        #region private helpers

        //-----------------------------------------------------------------------------------------------
        private void RemoveAppointments(AppointmentType at)
        {
            // Keys are gathered first and removed afterwards because removing from a Dictionary
            // while enumerating it throws InvalidOperationException.
            List<int> toRemove = new List<int>();
            foreach (KeyValuePair<int, AppointmentStuct> kvp in AppointmentInformation)
            {
                if (kvp.Value.Status == at)
                    toRemove.Add(kvp.Key);
            }
            for (int i = 0; i < toRemove.Count; i++)
            {                
                AppointmentInformation.Remove(toRemove[i]);                
            }
        }
        //-----------------------------------------------------------------------------------------------
        private void ParseAppointmentXML(string xml, AppointmentType at)
        {
            // An empty string would make LoadXml throw, so it is treated as no data.
            if (xml.Length == 0)
                return;

            XmlDocument xmlDoc = new XmlDocument();

            // Strips the default namespace declaration so the unprefixed XPath expressions below
            // match; in XPath 1.0 a name without a prefix matches only elements in no namespace.
            xml = xml.Replace("xmlns=\"http://www.e-mis.com/emisopen/MedicalRecord\"", "");
            xmlDoc.LoadXml(xml);
            XPathNavigator xpNavigator = xmlDoc.CreateNavigator();

            foreach (XPathNavigator xPath in xpNavigator.Select("//BookedPatients/BookedList/Booked"))
            {
               
                    int bookedId = xPath.SelectSingleNode("Appointment/ID/DBID").ValueAsInt;
                    long sessionId = xPath.SelectSingleNode("Appointment/SessionId").ValueAsLong;
                    string dateString = xPath.SelectSingleNode("Appointment/Date").Value;
                    string timeString = xPath.SelectSingleNode("Appointment/Time").Value;

                    AppointmentStuct apstruct = new AppointmentStuct();
                    apstruct.BookedXML = xPath.InnerXml;
                    apstruct.Status = at;
                    apstruct.SessionId = sessionId;
                    // Date and Time are joined with a space and parsed using the current culture's
                    // formats.
                    apstruct.slottime = DateTime.Parse(dateString + " " + timeString);

                    // Remove then Add replaces an entry with the same ID, so a duplicate within
                    // one response, or an ID already cached under another status, ends up holding
                    // this entry and this status.
                    if (AppointmentInformation.ContainsKey(bookedId))
                    {
                        AppointmentInformation.Remove(bookedId);
                    }
                    AppointmentInformation.Add(bookedId, apstruct);
                
            }

            foreach (XPathNavigator xPath in xpNavigator.Select("//BookedPatients/SessionHolderList/SessionHolder"))
            {
                int sessionId = xPath.SelectSingleNode("DBID").ValueAsInt;
                // Only the first holder XML for a DBID is stored; later ones with the same DBID
                // are skipped.
                if (!SessionHolders.ContainsKey(sessionId))
                {
                    SessionHolders.Add(sessionId, xPath.InnerXml);
                }
            }
        }
        //-----------------------------------------------------------------------------------------------
        public bool ForceCacheRefresh(AppointmentType at, double minutesWithIn)
        {
            // An empty cache reports a refresh as due, whichever status is asked about.
            if (AppointmentInformation.Count == 0)
            {
                return true;
            }

            switch (at)
            {
                case AppointmentType.BookedAppointments:
                    // E.g. a refresh at 10:00 with a 120-minute window sets the marker to 12:00; a
                    // check at 10:30 with 60 minutes compares 12:00 < 11:30, which is false, and
                    // it turns true once the clock passes 11:00.
                    return (bookedMarker < DateTime.Now.AddMinutes(minutesWithIn));
                case AppointmentType.ArrivedAppointment:
                    return (arrivedMarker < DateTime.Now.AddMinutes(minutesWithIn));
                case AppointmentType.SentInApppointments:
                    return (sentInMarker < DateTime.Now.AddMinutes(minutesWithIn));
                default:
                    // Reached only for an AppointmentType value outside the three members, such as
                    // a cast integer.
                    throw new SystemException("Invalid Appointment Status");
            }
        }
        //-----------------------------------------------------------------------------------------------
        public string BuildAppointmentCacheXML(AppointmentType at, double minutesbefore, double minuteswithin)
        {
           
                // Builds an EWDS envelope: ResponseBody/ResponseMethod holds MethodDefinition, a
                // ResponseResult with fixed success text, and Content. An Outcome element is
                // appended after these, at the location EmPaccConstants.OutcomePath addresses.
                XmlDocument xmlDoc = new XmlDocument();
                XmlElement ewdsElement = xmlDoc.CreateElement("EWDS");
                XmlAttribute xs = xmlDoc.CreateAttribute("xmlns:xsi");
                xs.Value = "http://www.w3.org/2001/XMLSchema-instance";
                XmlAttribute xsd = xmlDoc.CreateAttribute("xmlns:xs");
                xsd.Value = "http://www.w3.org/2001/XMLSchema";
                XmlAttribute mrxmlns = xmlDoc.CreateAttribute("xmlns");
                mrxmlns.Value = "http://www.e-mis.com/emisopen/MedicalRecord";

                XmlElement rbElement = xmlDoc.CreateElement("ResponseBody");
                XmlElement rmElement = xmlDoc.CreateElement("ResponseMethod");
                XmlElement mdElement = xmlDoc.CreateElement("MethodDefinition");
                XmlElement nElement = xmlDoc.CreateElement("Name");
                XmlElement vElement = xmlDoc.CreateElement("Version");
                vElement.InnerText = "1.0.0.0";
                XmlElement rrElement = xmlDoc.CreateElement("ResponseResult");
                XmlElement successElement = xmlDoc.CreateElement("Success");
                successElement.InnerText = "true";
                XmlElement edElement = xmlDoc.CreateElement("ExtendedDetail");
                edElement.InnerText = "No Error";
                XmlElement ctElement = xmlDoc.CreateElement("Content");


                mdElement.AppendChild(nElement);
                mdElement.AppendChild(vElement);
                rmElement.AppendChild(mdElement);
                rrElement.AppendChild(successElement);
                rrElement.AppendChild(edElement);
                rmElement.AppendChild(rrElement);
                rmElement.AppendChild(ctElement);
                rbElement.AppendChild(rmElement);
                ewdsElement.AppendChild(rbElement);

                // The three namespace declarations are attached to BookedPatients inside Content
                // rather than to the root element.
                XmlElement bpElement = xmlDoc.CreateElement("BookedPatients");
                ctElement.AppendChild(bpElement);
                bpElement.Attributes.Append(xsd);
                bpElement.Attributes.Append(xs);
                bpElement.Attributes.Append(mrxmlns);



                // The window runs from now minus minutesbefore to now plus minuteswithin, with
                // both ends inclusive; e.g. at 10:00 with 30 and 60 it keeps slots from 09:30 to
                // 11:00.
                DateTime minduteBeforeFrom = DateTime.Now.AddMinutes((minutesbefore * -1));
                DateTime minduteWithinTo = DateTime.Now.AddMinutes(minuteswithin);
                

                xmlDoc.AppendChild(ewdsElement);

                XmlElement bookedElements = xmlDoc.CreateElement("BookedList");
                bpElement.AppendChild(bookedElements);

                foreach (KeyValuePair<int, AppointmentStuct> kvp in AppointmentInformation)
                {
                    AppointmentStuct apS = new AppointmentStuct();
                    apS = kvp.Value;
                    // Only entries with the requested status and a slot time inside the window are
                    // copied, each wrapped in a new Booked element.
                    if (apS.Status == at)
                    {
                        if (apS.slottime >= minduteBeforeFrom && minduteWithinTo >= apS.slottime)
                        {
                            XmlElement bookedXmlPatientElement = xmlDoc.CreateElement("Booked");
                            bookedXmlPatientElement.InnerXml = apS.BookedXML;
                            bookedElements.AppendChild(bookedXmlPatientElement);
                        }
                    }
                   
                }
                // Session holders are emitted only when at least one appointment matched, and then
                // every cached holder is emitted, not only those whose sessions appear in the
                // list; the Outcome code follows the same split.
                if (bookedElements.HasChildNodes)
                {
                    XmlElement sessionHolders = xmlDoc.CreateElement("SessionHolderList");
                    bpElement.AppendChild(sessionHolders);
                    foreach (KeyValuePair<int, string> kvp in SessionHolders)
                    {
                        XmlElement sessionHolder = xmlDoc.CreateElement("SessionHolder");
                        sessionHolder.InnerXml = kvp.Value;
                        sessionHolders.AppendChild(sessionHolder);
                    }

                    XmlElement outcomele = xmlDoc.CreateElement("Outcome");
                    outcomele.InnerText = "1"; // set as paticients found
                    rmElement.AppendChild(outcomele);

                }
                else
                {
                    XmlElement outcomele = xmlDoc.CreateElement("Outcome");
                    outcomele.InnerText = "3"; // set as no paticients found
                    rmElement.AppendChild(outcomele);
                }

                return (xmlDoc.OuterXml);
            
        }
        //-----------------------------------------------------------------------------------------------
        public void UpdateAppointmentStatus(int slotId, int status,out long sessionId)
        {
            // TryGetValue yields a copy of the struct, so the changed status has to be written
            // back, which the Remove and Add pair does. Statuses 1, 2 and 3 map to booked, arrived
            // and sent in; any other value keeps the current status but still returns the session
            // ID. An unknown slotId leaves sessionId at 0 and changes nothing.
            AppointmentStuct ast = new AppointmentStuct();
            sessionId = 0;
            if (AppointmentInformation.TryGetValue(slotId, out ast))
            {
                AppointmentInformation.Remove(slotId);
               
                switch (status)
                {
                    case 1:
                        ast.Status = AppointmentType.BookedAppointments;
                        break;
                    case 2:
                        ast.Status = AppointmentType.ArrivedAppointment;
                        break;
                    case 3:
                        ast.Status = AppointmentType.SentInApppointments;
                        break;

                }
                sessionId = ast.SessionId;

                AppointmentInformation.Add(slotId, ast);
            }
        }
        #endregion

        #region messaging Helpers

        /// <summary>
        /// make a note that something changed, so we need to refresh the cache
        /// </summary>
        private void ForceDataRefresh(AppointmentsMessage am)
        {           
            // Moves the booked marker back to the first slot start found earlier than it, then
            // stops; with an earlier marker, ForceCacheRefresh for booked appointments turns true
            // sooner. E.g. a marker of 12:00 with slots at 11:30 then 11:00 becomes 11:30.
            foreach (SlotInfo info in ((SlotMessage)am).Slots)
            {
                if(bookedMarker>info.StartDateTime)
                {
                    bookedMarker = info.StartDateTime;
                    break;
                }
            }
        }
        //-----------------------------------------------------------------------------------------------
        private void UpdateUDPMessageAppointmentStatus(AppointmentsMessage msg)
        {
            ChangeSlotStatusMessage csm = msg as ChangeSlotStatusMessage;
            // The IDs are converted through their string form, so any value whose ToString gives
            // integer text works; any other text makes int.Parse throw.
            int slotId = int.Parse(csm.SlotId.ToString());          
            int newStatusId = int.Parse(csm.NewStatusId.ToString());

            if (AppointmentInformation.ContainsKey(slotId))
            {
                AppointmentStuct apStruct = new AppointmentStuct();
                AppointmentInformation.TryGetValue(slotId, out apStruct);

                if (apStruct.BookedXML != null)
                {
                    AppointmentInformation.Remove(slotId);

                    // Codes 1 to 3 map as in UpdateAppointmentStatus; any other code except 12
                    // leaves the status as it was while the entry is re-added.
                    switch (newStatusId)
                    {
                        case 3:
                            apStruct.Status = AppointmentType.SentInApppointments;
                            break;
                        case 2:
                            apStruct.Status = AppointmentType.ArrivedAppointment;
                            break;
                        case 1:
                            apStruct.Status = AppointmentType.BookedAppointments;
                            break;
                        default:
                            {
                                if(newStatusId==12) // this corresponds to "SentIn": ALTATEC set to 12 
                                    apStruct.Status = AppointmentType.SentInApppointments;
                            }
                            break;
                    }

                    AppointmentInformation.Add(slotId, apStruct);
                }
            }
        }
        //-----------------------------------------------------------------------------------------------
        public bool SendMessage(string xml)
        {
            // The result is always true, so it carries no delivery outcome.
            _messageSender.SendMessage(xml);
            return true;
        }
        //-----------------------------------------------------------------------------------------------
        private void CancelSlot(AppointmentsMessage am)
        {
            SlotMessage csm = (SlotMessage)am;
                                   
            // Dictionary.Remove returns false rather than throwing when the key is absent, so
            // cancelling an uncached slot changes nothing.
            AppointmentInformation.Remove((int)csm.SlotId);

        }

        #endregion


        public int GetMinutesWithin(int minutesWithIn)
        {
            // Returns the smaller of double the input and the input plus 240: e.g. 60 gives 120
            // and 300 gives 540; the two meet at 240, which gives 480.
            minutesWithIn = minutesWithIn * 2 <= (minutesWithIn + 240) ? minutesWithIn * 2 : (minutesWithIn + 240);
            return minutesWithIn;
        }

    }
  
}
