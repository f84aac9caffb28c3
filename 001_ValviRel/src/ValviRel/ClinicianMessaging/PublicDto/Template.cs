using System.Collections.Immutable;
using valviRel.Shared.DTO;

namespace Valvirel.ClinicianMessaging.PublicDto;

/// <summary>
/// A message template for clinician messaging, with the codes written to the record on use.
/// </summary>
public class Template
{
    public string Id { get; set; }
    public string Title { get; set; }
    public string Content { get; set; }
    public TemplateType TemplateType { get; set; }
    public ImmutableArray<SnomedCodeFull>? SnomedCodes { get; set; }
}
