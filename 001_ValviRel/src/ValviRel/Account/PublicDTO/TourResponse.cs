/*
 * Reports a tour's completion: isComplete is always written, even as false, while a null name is
 * left out.
 */
using System.Text.Json.Serialization;

namespace Valvirel.Account.PublicDto;

public class TourResponse
{
    [JsonPropertyName("name")]
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingDefault)]
    public string Name { get; set; }

    [JsonPropertyName("isComplete")]
    [JsonIgnore(Condition = JsonIgnoreCondition.Never)]
    public bool IsComplete { get; set; }
}
