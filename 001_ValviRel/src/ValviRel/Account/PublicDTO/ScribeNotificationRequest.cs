/*
 * Carries a consultation id and time, both always serialized and required to be non-blank; the
 * time is kept as an unparsed string with no format check.
 */
using System.ComponentModel.DataAnnotations;
using System.Text.Json.Serialization;

namespace Valvirel.Account.PublicDto;

public class ScribeNotificationRequest
{
    [JsonPropertyName("consultationId")]
    [JsonIgnore(Condition = JsonIgnoreCondition.Never)]
    [Required(AllowEmptyStrings = false)]
    public string ConsultationId { get; set; }

    [JsonPropertyName("consultationTime")]
    [JsonIgnore(Condition = JsonIgnoreCondition.Never)]
    [Required(AllowEmptyStrings = false)]
    public string ConsultationTime { get; set; }
}
