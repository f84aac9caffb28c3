using System.Text.Json.Serialization;

namespace Valvirel.Account.PublicDto;

/// <summary>
/// Used by the Chrome Extension and the Desktop Application to Register a new user.
/// 
/// Sunset - will no longer be used by Desktop Application or Chrome Extension 
/// </summary>
public class RegisterResult
{
    /// <summary>
    /// WhenWritingDefault omits false, so a reader sees a missing key and gets false on
    /// deserialization.
    /// </summary>
    [JsonPropertyName("registered")]
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingDefault)]
    public bool Registered { get; set; }

    [JsonPropertyName("emailSent")]
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingDefault)]
    public bool EmailSent { get; set; }

    /// <summary>
    /// Null means no failure type and leaves the key out entirely.
    /// </summary>
    [JsonPropertyName("failureType")]
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingDefault)]
    public RegisterFailureType? FailureType { get; set; }

    [JsonPropertyName("organisationExternalId")]
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingDefault)]
    public string OrganisationExternalId { get; set; }
}
