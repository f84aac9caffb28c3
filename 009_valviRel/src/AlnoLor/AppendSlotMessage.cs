using System;
using System.Collections.Generic;
using System.Xml;

namespace AlnoLor
{
   /// <summary>
   /// Message for appending a slot 
   /// </summary>
   public sealed class AppendSlotMessage : SlotMessage
   {
      private string slotXml;

      /// <summary>
      /// Returns the appointment action associated 
      /// with the message.
      /// </summary>
      public override AppointmentsAction MessageAction
      {
         get { return AppointmentsAction.AppendSlot; }
      }

      public string SlotXml
      {
         get { return slotXml; }
      }

      /// <summary>
      /// Used internally. Used to decode received messages.
      /// </summary>
      /// <param name="messageXml">The XML</param>
      internal AppendSlotMessage(XmlDocument messageXml)
         : base(messageXml)
      {
         // Keeps the raw inner XML of the slot node so it can be passed on unchanged.
         slotXml = slotNode.InnerXml;

         //Populate the slot info
         Slots = new List<SlotInfo>();
         // Only the first SlotEl element is read. Id must parse as a long and ST as a date, or
         // this throws.
         XmlNode slotElement = slotNode.GetElementsByTagName("SlotEl").Item(0);
         Slots.Add(new SlotInfo(long.Parse(slotElement.Attributes["Id"].Value), 
            DateTime.Parse(slotElement.Attributes["ST"].Value)));
      }

      /// <summary>
      /// Creates a new instance of AppendSlotMessage type.
      /// </summary>
      /// <param name="sessionId">The session identifier</param>
      /// <param name="slotId">The slot identifier</param>
      public AppendSlotMessage(long sessionId, long slotId, string slotXml, DateTime slotDateTime)
         : base(sessionId, slotId, slotDateTime)
      {
         // For outgoing messages the slot XML is stored exactly as given.
         this.slotXml = slotXml;
      }
   }
}
