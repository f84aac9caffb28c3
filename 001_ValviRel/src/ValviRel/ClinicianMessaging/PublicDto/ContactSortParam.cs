/*
 * Enumerates four contact sort orders. Names are written through Newtonsoft.Json's
 * StringEnumConverter, so only Newtonsoft serialization uses the names.
 */
namespace Valvirel.ClinicianMessaging.PublicDto
{
    using Newtonsoft.Json;
    using Newtonsoft.Json.Converters;

    [JsonConverter(typeof(StringEnumConverter))]
    public enum ContactSortParam
    {
        MessageFrequency,
        Distance,
        RecentlyContacted,
        Alphabetical
    }
}
