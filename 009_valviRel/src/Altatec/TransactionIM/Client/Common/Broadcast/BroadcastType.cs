/*
 * Kinds of broadcast sent to subscribers; the first three line up with SubscriptionItem's NotifyOn
 * items.
 */
namespace Altatec.TransactionIM.Client.Common.Broadcast
{
	public enum BroadcastType
	{
		PatientChanged,
		ModuleChanged,
		SessionStatusChanged,
		SubscriberRemoved
	}
}
