/*
 * A positional, immutable record pairing a SNOMED concept id with confirmation text.
 */
namespace Valvirel.PatientMessaging.PublicDto;

#nullable enable

public record DeclineSettings(string SnomedConceptId, string ConfirmationText);
