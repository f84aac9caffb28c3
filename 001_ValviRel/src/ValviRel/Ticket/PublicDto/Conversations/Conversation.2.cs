/*
 * Says how a patient is notified: by SMS to a mobile number, by email to an address, or through
 * the NHS App with no extra data.
 */
using System.Text.Json.Serialization;
using JetBrains.Annotations;

namespace Valvirel.Ticket.PublicDto.Conversations;

/// <summary>
/// These fixed strings, not class names, are the JSON discriminators, so renaming a subclass leaves
/// the wire format unchanged.
/// </summary>
[JsonDerivedType(typeof(SmsPatientNotificationChannel), "SMS")]
[JsonDerivedType(typeof(EmailPatientNotificationChannel), "Email")]
[JsonDerivedType(typeof(NhsAppPatientNotificationChannel), "NhsApp")]
[PublicAPI]
public record PatientNotificationChannel;

[PublicAPI]
public record SmsPatientNotificationChannel : PatientNotificationChannel
{
    public required string MobileNumber { get; set; }
}

[PublicAPI]
public record EmailPatientNotificationChannel : PatientNotificationChannel
{
    public required string EmailAddress { get; set; }
}

[PublicAPI]
public record NhsAppPatientNotificationChannel : PatientNotificationChannel;
