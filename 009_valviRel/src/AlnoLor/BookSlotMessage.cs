using System;
using System.Collections.Generic;
using System.Security;
using System.Text;
using System.Xml;

namespace AlnoLor
{
   /// <summary>
   /// Represents the structure for a message that will books a slot within the system.
   /// </summary>
   public sealed class BookSlotMessage : SlotMessage
   {
      #region Fields

      private List<SlotInfo> slotIds;
      private int? patientId;
      private string patientName;
      private int? patientNumber;
      private string patientLedName;
      private DateTime? patientDateOfBirth;
      private string bookingNotes;
      private string reason;
      private bool patientHasWarnings;
      private int? newSlotTypeId;
      private int? listEntryId;
      private int? assignmentListPatientScheduleId;
      #endregion

      #region Properties
      /// <summary>
      /// The patient unique identifier
      /// </summary>
      public int? PatientId
      {
         get { return patientId; }
      }

      /// <summary>
      /// The patient name
      /// </summary>
      public string PatientName
      {
         get { return patientName; }
      }

      /// <summary>
      /// The slot identifiers
      /// </summary>
      public List<SlotInfo> SlotIds
      {
         get { return slotIds; }
      }

      /// <summary>
      /// The patients LED name
      /// </summary>
      public string PatientLedName
      {
         get { return patientLedName; }
      }

      /// <summary>
      /// The reason
      /// </summary>
      public string Reason
      {
         get { return reason; }
      }

      /// <summary>
      /// The booking notes associated with the booking.
      /// </summary>
      public string BookingNotes
      {
         get { return bookingNotes; }
      }

      /// <summary>
      /// The slot type Id of the newly created slot
      /// </summary>
      public int? NewSlotTypeId
      {
         get { return newSlotTypeId; }
      }

      /// <summary>
      /// The patient number
      /// </summary>
      public int? PatientNumber
      {
         get { return patientNumber; }
      }

      /// <summary>
      /// The patients date of birth
      /// </summary>
      public DateTime? PatientDateOfBirth
      {
         get { return patientDateOfBirth; }
      }

      /// <summary>
      /// The flag indicating if the patient has warnings
      /// </summary>
      public bool PatientHasWarnings
      {
         get { return patientHasWarnings; }
      }

      /// <summary>
      /// <para>AssignmentListPatientScheduleId.</para>
      /// This id is received from ALTATEC Web upon a patient being added to an Assignment List and a "BookSlot" request being sent to the system and is 
      /// used to assign a patient to the appropriate patient schedule.
      /// </summary>
      public int? AssignmentListPatientScheduleId
      {
         get { return assignmentListPatientScheduleId; }
      }

      /// <summary>
      /// <para>ListEntryId.</para>
      /// The Id of the entry in the waiting list, received with a "BookSlot" request.
      /// </summary>
      public int? ListEntryId
      {
         get { return listEntryId; }
      }

      /// <summary>
      /// Returns the appointment action associated 
      /// with the message.
      /// </summary>
      public override AppointmentsAction MessageAction
      {
         get { return AppointmentsAction.BookSlot; }
      }
      #endregion

      /// <summary>
      /// Used internally. Used to decode received messages.
      /// </summary>
      /// <param name="messageXml">The message xml</param>
      internal BookSlotMessage(XmlDocument messageXml) : base(messageXml)
      {
         // The Id attribute is required. A value of -1 means no patient: the patient number stays
         // null and no further patient attributes are read.
         patientId = int.Parse(slotNode["Patient"].Attributes["Id"].Value);
         if (patientId.Value == -1)
         {
            patientId = null;
            patientNumber = null;
         }
         else
         {
            if (slotNode["Patient"].Attributes["PNum"] != null)
            {
               patientNumber = int.Parse(slotNode["Patient"].Attributes["PNum"].Value);
            }
            else
            {
               // Without PNum, the patient number falls back to the patient id.
               patientNumber = patientId;
            }
            // An empty DOB attribute is treated as absent, so the date stays null.
            if (slotNode["Patient"].Attributes["DOB"] != null && slotNode["Patient"].Attributes["DOB"].Value.Length > 0)
            {
               patientDateOfBirth = DateTime.Parse(slotNode["Patient"].Attributes["DOB"].Value);
            }
            // Only the value "1" marks warnings. Any other value gives false.
            if (slotNode["Patient"].Attributes["HasWarnings"] != null)
            {
               patientHasWarnings = slotNode["Patient"].Attributes["HasWarnings"].Value == "1";
            }
            if (slotNode["Patient"].Attributes["HasWarnings"] != null)
            {
               patientHasWarnings = slotNode["Patient"].Attributes["HasWarnings"].Value == "1";
            }
         }
         // The Name and BookingNotes elements are required when decoding, and a missing one
         // throws. A missing Reason element yields an empty string.
         patientName = slotNode["Patient"]["Name"].InnerText;
         reason = slotNode["Reason"] != null ? slotNode["Reason"].InnerText : string.Empty;
         bookingNotes = slotNode["BookingNotes"].InnerText;

         // A missing LED attribute yields an empty string rather than null.
         if (slotNode["Patient"].Attributes["LED"] != null)
         {
            patientLedName = slotNode["Patient"].Attributes["LED"].Value;
         }
         else
         {
            patientLedName = string.Empty;
         }

         // Optional elements leave their field null when absent. When present, the content must
         // parse as an int.
         if (slotNode["AssignmentListPatientScheduleId"] != null)
         {
            assignmentListPatientScheduleId = int.Parse(slotNode["AssignmentListPatientScheduleId"].InnerText);
         }

         if (slotNode["NewSlotTypeId"] != null)
         {
            newSlotTypeId = int.Parse(slotNode["NewSlotTypeId"].InnerText);
         }

         if (slotNode["ListEntryId"] != null)
         {
            listEntryId = int.Parse(slotNode["ListEntryId"].InnerText);
         }

         slotIds = new List<SlotInfo>();
         // Every child of Slots must be an element with Id, sd and ed attributes. A comment or
         // text node there fails the cast.
         foreach (XmlElement SlotElement in slotNode["Slots"].ChildNodes)
         {
            slotIds.Add(new SlotInfo(long.Parse(SlotElement.Attributes["Id"].Value),
               DateTime.Parse(SlotElement.Attributes["sd"].Value),
               DateTime.Parse(SlotElement.Attributes["ed"].Value)));
         }
      }

      /// <summary>
      /// Creates a new instance of BookSlotMessage type.
      /// </summary>
      /// <param name="sessionId">The session identifier</param>
      /// <param name="patientId">The patient identifier</param>
      /// <param name="patientName">The patients name</param>
      /// <param name="patientNumber">The patient number</param>
      /// <param name="reason">The reason for the booking</param>
      /// <param name="notes">The private booking notes associated with the slot booking.</param>
      /// <param name="slotIds">The slotIds</param>
      /// <param name="patientLedName">The patients Local ALTATEC number.</param>
      /// <param name="patientDateOfBirth">The date of birth of the patient.</param>
      /// <param name="patientHasWarnings">A value indicating if the patient has warnings attached to their record.</param>
      /// <param name="assignmentListPatientScheduleId">The AssignmentListPatientScheduleId. This will only be used and available for
      /// Assignment Lists.</param>
      /// <param name="newSlotTypeId">The NewSlotTypeId.For Clinic Lists it will be set to "null"</param>
      /// <param name="listEntryId">The ListEntryId</param>
      /// <param name="actionPerformedOn">The action performed on</param>
      public BookSlotMessage(long sessionId,
         int? patientId,
         string patientName,
         string reason,
         string notes,
         SlotInfo slotIds,
         int? patientNumber,
         string patientLedName,
         DateTime? patientDateOfBirth,
         bool patientHasWarnings,
         int? assignmentListPatientScheduleId,
         int? newSlotTypeId,
         int? listEntryId,
         long actionPerformedOn)
         : base(sessionId, -1, null, actionPerformedOn)
      {
         // The base receives slot id -1 and no date. The single SlotInfo passed in becomes the
         // only entry in the list.
         this.patientId = patientId;
         this.patientName = patientName;
         this.slotIds = new List<SlotInfo>();
         this.slotIds.Add(slotIds);
         this.reason = reason;
         this.bookingNotes = notes;
         this.patientNumber = patientNumber;
         this.patientLedName = patientLedName;
         this.patientDateOfBirth = patientDateOfBirth;
         this.patientHasWarnings = patientHasWarnings;
         this.assignmentListPatientScheduleId = assignmentListPatientScheduleId;
         this.newSlotTypeId = newSlotTypeId;
         this.listEntryId = listEntryId;
      }

      /// <summary>
      /// Returns the message details element XML.
      /// </summary>
      /// <returns></returns>
      protected override string GetMessageDetails()
      {
         StringBuilder sbPatient = new StringBuilder();
         // A null id or number is written as -1 and a null DOB as an empty string, mirroring the
         // decoder, which maps Id -1 back to null. DOB uses the dd-MMM-yyyy format, for example
         // 05-Mar-1980. Name and LED are escaped so they are valid XML text.
         sbPatient.AppendFormat("<Patient Id=\"{0}\" LED=\"{4}\" PNum=\"{2}\" DOB=\"{3}\" HasWarnings=\"{5}\"><Name>{1}</Name></Patient>", patientId.HasValue ? patientId.Value : -1,
            SecurityElement.Escape(patientName), patientNumber.HasValue ? patientNumber.Value : -1,
            patientDateOfBirth.HasValue ? patientDateOfBirth.Value.ToString("dd-MMM-yyyy") : string.Empty,
            SecurityElement.Escape(patientLedName), patientHasWarnings ? "1" : "0");

         StringBuilder sbDetails = new StringBuilder();

         sbDetails.Append(sbPatient.ToString());

         // Reason is left out when it is null or empty.
         if (!string.IsNullOrEmpty(reason))
            sbDetails.AppendFormat("<Reason>{0}</Reason>", SecurityElement.Escape(reason));
         // BookingNotes is always written, as an empty element when there are no notes, because
         // the decoder requires it.
         if (!string.IsNullOrEmpty(bookingNotes))
            sbDetails.AppendFormat("<BookingNotes>{0}</BookingNotes>", SecurityElement.Escape(bookingNotes));
         else
            sbDetails.AppendFormat("<BookingNotes/>");
         // Optional ids are written only when set, matching the decoder, which leaves them null
         // when absent.
         if (assignmentListPatientScheduleId.HasValue)
            sbDetails.AppendFormat("<AssignmentListPatientScheduleId>{0}</AssignmentListPatientScheduleId>", assignmentListPatientScheduleId.Value);
         if (newSlotTypeId.HasValue)
            sbDetails.AppendFormat("<NewSlotTypeId>{0}</NewSlotTypeId>", newSlotTypeId.Value);
         if (listEntryId.HasValue)
            sbDetails.AppendFormat("<ListEntryId>{0}</ListEntryId>", listEntryId.Value);
         sbDetails.Append("<Slots>");
         foreach (SlotInfo si in slotIds)
         {
            // The end time is formatted with seconds forced to 00, for example 05-Mar-2024
            // 09:30:00. The start time uses the default DateTime string of the current culture.
            sbDetails.AppendFormat("<Slot Id=\"{0}\" sd=\"{1}\" ed=\"{2}\" />", si.SlotId, si.StartDateTime, si.EndDateTime.ToString("dd-MMM-yyyy HH:mm:00"));
         }
         sbDetails.Append("</Slots>");

         return sbDetails.ToString();
      }
   }
}
