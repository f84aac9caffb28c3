using System.Security;
using System.Text;
using System.Xml;

namespace AlnoLor
{
   /// <summary>
   /// Used to represent the change slot status message
   /// within the system.
   /// </summary>
   public sealed class ChangeSlotStatusMessage : SlotMessage
   {
      private int newStatusId;
      private string reason;

      /// <summary>
      /// Returns the appointment action associated 
      /// with the message.
      /// </summary>
      public override AppointmentsAction MessageAction
      {
         get { return AppointmentsAction.ChangeSlotStatus; }
      }

      public int NewStatusId
      {
         get { return newStatusId; }
      }
      
      /// <summary>
      /// Used internally. Used to decode received messages.
      /// </summary>
      /// <param name="messageXml">The XML</param>
      internal ChangeSlotStatusMessage(XmlDocument messageXml)
         : base(messageXml)
      {
         // Reads NewId through the full path from the root element. The reason is not decoded and
         // stays null.
         this.newStatusId = int.Parse(messageXml[AppointmentsMessage.ROOT_NODE_NAME][SlotMessage.SLOT_NODE_NAME]["NewId"].InnerText);

      }

      /// <summary>
      /// Creates a new instance of ChangeSlotStatusMessage type.
      /// </summary>
      /// <param name="sessionId">The session identifier</param>
      /// <param name="slotId">The slot identifier</param>
      public ChangeSlotStatusMessage(long sessionId, long slotId, int newStatusId, string reason, long actionPerformedOn)
         : base(sessionId, slotId, null, actionPerformedOn)
      {
         // No slot date is passed to the base for a status change.
         this.newStatusId = newStatusId;
         this.reason = reason;
      }

      /// <summary>
      /// Returns the message details element XML.
      /// </summary>
      /// <returns></returns>
      protected override string GetMessageDetails()
      {
         StringBuilder sbDetails = new StringBuilder();

         // NewId is always written. Reason is added only when it is non-empty, and it is escaped
         // for XML.
         sbDetails.Append("<NewId>" + newStatusId.ToString() + "</NewId>");
         if (!string.IsNullOrEmpty(reason))
            sbDetails.Append("<Reason>" + SecurityElement.Escape(reason) + "</Reason>");

         return sbDetails.ToString();
      }
   }
}
