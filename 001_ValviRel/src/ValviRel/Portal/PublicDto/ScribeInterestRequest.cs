namespace valviRel.Portal.PublicDto;

/// <summary>
/// Represent the Scribe interest
/// </summary>
public record ScribeInterestRequest(string PageOrigin);
