/*
 * Turns an appointments XML string into a typed message object, chosen by the action read from the
 * document, or reports only that action. Text not starting with <AptsMsg is rejected before any
 * parsing.
 */
using System;
using System.Xml;
using System.Net.Sockets;
using System.Security.Cryptography;

namespace AlnoLor {
	public static class ValvirelWebMessageProcessor {
		public static AppointmentsMessage GetMessage(string messageXml) {
			if (!messageXml.StartsWith("<AptsMsg"))
				return null;

			AppointmentsMessage result;
			XmlDocument messageDoc = new XmlDocument();
			messageDoc.LoadXml(messageXml);


			AppointmentsAction action = AppointmentsMessage.GetAction(messageDoc);

			// Only the message constructors are guarded. An exception from LoadXml or GetAction
			// still reaches the caller, while a constructor failure or an unlisted action gives
			// null.
			try {
				switch (action) {
					case AppointmentsAction.BookSlot:
					result = new BookSlotMessage(messageDoc);
					break;
					case AppointmentsAction.CancelSlot:
					result = new CancelSlotMessage(messageDoc);
					break;
					case AppointmentsAction.ChangeSlotStatus:
					result = new ChangeSlotStatusMessage(messageDoc);
					break;
					default:
					result = null;
					break;
				}
			}
			catch {
				result = null;
			}
			return result;
		}

		public static AppointmentsAction GetMessageAction(string messageXml) {
			if (!messageXml.StartsWith("<AptsMsg"))
				return AppointmentsAction.Invalid;

			XmlDocument messageDoc = new XmlDocument();
			messageDoc.LoadXml(messageXml);
			return AppointmentsMessage.GetAction(messageDoc);
		}

	}

}
