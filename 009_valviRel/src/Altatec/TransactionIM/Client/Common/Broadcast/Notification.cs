
/*
 * Pairs a broadcast type with its payload as encrypted bytes.
 */
namespace Altatec.TransactionIM.Client.Common.Broadcast
{
    public class Notification
    {
        public BroadcastType BroadcastType { get; set; }
        public byte[] EncryptedNotification;
    }
}
