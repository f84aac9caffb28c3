/*
 * Returns external email contacts with the applied search term, its validity and an optional
 * total.
 */
using System.Collections.Generic;
using valviRel.Shared.DTO.ExternalEmail;

namespace Valvirel.ClinicianMessaging.PublicDto;

public class GetContactsResponse
{
    public int? TotalContactCount { get; set; }
    public string AppliedSearchTerm { get; set; }
    public EmailValidity? SearchTermValidity { get; set; }
    /// <summary>
    /// Defaults to an empty list rather than null.
    /// </summary>
    public IReadOnlyList<ExternalEmailContact> Contacts { get; set; } = new List<ExternalEmailContact>();
}
