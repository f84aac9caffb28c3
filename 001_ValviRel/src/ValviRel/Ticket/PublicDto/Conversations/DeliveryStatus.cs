using System.Text.Json.Serialization;

namespace Valvirel.Ticket.PublicDto.Conversations
{
    /// <summary>
    /// These are the acceptable values for Nhs App Messages delivery status.
    /// https://nhsconnect.github.io/api-management-user-guide/units/nhsapp-api/messages/#body
    /// </summary>
    [JsonConverter(typeof(JsonStringEnumConverter))]
    public enum DeliveryStatus
    {
        /// <summary>
        /// Each name is the JSON string, so it must match the listed NHS App values exactly.
        /// Created is the default.
        /// </summary>
        Created,
        Cancelled,
        Sent,
        Delivered,
        Failed,
        Read,
    }
}
