/*
 * Maps one SendGrid webhook event onto a positional record, pinning each property to its wire
 * name, including the hyphenated and snake_case keys.
 */
using System.Text.Json.Serialization;

namespace Valvirel.Account.PublicDto.SendGrid;

public record SendGridWebhookEvent(
	[property: JsonPropertyName("email")]
	string Email,
	[property: JsonPropertyName("timestamp")]
	long? Timestamp,
	[property: JsonPropertyName("event")]
	string Event,
	[property: JsonPropertyName("smtp-id")]
	string SmtpId,
	[property: JsonPropertyName("attempt")]
	string Attempt,
	[property: JsonPropertyName("response")]
	string Response,
	[property: JsonPropertyName("sg_event_id")]
	string SgEventId,
	[property: JsonPropertyName("sg_message_id")]
	string SgMessageId
);
