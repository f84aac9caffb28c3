using System;
using System.Collections.Generic;

namespace Valvirel.ClinicianMessaging.PublicDto;

/// <summary>
/// Templates starts as an empty array, so an unset response enumerates as empty.
/// </summary>
public class GetTemplatesResponse
{
    /// <summary>
    /// The Templates that have been shared within an Organisation
    /// </summary>
    public IReadOnlyCollection<Template> Templates { get; set; } = Array.Empty<Template>();
}
