/*
 * Defines the JSON body for a finished consultation. Each of its three fields must be present when
 * read, or deserialisation throws, and each is always written, even when null or default.
 */
using System.Text.Json.Serialization;

namespace Valvirel.Account.PublicDto.External;

public class ConsultationCompleted
{
	[JsonPropertyName("consultationId")]
	[JsonRequired]
	[JsonIgnore(Condition = JsonIgnoreCondition.Never)]
	public string ConsultationId { get; set; }

	[JsonPropertyName("consultationEndTime")]
	[JsonRequired]
	[JsonIgnore(Condition = JsonIgnoreCondition.Never)]
	public string ConsultationEndTime { get; set; }

	[JsonPropertyName("valvirelPlatform")]
	[JsonRequired]
	[JsonIgnore(Condition = JsonIgnoreCondition.Never)]
	public ValvirelPlatformType ValvirelPlatform { get; set; }
}
