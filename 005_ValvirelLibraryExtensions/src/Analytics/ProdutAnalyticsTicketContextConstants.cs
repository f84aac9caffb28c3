/*
 * Holds ticket-context strings. nameof is joined with suffixes, so PatientMessage is
 * "PatientMessageOutbound" and PatientTriage is "PatientTriageInbound".
 */
namespace Valvirel.Library.Extensions.Analytics;

public static class ProdutAnalyticsTicketContextConstants
{
    public const string PatientMessage = nameof(PatientMessage) + "Outbound";

    public const string PatientTriage = nameof(PatientTriage) + "Inbound";

    /// <summary>
    /// The value of Questionnaire is a literal that does not contain its own name.
    /// </summary>
    public const string Questionnaire = "PatientMessageInbound";

    public const string PatientAppointmentRequest = "PatientAppointmentInbound";

    public const string ClinicianMessage = nameof(ClinicianMessage);
    public const string OutcomeSelected = "PatientOutcomeSelected";
}
