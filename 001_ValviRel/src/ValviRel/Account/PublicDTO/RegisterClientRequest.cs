using System.Text.Json.Serialization;

namespace Valvirel.Account.PublicDto;

/// <summary>
/// Used by the Chrome Extension and the Desktop Application to Register or Login a new user.
/// </summary>
public record RegisterClientRequest(
    [property: JsonConverter(typeof(JsonStringEnumConverter))]
    ClientType? ClientType);
