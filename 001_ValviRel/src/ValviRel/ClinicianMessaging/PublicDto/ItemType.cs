/*
 * Enumerates item kinds, namely messages in either direction and an assigned event, with None as
 * zero.
 */
namespace Valvirel.ClinicianMessaging.PublicDto
{
    public enum ItemType
    {
        None,
        OutgoingMessage,
        IncomingMessage,
        AssignedEvent
    }
}
