/*
 * Parses appointment XML strings into typed messages. Input must start with the AptsMsg tag, is
 * loaded into an XmlDocument, and AppointmentsMessage.GetAction reads the action that picks which
 * message class to build. GetMessageAction repeats the check and parse but returns only the
 * action.
 */
using System.Xml;

namespace AlnoLor
{
    public static class MessageProcessor
    {
        public static AppointmentsMessage GetMessage(string messageXml)
        {
            // The check is case-sensitive, so input with leading whitespace or an XML declaration
            // fails it.
            if (!messageXml.StartsWith("<AptsMsg"))
            {
                return null;
            }

            var xmlDoc = new XmlDocument();
            // Malformed XML throws here, outside the try, rather than yielding null.
            xmlDoc.LoadXml(messageXml);

            var action = AppointmentsMessage.GetAction(xmlDoc);

            try
            {
                switch (action)
                {
                    case AppointmentsAction.BookSlot:
                        return new BookSlotMessage(xmlDoc);
                    case AppointmentsAction.CancelSlot:
                        return new CancelSlotMessage(xmlDoc);
                    case AppointmentsAction.ChangeSlotStatus:
                        return new ChangeSlotStatusMessage(xmlDoc);
                    default:
                        return null;
                }
            }
            catch
            {
                // Constructor failures become null, the same as unknown actions.
                return null;
            }
        }

        public static AppointmentsAction GetMessageAction(string messageXml)
        {
            if (!messageXml.StartsWith("<AptsMsg"))
            {
                return AppointmentsAction.Invalid;
            }

            var xmlDoc = new XmlDocument();
            xmlDoc.LoadXml(messageXml);
            return AppointmentsMessage.GetAction(xmlDoc);
        }
    }
}
