/*
 * Turns a broadcast event into a NotificationInfo made of its time, a labelled subscriber string
 * and a readable state message. The message depends on the broadcast type. Each case requires the
 * args object to be the matching subclass and throws InvalidCastException otherwise. A broadcast
 * type with no case throws ArgumentOutOfRangeException.
 */
using System;
using System.Linq;
using valviRel.SystemProvider.ALTATEC.GPSoC;
using Altatec.TransactionIM.Client.Common;
using Altatec.TransactionIM.Client.Common.Broadcast;

namespace valviRel.SystemProvider.GPSoC.Models
{
	public static class NotificationInfoHelper
	{
		public static NotificationInfo CreateNotificationInfo(this BroadcastArgs args)
		{
			var timestamp = args.Time;
			// The subscriber identifier gets a fixed label prefix, and the state text comes from
			// the type-specific switch below.
			var subscriber = "[Subscriber Identifier] : " + args.SubscriberIdentifier;
			var currentState = SetNotificationMessage(args);

			return new NotificationInfo(timestamp, subscriber, currentState);
		}

		private static string SetNotificationMessage(BroadcastArgs args)
		{
			switch (args.BroadcastType)
			{
				case BroadcastType.ModuleChanged:
				{
					if (!(args is ModuleChangedArgs moduleChangedArgs)) throw new InvalidCastException("Expecting ModuleChangedArgs type");
					// Null, empty and whitespace-only names all report that no module is selected.
					if (string.IsNullOrWhiteSpace(moduleChangedArgs.ModuleName))
					{
						return "No module selected";
					}
					return "Module has changed (Current module: " + (moduleChangedArgs.ModuleName ?? string.Empty) + ")";
				}

				case BroadcastType.PatientChanged:
				{
					if (!(args is PatientChangedArgs patientChangedArgs)) throw new InvalidCastException("Expecting PatientChangedArgs type");
					if (patientChangedArgs.PatientIdentifiers == null ||
					    !patientChangedArgs.PatientIdentifiers.Any())
					{
						return "No patient selected";
					}
						
					// Both identifiers start empty, so a type that is absent shows as a blank in
					// the message. If a type appears more than once, the last one in the list
					// wins.
					var localPatientIdentifier = string.Empty;
					var nationalPatientIdentifier = string.Empty;

					foreach (var patientIdentifier in patientChangedArgs.PatientIdentifiers)
					{
						if (patientIdentifier.PatientIdentificationType == PatientIdentificationType.InternalGuid)
						{
							localPatientIdentifier = patientIdentifier.PatientIdentifierToken;
						}
						else if (patientIdentifier.PatientIdentificationType == PatientIdentificationType.NhsNumber)
						{
							nationalPatientIdentifier = patientIdentifier.PatientIdentifierToken;
						}
					}
					
					// For example, one NhsNumber token and no InternalGuid token give the NHS
					// number followed by an empty Guid field.
					return "Patient has changed (Current patient Nhs No: " + nationalPatientIdentifier + ", Guid: " + localPatientIdentifier + ")";
				}

				case BroadcastType.SubscriberRemoved:
				{
					if (!(args is SubscriberRemovedArgs subscriberRemovedArgs)) throw new InvalidCastException("Expecting SubscriberRemovedArgs type");
					return "Subscriber is removed by Transaction IM server (Reason: " + subscriberRemovedArgs.Reason + ")";
				}

				case BroadcastType.SessionStatusChanged:
				{
					if (!(args is SessionStatusChangedArgs sessionStatusChangedArgs)) throw new InvalidCastException("Expecting SessionStatusChangedArgs type");
					return "Session is " + (sessionStatusChangedArgs.IsSessionLocked ? "locked" : "unlocked");
				}

				default:
					throw new ArgumentOutOfRangeException(nameof(args));
			}
		}
	}
}
