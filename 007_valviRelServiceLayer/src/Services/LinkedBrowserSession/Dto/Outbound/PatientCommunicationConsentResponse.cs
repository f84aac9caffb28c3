/*
 * Outbound consent answer for one patient, split into email and SMS. Each communication method has
 * an overall consent flag and the coded record entries behind it. Each coded entry holds the
 * content type, the term, a consent flag and an optional date.
 */
using System;
using valviRel.Shared.MedicalRecord;
using System.Collections.Immutable;

namespace valviRel.ServiceLayer.Services.LinkedBrowserSession.Dto.Outbound;

public class ConsentMedicalCode(
    ConsentCommunicationContentType communicationContentType,
    string term,
    bool hasConsented,
    DateTime? date)
{
    public ConsentCommunicationContentType CommunicationContentType { get; } = communicationContentType;

    public string Term { get; } = term;

    public bool HasConsented { get; } = hasConsented;

    public DateTime? Date { get; } = date;
}

public class CommunicationMethodConsent(bool? hasConsented, ImmutableArray<ConsentMedicalCode> codes)
{
    /// <summary>
    /// Nullable, so that "not determined" can be told apart from an explicit yes or no.
    /// </summary>
    public bool? HasConsented { get; } = hasConsented;

    /// <summary>
    /// A default ImmutableArray throws when enumerated, so a constructor caller with no codes
    /// should pass an empty array.
    /// </summary>
    public ImmutableArray<ConsentMedicalCode> Codes { get; } = codes;
}

public class PatientCommunicationConsentResponse(
    CommunicationMethodConsent emailConsent,
    CommunicationMethodConsent smsConsent)
{
    public CommunicationMethodConsent EmailConsent { get; } = emailConsent;

    public CommunicationMethodConsent SmsConsent { get; } = smsConsent;
}
