/*
 * Agreement status for the caller: the agreement id, its status enum and whether this user can
 * accept it. Every field is always serialized.
 */
using System.ComponentModel.DataAnnotations;
using System.Text.Json.Serialization;

namespace Valvirel.Account.PublicDto
{
    public class WorkspaceAgreementResponse
    {
        /// <summary>
        /// Object initializers must set this property. Validation rejects null but accepts an empty
        /// string.
        /// </summary>
        [JsonPropertyName("agreementId")]
        [JsonIgnore(Condition = JsonIgnoreCondition.Never)]
        [Required(AllowEmptyStrings = true)]
        public required string AgreementId { get; set; }

        [JsonPropertyName("dpaStatus")]
        [JsonIgnore(Condition = JsonIgnoreCondition.Never)]
        public DpaStatusDto DpaStatus { get; set; }

        [JsonPropertyName("userCanAccept")]
        [JsonIgnore(Condition = JsonIgnoreCondition.Never)]
        public bool UserCanAccept { get; set; }
    }
}
