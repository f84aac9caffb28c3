/*
 * Returns the TOTP setup key and QR code URI, both always serialized, even when null.
 */
using System.Text.Json.Serialization;

namespace Valvirel.Account.PublicDto;

public class TotpResponse
{
    [JsonPropertyName("setupKey")]
    [JsonIgnore(Condition = JsonIgnoreCondition.Never)]
    public string SetupKey { get; set; }

    [JsonPropertyName("qrCodeUri")]
    [JsonIgnore(Condition = JsonIgnoreCondition.Never)]
    public string QrCodeUri { get; set; }
}
