/*
 * Collects app names used as analytics string values, each a compile-time constant. Every value is
 * built with nameof, so it equals the member's own name; for example, Account holds "Account", and
 * renaming a member changes the string it sends.
 */
namespace Valvirel.Library.Extensions.Analytics;

public static class ProductAnalyticsAppNameConstants
{
    public const string Account = nameof(Account);

    public const string Appointment = nameof(Appointment);

    /// <summary>
    /// PatientAppointment is a separate value from Appointment: nameof gives "PatientAppointment",
    /// not a prefix joined to the other constant.
    /// </summary>
    public const string PatientAppointment = nameof(PatientAppointment);

    public const string Chain = nameof(Chain);

    public const string ClinicianMessaging = nameof(ClinicianMessaging);

    public const string Desktop = nameof(Desktop);

    public const string Portal = nameof(Portal);

    public const string Ticket = nameof(Ticket);

    public const string Fleming = nameof(Fleming);

    public const string Florey = nameof(Florey);

    public const string FloreyBuilder = nameof(FloreyBuilder);

    public const string GpClinicalSystem = nameof(GpClinicalSystem);

    public const string Messaging = nameof(Messaging);

    public const string MessagingFunctions = nameof(MessagingFunctions);

    public const string NhsMail = nameof(NhsMail);

    public const string Recall = nameof(Recall);

    public const string PatientMessaging = nameof(PatientMessaging);

    public const string TrustIntegration = nameof(TrustIntegration);

    public const string Ultrasound = nameof(Ultrasound);

    /// <summary>
    /// SignalRServer holds exactly "SignalRServer", keeping its mixed casing, because nameof copies
    /// the identifier character for character.
    /// </summary>
    public const string SignalRServer = nameof(SignalRServer);

    public const string SvcEmail = nameof(SvcEmail);

    public const string RecordView = nameof(RecordView);

    public const string PatientInitiated = nameof(PatientInitiated);
}
