namespace Valvirel.ClinicianMessaging.PublicDto;

/// <summary>
/// Who has read a conversation item; the desktop reads none of its fields.
/// </summary>
public sealed record ReadState;
