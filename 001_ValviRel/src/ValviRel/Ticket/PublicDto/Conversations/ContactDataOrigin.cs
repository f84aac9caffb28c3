/*
 * Records where contact data came from, written to JSON as the member name.
 */
using System.Text.Json.Serialization;

namespace Valvirel.Ticket.PublicDto.Conversations
{
    [JsonConverter(typeof(JsonStringEnumConverter))]
    public enum ContactDataOrigin
    {
        Pds,
        User,
        MedicalRecord,
    }
}
