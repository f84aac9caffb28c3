/*
 * Describes one workspace agreement: its id, its acceptance and revocation timestamps, the minimum
 * user role it needs and whether the caller's market type is allowed to accept it.
 */
using System;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Text.Json.Serialization;

namespace Valvirel.Account.PublicDto
{
    public class GetWorkspaceAgreementByTypeResponse
    {
        /// <summary>
        /// The required keyword makes object initializers set this property. Validation still
        /// accepts an empty string but rejects null.
        /// </summary>
        [JsonPropertyName("agreementId")]
        [JsonIgnore(Condition = JsonIgnoreCondition.Never)]
        [Required(AllowEmptyStrings = true)]
        public required string AgreementId { get; set; }

        /// <summary>
        /// Left out of JSON while null, so clients get no field at all instead of a null value.
        /// </summary>
        [JsonPropertyName("dateOfAcceptance")]
        [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingDefault)]
        public DateTimeOffset? DateOfAcceptance { get; set; }

        /// <summary>
        /// Always written, even when it holds the enum's default value.
        /// </summary>
        [JsonPropertyName("minRequiredRole")]
        [JsonIgnore(Condition = JsonIgnoreCondition.Never)]
        public UserRoleDto MinRequiredRole { get; set; }

        /// <summary>
        /// Follows the same rule as the acceptance date: it is omitted while null.
        /// </summary>
        [JsonPropertyName("dateOfRevocation")]
        [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingDefault)]
        public DateTimeOffset? DateOfRevocation { get; set; }

        /// <summary>
        /// For the Tandem DPA - we only want to allow GP users to accept the agreement
        /// </summary>
        [JsonPropertyName("isAllowedMarketType")]
        [JsonIgnore(Condition = JsonIgnoreCondition.Never)]
        [Description("For the Tandem DPA - we only want to allow GP users to accept the agreement")]
        public bool IsAllowedMarketType { get; set; } = true;
    }
}
