namespace Valvirel.ClinicianMessaging.PublicDto;

/// <summary>
/// A participant of a clinician conversation: a user, a contact or the system.
/// </summary>
public sealed record Member(string Id, MemberType Type);
