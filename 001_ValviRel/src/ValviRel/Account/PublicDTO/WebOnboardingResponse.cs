/*
 * Reports a user's onboarding progress as JSON: the tours to show, whether this is a first visit,
 * and which terms, cookie, intended-use and data-protection steps are done. Every property uses
 * Never, so each key is always written. The nullable bools therefore appear as JSON null when
 * their state is unknown, while the plain bools default to false.
 */
using System.Collections.Immutable;
using System.ComponentModel.DataAnnotations;
using System.Text.Json.Serialization;

namespace Valvirel.Account.PublicDto
{
    public class WebOnboardingResponse
    {
        /// <summary>
        /// Required is a data-annotation rule that validation checks, not one the JSON serializer
        /// enforces.
        /// </summary>
        [JsonPropertyName("tours")]
        [JsonIgnore(Condition = System.Text.Json.Serialization.JsonIgnoreCondition.Never)]
        [Required]
        public ImmutableArray<TourResponse> Tours { get; set; }

        [JsonPropertyName("isFirstTimeUser")]
        [JsonIgnore(Condition = System.Text.Json.Serialization.JsonIgnoreCondition.Never)]
        public bool IsFirstTimeUser { get; set; }

        [JsonPropertyName("hasAcceptedTermsService")]
        [JsonIgnore(Condition = System.Text.Json.Serialization.JsonIgnoreCondition.Never)]
        public bool HasAcceptedTermsService { get; set; }

        [JsonPropertyName("hasAcceptedCookies")]
        [JsonIgnore(Condition = System.Text.Json.Serialization.JsonIgnoreCondition.Never)]
        public bool? HasAcceptedCookies { get; set; }

        [JsonPropertyName("intendedUseStatementCompleted")]
        [JsonIgnore(Condition = System.Text.Json.Serialization.JsonIgnoreCondition.Never)]
        public bool? IntendedUseStatementCompleted { get; set; }

        [JsonPropertyName("dataProtectionAgreementAccepted")]
        [JsonIgnore(Condition = System.Text.Json.Serialization.JsonIgnoreCondition.Never)]
        public bool? DataProtectionAgreementAccepted { get; set; }
    }
}
