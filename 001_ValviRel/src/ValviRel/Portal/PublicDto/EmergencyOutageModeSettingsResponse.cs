/*
 * Response giving whether emergency outage mode is on and the reason.
 */
using System.Text.Json.Serialization;
using Valvirel.Library.Extensions;

namespace valviRel.Portal.PublicDto;

public record EmergencyOutageModeSettingsResponse(bool enabled, string reason);
