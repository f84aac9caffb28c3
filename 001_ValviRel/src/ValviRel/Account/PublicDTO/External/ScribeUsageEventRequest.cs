/*
 * Carries one usage report whose required kind is read and written as the enum member's name. The
 * event body is kept as a raw JsonElement, so its shape is not fixed here.
 */
using System.Text.Json;
using System.Text.Json.Serialization;

namespace Valvirel.Account.PublicDto.External;

public class ScribeUsageEventRequest
{
	[JsonPropertyName("type")]
	[JsonRequired]
	[JsonIgnore(Condition = JsonIgnoreCondition.Never)]
	[JsonConverter(typeof(JsonStringEnumConverter))]
	public ScribeUsageType Type { get; set; }

	[JsonPropertyName("usageEvent")]
	[JsonRequired]
	[JsonIgnore(Condition = JsonIgnoreCondition.Never)]
	public JsonElement UsageEvent { get; set; }
}
