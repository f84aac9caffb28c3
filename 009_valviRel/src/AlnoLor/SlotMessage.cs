using System;
using System.Collections.Generic;
using System.Xml;

namespace AlnoLor
{
   /// <summary>
   /// Base of the appointment messages about slots: the Slot element (its Id attribute) under the
   /// message root, and the slots the message names.
   /// </summary>
   public abstract class SlotMessage : AppointmentsMessage
   {
      public const string SLOT_NODE_NAME = "Slot";

      protected XmlElement slotNode;

      private readonly DateTime? slotDateTime;
      private readonly long? actionPerformedOn;

      public long SlotId { get; }

      public List<SlotInfo> Slots { get; protected set; }

      protected SlotMessage(XmlDocument messageXml)
         : base(messageXml)
      {
         slotNode = rootNode[SLOT_NODE_NAME];
         SlotId = long.Parse(slotNode.Attributes["Id"].Value);
      }

      protected SlotMessage(long sessionId, long slotId, DateTime? slotDateTime, long? actionPerformedOn = null)
         : base(sessionId)
      {
         SlotId = slotId;
         this.slotDateTime = slotDateTime;
         this.actionPerformedOn = actionPerformedOn;
      }

      /// <summary>
      /// The content of the Slot element; none by default.
      /// </summary>
      protected virtual string GetMessageDetails() => string.Empty;

      public override string GetMessageXml() =>
         $"<{SLOT_NODE_NAME} Id=\"{SlotId}\"" +
         (slotDateTime.HasValue ? $" ST=\"{slotDateTime.Value:dd-MMM-yyyy HH:mm:ss}\"" : "") +
         (actionPerformedOn.HasValue ? $" ActionPerformedOn=\"{actionPerformedOn.Value}\"" : "") +
         $">{GetMessageDetails()}</{SLOT_NODE_NAME}>";
   }

   public class SlotInfo
   {
      public SlotInfo()
      {
      }

      public SlotInfo(long slotId, DateTime startDateTime)
      {
         SlotId = slotId;
         StartDateTime = startDateTime;
      }

      public SlotInfo(long slotId, DateTime startDateTime, DateTime endDateTime)
         : this(slotId, startDateTime)
      {
         EndDateTime = endDateTime;
      }

      public long SlotId { get; set; }
      public DateTime StartDateTime { get; set; }
      public DateTime EndDateTime { get; set; }
   }
}
