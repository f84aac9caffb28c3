using System;
using System.Collections.Generic;
using System.Text;
using System.Xml;

namespace AlnoLor
{
   /// <summary>
   /// Used when a user is cancelling a slot.
   /// </summary>
   internal sealed class CancelSlotMessage : SlotMessage
   {
      private int slotTypeId;
      /// <summary>
      /// Always written as the su attribute, and a bool formats as "False".
      /// </summary>
      private const bool slotsUnmerged = false;

      /// <summary>
      /// Returns the appointment action associated 
      /// with the message.
      /// </summary>
      public override AppointmentsAction MessageAction
      {
         get { return AppointmentsAction.CancelSlot; }
      }

      public int SlotTypeId
      {
         get { return slotTypeId; }
      }

      /// <summary>
      /// Used internally. Used to decode received messages.
      /// </summary>
      /// <param name="messageXml">The XML</param>
      internal CancelSlotMessage(XmlDocument messageXml)
         : base(messageXml)
      {
         Slots = new List<SlotInfo>();
         // Decoding reads only Id and sd from each slot child, so the slot type stays 0.
         foreach (XmlElement SlotElement in slotNode["Slots"].ChildNodes)
         {
            SlotInfo si = new SlotInfo();
            si.SlotId = long.Parse(SlotElement.Attributes["Id"].Value);
            si.StartDateTime = DateTime.Parse(SlotElement.Attributes["sd"].Value);

            Slots.Add(si);
         }
      }

      /// <summary>
      /// Creates a new instance of CancelSlotMessage type.
      /// </summary>
      /// <param name="sessionId">The session identifier</param>
      /// <param name="slotId">The slot identifier</param>
      public CancelSlotMessage(long sessionId, long slotId, int slotTypeId, DateTime startDateTime, long actionPerformedOn)
         : base(sessionId, slotId, startDateTime, actionPerformedOn)
      {
         // The outgoing slot type is sent as the st attribute.
         this.slotTypeId = slotTypeId;
      }

      /// <summary>
      /// Returns the message details element XML.
      /// </summary>
      /// <returns></returns>
      protected override string GetMessageDetails()
      {
         StringBuilder sbDetails = new StringBuilder();
         sbDetails.Append("<Slots>");
         // Only the single SlotId is sent, and the start time is not included.
         sbDetails.AppendFormat("<Slot Id=\"{0}\" st=\"{1}\" su=\"{2}\" />", this.SlotId, slotTypeId, slotsUnmerged);
         sbDetails.Append("</Slots>");

         return sbDetails.ToString();
      }
   }
}
