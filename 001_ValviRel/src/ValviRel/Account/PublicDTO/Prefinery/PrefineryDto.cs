/*
 * Models an event envelope with an id, a type string and a payload typed by the caller.
 * RewardEarned is one such payload: a reward with its descriptor, user, role and time earned.
 */
using System;
using System.Text.Json.Serialization;

namespace Valvirel.Account.PublicDto.Prefinery;

public class PrefineryEvent<T> where T : class
{
	public string Id { get; set; }
	public string Type { get; set; }
	public T Data { get; set; }
}

public record RewardEarned
{
	public int? Id { get; set; }
	public string Descriptor { get; set; }
	public PrefineryUser User { get; set; }

	/// <summary>
	/// Only these two properties carry snake_case names; the others map by their own names under
	/// the serializer's naming settings.
	/// </summary>
	[JsonPropertyName("user_role")]
	public string UserRole { get; set; }

	[JsonPropertyName("earned_at")]
	public DateTime EarnedAt { get; set; }
}

public record PrefineryUser
{
	public int Id { get; set; }
	public string Email { get; set; }
}
