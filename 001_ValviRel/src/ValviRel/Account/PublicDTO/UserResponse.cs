/*
 * Describes the signed-in user's account as a JSON payload. It extends the IsLoggedInResponse
 * shape with organisation membership, onboarding state, security flags and profile choices.
 * Reference-typed and nullable members use WhenWritingNull, so they drop out of the output when
 * unset. The three bool flags use Never and always appear, as false when not set. Nested objects
 * such as Organisation, OrganisationNodeUser, IntercomUser and WebOnboardingResponse are
 * serialized by their own attribute rules.
 */
using System.Collections.Immutable;
using System.Text.Json.Serialization;

namespace Valvirel.Account.PublicDto
{
    public class UserResponse : IsLoggedInResponse
    {
        [JsonPropertyName("organisationExternalId")]
        [JsonIgnore(Condition = System.Text.Json.Serialization.JsonIgnoreCondition.WhenWritingNull)]
        public string OrganisationExternalId { get; set; }

        [JsonPropertyName("messageSignature")]
        [JsonIgnore(Condition = System.Text.Json.Serialization.JsonIgnoreCondition.WhenWritingNull)]
        public string MessageSignature { get; set; }

        /// <summary>
        /// Nullable, so an unset list is left out entirely, while an empty array that has been
        /// assigned is still written as [].
        /// </summary>
        [JsonPropertyName("organisations")]
        [JsonIgnore(Condition = System.Text.Json.Serialization.JsonIgnoreCondition.WhenWritingNull)]
        public ImmutableArray<Organisation>? Organisations { get; set; }

        [JsonPropertyName("organisationNodes")]
        [JsonIgnore(Condition = System.Text.Json.Serialization.JsonIgnoreCondition.WhenWritingNull)]
        public ImmutableArray<OrganisationNodeUser>? OrganisationNodes { get; set; }

        [JsonPropertyName("intercom")]
        [JsonIgnore(Condition = System.Text.Json.Serialization.JsonIgnoreCondition.WhenWritingNull)]
        public IntercomUser Intercom { get; set; }
        /// <summary>
        /// Never overrides any serializer-wide ignore setting, so clients can rely on this key
        /// being present even when its value is false.
        /// </summary>
        [JsonPropertyName("isSecureEmail")]
        [JsonIgnore(Condition = System.Text.Json.Serialization.JsonIgnoreCondition.Never)]
        public bool IsSecureEmail { get; set; }

        [JsonPropertyName("userSelectedHealthcareRole")]
        [JsonIgnore(Condition = System.Text.Json.Serialization.JsonIgnoreCondition.WhenWritingNull)]
        public string UserSelectedHealthcareRole { get; set; }

        [JsonPropertyName("userSelectedHealthcareRoleOtherDetail")]
        [JsonIgnore(Condition = System.Text.Json.Serialization.JsonIgnoreCondition.WhenWritingNull)]
        public string UserSelectedHealthcareRoleOtherDetail { get; set; }

        [JsonPropertyName("isSetupFor2Fa")]
        [JsonIgnore(Condition = System.Text.Json.Serialization.JsonIgnoreCondition.Never)]
        public bool IsSetupFor2Fa { get; set; }

        [JsonPropertyName("onboarding")]
        [JsonIgnore(Condition = System.Text.Json.Serialization.JsonIgnoreCondition.WhenWritingNull)]
        public WebOnboardingResponse Onboarding { get; set; }

        /// <summary>
        /// Nullable int, so a user with no recorded workspace gets no key at all rather than a 0.
        /// </summary>
        [JsonPropertyName("lastActiveWorkspaceId")]
        [JsonIgnore(Condition = System.Text.Json.Serialization.JsonIgnoreCondition.WhenWritingNull)]
        public int? LastActiveWorkspaceId { get; set; }

        [JsonPropertyName("isAuthenticatedExternally")]
        [JsonIgnore(Condition = System.Text.Json.Serialization.JsonIgnoreCondition.Never)]
        public bool IsAuthenticatedExternally { get; set; }

        [JsonPropertyName("createdAt")]
        [JsonIgnore(Condition = System.Text.Json.Serialization.JsonIgnoreCondition.WhenWritingNull)]
        public System.DateTimeOffset? CreatedAt { get; set; }
    }
}
